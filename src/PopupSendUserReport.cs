/*
 * Report popup. Setup stores the target player and room context. Pressing Yes builds a subject
 * line and a body from the reporter's user data, the typed text and the chat log, sends both
 * through NetworkManager, and opens a confirmation popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSendUserReport : Popup
{
	//------ public メンバ変数宣言ここまで ---

	[SerializeField]
	private InputField _inputContaint = null;
	[SerializeField]
	private Text _targetPlayer = null;

	//------ private, protected メンバ変数宣言ここまで ---

	private int _currentChannel;
	private string  _targetPlayerName = string.Empty;
	private string _targetPlayerID = string.Empty;
	private string _roomName = string.Empty;

	//------ public メンバ関数宣言ここまで ---

	// 通報相手を指定
	public void Setup(string targetPlayerName, string targetPlayerID, string roomName, int currentChannel)
	{
		_targetPlayerName = targetPlayerName;
		_targetPlayerID = targetPlayerID;
		_roomName = roomName;
		_currentChannel = currentChannel;

		if (_targetPlayer)
		{
			_targetPlayer.text = "対象プレイヤー : " + targetPlayerName + "@" + targetPlayerID;
		}
	}

	// 通報開始
	public override void ButtonPushYES()
	{
		//Okボタン SE
		base.ButtonPushYES();

		//Userデータ取得
		UserData p = UserDataManager.GetCurrentUserData();
		// Without current user data nothing is sent and no confirmation appears. The base Yes
		// handling has already run by this point.
		if(p == null)
		{
			return;
		}

		// チャットログを連結する
		string chatLog = string.Empty;

		string[] logList = ChatUIManagement.GetChatLogStrs();
		if(logList != null)
		{
			for (int i = 0; i < logList.Length; i++)
			{
				// Null log entries are skipped, and each kept entry is followed by a blank line.
				// For example, entries "a", null and "b" give "a\n\nb\n\n".
				if (logList[i] == null)
				{
					continue;
				}
				chatLog += logList[i];
				chatLog += "\n\n";
			}
		}

		string mainText = "【の戦通報】" + p.nickname + "@" + p.player_id + "からの通報 Target:" + _targetPlayerName + "@" + _targetPlayerID;

		string inputText = string.Empty;
		// An unassigned input field sends an empty report text, but the report is still sent.
		if(_inputContaint != null)
		{
			inputText = _inputContaint.text;
		}

		string ip = string.Empty;
		ip = Network.player.ipAddress;

		// テキスト作成
		string messageText = "From   : " + p.nickname + "@" + p.player_id + " IP:" + ip
												+ "\nTarget : " + _targetPlayerName + "@" + _targetPlayerID
												+ "\nChannel:" + RoomScene.GetCurrentChannel()
												+ "\nRoomName:" + RoomScene.GetCurrentRoomName()
												+ "\n\n"
												+ "通報文--------" + "\n\n"
												+ inputText + "\n\n"
												+ "通報文ここまで--------\n\n\n"
												+ "以下ログ--------" + "\n\n"
												+ chatLog;

		// 通報送信
		if(NetworkManager.Instance)
		{
			// The body's channel and room name come from RoomScene at send time, not from the
			// values stored by Setup. The confirmation popup opens even if no NetworkManager
			// instance exists.
			NetworkManager.Instance.SendUserReport(mainText, messageText);
		}

		//Popアップ
		PopupManager.OpenPopup("送信しました。", PopButtonType.OK);
	}

	//------ public メンバ関数宣言ここまで ---
}
