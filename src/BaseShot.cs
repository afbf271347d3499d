/*
 * Base behaviour for every shot and bomb, driven by a two-state machine. SetUp places the shot,
 * normalizes its direction, scales its attack power and switches to Active. Update then runs the
 * handler for the current state. In Active the shot moves each frame, may bend toward the local
 * player when someone else fired it, and ends itself once _lifeTime has passed. EndShot hides the
 * shot objects and particles, plays the optional effect and SE, and switches to End. In End the
 * GameObject is deactivated once no particle is still active.
 */
using UnityEngine;

//	全ての弾とか爆弾とかの基底クラス.
public class BaseShot : IngameObject
{
	/// <summary>
	/// Active moves the shot each frame. End only waits for the particles to finish.
	/// </summary>
	public enum eState
	{
		Active = 0,		//	動いてる状態.
		End,				//	消える状態.
	}

	[SerializeField]
	private bool _isLittleTrack = true;	//	少し敵を追跡するかどうか.
	[SerializeField]
	private float _moveSpeed = 30f;		//	移動速度.
	[SerializeField]
	private float _attackPowerRate = 1f;	//	攻撃力係数.
	[SerializeField]
	private float _lifeTime = 2f;				//	寿命.

	[SerializeField]
	private bool _checkMyShot = true;	//	自分の弾とチェックするかどうか.

	/// <summary>
	/// Unit length after SetUp. Homing can shorten it slightly, and subclasses may change its y.
	/// </summary>
	protected Vector3 _moveVec = Vector3.zero;						//	移動ベクトル.
	protected short	_shotOwnerPhotonPlayerID = -1;			//	弾を打ったプレイヤのフォトンID.
	protected int	_shotID = -1;											//	弾のID.
	protected ShotManager.eShotType _shotType;			//	弾のタイプ.
	protected int	_attackPow = 1;											//	攻撃力.
	/// <summary>
	/// Time.time at SetUp. Lifetime and the elapsed-time checks of subclasses are measured from
	/// this value.
	/// </summary>
	protected float	_setTime = 0f;											//	セットされた時間.

	[SerializeField]
	private AutoDisableParticle[] _particles;	//	パーティクル.
	[SerializeField]
	private GameObject[] _shotObjects;				//	弾用オブジェクト.

	[SerializeField]
	private bool 	_isThrough = false;				//	弾が貫通するかどうか.

	[SerializeField]
	private bool	_isPlayEffect = true;			//	Effectを再生するかどうか.
	[SerializeField]
	private EffectManager.eEffectType _effectType = EffectManager.eEffectType.ShotBreak;	//	Effectのタイプ.

	[SerializeField]
	private bool	_isPlaySE = false;				//	SEを再生するかどうか.
	[SerializeField]
	private SoundManager.SE_Type _seType = SoundManager.SE_Type.ShotBreak;				//	SEのタイプ.

	[SerializeField]
	private bool	_isUpdateRotForVec = false;				//	移動方向に向かせるかどうか.

	[SerializeField]
	private bool _isPlayerDeadDisable = true;	//	プレイヤーが死んだらこのオブジェクトは寿命にかかわらず消える.

	//	ステート.
	protected StateMachine<eState> _state = new StateMachine<eState>();
	public bool IsPlayerDeadDisable() { return _isPlayerDeadDisable; }	//	プレイヤーが死んだらこのオブジェクトは寿命にかかわらず消えるかどうか.
	public bool IsEndShot() { return _state.CurrentState == eState.End; }	//	消えるかどうか.
	public int GetShotPlayerViewID() { return _shotOwnerPhotonPlayerID; }	//	どのプレイヤーが撃ったか.
	public int GetShotID() { return _shotID; }	//	Shot_ID.
	/// <summary>
	/// Seconds since the last SetUp, from Time.time. Before the first SetUp _setTime is 0, so this
	/// returns time since startup.
	/// </summary>
	public float GetElapsedTimeAfterSet() { return Time.time - _setTime; }	//	セットされてから経過時間.

	/// <summary>
	/// Idempotent: a second call while already in End does nothing, so the effect and SE play only
	/// once per SetUp.
	/// </summary>
	public virtual void EndShot()
	{
		//	既に終了しているので何もしない.
		if(IsEndShot())	{	return;	}
		// The state changes before anything else, so that overrides testing IsEndShot see the shot
		// as ended at once.
		_state.ChangeState(eState.End);
		// The shot's visuals are hidden immediately, but the GameObject stays active so
		// UpdateEndState can wait for particles to finish.
		SetAllObjectState(false);
		SetAllParticleState(false);
		if(_isPlayEffect)
		{
			EffectManager.SetEffect(_effectType, transform.position);
		}
		if( _isPlaySE )
		{
			IngameCamera.PlaySEConsiderCameraDistance(_seType, transform.position);
		}
	}

	public virtual void SetAllParticleState(bool isActive)
	{
		if(_particles != null)
		{
			foreach(AutoDisableParticle particle in _particles)
			{
				if(particle == null)
				{
					continue;
				}
				particle.SetParticleState(isActive);
			}
		}
	}

	public virtual void SetAllObjectState(bool isActive)
	{
		if(_shotObjects != null)
		{
			foreach(GameObject obj in _shotObjects)
			{
				if(obj == null)
				{
					continue;
				}
				obj.SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// Resets every per-shot field, so one instance can be set up again after it has ended. It must
	/// be called before the shot moves, because Update only moves shots in Active.
	/// </summary>
	public virtual void SetUp(Vector3 pos,short shotOwnerPhotonPlayerID,int shotID,ShotManager.eShotType type,Vector3 vec, short attackPower)
	{
		_position = pos;
        _oldPosition = pos;
		transform.position = pos;
		// Only the direction is kept. Speed comes entirely from _moveSpeed.
		_moveVec = vec.normalized;
		_shotOwnerPhotonPlayerID = shotOwnerPhotonPlayerID;
		_shotID = shotID;
		_shotType = type;
		// The result is truncated toward zero, e.g. attackPower 10 with rate 1.25 gives 12.
		_attackPow = (int)((float)attackPower * _attackPowerRate);
		_setTime = Time.time;
        // Yaw is taken from the raw vec. Only the Y angle is written to the transform, so the
        // model never pitches or rolls.
        this.RotateFromVec(vec);
        transform.eulerAngles = new Vector3(0, _angleY, 0);
        gameObject.SetActive( true );
		_state.ChangeState(eState.Active);
		SetAllParticleState(true);
		SetAllObjectState(true);
	}

	// Use this for initialization
	protected override void Start ()
	{
		base.Start();

		// Shots skip the ground check done by the base class.
		_enableGroudCheck = false;
	}

	// Update is called once per frame
	protected override void Update ()
	{
		base.Update();

		switch(_state.CurrentState)
		{
			case eState.Active:	{	UpdateActiveState();	}	break;
			case eState.End:	{	UpdateEndState();	}	break;
		}
	}

	//	動いてるとき.
	protected virtual void UpdateActiveState()
	{
		// Homing applies only to shots the local player did not fire, and only bends toward that
		// local player.
		if(_isLittleTrack && _shotOwnerPhotonPlayerID != InGameObjectManager.GetMyPhotonPlayerID())
		{
			float dist = 0f;
			Player myPlayer = InGameObjectManager.GetMyPlayer();	//	マイプレイヤー.
			if(myPlayer)
			{
				//	トラッキング.
				if(dist < 10f)
				{
					Vector3 dirToPlayer = myPlayer.transform.position - _position;
					dirToPlayer.y = 0f;
					dirToPlayer.Normalize();
					// Bends only when the player is within 9 degrees of the current heading. The
					// 50/50 blend is not renormalized, so each bend shortens the vector a little,
					// e.g. at a 9° gap its length becomes about 0.997.
					if( Vector3.Angle(_moveVec,dirToPlayer) < 9f )
					{
						//	クォータニオンはLPSが重いので線形補間でベクトルのみ.
						_moveVec = _moveVec * 0.5f + dirToPlayer * 0.5f;
					}
				}
			}
		}

		//	動く処理.
		_position = _position + _moveVec * _moveSpeed * Time.deltaTime;

        //「_position」を代入するとおかしくなるので注意
		if(_isUpdateRotForVec)
        {
            // Rotation follows the possibly bent direction, while position stays in _position.
            this.RotateFromVec(_moveVec);
        }

		//	時間が来たら消える.
		if(GetElapsedTimeAfterSet() >= _lifeTime)
		{
			// EndShot switches to End, so this check fires once per SetUp.
			EndShot();
		}
	}

	//	消えるとき.
	private void UpdateEndState()
	{
		// Stays true only when no listed particle is still playing. A null or empty array lets the
		// object deactivate on the first End frame.
		bool isAcitve = true;
		if(_particles != null)
		{
			foreach(AutoDisableParticle particle in _particles)
			{
				if(particle == null)
				{
					continue;
				}
				if(particle.IsActiveParticle())
				{
					isAcitve = false;
					break;
				}
			}
		}
		if(isAcitve)
		{
			// Deactivation also stops Update, so the End state lasts until the next SetUp.
			gameObject.SetActive(false);
		}
	}

	public override void OnTriggerEnterSafety(Collider other)
	{
		base.OnTriggerEnterSafety(other);
		// Any trigger reported here ends the shot, even when it is through-type.
		EndShot();
	}

	public override void OnTriggerEnterInGameObject(IngameObject obj)
	{
		base.OnTriggerEnterInGameObject(obj);
		// Item boxes take damage on every contact. Through-type shots keep flying after the hit.
		ItemBox itemBox = obj.GetComponent<ItemBox>();
		if(itemBox)
		{
			itemBox.OnDamage(_shotOwnerPhotonPlayerID,_attackPow);

			if(!_isThrough)
			{
				EndShot();
			}
		}
	}

	public override void OnTriggerEnterWall(Collider other)
	{
		base.OnTriggerEnterWall(other);
		if(!_isThrough)
		{
			EndShot();
		}
	}

	public override void OnTriggerEnterPlayer(Player player)
	{
		base.OnTriggerEnterPlayer(player);
		//	相手から見てるので自分は処理しない.
		if(!player.IsMine())	{	return;	}

		// With _checkMyShot set, the owner is immune to their own shot. Other shots can still hit
		// their owner.
		if(_checkMyShot && _shotOwnerPhotonPlayerID == player.GetPhotonPlayerID())
		{
			//	自分の弾は無視.
			return;
		}
		// Damage is applied only on the client where the hit player is local, so each hit is
		// counted once.
		player.OnDamage(_shotOwnerPhotonPlayerID,_attackPow);

		if(!_isThrough)
		{
			// Instead of ending locally, the shot is disabled through ShotManager by owner, ID and
			// type.
			ShotManager.SetForceDisableShot(_shotOwnerPhotonPlayerID,_shotID,_shotType);
		}
	}
}
