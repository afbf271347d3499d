/*
 * Drives the login screen as a per-frame state machine. Start resets the session and fills in
 * saved credentials. Update then waits on any disconnect popup, fetches two rankings, campaign
 * data and the server's version string, and idles in Main until the login button is pressed.
 * ButtonLogin checks the inputs and sends the request. WaitLogin handles the reply and saves the
 * credentials, and GetUserData loads the user's data before opening the room scene. Each network
 * state sends one request, polls IsBusy on later frames, and reads LastError and LastWWWStr only
 * once the request is done.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class LoginScene : BaseScene
{
    /// <summary>
    /// States in the order Update walks them. Fetch failures still move forward, while login and
    /// user-data failures return to Main.
    /// </summary>
    public enum State
    {
        PopWait,        // ポップアップ待ち
        GetRankingData,
        GetCampaignData,
        GetVersionData,
        Main,           // メイン画面
        WaitLogin,      // ログイン応答待ち
        GetUserData,    // ユーザーデータ取得
        End,            // 終了
    }
    /// <summary>
    /// Static, so it survives this scene being left and loaded again. SetDisconnectFlag raises it
    /// from outside, and Start reads and clears it, so the message shows once for each disconnect.
    /// </summary>
    static bool t_isDisconnectGame = false; // 通信切断
    StateMachine<State> _state = new StateMachine<State>();

    [SerializeField]
    private InputField _idInputField;

    [SerializeField]
    private InputField _pwInputField;

    [SerializeField]
    private Text _textVersion;

    // 内部
    Popup _popup;
    /// <summary>
    /// The popup that WaitLogin steps 1 and 2 wait on. It stays null when no ID was created, which
    /// lets step 1 go on at once.
    /// </summary>
    Popup _showPopup;
    /// <summary>
    /// Set only when the login reply contains newIDcreate. It selects the nickname-popup branch in
    /// WaitLogin step 1.
    /// </summary>
    bool _isNewIDCreate = false;


    /// <summary>
    /// Called with no argument, it marks that the game was disconnected before returning here.
    /// </summary>
    public static void SetDisconnectFlag(bool flag = true)
    {
        t_isDisconnectGame = flag;
    }

    protected override void Start()
    {
        base.Start();

        // ユーザーデータ破棄
        if (UserDataManager.Instance)
        { 
            // Drops any user data left from an earlier session, so a return to this scene starts
            // logged out.
            UserDataManager.Instance.Logout();
        }

        if (_idInputField && _pwInputField)
        {
            // Fills both fields from the last successful login, which WaitLogin writes to the save
            // data.
            SaveDataGlobal sd = SaveDataManager.GetCurrentSaveData();
            if (sd != null)
            {
                _idInputField.text = sd.LoginID;
                _pwInputField.text = sd.LoginPW;
            }
        }

        // 起動時処理
        SoundManager.PlayBGM(SoundManager.BGM_Type.Lobby);

        // 切断して戻ってきた
        if(t_isDisconnectGame)
        {
            // Kept in _popup so that PopWait holds back the network fetches until the player
            // closes this message.
            _popup = PopupManager.OpenPopup("サーバーとの接続が切れました。");
            t_isDisconnectGame = false;
        }

        if(NetworkManager.Instance)
        {
            // Clears the old session before any new request is made from this screen.
            NetworkManager.Instance.ClearSessionID();
        }

        // バージョンを表示
         if(_textVersion)
        {
            _textVersion.text = "Version " + Application.version;
        }

        // バナー出力オフ
        if (AdMobManager.Instance)
        {
            AdMobManager.Instance.ShowBanner(false);
        }
    }

    private void Update()
    {
        // Guards the dispatch; states not listed, such as End, fall to the default case and do
        // nothing.
        if (_state == null) { return; }

        switch (_state.CurrentState)
        {
            case State.PopWait: UpdatePopWait(); break;
            case State.GetRankingData: UpdateGetRankingData(); break;
            case State.GetCampaignData: UpdateGetCampaignData(); break;
            case State.GetVersionData: UpdateGetVersionData(); break;
            case State.Main: UpdateMain(); break;
            case State.WaitLogin: UpdateWaitLogin(); break;
            case State.GetUserData: UpdateWaitGetUserData(); break;
            default: break;
        }
    }

    void UpdatePopWait()
    {
        // With no disconnect popup open, the flow moves on in the first frame.
        if (_popup)
        {
            if (_popup.IsClose())
            {
                _state.ChangeState(State.GetRankingData);
            }
        }
        else
        {
            _state.ChangeState(State.GetRankingData);
        }
    }

    void UpdateGetRankingData()
    {
        // Without a network manager, all fetches are skipped and the screen goes straight to Main.
        // The campaign and version states do the same.
        if (NetworkManager.Instance == null)
        {
            _state.ChangeState(State.Main);
            return;
        }

        switch (_state.CurrentStep)
        {
            // Step 0 sends the rate-ranking request, and step 1 polls each frame until IsBusy
            // clears. The win ranking repeats this as steps 2 and 3.
            case 0:
                NetworkManager.Instance.GetRateRankingData();
                _state.NextStep();
                break;
            case 1:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.None)
                    {
                        RankingPopup.SetRankingDataFromJsonString(NetworkManager.Instance.LastWWWStr, RankingPopup.eRankingType.Rate);
                    }
                    else
                    { 
                        // 失敗
                        PopupManager.OpenPopup("ランキングデータ取得失敗");
                    }

                    // Advances even on failure, so a missing ranking only shows a popup and does
                    // not block login.
                    _state.NextStep();
                }
                break;
            case 2:
                NetworkManager.Instance.GetWinRankingData();
                _state.NextStep();
                break;
            case 3:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.None)
                    {
                        RankingPopup.SetRankingDataFromJsonString(NetworkManager.Instance.LastWWWStr, RankingPopup.eRankingType.Win);
                    }
                    else
                    {
                        // 失敗
                        PopupManager.OpenPopup("ランキングデータ取得失敗");
                    }

                    _state.ChangeState(State.GetCampaignData);
                }
                break;

        }
    }

    void UpdateGetCampaignData()
    {
        if (NetworkManager.Instance == null)
        {
            _state.ChangeState(State.Main);
            return;
        }

        switch (_state.CurrentStep)
        {
            case 0:
                NetworkManager.Instance.GetCampaignData();
                _state.NextStep();
                break;
            case 1:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    if(NetworkManager.Instance.LastError == NetworkManager.ErrorType.None)
                    {
                        // A reply that arrives but cannot be parsed gets its own message, separate
                        // from a network error.
                        if (CampaignManager.SetCurrentCampaignDataFromJson(NetworkManager.Instance.LastWWWStr) == false)
                        {
                            PopupManager.OpenPopup("キャンペーンデータ取得失敗\nパースエラー");                            
                        }
                    }
                    else
                    { 
                        // 失敗
                        PopupManager.OpenPopup("キャンペーンデータ取得失敗\nネットワークエラー");
                    }

                    _state.ChangeState(State.GetVersionData);
                }
                break;
        }
    }

    void UpdateGetVersionData()
    {
        if (NetworkManager.Instance == null)
        {
            _state.ChangeState(State.Main);
            return;
        }

        switch (_state.CurrentStep)
        {
            case 0:
                NetworkManager.Instance.GetVersionData();
                _state.NextStep();
                break;
            case 1:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.None)
                    {
                        // Identical strings skip parsing. Otherwise both are parsed as
                        // System.Version, which compares part by part. A server value of 1.10
                        // against an app value of 1.9 counts as newer and shows the prompt, where
                        // a plain string compare would rank 1.9 higher. If either string fails to
                        // parse, or the app is newer, nothing is shown.
                        if(NetworkManager.Instance.LastWWWStr != Application.version)
                        {
                            System.Version current, web;
                            // 数値が大きい方が新しいから(部分ごとに比べる)
                            if(System.Version.TryParse(Application.version, out current) && System.Version.TryParse(NetworkManager.Instance.LastWWWStr, out web) &&
                               web > current)
                            {
                                // Yes on this prompt calls OnPushOpenAppPage. The flow moves to
                                // Main whatever the answer.
                                PopupManager.OpenPopup("アプリが最新バージョンではありません。\nお手数ですがアップデートを行って下さい。\n\nアップデートをしない場合、\n接続先が変わり\n他のプレイヤーが見つからない\n場合があります。"
                                    , Popup.PopButtonType.YesNo, 0.0f, null, OnPushOpenAppPage, null);
                            }
                        }
                    }
                    else
                    {
                        // 失敗
                        PopupManager.OpenPopup("バージョンデータ取得失敗");
                    }

                    _state.ChangeState(State.Main);
                }
                break;
        }
    }

    public void OnPushOpenAppPage()
    {
        NetworkManager.ShowAppPage();
    }

    void UpdateMain()
    {
        switch (_state.CurrentStep)
        {
            case 0:
                // Step 0 counts and saves one more visit, then advances. Step 1 has no case, so
                // the state idles until ButtonLogin changes it.
                SaveDataGlobal sd = SaveDataManager.GetCurrentSaveData();
                if (sd != null)
                {
                    sd.LoginCount++;
                    SaveDataManager.ExecSave();
                }

                // The count must equal exactly 10, so the review request shows on the tenth visit
                // only, not on the ninth or eleventh.
                if(sd != null && sd.LoginCount == 10)
                {
                    PopupManager.OpenPopup("よろしければ、\n★5の評価を頂けませんか？"
                        , Popup.PopButtonType.YesNo, 0.0f, null, OnPushEvaluation, null);
                }

                _state.NextStep();
                break;
        }
    }

    void UpdateWaitLogin()
    {
        // These checks return without changing state, so the screen stays in WaitLogin until the
        // objects exist.
        if (NetworkManager.Instance == null)
        {
            return;
        }

        if (_idInputField == null || _pwInputField == null)
        {
            return;
        }

        switch (_state.CurrentStep)
        {
            case 0:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    // Every error shows a message and returns to Main, where the player can press
                    // login again.
                    if (NetworkManager.Instance.LastError != NetworkManager.ErrorType.None)
                    {
                        // 失敗
                        if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.IDPW)
                        {
                            PopupManager.OpenPopup("認証エラー\nこのIDはすでに使用されているか、パスワードが違います。");
                        }
                        else if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.BAN)
                        {
                            // The reply carries a ban prefix. What remains is shown as the time
                            // the restriction lasts until.
                            string text = NetworkManager.Instance.LastWWWStr.Replace("ban ", string.Empty);
                            PopupManager.OpenPopup("このIDはゲームの利用を制限されています。\n" + text + "まで");
                        }
                        else if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.MultipleLogin)
                        {
                            PopupManager.OpenPopup("すでにログイン中のIDです。\n意図しない切断をした場合は、\nしばらくおいてから再度ご接続下さい。");
                        }
                        else if (NetworkManager.Instance.LastError == NetworkManager.ErrorType.Maintenance)
                        {
                            PopupManager.OpenPopup("サーバーメンテナンス中です。");
                        }
                        else
                        {
                            PopupManager.OpenPopup("サーバーに接続出来ませんでした。\n混み合っている可能性がありますので、\nお時間を置いて再度ログインを行って下さい。");
                        }
                        _state.ChangeState(State.Main);
                        return;
                    }

                    if (NetworkManager.Instance)
                    {
                        NetworkManager.Instance.SetLoginFlag(true);
                    }

                    // A substring check on the raw reply, not a parsed field, marks a newly
                    // created ID.
                    if (NetworkManager.Instance.LastWWWStr.IndexOf("newIDcreate") != -1)
                    {
                        // Shows the entered ID and PW so the player can note them down, with a
                        // warning that they cannot be changed or recovered on request.
                        _showPopup = PopupManager.OpenPopup("IDの新規作成を行いました。\n\nID:" + _idInputField.text + "\nPW:" + _pwInputField.text + "\n\n<color=red>ID,PWに関するお問い合わせや\n変更はできません！！\n必ずメモを行って下さい！！</color>");
                        _isNewIDCreate = true;
                    }

                    if (SaveDataManager.Instance)
                    {
                        SaveDataGlobal sd = SaveDataManager.Instance.GetSaveData();
                        if (sd != null)
                        {
                            // Credentials are saved only after a successful login, so the next
                            // Start fills them in.
                            sd.LoginID = _idInputField.text;
                            sd.LoginPW = _pwInputField.text;
                            SaveDataManager.ExecSave();
                        }
                    }

                    _state.NextStep();
                }
                break;
            case 1:
                // Waits for the new-ID popup to close. When none was opened, _showPopup is null
                // and this passes at once.
                if (_showPopup == null || _showPopup.IsClose())
                {
                    if (_isNewIDCreate)
                    {
                        PopupChangeNickName pc = PopupManager.OpenPopupChangeNickName();
                        _showPopup = pc;

                        if (pc)
                        {
                            // Passes false to SetShowNameChangeFlag before the player picks a
                            // nickname for the new ID.
                            pc.SetShowNameChangeFlag(false);
                        }

                        _state.NextStep();
                    }
                    else
                    {
                        _state.ChangeState(State.GetUserData);
                    }
                }
                break;
            case 2:
                // The nickname popup must be closed before the user data is requested.
                if (_showPopup == null || _showPopup.IsClose())
                {
                    _state.ChangeState(State.GetUserData);
                }
                break;
        }
    }

    void UpdateWaitGetUserData()
    {
        if (NetworkManager.Instance == null)
        {
            return;
        }

        if (UserDataManager.Instance == null)
        {
            return;
        }

        if (MySceneManager.Instance == null)
        {
            return;
        }

        switch (_state.CurrentStep)
        {
            case 0:
                // Step 0 sends the request, and step 1 polls until IsBusy clears.
                NetworkManager.Instance.GetUserdata();
                _state.NextStep();
                break;
            case 1:
                if (NetworkManager.Instance.IsBusy == false)
                {
                    if (NetworkManager.Instance.LastError != NetworkManager.ErrorType.None)
                    {
                        // 失敗
                        PopupManager.OpenPopup(
                            "ユーザーデータ取得失敗\nお時間を置いて再度ご接続ください。" +
                            "\nError:" + NetworkManager.Instance.LastError +
                            "\n" + NetworkManager.Instance.LastWWWStr);

                        _state.ChangeState(State.Main);
                        return;
                    }

                    UserDataManager.SetCurrentUserDataFromJson(NetworkManager.Instance.LastWWWStr);

                    UserData userData = UserDataManager.Instance.CurrentUserData;

                    // Loading the room scene ends this flow. End has no handler in Update, so the
                    // machine stops here.
                    MySceneManager.Instance.LoadScene(MySceneManager.Scene.Room, 0.5f);
                    SoundManager.PlaySE(SoundManager.SE_Type.Login);
                    _state.ChangeState(State.End);
                }
                break;
        }
    }

    public void ButtonShare()
    {
        if (PostManager.Instance)
        {
            // Does nothing when no PostManager instance exists.
            PostManager.Instance.PostLoginShare();
        }
    }

    public void ButtonLogin()
    {
        if (_idInputField == null || _pwInputField == null)
        {
            return;
        }

        if (_state == null)
        {
            return;
        }

        // Presses are ignored unless the machine is in Main, so taps during the fetches or while a
        // login is pending do nothing.
        if (_state != null && _state.CurrentState == State.Main)
        {
            SoundManager.PlaySE(SoundManager.SE_Type.Select);

            string text = string.Empty;
            text = _idInputField.text;
            // Both fields must hold 3 to 16 characters inclusive. A 2-character ID is rejected, 16
            // passes, and 17 is rejected. The ID is checked first, so only one message shows.
            if (text.Length < 3 || text.Length > 16)
            {
                PopupManager.OpenPopup("入力されたIDの\n文字数を確認して下さい。");
                return;
            }
            text = _pwInputField.text;
            if (text.Length < 3 || text.Length > 16)
            {
                PopupManager.OpenPopup("入力されたPWの\n文字数を確認して下さい。");
                return;
            }

            if (NetworkManager.Instance)
            {
                // The state changes only when a request is sent. WaitLogin step 0 then reads its
                // result.
                NetworkManager.Instance.Login(_idInputField.text, _pwInputField.text);

                _state.ChangeState(State.WaitLogin);
            }
        }
    }

    public void OnPushEvaluation()
    {
        // Yes on the review request opens the app page, then offers a second popup whose Yes calls
        // OnPushShowTwitter.
        NetworkManager.ShowAppPage();

        PopupManager.OpenPopup("ついでに、\n作者のTwitterをフォロー\nしませんか？"
            , Popup.PopButtonType.YesNo, 0.0f, null, OnPushShowTwitter, null);
    }

    public void OnPushShowTwitter()
    {
        // Opens the social page, then thanks the player.
        NetworkManager.ShowTwitter();

        PopupManager.OpenPopup("ご協力ありがとうございました！");
    }
}
