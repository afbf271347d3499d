/*
 * Shows a blocker with a message while network work is running, and hides it once nothing reports
 * busy. Show finds a target canvas, sets the text, activates the blocker and moves it to the
 * front. Update then polls NetworkManager and PhotonNetworkManager every frame. When both are idle
 * it starts a one-frame close countdown.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HardLock時等にネットワーク関連で入れるブロッカー
/// ブロッカー自身がFading機能を持っている
/// </summary>
public class Networking : SingletonMonoBehaviour<Networking>
{
	[SerializeField] Text _showText;

	[SerializeField] Canvas _targetCanvas;
	
	/// <summary>
	/// -1 means no close is pending. SetClose sets it to 1, so the next Update lowers it to 0 and
	/// deactivates the object.
	/// </summary>
	int _closeCount = -1;

	void Start()
	{
		base.gameObject.SetActive(false);
	}

	public void CheckCanvas()
	{
		// Once a canvas is held, no new search or re-parenting happens until Unity reports that
		// canvas as null, for example after it is destroyed.
		if (_targetCanvas != null) {
			return;
		}

		// ネットワーク中、通常ではシーン名はLauncherである
		GameObject obj = GameObject.Find( "Canvas" );
		
		if( obj ){
			_targetCanvas = obj.GetComponent<Canvas>();
		}

		if (_targetCanvas == null) {
			_targetCanvas = GameObject.FindObjectOfType<Canvas> ();
		}

		if (_targetCanvas == null) {
			return;
		}

		// A canvas named DebugConsole is rejected and the field is cleared, so the next call
		// searches again.
		if (_targetCanvas.name == "DebugConsole") {
			_targetCanvas = null;
			return;
		}

		Common.SetParent2D(Instance.transform, _targetCanvas.transform, false);
	}

	public static void Show(string str)
	{
		if(Instance == null){
			return;
		}
		
		// 現在のCanvasを特定する
		Instance.CheckCanvas();

		// 文字を変えて表示
		Instance.ChangeText(str);
		Instance.gameObject.SetActive(true);
		// Cancels any pending close, so a Show right after SetClose keeps the blocker visible.
		Instance._closeCount = -1;
		Instance.transform.SetAsLastSibling();
	}
	
	public void SetClose(){
		_closeCount = 1;
	}
	
	void Update()
	{
		// 閉じるカウンタ （処理速度の兼ね合いで数字を変更）
		if (_closeCount != -1) {
			_closeCount--;
			if (_closeCount <= 0) {
				gameObject.SetActive (false);
			}
			// Returning here skips the busy poll while a close is counting down.
			return;
		}
		
		// Canvas変更チェック
		this.CheckCanvas();
		
		if ((SingletonMonoBehaviour<NetworkManager>.Instance == null || SingletonMonoBehaviour<NetworkManager>.Instance.IsBusy == false) &&
		    (PhotonNetworkManager.IsBusy() == false)) {
			SetClose ();
		}
	}
	
	public void ChangeText(string text)
	{
		if (_showText) {
			_showText.text = text;
		}
	}
}
