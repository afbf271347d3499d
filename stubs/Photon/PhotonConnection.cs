// Stand-in for Photon (PUN classic / Photon Chat client), written from what src/ calls.
// The engine-free connection to the Photon server stand-in. A background reader queues what
// arrives; the owner drains it (TryReceive) on its own thread, so nothing runs on the reader.
// Used by PhotonNetwork and ChatClient, and by tests playing a second client. The messages and
// their layouts are listed in Wire.cs.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace PhotonStandIn
{
    public sealed class PhotonConnection : IDisposable
    {
        /// <summary>env PHOTON_SERVER, default 127.0.0.1.</summary>
        public static string DefaultHost
        {
            get { var h = Environment.GetEnvironmentVariable("PHOTON_SERVER"); return string.IsNullOrEmpty(h) ? "127.0.0.1" : h; }
        }

        /// <summary>env PHOTON_PORT, default 5055.</summary>
        public static int DefaultPort
        {
            get { int p; return int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out p) ? p : 5055; }
        }

        TcpClient tcp;
        NetworkStream stream;
        readonly object writeLock = new object();
        readonly BlockingCollection<object[]> inbox = new BlockingCollection<object[]>();
        volatile bool closing;

        public bool IsConnected { get { return tcp != null && !closing; } }

        /// <summary>Connects (host/port default to the settings); false when no server answers.</summary>
        public bool Connect(string host = null, int port = 0, int timeoutMs = 3000)
        {
            if (tcp != null) return false;
            var client = new TcpClient { NoDelay = true };
            try
            {
                if (!client.ConnectAsync(host ?? DefaultHost, port > 0 ? port : DefaultPort).Wait(timeoutMs))
                    throw new TimeoutException();
            }
            catch (Exception)
            {
                client.Dispose();
                return false;
            }
            tcp = client;
            stream = client.GetStream();
            var reader = new Thread(ReadLoop) { IsBackground = true, Name = "Photon stand-in reader" };
            reader.Start();
            return true;
        }

        void ReadLoop()
        {
            try
            {
                object[] msg;
                while ((msg = Wire.ReadMessage(stream)) != null) inbox.Add(msg);
            }
            catch (Exception) { }
            if (!closing) inbox.Add(new object[] { "disconnected" });
        }

        /// <summary>Closes the connection; nothing more is queued.</summary>
        public void Disconnect()
        {
            if (tcp == null || closing) return;
            closing = true;
            try { tcp.Close(); } catch (Exception) { }
        }

        public void Dispose() { Disconnect(); }

        /// <summary>Sends one message (see Wire.cs); false when not connected.</summary>
        public bool Send(params object[] message)
        {
            if (!IsConnected) return false;
            try { lock (writeLock) Wire.WriteMessage(stream, message); return true; }
            catch (Exception e) when (!(e is ArgumentException)) { return false; }
        }

        public bool JoinLobby() { return Send("joinLobby"); }

        public bool CreateRoom(string name, int maxPlayers, Hashtable roomProps, string[] lobbyKeys, Hashtable playerProps)
        {
            return Send("createRoom", name, maxPlayers, roomProps, lobbyKeys, playerProps);
        }

        public bool JoinRoom(string name, Hashtable playerProps) { return Send("joinRoom", name, playerProps); }
        public bool JoinRandomRoom(Hashtable playerProps) { return Send("joinRandom", playerProps); }
        public bool LeaveRoom() { return Send("leaveRoom"); }
        public bool SetPlayerProperties(Hashtable props) { return Send("setProps", props); }

        /// <summary>actor is used only with RpcTarget.Actor. Args keep their types.</summary>
        public bool SendRpc(int viewId, string method, object[] args, RpcTarget target, int actor = 0)
        {
            return Send("rpc", viewId, method, args ?? new object[0], (int)target, actor);
        }

        public bool ChatConnect(string userId) { return Send("chatConnect", userId); }
        public bool Subscribe(string[] channels) { return Send("subscribe", channels); }
        public bool Unsubscribe(string[] channels) { return Send("unsubscribe", channels); }
        public bool Publish(string channel, object message) { return Send("publish", channel, message); }

        /// <summary>The next queued message without waiting.</summary>
        public bool TryReceive(out object[] message) { return inbox.TryTake(out message); }

        /// <summary>The next message, waiting up to timeoutMs; null on timeout.</summary>
        public object[] Receive(int timeoutMs = 5000)
        {
            object[] message;
            return inbox.TryTake(out message, timeoutMs) ? message : null;
        }

        /// <summary>Skips messages until one named op arrives (null after timeoutMs).</summary>
        public object[] WaitFor(string op, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0) return null;
                var m = Receive(left);
                if (m == null) return null;
                if ((string)m[0] == op) return m;
            }
        }
    }
}
