/*
 * Owns every item box in the scene and keeps their break and respawn state in step across a Photon
 * room, with the master client deciding. Awake collects the ItemBox children of _itemBoxParent,
 * numbers them by list position and, on the master, gives each a random type. Breaks and respawns
 * flow through BreakRequest and RespornRequest into the PunRPC methods. A player joining later
 * receives the live boxes' IDs and types through SyncItemBoxAll and RPCSyncItemBox.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemBoxManager : SingletonMonoBehaviour<ItemBoxManager>
{
    private List<ItemBox> _listItemBox = new List<ItemBox>();
    [SerializeField]
    private Transform _itemBoxParent;
    [SerializeField]
    private PhotonView _photonView;

    //アイテムボックスの種類
    public enum eItemBoxType
    {
        Normal,
        Iron,
        Gold,
        Max,
    }

    //アイテムボックス種類をランダムに取得
    public static eItemBoxType GetRandomItemBoxType(ItemBox.eBoxRespawnProbabilityType probabilityType)
    {
        // As shares: Normal gives 70% Normal, 28% Iron and 2% Gold; MiddleHigh gives 50/40/10 and
        // High gives 30/30/40. Example: random 0.85 gives Iron under Normal and MiddleHigh, but
        // Gold under High.
        float random = UnityEngine.Random.value;
        switch (probabilityType)
        {
            case ItemBox.eBoxRespawnProbabilityType.Normal:
                if (random < 0.7f)
                {
                    return eItemBoxType.Normal;
                }
                else if (random < 0.98f)
                {
                    return eItemBoxType.Iron;
                }
                else
                {
                    return eItemBoxType.Gold;
                }

            case ItemBox.eBoxRespawnProbabilityType.MiddleHigh:
                if (random < 0.5f)
                {
                    return eItemBoxType.Normal;
                }
                else if (random < 0.9f)
                {
                    return eItemBoxType.Iron;
                }
                else
                {
                    return eItemBoxType.Gold;
                }

            case ItemBox.eBoxRespawnProbabilityType.High:
                if (random < 0.3f)
                {
                    return eItemBoxType.Normal;
                }
                else if (random < 0.6f)
                {
                    return eItemBoxType.Iron;
                }
                else
                {
                    return eItemBoxType.Gold;
                }
        }
        return eItemBoxType.Normal;
    }

    //アイテムボックス破壊：ボックスの破壊はマスタークライアントによる更新のみを受け付けるため
    public static void BreakRequest(int id)
    {
        if(SingletonMonoBehaviour<ItemBoxManager>.Instance == null)
        {
            return;
        }
        //自身がマスターならサーバー側処理
        if (PhotonNetwork.isMasterClient)
        {
            // On the master the break runs immediately through the same method a remote request
            // reaches, so the IsRespornWait check and the broadcast apply alike.
            SingletonMonoBehaviour<ItemBoxManager>.Instance.RPCBreakItemBoxForServer((short)id);
        }
        else
        {
            //自分で撃破この時点ではクライアント側処理
            ItemBox item = SingletonMonoBehaviour<ItemBoxManager>.Instance.GetItemBoxFromID(id);
            if (item)
            {
                // A non-master breaks its own copy at once, without drops, since Break spawns
                // items only on the master. It then asks the master to confirm. The master's later
                // broadcast also reaches this client, but Break ignores a box no longer in Main.
                item.Break();
            }
            //サーバー側にも撃破命令出す
            if (SingletonMonoBehaviour<ItemBoxManager>.Instance._photonView != null)
            {
                SingletonMonoBehaviour<ItemBoxManager>.Instance._photonView.RPC("RPCBreakItemBoxForServer", PhotonTargets.MasterClient, (short)id);
            }
        }
    }

    //アイテムボックスリスポーン：リスポーンもマスタークライアントリクエストから
    public static void RespornRequest(int id)
    {
        if (SingletonMonoBehaviour<ItemBoxManager>.Instance == null)
        {
            return;
        }
        //リクエストはマスタークライアントしか行わない
        if (PhotonNetwork.isMasterClient)
        {
            //箱タイプ決定
            ItemBox box = SingletonMonoBehaviour<ItemBoxManager>.Instance.GetItemBoxFromID(id);
            eItemBoxType boxType = eItemBoxType.Normal;
            if (box)
            {
                // The master picks the type, respawns its own box and sends the same ID and type
                // to the others, both packed as short, so every client shows the same box.
                boxType = GetRandomItemBoxType(box.GetBoxRespawnProbabilityType());
                box.Respawn(boxType);
            }
            
            if (SingletonMonoBehaviour<ItemBoxManager>.Instance._photonView != null)
            {
                SingletonMonoBehaviour<ItemBoxManager>.Instance._photonView.RPC("RPCRespawnItemBox", PhotonTargets.Others, (short)id, (short)boxType);
            }
        }
    }

    //新規プレイヤー接続時同期用リストを作る
    public void SyncItemBoxAll(PhotonPlayer targetPlayer)
    {
        //リスポーン待機にない箱だけを交換用リストに登録してRPC送信予定
        List<ItemBox> sendList = new List<ItemBox>();
        foreach (ItemBox box in _listItemBox)
        {
            if(box == null)
            {
                continue;
            }
            // Boxes waiting to respawn are left out. RPCSyncItemBox puts every box into
            // RespornWait before respawning the listed ones, so omitted boxes end up hidden on the
            // newcomer.
            if (!box.IsRespornWait())
            {
                sendList.Add(box);
            }
        }
        //箱ID型に詰め替え
        short[] sendBoxIDs = new short[sendList.Count];
        short[] sendItemBoxTypes = new short[sendList.Count];
        for(int i = 0; i < sendList.Count; i++)
        {
            sendBoxIDs[i] = (short)sendList[i].ItemBoxID;
            sendItemBoxTypes[i] = (short)sendList[i].GetItemBoxType();
        }
        //マスターから送信
        _photonView.RPC("RPCSyncItemBox", targetPlayer, sendBoxIDs, sendItemBoxTypes);
    }

    //IDから箱を取得
    protected ItemBox GetItemBoxFromID(int id)
    {
        // The ID is the box's list position (given in Awake), used as the list index directly.
        if(!Common.CheckList(_listItemBox, id))
        {
            // Null for an ID outside the list; every caller checks for null before using the box.
            return null;
        }
        return _listItemBox[id];
    }

    //すべての箱が無効
    protected void DisableItemBoxAll()
    {
        foreach(var box in _listItemBox)
        {
            if (box == null)
            {
                continue;
            }
            box.SetRespawnWait();
        }
    }

    override protected void Awake()
    {
        base.Awake();

        if(_itemBoxParent && _listItemBox != null)
        {
            ItemBox box = null;
            Transform child = null;
            for (int i=0; i < _itemBoxParent.childCount; ++i)
            {
                child = _itemBoxParent.GetChild(i);
                if(child == null)
                {
                    continue;
                }
                box = child.GetComponent<ItemBox>();
                if (box)
                {
                    _listItemBox.Add(box);
                    // The ID is the list position, which lookups by ID index.
                    box.ItemBoxID = _listItemBox.Count - 1;
                    // Only the master rolls types here. Other clients receive the types later
                    // through RPCSyncItemBox and have not called Respawn on their boxes before
                    // that.
                    if(PhotonNetwork.isMasterClient)
                    {
                        box.Respawn(GetRandomItemBoxType(box.GetBoxRespawnProbabilityType()));
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        //マスタークライアントだったら、新規入場者に同期を取るようにRPC
        if(PhotonNetwork.isMasterClient)
        {
            // Only the master answers a newcomer, so the snapshot reflects the state the master
            // decided.
            SingletonMonoBehaviour<ItemBoxManager>.Instance.SyncItemBoxAll(newPlayer);
        }
    }

    //アイテムボックス破壊：マスタークライアントで受けて全プレイヤーに通知
    [PunRPC]
    public void RPCBreakItemBoxForServer(short id)
    {
        // Runs on the master, whether called directly or through an RPC from a client. The
        // IsRespornWait check drops repeated requests: two clients breaking the same box at nearly
        // the same time yield one break and one drop roll.
        ItemBox box = GetItemBoxFromID(id);
        //リスポーン待機にないならブロードキャスト送信
        if (box && !box.IsRespornWait())
        {
            //サーバー側で壊す
            RPCBreakItemBox(id);
            //全プレイヤーに送信
            SingletonMonoBehaviour<ItemBoxManager>.Instance._photonView.RPC("RPCBreakItemBox", PhotonTargets.Others, id);
        }
    }

    //サーバー命令を受けて対象アイテムボックスの破壊
    [PunRPC]
    public void RPCBreakItemBox(short id)
    {
        ItemBox box = GetItemBoxFromID(id);
        if (box)
        {
            box.Break();
        }
    }

    //SERVER送信：サーバー側が決定したBoxタイプを受けてリスポーン処理
    [PunRPC]
    public void RPCRespawnItemBox(short id, short boxType)
    {
        ItemBox box = GetItemBoxFromID(id);
        if (box)
        {
            box.Respawn((eItemBoxType)boxType);
        }
    }

    //Box同期リスト（新規参加者ように）
    [PunRPC]
    public void RPCSyncItemBox(short[] itemBoxIDs, short[] itemBoxTypes)
    {
        //サーバーから詰められた値が受信できなかった場合終了
        if(itemBoxIDs == null)
        {
            return;
        }
        if(itemBoxTypes == null)
        {
            return;
        }
        // Arrays of different length are rejected, so each ID pairs with exactly one type.
        if(itemBoxIDs.Length != itemBoxTypes.Length)
        {
            return;
        }
        //全箱を一旦削除
        DisableItemBoxAll();

        //送信されてきている箱情報に沿って表示
        for(int i = itemBoxIDs.Length, j = 0; j < i; j++)
        {
            // Each pair is applied locally through RPCRespawnItemBox; an ID outside the local list
            // is skipped by the lookup.
            RPCRespawnItemBox(itemBoxIDs[j], itemBoxTypes[j]);
        }
    }
}
