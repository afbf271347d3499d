/*
 * Moves, rotates and scales its transform every frame at the set per-second rates, using world
 * position, Transform.Rotate and local scale.
 */
using UnityEngine;

public class TransformAddtive : MonoBehaviour {

	[SerializeField] protected Vector3 _addVector = Vector3.zero;
	[SerializeField] protected Vector3 _addRotate = Vector3.zero;
	[SerializeField] protected Vector3 _addScale = Vector3.zero;

	void Start () {
	}
	
	void Update () {
		// A zero vector skips that change. Example: _addVector (0,1,0) raises the object one unit
		// per second.
		if ( _addVector != Vector3.zero ){
			transform.position += _addVector * Time.deltaTime;
		}
		if ( _addRotate != Vector3.zero ){
			transform.Rotate( _addRotate * Time.deltaTime );
		}
		if ( _addScale != Vector3.zero ){
			transform.localScale += _addScale * Time.deltaTime;
		}
	}
}
