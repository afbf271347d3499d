// The room scene (the lobby): each job run from the start, through the Photon and game-server
// stand-ins; a second player is a raw PhotonConnection.
using System;
using System.Linq;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test enters the lobby with a fresh ID from NewId, so accounts and save data never carry
/// over between tests.
/// </summary>
public class RoomTests : World
{
    [Fact]
    public void EnteringShowsTheProfileJoinsLobbyAndChatAndKeepsTheSessionAlive()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");

        Assert.Equal("Tama", Get<Text>(room, "_textPlayerName").text);
        // A new account starts at rate 1500 with no kills or deaths.
        Assert.Equal("駆け出し兵", Get<Text>(room, "_textRankName").text);
        Assert.Equal("RATE 1500", Get<Text>(room, "_textPlayerRate").text);
        Assert.Equal("KILL 0", Get<Text>(room, "_textPlayerKill").text);
        Assert.Equal("DEAD 0", Get<Text>(room, "_textPlayerDead").text);
        Assert.Equal("Channel 1", Get<Text>(room, "_textChannel").text);
        RankBadge badge = Get<RankBadge>(room, "_rankBadge");
        // A new account shows the Iron00 badge sprite and the first face sprite.
        Assert.Same(Get<Sprite[]>(badge, "_badgeSprites")[(int)RankBadge.BadgeType.Iron00], Get<Image>(badge, "_badgeImage").sprite);
        FaceImage face = Get<FaceImage>(room, "_faceImage");
        Assert.Same(Get<Sprite[]>(face, "_sprites")[0], Get<Image>(face, "_image").sprite);
        Assert.True(Get<bool>(PhotonNetworkManager.Instance, "_isConnectedLobbyServer"));
        Assert.True(PhotonNetworkManager.IsConnectedChatServer());
        Assert.Equal("Channel1", Lobby.ChatChannel());
        Assert.True(AdMobManager.Instance.BannerShown);
        Assert.False(Get<GameObject>(room, "_campaignButton").activeSelf); // no campaign open

        // The keep-alive count is taken first, then two more requests are awaited. The time
        // between the second and third keep-alives must be about 30 seconds.
        int before = GameServer.Asked("updateSessionTime.php");
        Run(() => GameServer.Asked("updateSessionTime.php") == before + 1, "a keep-alive", 1200);
        float first = Time.time;
        Run(() => GameServer.Asked("updateSessionTime.php") == before + 2, "the next keep-alive", 1200);
        Assert.InRange(Time.time - first, 29f, 31f);
    }

    [Fact]
    public void RoomListShowsOnlyTheRoomsOfTheCurrentChannel()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        // Host's arguments are room name, channel, password and rate limit. The list shows the
        // name without its suffix, so Openhash:7 appears as Open.
        PhotonConnection open = Lobby.Host("Openhash:7", 1, "", -1);
        Lobby.Host("Lockedhash:8", 1, "pw", 1600);
        // This room is on channel 2, so it must not show in channel 1's list.
        Lobby.Host("Elsewhere", 2, "", -1);
        Run(() => Lobby.Node(room, "Open") != null && Lobby.Node(room, "Locked") != null, "the channel's rooms listed");
        Assert.Null(Lobby.Node(room, "Elsewhere"));

        RoomListNode o = Lobby.Node(room, "Open"), l = Lobby.Node(room, "Locked");
        // Members are one host of the sixteen that Host allows. A rate of -1 leaves the rate text
        // empty.
        Assert.Equal("1/16", Get<Text>(o, "_textRoomMember").text);
        Assert.Equal("", Get<Text>(o, "_textRate").text);
        Assert.False(Get<GameObject>(o, "_lockImage").activeSelf);
        Assert.Equal("pass : pw", Get<Text>(l, "_textPass").text);
        Assert.Equal("レート制限:1600 以下", Get<Text>(l, "_textRate").text);
        Assert.True(Get<GameObject>(l, "_lockImage").activeSelf);
        Assert.False(Get<GameObject>(l, "_unlockImage").activeSelf);
        // Disposing the host's connection closes its room, and the list drops it.
        open.Dispose();
        Run(() => Lobby.Node(room, "Open") == null, "a closed room leaves the list");
    }

    [Fact]
    public void CreatingARoomTakesItsSettingsChatAndRateIntoTheMatch()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        PopupCreateRoom create = Lobby.Open<PopupCreateRoom>(room.OnPushButtonCreateRoom);
        Lobby.Type(create, "_roomNameInputField", "Neko");
        Lobby.Type(create, "_passwordInputField", "pw");
        Lobby.Type(create, "_rateInputField", "1800");
        create.ButtonPushYES();

        Run(() => Engine.CurrentScene == "inGame", "the in-game scene");
        string name = RoomScene.GetCurrentRoomName();
        // The typed name Neko gets a hash: suffix added to it in the room's real name.
        Assert.StartsWith("Nekohash:", name);
        Assert.Equal(1800, RoomScene.GetCurrentRoomRate());
        // Once in the room, the chat moves from the lobby channel to a channel named after the
        // room.
        Assert.Equal(name, Lobby.ChatChannel());
        PhotonConnection watcher = Lobby.Other();
        watcher.JoinLobby();
        // A watcher in the lobby reads the roomList event, where index 1 holds every room as an
        // array: name at 0 and the lobby properties at 3.
        object[] listed = ((object[])watcher.WaitFor("roomList")[1]).Cast<object[]>().Single(r => (string)r[0] == name);
        var props = (Hashtable)listed[3];
        // The properties carry the password, the rate limit and the channel (1) under the keys p,
        // r and c.
        Assert.Equal(("pw", 1800, 1), ((string)props["p"], (int)props["r"], (int)props["c"]));
    }

    [Fact]
    public void CreatingARoomRefusesAnEmptyOrCensoredNameAndALimitUnderOwnRate()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        // The three cases are an empty name, a censored word, and a 1400 limit below the player's
        // own 1500 rate. Each must be refused with its own popup.
        foreach (var (name, rate, refusal) in new[] { ("", "", "ルーム名を入力して下さい。"), ("fuckers", "", "使用できない文字"), ("Neko", "1400", "レート制限を確認してください。") })
        {
            PopupCreateRoom create = Lobby.Open<PopupCreateRoom>(room.OnPushButtonCreateRoom);
            Lobby.Type(create, "_roomNameInputField", name);
            Lobby.Type(create, "_rateInputField", rate);
            create.ButtonPushYES();
            Play.WaitPopup<Popup>(refusal).ButtonPushOK();
            Assert.True(room.IsMainState());
        }
        // No room was ever created or joined, so the player list is empty.
        Assert.False(PhotonNetwork.playerList.Any());
    }

    [Fact]
    public void JoiningARoomFromTheListAsksItsPasswordAndLoadsTheMatch()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        PhotonConnection host = Lobby.Host("Nekohash:5", 1, "pw", 1700);
        RoomListNode node = null;
        // The host's room Nekohash:5 is found by its shown name, Neko.
        Run(() => (node = Lobby.Node(room, "Neko")) != null, "the room listed");
        node.OnPushNode();
        PopupJoinPassword pass = Play.WaitPopup<PopupJoinPassword>();
        Lobby.Type(pass, "_inputField", "pw");
        pass.ButtonPushYES();

        Run(() => Engine.CurrentScene == "inGame", "the in-game scene");
        // The host sees the game client join, which makes two players in the room.
        Assert.NotNull(host.WaitFor("playerJoined"));
        Assert.Equal("Nekohash:5", RoomScene.GetCurrentRoomName());
        Assert.Equal(1700, RoomScene.GetCurrentRoomRate());
        Assert.Equal("Nekohash:5", Lobby.ChatChannel());
        Assert.Equal(2, PhotonNetwork.playerList.Length);
    }

    [Fact]
    public void JoiningRefusesAKickedRoomARateOverTheLimitAndAWrongPassword()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        Lobby.Host("Kicked", 1, "", -1);
        Lobby.Host("Strict", 1, "", 1400);
        Lobby.Host("Secret", 1, "pw", -1);
        Run(() => new[] { "Kicked", "Strict", "Secret" }.All(n => Lobby.Node(room, n) != null), "the rooms listed");
        // The room is marked as one the player was kicked from, as the kick tests save it, only
        // after all three are listed.
        SaveDataManager.GetCurrentSaveData().AddKickoutRoom("Kicked");

        Lobby.Node(room, "Kicked").OnPushNode();
        Popup refused = Play.WaitPopup<Popup>("ルーム入室失敗");
        Assert.Equal("ルーム入室失敗", Play.Text(refused));
        refused.ButtonPushOK();
        Lobby.Node(room, "Strict").OnPushNode();
        // Strict allows rates up to 1400, below the player's 1500, so joining is refused.
        Play.WaitPopup<Popup>("レートが制限されています。").ButtonPushOK();
        Lobby.Node(room, "Secret").OnPushNode();
        PopupJoinPassword pass = Play.WaitPopup<PopupJoinPassword>();
        // PW against pw shows the password is compared with case.
        Lobby.Type(pass, "_inputField", "PW");
        pass.ButtonPushYES();
        Play.WaitPopup<Popup>("パスワードが違います。");

        Assert.True(room.IsMainState());
        Assert.Equal("room", Engine.CurrentScene);
        Assert.Empty(PhotonNetwork.playerList);
    }

    [Fact]
    public void ChangingChannelMovesTheChatAndTheRoomList()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        Lobby.Host("InOne", 1, "", -1);
        Lobby.Host("InSeven", 7, "", -1);
        Run(() => Lobby.Node(room, "InOne") != null, "channel 1's room listed");
        PopupChangeChannel change = Lobby.Open<PopupChangeChannel>(room.OnPushButtonChangeChannel);
        Lobby.Type(change, "_inputField", "7");
        change.ButtonPushYES();

        // The test waits for both the new chat channel and the return to the main state before
        // checking the list.
        Run(() => Lobby.ChatChannel() == "Channel7" && room.IsMainState(), "chat in Channel7");
        Assert.Equal(7, RoomScene.GetCurrentChannel());
        Assert.Equal("Channel 7", Get<Text>(room, "_textChannel").text);
        Assert.NotNull(Lobby.Node(room, "InSeven"));
        Assert.Null(Lobby.Node(room, "InOne"));
    }

    [Fact]
    public void ChannelOutsideOneToMaxIsRefused()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        // 0 is below channel 1 and 10000 is above the highest channel. Both are refused and leave
        // channel 1 in place.
        foreach (string input in new[] { "0", "10000" })
        {
            PopupChangeChannel change = Lobby.Open<PopupChangeChannel>(room.OnPushButtonChangeChannel);
            Lobby.Type(change, "_inputField", input);
            change.ButtonPushYES();
            Play.WaitPopup<Popup>("不正なチャンネル").ButtonPushOK();
        }
        Assert.Equal(1, RoomScene.GetCurrentChannel());
        Assert.Equal("Channel1", Lobby.ChatChannel());
    }

    [Fact]
    public void ChatIsLimitedCensoredEncodedAndReceivedIntoNodesAndLog()
    {
        Play.EnterLobby(NewId(), "Tama");
        string me = UserDataManager.GetCurrentLoginID();
        ChatUIManagement chat = ChatUIManagement.Instance;
        PhotonConnection mike = Lobby.Chatter("mike1", "Channel1");
        Run(() => Time.time >= 5f, "5 s from the start"); // the limit counts the first message from time 0
        Lobby.Say(chat, "hello fuck");
        // The chatMessage event carries the encoded message at index 3.
        string sent = (string)mike.WaitFor("chatMessage")[3];
        // Fields are key:value pairs joined by CRLF, and the censored word becomes one asterisk
        // per letter. r:1500 is the sender's rate.
        Assert.Equal("n:Tama\r\nl:" + me + "\r\ns:hello ****\r\nw:0\r\nm:0\r\np:-1\r\nc:0\r\nr:1500\r\ng:0", sent);

        Lobby.Say(chat, "again");
        // The second message comes straight after the first, so the send limit refuses it and
        // keeps the text in the input field.
        Play.WaitPopup<Popup>("連続送信制限").ButtonPushOK();
        Assert.Equal("again", Get<InputField>(chat, "_chatInputField").text);

        // Parse takes name, login, text and then the numeric fields. Here the last one is 1, and
        // the name then shows ★GM, while the report test's 0 shows no mark.
        mike.Publish("Channel1", ChatMessageParser.Parse("Mike", "mike1", "hi Tama n:Tora", 3, 2, 4, 1, 1600, 1)); // a field prefix inside the text
        // The n: inside the text must survive decoding whole. The wait ends once the second node
        // shows it, with the newest node first.
        Run(() => Lobby.ChatNodes(chat).Length == 2 && Get<Text>(Lobby.ChatNodes(chat)[0], "_textChatStr").text == "hi Tama n:Tora", "Mike's message");
        ChatUINode[] nodes = Lobby.ChatNodes(chat);
        Assert.Equal("[Mike@mike1]★GM", Get<Text>(nodes[0], "_textNameID").text);
        Assert.Equal("[Tama@" + me + "]", Get<Text>(nodes[1], "_textNameID").text);
        Assert.Equal("hello ****", Get<Text>(nodes[1], "_textChatStr").text);
        string[] log = ChatUIManagement.GetChatLogStrs();
        // The log has a fixed 256 slots filled from the end. With two messages, 254 and 255 hold
        // them and 253 is still null.
        Assert.Equal(256, log.Length);
        // A log entry is [name@login] with any GM mark inside the brackets, then the time line,
        // then the text after a newline.
        Assert.StartsWith("[Mike@mike1★GM] ", log[255]);
        Assert.EndsWith("\nhi Tama n:Tora", log[255]);
        Assert.EndsWith("\nhello ****", log[254]);
        Assert.Null(log[253]);
    }

    [Fact]
    public void RankingRowOpensThePlayerInfoWithBothRanks()
    {
        Play.EnterLobby(NewId(), "Tama");
        string me = UserDataManager.GetCurrentLoginID();
        // The login scene fetches the rankings before logging in: the player is ranked from the next start.
        Engine.Clear();
        Scenes.Register();
        Play.BootToLogin().ButtonLogin(); // with the id and password kept in the save data
        RoomScene room = null;
        // The lobby is ready again once the scene instance exists, is in its main state and has no
        // Photon work left.
        Run(() => (room = RoomScene.Instance) != null && room.IsMainState() && !PhotonNetworkManager.IsBusy(), "the lobby again");
        PopupSelectRanking select = Lobby.Open<PopupSelectRanking>(room.OnPushButtonRanking);
        select.OnPushWinRanking();
        // Positions are 1-based. A player who is missing gets -1 + 1 = 0, which the check below
        // rejects.
        int winPosition = Array.FindIndex(Lobby.RankingRows(Play.WaitPopup<RankingPopup>()), r => Get<UserData>(r, "_userData").player_id == me) + 1;
        Play.WaitPopup<RankingPopup>().ButtonPushOK();
        select.OnPushRateRanking();
        RankingPopup rate = Play.WaitPopup<RankingPopup>();
        PopupNode_Ranking[] rows = Lobby.RankingRows(rate);
        int ratePosition = Array.FindIndex(rows, r => Get<UserData>(r, "_userData").player_id == me) + 1;
        Assert.True(winPosition > 0 && ratePosition > 0, "the player is in both rankings");
        // The player's row in the rate ranking is reached from its 1-based position.
        PopupNode_Ranking mine = rows[ratePosition - 1];

        Assert.Equal("レートランキング", Get<Text>(rate, "_titleText").text);
        Assert.Equal("Tama@" + me, Get<Text>(mine, "_userNameText").text);
        Assert.Equal("レート 1500", Get<Text>(mine, "_pointText").text);
        Assert.Equal("0勝 0敗", Get<Text>(mine, "_winloseText").text);
        mine.PushNode();
        PopupPlayerInfo info = Play.WaitPopup<PopupPlayerInfo>();
        Assert.Equal("Tama@" + me, Get<Text>(info, "_textPlayerName").text);
        // The player info shows the rate position and, on the kill line, the position found in the
        // win ranking.
        Assert.Equal("レートランキング : 暫定 " + ratePosition + "位", Get<Text>(info, "_textRankingRate").text);
        Assert.Equal("キル数ランキング : 暫定 " + winPosition + "位", Get<Text>(info, "_textRankingKill").text);
        // With no deaths, K/D shows a dash instead of a ratio.
        Assert.Equal("RATE 1500\nKILL 0\nDEAD 0\nK/D  -", Get<Text>(info, "_textPlayerInfo").text);
    }

    [Fact]
    public void NicknameChangeIsCensoredSentAndThenHeldForADay()
    {
        RoomScene room = Play.EnterLobby(NewId());
        string me = UserDataManager.GetCurrentLoginID();
        PopupOption option = Lobby.Open<PopupOption>(room.OnPushButtonOption);

        PopupChangeNickName nick = Lobby.Open<PopupChangeNickName>(option.OnPushNameChange);
        // The space in Ta ma is refused on the client.
        Lobby.Type(nick, "_inputField", "Ta ma");
        nick.ButtonPushYES();
        Play.WaitPopup<Popup>("使用できない文字が含まれています。").ButtonPushOK();
        Lobby.Type(nick, "_inputField", "\t"); // the server refuses a name that is blank once trimmed
        nick.ButtonPushYES();
        // The server's refusal comes back as a change error ending in Unknown.
        Play.WaitPopup<Popup>("ニックネーム変更エラー : Unknown").ButtonPushOK();
        // A few frames let the error popup close, so the check below finds no open error left
        // behind.
        Engine.Frames(5);
        Assert.DoesNotContain(Play.Popups(), p => !p.IsClose() && Play.Text(p).StartsWith("ニックネーム変更エラー"));
        Lobby.Type(nick, "_inputField", "Kuro");
        nick.ButtonPushYES();
        Play.WaitPopup<Popup>("ニックネームをKuroに変更しました。").ButtonPushOK();

        Assert.Equal("Kuro", GameServer.GetUser(me).nickname);
        Assert.Equal("Kuro", UserDataManager.GetCurrentNickName());
        Assert.Equal("Kuro", Get<Text>(room, "_textPlayerName").text);
        // The date of the change is saved, which the next attempt checks against.
        Assert.NotEqual("", SaveDataManager.GetCurrentSaveData().lastNameChangeDate);

        nick = Lobby.Open<PopupChangeNickName>(option.OnPushNameChange);
        Lobby.Type(nick, "_inputField", "Shiro");
        nick.ButtonPushYES();
        // A second change within a day is refused before reaching the server, so the server still
        // holds Kuro.
        Play.WaitPopup<Popup>("24時間に一度").ButtonPushOK();
        Assert.Equal("Kuro", GameServer.GetUser(me).nickname);
    }

    [Fact]
    public void SoundOptionsAreSavedAndStopAndStartTheMusic()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        PopupOption option = Lobby.Open<PopupOption>(room.OnPushButtonOption);
        PopupGameOption sound = Lobby.Open<PopupGameOption>(option.OnPushSound);
        AudioSource bgm = Get<AudioSource>(SoundManager.Instance, "m_cAudioSourceBGM");
        SaveDataGlobal save = SaveDataManager.GetCurrentSaveData();
        Assert.True(bgm.isPlaying);
        Assert.True(Get<Toggle>(sound, "_toggleBGM").isOn);

        // Each toggle is set first and its handler called next, since the handler reads the
        // toggle's state.
        Get<Toggle>(sound, "_toggleBGM").isOn = false; sound.ToggleChangePlayBGM();
        Get<Toggle>(sound, "_toggleSE").isOn = false; sound.ToggleChangePlaySE();
        Get<Toggle>(sound, "_toggleShadow").isOn = false; sound.ToggleChangeShadow();
        Assert.False(bgm.isPlaying);
        Assert.False(save.isPlayBGM || save.isPlaySE || save.isEnableShadow);
        // The save file on disk holds the setting as JSON, not just the object in memory.
        string saved = System.IO.File.ReadAllText(Get<string>(SaveDataManager.Instance, "SavePathGlobal"));
        Assert.Contains("\"isEnableShadow\":false", saved);

        Get<Toggle>(sound, "_toggleBGM").isOn = true; sound.ToggleChangePlayBGM();
        Assert.True(bgm.isPlaying);
        Assert.True(save.isPlayBGM);
    }

    [Fact]
    public void TwitterAndAppPagesOpenInTheBrowser()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        PopupOption option = Lobby.Open<PopupOption>(room.OnPushButtonOption);
        option.OnPushOpenTwitter();
        Assert.Equal("http://game-site.example/showTwitter.html", Application.openedURLs.Last());
        option.OnPushOpenAppStore();
        Assert.Equal("http://game-site.example/nekosensha/app.html", Application.openedURLs.Last());
    }

    [Fact]
    public void LogoutEndsTheSessionDisconnectsAndReturnsToLogin()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        // The logout.php count is taken before pressing, so exactly one more request can be
        // checked.
        int before = GameServer.Asked("logout.php");
        PopupOption option = Lobby.Open<PopupOption>(room.OnPushButtonOption);
        option.OnPushLogOut();

        Run(() => Engine.CurrentScene == "login", "the login scene");
        Assert.False(PhotonNetwork.connected);
        Assert.False(PhotonNetworkManager.IsConnectedChatServer());
        Run(() => GameServer.Asked("logout.php") == before + 1, "logout.php");
        // Returning after a logout also shows the disconnected popup.
        Play.WaitPopup<Popup>("サーバーとの接続が切れました。").ButtonPushOK();
        Assert.Null(UserDataManager.GetCurrentUserData());
    }

    [Fact]
    public void CharacterChangeIsLockedByKillsAndSentWhenChosen()
    {
        RoomScene room = Play.EnterLobby(NewId(), "Tama");
        string me = UserDataManager.GetCurrentLoginID();
        // This changes only the client's copy, which the lock check reads.
        UserDataManager.GetCurrentUserData().wincount = 20; // as userData.php gives a player with 20 kills
        PopupCharacterChange change = Lobby.Open<PopupCharacterChange>(room.OnPushButtonCharacterChange);
        PopupNode_Charachange[] nodes = Get<Transform>(change, "_nodeParent").GetComponentsInChildren<PopupNode_Charachange>();
        // There are five characters. With 20 wins, nodes[2] (which needs 100 wins) stays locked
        // while nodes[1] can be chosen.
        Assert.Equal(5, nodes.Length);

        nodes[2].OnPushNode();
        Play.WaitPopup<Popup>("使用条件を満たしていません。\n条件:100勝").ButtonPushOK();
        nodes[1].OnPushNode();
        Play.WaitPopup<Popup>("「くろねこ」").ButtonPushYES();
        Play.WaitPopup<Popup>("キャラクターを変更しました。").ButtonPushOK();

        // Choosing nodes[1] sets chara_type 1 on the server and the client, and the face shows
        // sprite 1.
        Assert.Equal(1, GameServer.GetUser(me).chara_type);
        Assert.Equal(1, UserDataManager.GetCurrentUserData().chara_type);
        FaceImage face = Get<FaceImage>(room, "_faceImage");
        Assert.Same(Get<Sprite[]>(face, "_sprites")[1], Get<Image>(face, "_image").sprite);
    }

    [Fact]
    public void ReportFromAChatterSendsTargetRoomChannelAndChatLog()
    {
        Play.EnterLobby(NewId(), "Tama");
        string me = UserDataManager.GetCurrentLoginID();
        ChatUIManagement chat = ChatUIManagement.Instance;
        // The report count is taken before sending, so exactly one new report can be awaited.
        int reports = GameServer.Reports.Count;
        PhotonConnection mike = Lobby.Chatter("mike1", "Channel1");
        mike.Publish("Channel1", ChatMessageParser.Parse("Mike", "mike1", "you are bad", 3, 2, 4, 1, 1600, 0));
        Run(() => Lobby.ChatNodes(chat).Length == 1, "Mike's message");
        // Pressing the sender's image on the chat node opens that player's info, where reporting
        // is enabled.
        Lobby.ChatNodes(chat)[0].OnPushCharaImage();
        PopupPlayerInfo info = Play.WaitPopup<PopupPlayerInfo>();
        Assert.True(Get<Button>(info, "_buttonUserReport").interactable);
        PopupSendUserReport report = Lobby.Open<PopupSendUserReport>(info.OnPushUserReport);
        Lobby.Type(report, "_inputContaint", "rude words");
        report.ButtonPushYES();

        Play.WaitPopup<Popup>("送信しました。");
        Run(() => GameServer.Reports.Count == reports + 1, "the report on the server");
        StandIn.Report sent = GameServer.Reports.Last();
        Assert.Equal(me, sent.From);
        // The title names the reporter and the target. The content adds channel 1 and the room
        // name Lobby, since the report is sent from the lobby, followed by the chat log lines.
        Assert.Equal("【の戦通報】Tama@" + me + "からの通報 Target:Mike@mike1", sent.Title);
        Assert.Contains("\nTarget : Mike@mike1\nChannel:1\nRoomName:Lobby\n", sent.Content);
        Assert.Contains("rude words", sent.Content);
        Assert.Contains("[Mike@mike1] ", sent.Content);
        Assert.Contains("\nyou are bad\n", sent.Content);
    }

    [Fact]
    public void CampaignIsShownWhileOpenAndNotDoneAndSendsTheTwitterId()
    {
        // The server's campaign setting is kept and put back in finally, so later tests see no
        // open campaign.
        StandIn.CampaignSettings closed = GameServer.Settings.campaign;
        // The campaign opens a day ago and ends a day ahead, so the present time falls inside it.
        GameServer.Settings.campaign = new StandIn.CampaignSettings
        {
            campaign_id = 42, campaign_title = "Neko Present", campaign_url = "http://game-site.example/campaign.html",
            campaign_startDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"),
            campaign_endDate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"),
        };
        try
        {
            RoomScene room = Play.EnterLobby(NewId(), "Tama");
            string me = UserDataManager.GetCurrentLoginID();
            Assert.True(Get<GameObject>(room, "_campaignButton").activeSelf);
            Assert.Equal("Neko Present", Get<Text>(room, "_textCampaign").text);

            PopupCampaign campaign = Lobby.Open<PopupCampaign>(room.OnPushButtonCampaign);
            campaign.ButtonPushYES();
            // An empty Twitter ID is refused before anything is sent.
            Play.WaitPopup<Popup>("入力を確認して下さい。").ButtonPushOK();
            Lobby.Type(campaign, "_inputTwitterID", "@tama");
            campaign.ButtonPushYES();

            Play.WaitPopup<Popup>("キャンペーンに応募しました！\nID:@tama");
            StandIn.CampaignEntry entry = GameServer.CampaignEntries.Last();
            // The entry carries the campaign ID, the player's ID as both session and player ID,
            // and the typed Twitter ID.
            Assert.Equal((42, me, me, "@tama"), (entry.CampaignId, entry.SessionPlayerId, entry.PlayerId, entry.TwitterId));
            // After entering, the campaign counts as done for this player, and its button is
            // hidden.
            Assert.False(SaveDataManager.GetCurrentSaveData().IsEnableCampaign(42));
            Assert.False(Get<GameObject>(room, "_campaignButton").activeSelf);
        }
        finally { GameServer.Settings.campaign = closed; }
    }
}

/// <summary>What the lobby shows, and other players on the Photon stand-in (gone when the world is cleared).</summary>
static class Lobby
{
    /// <summary>
    /// Holds every connection made by Other. The static constructor subscribes once to
    /// Engine.Cleared, which disposes them all and empties the list.
    /// </summary>
    static readonly System.Collections.Generic.List<PhotonConnection> others = new System.Collections.Generic.List<PhotonConnection>();
    static Lobby() { Engine.Cleared += () => { others.ForEach(c => c.Dispose()); others.Clear(); }; }

    /// <summary>
    /// Reads the chat channel from PhotonNetworkManager's private field.
    /// </summary>
    public static string ChatChannel() { return Reflect.Get<string>(PhotonNetworkManager.Instance, "_currentChatChannel"); }

    public static void Type(Component popup, string field, string text) { Reflect.Get<InputField>(popup, field).text = text; }

    /// <summary>Presses a button that opens a popup of type T, and returns it once it takes input.</summary>
    public static T Open<T>(Action press) where T : Popup
    {
        press();
        return Play.WaitPopup<T>();
    }

    /// <summary>The listed room shown under that name, or null.</summary>
    public static RoomListNode Node(RoomScene room, string shownName)
    {
        // Matches the name as shown in the node's text, not the room's real name, so a suffixed
        // room is found by its short name.
        return Reflect.Get<Transform>(room, "_roomListNodeParent").GetComponentsInChildren<RoomListNode>()
            .FirstOrDefault(n => Reflect.Get<Text>(n, "_textRoomName").text == shownName);
    }

    /// <summary>The chat nodes, newest message first.</summary>
    public static ChatUINode[] ChatNodes(ChatUIManagement chat) { return Reflect.Get<System.Collections.Generic.List<ChatUINode>>(chat, "_listChatNodes").ToArray(); }

    /// <summary>The rows of a ranking popup once built, top first.</summary>
    public static PopupNode_Ranking[] RankingRows(RankingPopup popup)
    {
        Transform content = Reflect.Get<Transform>(popup, "_contentParent");
        // Runs the engine until the popup has built at least one row, and fails with the last log
        // otherwise.
        Assert.True(Engine.RunUntil(() => content.childCount > 0), "no ranking rows\n" + World.LastLog());
        return content.GetComponentsInChildren<PopupNode_Ranking>();
    }

    public static void Say(ChatUIManagement chat, string text)
    {
        Type(chat, "_chatInputField", text);
        chat.OnPushSendChat();
    }

    /// <summary>Another player who has made a room with the game's lobby properties.</summary>
    public static PhotonConnection Host(string name, int channel, string pass, int rate)
    {
        PhotonConnection c = Other();
        // The room holds up to 16 players. Password, rate and channel go in under p, r and c, and
        // the same keys are listed for the lobby to see.
        c.CreateRoom(name, 16, new Hashtable { { "p", pass }, { "r", rate }, { "c", channel } }, new[] { "p", "r", "c" }, new Hashtable());
        // Waits for joinedRoom so the room exists before the caller looks for it.
        Assert.NotNull(c.WaitFor("joinedRoom"));
        return c;
    }

    /// <summary>Another player on the chat server, subscribed to the channel.</summary>
    public static PhotonConnection Chatter(string userId, string channel)
    {
        PhotonConnection c = Other();
        c.ChatConnect(userId);
        c.Subscribe(new[] { channel });
        // Waits for the subscription so the channel's messages reach this connection.
        Assert.NotNull(c.WaitFor("subscribed"));
        return c;
    }

    /// <summary>Another player connected to the Photon server.</summary>
    public static PhotonConnection Other()
    {
        var c = new PhotonConnection();
        // A failed connection fails the test at once, before the connection is tracked.
        Assert.True(c.Connect());
        others.Add(c);
        return c;
    }
}
