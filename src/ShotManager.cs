/*
 * Pools shot GameObjects by eShotType and finds live shots so they can be removed over the
 * network. SetShot reuses a disabled object from that type's pool, or instantiates the type's
 * prefab and adds it to the pool, then calls SetUp on its BaseShot. Prefabs are indexed by the
 * enum's integer value, so the order of _shotPrefabs must follow eShotType. Awake creates one pool
 * per type, and until then no object can be pooled or reused. SetForceDisableShot broadcasts
 * RPCDisableShot, and each client then finds the shot by owner ID, shot ID and type and ends it.
 */
using UnityEngine;

/** @brief ショットマネージャー */
public class ShotManager : SingletonMonoBehaviour<ShotManager>
{
    /** @brief ショット種別 */
    public enum eShotType : int
    {
        Normal = 0,
        Rocket,
        TwinRocket,
        TripleRocket,
        Laser,
        Mine,
        MineChildBomb,
        Bomb,
        BombChildBomb,

        /// <summary>
        /// Max is the number of shot types and sizes the pool array, so any new type must be added
        /// before it.
        /// </summary>
        Max
    };

    #region SerializeField
    /** @brief ショットプレハブ */
    [SerializeField]
    private GameObject[] _shotPrefabs = null;

    /** @brief PhotonView */
    [SerializeField]
    private PhotonView _photonView = null;
    #endregion

    #region Mine
    /** @brief プール */
    private GameObjectPool[] _shotPool = new GameObjectPool[(int)eShotType.Max];
    #endregion

    #region Public
    /** @brief ショット強制削除送信 */
    public static void SetForceDisableShot(int shotOwnerPhotonPlayerID, int shotID, eShotType type)
    {
        if (SingletonMonoBehaviour<ShotManager>.Instance == null)
        {
            return;
        }

        if (SingletonMonoBehaviour<ShotManager>.Instance._photonView != null)
        {
            // The IDs and the type are narrowed to short for sending, and values outside that
            // range wrap. For example, an owner ID of 40000 arrives as -25536 and would not match
            // the ID stored when the shot was set.
            SingletonMonoBehaviour<ShotManager>.Instance._photonView.RPC("RPCDisableShot", PhotonTargets.All,
                                                                                            (short)shotOwnerPhotonPlayerID, (short)shotID, (short)type);
        }
    }

    /** @brief ショットセット */
    public static void SetShot(short shotOwnerPhotonPlayerID, int shotID, eShotType type, Vector3 pos, Vector3 vec, short attackPower)
    {
        int typeInt = (int)type;

        if (SingletonMonoBehaviour<ShotManager>.Instance == null)
        {
            return;
        }

        if (!Common.CheckArray(SingletonMonoBehaviour<ShotManager>.Instance._shotPrefabs, typeInt))
        {
            return;
        }

        GameObject target = SingletonMonoBehaviour<ShotManager>.Instance.GetShotFromPool(type);

        // プールから有効なオブジェクトを取得できなかったら生成する
        if (target == null)
        {
            target = (GameObject)Instantiate(SingletonMonoBehaviour<ShotManager>.Instance._shotPrefabs[typeInt]);
            // Newly made objects are registered in the pool, so later calls can reuse them once
            // disabled and GetShotFromID can find them.
            SingletonMonoBehaviour<ShotManager>.Instance.AddShotPool(type, target);
        }

        BaseShot shot = target.GetComponent<BaseShot>();

        if (shot)
        {
            // The owner ID and shot ID given here are the pair that GetShotFromID later matches
            // on.
            shot.SetUp(pos, shotOwnerPhotonPlayerID, shotID, type, vec, attackPower);
        }
    }
    #endregion

    #region ShotPool
    /** @brief ショットプール追加 */
    public void AddShotPool(eShotType type, GameObject obj)
    {
        int typeInt = (int)type;

        if (!Common.CheckArray(_shotPool, typeInt))
        {
            return;
        }

        GameObjectPool pool = _shotPool[typeInt];

        if (pool != null)
        {
            pool.Add(obj);
        }
    }

    /** @brief プールからショットを取得、無い場合null */
    public GameObject GetShotFromPool(eShotType type)
    {
        int typeInt = (int)type;

        if (!Common.CheckArray(_shotPool, typeInt))
        {
            return null;
        }

        GameObjectPool pool = _shotPool[typeInt];

        if (pool != null)
        {
            return pool.GetDisabledGameObject();
        }

        return null;
    }

    /** @brief ショットを取得 */
    public BaseShot GetShotFromID(int viewID, int shotID, eShotType type)
    {
        int typeInt = (int)type;

        if (!Common.CheckArray(_shotPool, typeInt))
        {
            return null;
        }

        GameObjectPool pool = _shotPool[typeInt];

        if (pool != null)
        {
            BaseShot shot = null;

            // The scan walks every pooled object of this type, whether active or not, and returns
            // the first one whose owner and shot ID both match.
            foreach (GameObject target in pool.GetList())
            {
                if (target == null)
                {
                    continue;
                }

                shot = target.GetComponent<BaseShot>();

                if (shot && shot.GetShotPlayerViewID() == viewID && shot.GetShotID() == shotID)
                {
                    return shot;
                }
            }
        }

        return null;
    }

    /** @brief ターゲットプレイヤーの全ショットを削除する */
    public void DisableTargetPlayerShotAll(int viewID)
    {
        if (_shotPool == null)
        {
            return;
        }

        GameObjectPool pool = null;
        BaseShot shot = null;

        for (int i = 0; i < _shotPool.Length; ++i)
        {
            if (!Common.CheckArray(_shotPool, i))
            {
                continue;
            }

            pool = _shotPool[i];

            if (pool != null)
            {
                shot = null;

                foreach (GameObject target in pool.GetList())
                {
                    if (target == null)
                    {
                        continue;
                    }

                    shot = target.GetComponent<BaseShot>();

                    // Only shots that report IsPlayerDeadDisable are ended; the owner's other
                    // shots keep running.
                    if (shot && shot.GetShotPlayerViewID() == viewID && shot.IsPlayerDeadDisable())
                    {
                        shot.EndShot();
                    }
                }
            }
        }
    }
    #endregion

    #region MonoBehavior
    protected override void Awake()
    {
        base.Awake();

        // base.Awake runs first for the singleton setup. Then every slot gets an empty pool, since
        // the pool methods skip null slots and would otherwise never store or return anything.
        for (int i = 0; i < (int)eShotType.Max; ++i)
        {
            _shotPool[i] = new GameObjectPool();
        }
    }

    void Start()
    {
    }

    void Update()
    {
    }
    #endregion

    #region RPC
    [PunRPC]
    public void RPCDisableShot(short viewID, short shotID, short type)
    {
        eShotType eType = (eShotType)type;

        // The short IDs widen back to int for the lookup. A shot that was already reused or never
        // created here is not found, and nothing happens.
        BaseShot shot = GetShotFromID(viewID, shotID, eType);

        if (shot)
        {
            shot.EndShot();
        }
    }

    #endregion
}
