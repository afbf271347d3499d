// Stand-in for the Photon server (PUN classic rooms and lobby, Photon Chat channels), written from
// what src/ calls. One TCP server on 127.0.0.1; the messages are listed in ../Photon/Wire.cs.
// It keeps the lobby, the rooms (actors numbered in join order from 1; the master client is the
// oldest actor still present) and the chat channels, and answers only from what clients sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace PhotonStandIn
{
    public class PhotonServer
    {
        static readonly List<PhotonServer> running = new List<PhotonServer>();

        /// <summary>Starts a server on 127.0.0.1:port (0 picks a free port; see Port).</summary>
        public static PhotonServer Start(int port)
        {
            var server = new PhotonServer();
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            lock (running) running.Add(server);
            new Thread(server.AcceptLoop) { IsBackground = true, Name = "PhotonServer accept" }.Start();
            return server;
        }

        /// <summary>Stops every server Start started.</summary>
        public static void Stop()
        {
            PhotonServer[] all;
            lock (running) { all = running.ToArray(); running.Clear(); }
            foreach (var s in all) s.Close();
        }

        public int Port { get; private set; }

        class Client
        {
            public TcpClient Tcp;
            public readonly object WriteLock = new object();
            public bool InLobby;
            public Room Room;
            public int Actor;
            public Hashtable Props = new Hashtable();
            public string ChatUser;
        }

        class Room
        {
            public string Name;
            public int MaxPlayers;
            public Hashtable Props;
            public string[] LobbyKeys;
            public readonly List<Client> Actors = new List<Client>(); // join order: [0] is the master
            public int NextActor = 1;
        }

        TcpListener listener;
        bool closed;
        readonly object gate = new object();
        readonly List<Client> clients = new List<Client>();
        readonly List<Room> rooms = new List<Room>();
        readonly Dictionary<string, List<Client>> channels = new Dictionary<string, List<Client>>();
        int roomNameCounter;

        void Close()
        {
            Client[] all;
            lock (gate) { closed = true; all = clients.ToArray(); }
            try { listener.Stop(); } catch (Exception) { }
            foreach (var c in all) { try { c.Tcp.Close(); } catch (Exception) { } }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var client = new Client { Tcp = tcp };
                lock (gate)
                {
                    if (closed) { tcp.Close(); return; }
                    clients.Add(client);
                }
                new Thread(() => ClientLoop(client)) { IsBackground = true, Name = "PhotonServer client" }.Start();
            }
        }

        void ClientLoop(Client client)
        {
            try
            {
                var stream = client.Tcp.GetStream();
                object[] msg;
                while ((msg = Wire.ReadMessage(stream)) != null)
                    lock (gate) Handle(client, msg);
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("Photon server stand-in: dropping a client after a bad message: " + e.Message); }
            lock (gate)
            {
                clients.Remove(client);
                LeaveRoom(client, false);
                client.InLobby = false;
                foreach (var subscribers in channels.Values) subscribers.Remove(client);
            }
            try { client.Tcp.Close(); } catch (Exception) { }
        }

        static void Send(Client to, params object[] msg)
        {
            try { lock (to.WriteLock) Wire.WriteMessage(to.Tcp.GetStream(), msg); }
            catch (Exception) { } // the reader thread notices the broken connection
        }

        void Handle(Client c, object[] m)
        {
            switch ((string)m[0])
            {
                case "joinLobby":
                    c.InLobby = true;
                    Send(c, "joinedLobby");
                    Send(c, "roomList", RoomList());
                    break;

                case "createRoom":
                    {
                        if (c.Room != null) { Send(c, "createFailed", (short)1, "already in a room"); break; }
                        string name = (string)m[1];
                        if (string.IsNullOrEmpty(name))
                            do name = "room" + (++roomNameCounter); while (FindRoom(name) != null);
                        if (FindRoom(name) != null) { Send(c, "createFailed", (short)2, "a room named " + name + " exists"); break; }
                        var room = new Room
                        {
                            Name = name,
                            MaxPlayers = (int)m[2],
                            Props = (Hashtable)m[3] ?? new Hashtable(),
                            LobbyKeys = (string[])m[4] ?? new string[0],
                        };
                        rooms.Add(room);
                        EnterRoom(c, room, (Hashtable)m[5], true);
                        break;
                    }

                case "joinRoom":
                    {
                        var room = FindRoom((string)m[1]);
                        if (c.Room != null) Send(c, "joinFailed", (short)1, "already in a room");
                        else if (room == null) Send(c, "joinFailed", (short)3, "no room named " + m[1]);
                        else if (IsFull(room)) Send(c, "joinFailed", (short)4, "room " + room.Name + " is full");
                        else EnterRoom(c, room, (Hashtable)m[2], false);
                        break;
                    }

                case "joinRandom":
                    {
                        // This takes the oldest room that is not full. It applies no filter on
                        // room properties and no check that the room is open or visible, unlike
                        // Photon's random join.
                        var room = rooms.FirstOrDefault(r => !IsFull(r));
                        if (c.Room != null) Send(c, "randomFailed", (short)1, "already in a room");
                        else if (room == null) Send(c, "randomFailed", (short)5, "no room to join");
                        else EnterRoom(c, room, (Hashtable)m[1], false);
                        break;
                    }

                case "leaveRoom":
                    LeaveRoom(c, true);
                    break;

                case "setProps":
                    {
                        var changes = (Hashtable)m[1];
                        Merge(c.Props, changes);
                        if (c.Room != null)
                            foreach (var a in c.Room.Actors) Send(a, "props", c.Actor, changes);
                        break;
                    }

                case "rpc":
                    {
                        if (c.Room == null) break;
                        var target = (RpcTarget)(int)m[4];
                        int actor = (int)m[5];
                        var actors = c.Room.Actors;
                        IEnumerable<Client> to =
                            target == RpcTarget.All ? actors :
                            target == RpcTarget.Others ? actors.Where(a => a != c) :
                            target == RpcTarget.MasterClient ? actors.Take(1) :
                            actors.Where(a => a.Actor == actor);
                        foreach (var a in to.ToList()) Send(a, "rpc", c.Actor, m[1], m[2], m[3]);
                        break;
                    }

                case "chatConnect":
                    c.ChatUser = (string)m[1];
                    Send(c, "chatConnected");
                    break;

                case "subscribe":
                    {
                        var names = (string[])m[1];
                        var results = new bool[names.Length];
                        for (int i = 0; i < names.Length; i++)
                        {
                            if (c.ChatUser == null || names[i] == null) continue;
                            List<Client> subscribers;
                            if (!channels.TryGetValue(names[i], out subscribers)) channels[names[i]] = subscribers = new List<Client>();
                            if (!subscribers.Contains(c)) subscribers.Add(c);
                            results[i] = true;
                        }
                        Send(c, "subscribed", names, results);
                        break;
                    }

                case "unsubscribe":
                    {
                        var names = (string[])m[1];
                        foreach (var name in names)
                        {
                            List<Client> subscribers;
                            if (name != null && channels.TryGetValue(name, out subscribers)) subscribers.Remove(c);
                        }
                        Send(c, "unsubscribed", names);
                        break;
                    }

                case "publish":
                    {
                        List<Client> subscribers;
                        if (c.ChatUser == null || m[1] == null || !channels.TryGetValue((string)m[1], out subscribers)) break;
                        foreach (var s in subscribers) Send(s, "chatMessage", m[1], c.ChatUser, m[2]);
                        break;
                    }
            }
        }

        Room FindRoom(string name) { return rooms.FirstOrDefault(r => r.Name == name); }

        static bool IsFull(Room r) { return r.MaxPlayers > 0 && r.Actors.Count >= r.MaxPlayers; }

        static void Merge(Hashtable into, Hashtable changes)
        {
            if (changes == null) return;
            foreach (var pair in changes)
            {
                if (pair.Value == null) into.Remove(pair.Key);
                else into[pair.Key] = pair.Value;
            }
        }

        void EnterRoom(Client c, Room room, Hashtable playerProps, bool created)
        {
            Merge(c.Props, playerProps);
            c.Room = room;
            c.Actor = room.NextActor++;
            c.InLobby = false;
            foreach (var a in room.Actors) Send(a, "playerJoined", c.Actor, c.Props);
            room.Actors.Add(c);
            var actors = room.Actors.Select(a => (object)new object[] { a.Actor, a.Props }).ToArray();
            Send(c, "joinedRoom", room.Name, created, c.Actor, actors);
            RoomListChanged();
        }

        void LeaveRoom(Client c, bool answer)
        {
            var room = c.Room;
            if (room != null)
            {
                int actor = c.Actor;
                room.Actors.Remove(c);
                c.Room = null;
                c.Actor = 0;
                foreach (var a in room.Actors) Send(a, "playerLeft", actor);
                if (room.Actors.Count == 0) rooms.Remove(room);
            }
            if (answer) Send(c, "leftRoom");
            if (room != null) RoomListChanged();
        }

        object[] RoomList()
        {
            return rooms.Select(r =>
            {
                var lobbyProps = new Hashtable();
                foreach (var key in r.LobbyKeys)
                    if (r.Props.ContainsKey(key)) lobbyProps[key] = r.Props[key];
                return (object)new object[] { r.Name, r.Actors.Count, r.MaxPlayers, lobbyProps };
            }).ToArray();
        }

        void RoomListChanged()
        {
            var list = RoomList();
            // The whole list goes out on every change. Photon's lobby sends the full list once,
            // then only the rooms that changed, with removed rooms marked as removed.
            foreach (var c in clients.Where(x => x.InLobby)) Send(c, "roomList", list);
        }
    }
}
