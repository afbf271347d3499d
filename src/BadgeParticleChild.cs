/*
 * Fades one particle's image from opaque to transparent over a given time, then deactivates its
 * GameObject so the spawner can reuse it. SetImage must supply the image before Update does
 * anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class BadgeParticleChild : MonoBehaviour {
    
	private Image	_image;
    private float   _effectTime = 0;
    private float   _timer = 0;
    
	// Use this for initialization
	void Start () {
        
	}

	public void SetImage( Image img )
	{
		this._image = img;
	}
    public void StartEffect( float time )
    {
        this._effectTime = time;
        this._timer = 0;

        this.gameObject.SetActive( true );
    }

    void Update()
    {
		if ( this._image == null )
			return;

        // A zero effect time means the effect has not started, and it avoids dividing by zero.
        if ( this._effectTime == 0 )
            return;

        // The ratio is taken before the timer advances, so the first frame shows full alpha; at
        // 0.25 of 0.5 s the alpha is 0.5.
        float ratio = this._timer / this._effectTime;
        this._timer += Time.deltaTime;
        
		// 透明にしていく処理
        this._image.color = new Color( 1, 1, 1, 1.0f - ratio );

        // 終了
        if ( ratio >= 1.0f )
            this.gameObject.SetActive( false );
    }
}
