/*
 * Campaign entry popup. Setup stores the title, campaign id, player id and a page address, and the
 * user can open that page, view a notice, or submit an ID with Yes. A non-empty ID closes the
 * popup and starts a coroutine on the NetworkManager. That coroutine sends the entry, polls until
 * the request finishes and reports the outcome in a new popup. On success it also marks the
 * campaign ended in the save data and disables the room's campaign button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupCampaign : Popup
{
	[SerializeField]
	private InputField _inputTwitterID;
	[SerializeField]
	private Text _textTitle;
	/// <summary>
	/// Stays -1 unless Setup runs; on success SendCampaign writes this value into the save data.
	/// </summary>
	private int _campaignID = -1;
	private string _playerLoginID = string.Empty;
	private string _url			  = string.Empty;

	/// <summary>
	/// 各テキストやらをセットしよう
	/// </summary>
	/// <param name="title">Title.</param>
	/// <param name="campaignID">Campaign I.</param>
	/// <param name="playerID">Player I.</param>
	/// <param name="url">URL.</param>
	public void Setup(string title, int campaignID, string playerID, string url)
	{
		// タイトルセット
		if (_textTitle) {
			_textTitle.text = title;
		}
		// キャンペーンID
		_campaignID		= campaignID;
		// プレイヤーID
		_playerLoginID	= playerID;
		// URLをセット
		_url			= url;
	}

	/// <summary>
	/// キャンペーンサイトへ飛ぶ
	/// </summary>
	public void ButtonPushShowCampaign()
	{
		Application.OpenURL(_url);
	}

	/// <summary>
	/// プライバシー
	/// </summary>
	public void ButtonPushShowPrivacy()
	{
		PopupManager.OpenPopup("本アプリにおけるキャンペーンは\n" +
								"本ゲーム開発元である\n" +
								"KCGが独自に行うものであり、\n" +
								"米Apple社・米Google社とは\n" +
								"一切関係がありません。\n\n" +
								"また、送信されたTwitterIDは\n" +
								"抽選のみに利用し、\n" +
								"キャンペーン後は集めた\n" +
								"情報を全て破棄致します。",
								Popup.PopButtonType.OK);
	}

	/// <summary>
	/// 応募
	/// </summary>
	public override void ButtonPushYES()
	{
		// An empty entry keeps this popup open and shows a message instead.
		if (_inputTwitterID.text == string.Empty) {
			PopupManager.OpenPopup("入力を確認して下さい。", PopButtonType.OK);
			return;
		}
		// Closing starts first; the send runs on the NetworkManager, which outlives this popup.
		base.ButtonPushYES();
		SingletonMonoBehaviour<NetworkManager>.Instance?.StartCoroutine(SendCampaign());
	}

	IEnumerator SendCampaign()
	{
		if (_inputTwitterID == null) {
			yield break;
		}
		if (SingletonMonoBehaviour<NetworkManager>.Instance == null) {
			yield break;
		}

		// StartCoroutine runs the body up to the first yield at once, so the ID is read while the
		// popup still exists.
		string twitterID = _inputTwitterID.text;
		SingletonMonoBehaviour<NetworkManager>.Instance.SendCampaign(_playerLoginID, twitterID);
		while(true) {
			// Polls once per frame until the request is no longer busy.
			if (SingletonMonoBehaviour<NetworkManager>.Instance.IsBusy) {
				yield return null;
			}
			else {
				break;
			}
		}
		if (SingletonMonoBehaviour<NetworkManager>.Instance.LastError != NetworkManager.ErrorType.None) {
			PopupManager.OpenPopup("キャンペーン応募失敗", Popup.PopButtonType.OK);
			yield break;
		}
		PopupManager.OpenPopup("キャンペーンに応募しました！\nID:" + twitterID, Popup.PopButtonType.OK);

		// セーブデータを更新
		SaveDataGlobal save = SaveDataManager.GetCurrentSaveData();
		if (save != null) {
			save.SetEndCampaign(_campaignID);
			SaveDataManager.ExecSave();
		}
		// ルームシーンのキャンペーンボタンを無効化
		if (SingletonMonoBehaviour<RoomScene>.Instance) {
			SingletonMonoBehaviour<RoomScene>.Instance.DisableCampaignButton();
		}
	}
}
