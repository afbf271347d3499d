/*
 * Sends the game's requests to its server through UnityWebRequest coroutines, along two paths.
 * Guarded calls mark the manager busy, clear the last error and show a networking display. GetData
 * then stores the reply in LastWWWStr and maps known error replies to LastError, so the caller
 * polls IsBusy and reads both. Unguarded calls go through SendData, which needs no polling and
 * handles its own failures with popups and, for some replies, a logout. Both coroutines send the
 * stored session cookie on POSTs and replace it from a set-cookie header in a POST reply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サーバー通信を扱うクラス
/// </summary>
public class NetworkManager : SingletonMonoBehaviour<NetworkManager>
{
    // 定数

    // ログインURL
    static readonly string t_loginURL = "https://game-server.example/NekoSensha/login.php";
    // 全対象のデータを取ってくるURL
    static readonly string t_zentaiURL = "https://game-server.example/NekoSensha/getOtherPlayer.php";
    // フレンドのデータを取ってくるURL
    static readonly string t_friendURL = "https://game-server.example/NekoSensha/getFriendPlayer.php";
    // ユーザーデータを取ってくるURL
    static readonly string t_userdataURL = "https://game-server.example/NekoSensha/userData.php";
    // ユーザーデータのハッシュを送信するURL
    static readonly string t_updateCharaHashURL = "https://game-server.example/NekoSensha/updateCharaHash.php";
    // ユーザーデータの更新URL
    static readonly string t_updatePlayerInfoURL = "https://game-server.example/NekoSensha/updatePlayerInfo.php";
    // キャラクター更新URL
    static readonly string t_updateCharaTypeURL = "https://game-server.example/NekoSensha/updateCharacterType.php";
    // ニックネーム更新URL
    static readonly string t_updateNicknameURL = "https://game-server.example/NekoSensha/updateNickName.php";
    // 戦闘直後の更新URL
    static readonly string t_updateBattleURL = "https://game-server.example/NekoSensha/updateAfterTheBattle.php";
    // 都道府県の更新URL
    static readonly string t_updateTodohukenURL = "https://game-server.example/NekoSensha/updateTodohuken.php";
    // キャンペーン完了を送信するURL
    static readonly string t_sendCampaign = "https://game-server.example/NekoSensha/Campaign/sendCampaign.php";
    // 戦闘の結果を受け取るURL
    static readonly string t_battleResultURL = "https://game-server.example/NekoSensha/battleResult.php";
    // ユーザー通報URL
    static readonly string t_userReportURL = "https://game-server.example/NekoSensha/userReport.php";
    // ユーザーBANURL
    static readonly string t_userBanURL = "https://game-server.example/NekoSensha/execBan.php";
    // レートランキングデータURL
    static readonly string t_rateRankingDataURL = "https://game-server.example/NekoSensha/Ranking/rateRanking.txt";
    // キャンペーンデータURL
    static readonly string t_campaignDataURL = "https://game-server.example/NekoSensha/Campaign/Campaign.txt";
    // 勝利数ランキングデータURL
    static readonly string t_winRankingDataURL = "https://game-server.example/NekoSensha/Ranking/winRanking.txt";
    // ランキングデータURL
    static readonly string t_pointTableDataURL = "https://game-server.example/NekoSensha/pointTable.txt";
    // 現在のバージョンデータURL
    static readonly string t_versionURL = "https://game-server.example/NekoSensha/currentVersion.txt";
    // ログアウトURL
    static readonly string t_logoutURL = "https://game-server.example/NekoSensha/logout.php";
    // セッション時間送信URL
    static readonly string t_updateSessionURL = "https://game-server.example/NekoSensha/updateSessionTime.php";
    // 合言葉
    static readonly string t_theKey = "YOUR_API_KEY";

    /// <summary>
    /// エラー種類
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// GetData sets one of these after each guarded request; None is restored by
        /// InitNetworkParam and stays when the reply text matches no error reply.
        /// </summary>
        None,
        /// <summary>
        /// Set when UnityWebRequest reports a transport or HTTP error; LastWWWStr then still holds
        /// the previous reply.
        /// </summary>
        WWWError,
        /// <summary>
        /// Maps from the exact reply 'error'; the names below map from their own exact replies,
        /// such as IDPW from 'error_idpw', UnknownKey from 'key' and MultipleLogin from
        /// 'error_loginTime'.
        /// </summary>
        Unknown,
        IDPW,
        DB,
        MineData,
        NoFriend,
        /// <summary>
        /// Set for the exact reply 'errorBan', and also for any reply containing 'ban ', which is
        /// the only ErrorType that SendData records.
        /// </summary>
        BAN,
        Maintenance,
        UnknownKey,
        SessionTimeout,
        SessionTimeoutUID,
        MultipleLogin,
    }

    // 通信中フラグ
    bool _isBusy = false;
    // 最後に発生したエラー
    ErrorType _lastError = ErrorType.None;
    // ログイン中フラグ
    bool _isLogin = false;

    // 最後にセッションを更新した時間
    float _lastUpdateSessionTime;

    // ヘッダー送信用バッファ
    Dictionary<string, string> _header = new Dictionary<string, string>();

    // 最後に受信したレスポンス文字列
    string _lastWWWStr = string.Empty;

    /// <summary>
    /// Session cookie taken from the latest POST reply carrying set-cookie, with path parts dropped
    /// and a trailing '; '. An empty value means POSTs go out without a Cookie header.
    /// </summary>
    string _cookie = string.Empty;

    /// <summary>
    /// 通信中？
    /// </summary>
    public bool IsBusy { get { return _isBusy; } }
    /// <summary>
    /// 最後に発生したエラー
    /// </summary>
    public ErrorType LastError { get { return _lastError; } }
    /// <summary>
    /// 最後に受信したレスポンス文字列
    /// </summary>
    public string LastWWWStr { get { return _lastWWWStr; } }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// After this, POSTs carry no Cookie header until a later POST reply sets one again.
    /// </summary>
    public void ClearSessionID()
    {
        _cookie = string.Empty;
    }

    /// <summary>
    /// ネットワークパラメーターを初期化する
    /// </summary>
    void InitNetworkParam()
    {
        // Set before the coroutine starts, so a second guarded call in the same frame returns
        // early; GetData clears it when the reply arrives.
        _isBusy = true;
        // Clearing the old error means LastError after completion reflects only this request.
        _lastError = ErrorType.None;
    }

    /// <summary>
    /// ネットワーク中の表示状態を設定する
    /// </summary>
    void SetNetworkingDisplay(string text = "")
    {
        Networking.Show(text);
    }

    /// <summary>
    /// アプリ用ページのURLを取得する
    /// </summary>
    public static string GetAppURL()
    {
        return "http://game-site.example/nekosensha/app.html";
    }
    /// <summary>
    /// アプリ用ページを表示する
    /// </summary>
    public static void ShowAppPage()
    {
        Application.OpenURL(GetAppURL());
    }
    /// <summary>
    /// ゲーム内でのTwitterの使い方ページを表示する
    /// </summary>
    public static void ShowTwitter()
    {
        Application.OpenURL("http://game-site.example/showTwitter.html");
    }
    /// <summary>
    /// ログインフラグを設定する
    /// </summary>
    /// <param name="isLogin"></param>
    public void SetLoginFlag(bool isLogin)
    {
        // Logout does nothing while this flag is false, so it has to be set true after a
        // successful login for Logout to send anything.
        _isLogin = isLogin;
    }

    public void UpdateSessionAuto()
    {
        // Time.time is game time in seconds. _lastUpdateSessionTime starts at 0, so the first
        // update goes out only once more than 30 seconds have passed.
        float nowTime = Time.time;
        // Example: last update at 10.0 and now 45.5 gives 35.5, which is over 30, so one update is
        // sent and the stamp moves to 45.5. Calling this every frame sends at most one update per
        // 30 seconds.
        if((nowTime - _lastUpdateSessionTime) > 30.0f)
        {
            UpdateSessionTime();
            // The stamp moves when the request starts, not when it succeeds, so a failed update is
            // not retried until another 30 seconds pass.
            _lastUpdateSessionTime = nowTime;
        }
    }

    // ----------------------------------------------------------------
    // ログインやゲームコンテンツの選択時に呼ぶもの

    /// <summary>
    /// ログイン用データを送信
    /// </summary>
    public void Login(string id,string pw)
    {
        // Guarded requests run one at a time. While one is pending, this call is dropped with no
        // error recorded, so a caller that needs the result has to check IsBusy first.
        if (_isBusy)
        {
            return;
        }
        // Busy is set and the error cleared before the form is built, so IsBusy reads true from
        // this point until GetData sees the reply.
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("userid", id);
        form.AddField("password", pw);
        // Every form request carries this shared key field; only the text downloads through
        // GetData go out with no form.
        form.AddField("the_key", t_theKey);

        SetNetworkingDisplay("ログインちゅう");

        // Login is a POST, so a set-cookie header in its reply becomes the session cookie for
        // later POSTs.
        StartCoroutine(GetData(t_loginURL, form));
    }
    /// <summary>
    /// ゲーム対戦開始リクエスト送信
    /// </summary>
    public void Zentai()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);

        SetNetworkingDisplay("対戦相手をさがしています...");

        // The match data arrives only as raw text in LastWWWStr; nothing here parses it.
        StartCoroutine(GetData(t_zentaiURL, form));
    }
    /// <summary>
    /// フレンド対戦開始リクエスト送信
    /// </summary>
    public void Frined(string friend_id)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        // An exact reply of 'errorNoFriend' is mapped by GetData to ErrorType.NoFriend.
        form.AddField("friend_id", friend_id);

        SetNetworkingDisplay("対戦相手をさがしています...");

        StartCoroutine(GetData(t_friendURL, form));
    }
    /// <summary>
    /// ユーザーデータを受信
    /// </summary>
    public void GetUserdata()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_userdataURL, form));
    }
    /// <summary>
    /// ニックネームの更新リクエスト
    /// </summary>
    /// <param name="nickName"></param>
    public void UpdateNickName(string nickName)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("nickname", nickName);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_updateNicknameURL, form));
    }
    /// <summary>
    /// キャラクターの更新リクエスト
    /// </summary>
    /// <param name="charaType"></param>
    public void UpdateCharacterType(short charaType)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        // WWWForm's int overload sends the short as decimal text; the hash and battle values below
        // are sent the same way.
        form.AddField("chara_type", charaType);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_updateCharaTypeURL, form));
    }
    /// <summary>
    /// キャラクターのハッシュ更新リクエスト
    /// </summary>
    /// <param name="hash"></param>
    public void UpdateCharaHash(int hash)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("chara_hash", hash);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_updateCharaHashURL, form));
    }
    /// <summary>
    /// 都道府県の更新リクエスト
    /// </summary>
    /// <param name="todohuken"></param>
    public void UpdateTodohuken(string todohuken)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("todouhuken", todohuken);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_updateTodohukenURL, form));
    }

    /// <summary>
    /// Twitterキャンペーン完了リクエスト
    /// </summary>
    /// <param name="playerLoginID"></param>
    /// <param name="twitterID"></param>
    public void SendCampaign(string playerLoginID, string twitterID)
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("playerid", playerLoginID);
        form.AddField("twitterid", twitterID);

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_sendCampaign, form));
    }

    /// <summary>
    /// セッション時間更新
    /// </summary>
    public void UpdateSessionTime()
    {
        // Goes through SendData, so it skips the busy guard and leaves IsBusy and LastError alone;
        // it can run while a guarded request is pending.
        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);

        StartCoroutine(SendData(t_updateSessionURL, form));
    }

    /// <summary>
    /// 戦闘データを送信
    /// </summary>
    /// <param name="isWin"></param>
    /// <param name="rate"></param>
    /// <param name="playerPoint"></param>
    public void UpdateBattle(bool isWin, short rate, int playerPoint)
    {
        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        // The flag is inverted on the wire: a win is sent as 0 and a loss as 1.
        if (isWin)
        {
            form.AddField("iswin", 0);
        }
        else
        {
            form.AddField("iswin", 1);
        }
        form.AddField("set_rate", rate);
        // Rate and points are sent as the caller computed them; this method does no arithmetic on
        // them.
        form.AddField("set_playerPoint", playerPoint);

        StartCoroutine(SendData(t_updateBattleURL, form));
    }

    /// <summary>
    /// ユーザー通報データを送信
    /// </summary>
    /// <param name="title"></param>
    /// <param name="containts"></param>
    public void SendUserReport(string title, string containts)
    {
        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("title", title);
        form.AddField("content", containts);

        // The caller gets no result back; errors show up only as SendData's popups, and an 'error'
        // or 'error_db' reply also logs out.
        StartCoroutine(SendData(t_userReportURL, form));
    }

    /// <summary>
    /// BANをリクエスト
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="bantime"></param>
    public void SendExecBan(string userID, string bantime)
    {
        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);
        form.AddField("userID", userID);
        form.AddField("bantime", bantime);

        // Like the other SendData calls, this can run while a guarded request is pending and uses
        // the current session cookie.
        StartCoroutine(SendData(t_userBanURL, form));
    }


    /// <summary>
    /// レートランキングデータを取リに行く
    /// </summary>
    public void GetRateRankingData()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        SetNetworkingDisplay(string.Empty);

        // A null form makes GetData send a GET without the Cookie header and skip cookie parsing;
        // the file text lands in LastWWWStr.
        StartCoroutine(GetData(t_rateRankingDataURL, null));
    }

    /// <summary>
    /// 勝利数ランキングデータを取リに行く
    /// </summary>
    public void GetWinRankingData()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_winRankingDataURL, null));
    }

    /// <summary>
    /// キャンペーンデータを受信
    /// </summary>
    public void GetCampaignData()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_campaignDataURL, null));
    }

    /// <summary>
    /// バージェンデータを受信
    /// </summary>
    public void GetVersionData()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_versionURL, null));
    }

    /// <summary>
    /// ランキングテーブルデータを受信
    /// </summary>
    public void GePointTableData()
    {
        if (_isBusy)
        {
            return;
        }
        InitNetworkParam();

        SetNetworkingDisplay(string.Empty);

        StartCoroutine(GetData(t_pointTableDataURL, null));
    }

    public void Logout(bool isFotonKill)
    {
        // Returning here also makes repeated logouts harmless: after the first one, _isLogin is
        // false and no further request is sent.
        if(_isLogin == false)
        {
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("the_key", t_theKey);

        // StartCoroutine runs SendData up to its first yield right away, so the request is built
        // with the current cookie before ClearSessionID below empties it.
        StartCoroutine(SendData(t_logoutURL, form));

        if (isFotonKill)
        {
            // Only when isFotonKill is true is ForcePhotonDisconnect called; SendData's error
            // paths always pass true.
            PhotonNetworkManager.ForcePhotonDisconnect();
        }

        ClearSessionID();
        // Cleared last, after the request is already built, so the logout request itself still
        // carried the session.
        _isLogin = false;
    }

    // ----------------------------------------

    // 実際にリクエストをサーバーに送る
    System.Collections.IEnumerator GetData(string url, WWWForm form)
    {
        // GETとPOST
        UnityEngine.Networking.UnityWebRequest www;
        // A form selects POST with the session cookie; no form selects a plain GET, used by the
        // text downloads.
        if (form != null)
        {
            www = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            if (_cookie != string.Empty)
            {
                // The header is added only when a cookie exists, so a POST made before any cookie
                // was received goes out without one.
                www.SetRequestHeader("Cookie", _cookie);
            }
        }
        else
        {
            www = UnityEngine.Networking.UnityWebRequest.Get(url);
        }

        // 通信の完了を待つ
        yield return www.SendWebRequest();

        // Cleared before the reply is checked. The coroutine then runs without interruption to its
        // next yield break, so LastError and LastWWWStr are already set by the time other code
        // sees IsBusy as false.
        _isBusy = false;

        if (!string.IsNullOrEmpty(www.error))
        {
            _lastError = ErrorType.WWWError;
            // Each early exit disposes the request itself, because yield break skips the Dispose
            // at the end.
            www.Dispose();
            yield break;
        }

        // Stored before the error checks, so on an error reply LastWWWStr holds the error text
        // itself.
        _lastWWWStr = www.downloadHandler.text;

        // These are whole-text, case-sensitive comparisons. A reply that differs by extra
        // whitespace or case matches none of them and falls through with LastError left None.
        if (_lastWWWStr == "error")
        {
            _lastError = ErrorType.Unknown;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "error_idpw")
        {
            _lastError = ErrorType.IDPW;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "error_db")
        {
            _lastError = ErrorType.DB;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "errorMineData")
        {
            _lastError = ErrorType.MineData;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "errorNoFriend")
        {
            _lastError = ErrorType.NoFriend;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "errorBan")
        {
            _lastError = ErrorType.BAN;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "errorMaintenance")
        {
            _lastError = ErrorType.Maintenance;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "key")
        {
            _lastError = ErrorType.UnknownKey;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "sessiontimeout")
        {
            _lastError = ErrorType.SessionTimeout;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "sessiontimeoutuid")
        {
            _lastError = ErrorType.SessionTimeoutUID;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "error_loginTime")
        {
            _lastError = ErrorType.MultipleLogin;
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr.Contains("ban "))
        {
            // Checked after every exact match, so a reply such as 'ban X' counts as BAN no matter
            // what follows 'ban '.
            _lastError = ErrorType.BAN;
            www.Dispose();
            yield break;
        }

        // ヘッダー取り出し
        Dictionary<string, string> headers = www.GetResponseHeaders();
        // Postのときだけヘッダーを抽出して送信できるようにしておく
        if (form != null)
        {
            // Only POST replies update the cookie, so the text downloads can neither overwrite nor
            // clear it.
            foreach (KeyValuePair<string, string> pair in headers)
            {
                // SessionID取得p
                if (pair.Key.ToLower().Equals("set-cookie"))
                {
                    string setCookie = string.Empty;
                    string delimita = string.Empty;
                    // The header value is split on '; ', and every part that does not begin with
                    // 'path=' is rejoined in order.
                    string[] cookies = pair.Value.Split(new string[] { "; " }, StringSplitOptions.None);
                    foreach (string c in cookies)
                    {
                        if (c.StartsWith("path=", StringComparison.Ordinal) == false)
                        {
                            setCookie += delimita + c;
                            delimita = "; ";
                        }
                    }

                    if (setCookie.Length > 0)
                    {
                        // Example: 'SID=abc; path=/' becomes 'SID=abc; ' with a trailing
                        // separator, ready to send as the Cookie header. A value of only 'path=/'
                        // clears the cookie instead.
                        _cookie = setCookie + "; ";
                    }
                    else
                    {
                        _cookie = string.Empty;
                    }
                }
            }
        }

        // Reached only when the reply matched no error text.
        www.Dispose();
    }

    /// <summary>
    /// リクエストをサーバーに送る
    /// </summary>
    /// <param name="url"></param>
    System.Collections.IEnumerator SendData(string url, WWWForm form)
    {
        // GETとPOST
        UnityEngine.Networking.UnityWebRequest www;
        if (form != null)
        {
            www = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            if(_cookie != string.Empty)
            {
                www.SetRequestHeader("Cookie", _cookie);
            }
        }
        else
        {
            www = UnityEngine.Networking.UnityWebRequest.Get(url);
        }

        // 通信の完了を待つ
        yield return www.SendWebRequest();

        // Unlike GetData, a transport error records nothing in LastError and does not log out;
        // only a popup is shown.
        if (!string.IsNullOrEmpty(www.error))
        {
            // ポップアップを表示する
            PopupManager.OpenPopup("データ送信エラー:00", Popup.PopButtonType.OK);
            www.Dispose();
            yield break;
        }

        // Overwrites the same LastWWWStr that GetData uses, so a SendData reply can replace a
        // guarded request's text if both run at once.
        _lastWWWStr = www.downloadHandler.text;
        

        // Both 'error' and 'error_db' log out with a forced disconnect. Logout itself goes through
        // SendData, so it sends one more logout request if the flag was still set.
        if (_lastWWWStr == "error")
        {
            // ポップアップを表示する
            PopupManager.OpenPopup("データ送信エラー:01", Popup.PopButtonType.OK);
            Logout(true);
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr == "error_db")
        {
            // ポップアップを表示する
            PopupManager.OpenPopup("データ送信エラー:DB", Popup.PopButtonType.OK);
            Logout(true);
            www.Dispose();
            yield break;
        }
        else if (_lastWWWStr.Contains("ban "))
        {
            // The request is disposed before the popup is built; the text was already copied into
            // LastWWWStr, so it is still readable.
            _lastError = ErrorType.BAN;
            www.Dispose();

            // Replace removes every 'ban ' in the text, so a reply of 'ban X' shows X as the time
            // in the popup.
            string time = LastWWWStr.Replace("ban ", string.Empty);

            // ポップアップを表示する
            PopupManager.OpenPopup("このIDはゲームの利用を制限されています。\n" + time + "まで", Popup.PopButtonType.OK);
            // This runs after LastError is set to BAN and stays so, because Logout does not touch
            // LastError.
            Logout(true);

            yield break;
        }

        // ヘッダー取り出し
        Dictionary<string, string> headers = www.GetResponseHeaders();
        // Postのときだけヘッダーを抽出して送信できるようにしておく
        if (form != null)
        {
            // Same cookie handling as GetData, so one of these POSTs, including a logout, can also
            // replace the session cookie.
            foreach (KeyValuePair<string, string> pair in headers)
            {
                // SessionID取得p
                if (pair.Key.ToLower().Equals("set-cookie"))
                {
                    string setCookie = string.Empty;
                    string delimita = string.Empty;
                    string[] cookies = pair.Value.Split(new string[] { "; " }, StringSplitOptions.None);
                    foreach (string c in cookies)
                    {
                        if (c.StartsWith("path=", StringComparison.Ordinal) == false)
                        {
                            setCookie += delimita + c;
                            delimita = "; ";
                        }
                    }

                    if (setCookie.Length > 0)
                    {
                        _cookie = setCookie + "; ";
                    }
                    else
                    {
                        _cookie = string.Empty;
                    }
                }
            }
        }

        www.Dispose();
    }
}
