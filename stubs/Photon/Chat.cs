// Stand-in for Photon (Photon Chat client, and the ExitGames.Client.Photon enums), written from
// what src/ calls. A ChatClient has its own connection to the Photon server stand-in; what arrives
// is handed to the listener only by Service(), which the game calls.
using System;
using System.Collections.Generic;
using PhotonStandIn;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte { OFF, ERROR, WARNING, INFO, ALL }

    public enum ConnectionProtocol : byte { Udp, Tcp }
}

namespace ExitGames.Client.Photon.Chat
{
    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public enum ChatState { Uninitialized, Connecting, Connected, Disconnected }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }

        public string UserId { get; set; }
    }

    public class ChatClient
    {
        static readonly List<ChatClient> open = new List<ChatClient>();

        static ChatClient() { Engine.Cleared += CloseAll; }

        static void CloseAll()
        {
            foreach (var c in open.ToArray()) { c.conn.Disconnect(); c.conn = null; }
            open.Clear();
        }

        readonly IChatClientListener listener;
        readonly Queue<Action> local = new Queue<Action>();
        PhotonConnection conn;
        ChatState state = ChatState.Uninitialized;

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        /// <summary>False when no server answers (env PHOTON_SERVER / PHOTON_PORT); the app id and version are ignored.
        /// Service() later gives OnConnected.</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (conn != null) return false;
            var c = new PhotonConnection();
            if (!c.Connect()) return false;
            conn = c;
            open.Add(this);
            SetState(ChatState.Connecting);
            return conn.ChatConnect(authValues != null ? authValues.UserId : null);
        }

        /// <summary>Hands what arrived to the listener.</summary>
        public void Service()
        {
            while (local.Count > 0) local.Dequeue()();
            object[] m;
            while (conn != null && conn.TryReceive(out m))
            {
                switch ((string)m[0])
                {
                    case "chatConnected":
                        state = ChatState.Connected;
                        listener.OnChatStateChange(state);
                        listener.OnConnected();
                        break;
                    case "subscribed": listener.OnSubscribed((string[])m[1], (bool[])m[2]); break;
                    case "unsubscribed": listener.OnUnsubscribed((string[])m[1]); break;
                    case "chatMessage": listener.OnGetMessages((string)m[1], new[] { (string)m[2] }, new[] { m[3] }); break;
                    case "disconnected": Closed(); break;
                }
                while (local.Count > 0) local.Dequeue()();
            }
        }

        bool CanChat { get { return conn != null && state == ChatState.Connected; } }

        /// <summary>False when not connected; Service() later gives OnSubscribed(channels, results).</summary>
        public bool Subscribe(string[] channels) { return CanChat && channels != null && conn.Subscribe(channels); }

        /// <summary>False when not connected; Service() later gives OnUnsubscribed(channels).</summary>
        public bool Unsubscribe(string[] channels) { return CanChat && channels != null && conn.Unsubscribe(channels); }

        /// <summary>Every subscriber of the channel, this client too, gets it through OnGetMessages.</summary>
        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            return CanChat && conn.Publish(channelName, message);
        }

        /// <summary>Service() later gives OnDisconnected.</summary>
        public void Disconnect()
        {
            if (conn == null) return;
            conn.Disconnect();
            Closed();
        }

        void Closed()
        {
            conn = null;
            open.Remove(this);
            SetState(ChatState.Disconnected);
            local.Enqueue(() => listener.OnDisconnected());
        }

        void SetState(ChatState s)
        {
            state = s;
            local.Enqueue(() => listener.OnChatStateChange(s));
        }
    }
}
