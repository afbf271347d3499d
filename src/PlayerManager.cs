/*
 * Keeps one Player object per room member on this client and carries per-player game events over
 * one PhotonView. Each static Request method packs a short player ID and its payload into an
 * object array and hands it to SendRPC, which drops the call without error when the singleton or
 * its PhotonView is missing. On each receiving client, the matching PunRPC handler looks the
 * Player up by that ID and forwards the payload. Start creates Players for everyone already in the
 * room, and the Photon connect and disconnect callbacks add or remove Players after that. When
 * someone joins, each client already present broadcasts its own player's full status.
 */
using UnityEngine;

/** @brief プレイヤーマネージャー */
public class PlayerManager : SingletonMonoBehaviour<PlayerManager>
{
    #region SerializeField
    /** @brief PhotonView */
    [SerializeField]
    private PhotonView _photonView = null;

    /** @brief プレイヤープレハブ */
    [SerializeField]
    private GameObject _playerPrefab;
    #endregion

    #region Transform
    /*************************************************
     トランスフォームRPC送信
     **************************************************/
    /** @brief トランスフォームRPC送信 */
    public static void RequestRPCUpdateTransform(short targetPhotonPlayerID, long param)
    {
        // Transform updates go to Others, so the sender never runs RPCUpdateTransform on itself;
        // every other request in this class targets All, so the sender's own handler runs too.
        SendRPC("RPCUpdateTransform", PhotonTargets.Others, new object[] { targetPhotonPlayerID, param });
    }

    /** @brief ステートRPC送信 */
    public static void RequestRPCChangeState(short targetPhotonPlayerID, short stateID, long data)
    {
        SendRPC("RPCChangeState", PhotonTargets.All, new object[] { targetPhotonPlayerID, stateID, data });
    }

    /** @brief 攻撃RPC射出 */
    public static void RequestRPCShoot(short targetPhotonPlayerID, short shotID, short shotType, long shotdata, long playerdata, short attackPower)
    {
        SendRPC("RPCShoot", PhotonTargets.All, new object[] { targetPhotonPlayerID, shotID, shotType, shotdata, playerdata, attackPower });
    }

    /** @brief ターボ開始RPC送信 */
    public static void RequestRPCSetEnableTurbo(short targetPhotonPlayerID)
    {
        SendRPC("RPCSetEnableTurbo", PhotonTargets.All, new object[] { targetPhotonPlayerID });
    }

    /** @brief ターボ終了RPC送信 */
    public static void RequestRPCSetDisableTurbo(short targetPhotonPlayerID)
    {
        SendRPC("RPCSetDisableTurbo", PhotonTargets.All, new object[] { targetPhotonPlayerID });
    }
    /*************************************************
     トランスフォームRPC送信
     **************************************************/

    /*************************************************
     死亡リスポーン
     **************************************************/
    /** @brief 死亡RPC送信 */
    public static void RequestRPCDead(short targetPhotonPlayerID, short killerPlayerID)
    {
        SendRPC("RPCDead", PhotonTargets.All, new object[] { targetPhotonPlayerID, killerPlayerID });
    }

    /** @brief リスポーン要求RPC送信 */
    public static void RequestRPCRespawn(short targetPhotonPlayerID, long data)
    {
        SendRPC("RPCRespawn", PhotonTargets.All, new object[] { targetPhotonPlayerID, data });
    }
    /*************************************************
     死亡リスポーン
     **************************************************/

    /*************************************************
     ジャンプ
   　**************************************************/
    /** @brief ジャンプ開始RPC送信 */
    public static void RequestRPCJump(short targetPhotonPlayerID)
    {
        SendRPC("RPCJump", PhotonTargets.All, new object[] { targetPhotonPlayerID });
    }

    /** @brief ジャンプ終了RPC送信 */
    public static void RequestRPCJumpEnd(short targetPhotonPlayerID, long param)
    {
        SendRPC("RPCJumpEnd", PhotonTargets.All, new object[] { targetPhotonPlayerID, param });
    }
    /*************************************************
     ジャンプ
   　**************************************************/

    /*************************************************
     ヘルス
     **************************************************/
    /** @brief 全ステータス情報送信 */
    public static void RequestRPCJoinSync(short targetPhotonPlayerID, long data, short rate, short maxHP, short hp, uint wincount, uint losecount, float lifeChargeRate, float moveSpeed, short killCount, bool isOnSafety)
    {
        // The win and lose counts are cast from uint to int here, and RPCJoinSync casts them back
        // to uint. The array must match that handler's parameter list in order and type, or the
        // call will not reach it.
        SendRPC("RPCJoinSync", PhotonTargets.All, new object[] { targetPhotonPlayerID, data, rate, maxHP, hp, (int)wincount, (int)losecount, lifeChargeRate, moveSpeed, killCount, isOnSafety });
    }

    /** @brief HP情報送信 */
    public static void RequestRPCSyncHP(short targetPhotonPlayerID, short maxHP, short hp)
    {
        SendRPC("RPCSyncHP", PhotonTargets.All, new object[] { targetPhotonPlayerID, maxHP, hp });
    }

    /** @brief ダメージとHP情報送信 */
    public static void RequestRPCSyncHPAndDamage(short targetPhotonPlayerID, short maxHP, short hp, short damage)
    {
        SendRPC("RPCSyncHPAndDamage", PhotonTargets.All, new object[] { targetPhotonPlayerID, maxHP, hp, damage });
    }
    /*************************************************
     ヘルス
     **************************************************/

    /*************************************************
     セーフゾーン
     **************************************************/
    /** @brief セーフゾーン有効開始RPC送信 */
    public static void RequestRPCSetEnableSafezone(short targetPhotonPlayerID)
    {
        SendRPC("RPCSetEnableSafezone", PhotonTargets.All, new object[] { targetPhotonPlayerID });
    }

    /** @brief セーフゾーン有効終了RPC送信 */
    public static void RequestRPCSetDisableSafezone(short targetPhotonPlayerID)
    {
        SendRPC("RPCSetDisableSafezone", PhotonTargets.All, new object[] { targetPhotonPlayerID });
    }
    /*************************************************
     セーフゾーン
     **************************************************/


    /** @brief RPC送信 */
    private static void SendRPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        // If the manager or its PhotonView does not exist yet, requests are silently lost rather
        // than queued, so callers get no sign that nothing was sent.
        if (SingletonMonoBehaviour<PlayerManager>.Instance == null)
        {
            return;
        }

        if (SingletonMonoBehaviour<PlayerManager>.Instance._photonView == null)
        {
            return;
        }

        // methodName must be the exact name of one of the PunRPC methods below, and the parameter
        // array must match that method's signature.
        SingletonMonoBehaviour<PlayerManager>.Instance._photonView.RPC(methodName, target, parameters);
    }
    #endregion

    #region PhotonSystem
    /** @brief プレイヤーが部屋に入ってきたときに呼ばれる。 */
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // Every client already in the room runs this callback, so each one creates the newcomer's
        // Player locally and also broadcasts its own player's status below.
        Player newPlayerObj = CreatePlayerFromPhotonPlayer(newPlayer);

        Player myPlayer = InGameObjectManager.GetMyPlayer();

        if (myPlayer)
        {
            long transformdata = myPlayer.GetLongTransformData();

            // GetKill and GetDead fill the wincount and losecount slots. Because the target is
            // All, clients that already hold this player's state apply the same values again.
            RequestRPCJoinSync(myPlayer.GetPhotonPlayerID(), transformdata, myPlayer.GetPlayerRate(), (short)myPlayer.GetMaxHP(), (short)myPlayer.GetHP(),
                myPlayer.GetKill(), myPlayer.GetDead(), myPlayer.GetLifeChargeRate(), myPlayer.GetMoveSpeed(), (short)myPlayer.GetKillCount(), myPlayer.IsOnSafetyZone());
        }

        if (newPlayerObj)
        {
            IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Info, "[" + newPlayerObj.GetPlayerNameAndLoginID() + "]が入場しました。");
        }
    }

    /** @brief プレイヤーが部屋から退出したときに呼ばれる */
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // When no Player exists for the leaving ID, nothing is removed and no message is shown.
        Player removeTarget = GetPlayerFromPhotonPlayerID(otherPlayer.ID);

        if (removeTarget)
        {
            // The Player is taken out of the registry first, so ID lookups stop finding it at
            // once. Unity's Destroy only takes effect at the end of the frame, so reading the name
            // afterwards still works.
            InGameObjectManager.RemovePlayer(removeTarget);
            Destroy(removeTarget.gameObject);

            IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Info, "[" + removeTarget.GetPlayerNameAndLoginID() + "]が退出しました。");
        }
    }

    /** @brief プレイヤーを強制退出させる */
    public void ForceRemovePlayer(short photonPlayerID)
    {
        // This acts on this client only: the local Player object is removed, and nothing is sent
        // over the network.
        Player removeTarget = GetPlayerFromPhotonPlayerID(photonPlayerID);

        if (removeTarget)
        {
            InGameObjectManager.RemovePlayer(removeTarget);
            Destroy(removeTarget.gameObject);

            IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Warning, "[" + removeTarget.GetPlayerNameAndLoginID() + "]を強制退出しました。");
        }
    }

    /** @brief PhotonPlayerからプレーヤーを生成・無い場合はnullを返す */
    private Player CreatePlayerFromPhotonPlayer(PhotonPlayer photonPlayer)
    {
        GameObject newPlayerObj = null;
        Player player = null;

        // The prefab is instantiated on every call, before the Player component is checked.
        newPlayerObj = (GameObject)Instantiate(_playerPrefab);

        player = newPlayerObj.GetComponent<Player>();

        if (player)
        {
            InGameObjectManager.AddPlayer(player);

            // The joining client's custom properties must hold strings under n and l, shorts under
            // r and c, and ints under w and m. The unboxing casts throw if a value was stored with
            // another type.
            player.SetPlayerData((short)photonPlayer.ID, (string)photonPlayer.CustomProperties["n"], (string)photonPlayer.CustomProperties["l"],
                (short)photonPlayer.CustomProperties["r"], (uint)((int)photonPlayer.CustomProperties["w"]), (uint)((int)photonPlayer.CustomProperties["m"]));

            player.SetCharacter((PlayerCharacter.eCharacterType)((short)photonPlayer.CustomProperties["c"]));

            // The badge is built from the same w and r values passed to SetPlayerData above.
            player.SetBadgeType((uint)((int)photonPlayer.CustomProperties["w"]), (short)photonPlayer.CustomProperties["r"]);

            // When PhotonNetwork.player is null, SetIsMine is skipped and the Player keeps its
            // default ownership flag.
            if(PhotonNetwork.player != null)
            {
                player.SetIsMine(photonPlayer == PhotonNetwork.player);
            }
        }

        return player;
    }

    /** @brief プレーヤーIDから、プレーヤーがいなければnullを返す */
    private Player GetPlayerFromPhotonPlayerID(int photonPlayerID)
    {
        // Returning null when InGameObjectManager is absent lets every RPC handler fall through
        // its null check instead of throwing.
        if (SingletonMonoBehaviour<InGameObjectManager>.Instance == null)
        {
            return null;
        }

        return InGameObjectManager.GetPlayerFromPhotonPlayerID(photonPlayerID);
    }
    #endregion

    #region BaseMonoBehavior
    /// <summary>
    /// Runs once and covers everyone listed at that moment, including the local player. Players who
    /// join later are created in OnPhotonPlayerConnected instead.
    /// </summary>
    void Start()
    {
        // リストを探索して生成
        PhotonPlayer[] list = PhotonNetwork.playerList;

        if (list != null)
        {
            for (int i = 0; i < list.Length; ++i)
            {
                if (list[i] == null)
                {
                    continue;
                }

                CreatePlayerFromPhotonPlayer(list[i]);
            }
        }
    }

    void Update()
    {
    }
    #endregion

    #region RPC
    /// <summary>
    /// Each handler below follows the same pattern: it resolves the short ID to a Player and
    /// forwards the payload. A message for an ID with no Player, because it was not yet created or
    /// was already removed, is dropped.
    /// </summary>
    [PunRPC]
    public void RPCUpdateTransform(short targetPhotonPlayerID, long param)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCUpdateTransform(param);
        }
    }

    [PunRPC]
    public void RPCChangeState(short targetPhotonPlayerID, short stateID, long data)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCChangeState(stateID, data);
        }
    }

    [PunRPC]
    public void RPCShoot(short targetPhotonPlayerID, short shotID, short shotType, long shotdata, long playerdata, short attackPower)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            // Unlike the other handlers, this one also passes the owner ID down to the Player.
            target.RPCShoot(targetPhotonPlayerID, shotID, shotType, shotdata, playerdata, attackPower);
        }
    }

    [PunRPC]
    public void RPCSetEnableTurbo(short targetPhotonPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSetEnableTurbo();
        }
    }

    [PunRPC]
    public void RPCSetDisableTurbo(short targetPhotonPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSetDisableTurbo();
        }
    }

    [PunRPC]
    public void RPCSetEnableSafezone(short targetPhotonPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSetEnableSafezone();
        }
    }

    [PunRPC]
    public void RPCSetDisableSafezone(short targetPhotonPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSetDisableSafezone();
        }
    }

    /// <summary>
    /// This is sent to All, so every client runs the same bookkeeping on its own copies of the
    /// rates and counts, without reconciling them.
    /// </summary>
    [PunRPC]
    public void RPCDead(short targetPhotonPlayerID, short killerPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);
        // A killer ID with no matching Player is treated as self-destruction in the branch below.
        Player killer = GetPlayerFromPhotonPlayerID(killerPlayerID);

        Player my = InGameObjectManager.GetMyPlayer();

        if (target == null)
        {
            return;
        }

        // 自分の死亡は必ず呼ばれる
        target.RPCDead();

        // 自分のカウントをカウントアップ
        target.AddDeadCount();

        // When no killer is found, the rate loss is computed from the target's own current rate.
        if (killer == null)
        {
            // killerが特定できない場合は自滅とする

            // 自分のレートから減算
            target.SubRateByMyPlaterDead(target.GetPlayerRate());

            // 死亡表記
            IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Kill, "["+target.GetPlayerNameAndLoginID()+"] が自滅した！");             
        }
        else
        {
            // The order matters here. The killer's gain uses the target's rate before it is
            // reduced, and the target's loss uses the killer's rate after it has already been
            // raised. Swapping these two calls changes both results.
            if (target && killer)
            {
                // キラー側のレートを加算
                killer.AddRateByOthePlayerKill(target.GetPlayerRate());

                // 自分のレートから減算
                target.SubRateByMyPlaterDead(killer.GetPlayerRate());

                // キラー側のキルカウントをカウントアップ
                killer.AddKillCount();

                // The kill notification appears only on the killer's own client, while the
                // bottom-info line appears on every client.
                if (my && my.GetPhotonPlayerID() == killerPlayerID)
                {
                    // 自分がキラーだったら
                    IngameNotification.AddNotification(target.GetPlayerNameAndLoginID() + " を倒した！");
                }

                // 死亡表記
                IngameBottomInfo.AddInfo(IngameBottomInfo.eInfoType.Kill, "[" + killer.GetPlayerNameAndLoginID() + "] が [" + target.GetPlayerNameAndLoginID() + "] を倒した！");
            }
        }
    }

    [PunRPC]
    public void RPCRespawn(short targetPhotonPlayerID, long data)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCRespawn(data);
        }       
    }

    [PunRPC]
    public void RPCJoinSync(short targetPhotonPlayerID, long data, short rate, short maxHP, short hp, int wincount, int losecount, float lifeChargeRate, float moveSpeed, short killCount, bool isOnSafety)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            // The int counts are cast back to uint, which restores the values that
            // RequestRPCJoinSync converted before sending.
            target.RPCJoinSync(data, rate, maxHP, hp, (uint)wincount, (uint)losecount, lifeChargeRate, moveSpeed, killCount, isOnSafety);
        }
    }

    [PunRPC]
    public void RPCSyncHP(short targetPhotonPlayerID, short maxHP, short hp)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSyncHP(maxHP, hp);
        }
    }

    [PunRPC]
    public void RPCSyncHPAndDamage(short targetPhotonPlayerID, short maxHP, short hp, short damage)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCSyncHPAndDamage(maxHP, hp, damage);
        }
    }


    [PunRPC]
    public void RPCJump(short targetPhotonPlayerID)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCJump();
        }
    }

    [PunRPC]
    public void RPCJumpEnd(short targetPhotonPlayerID, long param)
    {
        Player target = GetPlayerFromPhotonPlayerID(targetPhotonPlayerID);

        if (target)
        {
            target.RPCJumpEnd(param);
        }
    }


    #endregion
}
