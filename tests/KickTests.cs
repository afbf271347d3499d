// The kick vote among three clients (the game's own and two Rivals, which send the RPCs a real
// client's IngameKickout would), and the in-game master-mode panel.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test runs the game's own client beside Rival clients, which are disposed by their using
/// blocks. The votes travel as RPCs on the one IngameKickout instance, and the assertions read that
/// instance's private fields through Get.
/// </summary>
public class KickTests : World
{
    /// <summary>
    /// Reads IngameKickout.Instance again on every use, so a test always works with the instance of
    /// the scene that is loaded at that moment.
    /// </summary>
    static IngameKickout Kick { get { return IngameKickout.Instance; } }

    [Fact]
    public void TheOthersVotesKickTheGameClientWhichReportsRemembersTheRoomAndDisconnects()
    {
        // Mike creates the room named noisy before the game client joins. That makes Mike's client
        // the room master, whose result the test waits for, and leaves the game client as the
        // target.
        using (var master = new Rival("Mike", "mike1", create: "noisy"))
        {
            Player me = Match.Join("noisy", -1);
            // The third client joins after the game client, so the vote counts three players:
            // master, target and third.
            using (var third = new Rival("Tora", "tora1"))
            {
                // The third client has to be spawned before the vote starts, so that it counts as
                // a player.
                third.Spawned();
                short mine = me.GetPhotonPlayerID();
                string who = me.GetPlayerNameAndLoginID();
                // The arguments are the proposer's actor and then the target's ID. Here the master
                // names itself as proposer and the game client as target.
                master.Send(Kick, "RPCStartKickVote", master.Actor, mine);
                Assert.False((bool)master.Wait("RPCVote")[0]); // the target disagrees by itself
                Assert.True(Get<GameObject>(Kick, "_kickOutUI").activeSelf);
                // The panel shows the proposer as name@login and the target as
                // GetPlayerNameAndLoginID gives it, on a second line.
                Assert.Equal("キック提案:Mike@mike1\nキック対象:" + who, Get<Text>(Kick, "_targetPlayerName").text);
                // The target may not agree to its own kick, so its agree button stays disabled.
                Assert.False(Get<Button>(Kick, "_buttonAgree").interactable);

                // The master's client counts its own agree, mine and the third's: two of three pass half.
                master.Send(Kick, "RPCVote", true);
                third.Send(Kick, "RPCVote", true);
                // The game client does not decide the outcome. It only acts on RPCExecKickOut,
                // which the master's client sends with the target's ID.
                master.Send(Kick, "RPCExecKickOut", mine);
                Run(() => Engine.CurrentScene == "login", "back at the login");
                // The playerLeft event carries the leaving actor as an int at index 1, so it is
                // cast down to short to compare with GetPhotonPlayerID.
                Assert.Equal(mine, (short)(int)master.Conn.WaitFor("playerLeft")[1]);
                // Run polls until the server holds a report whose title is built from the kicked
                // player's name and login.
                Run(() => World.GameServer.Reports.Any(r => r.Title == "【の戦通報】" + who + "がキックアウトされた！"), "the report");
                Assert.Contains("RoomName:noisy", World.GameServer.Reports.Last().Content);
                // The save file is read back from SavePathGlobal on disk. This proves that the
                // kicked room was written out, not just held in memory.
                string saved = Reflect.Get<string>(SaveDataManager.Instance, "SavePathGlobal");
                Assert.True(SaveDataManager.Instance.ExecGloalLoad(saved).IsKickOutRoom("noisy"));
            }
        }
    }

    [Fact]
    public void TheMasterKicksARivalFromThePlayerListOnceAgreesPassHalfThePlayers()
    {
        // The game client creates the room, so it is the master that counts the votes. Voter and
        // target make three players.
        Player me = Match.Create("arena");
        using (var voter = new Rival("Mike", "mike1"))
        using (var target = new Rival("Tora", "tora1"))
        {
            voter.Spawned();
            target.Spawned();
            // Rows follow the player list: rows[0] is the game client's own row, and rows[2] is
            // Tora, the target named in the confirmation popup.
            InGameUI.Instance.OnPushShowUserList();
            PopupNode_RoomPlayers[] rows = Match.Rows(Play.WaitPopup<PopupRoomPlayers>());
            Assert.False(Get<Button>(rows[0], "_buttonKickout").interactable); // my own row
            rows[2].PushKick();
            Play.WaitPopup<Popup>("Tora\nのキック投票を行いますか？").ButtonPushYES();
            // The game client sends RPCStartKickVote with its own ID as requester and the target's
            // actor second.
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), target.Actor }, voter.Wait("RPCStartKickVote"));
            Assert.True((bool)voter.Wait("RPCVote")[0]); // the requester agrees by itself

            target.Send(Kick, "RPCVote", false);
            // The count reaches 2 when the requester's own agree and the target's disagree are
            // both in. Waiting for it here ensures the NotNull check below sees one agree of three
            // players after counting, not before.
            Run(() => Get<Belveren.ISecureValue<int>>(Kick, "_voteCount").Value == 2, "the target's vote counted");
            Assert.NotNull(InGameObjectManager.GetPlayerFromPhotonPlayerID(target.Actor)); // one agree of three
            // The second agree makes two of three, more than half, so the master sends
            // RPCExecKickOut naming the target.
            voter.Send(Kick, "RPCVote", true);
            Assert.Equal(target.Actor, voter.Wait("RPCExecKickOut")[0]);
            // The target's in-game player is already gone when the RPC arrives at the voter.
            Assert.Null(InGameObjectManager.GetPlayerFromPhotonPlayerID(target.Actor));
            Assert.Contains("[Tora@tora1]を強制退出しました。", Match.BottomInfo());
            Assert.Contains("キックアウト投票が可決しました。", Match.BottomInfo());
            Assert.False(Get<GameObject>(Kick, "_kickOutUI").activeSelf);
        }
    }

    [Fact]
    public void TheInGameMasterPanelSpawnsTheStatItemsInARingOrOneExItemAtThePlayer()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            rival.Spawned();
            MasterMode.Instance.OnPushMasterButton();
            MasterMode.Instance.OnPushIngame();
            MasterModeInGame panel = MasterModeInGame.Instance;
            // One press sends eight RPCRespawnItem calls, which the loop below reads in order.
            panel.OnPushSpawnAllItem();
            // Each leaves the player to land 45 degrees on from the last; the player, standing there, takes them all.
            var s = new IngameObject.TransformParamSerializer();
            // For i from 0 to 7, the item type is i and the angle is (i+1)*45, giving 45, 90 and
            // so on up to 360. Every position is the player's own.
            for (int i = 0; i < 8; i++)
            {
                object[] item = rival.Wait("RPCRespawnItem");
                // The packed transform arrives as a long. The cast through long to ulong keeps its
                // bits, and the serializer then reads back the angle and position.
                s.Serialize((ulong)(long)item[2]);
                Assert.Equal(new object[] { (short)i, (i + 1) * 45f, me.transform.position }, new object[] { item[1], s.GetAngle(), s.GetPos() });
            }
            // Item types 0 to 7 each count one, so the player picked up every ring item.
            Run(() => Enumerable.Range(0, 8).All(t => me.GetItemCount((ItemManager.eItemType)t) == 1), "the eight items taken");

            panel.OnPushSpawnExItemBomb();
            object[] ex = rival.Wait("RPCRespawnItem");
            s.Serialize((ulong)(long)ex[2]);
            // The EX bomb comes with angle -1, unlike the ring items, and is checked by type and
            // angle only.
            Assert.Equal(new object[] { (short)ItemManager.eItemType.ExAttackBomb, -1f }, new object[] { ex[1], s.GetAngle() });
            Run(() => me.GetCurrentExItem() == ItemManager.eItemType.ExAttackBomb, "the EX item taken");
            panel.OnPushClose();
            Assert.False(panel.gameObject.activeSelf);
        }
    }

    // ---- the rules the vote rests on ----

    [Fact]
    public void WhenTheTimeRunsOutTheMasterWeighsTheAgreesAgainstTheVotesCastAndOneVoteRunsAtATime()
    {
        // Four players: the game client as master, voter, target and idle. Idle never votes, so
        // the votes cast are fewer than the players.
        Player me = Match.Create("arena");
        using (var voter = new Rival("Mike", "mike1"))
        using (var target = new Rival("Tora", "tora1"))
        using (var idle = new Rival("Kuro", "kuro1"))
        {
            voter.Spawned();
            target.Spawned();
            idle.Spawned();
            // Round 0 ends in rejection and round 1 passes against the same target, which shows a
            // new vote can start once the first one ends.
            for (int round = 0; round < 2; round++)
            {
                // The voter names itself as requester, so the game client (the master) counts but
                // does not request.
                voter.Send(Kick, "RPCStartKickVote", voter.Actor, target.Actor);
                voter.Send(Kick, "RPCVote", true);
                Run(() => Get<GameObject>(Kick, "_kickOutUI").activeSelf, "the vote"); // the target votes once it has begun
                target.Send(Kick, "RPCVote", false);
                Run(() => Get<Belveren.ISecureValue<int>>(Kick, "_voteCount").Value == 2, "both votes counted");
                if (round == 0)
                {
                    // This start request comes while the first vote is still open, so it is
                    // refused with a popup instead of starting another.
                    Kick.RequestStartKickout(voter.Actor);
                    Play.WaitPopup<Popup>("現在キック投票開催中です。").ButtonPushOK();
                }
                else
                {
                    Kick.OnPushAgree(); // two agrees of four players, of three votes
                    voter.Wait("RPCVote", a => (bool)a[0]);
                    Assert.Equal(3, Get<Belveren.ISecureValue<int>>(Kick, "_voteCount").Value);
                }
                // The panel is still shown after these frames. The decision checked below comes
                // only as the waits let the engine run on.
                Engine.Frames(28 * 30);
                Assert.True(Get<GameObject>(Kick, "_kickOutUI").activeSelf);
                // In round 1 there are two agrees of four players but of three votes cast, and the
                // vote passes. This proves the master weighs agrees against votes cast, not
                // against players.
                if (round == 0) Assert.False((bool)voter.Wait("RPCEndVote")[0]); // one agree of two votes
                else Assert.Equal(target.Actor, voter.Wait("RPCExecKickOut")[0]);
                Assert.False(Get<GameObject>(Kick, "_kickOutUI").activeSelf);
            }
            // The rejection message from round 0 is still in the bottom info after round 1.
            Assert.Contains("キックアウト投票が否決しました。", Match.BottomInfo());
            Assert.Null(InGameObjectManager.GetPlayerFromPhotonPlayerID(target.Actor));
        }
    }
}
