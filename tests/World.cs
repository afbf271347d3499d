// Each test starts from an empty engine world, with the stand-in servers of this process running
// on free ports of 127.0.0.1 and a fresh save folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    public static readonly StandIn.GameServerStandIn GameServer;
    static readonly object started = Start(out GameServer);
    static int nextId;

    /// <summary>The engine log of the running test, shown when a step is not reached.</summary>
    public static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
    public static string LastLog() { return string.Join("\n", Log.GetRange(System.Math.Max(0, Log.Count - 20), System.Math.Min(20, Log.Count))); }

    static object Start(out StandIn.GameServerStandIn gameServer)
    {
        UnityEngine.Debug.Logged += (type, message) => Log.Add(type + ": " + message);
        int gamePort = FreePort(), photonPort = FreePort();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + gamePort);
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1");
        Environment.SetEnvironmentVariable("PHOTON_PORT", photonPort.ToString());
        gameServer = StandIn.GameServerStandIn.Start(gamePort);
        PhotonStandIn.PhotonServer.Start(photonPort);
        return new object();
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    protected World()
    {
        Engine.Clear();
        LoginScene.SetDisconnectFlag(false); // a static of the game's, left by a test that ended on a drop
        Log.Clear();
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        Scenes.Register();
        // The lobby's channel and room rate outlive scenes: they start as in a freshly opened app.
        foreach (var (name, value) in new (string, object)[] { ("t_currentChannel", 1), ("t_currentRoomRate", -1) })
            typeof(RoomScene).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    public void Dispose()
    {
        Engine.Clear();
        string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>A login id no other test has used.</summary>
    protected static string NewId() { return "t" + Environment.ProcessId % 10000 + "x" + (++nextId); }

    protected static void Run(Func<bool> until, string what, int frames = 3000)
    {
        Assert.True(Engine.RunUntil(until, frames), "not reached: " + what + "\n" + LastLog());
    }

    protected static T Get<T>(object target, string field) { return Reflect.Get<T>(target, field); }
}

/// <summary>What a player does on the screen, through the game's own objects.</summary>
public static class Play
{
    public static Popup[] Popups() { return UnityEngine.Object.FindObjectsOfType<Popup>(); }
    public static string Text(Popup p) { return Reflect.Get<UnityEngine.UI.Text>(p, "_popupText").text; }

    /// <summary>Waits for an open popup of type T whose text holds the words, and returns it once it takes input.</summary>
    public static T WaitPopup<T>(string words = "") where T : Popup
    {
        T found = null;
        Assert.True(Engine.RunUntil(() =>
        {
            found = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<T>(Popups()), p => !p.IsClose() && Text(p).Contains(words));
            return found != null && Reflect.Get<object>(found, "_currentMode").ToString() == "Main";
        }, 3000), "no popup with: " + words + "\n" + World.LastLog());
        return found;
    }

    /// <summary>Boots the game into the login scene, ready for input.</summary>
    public static LoginScene BootToLogin()
    {
        Scenes.Boot();
        LoginScene login = null;
        Assert.True(Engine.RunUntil(() => (login = UnityEngine.Object.FindObjectOfType<LoginScene>()) != null
            && Reflect.Get<StateMachine<LoginScene.State>>(login, "_state").CurrentState == LoginScene.State.Main, 5000), "login scene not ready\n" + World.LastLog());
        return login;
    }

    /// <summary>Boots, creates a new account (named, or keeping the nickname the server gave when null) and
    /// waits until the lobby has joined Photon and the chat channel.</summary>
    public static RoomScene EnterLobby(string id, string nickname = null)
    {
        Login(BootToLogin(), id, "secret1");
        WaitPopup<Popup>("IDの新規作成").ButtonPushOK();
        PopupChangeNickName nick = WaitPopup<PopupChangeNickName>();
        if (nickname == null) nick.ButtonPushNO();
        else { Reflect.Get<UnityEngine.UI.InputField>(nick, "_inputField").text = nickname; nick.ButtonPushYES(); }
        RoomScene room = null;
        Assert.True(Engine.RunUntil(() => (room = RoomScene.Instance) != null && room.IsMainState() && !PhotonNetworkManager.IsBusy(), 5000),
            "lobby not ready\n" + World.LastLog());
        return room;
    }

    public static void Login(LoginScene login, string id, string pw)
    {
        Reflect.Get<UnityEngine.UI.InputField>(login, "_idInputField").text = id;
        Reflect.Get<UnityEngine.UI.InputField>(login, "_pwInputField").text = pw;
        login.ButtonLogin();
    }
}

public static class Reflect
{
    public static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
