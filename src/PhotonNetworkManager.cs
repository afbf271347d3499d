/*
 * Drives the Photon connection for the lobby, rooms and lobby chat as one state machine that runs
 * a single operation at a time. The static entry points refuse while the state is not Idle;
 * otherwise they switch to a state and show a status message. Update then runs that state's step
 * function each frame and services the chat client. Photon and chat callbacks finish an operation
 * by writing _lastError and returning to Idle, so callers poll IsBusy and then GetLastError. A
 * disconnect from either server, or the master client pausing, tears down both connections and
 * loads the login scene.
 */
using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon;

public class PhotonNetworkManager
    : SingletonMonoBehaviour<PhotonNetworkManager>
        , IChatClientListener {
    /// <summary>
    /// 最大参加プレイヤー人数
    /// </summary>
    private static readonly int t_maxPlayers = 16;

    /// <summary>
    /// 通信バージョン
    /// </summary>
    private static readonly string t_networkVersion = "1.0.4";

    #region エラー処理　列挙

    /// <summary>
    /// エラー内容
    /// </summary>
    public enum eErrorState
    {
        /// <summary>
        /// エラー無し
        /// </summary>
        None,

        /// <summary>
        /// 通信接続失敗
        /// </summary>
        OnFailedToConnectToPhoton,

        /// <summary>
        /// サーバーに居るユーザー数制限オーバー
        /// </summary>
        OnPhotonMaxCccuReached,

        /// <summary>
        /// ルーム作成失敗
        /// </summary>
        OnPhotonCreateRoomFailed,

        /// <summary>
        /// ルーム参加失敗
        /// </summary>
        OnPhotonJoinRoomFailed,

        /// <summary>
        /// チャット参加失敗
        /// </summary>
        OnChatJoinFailed,

        /// <summary>
        /// チャットチャンネル変更失敗
        /// </summary>
        OnChatChannelChangeFailed,

        /// <summary>
        /// チャットチャンネル退出失敗
        /// </summary>
        OnChatChannelChangeUnsubscribeFailed,
    }
    #endregion

    #region ステート列挙
    /// <summary>
    /// ステート
    /// </summary>
    public enum eState
    {
        /// <summary>
        /// 無し（待機中)
        /// </summary>
        Idle,

        /// <summary>
        /// ロビー参加
        /// </summary>
        JoinLobby,

        /// <summary>
        /// ルーム作成
        /// </summary>
        CreateRoom,

        /// <summary>
        /// ルーム参加
        /// </summary>
        JoinRoom,

        /// <summary>
        /// チャット参加
        /// </summary>
        JoinChat,

        /// <summary>
        /// チャットチャンネル変更
        /// </summary>
        ChangeChatChannel,
    }
    #endregion

    /// <summary>
    /// ステート管理
    /// </summary>
    private StateMachine<eState> _state = new StateMachine<eState>();

    /// <summary>
    /// 通信エラー
    /// </summary>
    private bool _connectFailed;

    /// <summary>
    /// Result of the last finished operation. It is set to None on each success and read through
    /// GetLastError.
    /// </summary>
    private eErrorState _lastError;

    /// <summary>
    /// チャットクライアント
    /// </summary>
    private ExitGames.Client.Photon.Chat.ChatClient _chatClient;

    /// <summary>
    /// アンサブスクライブ作業が完了されたかどうか
    /// </summary>
    private bool _isUnsubscribeDone = false;

    /// <summary>
    /// ロビーサーバーに接続中かどうか
    /// </summary>
    private bool _isConnectedLobbyServer = false;

    /// <summary>
    /// チャットサーバーに接続中かどうか
    /// </summary>
    private bool _isConnectedChatServer = false;

    /// <summary>
    /// 変更予定のチャットチャンネル
    /// </summary>
    private string _changeTargetChatChannel = string.Empty;

    /// <summary>
    /// 現在接続中のチャットチャンネル
    /// </summary>
    private string _currentChatChannel = string.Empty;

    /// <summary>
    /// チャット接続中か
    /// </summary>
    /// <returns></returns>
    public static bool IsConnectedChatServer() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;

        return SingletonMonoBehaviour<PhotonNetworkManager>.Instance._isConnectedChatServer;
    }

    /// <summary>
    /// 通信を強制的に切断(共通でタイトルに帰還する際使用)
    /// </summary>
    /// <returns></returns>
    public static bool ForcePhotonDisconnect() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;

        // Both connections are dropped and the state returns to Idle at once, abandoning any
        // running operation. Returns false only when no manager exists.
        PhotonNetwork.Disconnect();
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance._chatClient != null) {
            SingletonMonoBehaviour<PhotonNetworkManager>.Instance._chatClient.Disconnect();
            SingletonMonoBehaviour<PhotonNetworkManager>.Instance._isConnectedChatServer = false;
        }

        //Idle に訂正
        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.Idle);
        return true;
    }

    /// <summary>
    /// ビジー中か
    /// </summary>
    /// <returns></returns>
    public static bool IsBusy() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;

        // Any state other than Idle counts as busy. This includes CreateRoom and JoinRoom, which
        // have no per-frame step and end only through callbacks.
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.CurrentState != eState.Idle) return true;
        return false;
    }

    /// <summary>
    /// 直近のエラー取得
    /// </summary>
    /// <returns></returns>
    public static eErrorState GetLastError() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return eErrorState.None;
        return SingletonMonoBehaviour<PhotonNetworkManager>.Instance._lastError;
    }

    /// <summary>
    /// 自分のプレイヤーの通信ID取得
    /// </summary>
    /// <returns></returns>
    public static short GetShortPhotonPlayerID() {
        // The PUN player ID narrowed to a short.
        return (short)PhotonNetwork.player.ID;
    }

    /// <summary>
    /// ロビー接続開始
    /// </summary>
    /// <returns></returns>
    public static bool StartConnectionToLobby() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (IsBusy()) return false;

        // Only sets the state. The connection itself starts on the next Update, in
        // JoinLobbyUpdate.
        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.JoinLobby);
        Networking.Show("ロビーにせつぞく中");
        return true;
    }

    /// <summary>
    /// 自分の情報設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="loginID"></param>
    /// <param name="characterType"></param>
    /// <param name="rate"></param>
    /// <returns></returns>
    public static bool SetPlayerDataForPhotonPlayer(string name,
        string loginID, short characterType, short rate, uint winCount, uint loseCount) {
        // Needs no manager instance; only PhotonNetwork.player must exist.
        if (PhotonNetwork.player == null) return false;

        PhotonNetwork.playerName = loginID;
        ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
        // Stored under one-letter keys. The uint counts are stored as int, and the unchecked cast
        // turns values above int.MaxValue negative.
        hashtable.Add("l", loginID);
        hashtable.Add("n", name);
        hashtable.Add("c", characterType);
        hashtable.Add("r", rate);
        hashtable.Add("w", (int)winCount);
        hashtable.Add("m", (int)loseCount);

        //プレイヤー情報をサーバーに送信
        PhotonNetwork.SetPlayerCustomProperties(hashtable);
        return true;
    }

    /// <summary>
    /// ルーム参加
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static bool JoinRoom(string name) {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (IsBusy()) return false;

        // Needs an existing PUN connection. The state is set before the call, and OnJoinedRoom or
        // OnPhotonJoinRoomFailed returns it to Idle.
        if (PhotonNetwork.connected) {
            SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.JoinRoom);
            Networking.Show("ルームにせつぞく中");
            return PhotonNetwork.JoinRoom(name);
        }

        return false;
    }

    /// <summary>
    /// ルーム作成
    /// </summary>
    /// <param name="name"></param>
    /// <param name="passWord"></param>
    /// <param name="maxRate"></param>
    /// <returns></returns>
    public static bool CreateRoom(string name, string passWord, int maxRate, int channel) {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (IsBusy()) return false;

        if (PhotonNetwork.connected) {
            SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.CreateRoom);
            Networking.Show("ルームをさくせい中");
            RoomOptions opt = new RoomOptions();

            //参加できる最大ユーザー数
            opt.MaxPlayers = (byte)t_maxPlayers;

            //追加の値を埋め込む
            opt.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
            // The password, maximum rate and channel are stored on the room and listed in
            // CustomRoomPropertiesForLobby. Clients in the lobby can therefore read all three from
            // the room list without joining.
            opt.CustomRoomProperties.Add("p", passWord);
            opt.CustomRoomProperties.Add("r", maxRate);
            opt.CustomRoomProperties.Add("c", channel);

            //ロビーに公開するカスタムプロパティのキー
            opt.CustomRoomPropertiesForLobby = new string[] { "p", "r", "c" };

            // OnCreatedRoom or OnPhotonCreateRoomFailed ends the CreateRoom state.
            return PhotonNetwork.CreateRoom(name, opt, null);
        }

        return false;
    }

    /// <summary>
    /// チャットサーバー接続開始
    /// </summary>
    /// <returns></returns>
    public static bool StartConnectionToChat() {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (IsBusy()) return false;

        // As with the lobby, the chat connection is made on the next Update, in JoinChatUpdate.
        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.JoinChat);
        Networking.Show("ロビーチャットにせつぞく中");
        return true;
    }

    /// <summary>
    /// チャットチャンネル変更開始
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    public static bool ChangeChatChannel(string channel) {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (IsBusy()) return false;

        // The target is stored before the state changes because step 2 of ChangeChatChannelUpdate
        // subscribes to it and OnSubscribed makes it current.
        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._changeTargetChatChannel = channel;
        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._state.ChangeState(eState.ChangeChatChannel);
        Networking.Show(" チャットにせつぞく中");
        return true;
    }

    /// <summary>
    /// 現在のチャンネルにメッセージ送信
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static bool SendChatCurrentChannel(string str) {
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance == null) return false;
        if (SingletonMonoBehaviour<PhotonNetworkManager>.Instance._chatClient == null) return false;
        // Refused while any operation runs, a channel switch included. Otherwise it returns
        // PublishMessage's result for the current channel.
        if (IsBusy()) return false;

        return SingletonMonoBehaviour<PhotonNetworkManager>.Instance._chatClient.PublishMessage(
            SingletonMonoBehaviour<PhotonNetworkManager>.Instance._currentChatChannel, str, false);
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start() {
        DebugConsole.Log("network version : " + t_networkVersion);
    }

    /// <summary>
    /// Update : 通信処理
    /// </summary>
    void Update() {
        // CreateRoom and JoinRoom have no step function here; they wait for PUN callbacks.
        switch (_state.CurrentState) {
            case eState.Idle: UpdateIdle(); break;
            case eState.JoinLobby: JoinLobbyUpdate(); break;
            case eState.JoinChat: JoinChatUpdate(); break;
            case eState.ChangeChatChannel: ChangeChatChannelUpdate(); break;
        }

        if (_chatClient != null) {
            // The chat client must be serviced every frame to send, receive and raise the
            // IChatClientListener callbacks below, so this runs in every state.
            _chatClient.Service();
        }
    }

    /// <summary>
    /// 待機中
    /// </summary>
    private void UpdateIdle() {
    }

    /// <summary>
    /// ロビー接続更新
    /// </summary>
    private void JoinLobbyUpdate() {
        switch (_state.CurrentStep) {
            case 0:
                //既に接続済みなら抜ける
                if (_isConnectedLobbyServer) {
                    _lastError = eErrorState.None;
                    _state.ChangeState(eState.Idle);
                    return;
                }
                //通信接続
                PhotonNetwork.ConnectUsingSettings(t_networkVersion);
                _state.NextStep();
                break;

            //接続待ち
            case 1:
                //接続できてない
                if (!PhotonNetwork.connected) {
                    //失敗した！！
                    if (_connectFailed) {

                    }
                }
                //接続できた
                else {

                }
                break;
        }
    }

    /// <summary>
    /// チャット接続開始
    /// </summary>
    private void JoinChatUpdate() {
        switch (_state.CurrentStep) {
            case 0:
                //既に接続済みなら抜ける
                if (_isConnectedChatServer) {
                    _lastError = eErrorState.None;
                    _state.ChangeState(eState.Idle);
                    return;
                }

                //  通信接続
                string nick = PhotonNetwork.playerName;
                // The chat user ID is the PUN player name, replaced by the current login ID when
                // that ID is not empty.
                string tmpLoginID = UserDataManager.GetCurrentLoginID();
                if (tmpLoginID != string.Empty) {
                    nick = tmpLoginID;
                }

                //ユーザーIDを設定
                ExitGames.Client.Photon.Chat.AuthenticationValues authValues = new ExitGames.Client.Photon.Chat.AuthenticationValues(nick);

                //チャットユーザー生成
                _chatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);
                // A new ChatClient replaces any earlier one on each attempt. A true result only
                // means the attempt started, and step 1 waits for OnConnected to return to Idle. A
                // false result fails at once.
                if (_chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID", t_networkVersion, authValues)) {
                    _state.NextStep();
                } else {
                    _lastError = eErrorState.OnChatJoinFailed;
                    _state.ChangeState(eState.Idle);
                }
                break;

            //接続待ち
            case 1:
                break;
        }
    }

    /// <summary>
    /// チャットチャンネル変更開始
    /// </summary>
    private void ChangeChatChannelUpdate() {
        // When chat was never joined, there is no client and the switch fails immediately.
        if (_chatClient == null) {
            _lastError = eErrorState.OnChatChannelChangeFailed;
            _state.ChangeState(eState.Idle);
            return;
        }

        switch (_state.CurrentStep) {
            //現在参加しているチャンネルを退出
            case 0:
                // With no current channel there is nothing to leave, so the done flag is set
                // directly and step 1 passes on the next frame.
                if (_currentChatChannel != string.Empty) {
                    _isUnsubscribeDone = false;
                    if (_chatClient.Unsubscribe(new string[] { _currentChatChannel })) {

                        _state.NextStep();
                    } else {
                        _lastError = eErrorState.OnChatChannelChangeUnsubscribeFailed;
                        _state.ChangeState(eState.Idle);
                        return;
                    }
                } else {
                    _isUnsubscribeDone = true;
                    _state.NextStep();
                }
                break;

            //退出待ち
            case 1:
                // Waits until OnUnsubscribed sets the flag.
                if (_isUnsubscribeDone) {
                    _state.NextStep();
                }
                break;

            //切り替え先のチャンネルに参加
            case 2:
                if (_chatClient.Subscribe(new string[] { _changeTargetChatChannel })) {
                    _state.NextStep();
                } else {
                    _lastError = eErrorState.OnChatChannelChangeFailed;
                    _state.ChangeState(eState.Idle);
                }
                break;


            //切り替え先のチャンネル参加 待ち
            case 3:
                // StateTimer is updated each frame here. Once it passes 5.0 without OnSubscribed
                // having ended the state, the switch is reported as failed.
                _state.UpdateStateTimer(-1);
                if (_state.StateTimer > 5.0f) {
                    _lastError = eErrorState.OnChatChannelChangeFailed;
                    _state.ChangeState(eState.Idle);
                }
                break;
        }
    }

    /// <summary>
    /// アプリのポーズ切り替え時処理
    /// </summary>
    /// <param name="pauseStatus"></param>
    public void OnApplicationPause(bool pauseStatus) {
        //バックグラウンドに入った場合
        if (pauseStatus) {
            //マスタークライアントの場合は切断
            if (PhotonNetwork.isMasterClient) {
                // When the master client goes to the background, it runs the full disconnect path,
                // including logout and the return to the login scene. Other clients do nothing
                // here.
                OnDisconnectedFromPhoton();
            }
        } else {
        }
    }

    /// <summary>
    /// Photonから切断された時
    /// </summary>
    public void OnDisconnectedFromPhoton() {
        // Drops both connections first. It then logs out if a NetworkManager exists, flags the
        // disconnect for the login scene and loads that scene.
        ForcePhotonDisconnect();

        if ((bool)NetworkManager.Instance) {
            NetworkManager.Instance.Logout(false);
        }
        //通信切断
        LoginScene.SetDisconnectFlag(true);
        MySceneManager.Instance.LoadScene(MySceneManager.Scene.Login, 0.5f);
    }

    /// <summary>
    /// サーバーのCCCu（ユーザー数制限）オーバーによる失敗
    /// </summary>
    public void OnPhotonMaxCccuReached() {
        _lastError = eErrorState.OnPhotonMaxCccuReached;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    ///ルーム参加成功
    ///server -> client
    /// </summary>
    public void OnJoinedRoom() {
        // Stops PUN from dispatching incoming messages, such as RPCs, until isMessageQueueRunning
        // is set back to true.
        PhotonNetwork.isMessageQueueRunning = false;

        _lastError = eErrorState.None;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// ルーム作成失敗
    /// </summary>
    public void OnPhotonCreateRoomFailed() {
        _lastError = eErrorState.OnPhotonCreateRoomFailed;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// ルーム参加失敗
    /// </summary>
    /// <param name="cause"></param>
    public void OnPhotonJoinRoomFailed(object[] cause) {
        _lastError = eErrorState.OnPhotonJoinRoomFailed;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// ランダムルーム参加失敗
    /// </summary>
    public void OnPhotonRandomJoinFailed() {
    }

    /// <summary>
    /// ルーム作成 成功
    /// </summary>
    public void OnCreatedRoom() {
        _lastError = eErrorState.None;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// 自分のアプリケーションが通信接続に失敗した
    /// 切断時の処理用
    /// </summary>
    /// <param name="parameters"></param>
    public void OnFailedToConnectToPhoton(object parameters) {
        _lastError = eErrorState.OnFailedToConnectToPhoton;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// ロビー参加成功
    /// </summary>
    public void OnJoinedLobby() {
        // Recorded so that a later StartConnectionToLobby finishes at once.
        _isConnectedLobbyServer = true;

        _lastError = eErrorState.None;
        _state.ChangeState(eState.Idle);
    }

    /// <summary>
    /// ロビー退出
    /// </summary>
    public void OnLeftLobby() {
        _isConnectedLobbyServer = false;
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) {
    }

    public void OnDisconnected() {
        // Losing the chat server also takes down the PUN connection through ForcePhotonDisconnect.
        _isConnectedChatServer = false;

        ForcePhotonDisconnect();
    }

    public void OnConnected() {
        // Ends the JoinChat state started by StartConnectionToChat.
        _isConnectedChatServer = true;

        _lastError = eErrorState.None;
        _state.ChangeState(eState.Idle);
    }

    public void OnChatStateChange(ChatState state) {

    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages) {
        if (SingletonMonoBehaviour<ChatUIManagement>.Instance) {
            // The loop runs over senders but passes only each message's text, indexing messages in
            // step with senders. Nothing is shown when no ChatUIManagement instance exists.
            for (int i = 0; i < senders.Length; ++i) {
                ChatUIManagement.OnGetChatMessage(messages[i].ToString());
            }
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName) {
    }

    public void OnSubscribed(string[] channels, bool[] results) {
        // The pending target becomes current whatever the results array says, and the
        // ChangeChatChannel state ends.
        _currentChatChannel = _changeTargetChatChannel;

        _lastError = eErrorState.None;
        _state.ChangeState(eState.Idle);
    }

    public void OnUnsubscribed(string[] channels) {
        // Lets step 1 of the channel change move on. The current channel stays empty until
        // OnSubscribed sets the new one.
        _isUnsubscribeDone = true;

        SingletonMonoBehaviour<PhotonNetworkManager>.Instance._currentChatChannel = string.Empty;
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {
    }
}
