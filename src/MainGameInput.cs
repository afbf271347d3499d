/*
 * Singleton that turns two on-screen virtual sticks into movement vectors, forwards UI button
 * presses via SendMessage to registered targets, and updates the gauges and ammo count of the HUD.
 * Start hooks the stick callbacks into the two InputEventHandlers. Drag callbacks convert screen
 * pixels to canvas units centered on the screen, move the knob, and store a vector of length 0–1.
 * Static getters and setters check the singleton instance first, so they do nothing, or return
 * zero, when no instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/**
 * @brief		メインゲームの入力クラス.
 */
public class MainGameInput : SingletonMonoBehaviour<MainGameInput>
{
	/// <summary>
	/// Its sizeDelta scales screen pixels into canvas units. The drag callbacks do nothing without
	/// it.
	/// </summary>
	[SerializeField]
	private RectTransform	_canvasRect;		//	Canvasの大きさ.
	[SerializeField]
	private GameObject		_stickBG;			//	左スティック背景.
	[SerializeField]
	private GameObject		_stick;				//	左スティック.
	[SerializeField]
	private GameObject		_subStickBG;		//	右スティック背景.
	[SerializeField]
	private GameObject		_subStick;			//	右スティック.
	[SerializeField]
	private InputEventHandler	_inputHandler;	//	左スティックのUIハンドラ.
	[SerializeField]
	private InputEventHandler	_inputHandlerSub;	//	右スティックのUIハンドラ.

	[SerializeField]
	private Gauge			_turboGauge;		//	ターボのゲージ.
	[SerializeField]
	private Gauge			_attackGauge;		//	攻撃可能なゲージ.
	[SerializeField]
	private Gauge			_exAttackGauge;	//	エクストラ攻撃可能なゲージ.

	[SerializeField]
	private Text				_attackCount;		//	タマ数.
	[SerializeField]
	private GameObject	_exAttackButton;		//	エクストラ攻撃のボタン.

	//	バーチャルスティックの値.
	private Vector3 _moveVec		= Vector3.zero;
	private Vector3 _moveVecSub	= Vector3.zero;

	//	これ以上、PUSHしても移動力は変わらない長さ.
	private float	_maxLength	= 128.0f;
	/// <summary>
	/// Dead zone in canvas units: left-stick drags this short produce no movement.
	/// </summary>
	private float	_distanceToStartMove = 24f;
	private float	_maxLengthSub	= 120.0f;
	/// <summary>
	/// Never assigned in this class, so it stays 0 and any horizontal drag on the right stick
	/// produces movement.
	/// </summary>
	private float	_distanceToStartMoveSub;

	//	UI_BUTTON DELEGATE.
	private string		_fireButtonDelegate;
	private GameObject	_fireButtonDelegateTarget;
	private string		_jumpButtonDelegate;
	private GameObject	_jumpButtonDelegateTarget;
	private string		_exAttackButtonDelegate;
	private GameObject	_exAttackButtonDelegateTarget;
	private string		_turboButtonOnPushDelegate;
	private string		_turboButtonOnReleaseDelegate;
	/// <summary>
	/// Shared by push and release. Setting either delegate replaces the target for both.
	/// </summary>
	private GameObject	_turboButtonDelegateTarget;

	/**
	 * @brief       エクストラ攻撃ボタンの表示、非表示の設定.
	 * @param[in]	active	: 表示するか.
	 */
	public static void SetShowExAttackButton( bool active )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		if(MainGameInput.Instance._exAttackButton == null)
		{
			return;
		}

		// SetActive is called only when the visibility actually changes.
		if(MainGameInput.Instance._exAttackButton.activeSelf != active)
		{
			MainGameInput.Instance._exAttackButton.SetActive( active );
		}
	}

	/**
	 * @brief       Fire_Buttonが押されたときのデリゲートを設定.
	 * @param[in]	target	: SendMessageするターゲット.
	 * @param[in]	method	: delegateするメソッド名.
	 */
	public static void SetFireButtonDelegate( GameObject target, string method )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		MainGameInput.Instance._fireButtonDelegate			= method;
		MainGameInput.Instance._fireButtonDelegateTarget	= target;
	}

	/**
	 * @brief       Jump_Buttonが押されたときのデリゲートを設定.
	 * @param[in]	target	: SendMessageするターゲット.
	 * @param[in]	method	: delegateするメソッド名.
	 */
	public static void SetJumpButtonDelegate( GameObject target, string method )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		MainGameInput.Instance._jumpButtonDelegate		= method;
		MainGameInput.Instance._jumpButtonDelegateTarget = target;
	}

	/**
	 * @brief       ExAttack_Buttonが押されたときのデリゲートを設定.
	 * @param[in]	target	: SendMessageするターゲット.
	 * @param[in]	method	: delegateするメソッド名.
	 */
	public static void SetExAttackButtonDelegate( GameObject target, string method )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		MainGameInput.Instance._exAttackButtonDelegate		= method;
		MainGameInput.Instance._exAttackButtonDelegateTarget = target;
	}

	/**
	 * @brief       Turbo_Buttonが押された(押している最初だけ)のデリゲートを設定.
	 * @param[in]	target	: SendMessageするターゲット.
	 * @param[in]	method	: delegateするメソッド名.
	 */
	public static void SetTurboButtonOnPushDelegate( GameObject target, string method )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		// This also replaces the target used by the release delegate.
		MainGameInput.Instance._turboButtonOnPushDelegate	= method;
		MainGameInput.Instance._turboButtonDelegateTarget = target;
	}

	/**
	 * @brief       Turbo_Buttonが離された(離した最初だけ)のデリゲートを設定.
	 * @param[in]	target	: SendMessageするターゲット.
	 * @param[in]	method	: delegateするメソッド名.
	 */
	public static void SetTurboButtonOnReleaseDelegate( GameObject target, string method )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		// This also replaces the target used by the push delegate.
		MainGameInput.Instance._turboButtonOnReleaseDelegate = method;
		MainGameInput.Instance._turboButtonDelegateTarget = target;
	}

	/**
	 * @brief       左スティックの入力されている方向ベクトルの取得.
	 * @return			スティックの量.
	 */
	public static Vector3 GetMoveVec()
	{
		if(MainGameInput.Instance == null)
		{
			return Vector3.zero;
		}
		return MainGameInput.Instance._moveVec;
	}

	/**
	 * @brief       右スティックの入力されている方向ベクトルの取得.
	 * @return			スティックの量.
	 */
	public static Vector3 GetMoveVecSub()
	{
		if(MainGameInput.Instance == null)
		{
			return Vector3.zero;
		}
		return MainGameInput.Instance._moveVecSub;
	}

	/**
	 * @brief       ターボのゲージを設定.
	 * @param[in]	current	: 現在の値.
	 * @param[in]	max		: 最大値.
	 */
	public static void SetTurboGaugeParam( float current, float max )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		if(MainGameInput.Instance._turboGauge == null)
		{
			return;
		}

		MainGameInput.Instance._turboGauge.SetParam( current, max );
	}

	/**
	 * @brief       攻撃のゲージを設定.
	 * @param[in]	current	: 現在の値.
	 * @param[in]	max		: 最大値.
	 */
	public static void SetAttackGaugeParam( float current, float max )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		if(MainGameInput.Instance._attackGauge == null)
		{
			return;
		}

		MainGameInput.Instance._attackGauge.SetParam( current, max );
	}

	/**
	 * @brief       エクストラ攻撃のゲージを設定.
	 * @param[in]	current	: 現在の値.
	 * @param[in]	max		: 最大値.
	 */
	public static void SetExAttackGaugeParam( float current, float max )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		if(MainGameInput.Instance._exAttackGauge == null)
		{
			return;
		}

		MainGameInput.Instance._exAttackGauge.SetParam( current, max );
	}

	/**
	 * @brief       弾数の設定.
	 * @param[in]	count	: 現在の弾数.
	 */
	public static void SetAttackCountParam( int count )
	{
		if(MainGameInput.Instance == null)
		{
			return;
		}

		if(MainGameInput.Instance._attackCount == null)
		{
			return;
		}

		MainGameInput.Instance._attackCount.text = count.ToString();
	}
	
	// Use this for initialization
	void Start ()
	{
		//	左スティックのコールバックを登録.
		if(_inputHandler)
		{
			// Assignment replaces any callbacks already on the handler.
			_inputHandler._onPointerUp		= new InputEventHandler.InputEvent( OnPointerUpMainStick );
			_inputHandler._onPointerDown	= new InputEventHandler.InputEvent( OnPointerDownMainStick );
			_inputHandler._onPointerDrag	= new InputEventHandler.InputEvent( OnPointerDragMainStick );
		}

		//	右スティックのコールバックを登録.
		if(_inputHandlerSub)
		{
			_inputHandlerSub._onPointerUp		= new InputEventHandler.InputEvent( OnPointerUpSubStick );
			_inputHandlerSub._onPointerDown		= new InputEventHandler.InputEvent( OnPointerDownSubStick );
			_inputHandlerSub._onPointerDrag		= new InputEventHandler.InputEvent( OnPointerDragSubStick );
		}
	}

	private float	__dbgTimer = 0f;
	private bool	__dbgFlg	= false;
	private bool	__dbgFlg2	= false;
	private bool 	__dbgFlg3	= false;

	//	Update.
	public void Update ( )
	{

	}

	/**
	 * @brief       指定された座標を補正.
	 * @param[in]   touchPos	: 指定座標.
	 * @return			補正後の座標.
	 */
	private Vector2 ConvertTouchPos( Vector2 touchPos )
	{
		if(_canvasRect == null)
		{	return Vector2.zero;	}

		// Moves the origin to the screen center, then scales to canvas units. Example: screen
		// width 1920, canvas width 1280, x 1440 gives (1440-960)/1920*1280 = 320.
		touchPos.x = (touchPos.x - Screen.width / 2.0f) / Screen.width * _canvasRect.sizeDelta.x;
		touchPos.y = (touchPos.y - Screen.height / 2.0f) / Screen.height * _canvasRect.sizeDelta.y;

		return touchPos;
	}

	/**
	 * @brief       現在タッチされている座標の取得.
	 * @return			タッチ座標.
	 */
	private Vector2 GetCurrentTouchPos()
	{
		Vector2 pos = Vector2.zero;
		// Uses the first touch when there is one, and otherwise the mouse position.
		if(Input.touchCount > 0)
		{
			pos = Input.GetTouch(0).position;
		}
		else
		{
			pos = (Vector2)Input.mousePosition;
		}

		pos = ConvertTouchPos(pos);

		return pos;
	}

	/**
	 * @brief       攻撃ボタンが押されたときに呼ぶ.
	 */
	public void OnPushFireButton()
	{
		// Only the target is checked. The method name is sent as stored.
		if(_fireButtonDelegateTarget != null)
		{
			_fireButtonDelegateTarget.SendMessage(_fireButtonDelegate);
		}
	}

	/**
	 * @brief       ジャンプボタンが押されたときに呼ぶ.
	 */
	public void OnPushJumpButton()
	{
		if(_jumpButtonDelegateTarget != null)
		{
			_jumpButtonDelegateTarget.SendMessage(_jumpButtonDelegate);
		}
	}

	/**
	 * @brief       エクストラ攻撃ボタンが押されたときに呼ぶ.
	 */
	public void OnPushExAttackButton()
	{
		if(_exAttackButtonDelegateTarget != null)
		{
			_exAttackButtonDelegateTarget.SendMessage(_exAttackButtonDelegate);
		}
	}

	/**
	 * @brief       ターボボタンが押されたときに呼ぶ.
	 */
	public void OnPushTurboButton()
	{
		if(_turboButtonDelegateTarget != null)
		{
			_turboButtonDelegateTarget.SendMessage(_turboButtonOnPushDelegate);
		}
	}

	/**
	 * @brief       ターボボタンが離されたときに呼ぶ.
	 */
	public void OnReleaseTurboButton()
	{
		if(_turboButtonDelegateTarget != null)
		{
			_turboButtonDelegateTarget.SendMessage(_turboButtonOnReleaseDelegate);
		}
	}

	/**
	 * @brief       左スティックが押されたときのコールバック.
	 */
	public void OnPointerDownMainStick( PointerEventData eventData )
	{
	}

	/**
	 * @brief       左スティックがドラッグされたときのコールバック.
	 * @param[in]		eventData : 座標情報.
	 */
	public void OnPointerDragMainStick( PointerEventData eventData )
	{
		if(_stick == null)
		{	return;	}
		
		if(_stickBG == null)
		{	return;	}

		if(_canvasRect == null)
		{	return;	}

		// Both the touch and the background center go through the same conversion, so their
		// difference is in canvas units.
		Vector2 touchPos		= ConvertTouchPos( eventData.position );
		Vector2 bgCenter		= _stickBG.transform.position;

		bgCenter.x	= (bgCenter.x - Screen.width / 2.0f) / Screen.width * _canvasRect.sizeDelta.x ;
		bgCenter.y	= (bgCenter.y - Screen.height / 2.0f) / Screen.height * _canvasRect.sizeDelta.y ;

		// Offset from the stick center. Its direction and its full, unclamped length are kept
		// separately.
		Vector2 bgTopPosDir = touchPos - bgCenter;
		Vector2 normalizeTop = bgTopPosDir.normalized;
		float	baseLength = bgTopPosDir.magnitude;
		float length = baseLength;

		// The knob is drawn at most _maxLength (128) from the center.
		if(length > _maxLength)
		{
			length = _maxLength;
		}

		_stick.transform.localPosition = normalizeTop * length;

		//	移動のベクトルの設定.
		if(baseLength <= _distanceToStartMove)
		{
			// A drag within the 24-unit dead zone stops movement, but the knob still follows the
			// finger.
			_moveVec = Vector3.zero;
		}
		else
		{
			//	_distanceToStartMove 以下は止まらせたいから引く.
			baseLength -= _distanceToStartMove;
			if(baseLength <= 0f)
			{
				return;
			}

			// Worked example: a drag of 88 units gives (88-24)/128 = 0.5. Full strength needs
			// 24+128 = 152 units, beyond the point where the knob stops.
			if(baseLength > _maxLength)
			{
				baseLength = _maxLength;
			}

			// Guards against division by zero if _maxLength is changed to 0.
			if(_maxLength != 0f)
			{
				baseLength /= _maxLength;
			}
			// Output length stays in 0–1, in canvas XY. Callers map it to world axes.
			_moveVec = normalizeTop * baseLength;
		}
	}

	/**
	 * @brief       左スティックが離されたときのコールバック.
	 */
	public void OnPointerUpMainStick( PointerEventData eventData )
	{
		// Releasing always zeroes movement and recenters the knob.
		_moveVec = Vector3.zero;
		if(_stick)
		{
			_stick.transform.localPosition = Vector3.zero;
		}
	}

	/**
	 * @brief       右スティックが押されたときのコールバック.
	 */
	public void OnPointerDownSubStick( PointerEventData eventData )
	{
	}

	/**
	 * @brief       右スティックがドラッグされたときのコールバック.
	 * @param[in]		eventData : 座標情報.
	 */
	public void OnPointerDragSubStick( PointerEventData eventData )
	{
		if(_subStick == null)
		{	return;	}
		
		if(_subStickBG == null)
		{	return;	}

		if(_canvasRect == null)
		{	return;	}

		Vector2 touchPos		= ConvertTouchPos( eventData.position );
		Vector2 bgCenter		= _subStickBG.transform.position;

		bgCenter.x	= (bgCenter.x - Screen.width / 2.0f) / Screen.width * _canvasRect.sizeDelta.x ;
		bgCenter.y	= (bgCenter.y - Screen.height / 2.0f) / Screen.height * _canvasRect.sizeDelta.y ;

		Vector2 bgTopPosDir = touchPos - bgCenter;
		//	上下だけなのでy方向は0.
		bgTopPosDir.y = 0f;
		// With y zeroed, the direction is ±X or zero, so this stick reports only horizontal input.
		Vector2 normalizeTop = bgTopPosDir.normalized;
		float	baseLength = bgTopPosDir.magnitude;
		
		float length = baseLength;
		// The knob and output clamp at 120 units on this stick.
		if(length > _maxLengthSub)
		{
			length = _maxLengthSub;
		}

		_subStick.transform.localPosition = normalizeTop * length;

		//	移動のベクトルの設定.
		if(baseLength <= _distanceToStartMoveSub)
		{
			_moveVecSub = Vector3.zero;
		}
		else
		{
			//	_distanceToStartMoveSub 以下は止まらせたいから引く.
			baseLength -= _distanceToStartMoveSub;
			if(baseLength <= 0f)
			{
				return;
			}

			if(baseLength > _maxLengthSub)
			{
				baseLength = _maxLengthSub;
			}

			if(_maxLengthSub != 0f)
			{
				// Example: 60 units past the dead zone gives 60/120 = 0.5.
				baseLength /= _maxLengthSub;
			}
			_moveVecSub = normalizeTop * baseLength;
		}
	}

	/**
	 * @brief       右スティックが離されたときのコールバック.
	 */
	public void OnPointerUpSubStick( PointerEventData eventData )
	{
		// Releasing zeroes the output and recenters the knob.
		_moveVecSub = Vector3.zero;
		if(_subStick)
		{
			_subStick.transform.localPosition = Vector3.zero;
		}
	}
}
