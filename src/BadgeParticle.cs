/*
 * Spawns a small pool of fading sparkle images over a badge and reactivates them one at a time on
 * a timer. Start builds the pool and works out the area to scatter over. Every 0.2 seconds Update
 * takes the first idle particle, places it at random and hands it to BadgeParticleChild. That
 * component fades the particle and deactivates it, which returns it to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BadgeParticle : MonoBehaviour {

	[SerializeField]
	private RectTransform _parentTransform;

	[SerializeField]
	private Sprite _texture;

	private float _timer = 0;
	
	private List<GameObject> _particles = new List<GameObject>();

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start () {

		// Six pooled 80x80 images are created inactive; with one spawn per 0.2 s and a 0.5 s fade,
		// about three are visible at once.
		for ( int i = 0; i < 6; i++ )
		{
			GameObject obj = new GameObject("particle" + i);
			RectTransform rect = obj.AddComponent<RectTransform>();
			Common.SetParent2D( rect, this.transform, false );

			Image image = obj.AddComponent<Image>();
			image.sprite = this._texture;

			BadgeParticleChild particle = obj.AddComponent<BadgeParticleChild>();
			particle.SetImage( image );

			rect.sizeDelta = new Vector2( 80, 80 );

			obj.SetActive( false );
			
			this._particles.Add( obj );
		}

		// When the configured transform has a parent, the scatter area becomes that parent, so
		// sparkles spread over the parent's size.
		if ( this._parentTransform && this._parentTransform.parent )
		{
			this._parentTransform = this._parentTransform.parent.GetComponent<RectTransform>();
		}
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update () {

		if ( this._particles == null )
			return;

		if ( this._parentTransform == null )
			return;

		this._timer += Time.deltaTime;
		if ( this._timer > 0.2f )
		{
			foreach ( GameObject obj in this._particles )
			{
				if ( obj == null )
					continue;

				if ( obj.activeSelf == true )
					continue;

				Vector2 size = _parentTransform.sizeDelta;
				// Offsets fall in the central 80% of the area: for a width of 200, x ranges from
				// -80 to 80.
				obj.transform.localPosition = new Vector3( Random.value * ( size.x * 0.8f ) - size.x * 0.4f, Random.value * ( size.y * 0.8f ) - size.y * 0.4f, 0 );

				var badgeParticleChild = obj.GetComponent<BadgeParticleChild>();
				if ( badgeParticleChild )
				{
					badgeParticleChild.StartEffect( 0.5f );
				}
				break;
			}
			// The timer resets even when every particle is busy, so that tick is skipped rather
			// than retried on the next frame.
			this._timer = 0;
		}

	}
}
