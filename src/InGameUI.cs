/*
 * Drives the in-game HUD. It exposes the player HP gauge to other code and fills the room label
 * with channel and room name at start. HUD buttons play the select sound and then open popups.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameUI : SingletonMonoBehaviour<InGameUI>
{
    [SerializeField]
    private Gauge _playerHPGauge;

    [SerializeField]
    private Text _roomChannelName;
    [SerializeField]
    private CanvasScaler _scaler;

    private bool _isShowRoomInfo;

    public static Gauge GetPlayerHPGauge()
    {
        if (InGameUI.Instance == null)
        {
            return null;
        }
        return InGameUI.Instance._playerHPGauge;
    }

	// Use this for initialization
	void Start ()
    {
        if (_roomChannelName)
        {
            // The label reads as the channel number, a line break, then the room name with its
            // hash part removed by RoomScene.
            _roomChannelName.text = "チャンネル " + RoomScene.GetCurrentChannel().ToString() + "\n";
            _roomChannelName.text += RoomScene.GetRoomNameRemoveHash(RoomScene.GetCurrentRoomName());
        }
	}
	
	// Update is called once per frame
	void Update ()
    {

    }

    private void ExecExitRoom()
    {
        InGameScene.LeaveRoomToLobby();
    }

    private void ShowUserList()
    {
        PopupManager.OpenPopupRoomPlayers();
    }

    public void OnPushExitGame()
    {
        SoundManager.PlaySE(SoundManager.SE_Type.Select);
        // Leaving is not done on the press itself; ExecExitRoom is passed to the popup as a
        // callback.
        PopupManager.OpenPopup("ルームから退出しますか？", Popup.PopButtonType.YesNo, 0f, null, ExecExitRoom, null);
    }

    public void OnPushShowUserList()
    {
        SoundManager.PlaySE(SoundManager.SE_Type.Select);
        ShowUserList();
    }

    public void OnPushShowRoomInfo()
    {
        SoundManager.PlaySE(SoundManager.SE_Type.Select);
    }

    public void OnPushShowChatLog()
    {

    }
}
