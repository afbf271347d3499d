// The start: registers the scene table, loads the first scene (or the scene named as the argument,
// as a scene is opened on its own in the editor) and runs the frame loop until stopped, printing the
// log. Settings: GAME_SERVER and PHOTON_SERVER/PHOTON_PORT point the game at the stand-in servers,
// GAME_DATA_PATH moves the save folder.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        UnityEngine.Debug.Logged += (type, message) => Console.WriteLine("[" + Time.frameCount + "] " + (type == LogType.Log ? "" : type + ": ") + message);
        Scenes.Boot(args.Length > 0 ? args[0] : Scenes.First);
        var clock = Stopwatch.StartNew();
        double next = 0;
        while (true)
        {
            Engine.Frame();
            next += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            int wait = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
            if (wait > 0) Thread.Sleep(wait);
        }
    }
}
