/*
 * Runs the lobby screen as a per-frame state machine. It connects to the lobby, then to the chat
 * server, then waits in Main, from which creating or joining a room goes through stepped states
 * until InGame loads the game scene. Most network steps start an operation, then poll
 * PhotonNetworkManager.IsBusy and GetLastError on later frames, so the start call has to come one
 * step before the polling step. Static fields keep the current channel, room name and rate, and
 * the static ChangeChannel and JoinRoomRequest act on the singleton only while it is in Main. The
 * room list is rebuilt into pooled nodes, keeping only rooms on the current channel.
 */
using System;
using UnityEngine;


public class RoomScene : SingletonMonoBehaviour<RoomScene> {

	/// <summary>
	/// Each value has its own Update method, chosen by the switch in Update.
	/// </summary>
	public enum eState
	{
		JoinLobby,
		JoinChat,
		ChatChannelChange,
		Main,
		CreateRoom,
		BeforeJoinRoom,
		JoinRoom,
		InGame,
	}

	[SerializeField] private Transform _roomListNodeParent = null;
	[SerializeField] private GameObject _roomListNodePrefab = null;
	[SerializeField] private FaceImage _faceImage = null;
	[SerializeField] private UnityEngine.UI.Text _textPlayerName = null;
	[SerializeField] private UnityEngine.UI.Text _textRankName = null;
	[SerializeField] private UnityEngine.UI.Text _textPlayerRate = null;
	[SerializeField] private UnityEngine.UI.Text _textPlayerKill = null;
    [SerializeField] private UnityEngine.UI.Text _textPlayerDead = null;
	[SerializeField] private UnityEngine.UI.Text _textChannel = null;
	[SerializeField] private GameObject _campaignButton = null;
	[SerializeField] private UnityEngine.UI.Text _textCampaign = null;
	[SerializeField] private TextGradation _playerNameGradation = null;
	[SerializeField] private RankBadge _rankBadge = null;

	private bool			_connectFailed = false;
	private bool			_enableCampaign = false;
	/// <summary>
	/// Holds the current state and a step counter inside it; every Update method switches on
	/// CurrentStep and moves on with NextStep or ChangeState.
	/// </summary>
	private StateMachine<eState>	_state = new StateMachine<eState>();
	/// <summary>
	/// Target of the pending create or join, shared by the CreateRoom, BeforeJoinRoom, JoinRoom and
	/// InGame steps.
	/// </summary>
	private string				_joinTargetRoom = string.Empty;
	private string				_joinTargetRoomPass = string.Empty;
	/// <summary>
	/// A rate of -1 means the room has no rate limit.
	/// </summary>
	private int					_joinTargetRoomRate = -1;
	private PopupCreateRoom			_popupCreateRoom = null;
	private PopupJoinPassword		_popupJoinPassword = null;
	/// <summary>
	/// AddRoomList asks this pool for a disabled node and instantiates a new one from the prefab
	/// only when none comes back.
	/// </summary>
	private GameObjectPool 	_roomNodePool = new GameObjectPool();

	private GameObject		_createCharacter = null;

	// 初期チャンネル
	private static int	t_currentChannel = 1;

	// 現在の参加中のルーム情報
	private static string t_currentRoomName = "Lobby";
	private static int t_currentRoomRate = -1; // -1ならレートなし

	// 現在の参加中のチャンネル
	public static int GetCurrentChannel() { return t_currentChannel; }

	// 現在の参加中のルーム名を取得
	public static string GetCurrentRoomName() { return t_currentRoomName; }

    // 現在の参加中のルームのレートを取得
    public static int GetCurrentRoomRate() { return t_currentRoomRate; }

	// ルームの名前からハッシュを除去したルーム名を取得
	public static string GetRoomNameRemoveHash(string name)
	{
		// LastIndexOf means only the text from the last "hash:" onward is dropped; "Funhash:123"
		// gives "Fun", and a name without the marker is returned unchanged.
		int lastPos = name.LastIndexOf("hash:");

		string nameNoHash = string.Empty;

		if(lastPos != -1)
		{
			nameNoHash = name.Substring(0, lastPos);
		} else {
			nameNoHash = name;
		}

		return nameNoHash;
	}

	void Start()
	{
		// Only with user data are the Photon player, labels, badge and face set; BGM, room name,
		// campaign and banner run either way.
		var ud = UserDataManager.GetCurrentUserData();
		if(ud != null)
		{
			SetupPhotonPlayer();

			if(_textPlayerName != null) { _textPlayerName.text = ud.nickname; }
			if(_textPlayerRate != null) { _textPlayerRate.text = "RATE " + ud.rate; }	
			if(_textPlayerKill != null) { _textPlayerKill.text = "KILL " + ud.wincount; }	
			if(_textPlayerDead != null) { _textPlayerDead.text = "DEAD " + ud.losecount; }	

            if (_playerNameGradation != null) { _playerNameGradation.SetColor(RankBadge.GetGradationTypeFromRate(ud.rate)); }

            uint win = ud.wincount;
            short rate = ud.rate;

            if(_textRankName != null) { _textRankName.text = RankBadge.GetRankString(win, rate); }
            if (_rankBadge != null) { _rankBadge.SetBadge(win, rate); }

            SetCharacter((PlayerCharacter.eCharacterType)ud.chara_type);
		}

		// タイトルBGM再生
		SoundManager.PlayBGM(SoundManager.BGM_Type.Lobby);

		// ルーム名初期化
		t_currentRoomName = "Lobby";

		// キャンペーンの表示
		SetupCampaign();

		if(SingletonMonoBehaviour<AdMobManager>.Instance)
		{
			SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner();
		}
	}

	// 現在が参加中状態かを取得
	public bool IsMainState() { return (SingletonMonoBehaviour<RoomScene>.Instance._state.CurrentState == eState.Main); }

	// ルームリストを初期化
	public void ClearRoomList()
	{
		if(_roomListNodeParent == null)
		{
			return;
		}

		// Children are only disabled, not destroyed, so the nodes stay under the parent for later
		// reuse.
		for( int i = 0; i < _roomListNodeParent.childCount; i++ )
		{
			if(_roomListNodeParent.GetChild(i) == null){ continue; }
			_roomListNodeParent.GetChild(i).gameObject.SetActive(false);
		}
	}

	public void SetCharacter(PlayerCharacter.eCharacterType type)
	{
		if(_faceImage == null) { return; }
		_faceImage.SetSprite(type);
	}

	// ルームリストに追加
	public void AddRoomList(string roomName, int memberNum, int memberNumMax, string pass, int rate, int channel)
	{
		if(_roomListNodeParent == null) { return; }
		if(_roomListNodePrefab == null) { return; }
		if(_roomNodePool == null) { return; }

		// チャンネル違い
		if(t_currentChannel != channel) { return; }

		// Only rooms on t_currentChannel get this far.
		GameObject node = null;
		node = _roomNodePool.GetDisabledGameObject();

		if(node == null)
		{
			node = GameObject.Instantiate(_roomListNodePrefab);
			_roomNodePool.Add(node);
		}

		RoomListNode roomNode = node.GetComponent<RoomListNode>();
		if(roomNode)
		{
			// The node keeps the full name for joining and shows the name without the hash suffix.
			string nameNoHash = GetRoomNameRemoveHash(roomName);
			roomNode.SetUp(roomName, nameNoHash, memberNum, memberNumMax, pass, rate);
		}

		// Parented before activation, so the node appears only once it is placed in the list.
		Common.SetParent2D(node.transform, _roomListNodeParent, false);
		node.SetActive(true);
	}

	// プレイヤー名をセット
	public void SetPlayerNickName(string name)
	{
		if(_textPlayerName) { _textPlayerName.text = name; }
	}

	// キャンペーンボタンを非表示にする
	public void DisableCampaignButton()
	{
		if(_campaignButton)
		{
			_campaignButton.SetActive(false);
		}
	}

	/// <summary>
	/// Copies the stored user data onto the Photon player; it runs at Start and again before a room
	/// is created or joined, so current values are sent.
	/// </summary>
	private void SetupPhotonPlayer()
	{
		var ud = UserDataManager.GetCurrentUserData();
		if(ud != null)
		{
			PhotonNetworkManager.SetPlayerDataForPhotonPlayer(
				ud.nickname,
				ud.player_id,
				ud.chara_type,
				ud.rate,
				ud.wincount,
				ud.losecount);
		}	
	}

	/// <summary>
	/// UpdateSessionAuto runs every frame, whatever the state.
	/// </summary>
	private void Update()
	{
		switch(_state.CurrentState) {
		case eState.JoinLobby		: UpdateJoinLobby();		break;
		case eState.JoinChat		: UpdateJoinChat();			break;
		case eState.ChatChannelChange:	UpdateChatChannelChange();	break;
		case eState.Main			: UpdateMain();				break;
		case eState.CreateRoom		: UpdateCreateRoom();		break;
		case eState.BeforeJoinRoom	: UpdateBeforeJoinRoom();	break;
		case eState.JoinRoom		: UpdateJoinRoom();			break;
		case eState.InGame			: UpdateInGame();			break;
		}

		// バックグラウンド時はUpdate()が止まるので、UpdateSessionAuto()ではその挙動と、
		// 消される直前にFinishを送信する
		if(SingletonMonoBehaviour<NetworkManager>.Instance) { SingletonMonoBehaviour<NetworkManager>.Instance.UpdateSessionAuto(); }
	}

	// ロビー(最初)への接続開始
	private void UpdateJoinLobby()
	{
		// Step 0 retries StartConnectionToLobby each frame until it returns true. On an error,
		// step 1 shows a popup and moves to step 2, which does nothing, so the scene stays there.
		switch(_state.CurrentStep)
		{
		case 0:
			if(PhotonNetworkManager.StartConnectionToLobby())
			{
				_state.NextStep();
			}
			break;

		case 1:
			if(PhotonNetworkManager.IsBusy() == false)
			{
				if(PhotonNetworkManager.GetLastError() == PhotonNetworkManager.eErrorState.None)
				{
					_state.ChangeState(eState.JoinChat);
				} else {
					switch(PhotonNetworkManager.GetLastError())
					{
						default 				: PopupManager.OpenPopup("ERROR:" + PhotonNetworkManager.GetLastError().ToString(), Popup.PopButtonType.OK); break;
						case PhotonNetworkManager.eErrorState.OnFailedToConnectToPhoton	: PopupManager.OpenPopup("ゲームサーバーへの接続に失敗", Popup.PopButtonType.OK); break;
						case PhotonNetworkManager.eErrorState.OnPhotonMaxCccuReached	: PopupManager.OpenPopup("ゲームサーバーが満員のため接続できませんでした。", Popup.PopButtonType.OK); break;
					}

					// とりあえず処理継続 ポップアップは持たせておく
					_state.NextStep();
				}
			}
			break;

		case 2:
			break;
		}	
	}

	// チャットサーバー(メインチャンネル)への接続開始
	private void UpdateJoinChat()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			Debug.Log("RoomScene:JoinChat");
			if(PhotonNetworkManager.StartConnectionToChat())
			{
				_state.NextStep();
			}
			break;

		case 1:
			if(PhotonNetworkManager.IsBusy() == false)
			{
				if(PhotonNetworkManager.GetLastError() == PhotonNetworkManager.eErrorState.None)
				{
					// Main has to be set first, because ChangeChannel returns without doing
					// anything in any other state; it then switches to ChatChannelChange.
					_state.ChangeState(eState.Main);

					// 現在のチャンネルに接続しなおす
					ChangeChannel(t_currentChannel);
				} else {
					PopupManager.OpenPopup("チャットルームへの接続に失敗\n\nERROR:" + PhotonNetworkManager.GetLastError().ToString(), Popup.PopButtonType.OK);
					// A chat failure still reaches Main, but the channel is not rejoined.
					_state.ChangeState(eState.Main);
				}
			}
			break;
		}	
	}

	// 現在表示中のチャットチャンネルを切り替える処理
	public static void ChangeChannel(int channel) { 
		// The channel only changes in Main; a call made during room creation, for example, is
		// ignored and t_currentChannel keeps its old value.
		if(SingletonMonoBehaviour<RoomScene>.Instance == null) { return ; }

		if(SingletonMonoBehaviour<RoomScene>.Instance._state.CurrentState != eState.Main) { return ; }

		t_currentChannel = channel;

		if(SingletonMonoBehaviour<RoomScene>.Instance._textChannel)
		{
			SingletonMonoBehaviour<RoomScene>.Instance._textChannel.text = "Channel " + t_currentChannel;
		}

		SingletonMonoBehaviour<RoomScene>.Instance._state.ChangeState(eState.ChatChannelChange); 
	}

	// ルームへの入室リクエスト
	public static void JoinRoomRequest(string joinRoomName, string joinRoomPw, int rate)
	{
		// Ignored outside Main; the values it stores are checked in BeforeJoinRoom.
		if(SingletonMonoBehaviour<RoomScene>.Instance == null) { return ; }

		if(SingletonMonoBehaviour<RoomScene>.Instance.IsMainState() == false) { return ; }

		SingletonMonoBehaviour<RoomScene>.Instance._joinTargetRoom = joinRoomName;
		SingletonMonoBehaviour<RoomScene>.Instance._joinTargetRoomPass = joinRoomPw;
		SingletonMonoBehaviour<RoomScene>.Instance._joinTargetRoomRate = rate;

		SingletonMonoBehaviour<RoomScene>.Instance._state.ChangeState(eState.BeforeJoinRoom);
	}

	// チャットチャンネル切り替え
	private void UpdateChatChannelChange()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			// Without a chat connection it goes straight back to Main and the room list is not
			// rebuilt.
			if(!PhotonNetworkManager.IsConnectedChatServer())
			{
				_state.ChangeState(eState.Main);
				return;
			}

			PhotonNetworkManager.ChangeChatChannel("Channel" + t_currentChannel);
			_state.NextStep();
			break;

		case 1:
			if(PhotonNetworkManager.IsBusy() == false)
			{
				// Both results return to Main and then rebuild the room list, so rooms on the new
				// channel show even if the chat switch failed.
				if(PhotonNetworkManager.GetLastError() == PhotonNetworkManager.eErrorState.None)
				{
					_state.ChangeState(eState.Main);
				} else {
					PopupManager.OpenPopup("チャットルームへの接続に失敗\n\nERROR:" + PhotonNetworkManager.GetLastError().ToString(), Popup.PopButtonType.OK);
					_state.ChangeState(eState.Main);
				}

				// ルームリストを更新
				RoomListUpdate();
			}
			break;
		}
	}

	// 参加中
	private void UpdateMain()
	{
		// 何もしない
	}

	// ルームを作成
	private void UpdateCreateRoom()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			SetupPhotonPlayer();
			_popupCreateRoom = PopupManager.OpenPopupRoomCreate(null);
			_state.NextStep();
			break;

		case 1:
			// A missing popup counts as a failure and goes back to Main.
			if(_popupCreateRoom)
			{
				if(_popupCreateRoom.IsClose())
				{
					if(_popupCreateRoom.GetResult() == Popup.PopResult.Yes)
					{
						_joinTargetRoom = _popupCreateRoom.GetRoomName();
						_joinTargetRoomPass = _popupCreateRoom.GetPassword();
						_joinTargetRoomRate = _popupCreateRoom.GetRate();

						if(_joinTargetRoom == string.Empty)
						{
							PopupManager.OpenPopup("ルーム名を入力して下さい。", Popup.PopButtonType.OK);
							_state.ChangeState(eState.Main);
							return;
						}

						if(StringCensorship.IsBadStrContent(_joinTargetRoom))
						{
							PopupManager.OpenPopup("使用できない文字が\n含まれています。", Popup.PopButtonType.OK);
							_state.ChangeState(eState.Main);
							return;
						}

						// レート制限がかかっている場合は入室できないようにする
						var ud = UserDataManager.GetCurrentUserData();
						// Creating a room whose limit is below your own rate is refused: with a
						// rate of 1500, a limit of 1200 fails and 1600 passes; -1 skips the check.
						if(ud != null && _joinTargetRoomRate != -1 && _joinTargetRoomRate < ud.rate)
						{
							PopupManager.OpenPopup("レート制限を確認してください。", Popup.PopButtonType.OK);
							_state.ChangeState(eState.Main);
							return;
						}

						// ルーム名にハッシュを追加して、同名ルームを作成できないようにする
						_joinTargetRoom += ("hash:" + UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));

						// The random suffix added just above makes rooms with the same name
						// distinct, for example "Fun" becomes "Funhash:12345";
						// GetRoomNameRemoveHash strips it for display.
						PhotonNetworkManager.CreateRoom(_joinTargetRoom, _joinTargetRoomPass, _joinTargetRoomRate, t_currentChannel);
						_state.NextStep();
					} else {
						_state.ChangeState(eState.Main);
					}
				}
			} else {
				PopupManager.OpenPopup("ERROR:RoomCreatePopup is timeout.", Popup.PopButtonType.OK);
				_state.ChangeState(eState.Main);
			}
			break;

		case 2:
			// The static room name and rate are set only after success, so GetCurrentRoomName
			// keeps its last value until then.
			if(PhotonNetworkManager.IsBusy() == false)
			{
				if(PhotonNetworkManager.GetLastError() == PhotonNetworkManager.eErrorState.None)
				{
					t_currentRoomName = _joinTargetRoom;
					t_currentRoomRate = _joinTargetRoomRate;
					_state.ChangeState(eState.InGame);
				} else {
					PopupManager.OpenPopup("ERROR:" + PhotonNetworkManager.GetLastError().ToString(), Popup.PopButtonType.OK);
					_state.ChangeState(eState.Main);
				}
			}
			break;
		}
	}

	// 入室前の確認
	private void UpdateBeforeJoinRoom()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			// キックアウトしていて入室できないことを確認
			var save = SaveDataManager.GetCurrentSaveData();
			// A room listed as kicked out in the save data is refused before any other check.
			if(save != null)
			{
				if(save.IsKickOutRoom(_joinTargetRoom)) 
				{
					PopupManager.OpenPopup("ルーム入室失敗", Popup.PopButtonType.OK);
					_state.ChangeState(eState.Main); 
					return;
				}
			}

			// プレイヤーデータを使用した検査
			var ud = UserDataManager.GetCurrentUserData();
			// A limit of 0 or less, including -1, always passes; otherwise the limit must be at
			// least your rate, so a limit of 1200 refuses a rate of 1500.
			if(ud != null)
			{
				// レート制限限が0以上じゃない場合は除外
				if(_joinTargetRoomRate <= 0 || _joinTargetRoomRate >= ud.rate) 
				{
					_state.NextStep(); 
				} else {
					PopupManager.OpenPopup("ルーム入室失敗\nレートが制限されています。", Popup.PopButtonType.OK);
					_state.ChangeState(eState.Main); 
					return;
				}
			} else {
				PopupManager.OpenPopup("ルーム入室失敗\nユーザーデータ取得エラー", Popup.PopButtonType.OK);
				_state.ChangeState(eState.Main); 
				return;
			}
			break;

		case 1:
			// An empty password skips the prompt and goes straight to JoinRoom.
			if(_joinTargetRoomPass == string.Empty)
			{
				_state.ChangeState(eState.JoinRoom);
			} else {
				_popupJoinPassword = PopupManager.OpenPopupJoinPassword();
				_state.NextStep();
			}
			break;

		case 2:
			if(_popupJoinPassword)
			{
				if(_popupJoinPassword.IsClose())
				{
					if(_popupJoinPassword.GetResult() == Popup.PopResult.Yes)
					{
						// The typed text is compared with the password passed to JoinRoomRequest;
						// a cancel or a missing popup returns to Main.
						if(_joinTargetRoomPass == _popupJoinPassword.GetInput())
						{
							_state.ChangeState(eState.JoinRoom);
						} else {
							PopupManager.OpenPopup("ルーム入室失敗\nパスワードが違います。", Popup.PopButtonType.OK);
							_state.ChangeState(eState.Main);
							return;
						}
					} else {
						_state.ChangeState(eState.Main);
						return;
					}
				}
			} else {
				_state.ChangeState(eState.Main);
				return;
			}
			break;
		}	
	}

	private void UpdateJoinRoom()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			SetupPhotonPlayer();

			// Retried every frame until JoinRoom accepts the request.
			if(PhotonNetworkManager.JoinRoom(_joinTargetRoom))
			{
				_state.NextStep();
			}
			break;

		case 1:
			if(PhotonNetworkManager.IsBusy() == false)
			{
				if(PhotonNetworkManager.GetLastError() == PhotonNetworkManager.eErrorState.None)
				{
					t_currentRoomName = _joinTargetRoom;
					t_currentRoomRate = _joinTargetRoomRate;
					_state.ChangeState(eState.InGame);
				} else {
					// Only OnPhotonJoinRoomFailed shows a popup; other errors return to Main
					// without one.
					switch(PhotonNetworkManager.GetLastError())
					{
						case PhotonNetworkManager.eErrorState.OnPhotonJoinRoomFailed			: PopupManager.OpenPopup("ルーム参加失敗", Popup.PopButtonType.OK); break;
					}

					_state.ChangeState(eState.Main);
				}
			}
			break;
		}
	}

	private void UpdateInGame()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			// チャットルームの名前をワールドの名前と同じ名前に変更する
			PhotonNetworkManager.ChangeChatChannel(_joinTargetRoom);
			// The goto runs the busy check in the same frame. After the scene load, step 2 has no
			// case, so nothing runs again.
			_state.NextStep();
			goto case 1;

		case 1:
			if(PhotonNetworkManager.IsBusy() == false)
			{
				if(SingletonMonoBehaviour<MySceneManager>.Instance) { SingletonMonoBehaviour<MySceneManager>.Instance.LoadScene(MySceneManager.Scene.InGame, 0.5f); }
				SoundManager.PlaySE(SoundManager.SE_Type.Login);
				_state.NextStep();	
			}
			break;
		}
	}

	private void RoomListUpdate()
	{
		ClearRoomList();
		// Room name, player counts and the "p", "r" and "c" custom properties are passed to
		// AddRoomList as password, rate and channel.
		RoomInfo[] Rooms = PhotonNetwork.GetRoomList();
		if(Rooms == null || Rooms.Length == 0) { return; }
		for( int i = 0; i < Rooms.Length; i++ )
		{
			AddRoomList(Rooms[i].Name, Rooms[i].PlayerCount, Rooms[i].MaxPlayers, (string)Rooms[i].CustomProperties["p"], (int)Rooms[i].CustomProperties["r"], (int)Rooms[i].CustomProperties["c"]);
		}
	}


	// photonから受け取るイベント

	public void OnReceivedRoomListUpdate()
	{
		// Rebuilds the list whenever the room list update arrives.
		RoomListUpdate();
	}


	// UIからのイベント受け取り

	// ボタン : 部屋作る
	public void OnPushButtonCreateRoom()
	{
		// Ignored while a network operation is still running.
		if(PhotonNetworkManager.IsBusy()) { return; }
		_state.ChangeState(eState.CreateRoom);
	}

	// ボタン : キャラクター変更
	public void OnPushButtonCharacterChange()
	{
		PopupManager.OpenPopupCharacterChange();
	}

	// ボタン : オプション
	public void OnPushButtonOption()
	{
		PopupManager.OpenPopupOption();
	}

	// ボタン : SNS
	public void OnPushButtonSNS()
	{
	}

	// ボタン : キャンペーン
	public void OnPushButtonCampaign()
	{
		// キャンペーンのステータス確認
		SetupCampaign();

		// The status is checked again on each press, so a campaign that has ended hides the
		// button.
		if(_enableCampaign == false)
		{

			DisableCampaignButton();

			return;
		}

		var campaignData = CampaignManager.GetCurrentCampaignData();
		if(campaignData == null) { return; }

		var userData = UserDataManager.GetCurrentUserData();
		if(userData == null) { return; }

		var popup = PopupManager.OpenPopupCampaign();
		if(popup)
		{
			popup.Setup(campaignData.campaign_title, campaignData.campaign_id, userData.player_id, campaignData.campaign_url);
		}
	}

	// ボタン : チャンネル切り替え
	public void OnPushButtonChangeChannel()
	{
		PopupManager.OpenPopupChangeChannel();
	}

	// ボタン : ランキング表示
	public void OnPushButtonRanking()
	{
		var popup = PopupManager.OpenPopupSelectRanking();
		if(popup)
		{
		}
	}

	// キャンペーン情報のセットアップ
	private void SetupCampaign()
	{
		// キャンペーンはまずかくす
		DisableCampaignButton();
		_enableCampaign = false;

		// The button stays hidden unless campaign data exists, its id is not -1, the save data
		// allows it, and the local time lies within the start and end dates, both included.
		// DateTime.Parse reads the date strings with the current culture.
		var campaignData = CampaignManager.GetCurrentCampaignData();
		if(campaignData == null) { return ; }
		if(campaignData.campaign_id == -1) { return ; }

		// セーブデータにすでにクリアしているキャンペーンIDをセーブしておき、そのIDならキャンペーンは無効とする
		var save = SaveDataManager.GetCurrentSaveData();
		if(save == null) { return ; }
		if(save.IsEnableCampaign(campaignData.campaign_id) == false) { return ; }
		
		DateTime current = DateTime.Now;
		string start = campaignData.campaign_startDate;
		string end = campaignData.campaign_endDate;
		
		DateTime startDate = DateTime.Parse(start);
		DateTime endDate = DateTime.Parse(end);

		// 本番用
		if((current >= startDate) 
		&& (current <= endDate))
		{
			if(_campaignButton) { _campaignButton.SetActive(true); }

			if(_textCampaign) { _textCampaign.text = campaignData.campaign_title; }
			_enableCampaign = true;
		}
	}
}
