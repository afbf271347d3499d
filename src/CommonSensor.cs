/*
 * Forwards the trigger events of the collider it sits on to the IngameObject in Target and sorts
 * the other collider into categories. If the other collider is itself a sensor with a target, that
 * target's GameObject is the one classified. Enter, Stay and Exit run the same checks in the same
 * order (ground, safety zone, IngameObject, Player, BaseShot, BaseItem) and call the matching
 * handler family on the target.
 */
using UnityEngine;

public class CommonSensor : MonoBehaviour {

	IngameObject _target;
	public IngameObject Target{
		get{return _target;}
		set{_target=value;}
	}

	//自分でないかどうか
	private bool IsEnableOnTrigger(Collider other){
		// Returns false when no target is set or when the other collider's IngameObject is the
		// target itself, so an object never reacts to its own colliders.
		if( null == _target ){
			return false;
		}
		if( _target == other.GetComponent<IngameObject>() ){
			return false;
		}
		return true;
	}

	//自分でなければ実行する
	public void OnTriggerEnter( Collider other ){
		if( !IsEnableOnTrigger(other) ){
			return;
		}

		GameObject obj = other.gameObject;
		// When a sensor touches another sensor, the hit is reported as a hit on that sensor's
		// owner.
		if( null != other.GetComponent<CommonSensor>() && null != other.GetComponent<CommonSensor>().Target){
			obj = other.GetComponent<CommonSensor>().Target.gameObject;
		}


		//地面架空物
		if( GameDef.IsGroundTreatedLayer(obj.layer) ){
			// The ground and safety handlers receive the raw Collider, while the others receive
			// the component found on the resolved object.
			_target.OnTriggerEnterWall( other );
		}

		//セーフティゾーン
		if( GameDef.IsSafetyZoneLayer(obj.layer) ){
			_target.OnTriggerEnterSafety( other );
		}

		// The checks are independent, so an object carrying several of these components gets one
		// call for each.
		if( null != obj.GetComponent<IngameObject>() ){
			_target.OnTriggerEnterInGameObject( obj.GetComponent<IngameObject>() );
		}
		if( null != obj.GetComponent<Player>() ){
			_target.OnTriggerEnterPlayer( obj.GetComponent<Player>() );
		}
		if( null != obj.GetComponent<BaseShot>() ){
			_target.OnTriggerEnterShot( obj.GetComponent<BaseShot>() );
		}
		if( null != obj.GetComponent<BaseItem>() ){
			_target.OnTriggerEnterItem( obj.GetComponent<BaseItem>() );
		}
	}
	/// <summary>
	/// Same dispatch as OnTriggerEnter, sent to the Stay handlers on each physics step while the
	/// overlap lasts.
	/// </summary>
	public void OnTriggerStay( Collider other ){
		if( !IsEnableOnTrigger(other) ){
			return;
		}

		GameObject obj = other.gameObject;
		if( null != other.GetComponent<CommonSensor>() && null != other.GetComponent<CommonSensor>().Target){
			obj = other.GetComponent<CommonSensor>().Target.gameObject;
		}

		//地面（建物以外は地面扱い）
		if( GameDef.IsGroundTreatedLayer(obj.layer) ){
			_target.OnTriggerStayWall( other );
		}

		//セーフティゾーン
		if( GameDef.IsSafetyZoneLayer(obj.layer) ){
			_target.OnTriggerStaySafety( other );
		}

		if( null != obj.GetComponent<IngameObject>() ){
			_target.OnTriggerStayInGameObject( obj.GetComponent<IngameObject>() );
		}
		if( null != obj.GetComponent<Player>() ){
			_target.OnTriggerStayPlayer( obj.GetComponent<Player>() );
		}
		if( null != obj.GetComponent<BaseShot>() ){
			_target.OnTriggerStayShot( obj.GetComponent<BaseShot>() );
		}
		if( null != obj.GetComponent<BaseItem>() ){
			_target.OnTriggerStayItem( obj.GetComponent<BaseItem>() );
		}
	}
	/// <summary>
	/// Same dispatch again, sent to the Exit handlers when the overlap ends.
	/// </summary>
	public void OnTriggerExit( Collider other ){
		if( !IsEnableOnTrigger(other) ){
			return;
		}
		GameObject obj = other.gameObject;
		if( null != other.GetComponent<CommonSensor>() && null != other.GetComponent<CommonSensor>().Target){
			obj = other.GetComponent<CommonSensor>().Target.gameObject;
		}

		//地面（建物以外は地面扱い）
		if( GameDef.IsGroundTreatedLayer(obj.layer) ){
			_target.OnTriggerExitWall( other );
		}

		//セーフティゾーン
		if( GameDef.IsSafetyZoneLayer(obj.layer) ){
			_target.OnTriggerExitSafety( other );
		}

		if( null != obj.GetComponent<IngameObject>() ){
			_target.OnTriggerExitInGameObject( obj.GetComponent<IngameObject>() );
		}
		if( null != obj.GetComponent<Player>() ){
			_target.OnTriggerExitPlayer( obj.GetComponent<Player>() );
		}
		if( null != obj.GetComponent<BaseShot>() ){
			_target.OnTriggerExitShot( obj.GetComponent<BaseShot>() );
		}
		if( null != obj.GetComponent<BaseItem>() ){
			_target.OnTriggerExitItem( obj.GetComponent<BaseItem>() );
		}
	}
}
