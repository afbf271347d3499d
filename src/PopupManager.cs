/*
 * Singleton that instantiates popup prefabs under a shared canvas and returns the configured popup
 * component. Each static Open method first checks that the singleton exists. It then passes one
 * serialized prefab to BasicCreateFromPrefab, fetches the matching component, calls Pop with a
 * fixed button type, and returns that component. BasicCreateFromPrefab resolves the canvas lazily
 * through CheckCanvasRoot, so a popup requested before this object's Start still finds a parent.
 * Each failing step returns null, and callers test the result before use.
 */
using UnityEngine;

public class PopupManager : SingletonMonoBehaviour<PopupManager>
{
	public enum eType
	{
		Popup,
	}

	//------ public メンバ変数宣言ここまで ---

	[SerializeField]
	protected GameObject _popupPrefab = null;
	/// <summary>
	/// Each prefab field feeds exactly one Open method below. Leaving a field unassigned in the
	/// inspector makes that method return null without creating anything.
	/// </summary>
	[SerializeField]
	protected GameObject _popupRoomCreatePrefab = null;
	[SerializeField]
	protected GameObject _popupPlayerInfoPrefab = null;
	[SerializeField]
	protected GameObject _popupCharacterChangePrefab = null;
	[SerializeField]
	protected GameObject _popupJoinPassword = null;
	[SerializeField]
	protected GameObject _popupRanking = null;
	[SerializeField]
	protected GameObject _popupSelectRanking = null;
	[SerializeField]
	protected GameObject _popupOption = null;
	[SerializeField]
	protected GameObject _popupChangeNickName = null;
	[SerializeField]
	protected GameObject _popupChannelChange = null;
	[SerializeField]
	protected GameObject _popupSendUserReport = null;
	[SerializeField]
	protected GameObject _popupSoundOption = null;
	[SerializeField]
	protected GameObject _popupCampaign = null;
	[SerializeField]
	protected GameObject _popupRoomPlayerList = null;

	/// <summary>
	/// Parent for every popup, filled by the first successful CheckCanvasRoot and reused
	/// afterwards. Unity's overloaded bool test treats a destroyed canvas as missing, so the search
	/// runs again after a scene change destroys it.
	/// </summary>
	protected Canvas _canvasRoot = null;

	//------ private, protected メンバ変数宣言ここまで ---

	//------ public メンバ関数宣言ここまで ---

	// Start is called before the first frame update
	void Start()
	{
		// キャンバスの参照を取得
		CheckCanvasRoot();
	}

	// キャンバスの参照を取得する
	private bool CheckCanvasRoot()
	{
		// 存在していれば戻る
		if (_canvasRoot)
		{
			// A cached canvas short-circuits both scene searches. This matters because every popup
			// creation calls this method.
			return true;
		}

		// ポップアップの親キャンバス探す
		GameObject findCanvas = GameObject.Find("PopupCanvas");
		// The object named PopupCanvas is tried first. If that object is absent or has no Canvas
		// component, the method falls back to whichever active Canvas FindObjectOfType returns
		// first, which can be any canvas in the scene.
		if (findCanvas)
		{
			// キャンバスを取得
			_canvasRoot = findCanvas.GetComponent<Canvas>();
			if (_canvasRoot)
			{
				return true;
			}
		}

		// キャンバス探す
		_canvasRoot = FindObjectOfType<Canvas>();
		if (_canvasRoot)
		{
			return true;
		}

		// False only when no active canvas exists at all. Creation then returns null instead of
		// building a parentless popup.
		return false;
	}

	// ポップアップ生成命令
	protected GameObject BasicCreateFromPrefab(GameObject prefab)
	{
		// 参照が無ければ生成を失敗する
		if (CheckCanvasRoot() == false)
		{
			return null;
		}
		// The canvas is checked before the prefab, so a missing canvas is reported the same way as
		// a missing prefab: a null return.
		if (prefab == null)
		{
			return null;
		}

		// ポップアップを生成
		GameObject instance = Instantiate(prefab) as GameObject;

		// 親設定
		Common.SetParent2D(instance.transform, _canvasRoot.transform, false);

		// 割り込みを防ぐため、後方に移動させておく。
		if (_canvasRoot)
		{
			// This reorders the canvas itself among its siblings, not the new popup inside it.
			_canvasRoot.transform.SetAsLastSibling();
		}

		// 返却
		return instance;
	}

	// ポップアップ生成
	public static Popup OpenPopup(string text
																, Popup.PopButtonType buttonType = Popup.PopButtonType.OK
																, float popWaitTime = 0.0f
																, Popup.PopupDelegate onPushOKDelegate = null
																, Popup.PopupDelegate onPushYesDelegate = null
																, Popup.PopupDelegate onPushNoDelegate = null)
	{
		// With no PopupManager instance, nothing is created and null is returned. Every Open
		// method below starts with the same guard.
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupPrefab);

		// Null here means the canvas or the prefab was missing.
		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		Popup popup = instance.GetComponent<Popup>();
		// If the prefab has no Popup component, Pop is skipped and null is returned even though
		// the instance was already created.
		if (popup)
		{
			// Only this general popup forwards caller text, wait time and all three delegates. The
			// specialised methods below pass empty text and zero wait, and only
			// OpenPopupRoomCreate passes delegates through.
			popup.Pop(text, buttonType, popWaitTime
				, onPushOKDelegate, onPushYesDelegate, onPushNoDelegate);
		}

		return popup;
	}

	// ポップアップ生成 : ルーム情報
	public static PopupCreateRoom OpenPopupRoomCreate(Popup.PopupDelegate onPushYesDelegate = null, Popup.PopupDelegate onPushNoDelegate = null)
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupRoomCreatePrefab);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupCreateRoom popup = instance.GetComponent<PopupCreateRoom>();
		if (popup)
		{
			// The OK delegate is null. The Yes and No callbacks come from the caller, so the
			// response to confirming a new room lives with whoever opened it.
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null
				, onPushYesDelegate, onPushNoDelegate);
		}

		return popup;
	}

	// ポップアップ生成 : プレイヤー情報
	public static PopupPlayerInfo OpenPopupPlayerInfo()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupPlayerInfoPrefab);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupPlayerInfo popup = instance.GetComponent<PopupPlayerInfo>();
		if (popup)
		{
			// Opened with a single OK button and no callback. Its content is supplied afterwards
			// by calling Setup on the returned component.
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : キャラ変更
	public static PopupCharacterChange OpenPopupCharacterChange()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupCharacterChangePrefab);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupCharacterChange popup = instance.GetComponent<PopupCharacterChange>();
		if (popup)
		{
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : パスワード
	public static PopupJoinPassword OpenPopupJoinPassword()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupJoinPassword);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupJoinPassword popup = instance.GetComponent<PopupJoinPassword>();
		if (popup)
		{
			// YesNo buttons with no delegates attached here, so any reaction to the entered
			// password happens outside this method.
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : ランキング
	public static RankingPopup OpenPopupRanking()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupRanking);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		RankingPopup popup = instance.GetComponent<RankingPopup>();
		if (popup)
		{
			// Opened empty with OK. The caller loads the data afterwards, as PopupSelectRanking
			// does with ExecGetRankingData.
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : ランキング選択
	public static PopupSelectRanking OpenPopupSelectRanking()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupSelectRanking);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupSelectRanking popup = instance.GetComponent<PopupSelectRanking>();
		if (popup)
		{
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : オプション
	public static PopupOption OpenPopupOption()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupOption);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupOption popup = instance.GetComponent<PopupOption>();
		if (popup)
		{
			// The returned options popup opens further popups itself, so several can be stacked on
			// the same canvas.
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : 名前変更
	public static PopupChangeNickName OpenPopupChangeNickName()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupChangeNickName);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupChangeNickName popup = instance.GetComponent<PopupChangeNickName>();
		if (popup)
		{
			// YesNo with no delegates. The popup's own handlers act on the input.
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : チャンネル変更
	public static PopupChangeChannel OpenPopupChangeChannel()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupChannelChange);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupChangeChannel popup = instance.GetComponent<PopupChangeChannel>();
		if (popup)
		{
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : ユーザー通報
	public static PopupSendUserReport OpenPopupSendUserReport()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupSendUserReport);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupSendUserReport popup = instance.GetComponent<PopupSendUserReport>();
		if (popup)
		{
			// Yes on this popup runs PopupSendUserReport's override of ButtonPushYES rather than a
			// delegate. The caller should call Setup on the result before the player presses it.
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : ゲーム音量変更
	public static PopupGameOption OpenPopupSoundOption()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupSoundOption);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupGameOption popup = instance.GetComponent<PopupGameOption>();
		if (popup)
		{
			// The component fetched is PopupGameOption, whose Start reads the current save data
			// into its toggles.
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : キャンペーン
	public static PopupCampaign OpenPopupCampaign()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupCampaign);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupCampaign popup = instance.GetComponent<PopupCampaign>();
		if (popup)
		{
			// Opened with YesNo and no delegates, so both buttons are handled by the component
			// itself.
			popup.Pop(string.Empty, Popup.PopButtonType.YesNo, 0, null);
		}

		return popup;
	}

	// ポップアップ生成 : プレイヤーリスト
	public static PopupRoomPlayers OpenPopupRoomPlayers()
	{
		if (Instance == null)
		{
			return null;
		}

		// ポップアップ生成
		GameObject instance = SingletonMonoBehaviour<PopupManager>.Instance.BasicCreateFromPrefab(SingletonMonoBehaviour<PopupManager>.Instance._popupRoomPlayerList);

		if (instance == null)
		{
			return null;
		}

		// ポップアップボタン時のコールバック指定
		PopupRoomPlayers popup = instance.GetComponent<PopupRoomPlayers>();
		if (popup)
		{
			// This popup builds its rows in its own Start, so nothing beyond Pop is configured
			// here.
			popup.Pop(string.Empty, Popup.PopButtonType.OK, 0, null);
		}

		return popup;
	}

	//------ public メンバ関数宣言ここまで ---
}
