/*
 * Scrolls the main texture offset with time at a set speed per axis. Mathf.Repeat keeps each axis
 * in [0, 1): with a speed of 0.25 at 5 seconds, 1.25 becomes 0.25. Because sharedMaterial is
 * changed, every renderer that uses this material scrolls as well.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour {

	[SerializeField] private Vector2 _scrollSpeed = Vector2.zero;

	private Material			_material = null;
	private Renderer			_render = null;

	void Start()
	{
		_render = GetComponent<Renderer>();
		if(_render) { _render.sharedMaterial.SetTextureOffset ("_MainTex", Vector2.zero); }
	}

	void Update () 
	{
		if(_render)
		{
			Vector2 pos = Vector2.zero;

			pos.x = Mathf.Repeat (Time.time * _scrollSpeed.x, 1);
			pos.y = Mathf.Repeat (Time.time * _scrollSpeed.y, 1);

			_render.sharedMaterial.SetTextureOffset ("_MainTex", pos);
		}
	}
}
