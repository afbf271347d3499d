// Stand-in for the OS share-sheet plugin (SWorker.SocialWorker), written from what src/ calls: it
// logs the message and image path and shows nothing. Compiled into the game (src/Game.csproj).
using System;
using UnityEngine;

namespace SWorker
{
    public static class SocialWorker
    {
        public static string LastMessage { get; private set; }
        public static string LastImagePath { get; private set; }

        public static void CreateChooser(string message, string imagePath, Action<string> onResult)
        {
            LastMessage = message;
            LastImagePath = imagePath;
            Debug.Log("[SocialWorker] CreateChooser: " + message.Replace("\n", " / ") + " | image: " + imagePath);
        }
    }
}
