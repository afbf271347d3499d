// Stand-in for Photon (PUN classic), written from what src/ calls: PhotonNetwork and the types its
// callers use. It talks to the Photon server stand-in through a PhotonConnection; what arrives is
// handed out on the frame thread by a hidden PhotonHandler object's Update (so objects of a newly
// loaded scene have run Start first), and held while isMessageQueueRunning is false. Callbacks go
// by name to every MonoBehaviour (Engine.Broadcast); RPCs to the PhotonView's GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;

public static class PhotonNetwork
{
    static PhotonConnection conn;
    static readonly Queue<Action> local = new Queue<Action>(); // callbacks made here, delivered like messages
    static bool inLobby, lobbyRequested, joining, inRoom;
    static readonly List<PhotonPlayer> players = new List<PhotonPlayer>(); // actor order: [0] is the master
    static RoomInfo[] roomList = new RoomInfo[0];
    static GameObject handler;

    static PhotonNetwork()
    {
        Engine.OwnObjectField(typeof(PhotonView));
        Engine.Cleared += Reset;
        Engine.SceneLoading += scene => PhotonView.ResetSceneViewIds();
    }

    public static bool autoJoinLobby = true;

    /// <summary>False holds every incoming message (and callback) until it is true again.</summary>
    public static bool isMessageQueueRunning = true;

    public static string playerName = string.Empty;

    /// <summary>The local player: one instance for the whole connection; ID is -1 outside a room.</summary>
    public static PhotonPlayer player { get; } = new PhotonPlayer(-1, new Hashtable());

    public static bool connected { get { return conn != null && conn.IsConnected; } }

    public static bool isMasterClient { get { return inRoom && players.Count > 0 && players[0] == player; } }

    /// <summary>Everyone in the room, the local player included (empty outside a room).</summary>
    public static PhotonPlayer[] playerList { get { return inRoom ? players.ToArray() : new PhotonPlayer[0]; } }

    /// <summary>Connects to the server (env PHOTON_SERVER / PHOTON_PORT): OnConnectedToMaster, then
    /// the lobby when autoJoinLobby; no server gives OnFailedToConnectToPhoton.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (conn != null) return false;
        EnsureHandler();
        var c = new PhotonConnection();
        if (!c.Connect())
        {
            string cause = "no Photon server at " + PhotonConnection.DefaultHost + ":" + PhotonConnection.DefaultPort;
            local.Enqueue(() => Engine.Broadcast("OnFailedToConnectToPhoton", cause));
            return true;
        }
        conn = c;
        local.Enqueue(ArrivedAtMaster);
        return true;
    }

    static void ArrivedAtMaster()
    {
        Engine.Broadcast("OnConnectedToMaster");
        if (autoJoinLobby) JoinLobby();
    }

    public static void Disconnect()
    {
        if (conn == null) return;
        conn.Disconnect();
        Lost();
    }

    /// <summary>The connection is gone: OnLeftRoom / OnLeftLobby for what we were in, then OnDisconnectedFromPhoton.</summary>
    static void Lost()
    {
        conn = null;
        local.Clear();
        bool wasInRoom = inRoom, wasInLobby = inLobby;
        LeftRoomState();
        inLobby = lobbyRequested = joining = false;
        roomList = new RoomInfo[0];
        if (wasInRoom) local.Enqueue(() => Engine.Broadcast("OnLeftRoom"));
        if (wasInLobby) local.Enqueue(() => Engine.Broadcast("OnLeftLobby"));
        local.Enqueue(() => Engine.Broadcast("OnDisconnectedFromPhoton"));
    }

    public static bool JoinLobby()
    {
        if (conn == null || inRoom || joining || inLobby || lobbyRequested) return false;
        lobbyRequested = conn.JoinLobby();
        return lobbyRequested;
    }

    /// <summary>OnCreatedRoom + OnJoinedRoom, or OnPhotonCreateRoomFailed(code, message). A null name lets the server pick one.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (conn == null || inRoom || joining) return false;
        var o = roomOptions ?? new RoomOptions();
        joining = conn.CreateRoom(roomName, o.MaxPlayers, o.CustomRoomProperties, o.CustomRoomPropertiesForLobby, player.CustomProperties);
        return joining;
    }

    /// <summary>OnJoinedRoom, or OnPhotonJoinRoomFailed(object[] { code, message }).</summary>
    public static bool JoinRoom(string roomName)
    {
        if (conn == null || inRoom || joining) return false;
        joining = conn.JoinRoom(roomName, player.CustomProperties);
        return joining;
    }

    /// <summary>OnJoinedRoom, or OnPhotonRandomJoinFailed when no room has space.</summary>
    public static bool JoinRandomRoom()
    {
        if (conn == null || inRoom || joining) return false;
        joining = conn.JoinRandomRoom(player.CustomProperties);
        return joining;
    }

    /// <summary>Out of the room at once; then OnLeftRoom, OnConnectedToMaster and the lobby again when autoJoinLobby.</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (conn == null || !inRoom) return false;
        LeftRoomState();
        return conn.LeaveRoom();
    }

    static void LeftRoomState()
    {
        inRoom = false;
        players.Clear();
        player.ID = -1;
    }

    /// <summary>The rooms the lobby last listed (lobby-visible custom properties only).</summary>
    public static RoomInfo[] GetRoomList() { return (RoomInfo[])roomList.Clone(); }

    /// <summary>Sets the local player's properties at once; in a room they travel to every client.</summary>
    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null) return;
        Merge(player.CustomProperties, customProperties);
        if (inRoom && conn != null) conn.SetPlayerProperties(customProperties);
    }

    public static void LoadLevel(string levelName) { UnityEngine.SceneManagement.SceneManager.LoadScene(levelName); }

    static void Merge(Hashtable into, Hashtable changes)
    {
        foreach (var pair in changes)
        {
            if (pair.Value == null) into.Remove(pair.Key);
            else into[pair.Key] = pair.Value;
        }
    }

    // ---- RPC ----

    internal static void RPC(PhotonView view, string method, PhotonTargets target, PhotonPlayer one, object[] args)
    {
        args = args ?? new object[0];
        if (conn == null || !inRoom) { Debug.LogError("PhotonView.RPC " + method + ": RPCs can only be sent in a room"); return; }
        if (one != null)
        {
            if (one == player) Execute(view.viewID, method, args);
            else conn.SendRpc(view.viewID, method, args, RpcTarget.Actor, one.ID);
            return;
        }
        switch (target)
        {
            case PhotonTargets.All:
                conn.SendRpc(view.viewID, method, args, RpcTarget.Others);
                Execute(view.viewID, method, args);
                break;
            case PhotonTargets.Others:
                conn.SendRpc(view.viewID, method, args, RpcTarget.Others);
                break;
            case PhotonTargets.MasterClient:
                if (isMasterClient) Execute(view.viewID, method, args);
                else conn.SendRpc(view.viewID, method, args, RpcTarget.MasterClient);
                break;
        }
    }

    static void Execute(int viewId, string method, object[] args)
    {
        PhotonView view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
        if (view == null) { Debug.LogWarning("RPC " + method + ": no PhotonView with viewID " + viewId); return; }
        if (Engine.Send(view.gameObject, method, args) == 0)
            Debug.LogWarning("RPC " + method + ": no such method on the GameObject of PhotonView " + viewId);
    }

    // ---- delivery ----

    static void EnsureHandler()
    {
        if (handler) return;
        handler = new GameObject("PhotonStandIn");
        handler.AddComponent<PhotonHandler>();
        UnityEngine.Object.DontDestroyOnLoad(handler);
    }

    /// <summary>Delivers what has arrived, one message at a time, while isMessageQueueRunning.</summary>
    internal static void Pump()
    {
        while (isMessageQueueRunning)
        {
            if (local.Count > 0) { local.Dequeue()(); continue; }
            object[] m;
            if (conn == null || !conn.TryReceive(out m)) return;
            Handle(m);
        }
    }

    static void Handle(object[] m)
    {
        switch ((string)m[0])
        {
            case "joinedLobby":
                inLobby = true;
                lobbyRequested = false;
                Engine.Broadcast("OnJoinedLobby");
                break;

            case "roomList":
                roomList = ((object[])m[1]).Select(o =>
                {
                    var r = (object[])o;
                    return new RoomInfo((string)r[0], (int)r[1], (byte)(int)r[2], (Hashtable)r[3]);
                }).ToArray();
                if (inLobby) Engine.Broadcast("OnReceivedRoomListUpdate");
                break;

            case "joinedRoom":
                {
                    bool wasInLobby = inLobby;
                    inLobby = lobbyRequested = joining = false;
                    inRoom = true;
                    player.ID = (int)m[3];
                    players.Clear();
                    foreach (object[] a in (object[])m[4])
                        players.Add((int)a[0] == player.ID ? player : new PhotonPlayer((int)a[0], (Hashtable)a[1]));
                    players.Sort((x, y) => x.ID.CompareTo(y.ID));
                    if (wasInLobby) Engine.Broadcast("OnLeftLobby");
                    if ((bool)m[2]) Engine.Broadcast("OnCreatedRoom");
                    Engine.Broadcast("OnJoinedRoom");
                    break;
                }

            case "createFailed":
                joining = false;
                Engine.Broadcast("OnPhotonCreateRoomFailed", m[1], m[2]);
                break;

            case "joinFailed":
                joining = false;
                Engine.Broadcast("OnPhotonJoinRoomFailed", m[1], m[2]);
                break;

            case "randomFailed":
                joining = false;
                Engine.Broadcast("OnPhotonRandomJoinFailed", m[1], m[2]);
                break;

            case "playerJoined":
                {
                    if (!inRoom) break;
                    var p = new PhotonPlayer((int)m[1], (Hashtable)m[2]);
                    players.Add(p);
                    players.Sort((x, y) => x.ID.CompareTo(y.ID));
                    Engine.Broadcast("OnPhotonPlayerConnected", p);
                    break;
                }

            case "playerLeft":
                {
                    if (!inRoom) break;
                    var p = players.FirstOrDefault(x => x.ID == (int)m[1]);
                    if (p == null) break;
                    players.Remove(p);
                    Engine.Broadcast("OnPhotonPlayerDisconnected", p);
                    break;
                }

            case "leftRoom":
                Engine.Broadcast("OnLeftRoom");
                ArrivedAtMaster();
                break;

            case "props":
                {
                    if (!inRoom) break;
                    var p = players.FirstOrDefault(x => x.ID == (int)m[1]);
                    if (p != null && p != player) Merge(p.CustomProperties, (Hashtable)m[2]);
                    break;
                }

            case "rpc":
                if (inRoom) Execute((int)m[2], (string)m[3], (object[])m[4]);
                break;

            case "disconnected":
                Lost();
                break;
        }
    }

    static void Reset()
    {
        if (conn != null) conn.Disconnect();
        conn = null;
        local.Clear();
        inLobby = lobbyRequested = joining = false;
        LeftRoomState();
        player.CustomProperties.Clear();
        roomList = new RoomInfo[0];
        handler = null;
        autoJoinLobby = true;
        isMessageQueueRunning = true;
        playerName = string.Empty;
        PhotonView.ResetSceneViewIds();
    }
}

/// <summary>Hidden object whose Update delivers what the connection received.</summary>
internal sealed class PhotonHandler : MonoBehaviour
{
    void Update() { PhotonNetwork.Pump(); }
}

public class PhotonPlayer
{
    internal PhotonPlayer(int id, Hashtable properties)
    {
        ID = id;
        CustomProperties = properties ?? new Hashtable();
    }

    /// <summary>The actor number in the room.</summary>
    public int ID { get; internal set; }

    public Hashtable CustomProperties { get; private set; }

    public override string ToString() { return "PhotonPlayer #" + ID; }
}

public class RoomInfo
{
    internal RoomInfo(string name, int playerCount, byte maxPlayers, Hashtable customProperties)
    {
        Name = name;
        PlayerCount = playerCount;
        MaxPlayers = maxPlayers;
        CustomProperties = customProperties ?? new Hashtable();
    }

    public string Name { get; private set; }
    public int PlayerCount { get; private set; }
    public byte MaxPlayers { get; private set; }

    /// <summary>The lobby-visible custom properties.</summary>
    public Hashtable CustomProperties { get; private set; }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby
{
}
