/*
 * Each LateUpdate, after the camera has moved, turns this UI to the main camera's rotation and
 * places it one unit from its parent toward the camera.
 */
using UnityEngine;

public class PlayerUITransformer : MonoBehaviour
{
	[SerializeField]
	private Vector3 _offset = Vector3.zero;
	private float	_baseScale = 1f;

	// Use this for initialization
	void Start ()
	{
		_baseScale = transform.localScale.x;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	float GetDistance()
	{
		return ( transform.position - Camera.main.transform.position).magnitude;
	}

	//	カメラ座標が更新された後に移動させる.
	void LateUpdate()
	{
		transform.rotation = Camera.main.transform.rotation;
		Vector3 direction = Camera.main.transform.position - transform.parent.position ;
		direction.Normalize();

		// Example: parent at the origin, camera at (0,0,-10), offset (0,2,0) gives (0,2,-1).
		transform.position = transform.parent.position + direction * 1f + _offset;
	}
}
