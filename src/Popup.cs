/*
 * Base MonoBehaviour for modal dialogs. Pop fills in the text, picks which buttons show and stores
 * one callback per button. Update then drives a mode machine from PopWait through OpenWait, Main
 * and CloseWait to End, where the GameObject destroys itself. The panel and raycast blocker stay
 * hidden until the pop delay runs out, and the open and close steps wait on a
 * PopupAnimationController found among the children. Button handlers act only in Main: they record
 * a PopResult, start closing and then call the matching delegate, while subclasses extend
 * behaviour through UpdateMain and the button handlers.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ポップアップ基底クラス
/// </summary>
public class Popup : MonoBehaviour
{
	// ポップアップタイプ
	public enum PopButtonType
	{
		OK,
		YesNo,
	}

    // 結果
    public enum PopResult
    {
        OK,
        Yes,
        No,
    }

	// 行の高さとか
	private static int t_baseHeight		 = 520;
	private static int t_oneLineHeight	 = 48;

	[SerializeField]
	protected RectTransform	_popupBase = null;			// ポップアップ枠
	[SerializeField]
	protected Text			_popupText = null; 			// テキスト
	[SerializeField]
	protected RectTransform	_rayBlock = null; 			// ブロック用RayCastTarget
	[SerializeField]
	protected RectTransform	_buttonOK = null; 			// OKボタン
	[SerializeField]
	protected RectTransform	_buttonYES = null;			// YESボタン
	[SerializeField]
	protected RectTransform _buttonNO = null;			// NOボタン

	protected PopupAnimationController	_animController;
	protected Popup	_parentPopup;

	/// <summary>
	/// Set by Pop and read by ForceClose to choose which result stands for a dismissal.
	/// </summary>
	protected PopButtonType	_currentPopButtonType;
	/// <summary>
	/// Starts as None, so Update does nothing until Pop is called. The open and close waits advance
	/// only when _animController was found, because both check it before changing mode.
	/// </summary>
	protected PopMode		_currentMode;
    protected PopResult     _currentResult;
	protected float			_waitTime;

	// デリゲート
	public delegate void PopupDelegate();

	protected PopupDelegate _onPushOKDelegate;
	protected PopupDelegate _onPushYesDelegate;
	protected PopupDelegate _onPushNoDelegate;

	/// <summary>
	/// ポップのモード
	/// </summary>
	protected enum PopMode {
		None,
		PopWait,
		OpenWait,
		Main,
		CloseWait,
		End,
	}

	/// <summary>
	/// 閉じる際の処理待ち中
	/// </summary>
	/// <returns>The close.</returns>
	public bool IsClose()
	{
		// なんかいろいろ終了判定
		return (_currentMode == PopMode.CloseWait || _currentMode == PopMode.End);
	}

	/// <summary>
	/// ポップアップの処理結果
	/// </summary>
	/// <returns>The result.</returns>
	public PopResult GetResult()
	{
		return _currentResult;
	}

	/// <summary>
	/// 親ポップアップのセット
	/// </summary>
	/// <param name="parentPopup">Parent popup.</param>
	public void SetParentPopup(Popup parentPopup)
	{
		_parentPopup = parentPopup; 
	}
	
	/// <summary>
	/// ポップアップ表示
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="type">Type.</param>
	/// <param name="popWaitTime">Pop wait time.</param>
	/// <param name="onPushOKDelegate">On push ok delegate.</param>
	/// <param name="onPushYesDelegate">On push yes delegate.</param>
	/// <param name="onPushNoDelegate">On push no delegate.</param>
	public void Pop(string text, PopButtonType type, float popWaitTime = 0f, PopupDelegate onPushOKDelegate = null, 
					PopupDelegate onPushYesDelegate = null, PopupDelegate onPushNoDelegate = null)
	{
		SoundManager.PlaySE(SoundManager.SE_Type.PopOpen);

		_currentPopButtonType = type;

		// なんかデリゲートの受付
		_onPushOKDelegate	= onPushOKDelegate; 
		_onPushYesDelegate	= onPushYesDelegate; 
		_onPushNoDelegate	= onPushNoDelegate;

		// テキスト
		if (_popupText && _popupBase) {
			_popupText.text = text;
		}
		SetButtonActive(type);

		// The panel is not shown here; UpdatePopWait shows it once _waitTime runs out, so calling
		// Pop right after instantiation is not undone by Start hiding the panel.
		_currentMode = PopMode.PopWait;
		_waitTime	 = popWaitTime;
	}

	/// <summary>
	/// 強制終了
	/// </summary>
	public void ForceClose()
	{
		// A dismissal maps to OK for a single-button popup and to No for a Yes/No one, and no
		// delegate runs. Unlike the button handlers, this does not check the mode.
		if (_currentPopButtonType == Popup.PopButtonType.OK) {
			_currentResult = PopResult.OK;
		}
		if (_currentPopButtonType == Popup.PopButtonType.YesNo) {
			_currentResult = PopResult.No;
		}
		ClosePop();
	}

	/// <summary>
	/// 文字列の「特定キャラの数」をカウントする
	/// </summary>
	/// <returns>The char.</returns>
	/// <param name="str">String.</param>
	/// <param name="c">C.</param>
	public int CountChar(string str, string c)
	{
		// Counts how much removing every occurrence of c shortens str: for "x,y,z" and "," it
		// gives 5 - 3 = 2. If c has several characters, the result is the number of occurrences
		// times its length, and an empty c makes String.Replace throw.
		return str.Length - str.Replace(c, string.Empty).Length;
	}

    /// <summary>
    /// Runs before the first Update and hides the panel and blocker, so nothing shows during the
    /// PopWait delay.
    /// </summary>
    protected virtual void Start()
	{
		// アニメーションコントローラ取得.
		_animController = this.GetComponentInChildren<PopupAnimationController>();
		// ポップアップ非表示
		SetPopupActive(false);
	}

	// モード別更新
	protected virtual void Update()
	{
		switch (_currentMode){
			case PopMode.None:
				break;
			case PopMode.PopWait:
				UpdatePopWait();
				break;
			case PopMode.OpenWait:
				UpdateOpenWait();
				break;
			case PopMode.Main:
				UpdateMain();
				break;
			case PopMode.CloseWait:
				UpdateCloseWait();
				break;
			case PopMode.End:
				UpdateEnd();
				break;
		}
	}
	
	// ポップゆるす
	private void UpdatePopWait()
	{
		_waitTime -= Time.deltaTime;
		// The wait ends only once the remaining time drops below zero. A wait of 0 shows the popup
		// on the first Update, and 0.5 seconds at 60 fps takes about 31 frames.
		if (_waitTime < 0) {
			SetPopupActive(true);
			if (_animController) {
				_animController.SetAnimation(PopupAnimationController.AnimType.PopupOpen);
			}
			_currentMode = PopMode.OpenWait;
		}
	}
	
	// 開き待ち
	private void UpdateOpenWait()
	{
		if (_animController && _animController.IsEndAnimation()) {
			_currentMode = PopMode.Main;
		}
	}

	// メイン
	protected virtual void UpdateMain()
	{
	}
	
	// 閉じるの待ち
	private void UpdateCloseWait()
	{
		if (_animController && _animController.IsEndAnimation()) {
			_currentMode = PopMode.End;
		}
	}
	
	// 死亡
	private void UpdateEnd()
	{
		// IsClose already reports true in CloseWait and End, so callers stop waiting before this
		// destroy.
		Destroy(gameObject);
	}

	/// <summary>
	/// ポップアップ全体の表示非表示
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	private void SetPopupActive(bool active)
	{
		if (_popupBase) {
			_popupBase.gameObject.SetActive(active);
		}
		if (_rayBlock) {
			_rayBlock.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// ボタン名セット
	/// </summary>
	/// <param name="buttonType">Button type.</param>
	/// <param name="setText">Set text.</param>
	protected void SetButtonName(PopResult buttonType, string setText)
	{
		Text startText = null;
		RectTransform rt = null;
		switch (buttonType) {
			case PopResult.OK:
				rt = _buttonOK;
				break;
			case PopResult.Yes:
				rt = _buttonYES;
				break;
			case PopResult.No:
				rt = _buttonNO;
				break;
		}
		// Nothing happens for a button that is unassigned or has no Text among its children;
		// otherwise the first Text found gets the label.
		if (rt) {
			startText = rt.GetComponentInChildren<Text>();
			if (startText) {
				startText.text = setText;
			}
		}
	}

	/// <summary>
	/// ボタンの表示非表示切り替え
	/// </summary>
	/// <param name="type">Type.</param>
	protected void SetButtonActive(PopButtonType type)
	{
		// Every button is hidden first, so a popup reused with a different type keeps no leftover
		// buttons.
		if (_buttonOK) {
			_buttonOK.gameObject.SetActive(false);
		}
		if (_buttonYES) {
			_buttonYES.gameObject.SetActive(false);
		}
		if (_buttonNO) {
			_buttonNO.gameObject.SetActive(false);
		}
		switch (type) {
			case PopButtonType.OK:
				if (_buttonOK) {
					_buttonOK.gameObject.SetActive(true);
				}
				break;
			case PopButtonType.YesNo:
				if (_buttonYES) {
					_buttonYES.gameObject.SetActive(true);
				}
				if (_buttonNO) {
					_buttonNO.gameObject.SetActive(true);
				}
				break;
		}
	}

	/// <summary>
	/// ポップアップを閉じる
	/// </summary>
	protected void ClosePop(bool playSe = true)
	{
		if (_animController) {
			_animController.SetAnimation(PopupAnimationController.AnimType.PopupClose);
		}
		_currentMode = PopMode.CloseWait;
	}

	/// <summary>
	/// OKボタンが押された際の処理
	/// </summary>
	public virtual void ButtonPushOK()
	{
		// The Main check drops presses made during the open and close animations. It also drops
		// repeat presses, since ClosePop moves the mode to CloseWait.
		if (_currentMode != PopMode.Main) {
			return;
		}
		_currentResult = PopResult.OK;
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
		ClosePop(false);
		// The delegate runs after closing has started, so IsClose already returns true inside it.
		if (_onPushOKDelegate != null) {
			_onPushOKDelegate();
		}
	}

	/// <summary>
	/// Yesボタンが押された際の処理
	/// </summary>
	public virtual void ButtonPushYES()
	{
		if (_currentMode != PopMode.Main) {
			return;
		}
		_currentResult = PopResult.Yes;
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
		ClosePop(false);
		if (_onPushYesDelegate != null) {
			_onPushYesDelegate();
		}
	}

	/// <summary>
	/// Noボタンが押された際の処理
	/// </summary>
	public virtual void ButtonPushNO()
	{
		if (_currentMode != PopMode.Main) {
			return;
		}
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
		_currentResult = PopResult.No;
		ClosePop(true);
		if (_onPushNoDelegate != null) {
			_onPushNoDelegate();
		}
	}
}
