/*
 * Drives the chat panel, both sending the local player's messages and showing messages received
 * from the network. OnPushSendChat rate-limits, censors and encodes the input with
 * ChatMessageParser, then sends it to the current channel. OnGetChatMessage decodes an incoming
 * string into the shared _parser cache. AddChatMessage then passes it to the node list, the
 * 256-entry log, the sender's balloon and the bottom info bar; the parse must come first because
 * every later step reads the cache. Static entry points reach the instance through the singleton
 * and return quietly before one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ChatUIManagement : SingletonMonoBehaviour<ChatUIManagement> {
    [SerializeField]
    private Animation _chatAnimation;

    [SerializeField]
    private InputField _chatInputField;

    [SerializeField]
    private GameObject _chatNodePrefab;
    [SerializeField]
    private Transform _chatNodeParent;
    [SerializeField]
    private int _maxChatNode = 5;

    private bool _isShowChat = false;
    
    private List<ChatUINode> _listChatNodes = new List<ChatUINode>();

    /// <summary>
    /// Fixed-size log ordered oldest first; the newest entry is always at the last index, and
    /// unfilled slots stay null.
    /// </summary>
    private string[] _chatLogStrs = new string[256];  // チャットログリテラル文字列

    private float _lastSendTime = 0;    // 最終発言時間

    /// <summary>
    /// A single reused parser instance, so its fields hold the most recently received message.
    /// </summary>
    private ChatMessageParser _parser = new ChatMessageParser();       // 受け取ったメッセージのキャッシュ

    public void ClearChatLog()
    {
        if ( this._listChatNodes != null )
        {
            // Only blanks the nodes' display; the stored log array is left untouched.
            for ( var i = 0; i < this._listChatNodes.Count; i++ )
            {
                if ( this._listChatNodes[i] )
                {
                    this._listChatNodes[i].Clear();
                } 
            }
        }
    }

    public static string[] GetChatLogStrs()
    {
        if ( SingletonMonoBehaviour<ChatUIManagement>.Instance == null )
            return null;
        return SingletonMonoBehaviour<ChatUIManagement>.Instance._chatLogStrs;
    }
	
    public static void OnGetChatMessage( string message )
    {
		if ( SingletonMonoBehaviour<ChatUIManagement>.Instance == null )
            return;

		if ( SingletonMonoBehaviour<ChatUIManagement>.Instance._parser == null )
			return;

		SingletonMonoBehaviour<ChatUIManagement>.Instance._parser.Parse( message );

        SingletonMonoBehaviour<ChatUIManagement>.Instance.AddChatMessage();

        SoundManager.PlaySE( SoundManager.SE_Type.RecieveChat );
    }

    // 受け取ったメッセージを自分のチャットログに追加する
    private void AddChatMessage()
    {
        string gmString = this._parser.GetGMString();
        // The receive time comes from the local clock, not from a time carried in the message.
        string dateTime = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
        // Three renderings of one message: single-line for the info bar, with a line break for the
        // balloon, and with a timestamp for the log.
        string infoStr = "[" + this._parser.Name + "@" + this._parser.LoginID  + gmString +"]" + this._parser.ChatStr;        // チャットインフォ表示用
        string balloonStr = "[" + this._parser.Name + "@" + this._parser.LoginID + gmString + "]\n" + this._parser.ChatStr;  // プレイヤー上部に表示される吹き出し
        string chatLogStr = "[" + this._parser.Name + "@" + this._parser.LoginID + gmString + "] " + dateTime + "\n" + this._parser.ChatStr;     // チャットログ

        this.PushChat( (PlayerCharacter.eCharacterType)this._parser.CharaType, this._parser.Name, this._parser.LoginID, gmString, this._parser.ChatStr, this._parser.PlayerPoint, this._parser.LosePoint, this._parser.Rate, dateTime );

        this.PushChatLog( chatLogStr );
		// The balloon appears only when the sender's Photon ID maps to a player in this scene.
		Player player = InGameObjectManager.GetPlayerFromPhotonPlayerID( SingletonMonoBehaviour<ChatUIManagement>.Instance._parser.PhotonPlayerID );
        if ( player ){
            player.ShowChatBalloon( balloonStr );
        }
        IngameBottomInfo.AddInfo( IngameBottomInfo.eInfoType.Chat, infoStr );
    }

    private void UpdatePlayerRate()
    {
		Player player = InGameObjectManager.GetPlayerFromPhotonPlayerID( SingletonMonoBehaviour<ChatUIManagement>.Instance._parser.PhotonPlayerID );
        if ( player )
        {
            player.UpdatePlayerUIRate( SingletonMonoBehaviour<ChatUIManagement>.Instance._parser.Rate );
        }
    }

	// Use this for initialization
	void Start () {
	
	}


	private void PushChat(
        PlayerCharacter.eCharacterType charaType,
        string name,
        string loginID,
        string GMString,
        string chatStr,
        uint playerPoint,
        uint dead,
        short rate,
        string dateTime
    )
    {
        if ( this._listChatNodes == null )
            return;

        // Nodes are created lazily up to the cap, and each new one is inserted as the first
        // sibling.
        if ( this._listChatNodes.Count < this._maxChatNode && this._chatNodePrefab && this._chatNodeParent )
        {
            GameObject ui = GameObject.Instantiate( _chatNodePrefab );
			Common.SetParent3D( ui.transform,  this._chatNodeParent );
            ui.transform.SetAsFirstSibling();

            var chatNode = ui.GetComponent<ChatUINode>();
            if ( chatNode != null )
            {
                this._listChatNodes.Add( chatNode );
            }
        }

        // Data shifts from index i-1 to i, starting at the end so nothing is overwritten before it
        // is copied. With 5 nodes, 4 takes 3's entry, 3 takes 2's, and so on, then index 0
        // receives the new message.
        for ( var i = this._listChatNodes.Count - 1; i > 0; i-- )
        {
            this._listChatNodes[i].SetData( this._listChatNodes[i - 1] );
        }
        this._listChatNodes[0].SetData( charaType, name, loginID, GMString, chatStr, playerPoint, dead, rate, dateTime );
    }

    private void PushChatLog( string str )
    {
        if ( this._chatLogStrs == null )
            return;
        // Shifting left drops index 0, the oldest entry, to make room at the end.
        for ( var i = 1; i < this._chatLogStrs.Length; i++ )
        {
            this._chatLogStrs[ i - 1 ] = this._chatLogStrs[ i ];
        }
        this._chatLogStrs[ this._chatLogStrs.Length - 1 ] = str;
    }

    // チャットウインドウ表示押下
    public void OnPushShowChat()
    {
        SoundManager.PlaySE( SoundManager.SE_Type.Select );

        if ( this._chatAnimation ) {
            // The toggle state only changes when an Animation is assigned, which keeps it in step
            // with the played clip.
            this._isShowChat = !this._isShowChat;
            if ( this._isShowChat )
            {
                this._chatAnimation.Play("ChatIn");
            }
            else {
                this._chatAnimation.Play("ChatOut");
            }
        }
    }

    // チャット送信押下
    public void OnPushSendChat()
    {
        if ( this._chatInputField == null )
            return;

        if ( this._parser == null )
            return;

        string chatStr = this._chatInputField.text; // inputField文字列を取得
        if ( chatStr == string.Empty )
        {
            return;
        }
            
        // Allows at most one send per 5 seconds of game time: after a send at 10.0, a press at
        // 13.0 gives 3.0 and opens the popup.
        if ( Time.time - this._lastSendTime < 5.0f )
        {
            PopupManager.OpenPopup( "連続送信制限", Popup.PopButtonType.OK, 0.0f, null, null, null );
            return;
        }

        chatStr = StringCensorship.Exec( chatStr );
        // The input is cleared only after the limit check passes, so a blocked message stays in
        // the field.
        this._chatInputField.text = string.Empty;
		
        UserData userData = UserDataManager.GetCurrentUserData();

		short photonPlayerID = PhotonNetworkManager.GetShortPhotonPlayerID();
		string sendMessage = chatStr;
		// Without current user data, the bare censored text is sent with no fields for the
		// receiver to parse.
		if ( userData != null )
		{
			sendMessage = ChatMessageParser.Parse(
				userData.nickname,
				userData.player_id,
				chatStr,
				userData.wincount,
				userData.losecount,
				photonPlayerID,
				(short)userData.chara_type,
				userData.rate,
				userData.is_gm
			);
		}

        PhotonNetworkManager.SendChatCurrentChannel( sendMessage );
        // The send time is recorded after sending, so the next limit check measures from this
        // send.
        this._lastSendTime = Time.time;
        
    }


}
