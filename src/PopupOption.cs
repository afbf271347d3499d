using UnityEngine;

/// <summary>
/// Menu popup whose buttons open further popups or external pages; these buttons do not close it,
/// except logout.
/// </summary>
public class PopupOption: Popup
{
	//------ public メンバ変数宣言ここまで ---

	//------ private, protected メンバ変数宣言ここまで ---

	//------ public メンバ関数宣言ここまで ---

	//----------------

	// 名前変更
	public void OnPushNameChange()
	{
		PopupManager.OpenPopupChangeNickName();
	}

	// サウンド設定
	public void OnPushSound()
	{
		PopupManager.OpenPopupSoundOption();
	}

	// Twitter
	public void OnPushOpenTwitter()
	{
		NetworkManager.ShowTwitter();
	}

	// AppStore
	public void OnPushOpenAppStore()
	{
		NetworkManager.ShowAppPage();
	}

	// ログアウト
	public void OnPushLogOut()
	{
		if (NetworkManager.Instance)
		{
			// Passing true to Logout and then clearing the disconnect flag must happen before this
			// popup closes.
			NetworkManager.Instance.Logout(true);
		}
		LoginScene.SetDisconnectFlag(false);
		ClosePop(true);
	}
} // class PopupOption
