/*
 * Plays visual effects by effect type, reusing instances through one object pool per type.
 * SetEffect is the static entry point. It first asks GetEffectFromPool for a disabled instance.
 * When none is free, it instantiates the matching prefab and registers it with AddShotPool. It
 * then hands position and type to the instance's BaseEffect. The enum value indexes both
 * _effectPrefabs and _effectPool, so the prefab order in the inspector must follow eEffectType.
 */
using UnityEngine;

public class EffectManager : SingletonMonoBehaviour<EffectManager>
{
    [SerializeField]
    private GameObject[] _effectPrefabs;
    //エフェクトプール
    private GameObjectPool[] _effectPool = new GameObjectPool[(int)eEffectType.Max];

    //エフェクトの種類
    public enum eEffectType
    {
        Dead,
        Shot,
        ShotBreak,
        GetItem,
        BoxDamage,
        BoxBreak,
        RocketBreak,
        Max
    }

    //エフェクト設置
    public static void SetEffect(eEffectType type, Vector3 pos)
    {
        // Example: BoxBreak is 5, so the prefab comes from _effectPrefabs[5] and the instance is
        // pooled in _effectPool[5].
        int index = (int)type;
        if (EffectManager.Instance == null)
        {
            return;
        }
        //範囲外なら終了
        if (!Common.CheckArray(EffectManager.Instance._effectPrefabs, index))
        {
            return;
        }
        GameObject instance = EffectManager.Instance.GetEffectFromPool(type);
        if (instance == null)
        {
            instance = GameObject.Instantiate(EffectManager.Instance._effectPrefabs[index]);
            EffectManager.Instance.AddShotPool(type, instance);
        }
        BaseEffect effect = instance.GetComponent<BaseEffect>();
        if (effect)
        {
            effect.SetUp(pos, type);
        }
    }

    //エフェクトプールに追加
    public void AddShotPool(eEffectType type, GameObject obj)
    {
        int index = (int)type;
        if (!Common.CheckArray(_effectPool, index))
        {
            return;
        }

        GameObjectPool pool = _effectPool[index];
        if (pool != null)
        {
            pool.Add(obj);
        }
    }

    //エフェクトプールから非アクティブなオブジェクトを取得
    public GameObject GetEffectFromPool(eEffectType type)
    {
        int index = (int)type;
        if (!Common.CheckArray(_effectPool, index))
        {
            return null;
        }

        GameObjectPool pool = _effectPool[index];
        if (pool != null)
        {
            return pool.GetDisabledGameObject();
        }
        return null;
    }

    override protected void Awake()
    {
        base.Awake();

        //プール生成
        for (int i = 0; i < (int)eEffectType.Max; ++i)
        {
            // Every slot below Max gets a pool here, so GetEffectFromPool and AddShotPool find a
            // pool for any listed type once Awake has run.
            _effectPool[i] = new GameObjectPool();
        }
    }
    //開始時処理
    // Use this for initialization
    void Start ()
    {

    }
	
	//毎フレーム処理
	// Update is called once per frame
	void Update ()
    {
		
	}
}
