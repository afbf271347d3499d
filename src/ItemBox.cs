/*
 * Runs one breakable item box in a networked room. In Main, a freshly spawned box plays a grow-in
 * animation. In RespornWait it is hidden and non-colliding until the master client, once the state
 * timer reaches _respawnTime, asks ItemBoxManager for a respawn. OnDamage lowers HP and, on death,
 * routes a break through ItemBoxManager. Break then rolls and spawns drops on the master only,
 * plays the break effect and returns the box to RespornWait. The box type picks the visible mesh,
 * the HP and the drop table.
 */
using UnityEngine;

public class ItemBox : IngameObject
{
    [SerializeField]
    private GameObject _meshParent;

    [SerializeField]
    private GameObject[] _meshes;

    [SerializeField]
    private eBoxRespawnProbabilityType _boxRespawnProbabilityType;

    private ItemBoxManager.eItemBoxType _boxType;

    [SerializeField]
    private float _respawnTime = 90f;

    private StateMachine<eState> _state = new StateMachine<eState>();
    /// <summary>
    /// Reused on every Break: reset to None, then filled with up to three rolled drops.
    /// </summary>
    private ItemManager.eItemType[] _appearItems = new ItemManager.eItemType[3];

    private int _boxID = -1;
    public int ItemBoxID { get { return _boxID; } set { _boxID = value; } }

    //箱の種類によって出現確率を変える
    public enum eBoxRespawnProbabilityType
    {
        Normal,
        MiddleHigh,
        High,
    }

    public enum eState
    {
        Main,
        RespornWait,
    }

    public eBoxRespawnProbabilityType GetBoxRespawnProbabilityType()
    {
        return _boxRespawnProbabilityType;
    }

    public bool IsRespornWait()
    {
        return _state.CurrentState == eState.RespornWait;
    }

    /// <summary>
    /// Normal or any unlisted type gets 1 HP, so any positive hit breaks it; Iron takes 1000 and
    /// Gold 2000.
    /// </summary>
    protected int GetMaxHPFromType(ItemBoxManager.eItemBoxType type)
    {
        switch (type)
        {
            default:
            case ItemBoxManager.eItemBoxType.Normal:
                return 1;

            case ItemBoxManager.eItemBoxType.Iron:
                return 1000;

            case ItemBoxManager.eItemBoxType.Gold:
                return 2000;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Unity runs Start after the Awake calls of objects loaded with the scene, so on the
        // master the type chosen in ItemBoxManager.Awake is already set here.
        _baseParam.MaxHP.Value = GetMaxHPFromType(_boxType);
        _baseParam.HP.Value = _baseParam.MaxHP.Value;
    }

    protected override void Update()
    {
        base.Update();

        switch (_state.CurrentState)
        {
            case eState.Main:
                UpdateMainState();
                break;

            case eState.RespornWait:
                _state.UpdateStateTimer(-1f);
                //リスポーンまで時間が来たらリスポーン依頼
                if (PhotonNetwork.isMasterClient && _state.StateTimer >= _respawnTime)
                {
                    // Repeats every frame until Respawn switches this box back to Main. Only the
                    // master makes the request; other clients wait for the respawn RPC.
                    ItemBoxManager.RespornRequest(_boxID);
                }
                break;
        }
    }

    private void UpdateMainState()
    {
        switch (_state.CurrentStep)
        {
            case 0:
                if (_meshParent)
                {
                    Vector3 baseScale = _meshParent.transform.localScale;
                    _state.UpdateStateTimer(-1f);

                    // Grow-in animation: the timer is clamped to 1, and val = 1 - timer drives the
                    // offset and spin. Example: timer 0.25 gives val 0.75, position (0.375, 1.5,
                    // 0.375), Y rotation 270 and scale 0.25. At timer 1 the offset and rotation
                    // reach zero and the scale reaches full, then the step advances and the
                    // animation stops.
                    float timer = _state.StateTimer;
                    if (timer > 1f)
                    {
                        timer = 1f;
                    }

                    float val = 1f - timer;
                    //位置と回転
                    Vector3 pos = Vector3.zero;
                    Vector3 rot = Vector3.zero;
                    Vector3 scale = Vector3.one;

                    pos = new Vector3(0.5f * val, 2f * val, 0.5f * val);
                    rot = new Vector3(0f, 360f * val, 0f);

                    scale = new Vector3(timer, timer, timer);

                    _meshParent.transform.localPosition = pos;
                    _meshParent.transform.localEulerAngles = rot;
                    _meshParent.transform.localScale = scale;

                    if (timer >= 1f)
                    {
                        _state.NextStep();
                    }
                }
                break;

            default:
                break;
        }
    }

    //エフェクトの再生位置を取得
    protected Vector3 GetEffectPos()
    {
        // Adds half of the box's local scale to _position on each axis; a scale of (2, 2, 2) moves
        // the point by (1, 1, 1).
        Vector3 pos = _position;
        Vector3 scale = base.transform.localScale;
        pos.x += 0.5f * scale.x;
        pos.y += 0.5f * scale.y;
        pos.z += 0.5f * scale.z;
        return pos;
    }

    public ItemBoxManager.eItemBoxType GetItemBoxType()
    {
        return _boxType;
    }

    //箱メッシュを非表示に（リスポーン以外では空のオブジェクトになるため）
    public void HideBoxMeshes()
    {
        if (_meshes == null)
        {
            return;
        }
        //箱をすべて非アクティブ
        foreach(var mesh in _meshes)
        {
            if (mesh == null)
            {
                continue;
            }
            mesh.SetActive(false);
        }
    }

    public void SetBoxType(ItemBoxManager.eItemBoxType type)
    {
        _boxType = type;
        int index = (int)type;
        // _boxType is stored even when no mesh exists at that index; in that case the visible
        // meshes are left unchanged.
        if (!Common.CheckArray(_meshes, index))
        {
            return;
        }
        //箱をすべて非アクティブに
        HideBoxMeshes();
        //該当箱をアクティブに
        _meshes[index].SetActive(true);
    }

    public void SetRespawnWait()
    {
        HideBoxMeshes();
        // Entering RespornWait makes OnDamage and SyncItemBoxAll skip this box, and makes Break
        // return early.
        SetEnableCollisionAll(false);
        _state.ChangeState(eState.RespornWait);
    }

    public void Respawn(ItemBoxManager.eItemBoxType boxType)
    {
        SetBoxType(boxType);
        _baseParam.MaxHP.Value = GetMaxHPFromType(boxType);
        _baseParam.HP.Value = _baseParam.MaxHP.Value;
        SetEnableCollisionAll(true);

        if (_meshParent)
        {
            // Starting from zero scale keeps the box invisible until the Main state update applies
            // the animated scale.
            _meshParent.transform.localScale = Vector3.zero;
        }

        _state.ChangeState(eState.Main);
    }

    public void Break()
    {
        // Stops a second break: a client that already broke the box locally ignores the later
        // broadcast for it.
        if (_state.CurrentState != eState.Main)
        {
            return;
        }

        if (PhotonNetwork.isMasterClient)
        {            //出現するアイテムタイプを決める
            //0番目は箱タイプによって確率が変わる
            //1番目以降は箱が鉄以上のものなら
            Vector3 itemPos = _position;
            // Drops use the box's x and z midpoint but its base height, unlike GetEffectPos, which
            // also lifts y.
            Vector3 scale = base.transform.localScale;
            itemPos.x += 0.5f * scale.x;
            itemPos.z += 0.5f * scale.z;

            int temNum = 1;
            for(int i = 0; i < _appearItems.Length; i++)
            {
                _appearItems[i] = ItemManager.eItemType.None;
            }
            switch(_boxType)
            {
                case ItemBoxManager.eItemBoxType.Gold:
                    // Gold rolls its own table once and the Iron table twice. Iron rolls twice,
                    // and Normal rolls once and may yield None.
                    _appearItems[0] = GetRandomItemTypeFromBoxType(_boxType);
                    _appearItems[1] = GetRandomItemTypeFromBoxType(ItemBoxManager.eItemBoxType.Iron);
                    _appearItems[2] = GetRandomItemTypeFromBoxType(ItemBoxManager.eItemBoxType.Iron);
                    temNum = 3;
                    break;

                case ItemBoxManager.eItemBoxType.Iron:
                    _appearItems[0] = GetRandomItemTypeFromBoxType(_boxType);
                    _appearItems[1] = GetRandomItemTypeFromBoxType(ItemBoxManager.eItemBoxType.Iron);
                    temNum = 2;
                    break;

                default:
                case ItemBoxManager.eItemBoxType.Normal:
                    _appearItems[0] = GetRandomItemTypeFromBoxType(_boxType);
                    temNum = 1;
                    break;
            }

            float degree = 0f;
            if(temNum == 1)
            {
                degree = -1f;
            }
            // Drops are placed on a unit circle stepping by PI / count radians, shifted by -0.5 on
            // x and z; only non-None entries use up an angle. Example for Gold: angles 0, PI/3 and
            // 2PI/3 give offsets (-0.5, 0, 0.5), about (0.37, 0, 0) and about (0.37, 0, -1). A
            // single drop skips the offset and lands on itemPos.
            float baseDegree = Mathf.PI / temNum;

            Vector3 add = Vector3.zero;
            for (int i = 0; i < _appearItems.Length; i++)
            {
                if (_appearItems[i] != ItemManager.eItemType.None)
                {
                    //center中心にするので少し補正
                    add = new Vector3(Mathf.Sin(degree) - 0.5f, 0f, Mathf.Cos(degree) - 0.5f);
                    if (temNum == 1)
                    {
                        ItemManager.SpawnItemRequest(_appearItems[i], itemPos);
                    }
                    else
                    {
                        ItemManager.SpawnItemRequest(_appearItems[i], itemPos + add);
                    }
                    degree += baseDegree;
                }
            }
        }

        //壊れたエフェクト表示
        EffectManager.SetEffect(EffectManager.eEffectType.BoxBreak, GetEffectPos());

        //自身をリスポーン待機に
        SetRespawnWait();
    }

    //ダメージ処理
    public override void OnDamage(short attackerPhotonPlayerID, int damage)
    {
        // The base call runs even for a box in RespornWait; only the HP change, effect and sound
        // below are skipped.
        base.OnDamage(attackerPhotonPlayerID, damage);

        //既に壊れたものならダメージは与えられない
        if(IsRespornWait())
        {
            return;
        }

        //ダメージを与える        
        _baseParam.HP.Value -= damage;

        //エフェクト
        EffectManager.SetEffect(EffectManager.eEffectType.BoxDamage, GetEffectPos());

        if (_baseParam.IsDeadHP())
        {
            //SE再生
            IngameCamera.PlaySEConsiderCameraDistance(SoundManager.SE_Type.BoxBreak, _position);
            // The break is requested rather than applied here; BreakRequest decides how the local
            // client and the master apply it.
            ItemBoxManager.BreakRequest(_boxID);
        }
        else
        {
            //SE再生
            IngameCamera.PlaySEConsiderCameraDistance(SoundManager.SE_Type.BoxHit, _position);
        }
    }

    //ボックスタイプごとにランダムアイテム生成
    protected ItemManager.eItemType GetRandomItemTypeFromBoxType(ItemBoxManager.eItemBoxType boxType)
    {
        //ランダムにアイテム取得
        float random = UnityEngine.Random.value;

        // LifeUp stands as the result only for a box type not handled below. Normal gives rare up
        // to 0.01, None up to 0.25 and common above that, so about 1%, 24% and 75%. Iron gives 3%
        // rare and Gold 50% rare.
        ItemManager.eItemType itemType = ItemManager.eItemType.LifeUp;
        switch (boxType)
        {
            case ItemBoxManager.eItemBoxType.Normal:
                if (random <= 0.01f)
                {
                    itemType = ItemManager.GetRandomRareItem();
                }
                else if (random <= 0.25f)
                {
                    itemType = ItemManager.eItemType.None;
                }
                else
                {
                    itemType = ItemManager.GetRandomCommonItem();
                }
                break;

            case ItemBoxManager.eItemBoxType.Iron:
                if (random <= 0.03f)
                {
                    itemType = ItemManager.GetRandomRareItem();
                }
                else
                {
                    itemType = ItemManager.GetRandomCommonItem();
                }
                break;

            case ItemBoxManager.eItemBoxType.Gold:
                if (random <= 0.5f)
                {
                    itemType = ItemManager.GetRandomRareItem();
                }
                else
                {
                    itemType = ItemManager.GetRandomCommonItem();
                }
                break;
        }
        return itemType;
    }
}
