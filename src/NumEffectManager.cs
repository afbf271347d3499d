/*
 * Spawns DrawNumberSprite effects for one of three number types, each with its own prefab and
 * GameObjectPool. Set picks the pool by type and asks it through GetDisabledGameObject for an
 * object to reuse. If the pool returns none, Set instantiates the prefab and adds it to the pool.
 * It then scales the object, places it at the target's position plus an offset, and starts the
 * number. DrawNumberSprite deactivates its own object when its fade ends.
 */
using UnityEngine;

/// <summary>
/// 数字演出マネージャ
/// </summary>
public class NumEffectManager : SingletonMonoBehaviour<NumEffectManager>
{
	/// <summary>
	/// 数字タイプ
	/// </summary>
	public enum eNumType
	{
		CommonRed	= 0,//赤
		CommonBlue	= 1,//青
		Combo 		= 2,
		Max			= 3,
	};

	//数字プレハブ
	[SerializeField]
	GameObject[] _numPrefabs			= null;

	//ソートに使うカウンター
	protected int _sortCount			= 0;

	//数字実体プール
	protected GameObjectPool[] _numPool	= new GameObjectPool[(int)eNumType.Max];


	//-------------------
	//	関数
	//-------------------
	protected override void Awake()
	{
		base.Awake();

		if ( _numPool != null )
		{
			//各プール作成
			for( int i = 0;i < (int)eNumType.Max;i++)
			{
				// One pool per eNumType entry, so a pool's index matches the numType cast used in
				// Set.
				_numPool[i] = new GameObjectPool();
			}
		}
	}
	
	/// <summary>
	/// 数字をトランスフォームに追従させて出す関数.
	/// </summary>
	/// <param name="num">数字</param>
	/// <param name="numType">数字の種類</param>
	/// <param name="animType">アニメーションの種類</param>
	/// <param name="target">数字の追従対象</param>
	/// <param name="offset">数字の追従オフセット</param>
	/// <param name="scale">数字の大きさ</param>
	/// <param name="drawTime">数字の描画時間</param>
	/// <param name="signType">使う記号:デフォルト無し</param>
	/// <returns></returns>
	public DrawNumberSprite Set( long num ,
					 			eNumType numType ,
					 			DrawNumberSprite.AnimationType animType ,
					 			Transform target ,
					 			Vector3 offset ,
					 			Vector3 scale ,
					 			float drawTime = 1.5f ,
								DrawNumberSprite.SignType signType = DrawNumberSprite.SignType.None )
	{
		// numType is the index into both _numPrefabs and _numPool; a missing prefab or pool makes
		// Set return null without showing anything.
		int index = (int)numType;

		if ( _numPrefabs == null)
		{
			return null;
		}

		if ( _numPrefabs.Length < 0 || _numPrefabs.Length <= index )
		{
			return null;
		}

		if ( _numPrefabs[index] == null )
		{
			return null;
		}

		if ( _numPool == null )
		{
			return null;
		}
		
		if ( _numPool.Length < 0 || _numPool.Length <= index )
		{
			return null;
		}

		if ( _numPool[index] == null  )
		{
			return null;
		}
		
		//インスタンス取得
		GameObject create = _numPool[index].GetDisabledGameObject();
		if( create == null)
		{
			create = Instantiate( _numPrefabs[index] );
			// New instances join the pool so they can be handed out again on later calls.
			_numPool[index].Add( create );
		}
		
		if ( create == null )
		{
			return null;
		}
		
		DrawNumberSprite setSprite = null;
		
		//親は必ず持っているので
		setSprite = create.GetComponent<DrawNumberSprite>();

		//スケールと出す場所
		create.transform.localScale = scale;
		// target must be non-null here; its world position plus offset gives the spawn point, and
		// StartNumber then activates the object.
		create.transform.position	= target.transform.position + offset;
		
		//関数があるなら実行
		if( setSprite )
		{
			setSprite.StartNumber( num ,animType ,drawTime ,signType );
		}
		
		return setSprite;
	}

	
	//-------------------
	//	関数
	//-------------------
	private void Start(){}
	private void Update(){}
}
