/*
 * Shows one chat entry: name, login ID, timestamp, text, rank badge, name gradation and character
 * face. Pressing the face opens a player info popup. ChatUIManagement fills the newest node
 * through the field-based SetData and moves older entries down with the copying SetData. The face
 * image is created in Awake and the badge on first use; Clear hides both until the next SetData
 * shows them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatUINode : MonoBehaviour {

    [SerializeField]
    private GameObject      _rankBadgePrefab;
    [SerializeField]
    private RectTransform   _rankBadgeParent;

    [SerializeField]
    private Button          _imageButton;        // チャット上部のプレイヤーマーク

    [SerializeField]
    private GameObject      _characterPefab;     // チャット上部のプレイヤーマーク
    [SerializeField]
    private Transform       _characterParent;    // チャット上部のプレイヤーマーク

    [SerializeField]
    private TextGradation   _playerNameGradation;   // チャット上部のプレイヤー名(グラデーション適用)

    [SerializeField]
    private Text _textNameID;    // チャット上部のプレイヤー名
    [SerializeField]
    private Text _textTimeStamp;
    [SerializeField]
    private Text _textChatStr;
    
    [SerializeField]
    private bool    _enableSlide = true;    // スライド時のアニメーション遷移を有効化するかどうか
    [SerializeField]
    private bool    _enablePush = true;     // 押下時のポップアップ を有効化するかどうか

    private RankBadge _badge;
    protected FaceImage _faceImage;

    private PlayerCharacter.eCharacterType  _charaType;     // プレイヤーのキャラタイプ
    private string _name = string.Empty;                    // プレイヤー名
    private string _loginID = string.Empty;                 // プレイヤーID
    private string _chatStr = string.Empty;                 // チャット
    private uint _playerPoint = 0;                          // プレイヤー勝利数
    private uint _lose = 0;                                 // プレイヤー敗北数
    private short _rate = 0;                                // プレイヤー勝率
    private string _dateTime = string.Empty;                // 発言時間
    /// <summary>
    /// The GM marker appended after the bracketed name, or empty for players who are not GMs.
    /// </summary>
    private string _gmString = string.Empty;                
    
    /// <summary>
    /// Empties the texts and hides the badge and face; the stored fields are left as they are.
    /// </summary>
    public void Clear()
    {
        if ( this._textNameID )
        {
            this._textNameID.text = string.Empty;
        }
        if ( this._textTimeStamp )
        {
            this._textTimeStamp.text = string.Empty;
        }
        if ( this._textChatStr )
        {
            this._textChatStr.text = string.Empty;
        }

        // ランク表示
        if ( this._rankBadgeParent )
        {
            this._rankBadgeParent.gameObject.SetActive( false );
        }    

        // プレイヤー画像表示
        if ( this._characterParent )
        {
            this._characterParent.gameObject.SetActive( false );
        }
        
    }

	/// <summary>
	/// Copies another node's stored values, then redraws through the full SetData so the texts,
	/// badge and face match.
	/// </summary>
	public void SetData( ChatUINode node )
	{
		if ( node == null )
			return;

		this._charaType = node._charaType;
		this._name = node._name;
		this._loginID = node._loginID;
		this._chatStr = node._chatStr;
		this._playerPoint = node._playerPoint;
		this._lose = node._lose;
		this._rate = node._rate;
		this._dateTime = node._dateTime;
		this._gmString = node._gmString;
		SetData( this._charaType, this._name, this._loginID, this._gmString, this._chatStr, this._playerPoint, this._lose, this._rate, this._dateTime );
	}

    public void SetCharacter( PlayerCharacter.eCharacterType type )
    {
		if ( this._faceImage )
		{
			this._faceImage.SetSprite (  type );
		}
    }
        
     // 内部データのセット
    public void SetData(
        PlayerCharacter.eCharacterType charaType,   // キャラタイプ
        string name,        // プレイヤー名
        string loginID,     // ログインID
        string GMString,
        string chatStr,     // 発言
        uint playerPoint,   // 勝利数
        uint lose,          // 敗北数
        short rate,         // 勝率
        string dateTime     // 発言時間
        )
    {
        // An empty login ID leaves the node unchanged, with no field or text updated.
        if ( loginID == string.Empty )
            return;

        this._charaType = charaType;
        this._name = name;
        this._loginID = loginID;
        this._chatStr = chatStr;
        this._playerPoint = playerPoint;
        this._lose = lose;
        this._rate = rate;
        this._dateTime = dateTime;
        this._gmString = GMString;

        if ( this._textNameID )
        {
            // Shown as "[name@id]" followed by the GM marker.
            this._textNameID.text = "[" + name + "@" + loginID + "]" + GMString;
        }
        if ( this._textTimeStamp )
        {
            this._textTimeStamp.text = dateTime;
        }
        if ( this._textChatStr )
        {
            this._textChatStr.text = chatStr;
        }


        // ランク表示
        this.SetBadgeType( playerPoint, rate );
        // The gradation colour is chosen from the rate through RankBadge.
        if ( this._playerNameGradation )
            this._playerNameGradation.SetColor( RankBadge.GetGradationTypeFromRate( this._rate ) );

        // プレイヤー画像表示
        this.SetCharacter( this._charaType );
        // Showing these reverses what Clear hid.
        if ( this._rankBadgeParent )
            this._rankBadgeParent.gameObject.SetActive( true );
        if ( this._characterParent )
            this._characterParent.gameObject.SetActive( true );
    }

    // ランク表示タイプの変更
    private void SetBadgeType( uint playerPoint, short rate )
    {
        if ( this._rankBadgePrefab == null )
            return;

        if ( this._rankBadgeParent == null )
            return;

        // The badge is instantiated once and reused by every later SetData.
        if ( this._badge == null )
        {
            GameObject badgeObj = GameObject.Instantiate( this._rankBadgePrefab );
            Common.SetParent3D( badgeObj.transform, this._rankBadgeParent );
            this._badge = badgeObj.GetComponent<RankBadge>();
        }

        if ( this._badge ) {
            this._badge.SetBadge( playerPoint, rate );
        }
    }

    // プレイヤー画像の生成
    private void Awake()
    {
        if ( this._characterPefab )
        {
            GameObject obj = GameObject.Instantiate( this._characterPefab );
            // The face is created in Awake so it exists before any SetData calls SetCharacter. If
            // the prefab is unset, _faceImage stays null and SetCharacter does nothing.
            Common.SetParent2D( obj.transform, this._characterParent, true );
			this._faceImage = obj.GetComponent<FaceImage>();
        }
    }

	// Use this for initialization
	void Start () {
	    // 押下可能にさせない
        if ( this._imageButton && !this._enablePush ) {
            Destroy( this._imageButton );
        }
	}
	
	// Update is called once per frame
	void Update () {
	}

    // プレイヤー画像を押下 : ポップアッププレイヤー情報を表示する
    public void OnPushCharaImage()
    {
        var popup = PopupManager.OpenPopupPlayerInfo();
        if ( popup ) {
            // Ranking positions are looked up by login ID when the popup opens; they are not
            // stored with the message.
            int rateRankNum = RankingPopup.GetRateRankingNumFromPlayerLoginID( this._loginID );
            int winRankNum  = RankingPopup.GetWinRankingNumFromPlayerLoginID( this._loginID );
            // The profile button is disabled for the local player's own entry and enabled for
            // everyone else.
            bool isShowProfileButton = this._loginID == UserDataManager.GetCurrentLoginID();
            bool isEnableProfileButton = !isShowProfileButton;
            popup.Setup( isEnableProfileButton, this._name, this._loginID, this._playerPoint, this._lose, this._rate, this._charaType, rateRankNum, winRankNum );
        }
    }
}
