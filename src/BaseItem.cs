/*
 * A pickup item with a network item ID: Respawn activates it, shows the mesh for its type and sets
 * up a jump arc. Update then plays the Appear hop, driven by the state timer, before settling in
 * Main, and hides the item silently after 60 seconds. When the local player touches it, only a
 * pickup request with _itemID is sent to ItemManager. ApplyItem is the separate static step that
 * applies an item type's effect to the local player and posts the pickup notification.
 */
using UnityEngine;

public class BaseItem : IngameObject
{
	//-------------------------------------------
	//定義、構造体
	//-------------------------------------------
	public enum eState : int
	{
		Appear = 0,
		Main,
	}
	//-------------------------------------------
	//変数
	//-------------------------------------------
	[SerializeField]
	private GameObject[] _meshs;
	[SerializeField]
	private Transform _meshParent;

	StateMachine<eState> _state = new StateMachine<eState>();

	ItemManager.eItemType _type;
	int _itemID = -1;	//同期用アイテムID
	GameObject _currentMesh;
	/// <summary>
	/// A negative angle means Respawn adds no sideways drift, so the item only hops in place.
	/// </summary>
	float _appearJumpAngle = -1.0f;
	float _disableTimer;

	Vector3 _appearPosition = Vector3.zero;
	Vector3 _appearTargetLocalPosition = Vector3.zero;

	//-------------------------------------------
	//プロパティー
	//-------------------------------------------
	public int ItemID {
		get { return _itemID; }
		set { _itemID = value; }
	}

	public float JumpAngle {
		get { return _appearJumpAngle; }
		set { _appearJumpAngle = value; }
	}

	//-------------------------------------------
	//メソッド
	//-------------------------------------------
	public ItemManager.eItemType GetItemType()
	{
		return _type;
	}

	//消えるまでのタイマーを読む
	public float GetDisableTimer()
	{
		return _disableTimer;
	}

	//消えるまでのタイマーを設定。
	public void SetDisableTimer(float time)
	{
		_disableTimer = time;
	}

	//表示するメッシュを切り替える。
	//切り替えのみで、あとは鬼が直接叩くのがホスト権限的には良い
	public void SetItemType(ItemManager.eItemType type)
	{
		// Every mesh is hidden first, then the one indexed by (int)type is shown if
		// Common.CheckArray accepts that index, recorded as _currentMesh and reset to its parent's
		// origin.
		_type = type;
		//表示するアイテム情報を設定
		foreach (GameObject mesh in _meshs)
		{
			if (null == mesh)
			{
				continue;
			}
			mesh.SetActive(false);
		}

		int nType = (int)type;
		if ( Common.CheckArray(_meshs, nType))
		{
			_meshs[nType].SetActive(true);
			_currentMesh = _meshs[nType];
			_currentMesh.transform.localPosition = Vector3.zero;
		}
	}

	//アイテムの効果を実際に適用する処理です。
	public static void ApplyItem(ItemManager.eItemType type, Player targetPlayer)
	{
		if( null == targetPlayer ){
			return;
		}
		// Effects are applied only on the instance that owns the target player, so other clients
		// return here.
		if (!targetPlayer.IsMine())
		{
			return;
		}

		//結果。
		//結果はアイテムの挙動を見て書き換えられる。
		bool isSuccess = false;

		//結果が変わることがないものであれば、false。
		//結果を書き換える可能性があるものならばture。
		bool isChangeResult = false;

		// Stat items return whether the stat could still grow; a type with no case leaves
		// isSuccess false.
		switch(type){
		case ItemManager.eItemType.LifeUp:
			isSuccess = targetPlayer.ApplyItemLifeUp ();
			break;
		case ItemManager.eItemType.LifeChargeUp:
			isSuccess = targetPlayer.ApplyItemLifeChargeUp ();//ライフチャージアップ
			break;
		case ItemManager.eItemType.MoveSpeedUp:
			isSuccess = targetPlayer.ApplyItemMoveSpeedUp ();//移動速度アップ
			break;
		case ItemManager.eItemType.AttackPowerUp:
			isSuccess = targetPlayer.ApplyItemAttackPowerUp ();//照射力アップ
			break;
		case ItemManager.eItemType.AttackCountUp:
			isSuccess = targetPlayer.ApplyItemAttackCountUp ();//照射敵数アップ
			break;
		case ItemManager.eItemType.AttackChargeUp:
			isSuccess = targetPlayer.ApplyItemAttackChargeUp ();//照射チャージアップ
			break;
		case ItemManager.eItemType.TurboTimeUp:
			isSuccess = targetPlayer.ApplyItemTurboTimeUp ();
			break;
		case ItemManager.eItemType.TurboChargeUp:
			isSuccess = targetPlayer.ApplyItemTurboChargeUp ();
			break;
		case ItemManager.eItemType.ExAttackRocket:
		case ItemManager.eItemType.ExAttackTwinRocket:
		case ItemManager.eItemType.ExAttackTripleRocket:
		case ItemManager.eItemType.ExAttackLaser:
		case ItemManager.eItemType.ExAttackMine:
		case ItemManager.eItemType.ExAttackBomb:
			isSuccess = targetPlayer.ApplyItemExAttack(type);
			// Ex attacks always get the plain notification, whatever ApplyItemExAttack returned.
			isChangeResult = true;
			break;
		}//switch
		// The type is recorded even when applying failed or the type has no case above.
		targetPlayer.AddGetItemTypeToList (type);

		//通知するアイテム入手の文字列を追加。
		if (!isChangeResult)
		{
			if (isSuccess)
			{
				IngameNotification.AddNotification(ItemManager.GetItemNotificationString(type));
			}
			else
			{
				// This suffixed message is used for a stat item that failed and for any type
				// without a case.
				IngameNotification.AddNotification(ItemManager.GetItemNotificationString(type) + "\n(パラメーターは最大値です)");
				
			}
		}
		else
		{
			IngameNotification.AddNotification(ItemManager.GetItemNotificationString(type));
		}
	}


	//復活
	public void Respawn(ItemManager.eItemType itemType, Vector3 pos, float angle)
	{
		gameObject.SetActive(true);

		// _position is inherited state that the hop animation, the pickup effect and the sound all
		// read.
		_position = pos;
		transform.position = pos;

		_appearPosition = pos;
		_appearJumpAngle = angle;

		//クォータニオンを初期化
		if (_meshParent)
		{
			_meshParent.rotation = Quaternion.identity;
		}

		// Restarts the 60-second lifetime that Update counts.
		_disableTimer = 0.0f;

		SetItemType(itemType);

		//表示のジャンプ量を設定
		if (angle < 0)
		{
			_appearTargetLocalPosition = Vector3.zero;
		}
		else
		{
			_appearTargetLocalPosition = Vector3.zero;
			// The drift is 2 units in the XZ plane: angle 0 gives (0,0,2) and angle 90 gives
			// (2,0,0).
			_appearTargetLocalPosition.x = Mathf.Sin (_appearJumpAngle * Mathf.Deg2Rad) * 2.0f;
			_appearTargetLocalPosition.z = Mathf.Cos (_appearJumpAngle * Mathf.Deg2Rad) * 2.0f;
		}

		//ステート初期化
		_state.ChangeState (eState.Appear);
	}

	//アイテム削除
	public void SetDisableItem( bool isEffect=true ){
		if( isEffect ){
			// The effect and sound play only when isEffect is true; the timeout in Update passes
			// false.
			EffectManager.SetEffect(EffectManager.eEffectType.GetItem, _position);
			IngameCamera.PlaySEConsiderCameraDistance (SoundManager.SE_Type.ItemGet, _position);
		}
		gameObject.SetActive(false);
	}

	//-------------------------------------------
	//MonoBehaviour継承
	//-------------------------------------------
	protected override void Update()
	{
		base.Update();

		switch (_state.CurrentState)
		{
			case eState.Appear:
			// Without a visible mesh there is nothing to animate, so the item goes straight to
			// Main at the spot where it was placed.
			if (_currentMesh == null)
			{
				_state.ChangeState(eState.Main);
				return;
			}

			_state.UpdateStateTimer(-1.0f);
			float stateTimer = _state.StateTimer;

			if (stateTimer >= 1.0f)
			{
				//演出終了位置に合わせて終了
				_position = _appearPosition + _appearTargetLocalPosition;
				transform.position = _position;

				_state.ChangeState(eState.Main);
			}
			else 
			{
				// Height follows one half sine wave, peaking at 1 unit when the timer is 0.5 and
				// returning to 0 at 1, while X and Z move linearly; with angle 90 and timer 0.5
				// the item sits at (1,1,0) from its start.
				float localYterm = Mathf.Sin(stateTimer * Mathf.PI);
				float localXterm = stateTimer * _appearTargetLocalPosition.x;
				float localZterm = stateTimer * _appearTargetLocalPosition.z;

				_position = _appearPosition + new Vector3(localXterm, localYterm, localZterm);
				transform.position = _position;
			}
			break;

			case eState.Main:
			break;
		}//switch

		// The timer runs in every state, so the time spent in Appear counts toward the 60 seconds.
		_disableTimer += Time.deltaTime;
		//60秒消えなかったら消える。
		if (_disableTimer > 60.0f)
		{
			SetDisableItem(false);
		}
	}

	public override void OnTriggerEnterPlayer(Player player)
	{
		base.OnTriggerEnterPlayer(player);

		int photonID = InGameObjectManager.GetMyPhotonPlayerID();
		// Contacts with other players' characters are ignored, so each client only requests items
		// for its own player.
		if ( photonID != player.GetPhotonPlayerID()){
			return;
		}

		//アイテム取得リクエストを投げ、それが本当に本人に適用するかはホストが判断する。
		//整合性はホストが責務。
		ItemManager.GetItemRequest (_itemID, photonID);
	}
}
