/*
 * Keeps a fixed pool of item objects and keeps their spawning and pickup in step across a Photon
 * room. It also offers static lookups into a master table of item names, rarities and messages.
 * Only the master client takes slots from the pool: other clients send it spawn requests, and it
 * activates a slot and tells the others which slot, type and packed transform to show. Pickups are
 * broadcast to every client, and each one disables the slot and applies the effect. A joining
 * player gets all active items in one RPC, and the pool index serves as the item ID on every
 * client.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemManager : SingletonMonoBehaviour<ItemManager> {
    /// <summary>
    /// 出現できるアイテム総数
    /// </summary>
    private static readonly int t_maxItemNum = 96;

    /// <summary>
    /// 同期RPCによる有効化時間変更のみ用：ID指定のアイテム取得
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    protected BaseItem GetItemFromID(int id) {
        // The ID is an index into _listItem. It matches each item's ItemID as long as every prefab
        // copy had a BaseItem in Start.
        if (!Common.CheckList(_listItem, id)) return null;
        return _listItem[id];
    }

    #region 通信リクエスト送信
    /// <summary>
    /// アイテム出現要求
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="position"></param>
    /// <param name="angle"></param>
    public static void SpawnItemRequest(eItemType itemType, Vector3 position, float angle = -1.0f) {
        // Does nothing on any client when no manager instance exists.
        if (SingletonMonoBehaviour<ItemManager>.Instance == null) return;

        // The master spawns directly. Other clients only pack the position and angle into one long
        // with the shared serializer and send it, with the type as a short, to the master through
        // RPCSpawnRequest, which unpacks it and calls SpawnItem.
        if (PhotonNetwork.isMasterClient) {
            SpawnItem(itemType, position, angle);
        } else {
            //通信
            SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer.Serialize(position, angle);

            SingletonMonoBehaviour<ItemManager>.Instance._photonView.RPC(
                "RPCSpawnRequest", PhotonTargets.MasterClient,
                new object[] { (short)itemType, SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer._data }
            );
        }
    }

    /// <summary>
    /// アイテム取得要求
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="playerViewID"></param>
    public static void GetItemRequest(int itemID, int playerViewID) {
        // Sent to All, the caller included, so every client runs RPCGetItem and disables the same
        // slot.
        if (SingletonMonoBehaviour<ItemManager>.Instance == null) return;

        //通信
        SingletonMonoBehaviour<ItemManager>.Instance._photonView.RPC(
            "RPCGetItem", PhotonTargets.All,
            new object[] { (short)itemID, (short)playerViewID }
        );
    }
    #endregion


    #region 通信リクエスト
    /// <summary>
    /// アイテム出現リクエスト
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="position"></param>
    /// <param name="angle"></param>
    public static void SpawnItem(eItemType itemType, Vector3 position, float angle = -1.0f) {
        if (SingletonMonoBehaviour<ItemManager>.Instance == null) return;
        if (PhotonNetwork.isMasterClient) {
            //ホストはプールから未使用のアイテムを取得
            int itemID = SingletonMonoBehaviour<ItemManager>.Instance.GetItemIDFromPool();

            // The first inactive slot is taken. When all 96 are active, GetItemIDFromPool gives
            // -1, and a spawn happens only if GetItemFromID still returns a non-null item.
            BaseItem item = SingletonMonoBehaviour<ItemManager>.Instance.GetItemFromID(itemID);
            if ((bool)item) {
                // The host places the item at the position the serializer returns after Serialize
                // and Decrease, not at the raw argument. The serializer instance is shared, so
                // nothing may repack it between here and the RPC below, which sends its _data.
                SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer.Serialize(position, angle);
                SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer.Decrease(position, angle);

                item.Respawn(
                    itemType,
                    SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer.GetPos(),
                    angle
                );

                // Only Others receive the respawn because the host has already applied it locally.
                // The slot ID makes every client activate the same pool entry.
                if (SingletonMonoBehaviour<ItemManager>.Instance._photonView != null) {
                    SingletonMonoBehaviour<ItemManager>.Instance._photonView.RPC(
                        "RPCRespawnItem", PhotonTargets.Others,
                        new object[] { (short)itemID,
                           (short)itemType,
                          SingletonMonoBehaviour<ItemManager>.Instance._paramSerializer._data
                        }
                    );
                }
            }
        }
    }

    /// <summary>
    /// アイテム全体を要求された相手（同期要求側）に送信
    /// </summary>
    /// <param name="targetPlayer"></param>
    public void SyncItemAll(PhotonPlayer targetPlayer) {
        // Only items whose GameObject is active are sent, and inactive slots on the receiver are
        // left as they are. The result goes only to targetPlayer, as four parallel arrays of equal
        // length, which RPCSyncItem checks.
        List<BaseItem> activeList = new List<BaseItem>();

        //状態の取得 具体的には、アクティブ？
        foreach (BaseItem item in _listItem) {
            if (item == null) continue;

            //アイテムが動作中なら追加
            if (item.gameObject.activeSelf) {
                activeList.Add(item);
            }
        }

        //通信用バッファー確保
        short[] itemIDs = new short[activeList.Count];
        short[] itemTypes = new short[activeList.Count];
        // Disable timers are sent in a short as hundredths of a second. For example, 2.5 becomes
        // 250, and RPCSyncItem multiplies by 0.01 to get 2.5 back. Fractions below 0.01 are
        // truncated by the cast.
        short[] itemTimes = new short[activeList.Count];
        long[] itemTransforms = new long[activeList.Count];
        // The shared serializer is repacked for each item and its _data is copied out straight
        // away, so index i in all four arrays describes the same item.
        for (int i = 0; i < activeList.Count; ++i) {
            //現在のアイテム出現時のパラメーター
            _paramSerializer.Serialize(activeList[i].transform.position, activeList[i].JumpAngle);
            //通信データに格納
            itemIDs[i] = (short)activeList[i].ItemID;               //アイテムID
            itemTypes[i] = (short)activeList[i].GetItemType();      //アイテムタイプ
            itemTimes[i] = (short)(activeList[i].GetDisableTimer() * 100.0f);          //ディセーブル時間
            itemTransforms[i] = _paramSerializer._data;             //アイテム出現時のパラメーター
        }

        //送信 対象を指定
        _photonView.RPC("RPCSyncItem", targetPlayer, new object[] { itemIDs, itemTypes, itemTimes, itemTransforms });
    }
    #endregion

    /// <summary>
    /// Prefab copied into the pool in Start. Copies without a BaseItem are still deactivated but
    /// are left out of _listItem.
    /// </summary>
    [SerializeField]
    private GameObject _itemPrefab = null;

    /// <summary>
    /// PhotonView used to send every RPC in this class. SpawnItem checks it for null before
    /// sending, and the other senders use it directly.
    /// </summary>
    [SerializeField]
    private PhotonView _photonView = null;
    /// <summary>
    /// Item pool filled in Start. An item counts as free while its GameObject is inactive.
    /// </summary>
    private List<BaseItem> _listItem = new List<BaseItem>();

    /// <summary>
    /// コモンアイテムリスト
    /// </summary>
    private List<eItemType> _listCommonItem = new List<eItemType>();

    /// <summary>
    /// レアアイテムリスト
    /// </summary>
    private List<eItemType> _listRareItem = new List<eItemType>();

    /// <summary>
    /// 通信用アイテム出現トランスフォームパラメーター（暗号化キー）
    /// </summary>
    protected IngameObject.TransformParamSerializer _paramSerializer = new IngameObject.TransformParamSerializer();

    /// <summary>
    /// アイテム情報テーブル（マスタアイテム)
    /// </summary>
    protected static ItemInfo[] t_itemInfomations = new ItemInfo[]{
        new ItemInfo( "ライフアップ", ItemInfo.eRare.Common, "ライフ最大値増加アイテム ゲット！",10),
        new ItemInfo( "ライフ回復速度アップ", ItemInfo.eRare.Common, "ライフ回復速度増加アイテム ゲット！",10),
        new ItemInfo( "移動速度アップ", ItemInfo.eRare.Common, "移動速度増加アイテム ゲット！",10),
        new ItemInfo( "攻撃力アップ", ItemInfo.eRare.Common, "攻撃力増加アイテム ゲット！",10),
        new ItemInfo( "攻撃回数アップ", ItemInfo.eRare.Common, "攻撃回数増加アイテム ゲット！",10),
        new ItemInfo( "攻撃回復速度アップ", ItemInfo.eRare.Common, "攻撃回復速度増加アイテム ゲット！",10),
        new ItemInfo( "ターボ時間アップ", ItemInfo.eRare.Common, "ターボ時間増加アイテム ゲット！",10),
        new ItemInfo( "ターボ回復速度アップ", ItemInfo.eRare.Common, "ターボ回復速度増加アイテム ゲット！",10),
        
        new ItemInfo( "ロケットショット", ItemInfo.eRare.Rare, "EX攻撃 ロケットショット ゲット！",1),
        new ItemInfo( "ツインロケットショット", ItemInfo.eRare.Rare, "EX攻撃 ツインロケットショット ゲット！",1),
        new ItemInfo( "トリプルロケットショット", ItemInfo.eRare.Rare, "EX攻撃 トリプルロケットショット ゲット！",1),
        new ItemInfo( "レーザーショット", ItemInfo.eRare.Rare, "EX攻撃 レーザーショット ゲット！",1),
        new ItemInfo( "地雷ショット", ItemInfo.eRare.Rare, "EX攻撃 地雷ショット ゲット！",1),
        new ItemInfo( "ボムショット", ItemInfo.eRare.Rare, "EX攻撃 ボムショット ゲット！",1),
    };

    /// <summary>
    /// アイテムの型（エネミー、ギミックのように大雑把にしない）
    /// </summary>
    public enum eItemType {
        /// <summary>
        /// None (-1) and Max (14) fall outside the table's indices 0–13. Each type between them has
        /// exactly one table entry.
        /// </summary>
        None = -1,

        /// <summary>
        /// ライフアップ
        /// </summary>
        LifeUp,
        /// <summary>
        /// ライフ回復速度アップ
        /// </summary>
        LifeChargeUp,
        /// <summary>
        /// 移動速度アップ
        /// </summary>
        MoveSpeedUp,
        /// <summary>
        /// 攻撃力アップ
        /// </summary>
        AttackPowerUp,
        /// <summary>
        /// 攻撃回数アップ
        /// </summary>
        AttackCountUp,
        /// <summary>
        /// 攻撃回復速度アップ
        /// </summary>
        AttackChargeUp,
        /// <summary>
        /// ターボ時間アップ
        /// </summary>
        TurboTimeUp,
        /// <summary>
        /// ターボ回復速度アップ
        /// </summary>
        TurboChargeUp,

        /// <summary>
        /// EX攻撃 ロケットショット
        /// </summary>
        ExAttackRocket,
        /// <summary>
        /// EX攻撃 ツインロケットショット
        /// </summary>
        ExAttackTwinRocket,
        /// <summary>
        /// EX攻撃 トリプルロケットショット
        /// </summary>
        ExAttackTripleRocket,
        /// <summary>
        /// EX攻撃 レーザーショット
        /// </summary>
        ExAttackLaser,
        /// <summary>
        /// EX攻撃 地雷
        /// </summary>
        ExAttackMine,
        /// <summary>
        /// EX攻撃 ボム・ショット
        /// </summary>
        ExAttackBomb,

        Max,
    }

    /// <summary>
    /// 取得　アイテム情報
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static ItemInfo GetItemInfo(eItemType type) {
        // Any type, None and Max included, is cast straight to an index. Whatever
        // Common.CheckArray rejects yields null, which the getters below turn into fixed fallback
        // values.
        int _index = (int)type;
        if (!Common.CheckArray(t_itemInfomations, _index)) return null;
        return t_itemInfomations[_index];
    }

    /// <summary>
    /// 取得　アイテムの名前
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static string GetItemName(eItemType type) {
        ItemInfo item = GetItemInfo(type);
        // Unknown types yield a fixed fallback string instead of null.
        if (item == null) return "ぬるぽ";

        return item.Name;
    }

    /// <summary>
    /// 取得　アイテムレア度
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static ItemInfo.eRare GetItemRare(eItemType type) {
        ItemInfo item = GetItemInfo(type);
        // Unknown types count as Common.
        if (item == null) return ItemInfo.eRare.Common;

        return item.Rare;
    }

    /// <summary>
    /// アイテム取得時の効果説明の文字列取得
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static string GetItemNotificationString(eItemType type) {
        ItemInfo item = GetItemInfo(type);
        if (item == null) return "ぬるぽ";

        return item.NotificationStr;
    }

    /// <summary>
    /// 取得　アイテムの上限数
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static int GetItemMaxEffectNum(eItemType type) {
        ItemInfo item = GetItemInfo(type);
        // Unknown types report 0.
        if (item == null) return 0;

        return item.MaxEffectNum;
    }

    /// <summary>
    /// コモンアイテムリスト取得
    /// </summary>
    /// <returns></returns>
    public static List<eItemType> GetCommonItemList() {
        if (SingletonMonoBehaviour<ItemManager>.Instance == null) return null;

        // Returns the live list, not a copy, so a caller that modifies it changes what
        // GetRandomCommonItem picks from.
        return SingletonMonoBehaviour<ItemManager>.Instance._listCommonItem;
    }

    /// <summary>
    /// レアアイテムリスト取得
    /// </summary>
    /// <returns></returns>
    public static List<eItemType> GetRareItemList() {
        if (SingletonMonoBehaviour<ItemManager>.Instance == null) return null;

        return SingletonMonoBehaviour<ItemManager>.Instance._listRareItem;
    }

    /// <summary>
    /// ランダムにコモンアイテム取得
    /// </summary>
    /// <returns></returns>
    public static eItemType GetRandomCommonItem() {
        List<eItemType> _list = GetCommonItemList();
        if (_list == null) return eItemType.LifeUp;
        if (_list.Count == 0) return eItemType.LifeUp;

        // With int bounds, Random.Range excludes the upper bound, so with the eight common types
        // it picks index 0–7. With no manager or an empty list, LifeUp is returned instead.
        return _list[Random.Range(0, _list.Count)];
    }

    /// <summary>
    /// ランダムにレアアイテム取得
    /// </summary>
    /// <returns></returns>
    public static eItemType GetRandomRareItem() {
        List<eItemType> _list = GetRareItemList();
        if (_list == null) return eItemType.LifeUp;
        if (_list.Count == 0) return eItemType.LifeUp;

        // Same as the common pick, over the six rare types.
        return _list[Random.Range(0, _list.Count)];
    }

    /// <summary>
    /// プールから未使用のアイテムID取得
    /// </summary>
    /// <returns></returns>
    private int GetItemIDFromPool() {
        // Linear scan in ID order, so the lowest free ID is reused first.
        for (int i = 0; i < _listItem.Count; ++i) {
            if (_listItem[i] == null) continue;

            if (!_listItem[i].gameObject.activeSelf) return i;
        }
        return -1;
    }

    /// <summary>
    /// Awake
    /// 最初のタイミングでほしい
    /// </summary>
    protected override void Awake() {
        // Awake runs before any Start, so the rarity lists are filled before other objects ask for
        // random items during their own Start.
        base.Awake();
        //アイテム情報生成
        if (t_itemInfomations != null
            && _listCommonItem != null && _listRareItem != null) {
            for (int i = 0; i < t_itemInfomations.Length; ++i) {
                if (t_itemInfomations[i] != null) {
                    switch (t_itemInfomations[i].Rare) {
                        // Example: entry 8 is marked Rare, so (eItemType)8, which is
                        // ExAttackRocket, goes into _listRareItem.
                        case ItemInfo.eRare.Common: _listCommonItem.Add((eItemType)i); break;
                        case ItemInfo.eRare.Rare: _listRareItem.Add((eItemType)i); break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start() {
        GameObject obj = null;
        BaseItem itemInfo = null;
        if (_itemPrefab != null) {
            for (int i = 0; i < t_maxItemNum; ++i) {
                // Each copy is deactivated right after creation, so every slot starts free, and
                // its ItemID is the loop index i.
                obj = Instantiate(_itemPrefab);
                itemInfo = obj.GetComponent<BaseItem>();
                if (itemInfo != null) {
                    _listItem.Add(itemInfo);
                    itemInfo.ItemID = i;
                }
                obj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    void Update() {
    }

    /// <summary>
    /// 通信RPCにより実行
    /// アイテム有効無効切り替えにおける同期要求の返信用
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="itemType"></param>
    /// <param name="itemTime"></param>
    /// <param name="transfromParam"></param>
    public void RPCRespawnItemFromAllSync(short itemID, short itemType, float itemTime, long transfromParam) {
        // Not an RPC itself; RPCSyncItem calls it once per received item. The disable timer is set
        // after the respawn call for that item.
        BaseItem item = GetItemFromID(itemID);
        if (item) {
            RPCRespawnItem(itemID, itemType, transfromParam);
            item.SetDisableTimer(itemTime);
        }
    }

    /// <summary>
    /// 通信時、新規　プレイヤー受信
    /// </summary>
    /// <param name="newPlayer"></param>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        //ホストであれば同期データを要求してきたプレイヤーのみに送信
        if (PhotonNetwork.isMasterClient) {
            // Only the master answers, and only to the new player, so each player who joins
            // receives the current active items once.
            SingletonMonoBehaviour<ItemManager>.Instance.SyncItemAll(newPlayer);
        }
    }

    /// <summary>
    /// 通信　アイテム取得
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="getPlayerPhotonID">取った側のプレイヤーのID</param>
    [PunRPC]
    public void RPCGetItem(short itemID, short getPlayerPhotonID) {
        // アイテム情報取得
        BaseItem item = GetItemFromID(itemID);
        // Every client disables the slot first, whether or not a player is found, so the item
        // disappears everywhere.
        if (item) {
            // アイテム取得したから、アイテム動作無効
            item.SetDisableItem(true);

            Player player = InGameObjectManager.GetMyPlayer();
            if (player) {
                int playerID = player.GetPhotonPlayerID();
                // The second RPC value is compared with the local player's GetPhotonPlayerID().
                // When that ID is -1, the effect step is skipped.
                if (playerID == -1) return;

                //  自分が拾った場合
                if (playerID == getPlayerPhotonID) {
                    // Only the picker's own client runs BaseItem.ApplyItem, so the full effect is
                    // applied once.
                    BaseItem.ApplyItem(item.GetItemType(), player);
                }
                //  他者が拾った場合
                else {
                    player = InGameObjectManager.GetPlayerFromPhotonPlayerID(getPlayerPhotonID);
                    if (player) {
                        // Other clients mirror only LifeUp, MoveSpeedUp and LifeChargeUp onto the
                        // picker's Player object. Every other type changes nothing on their side.
                        switch (item.GetItemType()) {
                            case eItemType.LifeUp:          player.ApplyItemLifeUp(); break;
                            case eItemType.MoveSpeedUp:     player.ApplyItemMoveSpeedUp(); break;
                            case eItemType.LifeChargeUp:    player.ApplyItemLifeChargeUp(); break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// 通信　アイテム出現リクエスト
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="transfromParam"></param>
    [PunRPC]
    public void RPCSpawnRequest(short itemType, long transfromParam) {
        if (PhotonNetwork.isMasterClient) {
            // Non-master receivers ignore the request. The master unpacks the requester's long
            // back into a position and angle, then spawns through SpawnItem, which picks the slot
            // and broadcasts to the others.
            _paramSerializer.Serialize((ulong)transfromParam);
            SpawnItem((eItemType)itemType, _paramSerializer.GetPos(), _paramSerializer.GetAngle());
        }
    }

    /// <summary>
    /// 通信時、アイテム出現
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="itemType"></param>
    /// <param name="transfromParam"></param>
    [PunRPC]
    public void RPCRespawnItem(short itemID, short itemType, long transfromParam) {
        BaseItem item = GetItemFromID(itemID);
        if (item) {
            // The long is reinterpreted as ulong for the serializer. The slot ID sent by the
            // master selects the same pool entry on every client.
            _paramSerializer.Serialize((ulong)transfromParam);
            item.Respawn((eItemType)itemType, _paramSerializer.GetPos(), _paramSerializer.GetAngle());
        }
    }

    /// <summary>
    /// 送信されたアイテム全体の状態を受信して同期
    /// </summary>
    /// <param name="itemIDs"></param>
    /// <param name="itemTypes"></param>
    /// <param name="itemTimes"></param>
    /// <param name="itemTransforms"></param>
    [PunRPC]
    public void RPCSyncItem(short[] itemIDs, short[] itemTypes, short[] itemTimes, long[] itemTransforms) {
        // Any null array or any length mismatch drops the whole batch, so a partial sync is never
        // applied.
        if (itemIDs == null) return;
        if (itemTypes == null) return;
        if (itemTimes == null) return;
        if (itemTransforms == null) return;

        if (
            (itemTransforms.Length != itemTypes.Length) ||
            (itemTransforms.Length != itemTimes.Length) ||
            (itemTransforms.Length != itemIDs.Length)
        ) {
            return;
        }

        int i, length;
        length = itemIDs.Length;
        float itemTime = 0.0f;
        for (i = 0; i < length; ++i) {
            // Example: 250 becomes 2.5 seconds.
            itemTime = (float)(itemTimes[i] * 0.01f);
            RPCRespawnItemFromAllSync(itemIDs[i], itemTypes[i], itemTime, itemTransforms[i]);
        }
    }
}
