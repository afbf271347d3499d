// Issue 8, the tools: master mode (ban, campaign) in the room and the debug tools of the boot scene.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolsTests : World
{
    /// <summary>
    /// Clears every scene object and registers the scenes again, so the next boot starts from
    /// nothing while the game server keeps the accounts made earlier in the same test.
    /// </summary>
    static void Restart()
    {
        Engine.Clear();
        Scenes.Register();
    }

    [Fact]
    public void GmBansAPlayerNamedInTheirProfileAndTheirNextLoginIsRefused()
    {
        // The target account is created first, so it already exists on the server when the ban is
        // sent.
        string target = NewId(), gm = NewId();
        Play.EnterLobby(target);
        Restart();
        // The GM's id joins the server's gmIds before that account logs in, which is what lets its
        // ban through; the next test's account is not added and is refused.
        GameServer.Settings.gmIds = GameServer.Settings.gmIds.Append(gm).ToArray();
        Play.EnterLobby(gm);

        MasterMode master = MasterMode.Instance;
        master.OnPushMasterButton();
        master.OnPushBan();
        MasterModeBan ban = MasterModeBan.Instance;
        Assert.NotNull(ban);
        PopupPlayerInfo info = PopupManager.OpenPopupPlayerInfo();
        info.Setup(true, "Target", target, 3, 1, 1500, 0, -1, -1);
        // Pushing the name in the player info popup is what fills the ban panel's target field, as
        // the next line checks.
        info.OnPushName();
        Assert.Equal(target, Get<InputField>(ban, "_inputTargetID").text);

        // The popup on the banned login quotes this exact text, so it is built once in the same
        // format and reused in the expected message.
        string until = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss");
        Get<InputField>(ban, "_inputTargetTime").text = until;
        ban.OnPushSend();
        // Polls frames, up to the default 3000, until the server's record of the target shows
        // isban as 1.
        Run(() => GameServer.GetUser(target).isban == 1, "ban recorded");
        ban.OnPushClose();
        Assert.False(ban.gameObject.activeSelf);

        Restart();
        Play.Login(Play.BootToLogin(), target, "secret1");
        Play.WaitPopup<Popup>("このIDはゲームの利用を制限されています。\n" + until + "まで").ButtonPushOK();
        // A few frames let the popup close and the scene settle before the current scene is read.
        Engine.Frames(5);
        Assert.Equal("login", Engine.CurrentScene);
    }

    [Fact]
    public void BanFromANonGmIsRefusedAndSendsThemBackToLogin()
    {
        string target = NewId();
        Play.EnterLobby(target);
        Restart();
        Play.EnterLobby(NewId());

        MasterMode.Instance.OnPushMasterButton();
        MasterMode.Instance.OnPushBan();
        // Sets the target directly, without going through a profile popup.
        MasterMode.Instance.SetBanTarget(target);
        Get<InputField>(MasterModeBan.Instance, "_inputTargetTime").text = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss");
        MasterModeBan.Instance.OnPushSend();

        // The refusal comes back as a send error, then a dropped connection, which leaves the
        // client on the login scene with the target still unbanned.
        Play.WaitPopup<Popup>("データ送信エラー:01");
        Play.WaitPopup<Popup>("サーバーとの接続が切れました。");
        Assert.Equal("login", Engine.CurrentScene);
        Assert.Equal(0, GameServer.GetUser(target).isban);
    }

    [Fact]
    public void CampaignPanelBuildsTheCampaignJsonFromItsInputs()
    {
        Play.EnterLobby(NewId());
        MasterMode.Instance.OnPushMasterButton();
        MasterMode.Instance.OnPushCampaign();
        MasterModeCampaign campaign = MasterModeCampaign.Instance;
        Assert.NotNull(campaign);
        // The id is typed as text but comes out in the JSON as the number 7, while the other
        // fields stay quoted strings.
        Get<InputField>(campaign, "_inputCampaignID").text = "7";
        Get<InputField>(campaign, "_inputCampaignTitle").text = "春";
        Get<InputField>(campaign, "_inputCampaignStart").text = "2024-04-01 00:00:00";
        Get<InputField>(campaign, "_inputCampaignEnd").text = "2024-04-30 23:59:59";
        Get<InputField>(campaign, "_inputCampaignURL").text = "http://game-site.example/c";

        campaign.OnPushToJson();

        Assert.Equal("{\"campaign_id\":7,\"campaign_title\":\"春\",\"campaign_startDate\":\"2024-04-01 00:00:00\","
            + "\"campaign_endDate\":\"2024-04-30 23:59:59\",\"campaign_url\":\"http://game-site.example/c\"}",
            Get<InputField>(campaign, "_inputCampaignJson").text);
        campaign.OnPushClose();
        Assert.False(campaign.gameObject.activeSelf);
    }

    [Fact]
    public void DebugManagerShowsItsLinesAndLeftShiftSlowsTime()
    {
        Scenes.Boot();
        Engine.Frame();
        DebugManager.AddDebugString("hp 3");
        DebugManager.AddDebugString("kills 1");
        Engine.Frame();
        // Both lines show in one drawn label, each ending in a newline, in the order they were
        // added.
        Assert.Contains("hp 3\nkills 1\n", GUI.labels);

        // A line added after a draw starts the text afresh.
        DebugManager.AddDebugString("hp 2");
        Engine.Frame();
        // The last label starting with hp holds only the new line, so the lines drawn before it
        // were dropped.
        Assert.Equal("hp 2\n", GUI.labels.Last(l => l.StartsWith("hp")));

        // Time runs at 0.1 only while left shift is held, and a frame after release it is back to
        // 1.
        Input.keysHeld.Add(KeyCode.LeftShift);
        Engine.Frame();
        Assert.Equal(0.1f, Time.timeScale);
        Input.keysHeld.Clear();
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void DebugShowMemoryShowsRealFractionsFromTheFirstFrameAndFps()
    {
        Scenes.Boot();
        Engine.Frame();
        // On the first frame only the format and the two percentages are checked; the text itself
        // is not kept.
        MemoryLineWithRealFractions();
        Run(() => Engine.CurrentScene == "login", "login scene");
        Engine.Frame();
        Assert.EndsWith("\nFPS 30.0", MemoryLineWithRealFractions());
    }

    static string MemoryLineWithRealFractions()
    {
        string text = Get<Text>(UnityEngine.Object.FindObjectOfType<DebugShowMemory>(), "_totalMemory").text;
        // Three lines are required: mono used/total in kb with a percent, total used/total in kb
        // with a percent, and FPS with one decimal.
        var m = Regex.Match(text, @"^mono:\d+/\d+ kb\((.+)%\)\ntotal:\d+/\d+ kb\((.+)%\)\nFPS \d+\.\d$");
        Assert.True(m.Success, text);
        // Parsing with the invariant culture reads the decimal point the same on any machine, and
        // each percent must lie in 0 to 100.
        Assert.All(new[] { m.Groups[1].Value, m.Groups[2].Value }, p => Assert.InRange(double.Parse(p, CultureInfo.InvariantCulture), 0.0, 100.0));
        return text;
    }

    [Fact]
    public void DebugConsoleRemovesItselfOnWaking()
    {
        Scenes.Boot();
        Engine.Frame();
        Assert.Null(UnityEngine.Object.FindObjectOfType<DebugConsole>());
        Assert.Null(GameObject.Find("DebugConsole"));
        // Logging still works after the console is gone, and the boot goes on to the login scene.
        DebugConsole.Log("nothing");
        Run(() => Engine.CurrentScene == "login", "login scene");
    }

    [Fact]
    public void ScreenShotSceneWritesAPngOnStartAndOnItsButton()
    {
        Scenes.Boot("screenshot"); // as the start opens it: dotnet run --project host -- screenshot
        Engine.Frame();
        string[] shots = Directory.GetFiles(Application.persistentDataPath, "scr_*.png");
        Assert.Single(shots);
        // The shot written on start is deleted, so the single file found afterwards can only come
        // from the button.
        File.Delete(shots[0]);

        UnityEngine.Object.FindObjectOfType<ScreenShotScene>().OnPushButton();
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "scr_*.png"));
        Assert.Contains(Log, l => l.StartsWith("Log: Done. scr_"));
    }
}
