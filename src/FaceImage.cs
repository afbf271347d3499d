/*
 * Sets an Image's sprite from a character type, using the enum's numeric value as the index into
 * _sprites, so the array order must follow eCharacterType.
 */
using UnityEngine;
using UnityEngine.UI;

/**
 * @brief 顔画像を切り替えるスクリプト
 */
public class FaceImage : MonoBehaviour {

	[SerializeField]
	private Sprite[] _sprites;
	[SerializeField]
	private Image _image;
    
    // 指定の画像をセットする
	public void SetSprite( PlayerCharacter.eCharacterType type )
    {
		if ( this._image == null )
			return;

		int idx = (int)type;
		// An index that Common.CheckArray rejects leaves the current sprite unchanged.
		if ( !Common.CheckArray( this._sprites, idx ) )
			return;

		this._image.sprite = this._sprites[idx];
    }

	public void SetImageColor( Color color )
	{
		if ( this._image )
		{
			this._image.color = color ;
		}
	}

	// Use this for initialization
	void Start () {
	
	}

	void Update()
	{
	
	}

}
