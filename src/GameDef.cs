/*
 * Central layer definitions. IsGroundTreatedLayer and IsSafetyZoneLayer test a single layer number
 * by name. The bit masks are built once in Awake for use in queries.
 */
using UnityEngine;

public class GameDef : SingletonMonoBehaviour<GameDef> {

	static readonly string t_layerGround		= "Ground";//地面(移動可能だが加工物はここから取る)
	static readonly string t_layerGimmick		= "Gimmick";
	static readonly string t_layerSafety		= "Safety";
	static readonly string t_layerPlayerGround	= "PlayerGround";

	static int t_layerGroundMask;
	static int t_layerGimmickMask;
	static int t_layerSafetyMask;
	static int t_layerPlayerGroundMask;


	//属性チェック
	public static bool IsGroundTreatedLayer( int layer ){
		// Layer numbers are looked up by name on each call; Ground and Gimmick count as ground,
		// but PlayerGround does not.
		if( layer == LayerMask.NameToLayer( t_layerGround ) || layer == LayerMask.NameToLayer( t_layerGimmick )){
			return true;
		}
		return false;
	}
	public static bool IsSafetyZoneLayer( int layer ){
		if( layer == LayerMask.NameToLayer( t_layerSafety )){
			return true;
		}
		return false;
	}

	//マスクの取得
	public static int GetGroundTreatedLayerMask(){
		// Returns 0 until Awake has run; after that it is the OR of three single-layer bits, which
		// also covers PlayerGround.
		return t_layerGroundMask|t_layerGimmickMask|t_layerPlayerGroundMask;
	}
	//=================================

	protected override void Awake(){
		base.Awake();

		t_layerGroundMask = LayerMask.GetMask( new string[]{t_layerGround} );
		t_layerGimmickMask = LayerMask.GetMask( new string[]{t_layerGimmick} );
		t_layerSafetyMask = LayerMask.GetMask( new string[]{t_layerSafety} );
		t_layerPlayerGroundMask = LayerMask.GetMask( new string[]{t_layerPlayerGround} );
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
