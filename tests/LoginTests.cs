/*
 * Drives the login scene from boot and checks several flows: making and naming a new ID, logging
 * in with a known ID after the save file is cut short, refusing a short ID before any request,
 * offering the app page when the server's version is newer, the share sheet, and the return to
 * login when the connection drops. Flows are reached through Play helpers, and results are checked
 * in the client's UserDataManager and SaveDataManager, in the game server's user record, and in
 * the loaded scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LoginTests : World
{
    [Fact]
    public void NewIdIsCreatedNamedAndTakenToTheRoomScene()
    {
        string id = NewId();
        LoginScene login = Play.BootToLogin();
        Play.Login(login, id, "secret1");

        // An ID the server does not know leads to a creation prompt before the nickname popup.
        Play.WaitPopup<Popup>("IDの新規作成").ButtonPushOK();
        PopupChangeNickName nick = Play.WaitPopup<PopupChangeNickName>();
        // The nickname is set straight into the popup's private input field before pressing YES.
        Get<UnityEngine.UI.InputField>(nick, "_inputField").text = "Tama";
        nick.ButtonPushYES();

        Run(() => Engine.CurrentScene == "room", "room scene");
        Assert.Equal("Tama", UserDataManager.GetCurrentUserData().nickname);
        Assert.Equal(id, UserDataManager.GetCurrentUserData().player_id);
        Assert.Equal("Tama", GameServer.GetUser(id).nickname);
        Assert.Equal(id, SaveDataManager.GetCurrentSaveData().LoginID);
        Assert.Equal("secret1", SaveDataManager.GetCurrentSaveData().LoginPW);
    }

    [Fact]
    public void KnownIdLogsInAndWrongPasswordCanBeRetried()
    {
        string id = NewId();
        Play.EnterLobby(id); // its password is "secret1"

        // Clearing the engine and registering the scenes again restarts the game, so the login
        // scene loads the save file from disk.
        Engine.Clear();
        Scenes.Register();
        string save = System.IO.Path.Combine(Application.persistentDataPath, "nekosen.nyan");
        System.IO.File.Copy(save, save + "_backup", true);
        // Only the first 20 bytes are kept. The ID still appears in the login field only because
        // the _backup copy made just before is read instead.
        System.IO.File.WriteAllBytes(save, System.IO.File.ReadAllBytes(save).Take(20).ToArray()); // a write cut short
        LoginScene login = Play.BootToLogin();
        Assert.Equal(id, Get<UnityEngine.UI.InputField>(login, "_idInputField").text); // from the backup
        Play.Login(login, id, "wrongpw");
        Play.WaitPopup<Popup>("認証エラー").ButtonPushOK();
        Assert.Equal("login", Engine.CurrentScene);

        Play.Login(login, id, "secret1");
        Run(() => Engine.CurrentScene == "room", "room scene after retry");
        Assert.DoesNotContain(Play.Popups(), p => Play.Text(p).Contains("IDの新規作成"));
        Assert.Equal(id, UserDataManager.GetCurrentUserData().player_id);
    }

    [Fact]
    public void ShortIdIsRefusedWithoutAskingTheServer()
    {
        string id = "ab";
        LoginScene login = Play.BootToLogin();
        Play.Login(login, id, "secret1");
        Play.WaitPopup<Popup>("IDの\n文字数を確認");
        // Neither a busy network manager nor a user on the server shows that the ID length was
        // checked on the client.
        Assert.False(NetworkManager.Instance.IsBusy);
        Assert.Null(GameServer.GetUser(id));
        Assert.Equal(LoginScene.State.Main, Get<StateMachine<LoginScene.State>>(login, "_state").CurrentState);
    }

    [Fact]
    public void NewerServerVersionOffersTheAppPage()
    {
        // The server version is set above the client's and put back in finally, so later tests see
        // the old version.
        GameServer.Settings.currentVersion = "1.0.5";
        try
        {
            Play.BootToLogin();
            Play.WaitPopup<Popup>("最新バージョンではありません").ButtonPushYES();
            Assert.Contains(NetworkManager.GetAppURL(), Application.openedURLs);
        }
        finally { GameServer.Settings.currentVersion = "1.0.4"; }
    }

    [Fact]
    public void ShareHandsTheTextAndCardImageToTheShareSheet()
    {
        LoginScene login = Play.BootToLogin();
        login.ButtonShare();
        Assert.Contains(NetworkManager.GetAppURL(), SWorker.SocialWorker.LastMessage);
        Assert.True(System.IO.File.Exists(SWorker.SocialWorker.LastImagePath));
        Assert.StartsWith(Application.persistentDataPath, SWorker.SocialWorker.LastImagePath);
    }

    [Fact]
    public void DroppedConnectionReturnsToLoginWithItsPopup()
    {
        Play.EnterLobby(NewId());
        // The port is read before stopping, so finally can start the server again on the same
        // port.
        int port = int.Parse(System.Environment.GetEnvironmentVariable("PHOTON_PORT"));
        PhotonStandIn.PhotonServer.Stop();
        try
        {
            Run(() => Engine.CurrentScene == "login", "back to login");
            Play.WaitPopup<Popup>("サーバーとの接続が切れました");
            Assert.False(PhotonNetwork.connected);
        }
        finally { PhotonStandIn.PhotonServer.Start(port); }
    }
}
