/*
 * Shows a number as a row of sprite digits, optionally with a plus, minus or combo sign, then
 * lifts and fades it away. Awake builds child objects, each driven by a NumController. StartNumber
 * splits the number into digits, gives each controller a sprite and an x offset, and restarts its
 * animation. Update then runs the component's own Init, Main and Out states: Main ticks every
 * controller until the draw time runs out, and Out raises and fades them over 0.5 s before
 * deactivating the object. Each NumController runs its own small state machine for the pop-in.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 数字描画スプライト
/// </summary>
public class DrawNumberSprite : MonoBehaviour
{
	//	パラメーター
    //-------------------
	//	数字画像
	[SerializeField]
	private Sprite[] _numSprites				= null;
	//数字Params
	private NumController[] _numParams			= null;

	//	描画時間
	private float _drawTime						= 0f;
	//	時間処理用
	private float _timer						= 0f;

	//一文字の幅
	[SerializeField]
	private float _oneNumWidth					= 1.25f;

	//ビルボードフラグ
	[SerializeField]
	private bool _isBillborad					= true;

	//コンボサインイメージ幅
	private int _comboWidth						= 192;

	//最大桁数
	private int _maxDigit						= 16;

	//状態
	private State _state						= State.Main;

	/// <summary>
	/// 状態
	/// </summary>
	public enum State
	{
		Init	= 0,	//初期
		Main	= 1,	//通常
		Out				//終了
	}

	/// <summary>
	/// 数字
	/// </summary>
	public enum NumType
	{
		NUM_0		= 0,
		NUM_1		= 1,
		NUM_2		= 2,
		NUM_3		= 3,
		NUM_4		= 4,
		NUM_5		= 5,
		NUM_6		= 6,
		NUM_7		= 7,
		NUM_8		= 8,
		NUM_9		= 9,
		NUM_PLUS	= 10,
		NUM_MINUS	= 11,
		NUM_COMBO	= 12,
		MAX,
	}

	/// <summary>
	/// アニメーションタイプ
	/// </summary>
	public enum AnimationType
	{
		None		= 0,	//なし
		Pop			= 1,	//回転して出てくる
		RightPop	= 2,	//右から
	}

	/// <summary>
	/// サインのタイプ
	/// </summary>
	public enum SignType
	{
		None	= 0,	//無し
		Plus,			//プラス
		Minus,			//マイナス
		Combo,			//コンボ
	}

	/// <summary>
	/// 画像取得
	/// </summary>
	/// <param name="num">数</param>
	/// <returns>画像配列</returns>
	public long[] IntToArray(long num)
	{
		// Works on a copy so the digit count can be found first; zero counts as one digit.
		long n = num;

		//桁数取得
		int digit = 1;
		// Counts digits by repeated division, e.g. 305 → 30 → 3 gives digit = 3.
		long wk = n;
		while(10L <= wk ) {
			wk /= 10L;
			digit++;
		}

		//桁数分画像取得
		long[] numbers = new long[digit];
		// Fills from the least significant digit, so 305 becomes {5, 0, 3}, and index 0 is the
		// ones place.
		for ( int i = 0;i < digit;i++)
		{
			//最下位桁からとっていく
			numbers[i] = n % 10L;
			n /= 10L;
		}

		return numbers;
	}

	/// <summary>
	/// 描画開始
	/// </summary>
	/// <param name="num">数</param>
	/// <param name="type">アニメーションタイプ</param>
	/// <param name="drawTime">描画時間</param>
	/// <param name="signType">サインタイプ</param>
	public void StartNumber( long num ,AnimationType type ,float drawTime ,SignType signType )
	{
		// Controllers exist only after Awake, so calls before it do nothing.
		if ( _numParams == null )
		{
			return;
		}

		//負の数はひっくり返す
		if ( num < 0L )
		{
			// Only the magnitude is drawn; a minus must be requested through signType.
			num = -num;
		}
		
		//配列に変換
		long[] numbers = IntToArray( num );

		//桁数
		int digit	= numbers.Length;

		//初期座標
		float offset = ( digit - 1 ) * _oneNumWidth * 0.5f;

		//開始時間
		float startTime = 0f;

		//サインがある
		bool isSign = false;
		// The sign takes one extra slot after the digits, so the last pass of the loop below
		// places the sign instead of a digit.
		if( signType != SignType.None )
		{
			digit++;
			isSign = true;
		}
		
		// Hides every controller first, so digits left over from a longer previous number do not
		// stay visible.
		for ( int i = 0;i < _numParams.Length;i++ )
		{
			if ( _numParams[i] == null )
			{
				continue;	
			}

			_numParams[i].SetEnableDraw( false );
		}

		// Slots start half the row width to the right and step left by _oneNumWidth, with the ones
		// digit first. For example, three digits of width 1.25 sit at x = 1.25, 0 and -1.25, which
		// keeps the row centred.
		for ( int i = 0;i < digit;i++ )
		{
			if ( _numParams[i] == null )
			{
				continue;	
			}

			// Holds a NumType value, which is also the index into _numSprites.
			int index = 0;

			//画像取得
			if( isSign && ( digit - 1 == i ) )
			{
				switch( signType )
				{
				case SignType.Plus:
					index = (int)NumType.NUM_PLUS;
					break;
				case SignType.Minus:
					index = (int)NumType.NUM_MINUS;
					break;
				case SignType.Combo:
					index = (int)NumType.NUM_COMBO;
					break;
				}

				// Plus and minus step one more width left, so after three digits the sign lands at
				// -3.75, one width past the top digit at -1.25; combo instead adds _comboWidth to
				// the offset.
				if ( signType == SignType.Combo )
				{
					offset +=  _comboWidth;
				}
				else
				{
					offset -= _oneNumWidth;
				}
			}
			else
			{
				// Digits 0–9 map directly to NUM_0 through NUM_9.
				index = (int)numbers[i];
			}

			//スプライトが指定されていれば貼る
			if( _numSprites != null)
			{
				// _numSprites needs an entry for every index used, up to 13 entries when the combo
				// sign (index 12) appears.
				_numParams[i].SetImageSprite( _numSprites[index] );
			}

			//アニメーション開始
			_numParams[i].AnimationStart( type ,new Vector3( offset ,0f ,0f ) ,startTime );

			// Moves the next character one width to the left.
			offset -= _oneNumWidth;

			//暫くしたらポップさせたいのでちょっとずつ時差を生成
			if( type == AnimationType.RightPop)
			{
				// RightPop delays each later character by 0.075 s; since the ones digit comes
				// first and sits rightmost, the pop runs from right to left.
				startTime += 0.075f;
			}
		}

		//パラメーター設定
		_drawTime		= drawTime;
		// Init makes the next Update reset _timer before ticking the controllers.
		_state			= State.Init;

		//表示します
		gameObject.SetActive( true );
	}

	/// <summary>
	/// スケール設定
	/// </summary>
	/// <param name="scale">スケール</param>
	public void SetScale( Vector3 scale )
	{
		transform.localScale = scale;
	}
	
	//-------------------
	//	関数
	//-------------------
	private void Awake()
	{
		GameObject createNum = null;
		SpriteRenderer image = null;
		
		// Only the first _maxDigit slots get a controller; the last slot stays null, and the null
		// checks in StartNumber and Update skip it.
		_numParams = new NumController[ _maxDigit + 1];
		for ( int i = 0;i < _maxDigit;i++ )
		{
			_numParams[i] = new NumController();
			
			createNum = new GameObject( "NUM_" + i.ToString() );
			createNum.transform.parent = transform;
			_numParams[i].SetTransform( createNum.transform );
			
			image = createNum.AddComponent<SpriteRenderer>();
			_numParams[i].SetSpriteRenderer( image );
			if ( image != null )
			{
				// Sorting order follows the index, so higher digits and the sign draw above lower
				// digits where they overlap.
				image.sortingOrder = i;
			}

			_numParams[i].SetEnableDraw( false );
		}
		
		// Starts hidden; StartNumber activates the object again.
		gameObject.SetActive( false );
	}
	private void Start(){}
	
	private void Update()
	{
		//ビルボード
		if ( _isBillborad && Camera.main )
		{
			// Turns the whole row toward the main camera every frame, whatever the state.
			transform.LookAt( Camera.main.transform );
		}
		
		switch( _state )
		{
		case State.Init:
			
			_timer = 0f;
			
			// Falls through, so the first frame after StartNumber already advances the animations.
			goto case State.Main;
			
		case State.Main:
			
			//各アニメーション更新
			if ( _numParams != null )
			{
				for(int i = 0;i < _numParams.Length;i++ )
				{
					if ( _numParams[i] == null )
					{
						continue;	
					}
					
					_numParams[i].Update();
				}
			}
			
			//時間切れたら
			_drawTime -= Time.deltaTime;
			// The draw time counts down only in Main, and the fade starts from a zeroed timer.
			if ( _drawTime < 0f )
			{
				_state = State.Out;
				_timer = 0f;
			}
			
			break;
		case State.Out:
			
			_timer += Time.deltaTime;
			
			float step	= 0.5f;
			// rate goes from 0 to 1 over 0.5 s; at 0.25 s, for example, alpha is 0.5 and every
			// character is raised to y = 1.
			float rate	= _timer / step;
			
			//透明に
			float setAlpha	= 1f - rate;
			//上に
			float setPosY	= rate * 2f;
			
			//終了
			if ( rate >= 1f )
			{
				// Deactivating also stops further Update calls until StartNumber shows the object
				// again.
				gameObject.SetActive( false );
				return;
			}
			
			//各アニメーション更新
			if ( _numParams != null )
			{
				for(int i = 0;i < _numParams.Length;i++ )
				{
					if ( _numParams[i] == null )
					{
						continue;	
					}
					
					// Set before Update so that UpdateMain writes the new height into the
					// transform; once a pop has finished, UpdatePop no longer overwrites _pos.y.
					_numParams[i].SetLocalPosY( setPosY );
					
					_numParams[i].SetAlpha( setAlpha );
					
					_numParams[i].Update();
				}
			}	
			
			break;
		}//switch
	}
	
	/// <summary>
	/// 数字コントローラー
	/// </summary>
	public class NumController
	{
		//	定数
		//------------------
		/// <summary>
		/// ポップ時の処理
		/// </summary>
		private enum State
		{
			Idle	= 0,//待機
			Init	= 1,//初期化
			Main	= 2,//通常
		}

		//	変数
		//------------------

		//	座標管理
		private Transform 	_trans				= null;
		//	スプライト
		private SpriteRenderer _image			= null;

		//座標
		private Vector3 _pos					= Vector3.zero;
		
		//オフセットさせる
		private Vector3 _offsetPos				= Vector3.zero;

		//回転させる
		private Vector3 _angle					= Vector3.zero;

		//スケール
		private Vector3 _scale					= Vector3.one;

		//親の状態
		private State _state					= State.Idle;
		//アニメーションのタイプ
		private AnimationType _animType			= AnimationType.RightPop;

		//順番
		private int _step						= 0;

		//時間処理
		private float _timer					= 0f;
		//ポップする前に待機するタイム
		private float _popWaitTime				= 0f;



		/// <summary>
		/// トランスフォーム設定
		/// </summary>
		/// <param name="trans">設定するトランスフォーム</param>
		public void SetTransform( Transform trans )
		{
			_trans = trans;
		}

		/// <summary>
		/// スプライトレンダラーを設定
		/// </summary>
		/// <param name="sprite">スプライトレンダラー</param>
		public void SetSpriteRenderer( SpriteRenderer sprite )
		{
			_image = sprite;
		}

		/// <summary>
		/// スプライト設定
		/// </summary>
		/// <param name="sprite">設定するスプライト</param>
		public void SetImageSprite( Sprite sprite )
		{
			if ( _image != null)
			{
				_image.sprite = sprite;
			}
		}
		
		/// <summary>
		/// 有効化設定
		/// </summary>
		/// <param name="draw">Onならアクティブ</param>
		public void SetEnableDraw( bool draw )
		{
			if ( _trans != null )
			{
				_trans.gameObject.SetActive( draw );
			}
		}

		/// <summary>
		/// 透明度設定
		/// </summary>
		/// <param name="alpha">透明度</param>
		public void SetAlpha( float alpha )
		{
			if ( _image != null )
			{
				Color setColor = _image.color;
				setColor.a = alpha;
				
				_image.color = setColor;
			}
		}

		/// <summary>
		/// 座標Y設定
		/// </summary>
		/// <param name="setPosY">設定するY座標</param>
		public void SetLocalPosY( float setPosY )
		{
			_pos.y = setPosY;
		}

		/// <summary>
		/// アニメーションスタート
		/// </summary>
		/// <param name="type">アニメーションのタイプ</param>
		/// <param name="offsetPos">座標オフセット</param>
		/// <param name="popWaitTime">ポップするまで待機する時間</param>
		public void AnimationStart( AnimationType type ,Vector3 offsetPos ,float popWaitTime )
		{
			// Only records the request; the next Update runs InitAnimation and resets step, timer,
			// alpha and height.
			_state			= State.Init;
			_animType		= type;
			_popWaitTime	= popWaitTime;
			_offsetPos		= offsetPos;
		}

		/// <summary>
		/// 更新 / updateで呼んで
		/// </summary>
		public void Update()
		{
			switch( _state )
			{
			case State.Idle:
				
				break;
				
			case State.Init:
				
				InitAnimation();
				
				_step = 0; //0にしないと上に戻らない
				
				_state	= State.Main;
				_timer	= 0f;
				
				//初期化
				SetAlpha( 1f );
				SetLocalPosY( 0f );
				
				// Falls straight into Main, so the first frame is already animated.
				goto case State.Main;
				
			case State.Main:

				UpdateMain();
				
				break;
			}
		}

		/// <summary>
		/// アニメーション
		/// </summary>
		private void UpdateMain()
		{
			//アニメーションタイプに応じて処理
			switch ( _animType )
			{
			case AnimationType.None:
			
				UpdateNone();
			
				break;
			
			case AnimationType.Pop:
			
				UpdatePop();
			
				break;
			
			case AnimationType.RightPop:
			
				UpdatePop();//回転するのは同じので
			
				break;
			}

			//パラメーター設定
			if ( _trans != null )
			{
				// The animated _pos is added to the fixed slot offset from StartNumber, so each
				// character moves about its own place.
				_trans.localPosition 	= _pos + _offsetPos;
				_trans.localScale		= _scale;
				_trans.localEulerAngles	= _angle;
			}
		}

		/// <summary>
		/// 状態の初期化処理
		/// </summary>
		private void InitAnimation()
		{
			//アニメーション初期化
			SetEnableDraw( true );
			
			//座標
			_pos	= Vector3.zero;
			_angle	= Vector3.zero;
			_scale	= Vector3.one;
			
			switch ( _animType )
			{
			case AnimationType.None:
				
				//回転なし
				_angle.y = 0f;
				
				break;
			// Both pop types start turned 90° about Y, edge-on, and UpdatePop turns them face-on.
			case AnimationType.Pop:
			case AnimationType.RightPop:
				
				//XZ方向に90度回転ている状態から出す.
				_angle.y = 90f;
				
				break;
			}
		}

		/// <summary>
		/// なしの更新.
		/// </summary>
		private void UpdateNone()
		{
			
		}
		/// <summary>
		///  ぽんってでる処理
		/// </summary>
		private void UpdatePop()
		{
			switch( _step )
			{
			// Waits out _popWaitTime; on the frame it goes negative, control drops straight into
			// step 1 without losing that frame.
			case 0:	//ちょっと待つ
				_popWaitTime -= Time.deltaTime;
				if ( _popWaitTime < 0f )
				{
					_step++;
				}
				else 
				{
					break;
				}
				goto case 1;
			case 1:
				
				_timer += Time.deltaTime;
				
				const float step = 3f;
				
				// rate advances at 3π per second, so setScale = 3·_timer passes 1 after about 1/3
				// s. At _timer = 1/6 s, rate = π/2: the character is 2 units up, turned 90·(1 −
				// sin π/4) ≈ 26°, and scaled 0.5 + 1.5 = 2.
				float rate = _timer * Mathf.PI * step;
				
				//それぞれ設定
				float rangeY = Mathf.Sin( rate );
				float angY	 = 90f * (1f - Mathf.Sin( rate * 0.5f) );
				
				//上に行ったり来たりする
				_pos.y = rangeY * 2f;

				//XZ平面からスタートさせるために90度回転
				_angle.y = angY;

				//ＸＹＺスケールを大きくするように調整
				float setScale = rate / Mathf.PI;
				_scale.x = setScale + ( rangeY * 1.5f );
				_scale.y = setScale + ( rangeY * 1.5f );
				_scale.z = setScale + ( rangeY * 1.5f );

				//大きくなりきったら終了
				if ( setScale > 1f )
				{
					// Snaps to the rest pose and moves to step 2, which no case handles, so later
					// calls leave the pose alone until AnimationStart.
					_pos.y	= 0f;
					_angle.y= 0f;
					_scale	= Vector3.one;

					_step++;
				}
				break;
			}
		}
	}
}
