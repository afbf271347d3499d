/*
 * Runs a kickout vote that every client in the room tracks in parallel through Photon RPCs. A
 * request broadcasts RPCStartKickVote, and each client then opens the vote panel and starts a 30
 * second timer. Each button press is broadcast through RPCVote, so all clients keep the same
 * tallies. Only the master client judges the result, either as soon as a majority agrees or when
 * the timer runs out. It then broadcasts RPCExecKickOut or RPCEndVote, and the kicked client
 * reports itself, remembers the room and disconnects.
 */
using UnityEngine;
using UnityEngine.UI;
using Belveren;

public class IngameKickout : SingletonMonoBehaviour<IngameKickout> {
	public enum eState{
		Idle,
		WaitVote,
	}
	[SerializeField]
	PhotonView	_photonView;
	[SerializeField]
	GameObject	_kickOutUI;
	[SerializeField]
	Text		_targetPlayerName;
	[SerializeField]
	Button		_buttonAgree;
	[SerializeField]
	Button		_buttonDiagree;
	ISecureValue<int>	_targetPhotonPlayerID = SecureValues.Int(-1);
	ISecureValue<float>	_voteTime = SecureValues.Float(0.0f);
	ISecureValue<int>	_agreeCount = SecureValues.Int(0);
	ISecureValue<int>	_disagreeCount = SecureValues.Int(0);
	ISecureValue<int>	_voteCount = SecureValues.Int(0);
	StateMachine<eState>	_state = new StateMachine<eState>();

	/// <summary>
	/// Returns to Idle and clears the target and tallies; RPCVote and the vote buttons ignore input
	/// while Idle, so votes arriving after this are dropped.
	/// </summary>
	void EndVote(){
		if(_kickOutUI){
			_kickOutUI.SetActive(false);
		}
		_state.ChangeState(eState.Idle);
		_targetPhotonPlayerID.Value = -1;
		_voteTime.Value = 0.0f;
		_agreeCount.Value = 0;
		_disagreeCount.Value = 0;
		_voteCount.Value = 0;
	}
	protected override void Awake(){
		base.Awake();
		if(_kickOutUI){
			_kickOutUI.SetActive(false);
		}
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		switch(_state.CurrentState){
			case eState.Idle:	
				break;
			case eState.WaitVote:	
				UpdateWaitVote();
				break;
		}
	}
	void UpdateWaitVote(){
		Player targetPlayer = InGameObjectManager.GetPlayerFromPhotonPlayerID(_targetPhotonPlayerID.Value);
		if(targetPlayer==null){
			RPCEndVote(true);
			return;
		}
		if(_voteTime.Value<=0.0f){
			// At expiry the master compares agreements with the votes actually cast, not with the
			// player count: with 3 votes and 2 agreements, 2 > (int)1.5 = 1, so the kick runs.
			// Every client, master or not, closes its own vote when its own timer runs out.
			if( PhotonNetwork.isMasterClient ){
				// マスタークライアントならジャッジ
				if(_agreeCount.Value > (int)((float)_voteCount.Value * 0.5f)){
					// 賛成が半数超えた
					ExecKickOut((short)_targetPhotonPlayerID.Value);
				}else if(_photonView){
					_photonView.RPC("RPCEndVote", PhotonTargets.All,false);
				}
				
			}
			// 終了
			EndVote();
		}else{
			_voteTime.Value -= Time.deltaTime;
		}
	}
	public void ExecKickOut(short targetPlayerID){
		if(_photonView){
			_photonView.RPC("RPCExecKickOut", PhotonTargets.All,targetPlayerID);
		}
	}
	public void SendReport(){
		UserData data = UserDataManager.GetCurrentUserData();
		if(data==null){
			return;
		}
		string logStr = string.Empty;
		string[] logs = ChatUIManagement.GetChatLogStrs();
		if(logs!=null){
			for(int i=0;i<logs.Length;i++){
				if(logs[i]==null){
					continue;
				}
				logStr += logs[i]+"\n\n";
			}
		}
		// The report is built on the kicked client itself and carries its nickname, player ID, IP
		// address, channel, room name and the chat log, with a blank line after each log entry.
		string title = "【の戦通報】"+data.nickname+"@"+data.player_id+"がキックアウトされた！";
		string battle_data = @"Channel:"+RoomScene.GetCurrentChannel()+@"
RoomName:"+RoomScene.GetCurrentRoomName();

		string ip = string.Empty;
		ip = Network.player.ipAddress;
		string body = @"From   : "+data.nickname+"@"+data.player_id+" IP:"+ip+@"

通報文--------

"+battle_data+@"

通報文ここまで--------


以下ログ--------

"+logStr;
		
		if(SingletonMonoBehaviour<NetworkManager>.Instance){
			SingletonMonoBehaviour<NetworkManager>.Instance.SendUserReport(title,body);
		}
	}
	public void RequestStartKickout(short targetPhotonPlayerID){
		// Only one vote can run at a time; a local request made during a vote just shows a popup.
		if(_state.CurrentState!=eState.Idle){
			PopupManager.OpenPopup("現在キック投票開催中です。",Popup.PopButtonType.OK);
			return;
		}
		if(_photonView){
			_photonView.RPC("RPCStartKickVote", PhotonTargets.All,(short)InGameObjectManager.GetMyPhotonPlayerID(),targetPhotonPlayerID);
		}
	}
	public void OnPushAgree(){
		if(_state.CurrentState==eState.Idle){
			return;
		}
		// Both buttons lock after one press, so this client casts at most one vote through the UI;
		// the RPC goes to All, so the local tally counts it too.
		if(_buttonAgree){
			_buttonAgree.interactable = false;
		}
		if(_buttonDiagree){
			_buttonDiagree.interactable = false;
		}
		if(_photonView){
			_photonView.RPC("RPCVote", PhotonTargets.All,true);
		}
	}
	public void OnPushDiagree(){
		if(_state.CurrentState==eState.Idle){
			return;
		}
		if(_buttonAgree){
			_buttonAgree.interactable = false;
		}
		if(_buttonDiagree){
			_buttonDiagree.interactable = false;
		}
		if(_photonView){
			_photonView.RPC("RPCVote", PhotonTargets.All,false);
		}
	}
	[PunRPC]
	public void RPCExecKickOut(short targetPhotonPlayerID){
		int photonPlayerID = InGameObjectManager.GetMyPhotonPlayerID();
		// Only the kicked client records the room in its save data and drops its own connection;
		// every other client removes that player's object.
		if(photonPlayerID==targetPhotonPlayerID){
			// 自分がKickoutされた
			SendReport();

			SaveDataGlobal saveData = SaveDataManager.GetCurrentSaveData();
			if(saveData!=null){
				saveData.AddKickoutRoom(RoomScene.GetCurrentRoomName());
				SaveDataManager.ExecSave();
			}
			PhotonNetworkManager.ForcePhotonDisconnect();
			
		}else{
			// キックされたのがほかの人
			SingletonMonoBehaviour<PlayerManager>.Instance.ForceRemovePlayer(targetPhotonPlayerID);
		}
		// This is a direct call, not an RPC, because every client runs this method and closes its
		// own vote with the passed message.
		RPCEndVote(true);
	}
	[PunRPC]
	public void RPCStartKickVote(short requestPlayerID,short targetPhotonPlayerID){
		// A start that arrives during a running vote is ignored, so the first vote keeps its
		// target and timer.
		if(_state.CurrentState!=eState.Idle){
			return;
		}
		// 投票開始
		_targetPhotonPlayerID.Value = targetPhotonPlayerID;
		_voteTime.Value = 30;
		_agreeCount.Value = 0;
		_disagreeCount.Value = 0;
		_voteCount.Value = 0;
		if(_buttonAgree){
			_buttonAgree.interactable = true;
		}
		if(_buttonDiagree){
			_buttonDiagree.interactable = true;
		}
		
		Player targetPlayer = InGameObjectManager.GetPlayerFromPhotonPlayerID(_targetPhotonPlayerID.Value);
		Player requestPlayer = InGameObjectManager.GetPlayerFromPhotonPlayerID(requestPlayerID);
		if(requestPlayer && targetPlayer && _targetPlayerName){
			_targetPlayerName.text = "キック提案:"+requestPlayer.GetPlayerNameAndLoginID()+"\nキック対象:"+targetPlayer.GetPlayerNameAndLoginID();
		}
		if(_kickOutUI){
			_kickOutUI.SetActive(true);
		}
		_state.ChangeState(eState.WaitVote);
		
		// The target automatically votes no and the requester automatically votes yes, which also
		// locks their buttons.
		if(targetPhotonPlayerID==InGameObjectManager.GetMyPhotonPlayerID()){
			// 自分なら否決
			OnPushDiagree();
		}else if(requestPlayerID==InGameObjectManager.GetMyPhotonPlayerID()){
			// 自分が言い出しっぺなら賛成
			OnPushAgree();
		}
	}
	[PunRPC]
	public void RPCVote(bool isAgree){
		if(_state.CurrentState==eState.Idle){
			return;
		}
		if(isAgree){
			_agreeCount.Value++;
		}else{
			_disagreeCount.Value++;
		}
		_voteCount.Value++;
		// マスターのみ
		if( PhotonNetwork.isMasterClient ){
			// 全員投票終わったなら即時に判定実行するためにタイマを0に
			int playerCount = InGameObjectManager.GetPlayerCount();
			// Once the votes cast equal the player count, zeroing the timer makes the next
			// UpdateWaitVote judge at once.
			if(playerCount == _voteCount.Value){
				_voteTime.Value = 0.0f;
			}
			// すでに賛成半分超えてればキックアウト
			if(_agreeCount.Value > (int)((float)playerCount * 0.5f)){
				// 賛成が半数超えた
				ExecKickOut((short)_targetPhotonPlayerID.Value);
			}
		}
	}
	[PunRPC]
	public void RPCEndVote(bool isKickout){
		if(isKickout){
			IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Warning,"キックアウト投票が可決しました。");
		}else{
			IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Warning,"キックアウト投票が否決しました。");
		}
		EndVote();
	}
}
