// The match between the game's own client and a second, engine-free client (Rival) that sends the
// RPCs a real client's managers would.
using System.Collections.Generic;
using System.Linq;
using Belveren;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test drives the game's own client through Match and plays the other side with Rival
/// clients. It then checks what those clients receive and what the game shows. Get&lt;T&gt;(owner,
/// name) reads a named member, as in Get&lt;Text&gt;(plate, "_playerName"), and Run waits frames
/// until its condition holds.
/// </summary>
public class InGameTests : World
{
    [Fact]
    public void EachMemberIsSpawnedFromItsPropertiesAndANewcomerIsSyncedBothWays()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1", rate: 1620, wins: 3, losses: 2))
        {
            Player other = rival.Spawned();
            Assert.True(me.IsMine());
            Assert.False(other.IsMine());
            // The rival joined with "c" = 1 in its player properties (see Rival's constructor),
            // and the game spawns it as this character type.
            Assert.Equal(PlayerCharacter.eCharacterType.SenshaKuroneko, other.GetCharacterType());
            // The rival's "w" 3 and "m" 2 properties come back as 3 kills and 2 deaths.
            Assert.Equal(new[] { 3u, 2u }, new[] { other.GetKill(), other.GetDead() });
            PlayerUI plate = Get<PlayerUI>(other, "_playerUI");
            // The plate's texts are filled in on a later frame than the spawn, so this waits
            // rather than reads at once.
            Run(() => Get<Text>(plate, "_playerName").text == "Mike", "the newcomer's name plate");
            Assert.Equal("@mike1", Get<Text>(plate, "_playerLoginID").text);
            Assert.Equal("RATE 1620", Get<Text>(plate, "_playerRate").text);
            Assert.Equal("RATE " + UserDataManager.GetCurrentUserData().rate, Get<Text>(Get<PlayerUI>(me, "_playerUI"), "_playerRate").text);
            Assert.Contains("[Mike@mike1]が入場しました。", Match.BottomInfo());

            // The game greets a newcomer with its own state: its player id, its packed position,
            // then rate, max HP and HP as shorts (1000 and 1000 for a fresh player).
            object[] mine = rival.Wait("RPCJoinSync");
            Assert.Equal(me.GetPhotonPlayerID(), mine[0]);
            Assert.Equal(me.transform.position, Rival.At(mine[1]));
            Assert.Equal(new object[] { UserDataManager.GetCurrentUserData().rate, (short)1000, (short)1000 }, mine.Skip(2).Take(3));

            // A reply in the same layout: packed position (5, 0, 6) facing 90, rate 1620, max HP
            // 1150, HP 900, and later 4.4 and (short)2. The asserts below read 4.4 back as the
            // move speed and 2 as the kill count, and the final false as "not on the safety zone".
            rival.Send(PlayerManager.Instance, "RPCJoinSync", rival.Actor, Rival.Pos(new Vector3(5f, 0f, 6f), 90f), (short)1620, (short)1150, (short)900, 3, 2, 1.2f, 4.4f, (short)2, false);
            // HP is the value that most plainly differs from a fresh player's 1000, so its arrival
            // marks the whole sync as applied.
            Run(() => other.GetHP() == 900, "the newcomer's state");
            Assert.Equal(new Vector3(5f, 0f, 6f), other.transform.position);
            Assert.Equal(90f, other.transform.eulerAngles.y, 3);
            Assert.Equal(new[] { 1150, 2 }, new[] { other.GetMaxHP(), other.GetKillCount() });
            Assert.Equal(4.4f, other.GetMoveSpeed());
            Assert.False(other.IsOnSafetyZone());
        }
    }

    [Fact]
    public void SticksMoveAlongTheCameraAndTurnItJumpAndBoostAndMovesReachTheOtherClient()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            Player other = rival.Spawned();
            Vector3 start = me.transform.position;
            Match.Drag("_inputHandler", Vector2.up);
            // At 30 frames a second, 30 frames are one second. Full tilt at 4 a second then gives
            // about 4 along +z. The lower bound of 3.8 leaves room for the frames before the stick
            // takes hold.
            Engine.Frames(30);
            Match.Release("_inputHandler");
            Engine.Frames(2);
            Vector3 walked = me.transform.position - start;
            Assert.InRange(walked.z, 3.8f, 4f); // a second at full tilt (4 a second), the camera looking along +z
            Assert.Equal(0f, walked.x, 3);
            // The game keeps reporting its moves. This skips older reports until one carries a
            // position within 0.02 of where the player stands now.
            rival.Wait("RPCUpdateTransform", a => (Rival.At(a[1]) - me.transform.position).magnitude < 0.02f);

            // A right-stick drag toward +x turns the camera. It is held 15 frames, and then 15
            // more frames pass so the turn settles.
            Match.Drag("_inputHandlerSub", Vector2.right);
            Engine.Frames(15);
            Match.Release("_inputHandlerSub");
            Engine.Frames(15);
            Vector3 front = IngameCamera.Instance.GetFront();
            // front.x above 0.8 means the camera looks within about 37 degrees of +x.
            Assert.True(front.x > 0.8f, "the camera turned to look along +x: " + front);
            start = me.transform.position;
            Match.Drag("_inputHandler", Vector2.up);
            Engine.Frames(15);
            Match.Release("_inputHandler");
            Vector3 along = (me.transform.position - start).normalized, flat = new Vector3(front.x, 0f, front.z).normalized;
            // The walk direction is compared with the camera's front flattened to the ground. A
            // dot product over 0.99 means they lie within about 8 degrees of each other.
            Assert.True(Vector3.Dot(along, flat) > 0.99f, "walked along the camera: " + along + " " + flat);

            float top = 0f;
            MainGameInput.Instance.OnPushJumpButton();
            // top only rises above 0 once the jump lifts the player, so IsGround ends the wait on
            // the landing and not on the ground the jump started from. The limit is 120 frames.
            Assert.True(Engine.RunUntil(() => { top = Mathf.Max(top, me.transform.position.y); return top > 0f && me.IsGround(); }, 120), "landed");
            Assert.True(top > 1f, "jumped to " + top);
            rival.Wait("RPCJump");
            // RPCJumpEnd carries the landing position packed in its second argument. Its height
            // should be the ground's 0, to one decimal.
            Assert.Equal(0f, Rival.At(rival.Wait("RPCJumpEnd")[1]).y, 1);

            MainGameInput.Instance.OnPushTurboButton();
            rival.Wait("RPCSetEnableTurbo");
            start = me.transform.position;
            Match.Drag("_inputHandler", Vector2.up);
            Engine.Frames(30);
            // With turbo on, the same one-second drag covers about 8, twice the 4 of plain
            // walking. The range allows 7.2 to 8.
            Assert.InRange((me.transform.position - start).magnitude, 7.2f, 8f); // twice the speed
            // One second of turbo takes the turbo time from 5 down to 4.
            Assert.Equal(4f, Get<ISecureValue<float>>(me, "_currentTurboTime").Value, 1);
            MainGameInput.Instance.OnReleaseTurboButton();
            Match.Release("_inputHandler");
            rival.Wait("RPCSetDisableTurbo");
            Engine.Frames(30);
            // A second after release, the turbo time is back at 5.
            Assert.Equal(5f, Get<ISecureValue<float>>(me, "_currentTurboTime").Value, 1);

            rival.Send(PlayerManager.Instance, "RPCUpdateTransform", rival.Actor, Rival.Pos(new Vector3(-2f, 0f, 3f), 45f));
            // The rival's own move, sent with its packed position, should land the rival's player
            // exactly at (-2, 0, 3).
            Run(() => other.transform.position == new Vector3(-2f, 0f, 3f), "the other client's move");
        }
    }

    [Fact]
    public void FiringCostsAmmoThatRechargesHitsDamageOnTheVictimsClientAndAnExItemFiresThroughShotManager()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            Player other = rival.Spawned();
            MainGameInput.Instance.OnPushFireButton();
            // The player starts in its safety zone, where firing spends no ammo: the count stays
            // at 4.
            Assert.Equal(4, Get<ISecureValue<int>>(me, "_currentAttackCount").Value); // not in the safe zone
            Match.WalkTo(me, new Vector3(6f, 0f, -6f));
            // Walking to (6, 0, -6) leaves the zone, and the game tells the others so with
            // RPCSetDisableSafezone.
            rival.Wait("RPCSetDisableSafezone");

            MainGameInput.Instance.OnPushFireButton();
            Assert.Equal(3, Get<ISecureValue<int>>(me, "_currentAttackCount").Value);
            Engine.Frames(1);
            // The HUD ammo count updates one frame after the shot.
            Assert.Equal("3", Get<Text>(MainGameInput.Instance, "_attackCount").text);
            object[] shot = rival.Wait("RPCShoot");
            // The game's RPCShoot opens with shooter id, shot number 0 (its first shot) and shot
            // type.
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), (short)0, (short)ShotManager.eShotType.Normal }, shot.Take(3));
            // The sixth argument sits where the rival's own RPCShoot puts its damage. 900 of that
            // takes 1000 HP to 100 below.
            Assert.InRange((short)shot[5], 800, 1000);
            Assert.Contains(Object.FindObjectsOfType<BaseShot>(), s => s.GetShotPlayerViewID() == me.GetPhotonPlayerID());
            Engine.Frames(90);
            // Ninety frames (three seconds at 30 fps) bring the ammo back to the full 4.
            Assert.Equal(4, Get<ISecureValue<int>>(me, "_currentAttackCount").Value);

            // The rival, out of its own safe zone, fires at me from 5 ahead; my client takes the hit.
            rival.Send(PlayerManager.Instance, "RPCSetDisableSafezone", rival.Actor);
            Vector3 from = new Vector3(6f, 1f, -1f);
            // The rival's shot starts at (6, 1, -1), facing 180 so it flies along -z, with 900
            // damage. The player at (6, 0, -6) is 5 ahead. Its shot number 7 comes back in
            // RPCDisableShot.
            rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)7, (short)ShotManager.eShotType.Normal, Rival.Pos(from, 180f), Rival.Pos(from + Vector3.down, 180f), (short)900);
            Vector3 calm = Vector3.zero;
            bool shook = false;
            // calm holds the camera's offset from the previous frame. shook turns true on any
            // frame where the offset differs from the one before. The zero start keeps the first
            // frame from counting as a shake.
            Run(() => { shook |= calm != Vector3.zero && Match.CameraOffset(me) != calm; calm = Match.CameraOffset(me); return me.GetHP() < 1000; }, "the hit");
            Assert.Equal(100, me.GetHP());
            // The victim's client reports the hit: player id, max HP 1000, HP 1000 - 900 = 100,
            // and damage 900.
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), (short)1000, (short)100, (short)900 }, rival.Wait("RPCSyncHPAndDamage"));
            Assert.Equal(new object[] { rival.Actor, (short)7, (short)ShotManager.eShotType.Normal }, rival.Wait("RPCDisableShot"));
            Engine.Frames(2);
            // The damage number "900" pops one unit above the player.
            Assert.Contains(("900", me.transform.position + Vector3.up), Match.Numbers());
            Assert.True(shook || Match.CameraOffset(me) != calm, "the camera shook");
            GameObjectPool[] effects = Get<GameObjectPool[]>(EffectManager.Instance, "_effectPool");
            // Both the shot effect and the shot-break effect have entries in their pools, indexed
            // by effect type.
            Assert.NotEmpty(effects[(int)EffectManager.eEffectType.Shot].GetList());
            Assert.NotEmpty(effects[(int)EffectManager.eEffectType.ShotBreak].GetList());
            Assert.Equal(rival.Actor, me.GetLastAttackerPhotonPlayerID());

            // The rival's client took a hit from my shot: its HP and the number show here.
            rival.Send(PlayerManager.Instance, "RPCSyncHPAndDamage", rival.Actor, (short)1000, (short)150, (short)850);
            Run(() => other.GetHP() == 150, "the rival's damage");
            Engine.Frames(1);
            Assert.Contains(Match.Numbers(), n => n.text == "850");

            // An EX weapon picked up from an item fires through ShotManager.
            ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackTripleRocket, me.transform.position);
            // The item is spawned at the player's feet, so it is picked up without walking.
            Run(() => me.GetCurrentExItem() == ItemManager.eItemType.ExAttackTripleRocket, "the EX item taken");
            MainGameInput.Instance.OnPushExAttackButton();
            // One EX press of the triple rocket sends three RPCShoot messages of that type, and it
            // uses up the EX count (0 afterward).
            for (int i = 0; i < 3; i++) Assert.Equal((short)ShotManager.eShotType.TripleRocket, rival.Wait("RPCShoot")[2]);
            Assert.Equal(3, Object.FindObjectsOfType<BaseShot>().Count(s => Get<ShotManager.eShotType>(s, "_shotType") == ShotManager.eShotType.TripleRocket));
            Assert.Equal(0, Get<ISecureValue<int>>(me, "_currentExAttackCount").Value);
        }
    }

    [Fact]
    public void ARivalsBombLandsOnTheGroundAndItsBlastHurtsThePlayerWhereItComesDown()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            rival.Spawned();
            Match.WalkTo(me, new Vector3(6f, 0f, -6f));
            rival.Send(PlayerManager.Instance, "RPCSetDisableSafezone", rival.Actor);
            // Thrown along -z from 17.5 away, the bomb comes down a little short of me.
            Vector3 from = new Vector3(6f, 0f, 11.5f);
            // The bomb starts at (6, 1, 11.5) and lands from (6, 0, 11.5), facing 180 toward -z
            // and 17.5 from the player at z = -6. Its damage is 300.
            rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)3, (short)ShotManager.eShotType.Bomb, Rival.Pos(from + Vector3.up, 180f), Rival.Pos(from, 180f), (short)300);
            BaseShot blast = null;
            // Checks every frame, for up to 120 frames, for the bomb's child blast shot.
            Run(() => (blast = Object.FindObjectsOfType<BaseShot>().FirstOrDefault(s => Get<ShotManager.eShotType>(s, "_shotType") == ShotManager.eShotType.BombChildBomb)) != null, "the blast", 120);
            Assert.InRange(blast.transform.position.y, 0f, 0.5f);
            // The blast lies on the ground (y from 0 to 0.5) at z from -5 to -3, so 1 to 3 short
            // of the player at -6.
            Assert.InRange(blast.transform.position.z, -5f, -3f);
            // The blast's 300 damage takes the player from 1000 to 700 HP.
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), (short)1000, (short)700, (short)300 }, rival.Wait("RPCSyncHPAndDamage"));
            Assert.Equal(700, me.GetHP());
        }
    }

    [Fact]
    public void AShotBreaksABoxTheMasterDropsItemsAPickupAppliesAndLateJoinersGetBoxesAndItemsUntilTheBoxComesBack()
    {
        Player me = Match.Create("arena");
        // The manager's first child is box 0.
        ItemBox box = ItemBoxManager.Instance.transform.GetChild(0).GetComponent<ItemBox>(); // at (8, 0, 0)
        using (var rival = new Rival("Mike", "mike1"))
        {
            rival.Spawned();
            // A newcomer gets the list of items on the ground (none yet) and the four boxes 0 to 3
            // with their types, box 0's type first.
            Assert.Empty((short[])rival.Wait("RPCSyncItem")[0]);
            object[] boxes = rival.Wait("RPCSyncItemBox");
            Assert.Equal(new short[] { 0, 1, 2, 3 }, boxes[0]);
            Assert.Equal((short)box.GetItemBoxType(), ((short[])boxes[1])[0]);

            // The box's first roll keeps a drop for any box type, and the first drop is a common item.
            Random.InitState(Enumerable.Range(1, 99).First(seed => { Random.InitState(seed); return Random.value > 0.5f; }));
            // The drop count follows the box type's number: a type numbered 2 gives 3 drops.
            int drops = 1 + (int)box.GetItemBoxType();
            // Fires from (5, 1, 0.5) toward +x at the box with 2000 damage, the same as the 2000
            // HP a Gold box has below.
            rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)1, (short)ShotManager.eShotType.Normal, Rival.Pos(new Vector3(5f, 1f, 0.5f), 90f), Rival.Pos(new Vector3(5f, 0f, 0.5f), 90f), (short)2000);
            Run(() => box.IsRespornWait(), "the box broke");
            BaseItem[] dropped = Object.FindObjectsOfType<BaseItem>();
            Assert.Equal(drops, dropped.Length);
            // The master announces each drop with RPCRespawnItem. The ids arrive in the same order
            // as FindObjectsOfType lists the items.
            Assert.Equal(dropped.Select(i => (short)i.ItemID), Enumerable.Range(0, drops).Select(_ => (short)rival.Wait("RPCRespawnItem")[0]).ToArray());
            Assert.Equal((short)0, rival.Wait("RPCBreakItemBox")[0]);
            BaseItem item = dropped[0];
            ItemManager.eItemType type = item.GetItemType();
            Assert.Equal(ItemInfo.eRare.Common, ItemManager.GetItemRare(type));

            using (var late = new Rival("Late", "late1"))
            {
                late.Spawned();
                object[] items = late.Wait("RPCSyncItem");
                Assert.Equal(dropped.Select(i => (short)i.ItemID), (short[])items[0]);
                Assert.Equal(dropped.Select(i => (short)i.GetItemType()), (short[])items[1]);
                // The broken box 0 is left out of what the late joiner receives. Only boxes 1 to 3
                // are listed.
                Assert.Equal(new short[] { 1, 2, 3 }, late.Wait("RPCSyncItemBox")[0]);
            }

            Match.WalkTo(me, item.transform.position);
            // Walking onto the item sends RPCGetItem with the item id and the taker's id, and the
            // item is hidden.
            Assert.Equal(new object[] { (short)item.ItemID, me.GetPhotonPlayerID() }, rival.Wait("RPCGetItem"));
            Assert.False(item.gameObject.activeSelf);
            Assert.Equal(1, me.GetItemCount(type));
            Run(() => Get<Text>(IngameNotification.Instance, "_showText").text == ItemManager.GetItemNotificationString(type), "the notification");
            Assert.Equal("x1", Get<Text>(Object.FindObjectOfType<IngameItemCount>(), "_text" + type).text);

            // 90 * 30 frames are 90 seconds at 30 fps. By then the master brings box 0 back with
            // its same type.
            Engine.Frames(90 * 30);
            Assert.Equal(new object[] { (short)0, (short)box.GetItemBoxType() }, rival.Wait("RPCRespawnItemBox"));
            Assert.False(box.IsRespornWait());
        }
    }

    [Fact]
    public void TheSafeZoneStopsFiringAndDamagePlaysItsMusicAndTurnsRedAfterAKill()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            Player other = rival.Spawned();
            Assert.True(me.IsOnSafetyZone());
            // While on the safety zone, the BGM source holds the safety clip, named by its
            // BGM_Type number.
            Assert.Equal("m_AudioClipBGM" + (int)SoundManager.BGM_Type.InGameSafety, Match.Music());
            MainGameInput.Instance.OnPushFireButton();
            Assert.Equal(4, Get<ISecureValue<int>>(me, "_currentAttackCount").Value);
            rival.Send(PlayerManager.Instance, "RPCSetDisableSafezone", rival.Actor);
            Vector3 from = me.transform.position + new Vector3(0f, 1f, 1.5f);
            // The rival's 900-damage shot starts 1.5 in front of the player, who is still in its
            // zone. After 10 frames the HP is untouched.
            rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)1, (short)ShotManager.eShotType.Normal, Rival.Pos(from, 180f), Rival.Pos(from, 180f), (short)900);
            Engine.Frames(10);
            Assert.Equal(1000, me.GetHP());

            Match.WalkTo(me, new Vector3(6f, 0f, -6f));
            Assert.False(me.IsOnSafetyZone());
            // Waits for the game's own leave-zone message, picked out by the player's id as the
            // first argument.
            rival.Wait("RPCSetDisableSafezone", a => (short)a[0] == me.GetPhotonPlayerID());
            Run(() => Get<Text>(IngameNotification.Instance, "_showText").text == "安全地帯から退出しました。", "the notice");
            Run(() => Match.Music() == "m_AudioClipBGM" + (int)SoundManager.BGM_Type.InGame, "the match music");

            // The rival fires from inside its safe zone: no damage.
            rival.Send(PlayerManager.Instance, "RPCSetEnableSafezone", rival.Actor);
            from = new Vector3(6f, 1f, -1f);
            rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)2, (short)ShotManager.eShotType.Normal, Rival.Pos(from, 180f), Rival.Pos(from, 180f), (short)900);
            rival.Wait("RPCDisableShot");
            Assert.Equal(1000, me.GetHP());

            // My kill turns my zone red: it is solid now.
            rival.Send(PlayerManager.Instance, "RPCDead", rival.Actor, me.GetPhotonPlayerID());
            Run(() => other.IsDead(), "the rival's death");
            Assert.True(Get<GameObject>(InGameScene.Instance, "_safezoneRed").activeSelf);
            Assert.False(Get<GameObject>(InGameScene.Instance, "_safezoneBlue").activeSelf);
            Match.WalkTo(me, new Vector3(6f, 0f, 0f));
            Match.Drag("_inputHandler", new Vector2(-1f, 0f));
            Engine.Frames(30);
            Match.Release("_inputHandler");
            // The red zone blocks the player: a one-second walk toward -x from x = 6 would reach x
            // = 2 at 4 a second, but it stops at about 4.5.
            Assert.InRange(me.transform.position.x, 4.49f, 4.6f);
            Assert.False(me.IsOnSafetyZone());
        }
    }

    [Fact]
    public void KillsAndDeathsCountOnBothClientsTheGameOverShowsTheKillerAndContinueRespawns()
    {
        Player me = Match.Create("arena");
        UserData mine = UserDataManager.GetCurrentUserData();
        using (var rival = new Rival("Mike", "mike1"))
        {
            Player other = rival.Spawned();
            Match.WalkTo(me, new Vector3(6f, 0f, -6f));
            rival.Send(PlayerManager.Instance, "RPCDead", rival.Actor, me.GetPhotonPlayerID());
            Run(() => other.IsDead(), "the rival's death");
            // Both players start at rate 1500. The kill moves 16 points: 1516 for the player, 1484
            // for the rival.
            Assert.Equal(new object[] { 1, (short)1516, (short)1484 }, new object[] { me.GetKillCount(), me.GetPlayerRate(), other.GetPlayerRate() });
            Assert.Contains("[" + me.GetPlayerNameAndLoginID() + "] が [Mike@mike1] を倒した！", Match.BottomInfo());
            Run(() => Get<Text>(IngameNotification.Instance, "_showText").text == "Mike@mike1 を倒した！", "the kill notice");
            // The game posts the result to the game server, which then holds one win and the new
            // 1516 rate.
            Run(() => World.GameServer.GetUser(mine.player_id).wincount == 1, "my win posted");
            Assert.Equal(1516, World.GameServer.GetUser(mine.player_id).rate);

            rival.Send(PlayerManager.Instance, "RPCRespawn", rival.Actor, Rival.Pos(new Vector3(6f, 0f, -1f)));
            rival.Send(PlayerManager.Instance, "RPCSetDisableSafezone", rival.Actor);
            Vector3 from = new Vector3(6f, 1f, -1f);
            // Two 900-damage shots: the first takes 1000 HP to 100, and the second kills. Each hit
            // is reported before the next is sent.
            for (short shot = 1; shot <= 2; shot++)
            {
                rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, shot, (short)ShotManager.eShotType.Normal, Rival.Pos(from, 180f), Rival.Pos(from, 180f), (short)900);
                rival.Wait("RPCSyncHPAndDamage");
            }
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), rival.Actor }, rival.Wait("RPCDead"));
            Assert.True(me.IsDead());
            // The death resets the player's kills to 0. Rates move from 1516 to 1500 for the
            // player and from 1484 to 1501 for the rival.
            Assert.Equal(new object[] { 0, 1, (short)1500, (short)1501 }, new object[] { me.GetKillCount(), other.GetKillCount(), me.GetPlayerRate(), other.GetPlayerRate() });
            Assert.Contains("[Mike@mike1] が [" + me.GetPlayerNameAndLoginID() + "] を倒した！", Match.BottomInfo());
            Engine.Frames(1);
            string ranking = Get<Text>(Object.FindObjectOfType<IngameRanking>(), "_text").text;
            // The ranking lists "#rank", spaces, the kill count with KILL, then name@id, one line
            // each. The killer is now first.
            Assert.StartsWith("#1     1KILL Mike@mike1\n#2     0KILL " + me.GetPlayerNameAndLoginID(), ranking);
            Run(() => World.GameServer.GetUser(mine.player_id).losecount == 1, "my loss posted");
            Assert.Equal(1500, World.GameServer.GetUser(mine.player_id).rate);

            GameOver gameOver = Get<GameOver>(InGameScene.Instance, "_gameOver");
            Run(() => gameOver.IsMainState() && gameOver.gameObject.activeSelf, "the game-over screen");
            Assert.Equal("Mike@mike1", Get<Text>(gameOver, "_playerName").text);
            Assert.True(Get<Text>(gameOver, "_taosareMashita").gameObject.activeSelf);
            Assert.False(Get<Text>(gameOver, "_jimetuShimasita").gameObject.activeSelf);
            Assert.Equal("最終記録 1位 1KILL", Get<Text>(gameOver, "_result").text);
            // A screenshot was saved for the game-over screen, and sharing sends its path along
            // with the message.
            Assert.True(System.IO.File.Exists(SimpleScreenShot.GetScreenShotPath()));
            gameOver.OnPushGameShare();
            Assert.Contains("1位 1KILLでゲームオーバー。", SWorker.SocialWorker.LastMessage);
            Assert.Equal(SimpleScreenShot.GetScreenShotPath(), SWorker.SocialWorker.LastImagePath);
            gameOver.OnPushCharacterImage();
            PopupPlayerInfo info = Play.WaitPopup<PopupPlayerInfo>();
            Assert.Equal("Mike@mike1", Get<Text>(info, "_textPlayerName").text);
            // Pressing the character image opens the killer's player info: rate 1501, 1 kill, 1
            // death.
            Assert.StartsWith("RATE 1501\nKILL 1\nDEAD 1", Get<Text>(info, "_textPlayerInfo").text);
            info.ButtonPushOK();

            Match.Continue(true);
            Assert.Equal(me.GetPhotonPlayerID(), rival.Wait("RPCRespawn")[0]);
            Assert.False(me.IsDead());
            Assert.Equal(1000, me.GetHP());
            // Continue(true) makes the one-in-three ad roll come up, yet as master this player is
            // shown no interstitial.
            Assert.Equal(0, AdMobManager.Instance.InterstitialsOpened); // the master sees none
            Assert.True(Get<GameObject>(InGameScene.Instance, "_safezoneBlue").activeSelf);
            Run(() => !gameOver.gameObject.activeSelf, "the game-over screen closed");
        }
    }

    [Fact]
    public void TheRankAtTheGameOverCountsThePlayersBeyondTheFiveListed()
    {
        Player me = Match.Create("arena");
        List<Rival> rivals = Enumerable.Range(1, 6).Select(i => new Rival("R" + i, "r" + i)).ToList();
        try
        {
            rivals.ForEach(r => r.Spawned());
            rivals[0].Send(PlayerManager.Instance, "RPCDead", rivals[0].Actor, me.GetPhotonPlayerID());
            Run(() => me.GetKillCount() == 1, "my kill, first place");
            foreach (Rival r in rivals.Skip(1))
                r.Send(PlayerManager.Instance, "RPCJoinSync", r.Actor, Rival.Pos(new Vector3(r.Actor, 0f, 6f)), (short)1500, (short)1000, (short)1000, 0, 0, 1f, 4f, (short)2, false);
            Run(() => rivals.Skip(1).All(r => r.Spawned().GetKillCount() == 2), "five rivals ahead with two kills");
            Engine.Frames(1);
            // The part of the ranking before "YOU" lists the leaders. With five players on 2
            // kills, the player's name is not among them.
            Assert.DoesNotContain(me.GetPlayerNameAndLoginID(), Get<Text>(Object.FindObjectOfType<IngameRanking>(), "_text").text.Split("YOU")[0]);

            // The victim (the player) comes first and the killer (rivals[1]) second, as in every
            // RPCDead.
            rivals[1].Send(PlayerManager.Instance, "RPCDead", me.GetPhotonPlayerID(), rivals[1].Actor);
            GameOver gameOver = Get<GameOver>(InGameScene.Instance, "_gameOver");
            Run(() => gameOver.IsMainState() && gameOver.gameObject.activeSelf, "the game-over screen");
            Assert.Equal("最終記録 2位 1KILL", Get<Text>(gameOver, "_result").text);
        }
        finally { rivals.ForEach(r => r.Dispose()); }
    }

    [Fact]
    public void AFallIsASelfDestructAndContinueShowsANonMasterAnAdOneTimeInThree()
    {
        // The rival creates the "cliff" room first, so the game joins it and is not the master.
        using (var rival = new Rival("Mike", "mike1", create: "cliff"))
        {
            Player me = Match.Join("cliff", -1);
            UserData mine = UserDataManager.GetCurrentUserData();
            Assert.False(PhotonNetwork.isMasterClient);
            Match.WalkTo(me, new Vector3(6f, 0f, -6f));
            // From (6, 0, -6) a steady push toward +x walks off the edge. The fall ends past x =
            // 20 and at or below y = -3.
            Match.Drag("_inputHandler", Vector2.right);
            Run(() => me.IsDead(), "the fall");
            Match.Release("_inputHandler");
            Assert.True(me.transform.position.x > 20f && me.transform.position.y <= -3f);
            // A fall is reported with -1 as the killer.
            Assert.Equal(new object[] { me.GetPhotonPlayerID(), (short)-1 }, rival.Wait("RPCDead"));
            Assert.Contains("[" + me.GetPlayerNameAndLoginID() + "] が自滅した！", Match.BottomInfo());
            // A self-destruct costs the same 16 rate points as a death: 1500 to 1484.
            Assert.Equal(1484, me.GetPlayerRate());
            Run(() => World.GameServer.GetUser(mine.player_id).losecount == 1, "my loss posted");

            GameOver gameOver = Get<GameOver>(InGameScene.Instance, "_gameOver");
            Run(() => gameOver.IsMainState() && gameOver.gameObject.activeSelf, "the game-over screen");
            Assert.True(Get<Text>(gameOver, "_jimetuShimasita").gameObject.activeSelf);
            Assert.False(Get<Text>(gameOver, "_playerName").gameObject.activeSelf);
            Assert.False(Get<GameObject>(gameOver, "_characterButton").activeSelf);
            Assert.Equal("最終記録 0KILL", Get<Text>(gameOver, "_result").text);

            Match.Continue(true);
            // A non-master that rolls the ad sees one interstitial before respawning.
            Assert.Equal(1, AdMobManager.Instance.InterstitialsOpened);
            Assert.Equal(me.GetPhotonPlayerID(), rival.Wait("RPCRespawn")[0]);
            Engine.Frames(5);
            // Five frames after continuing, the player stands back on the ground at height 0.
            Assert.Equal(0f, me.transform.position.y, 2);
        }
    }

    [Fact]
    public void ARateOverTheRoomsLimitSendsThePlayerOut()
    {
        // The rival creates the room with a rate limit of 1510.
        using (var rival = new Rival("Mike", "mike1", create: "capped", roomRate: 1510))
        {
            Player me = Match.Join("capped", 1510);
            rival.Send(PlayerManager.Instance, "RPCDead", rival.Actor, me.GetPhotonPlayerID());
            Play.WaitPopup<Popup>("レート制限をオーバーしたため、\nルームから退出しました。");
            // The kill lifts the rate from 1500 to 1516, over the 1510 limit, so the game pops the
            // notice and leaves the room.
            Assert.Equal(1516, me.GetPlayerRate());
            Run(() => Engine.CurrentScene == "room", "back in the room scene");
            // The rival's connection sees the player leave. Its second field is an int actor
            // number, compared as the game's short id.
            Assert.Equal(me.GetPhotonPlayerID(), (short)(int)rival.Conn.WaitFor("playerLeft")[1]);
        }
    }

    [Fact]
    public void ThePlayerListShowsTheRoomAndLeavingAsksFirstAndReachesTheOtherClient()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        using (var second = new Rival("Tora", "tora1"))
        {
            rival.Spawned();
            second.Spawned();
            InGameUI.Instance.OnPushShowUserList();
            PopupRoomPlayers list = Play.WaitPopup<PopupRoomPlayers>();
            // The rows follow the room's players in order: the game's own player, then the rivals
            // in join order.
            Assert.Equal(new[] { me.GetPlayerNameAndLoginID(), "Mike@mike1", "Tora@tora1" },
                Match.Rows(list).Select(n => Get<Text>(n, "_userNameText").text));
            list.ButtonPushOK();

            rival.Conn.LeaveRoom();
            // When a client leaves the Photon room, the game removes its player, leaving the
            // game's own player and the second rival.
            Run(() => InGameObjectManager.GetPlayerFromPhotonPlayerID(rival.Actor) == null, "the leaver removed");
            Assert.Contains("[Mike@mike1]が退出しました。", Match.BottomInfo());
            Assert.Equal(2, InGameObjectManager.GetPlayerCount());

            InGameUI.Instance.OnPushExitGame();
            Play.WaitPopup<Popup>("ルームから退出しますか？").ButtonPushNO();
            // NO keeps the game in the match: 30 frames later it is still in "inGame".
            Engine.Frames(30);
            Assert.Equal("inGame", Engine.CurrentScene);
            InGameUI.Instance.OnPushExitGame();
            Play.WaitPopup<Popup>("ルームから退出しますか？").ButtonPushYES();
            Run(() => Engine.CurrentScene == "room" && RoomScene.Instance.IsMainState(), "back in the lobby");
            // The second rival sees two departures in order, the first rival's and then the game
            // player's. The two WaitFor calls run left to right.
            Assert.Equal(new[] { rival.Actor, me.GetPhotonPlayerID() }, new[] { second.Conn.WaitFor("playerLeft")[1], second.Conn.WaitFor("playerLeft")[1] }.Select(a => (short)(int)a));
        }
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void WhatArrivesWhileTheMatchLoadsIsHeldUntilItIsUp()
    {
        using (var rival = new Rival("Mike", "mike1", create: "early"))
        {
            Match.Lobby();
            RoomScene.JoinRoomRequest("early", "", -1);
            // Reads the rival's messages until the game's arrival in the room shows up. The game
            // is still in the room scene at this point.
            Run(() => rival.Conn.TryReceive(out object[] m) && (string)m[0] == "playerJoined", "the game in the room");
            // What the rival's PlayerManager (the match scene's first PhotonView) sends a newcomer, while
            // the game is still in the room scene.
            rival.Conn.SendRpc(1, "RPCJoinSync", new object[] { rival.Actor, Rival.Pos(new Vector3(-6f, 0f, 6f)), (short)1500, (short)1000, (short)700, 0, 0, 1f, 4f, (short)0, false }, RpcTarget.Others);
            Assert.Equal("room", Engine.CurrentScene);
            Player other = rival.Spawned();
            // The sync sent before the match scene existed is applied once it is up: HP 700 and
            // the sent position.
            Run(() => other.GetHP() == 700, "the state sent while loading");
            Assert.Equal(new Vector3(-6f, 0f, 6f), other.transform.position);
        }
    }

    [Fact]
    public void AFallSoonAfterAHitCreditsTheHitterAndLaterItIsASelfDestruct()
    {
        Player me = Match.Create("arena");
        using (var rival = new Rival("Mike", "mike1"))
        {
            Player other = rival.Spawned();
            rival.Send(PlayerManager.Instance, "RPCSetDisableSafezone", rival.Actor);
            // Round 0 falls right after a 100-damage hit. Round 1 first waits 6 seconds, longer
            // than the 5 a hit is remembered.
            for (int round = 0; round < 2; round++)
            {
                Match.WalkTo(me, new Vector3(6f, 0f, -6f));
                Vector3 from = new Vector3(6f, 1f, -1f);
                rival.Send(PlayerManager.Instance, "RPCShoot", rival.Actor, (short)round, (short)ShotManager.eShotType.Normal, Rival.Pos(from, 180f), Rival.Pos(from, 180f), (short)100);
                rival.Wait("RPCSyncHPAndDamage");
                if (round == 1) Engine.Frames(6 * 30); // the hit is forgotten after 5 seconds
                MainGameInput.Instance.OnPushTurboButton();
                // With turbo held, a push toward +x runs the player off the edge.
                Match.Drag("_inputHandler", Vector2.right);
                Run(() => me.IsDead(), "the fall");
                Match.Release("_inputHandler");
                MainGameInput.Instance.OnReleaseTurboButton();
                // Round 0's fall credits the rival as killer. Round 1's is reported with -1
                // instead.
                Assert.Equal(round == 0 ? rival.Actor : (short)-1, rival.Wait("RPCDead")[1]);
                // The rival keeps one kill after both rounds, because the second fall credits no
                // one.
                Assert.Equal(1, other.GetKillCount());
                Run(() => Get<GameOver>(InGameScene.Instance, "_gameOver").IsMainState(), "the game-over screen");
                // Continue(false) makes the roll skip the ad before the next round.
                Match.Continue(false);
            }
        }
    }

    [Fact]
    public void ItemEffectsStopAtTheirCapsWhileLifeUpStillHeals()
    {
        Player me = Match.Create("arena");
        Match.WalkTo(me, new Vector3(6f, 0f, -6f));
        // Eleven pickups of each item type. The count stops at 10, yet the 11th item is still
        // taken off the ground, as the Run condition requires.
        foreach (ItemManager.eItemType type in new[] { ItemManager.eItemType.MoveSpeedUp, ItemManager.eItemType.LifeUp })
            for (int i = 1; i <= 11; i++)
            {
                ItemManager.SpawnItemRequest(type, me.transform.position);
                Run(() => me.GetItemCount(type) == System.Math.Min(i, 10) && !Object.FindObjectsOfType<BaseItem>().Any(), "pickup " + i);
            }
        // Ten speed-ups of 0.2 over the base 4 make 6.
        Assert.Equal(4f + 10 * 0.2f, me.GetMoveSpeed(), 3);
        // Ten life-ups of 150 over the base 1000 make 2500.
        Assert.Equal(1000 + 10 * 150, me.GetMaxHP());
        // The 11th life-up shows its usual notice plus a line saying the parameter is at its
        // maximum.
        Run(() => Get<Text>(IngameNotification.Instance, "_showText").text == ItemManager.GetItemNotificationString(ItemManager.eItemType.LifeUp) + "\n(パラメーターは最大値です)", "the capped notice");
        Assert.Equal("x10", Get<Text>(Object.FindObjectOfType<IngameItemCount>(), "_textMoveSpeedUp").text);
        // At the cap, a life-up still heals the player to full.
        Assert.Equal(me.GetMaxHP(), me.GetHP());
    }

    [Fact]
    public void ABoxBrokenOnAClientBreaksThereAtOnceWhileItsDropsAndReturnComeFromTheMaster()
    {
        using (var master = new Rival("Mike", "mike1", create: "boxes"))
        {
            Player me = Match.Join("boxes", -1);
            ItemBox box = ItemBoxManager.Instance.transform.GetChild(0).GetComponent<ItemBox>();
            // The non-master's client breaks the box itself and tells the master with
            // RPCBreakItemBoxForServer, but spawns no drops.
            master.Send(PlayerManager.Instance, "RPCShoot", master.Actor, (short)1, (short)ShotManager.eShotType.Normal, Rival.Pos(new Vector3(5f, 1f, 0.5f), 90f), Rival.Pos(new Vector3(5f, 0f, 0.5f), 90f), (short)900);
            Assert.Equal((short)0, master.Wait("RPCBreakItemBoxForServer")[0]);
            Assert.True(box.IsRespornWait());
            Assert.Empty(Object.FindObjectsOfType<BaseItem>()); // drops are the master's

            master.Send(ItemBoxManager.Instance, "RPCBreakItemBox", (short)0);
            // The master announces item 5, an AttackPowerUp at (8.5, 0, 0.5). The box stays broken
            // until the master brings it back.
            master.Send(ItemManager.Instance, "RPCRespawnItem", (short)5, (short)ItemManager.eItemType.AttackPowerUp, Rival.Pos(new Vector3(8.5f, 0f, 0.5f), -1f));
            Run(() => Object.FindObjectsOfType<BaseItem>().Length == 1, "the master's drop");
            Assert.True(box.IsRespornWait());
            master.Send(ItemBoxManager.Instance, "RPCRespawnItemBox", (short)0, (short)ItemBoxManager.eItemBoxType.Gold);
            Run(() => !box.IsRespornWait(), "the box back");
            Assert.Equal(ItemBoxManager.eItemBoxType.Gold, box.GetItemBoxType());
            // The box returns as the type the master sent. A Gold box has 2000 HP.
            Assert.Equal(2000, Get<IngameObject.BaseParam>(box, "_baseParam").HP.Value);
        }
    }
}

/// <summary>The match as the game's own client plays it.</summary>
public static class Match
{
    /// <summary>The rows of the player list popup, in order.</summary>
    public static PopupNode_RoomPlayers[] Rows(PopupRoomPlayers list)
    {
        // Reads the list's content parent and returns each child's row component, in child order.
        return Reflect.Get<Transform>(list, "_contentParent").Cast<Transform>().Select(n => n.GetComponent<PopupNode_RoomPlayers>()).ToArray();
    }

    /// <summary>Logs in a new id, creates a room from the lobby (RoomScene's create popup) and waits until
    /// the match scene has spawned the player.</summary>
    public static Player Create(string room)
    {
        Lobby().OnPushButtonCreateRoom();
        PopupCreateRoom popup = Play.WaitPopup<PopupCreateRoom>();
        Reflect.Get<InputField>(popup, "_roomNameInputField").text = room;
        popup.ButtonPushYES();
        // Match.Create returns the game's player once the match scene has spawned it. If that
        // takes more than 3000 frames, the test fails with the last log.
        return MyPlayer();
    }

    /// <summary>Logs in a new id and joins a room from the lobby (RoomScene's join request, as a room's row
    /// sends it), then waits for the player.</summary>
    public static Player Join(string room, int rate)
    {
        Lobby();
        RoomScene.JoinRoomRequest(room, "", rate);
        return MyPlayer();
    }

    /// <summary>A new id logged in, in the lobby.</summary>
    public static RoomScene Lobby() { return Play.EnterLobby("g" + System.Guid.NewGuid().ToString("N").Substring(0, 8)); }

    static Player MyPlayer()
    {
        Player me = null;
        // The player is assigned inside the condition, so it is set on the frame the wait ends.
        Assert.True(Engine.RunUntil(() => Engine.CurrentScene == "inGame" && (me = InGameObjectManager.GetMyPlayer()) != null, 3000),
            "no player in the match\n" + World.LastLog());
        return me;
    }

    /// <summary>Drags a stick ("_inputHandler" left, "_inputHandlerSub" right) fully toward dir.</summary>
    public static void Drag(string stick, Vector2 dir)
    {
        // The left stick is drawn on _stickBG and the right on _subStickBG. The drag is placed
        // relative to that background's position.
        GameObject bg = Reflect.Get<GameObject>(MainGameInput.Instance, stick == "_inputHandler" ? "_stickBG" : "_subStickBG");
        // The pointer goes a fixed 200 units from the stick's center along dir. dir is normalized,
        // so only its direction counts.
        Handler(stick).OnDrag(new PointerEventData { position = (Vector2)bg.transform.position + dir.normalized * 200f });
    }

    public static void Release(string stick) { Handler(stick).OnPointerUp(new PointerEventData()); }

    /// <summary>Walks with the left stick, along the camera, until the player stands there.</summary>
    public static void WalkTo(Player me, Vector3 to)
    {
        Assert.True(Engine.RunUntil(() =>
        {
            // The height is dropped, so only the ground distance decides arrival.
            Vector3 way = to - me.transform.position;
            way.y = 0f;
            // Stopping within 0.15 of the target releases the stick in the same frame.
            if (way.magnitude < 0.15f) { Release("_inputHandler"); return true; }
            // Projecting the ground offset onto the camera's right and front gives stick x and y.
            // For example, with the camera looking along +z, an offset of (0, 0, 3) becomes an
            // upward push.
            Drag("_inputHandler", new Vector2(Vector3.Dot(way, IngameCamera.Instance.GetRight()), Vector3.Dot(way, IngameCamera.Instance.GetFront())));
            return false;
        }, 900), "did not get to " + to);
        // After arrival, two more frames pass so the release takes effect. The whole walk may take
        // up to 900 frames.
        Engine.Frames(2);
    }

    /// <summary>Presses Continue on the game-over screen, the 1-in-3 interstitial roll coming up as asked.</summary>
    public static void Continue(bool rollsAnAd)
    {
        // OnPushContinue draws the respawn point (two Range(-3, 3)), then Range(0, 3) for the ad.
        Random.InitState(Enumerable.Range(1, 99).First(seed =>
        {
            Random.InitState(seed);
            Random.Range(-3, 3); Random.Range(-3, 3);
            return (Random.Range(0, 3) == 0) == rollsAnAd;
        }));
        InGameScene.Instance.OnPushContinue();
        Engine.Frames(2);
    }

    /// <summary>The clip the BGM source holds.</summary>
    public static string Music() { return Reflect.Get<AudioSource>(SoundManager.Instance, "m_cAudioSourceBGM").clip.name; }

    /// <summary>Where the camera stands from the player it follows.</summary>
    public static Vector3 CameraOffset(Player me) { return IngameCamera.Instance.transform.position - me.transform.position; }

    /// <summary>The numbers drawn now (DrawNumberSprite), read from their digits' sprites, with where they pop.</summary>
    public static List<(string text, Vector3 at)> Numbers()
    {
        // For each number sprite, its active NUM_ children are taken in descending order of their
        // index, so NUM_2 comes before NUM_1 and NUM_0. Each contributes its sprite's name with
        // "_numSprites" removed, and the pieces are joined into the text.
        return Object.FindObjectsOfType<DrawNumberSprite>().Select(d => (string.Concat(d.transform.Cast<Transform>()
            .Where(t => t.name.StartsWith("NUM_") && t.gameObject.activeSelf).OrderByDescending(t => int.Parse(t.name.Substring(4)))
            .Select(t => t.GetComponent<SpriteRenderer>().sprite.name.Replace("_numSprites", ""))), d.transform.position)).ToList();
    }

    static InputEventHandler Handler(string stick) { return Reflect.Get<InputEventHandler>(MainGameInput.Instance, stick); }

    public static string BottomInfo() { return Reflect.Get<Text>(IngameBottomInfo.Instance, "_showText").text; }
}

/// <summary>A second client without the engine: it joins the game's room and sends the RPCs a real
/// client's managers would, to the same scene PhotonViews.</summary>
public sealed class Rival : System.IDisposable
{
    /// <summary>
    /// The rival's own Photon connection, separate from the game's.
    /// </summary>
    public readonly PhotonConnection Conn = new PhotonConnection();
    /// <summary>
    /// The actor number the room assigned on join, kept as a short like the game's player ids.
    /// </summary>
    public readonly short Actor;
    /// <summary>
    /// Messages read from the connection that no Wait has consumed yet.
    /// </summary>
    readonly List<object[]> received = new List<object[]>();

    /// <summary>Joins the game's room, or creates the named one (with that rate limit, -1 for none) for the game to join.</summary>
    public Rival(string name, string id, short rate = 1500, int wins = 0, int losses = 0, string create = null, int roomRate = -1)
    {
        Assert.True(Conn.Connect());
        // The player properties the game reads: "l" login id, "n" name, "c" character, "r" rate,
        // "w" and "m" wins and losses. The first test sees "w" and "m" as kills and deaths.
        var me = new Hashtable { { "l", id }, { "n", name }, { "c", (short)1 }, { "r", rate }, { "w", wins }, { "m", losses } };
        if (create == null) Conn.JoinRoom(RoomScene.GetCurrentRoomName(), me);
        else Conn.CreateRoom(create, 16, new Hashtable { { "p", "" }, { "r", roomRate }, { "c", 1 } }, new[] { "p", "r", "c" }, me);
        object[] joined = Conn.WaitFor("joinedRoom");
        Assert.NotNull(joined);
        // The fourth field of "joinedRoom" holds the actor number as an int.
        Actor = (short)(int)joined[3];
    }

    /// <summary>This client's player as the game spawned it.</summary>
    public Player Spawned()
    {
        Player p = null;
        // The game may take up to 600 frames to spawn this client's player.
        Assert.True(Engine.RunUntil(() => (p = InGameObjectManager.GetPlayerFromPhotonPlayerID(Actor)) != null, 600), "the rival was not spawned");
        return p;
    }

    /// <summary>An RPC to the others, on the PhotonView of that manager.</summary>
    public void Send(Component manager, string method, params object[] args)
    {
        // The view id comes from the manager's _photonView, so the RPC lands on the same scene
        // object the game uses. It goes to the other clients only.
        Conn.SendRpc(Reflect.Get<PhotonView>(manager, "_photonView").viewID, method, args, RpcTarget.Others);
    }

    /// <summary>Runs frames until that RPC (with arguments that match) arrives; returns its arguments,
    /// dropping it and what came before.</summary>
    public object[] Wait(string method, System.Func<object[], bool> match = null)
    {
        int at = -1;
        Assert.True(Engine.RunUntil(() =>
        {
            while (Conn.TryReceive(out object[] m)) received.Add(m);
            // A message's [0] is its kind, [3] the RPC method name and [4] its argument array.
            return (at = received.FindIndex(m => (string)m[0] == "rpc" && (string)m[3] == method && (match == null || match((object[])m[4])))) >= 0;
        }, 600), "no " + method + " reached the rival\n" + World.LastLog());
        object[] args = (object[])received[at][4];
        // Everything up to and including the match is dropped, so a later Wait only sees newer
        // messages. For example, with [A, B, C] buffered and B matching, B's arguments are
        // returned and only C is left.
        received.RemoveRange(0, at + 1);
        return args;
    }

    /// <summary>
    /// Packs a position and angle into the serializer's 64-bit value, returned as the long the RPCs
    /// carry.
    /// </summary>
    public static long Pos(Vector3 p, float angle = 0f)
    {
        var s = new IngameObject.TransformParamSerializer();
        s.Serialize(p, angle);
        return s._data;
    }

    public static Vector3 At(object data)
    {
        var s = new IngameObject.TransformParamSerializer();
        // The boxed long argument is unboxed as long first and then converted to ulong for the
        // serializer.
        s.Serialize((ulong)(long)data);
        return s.GetPos();
    }

    public void Dispose() { Conn.Dispose(); }
}
