/*
 * Connects straight to Photon using the application version and gives a random Guest name when
 * none is set. Step 1 waits for the connection and goes back to step 0 when
 * OnFailedToConnectToPhoton has set the flag. Photon callbacks then join the lobby on master
 * connect, try a random room, create a 20-player room when that fails, and load the InGame scene
 * after a room is joined.
 */
using System;
using UnityEngine;


public class RoomScene_Old : MonoBehaviour {

	public enum eState
	{
		Connect,
	}

	private bool			_connectFailed = false;
	private	StateMachine<eState> _state = new StateMachine<eState>();


	void Start()
	{
		PhotonNetwork.autoJoinLobby = true;
	}

	void Update()
	{
		switch(_state.CurrentState) {
		case eState.Connect			: UpdateConnect();			break;
		}
	}

	// 接続開始
	private void UpdateConnect()
	{
		switch(_state.CurrentStep)
		{
		case 0:
			PhotonNetwork.ConnectUsingSettings(Application.version);

			if(string.IsNullOrEmpty(PhotonNetwork.playerName))
			{
				// Range with ints excludes its maximum, so the suffix is 1 to 9998.
				PhotonNetwork.playerName = "Guest" + UnityEngine.Random.Range(1, 9999);
			}

			_state.NextStep();
			break;

		case 1:
			if(PhotonNetwork.connected == false)
			{
				if(_connectFailed)
				{
					_connectFailed = false;
					_state.ChangeStep(0);
				}
			} else {
				_state.NextStep();
			}
			break;

		case 2:
			break;
		};
	}

	// Photonサーバの最大接続数に達しました
	public void OnPhotonMaxCccuReached()
	{
	}

	// ルームに参加した
	public void OnJoinedRoom()
	{
		// 読み込みを止める
		PhotonNetwork.isMessageQueueRunning = false;

		// インゲームシーンへ
		if(SingletonMonoBehaviour<MySceneManager>.Instance) { SingletonMonoBehaviour<MySceneManager>.Instance.LoadScene(MySceneManager.Scene.InGame, 0.5f); }
	}

	// ルームが無かったので生成に失敗
	public void OnPhotonCreateRoomFailed()
	{
	}

	// 入室に失敗
	public void OnPhotonJoinRoomFailed(object[] cause)
	{
	}

	// ルーム参加のランダムに失敗
	public void OnPhotonRandomJoinFailed()
	{
		RoomOptions roomOptions = new RoomOptions();
		roomOptions.MaxPlayers = 20;
		// A null name lets the server choose the room name.
		PhotonNetwork.CreateRoom(null, roomOptions, null);
	}

	// ルームが作成された（全員）
	public void OnCreatedRoom()
	{
	}

	// 切断された
	public void OnDisconnectedFromPhoton()
	{
	}

	// 内部エラーで接続に失敗
	public void OnFailedToConnectToPhoton(object parameters)
	{
		_connectFailed = true;
	}

	// マスターに接続した
	public void OnConnectedToMaster()
	{
		PhotonNetwork.JoinLobby();
	}

	// ロビーに参加した
	public void OnJoinedLobby()
	{
		PhotonNetwork.JoinRandomRoom();
	}
}
