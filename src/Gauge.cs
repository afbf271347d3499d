/*
 * Resizes a UI bar along X or Y so its length is param / maxParam of a reference size, and writes
 * the values to an optional Text. SetParam only stores the values; Update applies them every frame
 * and skips the resize while maxParam is zero. The reference size comes from the bar's size in
 * Start, or from SetGaugeLength, which also sets the background length.
 */
using UnityEngine;
using UnityEngine.UI;

public class Gauge : MonoBehaviour
{
	//テキストの種類
	public enum TextType
	{
		Slash,	//スラッシュ挿入型
		Simple,	//remainParam型
	}

	[SerializeField]
	RectTransform _gaugeBase		= null;	//ゲージのベース
	[SerializeField]
	RectTransform _gauge			= null;	//ゲージ

	[SerializeField]
	Text _text						= null; //パラメータ表示テキスト
	[SerializeField]
	TextType _textType;						//Text表示タイプ

	[SerializeField]
	bool _isZenkaku					= false;//テキストを全角にする.
	[SerializeField]
	bool _setYLength				= false;//ゲージの長さをY座標に実装しているか.

	protected float _maxParam		= 0f;	//残量の最大
	protected float _param			= 0f;	//残量

	protected Vector2 _startSize	= Vector2.zero;		//ゲージの基準サイズ

	public virtual void SetGaugeLength( float baseLength ,float gaugeLength )
	{
		if ( _gaugeBase == null )
		{
			return;
		}

		if( _gauge == null )
		{
			return;
		}

		Vector2 setSize = _gauge.sizeDelta;

		//Y方向
		if ( _setYLength )
		{
			setSize.y = gaugeLength;
		}
		//X方向
		else
		{
			setSize.x = gaugeLength;
		}
		
		// The full length set here becomes the reference for later updates, replacing whatever
		// Start captured.
		_gauge.sizeDelta = setSize;

		//最初だけここ
		_startSize = _gauge.sizeDelta;

		setSize = _gaugeBase.sizeDelta;

		//Y方向
		if ( _setYLength )
		{
			setSize.y = baseLength;
		}
		//X方向
		else
		{
			setSize.x = baseLength;
		}
		_gaugeBase.sizeDelta = setSize;
	}

	public virtual void SetParam( float param ,float maxParam )
	{
		_param		= param;
		_maxParam	= maxParam;
	}

	protected virtual void Start()
	{
		if ( _gauge == null)
		{
			//ゲージがなければ自身にアタッチしているオブジェクトを探します
			_gauge = GetComponent<RectTransform>();
		}

		if( _gauge )
		{
			_startSize = _gauge.sizeDelta;
		}
	}

	protected virtual void Update()
	{
		//ゲージがあれば実行します
		if ( _gauge && _maxParam != 0f  )
		{
			float setWidth = 0f;
			//Y方向
			if( _setYLength )
			{
				// For example, param 30 with max 120 and a reference width of 400 gives 100.
				setWidth = ( _param / _maxParam) * _startSize.y;
			}
			//X方向
			else
			{
				setWidth = ( _param / _maxParam) * _startSize.x;
			}

			float currentWidth = _setYLength ? _gauge.sizeDelta.y : _gauge.sizeDelta.x;
			// Writes sizeDelta only when the length actually changed.
			if ( currentWidth != setWidth )
			{
				Vector2 setSize = _gauge.sizeDelta;

				//Y座標に対応
				if ( _setYLength )
				{
					setSize.y = setWidth;
				}
				//X座標に対応
				else
				{
					setSize.x = setWidth;
				}

				_gauge.sizeDelta = setSize;
			}
		}

		//数値更新
		UpdateText();
	}

	/// <summary>
	/// テキスト更新
	/// </summary>
	protected virtual void UpdateText()
	{
		//テキストが存在すれば更新します
		if( _text )
		{
			string text = string.Empty;
			
			//タイプによって表示内容を変更
			switch ( _textType )
			{
				case TextType.Slash:
					// The "0" format rounds to whole numbers, so 29.6 of 120 shows "30/120".
					text = _param.ToString( "0" ) + "/" + _maxParam.ToString( "0" );
					break;
				case TextType.Simple:
					text = _param.ToString( "0" );
					break;
			}

			//全角にするか
			if ( _isZenkaku )
			{
				text = StringWidthConverter.ConvertToFullWidthNum(text);
			}

			_text.text = text;
		}//if
	}
}
