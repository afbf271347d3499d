using System.Linq;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;
using Xunit;

public class PhotonTests : World
{
    [Fact]
    public void LobbyJoinsChatChannelAndMessagesReachEverySubscriber()
    {
        Play.EnterLobby(NewId());
        Assert.True(PhotonNetwork.connected);
        Assert.True(PhotonNetworkManager.IsConnectedChatServer());
        Assert.Equal("Channel1", Get<string>(PhotonNetworkManager.Instance, "_currentChatChannel"));

        using (var other = new PhotonConnection())
        {
            Assert.True(other.Connect());
            other.ChatConnect("other");
            other.Subscribe(new[] { "Channel1" });
            Assert.NotNull(other.WaitFor("subscribed"));

            string mine = ChatMessageParser.Parse("Tama", "me", "hello from the game", 0, 0, -1, 0, 1500, 0);
            Assert.True(PhotonNetworkManager.SendChatCurrentChannel(mine));
            Assert.Equal(mine, other.WaitFor("chatMessage")[3]);

            other.Publish("Channel1", ChatMessageParser.Parse("Mike", "other", "hello from the other", 0, 0, -1, 0, 1500, 0));
            Run(() => ChatUIManagement.GetChatLogStrs().Any(l => l != null && l.Contains("hello from the other"))
                && ChatUIManagement.GetChatLogStrs().Any(l => l != null && l.Contains("hello from the game")), "both messages in the game's chat log");
        }
    }

    [Fact]
    public void RoomCreatedByTheGameShowsInAnotherListAndTheJoinReachesTheGame()
    {
        Play.EnterLobby(NewId());
        Assert.True(PhotonNetworkManager.CreateRoom("roomAhash:1", "pw", 1600, 1));
        Run(() => !PhotonNetworkManager.IsBusy(), "room created");
        Assert.Equal(PhotonNetworkManager.eErrorState.None, PhotonNetworkManager.GetLastError());
        Assert.True(PhotonNetwork.isMasterClient);

        using (var other = new PhotonConnection())
        {
            Assert.True(other.Connect());
            other.JoinLobby();
            object[] list = other.WaitFor("roomList");
            Assert.Contains("roomAhash:1", Describe(list));
            Assert.Contains("p=pw", Describe(list));
            Assert.Contains("r=1600", Describe(list));
            Assert.Contains("c=1", Describe(list));

            other.JoinRoom("roomAhash:1", new Hashtable { { "l", "other" } });
            Assert.NotNull(other.WaitFor("joinedRoom"));
            PhotonNetwork.isMessageQueueRunning = true; // as InGameScene does once the match scene is up
            Run(() => PhotonNetwork.playerList.Length == 2, "the game sees the newcomer");
            Assert.Equal("other", PhotonNetwork.playerList.Last().CustomProperties["l"]);
        }
    }

    static string Describe(object value)
    {
        switch (value)
        {
            case Hashtable h: return string.Join(",", h.Keys.Cast<object>().Select(k => k + "=" + Describe(h[k])));
            case System.Collections.IEnumerable e when !(value is string): return "[" + string.Join(";", e.Cast<object>().Select(Describe)) + "]";
            default: return value?.ToString() ?? "null";
        }
    }
}
