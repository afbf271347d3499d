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

    static object Start(out StandIn.GameServerStandIn gameServer)
    {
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
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        Scenes.Register();
    }

    public void Dispose() { Engine.Clear(); }

    /// <summary>A login id no other test has used.</summary>
    protected static string NewId() { return "t" + Environment.ProcessId % 10000 + "x" + (++nextId); }

    protected static void Run(Func<bool> until, string what, int frames = 900)
    {
        Assert.True(Engine.RunUntil(until, frames), "not reached: " + what);
    }

    protected static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
