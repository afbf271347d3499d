/*
 * Runs one player in a networked battle, with one instance per participant. The local instance
 * reads input, moves, recharges attack, EX and turbo counters, and sends its transform, shots,
 * jumps, damage and death out through PlayerManager RPC requests. Remote instances only ease
 * toward received positions and replay the states they are told about. Update picks IsMine() and
 * then a per-state handler driven by the step counter in _state. Turbo, safe zone, death and
 * respawn change only inside the RPC* handlers, so buttons and triggers request those changes and
 * never set them directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;	// List用
using Belveren;

// プレイヤークラス
public class Player : IngameObject
{
	// 定数
	protected static readonly string t_playerAnimWait = "NekoBasicWait"; // プレイヤー：キャラ待機アニメーション名
	protected static readonly string t_playerAnimMove = "NekoBasicMove"; // プレイヤー：キャラ移動アニメーション名
	protected static readonly string t_playerAnimJump = "NekoBasicMove"; // プレイヤー：キャラジャンプアニメーション名
	protected static readonly string t_playerAnimAttack = "NekoBasicAttack"; // プレイヤー：キャラ攻撃アニメーション名

	/// <summary>
	/// InitParam copies this into _moveSpeed, so the inspector value of _moveSpeed only lasts until
	/// Start. Each MoveSpeedUp pickup then adds 0.2 on top of it.
	/// </summary>
	protected static readonly ISecureValue<float> t_playerDefaultMoveSpeed = SecureValues.Float(4.0f);

	/// <summary>
	/// Used by UpdateRPCInterval. While the nearest player is closer than this, the transform send
	/// interval stays at the base interval. Past it, the interval grows by one unit for every
	/// further 20 m.
	/// </summary>
	protected static readonly float t_fullSyncLength = 20f; // プレイヤー間がこの距離以内に近づいた場合、常に同期を行う
	/// <summary>
	/// Past this nearest-player distance, UpdateRPCInterval stretches the interval further. Jump
	/// start and jump end packets are not sent, and a normal shot is only played locally through
	/// RPCShoot instead of being broadcast.
	/// </summary>
	protected static readonly float t_suitableSyncLength = 50f; // プレイヤー間がこの距離以内に近づいた場合、より同期レートを上げる
	/// <summary>
	/// In MoveFromInput this replaces the stick-tilt factor instead of stacking with it, so a
	/// half-tilted stick under turbo still moves at twice full speed. The remote interpolators also
	/// multiply their step by it.
	/// </summary>
	protected static readonly ISecureValue<float> t_turboSpeedRate = SecureValues.Float(2.0f); // ブースト状態時の速度倍率
	/// <summary>
	/// The local player passes this to SetJump. Remote copies build their own arc from 1.35 times
	/// this value (0.405) and apply it as a per-frame rise, not a per-second one.
	/// </summary>
	protected static readonly ISecureValue<float> t_jumpPower = SecureValues.Float(0.3f); // ジャンプ力
	/// <summary>
	/// The Attack state returns to Wait once its step timer passes this many seconds, on both the
	/// local and the remote side.
	/// </summary>
	protected static readonly ISecureValue<float> t_attackTime = SecureValues.Float(0.26f); // 攻撃アニメーションとみなす時間
	/// <summary>
	/// ShowChatBalloon loads this into _chatBalloonTimer, and UpdateChatBalloon counts it down each
	/// frame and hides the balloon below zero.
	/// </summary>
	protected static readonly float t_showChatBalloonTime = 6f; //チャットの吹き出しを表示する時間

	/// <summary>
	/// InitParam sets both HP and MaxHP from this. The right-hand gauge is then sized at
	/// MaxHP*0.4+16 and MaxHP*0.4, which is 416 and 400 for 1000.
	/// </summary>
	protected static readonly ISecureValue<int> t_defaultHP = SecureValues.Int(1000); // 1ゲームでのデフォルトHP
	protected static readonly ISecureValue<int> t_defaultAttackPower = SecureValues.Int(1000); // 1ゲームでのデフォルトの通常攻撃力
	protected static readonly ISecureValue<int> t_defaultMaxAttackCount = SecureValues.Int(4); // 1ゲームでのデフォルトの通常攻撃回数
	/// <summary>
	/// Seconds of charge per regained normal attack. The timer advances by deltaTime times
	/// _attackChargeRate, so at rate 1.2 one attack returns every 2.5 s.
	/// </summary>
	protected static readonly ISecureValue<float> t_attackCountUpTime = SecureValues.Float(3f); // 1ゲームでのデフォルトの通常攻撃回数をチャージ
	protected static readonly ISecureValue<int> t_defaultMaxExAttackCount = SecureValues.Int(1); // 1ゲームでのデフォルトの特殊攻撃回数
	/// <summary>
	/// The EX counter uses the same _attackChargeRate as normal attacks, so AttackChargeUp pickups
	/// shorten this 20 s as well.
	/// </summary>
	protected static readonly ISecureValue<float> t_exAttackCountUpTime = SecureValues.Float(20f); // 1ゲームでのデフォルトの特殊攻撃回数をチャージ
	/// <summary>
	/// Both the maximum and the starting turbo seconds come from this. Each TurboTimeUp pickup adds
	/// 0.5 to the maximum only.
	/// </summary>
	protected static readonly ISecureValue<float> t_defaultTurboTime = SecureValues.Float(5.0f); // 1ゲームでのデフォルトの最大ブースト可能時間

	// Inspector
	[SerializeField] bool _isPlayable = true; // ゲームシーンに存在できるならば真
	[SerializeField] GameObject _chatBalloon;
	[SerializeField] Text _textChatBalloon;
	/// <summary>
	/// _HPGauge is this player's own gauge. _HPGaugeRight is swapped in Start for the in-game UI
	/// gauge on the local player, and InitParam and ApplyItemLifeUp also resize it.
	/// </summary>
	[SerializeField] Gauge _HPGauge;
	[SerializeField] Gauge _HPGaugeRight;
	[SerializeField] PlayerUI _playerUI;
	/// <summary>
	/// Metres per second. It is overwritten by InitParam and by RPCJoinSync, and MoveFromInput and
	/// both remote interpolators read it.
	/// </summary>
	[SerializeField] float _moveSpeed = 3f; // 移動速度 ※ 1秒間に進める距離(m)
	[SerializeField] GameObject _characterPrefab;
	[SerializeField] Transform _characterParent;
	[SerializeField] GameObject _badgePrefab;
	[SerializeField] RectTransform _badgePos;
	[SerializeField] ParticleSystem _moveParticle;
	[SerializeField] ParticleSystem _moveTurboParticle;
	/// <summary>
	/// Shot spawn point. When it is unassigned, both fire handlers spawn shots from _position.
	/// </summary>
	[SerializeField] Transform _shotPos;
	/// <summary>
	/// Hidden by SetEnablePlayerObjectAll on death and shown again on respawn, together with the
	/// CharacterController.
	/// </summary>
	[SerializeField] GameObject _objectsParent;
	/// <summary>
	/// The local player turns this off in Start. For remote copies, UpdateOtherPlayerCollision
	/// turns it on only while they are within 5 m of the local player.
	/// </summary>
	[SerializeField] GameObject _collisionParent;

	// 状態
	public enum eState
	{
		Wait,
		Move,
		Jump,
		Attack,
		Dead
	};
	/// <summary>
	/// Each state handler runs step 0 once as its entry, then stays in step 1. ChangeState is
	/// assumed to reset the step, since every handler reads CurrentStep 0 as its entry.
	/// </summary>
	StateMachine<eState> _state = new StateMachine<eState>();

	// Photonデータ
	short _photonPlayerID = -1;
	/// <summary>
	/// Feeds the killer ID in RequestRPCDead. It is cleared to -1 on self-hits and again 5 s after
	/// the last damage.
	/// </summary>
	short _lastAttackerPhotonPlayerID = -1;

	// ブースト状態
	bool _isTurbo = false;

	// 同期用
	Vector3 _lastMoveVecOtherPlayer = Vector3.zero;

	// プレイヤープロフィール
	UserData _userData = new UserData();
	/// <summary>
	/// Dirty flag. Name, rate and login ID are pushed to _playerUI only on the frame after it is
	/// set, and then it is cleared.
	/// </summary>
	bool _isUpdateUI = true;

	// ステータス
	ISecureValue<int> _currentAttackPower = SecureValues.Int(0); // 現在攻撃力
	ISecureValue<int> _maxAttackCount = SecureValues.Int(0); // 現在の最大攻撃回数
	ISecureValue<int> _currentAttackCount = SecureValues.Int(0); // 現在の攻撃可能回数
	ISecureValue<float> _attackCountTimer = SecureValues.Float(0f); // 現在の通常攻撃回数をチャージする時間をカウントする変数

	/// <summary>
	/// Multiplies the recharge speed of both the normal attack count and the EX attack count.
	/// </summary>
	ISecureValue<float> _attackChargeRate = SecureValues.Float(0f); // 現在の通常攻撃回数をチャージする倍率

	ISecureValue<int> _maxExAttackCount = SecureValues.Int(0); // 現在の最大EX攻撃回数
	ISecureValue<int> _currentExAttackCount = SecureValues.Int(0); // 現在のEX攻撃可能回数
	ISecureValue<float> _attackExCountTimer = SecureValues.Float(0f);	// 特殊攻撃回数をカウントする

	ISecureValue<float> _lifeChargeRate = SecureValues.Float(0f); // 現在の体力回復倍率
	ISecureValue<float> _lifeChargeTimer = SecureValues.Float(0f); // 体力回復をカウントする

	ISecureValue<float> _maxTurboTime = SecureValues.Float(0f);	// 最大ブースト時間
	ISecureValue<float> _currentTurboTime = SecureValues.Float(0f);	// 現在ブースト時間
	ISecureValue<float> _turboChargeRate = SecureValues.Float(0f); // ブーストをチャージ（増やす）する倍率

    // アイテム取得による状態
    List<ItemManager.eItemType> _listGetItem = new List<ItemManager.eItemType>();

	/// <summary>
	/// None hides the EX attack button and makes OnPushExFireButton do nothing. A new EX pickup
	/// simply replaces the current one.
	/// </summary>
	ItemManager.eItemType _currentExAttackItem = ItemManager.eItemType.None;	// 装填されているEX弾

	/// <summary>
	/// Remote-only jump simulation. _jumpStateMoveY is the rise per frame, and _jumpStatePositionY
	/// is the running height written into _position.y.
	/// </summary>
	float _jumpStateMoveY;
	float _jumpStatePositionY;

	// 下4つのパラメータは自分視点からプレイヤー間で最も短い距離を記する変数を初期化（上を参照）　※通信量対策
	ISecureValue<int> _sendPlayerRate = SecureValues.Int(0); // レート値更新のタイミング
	/// <summary>
	/// Filled each frame by GetNearPlayer for the local player only, and it stays 0 on remote
	/// copies. Fire, jump and RPC-interval decisions all read it.
	/// </summary>
	float _nearPlayerLength = 0;
	Player _nearPlayer = null;

    // 安全地帯にいるか
    bool _isOnSafetyZone = true;

	float _chatBalloonTimer;

	float _lastDamageTime;

	PlayerCharacter _playerCharacter;

	/// <summary>
	/// Pickup count per item type, indexed by the enum's integer value. Common.CheckArray guards
	/// every index, so a type outside the 14 slots is neither counted nor capped here.
	/// </summary>
	int[] _getItemCount = new int[14]; // アイテム取得数

	// ショットの番号（どの弾が当たそれを判別する用）
	short _shotCount = 0;

	// 死亡時の再スポーン時に必要
	int _currentKillCount = 0;

	/// <summary>
	/// Collects frame time so movement sounds play at most once per 0.3 s.
	/// </summary>
	float _moveSoundTimer = 0f;// 移動音の再生タイマー

	/// <summary>
	/// Squared distance to the local player, refreshed only on remote copies. It is compared
	/// against 5*5 for collision, 50*50 for the UI and 80*80 for particles.
	/// </summary>
	float _toMyPlayerSqrLength = 0f; // 自分自身のプレイヤーとの座標差絶対値

	PlayerCharacter.eCharacterType _charaType;

	// getter, setter ==================================================================================
	public short GetPhotonPlayerID(){ return _photonPlayerID; }
	public short GetLastAttackerPhotonPlayerID(){ return _lastAttackerPhotonPlayerID; }
	public float GetLastDamageTime(){ return _lastDamageTime; }
	public PlayerCharacter.eCharacterType GetCharacterType(){ return _charaType; }
	public UserData GetUserData(){ return _userData; }
	public string GetPlayerName()
	{
		if (_userData != null) {
			return _userData.nickname;
		}
		return string.Empty;
	}
	/// <summary>
	/// Falls back to UserDataManager.t_defaultRate only while _userData is null.
	/// </summary>
	public short GetPlayerRate()
	{
		if (_userData != null) {
			return _userData.rate;
		}
		return UserDataManager.t_defaultRate;
	}
	public string GetPlayerLoginID()
	{
		if (_userData != null) {
			return _userData.player_id;
		}
		return string.Empty;
	}
	/// <summary>
	/// Joins the name and login ID with "@". Either part is empty when _userData is null.
	/// </summary>
	public string GetPlayerNameAndLoginID()
	{
		return GetPlayerName() + "@" + GetPlayerLoginID();
	}
	public uint GetKill()
	{
		if (_userData != null) {
			return _userData.wincount;
		}
		return 0;
	}
	public uint GetDead()
	{
		if (_userData != null) {
			return _userData.losecount;
		}
		return 0;
	}
	/// <summary>
	/// Both HP getters return 0 until the base class has a _baseParam.
	/// </summary>
	public int GetHP() { if (_baseParam == null) { return 0; } return _baseParam.HP.Value; }
	public int GetMaxHP() { if (_baseParam == null) { return 0; } return _baseParam.MaxHP.Value; }
	public float GetLifeChargeRate() { return _lifeChargeRate.Value; }

	public float GetMoveSpeed() { return _moveSpeed; }

	public ItemManager.eItemType GetCurrentExItem(){ return _currentExAttackItem; }

	/// <summary>
	/// _currentKillCount is the kill count of the current life and is cleared by InitParam and
	/// RPCDead. wincount keeps growing across lives.
	/// </summary>
	public void AddKillCount()
	{
		_currentKillCount++;

		// 勝ち数を追加する
		if (_userData != null) {
			_userData.wincount++;
		}
	}

	/// <summary>
	/// Only the persistent loss count changes here; no per-life counter exists for deaths.
	/// </summary>
	public void AddDeadCount()
	{
		// 負け数を追加する
		if (_userData != null) {
			_userData.losecount++;
		}
	}

	public int GetKillCount()
	{
		return _currentKillCount;
	}

	public bool IsDead() { return _state.CurrentState == eState.Dead; }
	public bool IsOnSafetyZone() { return _isOnSafetyZone; }
	// ==================================================================================

    // 死んだときにアイテムをばらまくよ
	public void AppearItemOfTheDead()
	{
		// アイテムの個数を個数選定の時用変数に使うよ
        List<ItemManager.eItemType> addItem = new List<ItemManager.eItemType>();

        // 取得したアイテムの数アイテムを複製するよ
        foreach (ItemManager.eItemType type in _listGetItem)
        {
			// Each collected item survives independently with roughly half probability, so the
			// number of drops varies from death to death.
			if (Random.value > 0.5f) {
                addItem.Add(type);
            }
        }

        // 取得したアイテムをシャッフルするよ
		addItem.Shuffle ();

		float directionAngle = 0f;

		// 1つだけのアイテムだったら角度はばらつかせない
		if (addItem.Count == 1) {
			// A lone drop gets -1 as its angle, while several drops start at 0° and fan out.
			directionAngle = -1f;
		} else {
			directionAngle = 0f;
		}
			
		int itemSpawnCount = addItem.Count;
		// At most 12 items are spawned. The list is already shuffled, so the ones dropped past 12
		// are random.
		if (itemSpawnCount > 12)
		{
			itemSpawnCount = 12;
		}

		// The spawn angles are evenly spaced: 5 items give 72° steps at 0, 72, 144, 216 and 288.
		// With no items the loop below never runs.
		float subRad = 360f / itemSpawnCount;
		
        // 生成したアイテムをばらまくよ
        for (int i = 0;i < itemSpawnCount;i++)
        {
            ItemManager.SpawnItemRequest(addItem[i], _position, directionAngle);
            directionAngle += subRad;
        }
	}

	// 取得アイテムリストにアイテムを追加
	public void AddGetItemTypeToList(ItemManager.eItemType type)
	{
        if (_listGetItem == null)
        {
            return;
        }

		// Stops recording once ItemManager's cap for this type is reached. The list entry and the
		// counter always grow together.
		if (GetItemCount(type) >= ItemManager.GetItemMaxEffectNum(type))
		{
			return;
		}

		_listGetItem.Add(type);

		int typeValue = (int)type;
		if (Common.CheckArray<int>(_getItemCount, typeValue)) {
			_getItemCount[typeValue]++;
		}
	}

	// 体力を増やす
	public bool ApplyItemLifeUp()
	{
		// At the cap the pickup still heals to full but returns false. Below the cap MaxHP grows
		// by 150 and HP refills, so 1000 becomes 1150 and the gauge becomes 476 by 460.
		if (GetItemCount(ItemManager.eItemType.LifeUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.LifeUp))
		{
			//回復
			_baseParam.HP.Value = _baseParam.MaxHP.Value;
			return false;
		}

		_baseParam.MaxHP.Value += 150;
		_baseParam.HP.Value = _baseParam.MaxHP.Value;
		_baseParam.ClampHP();

		if(_HPGaugeRight != null)
		{
			_HPGaugeRight.SetGaugeLength( _baseParam.MaxHP.Value * 0.4f + 16.0f, _baseParam.MaxHP.Value * 0.4f );
		}
		return true;
	}

	// 体力の自然回復量を増やす
	public bool ApplyItemLifeChargeUp()
	{
		// These Apply methods compare _getItemCount with ItemManager's cap but never record the
		// pickup themselves. That is done by AddGetItemTypeToList, so the outcome depends on which
		// of the two a caller runs first.
		if (GetItemCount(ItemManager.eItemType.LifeChargeUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.LifeChargeUp))
		{
			return false;
		}

		// Every 0.1 adds 10% to the speed at which UpdateHP fills its 0.05 s per-HP timer.
		_lifeChargeRate.Value += 0.1f;
		return true;
	}
	// 移動速度アップ
	public bool ApplyItemMoveSpeedUp()
	{
		if (GetItemCount(ItemManager.eItemType.MoveSpeedUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.MoveSpeedUp))
		{
			return false;
		}

		_moveSpeed += 0.2f;
		return true;
	}
	// 攻撃力を増やす
	public bool ApplyItemAttackPowerUp()
	{
		if (GetItemCount(ItemManager.eItemType.AttackPowerUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.AttackPowerUp))
		{
			return false;
		}

		// Raises the top of the 80–100% damage roll in GetCalcAttackPower; for example, 1050 rolls
		// 840 to 1050.
		_currentAttackPower.Value += 50;
		return true;
	}
	// 攻撃回数を増やす
	public bool ApplyItemAttackCountUp()
	{
		if (GetItemCount(ItemManager.eItemType.AttackCountUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.AttackCountUp))
		{
			return false;
		}

		// Raises only the cap. The extra attack itself arrives through the normal 3 s recharge in
		// UpdateMinePlayerStates.
		_maxAttackCount.Value++;
		return true;
	}
	// 攻撃回数がチャージされる倍率を増やす
	public bool ApplyItemAttackChargeUp()
	{
		if (GetItemCount(ItemManager.eItemType.AttackChargeUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.AttackChargeUp))
		{
			return false;
		}

		_attackChargeRate.Value += 0.1f;
		return true;
	}
	// ブースト可能時間を増やす
	public bool ApplyItemTurboTimeUp()
	{
		if (GetItemCount(ItemManager.eItemType.TurboTimeUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.TurboTimeUp))
		{
			return false;
		}

		// Raises only the cap. The extra seconds fill in while turbo is off, at _turboChargeRate
		// per second.
		_maxTurboTime.Value += 0.5f;
		return true;
	}
	// ブースト可能時間が回復する倍率を増やす
	public bool ApplyItemTurboChargeUp()
	{
		if (GetItemCount(ItemManager.eItemType.TurboChargeUp) >= ItemManager.GetItemMaxEffectNum(ItemManager.eItemType.TurboChargeUp))
		{
			return false;
		}

		_turboChargeRate.Value += 0.1f;
		return true;
	}

	// EX弾アイテム獲得
	public bool ApplyItemExAttack(ItemManager.eItemType type)
	{
		// Always succeeds, and the type is stored unchecked; OnPushExFireButton decides what, if
		// anything, it fires.
		_currentExAttackItem = type;

        return true;
    }

	// プレイヤーの体を消す
	public void SetEnablePlayerObjectAll(bool isActive)
	{
		// Used on death (false) and respawn (true). Disabling the CharacterController makes
		// UpdatePosition skip its Move call for the local player.
		if(_objectsParent != null)
		{
			_objectsParent.SetActive( isActive );
		}

		if(_characterController != null)
		{
			_characterController.enabled = isActive;
		}
	}
	// パラメータによってバッジの種類を変える処理
	public void SetBadgeType(uint playerPoint, short rate)
	{
		if(_badgePrefab == null) return;
		if(_badgePos == null) return;

		// Each call instantiates another badge under _badgePos and lets RankBadge choose its look
		// from the point and rate values.
		GameObject obj = Instantiate(_badgePrefab);

		Common.SetParent3D(obj.transform, _badgePos);

		RankBadge rankBadge = obj.GetComponent<RankBadge>();
		if(rankBadge != null)
		{
			rankBadge.SetBadge(playerPoint, rate);
		}
	}

	// 引数のタイプのアイテムを取得した数を返す
	public int GetItemCount(ItemManager.eItemType type)
	{
		// Returns 0 for a type whose index is outside _getItemCount, which lets the Apply cap
		// checks pass for such types.
		int typeValue = (int)type;
		if (Common.CheckArray<int>(_getItemCount, typeValue))
		{
			return _getItemCount[typeValue];
		}
		return 0;
	}

	// 再スポーン
	public void Respawn()
	{
		// 再スポーンの時は誰かの近くにスポーンしないようランダムで適当に散らしてスポーンさせる
		Vector3 playerPos = new Vector3 (Random.Range (-3, 3), 0, Random.Range (-3, 3));

		// Photon送信用データの作成
		_paramSerializer.Serialize( playerPos, 0f );

		// Only sends a request. The new position takes effect in RPCRespawn when it arrives, and
		// the integer overload of Random.Range gives x and z values from -3 to 2.
		PlayerManager.RequestRPCRespawn (GetPhotonPlayerID (), _paramSerializer._data);
	}

	public void ShowChatBalloon( string str )
	{
		if (_chatBalloon == null) {
			return;
		}
		if (_textChatBalloon == null) {
			return;
		}

		_textChatBalloon.text = str;
		_chatBalloon.SetActive (true);

		// Showing a message again while the balloon is open restarts the full 6 s.
		_chatBalloonTimer = t_showChatBalloonTime;
	}

	public void SetCharacter(PlayerCharacter.eCharacterType type)
	{
		if(_characterPrefab == null) return;
		if(_characterParent == null) return;

		// The type is stored before the prefab checks pass? No: when either prefab reference is
		// missing, the method returns first and neither the type nor _userData changes.
		_charaType = type;

		if(_userData != null)
		{
			_userData.chara_type = (short)type;
		}
	
		// Each call instantiates a new character under _characterParent and starts its forced wait
		// animation.
		GameObject obj = Instantiate(_characterPrefab);

		Common.SetParent3D(obj.transform, _characterParent);

		_playerCharacter = obj.GetComponent<PlayerCharacter>();
		if(_playerCharacter != null)
		{
			_playerCharacter.CreateCharacter(type);
			_playerCharacter.ChangeAnimation( t_playerAnimWait , true );
		}
	}

	// 再スポーン
	public void ExecRespawn(){}

	// プレイヤーのレートを変更する
	public void UpdatePlayerUIRate( short rate )
	{
		// ランクを更新
		_userData.rate = rate;
		// Keeps _sendPlayerRate equal to the rate; the rate math and NetworkManager.UpdateBattle
		// read that secure copy.
		_sendPlayerRate.Value = rate;

		// プレイヤーのランク表示を更新
		_isUpdateUI = true;
	}

	// プレイヤー情報のセット
	public void SetPlayerData( short photonPlayerID, string playerName, string loginID, short rate, uint wincount, uint losecount )
	{
		// Photonの通信用データプレイヤー番号をセット
		_photonPlayerID = photonPlayerID;

		// プレイヤー情報を更新
		_userData.player_id = loginID;
		_userData.nickname = playerName;
		_userData.rate = rate;
		_userData.wincount = wincount;
		_userData.losecount = losecount;
		// Called once network identity is known. The rate is copied into both _userData and the
		// secure value so the kill and death rate changes start from the same base.
		_sendPlayerRate.Value = rate;

        // プレイヤーのランク表示を更新
        _isUpdateUI = true;
	}

	public void AddRateByOthePlayerKill( short otherPlayerRate )
	{
		if (_userData == null) {
			return;
		}

		// Beating a higher-rated player earns more. Victim 1600 against own 1500 gives 16+4=20,
		// and a victim 500 lower gives 16-20, clamped to 0.
		int rate = 16 + (int)((otherPlayerRate - _sendPlayerRate.Value) * 0.04f);
		if (rate < 0) {
			rate = 0;
		}

		// Both copies gain the same amount and are then floored at 0, which keeps them equal.
		_userData.rate += (short)rate;
		_sendPlayerRate.Value += (short)rate;

		if (_userData.rate < 0) {
			_userData.rate = 0;
		}
		if (_sendPlayerRate.Value < 0) {
			_sendPlayerRate.Value = 0;
		}

		// Points grow by 10 plus the rate gain, for example 30 for a 20-point gain.
		_userData.player_point += (uint)(10 + rate);

		// プレイヤーのランク表示を更新
		UpdatePlayerUIRate( (short)_sendPlayerRate.Value );

		// セーフゾーンフラグ
		if (IsMine ()) {
			// Only the local player reports the result and leaves the room. A room rate of -1
			// means no limit; otherwise crossing it shows a popup and returns to the lobby.
			InGameScene.SetSafezoneFlag( false );
			SingletonMonoBehaviour<NetworkManager>.Instance.UpdateBattle (true, (short)_sendPlayerRate.Value, (int)_userData.player_point);

			if (RoomScene.GetCurrentRoomRate () != -1 && RoomScene.GetCurrentRoomRate () < GetPlayerRate ()) {
				string message = "レート制限をオーバーしたため、\nルームから退出しました。";
				PopupManager.OpenPopup (message, Popup.PopButtonType.OK, 0, null, null, null);
				InGameScene.LeaveRoomToLobby();
			}
		}
	}

	public void SubRateByMyPlaterDead( short killerPlayerRate )
	{
		if (_userData == null) {
			return;
		}

		// Losing to a weaker player costs more. Own 1500 against killer 1600 loses 16-4=12, while
		// own 1900 against killer 1500 loses 16+16=32.
		int rate = 16 + (int)((_sendPlayerRate.Value - killerPlayerRate) * 0.04f);
		if (rate < 0) {
			rate = 0;
		}

		_userData.rate -= (short)rate;
		_sendPlayerRate.Value -= (short)rate;

		if (_userData.rate < 0) {
			_userData.rate = 0;
		}
		if (_sendPlayerRate.Value < 0) {
			_sendPlayerRate.Value = 0;
		}

		// A death still awards 5 points, unlike the rate, which only falls.
		_userData.player_point += 5;

		// プレイヤーのランク表示を更新
		UpdatePlayerUIRate( (short)_sendPlayerRate.Value );

		if (IsMine ()) {
			SingletonMonoBehaviour<NetworkManager>.Instance.UpdateBattle (false, (short)_sendPlayerRate.Value, (int)_userData.player_point);
		}
	}

	public long GetLongTransformData()
	{
		// Packs the current _position and _angleY into one long through the shared serializer, or
		// returns 0 when there is none.
		if (_paramSerializer == null) {
			return 0;
		}

		_paramSerializer.Serialize( _position, _angleY );
		return _paramSerializer._data;
	}

	// カメラ距離を考慮して、SEが聞こえるか決めて再生する関数
	protected void PlaySEConsiderCameraDistance(SoundManager.SE_Type seType)
	{
		// Plays from the player's transform position and leaves it to IngameCamera whether the
		// sound is audible.
		IngameCamera.PlaySEConsiderCameraDistance (seType, transform.position);
	}

	// 移動パーティクルをセットする
	protected void SetMoveParticle(bool active)
	{
		if(_moveParticle == null) return;
		// Skipping when the state already matches avoids restarting the emitter every frame, since
		// the callers run this per frame.
		if(_moveParticle.isEmitting == active) return;

		if(active)
		{
			_moveParticle.Play();
		}
		else
		{
		    _moveParticle.Stop();
		}
	}

	// 移動パーティクルをセットする
	protected void SetMoveTurboParticle(bool active)
	{
		if(_moveTurboParticle == null) return;
		if(_moveTurboParticle.isEmitting == active) return;

		if(active)
		{
			_moveTurboParticle.Play();
		}
		else
		{
			_moveTurboParticle.Stop();
		}
	}

	//キャラのアニメーションの変更
	protected override void ChangeAnimation( string name, bool isForce = false )
	{
		// Overrides the base animation call so it is forwarded to the spawned character. Before
		// SetCharacter, the call does nothing.
		if(_playerCharacter != null)
		{
			_playerCharacter.ChangeAnimation( name, isForce );
		}
	}

	// 初期化処理
	protected void InitParam()
	{
		// Shared by Start and RPCRespawn, so every life starts from the default stats with no
		// items, no EX ammo and zero kills.
		_baseParam.HP.Value = t_defaultHP.Value;
		_baseParam.MaxHP.Value = _baseParam.HP.Value;
		if(_HPGaugeRight != null)
		{
			_HPGaugeRight.SetGaugeLength( _baseParam.MaxHP.Value * 0.4f + 16.0f, _baseParam.MaxHP.Value * 0.4f );
		}

		_isTurbo = false;

		_currentAttackPower.Value					= t_defaultAttackPower.Value; // 現在攻撃力
		_maxAttackCount.Value					= t_defaultMaxAttackCount.Value; // 現在の最大攻撃回数
		// The counters start full: 4 normal shots and 1 EX shot are available right away.
		_currentAttackCount.Value					= t_defaultMaxAttackCount.Value; // 現在の攻撃可能回数
		_attackCountTimer.Value					= 0f; // 現在の通常攻撃回数をチャージする時間をカウントする変数

		_attackChargeRate.Value					= 1.0f; // 現在の通常攻撃回数をチャージする倍率

		_maxExAttackCount.Value					= t_defaultMaxExAttackCount.Value; // 現在の最大EX攻撃回数
		_currentExAttackCount.Value				= t_defaultMaxExAttackCount.Value; // 現在のEX攻撃可能回数
		_attackExCountTimer.Value				= 0f;	// 特殊攻撃回数をカウントする

		_maxTurboTime.Value						= t_defaultTurboTime.Value;	// 最大ブースト可能時間
		_currentTurboTime.Value					= t_defaultTurboTime.Value;	// 現在ブースト時間
		_turboChargeRate.Value					= 1.0f; // ブーストをチャージ（増やす）する倍率

		_lifeChargeRate.Value					= 1.0f; // 現在の体力回復倍率

		// This discards the inspector speed and any speed-up pickups, so speed returns to 4 after
		// a respawn.
		_moveSpeed							= t_playerDefaultMoveSpeed.Value; // 現在の移動速度

		_lastMoveVecOtherPlayer = Vector3.zero;

		// 取得アイテムリストを初期化
        _listGetItem.Clear();

		// アイテム取得情報のリストを0初期化
		for(int i = 0;i < _getItemCount.Length;i++)
		{
			// The item counters are cleared along with the list, which reopens all Apply caps.
			_getItemCount[i] = 0;
		}

        // EX弾を初期化
		_currentExAttackItem = ItemManager.eItemType.None;
		_currentKillCount = 0;
	}

	// 初期化
	protected void Awake()
	{
		// Replaces the secure value objects created at field initialisation with new ones holding
		// the defaults. InitParam later writes the same defaults through .Value.
		_currentAttackPower						= SecureValues.Int( t_defaultAttackPower.Value ); // 現在攻撃力
		_maxAttackCount						= SecureValues.Int( t_defaultMaxAttackCount.Value ); // 現在の最大攻撃回数
		_currentAttackCount					= SecureValues.Int( t_defaultMaxAttackCount.Value ); // 現在の攻撃可能回数
		_attackCountTimer						= SecureValues.Float( 0f ); // 現在の通常攻撃回数をチャージする時間をカウントする変数

		_attackChargeRate						= SecureValues.Float( 1.0f ); // 現在の通常攻撃回数をチャージする倍率

		_maxExAttackCount						= SecureValues.Int( t_defaultMaxExAttackCount.Value ); // 現在の最大EX攻撃回数
		_currentExAttackCount					= SecureValues.Int( t_defaultMaxExAttackCount.Value ); // 現在のEX攻撃可能回数
		_attackExCountTimer					= SecureValues.Float( 0f );	// 特殊攻撃回数をカウントする

		_lifeChargeRate						= SecureValues.Float( 1.0f ); // 現在の体力回復倍率
		_lifeChargeTimer						= SecureValues.Float( 0f ); // 体力回復をカウントする

		_maxTurboTime						= SecureValues.Float( t_defaultTurboTime.Value );	// 最大ブースト可能時間
		_currentTurboTime					= SecureValues.Float( t_defaultTurboTime.Value );	// 現在ブースト時間
		_turboChargeRate						= SecureValues.Float( 1.0f ); // ブーストをチャージ（増やす）する倍率
	}

	// 初期化
	protected override void Start ()
	{
		base.Start();

		// Ownership decides whether this instance plays locally, overriding the inspector flag
		// before InitParam and the branch below.
		_isPlayable = this.IsMine();

		if(_isPlayable)
		{
			// The local player's HP is shown on the screen gauge from InGameUI, and must be
			// assigned before InitParam sizes it.
			_HPGaugeRight = InGameUI.GetPlayerHPGauge();
		}

		InitParam();
	
		if (_isPlayable) {
			if (_collisionParent != null) {
				// The local player's collision objects are turned off. Remote copies handle theirs
				// by distance in UpdateOtherPlayerCollision.
				_collisionParent.SetActive (false);
			}
			InGameObjectManager.SetMyPlayer (this);

			//カメラを登録
			IngameCamera ingameCamera = InGameScene.GetMainCamera ();
			if (ingameCamera != null) {
				ingameCamera.SetTarget (this.gameObject);
			}

			// 攻撃ボタン、ジャンプ、EX攻撃、ブーストボタンをインゲーム入力クラスに登録
			MainGameInput.SetFireButtonDelegate(this.gameObject, "OnPushFireButton");
			MainGameInput.SetJumpButtonDelegate(this.gameObject, "OnPushJumpButton");
			MainGameInput.SetExAttackButtonDelegate(this.gameObject, "OnPushExFireButton");
			MainGameInput.SetTurboButtonOnPushDelegate(this.gameObject, "OnPushTurboButton");
			MainGameInput.SetTurboButtonOnReleaseDelegate(this.gameObject, "OnReleaseTurboButton");

			// ユーザー情報を取得
			_userData = UserDataManager.GetCurrentUserData ();

			// 生成場所をランダムに散らす
			Vector3 playerPos = new Vector3 (Random.Range (-3, 3), 0, Random.Range (-3, 3));
			// The random start offset uses integer Random.Range, so x and z are each -3 to 2.
			// SyncTransForm then broadcasts it right away.
			SetForcePosAngle( playerPos, 0f );

			// NOTICE: 生成時の場所と角度をRPCで同期を行う

			SyncTransForm();
		}
		else
		{
	        // Remote copies get their height from the network and the jump simulation instead of
	        // ground checks, so UpdateGround keeps their _moveY at 0.
	        _enableGroudCheck = false;
		}

		// The particles are forced off at spawn so they only start when movement is detected.
		SetMoveParticle(false);
		SetMoveTurboParticle(false);
	}

	// 更新処理　状態遷移の管理
	protected override void Update ()
	{
		base.Update();

		// Exactly one of the two update paths runs per frame, chosen by ownership.
		if (IsMine())
		{
			UpdateMinePlayer();
		}
		else
		{
			UpdateOtherPlayer();
		}
	}

	// 自分のプレイヤーの処理
	void UpdateMinePlayer()
	{
		// 一番近くのプレイヤーを取得
		_nearPlayer = InGameObjectManager.GetNearPlayer( this, out _nearPlayerLength );

		// _nearPlayer is refreshed before the state handlers because the jump handler and the
		// input callbacks read _nearPlayerLength.
		switch (_state.CurrentState)
		{
		case eState.Wait:
			UpdateWaitStateMine ();
			break;
		case eState.Move:
			UpdateMoveStateMine ();
			break;
		case eState.Jump:
			UpdateJumpStateMine ();
			break;
		case eState.Attack:
			UpdateAttackStateMine();
			break;
		case eState.Dead:
			UpdateDeadStateMine ();
			break;
		}

		// 攻撃を受けた時間が5秒立っていたら、最後に攻撃した敵のIDを初期化　※そんなに時間が立っているのは倒されてるとみなす
		if (_lastAttackerPhotonPlayerID != -1 && Time.time - _lastDamageTime > 5f) {
			_lastAttackerPhotonPlayerID = -1;
		}

		// 落下したか
		CheckFallDead ();

		//RPCを送る時間間隔を計算する
		UpdateRPCInterval();

		//チャットの吹き出しを一定時間たったら閉じる
		UpdateChatBalloon();

		//回復処理
		UpdateHP();

		//ゲージ更新処理
		UpdateHPGauge();

		// プレイヤーの状態を更新
		UpdateMinePlayerStates();

		//UI表示更新処理
		UpdatePlayerUI();
	}

	// 他プレイヤーの処理
	void UpdateOtherPlayer()
	{
		Player MyPlayer = InGameObjectManager.GetMyPlayer ();
		if (MyPlayer != null) {
			// The squared distance is cached before the state handlers for the collision, particle
			// and UI distance checks later in this frame.
			_toMyPlayerSqrLength = (transform.position - MyPlayer.transform.position).sqrMagnitude;
		}

		switch (_state.CurrentState)
		{
		case eState.Wait:
			UpdateWaitStateOther ();
			break;
		case eState.Move:
			UpdateMoveStateOther ();
			break;
		case eState.Jump:
			UpdateJumpStateOther ();
			break;
		case eState.Attack:
			UpdateAttackStateOther();
			break;
		case eState.Dead:
			UpdateDeadStateOther ();
			break;
		}

		//チャットの吹き出しを一定時間たったら閉じる
		UpdateChatBalloon();

		//回復処理
		UpdateHP();

		//ゲージ更新処理
		UpdateHPGauge();

		//UI表示更新処理
		UpdatePlayerUI();

		// 他プレイヤーの判定制御
		UpdateOtherPlayerCollision ();

		// 他プレイヤーのパーティクル制御
		UpdateOtherPlayerParticle();
	}

	// 他プレイヤーのパーティクル制御
	void UpdateOtherPlayerParticle()
	{
		if (_moveParticle != null && _moveTurboParticle != null) {
			// Beyond 80 m the particle objects are deactivated entirely, and this GameObject
			// toggle is separate from Play/Stop in SetMoveParticle.
			if (_toMyPlayerSqrLength > 80 * 80) {
				if (_moveParticle.gameObject.activeSelf == true) {
					_moveParticle.gameObject.SetActive (false);
				}
				if (_moveTurboParticle.gameObject.activeSelf == true) {
					_moveTurboParticle.gameObject.SetActive (false);
				}
				return;
			} else {
				if (_moveParticle.gameObject.activeSelf == false) {
					_moveParticle.gameObject.SetActive (true);
				}
				if (_moveTurboParticle.gameObject.activeSelf == false) {
					_moveTurboParticle.gameObject.SetActive (true);
				}
			}
		}
	}

	// 他プレイヤーの判定を消す
	void UpdateOtherPlayerCollision()
	{
		if (_collisionParent != null) {
			// Only remote players within 5 m keep active colliders.
			if (_toMyPlayerSqrLength > 5 * 5) {
				if (_collisionParent.activeSelf == true) {
					_collisionParent.SetActive (false);
				}
			} else {
				if (_collisionParent.activeSelf == false) {
					_collisionParent.SetActive( true );
				}
			}
		}
	}

	// 移動音の更新 プレイヤーの座標変更の有り無しで切り替える
	void UpdateMoveSound(bool active, bool isTurbo = false)
	{
		if (!IsMine ()) {
			return;
		}

		_moveSoundTimer += Time.deltaTime;

		if (active)
		{
			// While moving, a step sound plays every 0.3 s with a turbo variant; stopping resets
			// the timer, so the next move plays after 0.3 s.
			if (_moveSoundTimer >= 0.3f) {
				if (isTurbo) {
					PlaySEConsiderCameraDistance (SoundManager.SE_Type.MoveTurbo);
				} else {
					PlaySEConsiderCameraDistance (SoundManager.SE_Type.Move);
				}
				_moveSoundTimer = 0f;
			}
		}
		else
		{
			_moveSoundTimer = 0f;
		}
	}

	// 落下して死んだか
	void CheckFallDead()
	{
		if (!IsMine ()) {
			return;
		}
		if (_state.CurrentState == eState.Dead) {
			return;
		}

		// Falling below y -3 zeroes HP and requests death with the last attacker, which may be -1.
		// The Dead check above keeps this from repeating once the state changes.
		if (_position.y <= -3f) {
			_baseParam.HP.Value = 0;
			PlayerManager.RequestRPCDead (GetPhotonPlayerID (), _lastAttackerPhotonPlayerID);
		}
	}

	// プレイヤーの状態を更新
	void UpdateMinePlayerStates()
	{
		// 自分視点じゃなかったら何もしない
		if (!IsMine ()) {
			return;
		}

		// 通常攻撃の回数
		// 攻撃可能回数の最大値 >= 現在の攻撃可能回数
		if (_currentAttackCount.Value >= _maxAttackCount.Value)
		{
			// A full counter clamps to the cap and holds the timer at 0. Otherwise the timer grows
			// by deltaTime times the charge rate and adds one attack when it passes 3 s.
			_currentAttackCount.Value = _maxAttackCount.Value;

			// 計算用タイマーの初期化
			_attackCountTimer.Value = 0;
		}
		else
		{
			// 通常攻撃回数のチャージを時間計測
			_attackCountTimer.Value += Time.deltaTime * _attackChargeRate.Value;

			// _attackCountTimerより時間が経過した場合
			if (_attackCountTimer.Value >= t_attackCountUpTime.Value)
			{
				// 計算用タイマーの初期化
				_attackCountTimer.Value = 0;

				// 通常可能回数の数を増やす
				_currentAttackCount.Value++;
			}
		}

		// 特殊攻撃の回数
		if (_currentExAttackCount.Value >= _maxExAttackCount.Value)
		{
			// The EX counter works the same way with a 20 s threshold, so at charge rate 1.0 an EX
			// shot returns 20 s after being spent.
			_currentExAttackCount.Value = _maxExAttackCount.Value;

			// 計算用タイマーの初期化
			_attackExCountTimer.Value = 0;
		}
		else
		{
			// 特殊攻撃回数のチャージを時間計測
			_attackExCountTimer.Value += Time.deltaTime * _attackChargeRate.Value;

			// _attackExCountTimerより時間が経過した場合
			if (_attackExCountTimer.Value >= t_exAttackCountUpTime.Value)
			{
				// 計算用タイマーの初期化
				_attackExCountTimer.Value = 0;

				// 特殊可能回数の数を増やす
				_currentExAttackCount.Value++;
			}
		}

		// ブーストの可能時間の増減は普通に引き算足し算でよし！
		if (_isTurbo)
		{
			// Turbo drains one second per second. At empty it clamps to 0, plays the refusal sound
			// and requests turbo off.
			_currentTurboTime.Value -= Time.deltaTime;
			if (_currentTurboTime.Value < 0)
			{
				_currentTurboTime.Value = 0;
				SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
				// This only requests. _isTurbo stays true until RPCSetDisableTurbo runs, so the
				// drain branch can repeat on the frames in between.
				OnReleaseTurboButton();
			}
		}
		else
		{
			// While off, turbo refills at _turboChargeRate per second up to the cap, so 5 s at
			// rate 1.0 refills completely.
			_currentTurboTime.Value += (Time.deltaTime * _turboChargeRate.Value);
			if (_currentTurboTime.Value >= _maxTurboTime.Value)
			{
				_currentTurboTime.Value = _maxTurboTime.Value;
			}
		}
	}

	// UI表示更新処理
	void UpdatePlayerUI()
	{
		// フルチャージだったら
		if (IsMine()) {
			// A full counter shows a full gauge. Otherwise the gauge shows timer progress toward
			// the next charge.
			if (_currentAttackCount.Value >= _maxAttackCount.Value)
			{
				MainGameInput.SetAttackGaugeParam (1f, 1f);
			}
			else
			{
				// 攻撃ゲージの値設定
				MainGameInput.SetAttackGaugeParam(_attackCountTimer.Value, t_attackCountUpTime.Value);
			}

			if (_currentExAttackCount.Value >= _maxExAttackCount.Value )
			{
				MainGameInput.SetExAttackGaugeParam(1f, 1f);
			}
			else
			{
				// EX攻撃ゲージの値設定
				MainGameInput.SetExAttackGaugeParam(_attackExCountTimer.Value, t_exAttackCountUpTime.Value);
			}

			// EXアイテムを持っていたら、EX攻撃ボタンを表示する仕組み
			MainGameInput.SetShowExAttackButton( _currentExAttackItem != ItemManager.eItemType.None );

			// ブーストのゲージの値設定
			MainGameInput.SetTurboGaugeParam(_currentTurboTime.Value, _maxTurboTime.Value);

			// 攻撃回数の更新
			MainGameInput.SetAttackCountParam(_currentAttackCount.Value);
		}

		// HPの色
		if (_playerUI != null)
		{
			
			// The overhead HP bar is green inside the safe zone and red outside, for every player.
			if (_isOnSafetyZone) {
				_playerUI.SetHPGaugeColor (Color.green);
			} else {
				_playerUI.SetHPGaugeColor (Color.red);
			}

			// Name, rate and login ID are pushed once per dirty mark rather than every frame.
			if (_isUpdateUI) {
				_playerUI.SetPlayerName (GetPlayerName());
				_playerUI.SetPlayerRate (GetPlayerRate());
				_playerUI.SetPlayerLoginID (GetPlayerLoginID());

				_isUpdateUI = false;
			}

			// プレイヤーごとにUIを持つやり方の場合　自分のUIも書き換える
			if (IsMine () == false) {
				Player MyPlayer = InGameObjectManager.GetMyPlayer ();
				if (MyPlayer != null) {
					bool isActivePlayerUI = _playerUI.gameObject.activeSelf;
					// The overhead UI of remote players is hidden past 50 m from the local player.
					if (_toMyPlayerSqrLength > 50 * 50) {
						if (isActivePlayerUI) {
							_playerUI.gameObject.SetActive (false);
						}
					} else {
						if (isActivePlayerUI == false) {
							_playerUI.gameObject.SetActive (true);
						}
					}
				}
			}
		}
	}

	// HPを回復
	protected void UpdateHP()
	{
		// Regeneration stops when dead or at 0 HP and resets its timer at full HP, so no stored
		// time carries into the next loss.
		if (IsDead ()) {
			return;
		}

		// 体力が0の場合は回復処理をしない
		if (_baseParam.HP.Value <= 0) {
			return;
		}

		if (_baseParam.HP.Value == _baseParam.MaxHP.Value) {
			_lifeChargeTimer.Value = 0f;
			return;
		}

		_lifeChargeTimer.Value += Time.deltaTime * _lifeChargeRate.Value;

		// At most 1 HP is gained per frame once 0.05 s has built up. At rate 1.0 that is about 20
		// HP per second when frames are at least 20 per second, with the remainder carried over.
		if (_lifeChargeTimer.Value > 0.05f) {
			_baseParam.HP.Value++;
			_baseParam.ClampHP ();

			_lifeChargeTimer.Value -= 0.05f;
		}
	}

	// HPゲージを更新処理
	protected void UpdateHPGauge()
	{
		if (_HPGauge != null) {
			// Both gauges receive the same current and maximum HP every frame.
			_HPGauge.SetParam(_baseParam.HP.Value, _baseParam.MaxHP.Value);
		}

		if (_HPGaugeRight != null) {
			_HPGaugeRight.SetParam(_baseParam.HP.Value, _baseParam.MaxHP.Value);
		}
	}

	// チャットの吹き出しを一定時間立ったら閉じる
	protected void UpdateChatBalloon()
	{
		if (_chatBalloon == null) {
			return;
		}
		if (_textChatBalloon == null) {
			return;
		}

		if (_chatBalloon.activeSelf == false) {
			return;
		}

		_chatBalloonTimer -= Time.deltaTime;

		// Closing also clears the text, so a balloon reopened later never shows stale text.
		if (_chatBalloonTimer < 0f) {
			_textChatBalloon.text = string.Empty;
			_chatBalloon.SetActive (false);
		}
	}

	// 自分のプレイヤー用 距離によってRPCの送信頻度を変更する
	protected void UpdateRPCInterval()
	{
		if (!IsMine()) {
			return;
		}

		// The default is set first so each branch only has to widen it.
		_sendRPCTransformInterval.Value = IngameObject.t_defaultSendRPCTransformInterval;

		if (_nearPlayer != null) {
			if (_nearPlayerLength < t_fullSyncLength) {
				_sendRPCTransformInterval.Value = IngameObject.t_defaultSendRPCTransformInterval;
			} else {
				// The interval grows linearly with distance, then by ×1.25 past 50 m, ×1.5 more
				// past 100 m and ×2 more past 150 m. At 110 m it becomes (base+4.5)×1.875.
				_sendRPCTransformInterval.Value = IngameObject.t_defaultSendRPCTransformInterval + (_nearPlayerLength - t_fullSyncLength) / t_fullSyncLength;
				if (_sendRPCTransformInterval.Value < IngameObject.t_defaultSendRPCTransformInterval) {
					_sendRPCTransformInterval.Value = IngameObject.t_defaultSendRPCTransformInterval;
				}

				if (_nearPlayerLength > t_suitableSyncLength) {
					_sendRPCTransformInterval.Value *= 1.25f;
				}
				if (_nearPlayerLength > t_suitableSyncLength * 2.0f) {
					_sendRPCTransformInterval.Value *= 1.5f;
				}
				if (_nearPlayerLength > t_suitableSyncLength * 3.0f) {
					_sendRPCTransformInterval.Value *= 2f;
				}

				// Capped at 30 s while another player exists. With no one else present, the
				// interval is 60 s.
				if (_sendRPCTransformInterval.Value > 30f) {
					_sendRPCTransformInterval.Value = 30f;
				}
			}
		} else {
			_sendRPCTransformInterval.Value = 60f;
		}
	}

	// 自分の方の待機状態
	void UpdateWaitStateMine()
	{
		// Step 0 forces the wait animation once. Setting step to 1 locally lets the input check
		// run in the same frame.
		int step = _state.CurrentStep;
		if (step == 0)
		{
			ChangeAnimation( t_playerAnimWait, true );

			_state.NextStep();
			step = 1;
		}
		if (step == 1)
		{
			//左スティックがタッチされたら
			if (MainGameInput.GetMoveVec () != Vector3.zero) {
				// Any non-zero stick input moves to Move, and the actual motion starts in that
				// handler.
				_state.ChangeState(eState.Move);
			}
		}
	}

	// 自分の方の移動状態
	void UpdateMoveStateMine()
	{
		int step = _state.CurrentStep;
		if (step == 0)
		{
			ChangeAnimation( t_playerAnimMove, true );

			_state.NextStep();
			step = 1;
		}
		if (step == 1)
		{
			MoveFromInput ();
			if (MainGameInput.GetMoveVec () == Vector3.zero) {
				_state.ChangeState( eState.Wait );
				// Releasing the stick sends the resting transform right away, instead of waiting
				// for the next interval-based send.
				SyncTransForm ();
			}
		}
	}

	// 自分の方のジャンプ状態　右スティック入力時　１回ジャンプ
	void UpdateJumpStateMine()
	{
		int step = _state.CurrentStep;
		if (step == 0)
		{
			MoveFromInput();
			ChangeAnimation( t_playerAnimJump, true );
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.NekoJump );
			// Movement is applied before and during the jump, so the player can steer in the air.
			SetJump(t_jumpPower.Value);
			_state.NextStep();
			step = 1;
		}
		if (step == 1)
		{
			MoveFromInput();
			if (IsGround ()) {
				//もし一定距離以下にプレイヤーがいたら
				if (_nearPlayerLength <= t_suitableSyncLength) {
					//ジャンプを終了したのでパケットを送る
					_paramSerializer.Serialize (_position, _angleY);
					// Landing sends the exact touchdown transform only when another player is
					// within 50 m, and resets the send clock.
					PlayerManager.RequestRPCJumpEnd (GetPhotonPlayerID (), _paramSerializer._data);
					_lastSendRPCTransformTime = Time.time;
				}
				// The return to Wait happens whether or not the landing packet was sent.
				_state.ChangeState (eState.Wait);
			}
		}
	}

	// 自分の方の攻撃状態
	void UpdateAttackStateMine()
	{
		// Step 0 stops the movement effects and the step sound. After that the player cannot move
		// until t_attackTime has passed.
		switch (_state.CurrentStep)
		{
		case 0:
			MoveFromInput();
			ChangeAnimation( t_playerAnimAttack, true );

			UpdateMoveSound (false);
			SetMoveParticle(false);
			SetMoveTurboParticle(false);

			_state.NextStep();
			break;
		case 1:
			_state.UpdateStepTimer();
			// After 0.26 s of step time the state drops back to Wait.
			if (_state.StepTimer > t_attackTime.Value) {
				_state.ChangeState( eState.Wait );
			}
			break;
		}
	}

	// 自分の状態：死んだ状態
	void UpdateDeadStateMine()
	{
		// The death sequence runs once in step 0, and step 1 idles until RPCRespawn changes the
		// state. Only the local copy scatters items, so drops are not spawned once per client.
		switch (_state.CurrentStep)
		{
		case 0:
			//プレイヤーを消す
			SetEnablePlayerObjectAll( false );
			SetMoveParticle( false );
			SetMoveTurboParticle( false );

			//爆散！
			EffectManager.SetEffect(EffectManager.eEffectType.Dead, transform.position);

			//サウンドを再生
			PlaySEConsiderCameraDistance (SoundManager.SE_Type.DeadBomb);
			PlaySEConsiderCameraDistance (SoundManager.SE_Type.DeadFuga);

			//アイテムをばらまく
			AppearItemOfTheDead();

			_state.NextStep();
			break;
		case 1:
			break;
		}
	}

	// 他ユーザーの移動補間
	bool UpdateMoveOtherPlayer()
	{
		// Returns false when already at the target; the Vector3 comparison in Unity is
		// approximate, so near-equal positions count as arrived.
		if (_position == _syncTargetPosition) {
			return false;
		}

		Vector3 toTargetVec = _syncTargetPosition - _position;
		if (toTargetVec.magnitude == 0.0f) {
			return false;
		}

		// もし高さが違ったら高さを合わせる
		toTargetVec.y = 0f;

		// The horizontal distance is measured after y is zeroed, so height differences never count
		// as distance still to cover.
		float toTargetVecLength = toTargetVec.magnitude;
		toTargetVec.Normalize ();

		float moveSpeed = _moveSpeed;
		if (_isTurbo) {
			moveSpeed *= t_turboSpeedRate.Value;
		}

		// もし目標地点に移動し終わったら　（移動量が目標地点との距離より大きくなったら）
		if (toTargetVecLength < moveSpeed * Time.deltaTime) {

			// Within one frame's step, the position eases 20% toward the target and the angle
			// snaps. Under 0.01 m it is set exactly, so tiny residues do not linger.
			_position = _position * 0.8f + _syncTargetPosition * 0.2f;
			_angleY = _syncTargetAngleY;

			//本当に収束しそうだったらへんな端数がずっと残らないようにピッタリ目標地点にもっていく
			if (toTargetVecLength < 0.01f) {
				_position = _syncTargetPosition;
			}
		}
		else
		{
			// 移動先座標を計算
			Vector3 newPos = _position;
		
			// 目標方向から自分の座標を引いて、スピード指定を乗算する
			toTargetVec = _lastMoveVecOtherPlayer * 0.5f + toTargetVec * 0.5f;
			// The direction is half the last frame's heading and half the true target direction,
			// which smooths turns instead of snapping toward each new packet.
			newPos += toTargetVec * moveSpeed * Time.deltaTime;

			// 移動先からどっち向いてるか計算
			Vector3 dirVec = newPos - _position;
			dirVec.Normalize();
			RotateFromVec( dirVec );

			// 座標を更新
			if (toTargetVecLength > 3f) {
				// Farther than 3 m off, x and z also take 1% of the target position per frame.
				// Height always eases halfway, for example 0 then 0.5, 0.75 toward 1.
				_position.x = _syncTargetPosition.x * 0.01f + newPos.x * 0.99f;
				_position.y = _position.y * 0.5f + _syncTargetPosition.y * 0.5f;
				_position.z = _syncTargetPosition.z * 0.01f + newPos.z * 0.99f;
			} else {
				_position.x = newPos.x;
				_position.y = _position.y * 0.5f + _syncTargetPosition.y * 0.5f;
				_position.z = newPos.z;
			}
			// Stored for the next frame's 50/50 direction blend and reset to zero by InitParam.
			_lastMoveVecOtherPlayer = dirVec;
		}
		return true;
	}

	// 他ユーザーのジャンプ移動補間
	bool UpdateMoveOtherPlayerJump()
	{
		// The jump version moves only x and z. UpdateJumpStateOther owns y while this runs.
		Vector3 toTargetVec = _syncTargetPosition - _position;
		toTargetVec.y = 0f;

		if (toTargetVec.magnitude == 0.0f) {
			return false;
		}

		float toTargetVecLength = toTargetVec.magnitude;
		toTargetVec.Normalize ();

		float moveSpeed = _moveSpeed;
		if (_isTurbo)
		{
			moveSpeed *= t_turboSpeedRate.Value;
		}

		// もし目標地点に移動し終わったら　（移動量が目標地点との距離より大きくなったら）
		if (toTargetVecLength < moveSpeed * Time.deltaTime) {
			// Arrival blending matches the ground version but keeps y untouched.
			_position.x = _position.x * 0.8f + _syncTargetPosition.x * 0.2f;
			_position.z = _position.z * 0.8f + _syncTargetPosition.z * 0.2f;
			_angleY = _syncTargetAngleY;

			//本当に収束しそうだったらへんな端数がずっと残らないようにピッタリ目標地点にもっていく
			if (toTargetVecLength < 0.01f)
			{
				_position.x = _syncTargetPosition.x;
				_position.z = _syncTargetPosition.z;
			}
		}
		else
		{
			// 移動先座標を計算
			Vector3 newPos = _position;

			// 目標方向から自分の座標を引いて、スピード指定を乗算する
			newPos += toTargetVec * moveSpeed * Time.deltaTime;

			// 移動先からどっち向いてるか計算
			Vector3 dirVec = newPos - _position;
			// Unlike the ground version, this uses no heading blend and always applies the 1%
			// target pull.
			RotateFromVec( dirVec );

			// 座標を更新
			_position.x = _syncTargetPosition.x * 0.01f + newPos.x * 0.99f;
			_position.z = _syncTargetPosition.z * 0.01f + newPos.z * 0.99f;
		}
		return true;
	}

	// 他ユーザーの：待機状態
	void UpdateWaitStateOther()
	{
		int step = _state.CurrentStep;
		if (step == 0)
		{
			// Animations here are not forced, and in step 1 move or wait is picked every frame
			// from whether interpolation moved the player.
			ChangeAnimation( t_playerAnimWait );
			_state.NextStep();
			step = 1;
		}
		if (step == 1)
		{
			// Remote movement is inferred from interpolation, since only Wait is ever held in this
			// state for remote copies.
			bool isMove = UpdateMoveOtherPlayer();
			if (isMove) {
				ChangeAnimation( t_playerAnimMove );
				SetMoveParticle( true );

				if (_isTurbo) {
					SetMoveTurboParticle (true);
				} else {
					SetMoveTurboParticle (false);
				}
			} else {
				SetMoveParticle(false);
				SetMoveTurboParticle(false);
				UpdateMoveSound (false);
				ChangeAnimation( t_playerAnimWait );
			}
		}
	}

	// 他ユーザーの：移動状態
	void UpdateMoveStateOther()
	{
		// Remote copies leave Move right away and do all movement inside Wait.
		switch (_state.CurrentStep)
		{
		case 0:
			_state.ChangeState( eState.Wait );
			break;
		}
	}

	// 他ユーザーのジャンプ状態
	void UpdateJumpStateOther()
	{
		// Horizontal interpolation runs every frame of the jump, including the entry step.
		UpdateMoveOtherPlayerJump();
		int step = _state.CurrentStep;
		if (step == 0)
		{
			ChangeAnimation( t_playerAnimJump );
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.NekoJump );
			// The upward step is 0.3×1.35=0.405 per frame and shrinks by gravity×deltaTime each
			// frame until it turns negative.
			_jumpStateMoveY = t_jumpPower.Value * 1.35f;
			_jumpStatePositionY = _position.y;
			_state.NextStep();
			step = 1;
		}
		if (step == 1)
		{
			// The height is built from the private jump values and overwrites _position.y, so
			// network y does not apply mid-jump.
			_jumpStatePositionY += _jumpStateMoveY;
			_jumpStateMoveY -= t_gravity * Time.deltaTime;

			_position.y = _jumpStatePositionY;

			float toPosDiffY = _position.y - _oldPosition.y;

			// 座標差が下方向ならRayを伸ばす
			bool isHit = false;
			if (toPosDiffY < 0f) {
				// The downward cast runs only while falling, from 1 m above the transform position
				// with radius 0.2, over 1 m plus the (negative) drop since the previous frame.
				isHit = Physics.SphereCast(transform.position + Vector3.up, 0.2f, Vector3.down, out _raycaseHit, toPosDiffY + 1f, GameDef.GetGroundTreatedLayerMask());
			}

			if (isHit) {
				// On hitting ground, height snaps to the network target and the jump ends.
				// RPCJumpEnd can end it earlier.
				_position.y = _syncTargetPosition.y;
				_state.ChangeState (eState.Wait);
			}
		}
	}

	// 他ユーザーの攻撃状態
	void UpdateAttackStateOther()
	{
		// While moving, the position takes a further 10% pull to the target and the angle snaps,
		// so a shooter catches up fast to where the shot was fired.
		if (UpdateMoveOtherPlayer()) {
			_position = _position * 0.9f + _syncTargetPosition * 0.1f;
			_angleY = _syncTargetAngleY;
		}

		switch (_state.CurrentStep)
		{
		case 0:
			ChangeAnimation( t_playerAnimAttack, true );

			_state.NextStep();
			break;
		case 1:
			_state.UpdateStepTimer();
			if( _state.StepTimer > t_attackTime.Value ){
				_state.ChangeState( eState.Wait );
			}
			break;
		}
	}

	// 他ユーザーの：死んだ状態
	void UpdateDeadStateOther()
	{
		// Same visuals as the local death, but without the item scatter, so items are spawned only
		// on the owning client.
		switch (_state.CurrentStep)
		{
		case 0:
			//プレイヤーを消す
			SetEnablePlayerObjectAll( false );
			SetMoveParticle( false );
			SetMoveTurboParticle( false );

			//爆散！
			EffectManager.SetEffect(EffectManager.eEffectType.Dead, transform.position);

			//サウンドを再生
			PlaySEConsiderCameraDistance (SoundManager.SE_Type.DeadBomb);
			PlaySEConsiderCameraDistance (SoundManager.SE_Type.DeadFuga);

			_state.NextStep();
			break;
		case 1:
			break;
		}
	}
	
	// パッドからの入力に応じて、移動
	void MoveFromInput()
	{
		// Without the input singleton no movement happens, and the particle and sound code below
		// is skipped too.
		if(SingletonMonoBehaviour<MainGameInput>.Instance == null) return;

		// 移動量を計算
		Vector3 speedVec = Vector3.zero;

		// カメラの方向を取得
		IngameCamera ingameCamera = SingletonMonoBehaviour<IngameCamera>.Instance;
		// The stick magnitude scales speed when turbo is off; a stick at 0.5 tilt moves at half
		// speed.
		float magnitude = MainGameInput.GetMoveVec ().magnitude;
		if (ingameCamera != null && magnitude != 0f)
		{
			Vector3 cameraForward = ingameCamera.GetFront();
			Vector3 cameraRight = ingameCamera.GetRight();

			// xz平面の前方向ベクトルを取得
			Vector3 padInput = (Vector3)MainGameInput.GetMoveVec ();
			// The stick's y axis becomes world z, so stick up means camera forward once the
			// direction is mapped below.
			padInput.x = MainGameInput.GetMoveVec ().x;
			padInput.y = 0;
			padInput.z = MainGameInput.GetMoveVec ().y;

			cameraForward.y = 0;
			cameraRight.y = 0;
			// 方向ベクトルを正規化
			cameraForward = cameraForward.normalized;
			cameraRight = cameraRight.normalized;
			padInput = padInput.normalized;

			// Camera forward and right are flattened and normalised, so camera pitch never changes
			// ground speed.
			Vector3 speedDirVec = (cameraForward * padInput.z) + (cameraRight * padInput.x);
			speedVec.x = speedDirVec.x * _moveSpeed * Time.deltaTime;
			speedVec.z = speedDirVec.z * _moveSpeed * Time.deltaTime;
			if (_isTurbo) {
				speedVec *= t_turboSpeedRate.Value;
			} else {
				// Either turbo or stick tilt scales the step, never both.
				speedVec *= magnitude;
			}

			// 移動ベクトルから向きをセット
			RotateFromVec( speedVec );
		}

		// 移動ベクトルを座標に加える
		_position += speedVec;

		// パーティクル表示を更新
		if (speedVec != Vector3.zero)
		{
			// Particles and step sound follow whether this frame produced any motion.
			SetMoveParticle(true);

			UpdateMoveSound (true, _isTurbo);

			if (_isTurbo)
			{
				SetMoveTurboParticle(true);
			}
			else
			{
				SetMoveTurboParticle(false);
			}
		}
		else
		{
			UpdateMoveSound (false);
			SetMoveParticle(false);
			SetMoveTurboParticle(false);
		}
	}

	// 地面に立っているかどうかを判定する処理
	protected override void UpdateGround()
	{
		// A one-frame skip flag lets other code bypass ground checking for a single frame and
		// clears itself.
		if (_skipGroudCheckOneFrame) {
			_skipGroudCheckOneFrame = false;
			return;
		}

		// 接地判定を行わない場合、常に地につかない状態
		if (!_enableGroudCheck)
		{
			// With ground checks off, gravity is never added, so y changes only from other code.
			_moveY = 0;
			return;
		}

		// 落下重力
		_moveY -= t_gravity * Time.deltaTime;

		// Rayの飛んで行く距離
		bool isHit = false;
		// The cast length uses the drop since the last cast. A drop of 0.3 gives a 0.7 m cast from
		// 1 m above the transform.
		float toPosDiffY = _position.y - _lastRaycastPosY;

		// 座標の差分が下方向なら、Rayを伸ばしてみる
		if (toPosDiffY < 0) {
			// The same sphere is cast both ways, and when not descending the length is a fixed 1
			// m.
			isHit = Physics.SphereCast(transform.position + Vector3.up, 0.2f, Vector3.down, out _raycaseHit, toPosDiffY + 1f, GameDef.GetGroundTreatedLayerMask());
		} else {
			isHit = Physics.SphereCast(transform.position + Vector3.up, 0.2f, Vector3.down, out _raycaseHit, 1f, GameDef.GetGroundTreatedLayerMask());
		}

		if (isHit)
		{
			_moveY = 0;
			_isGround = true;
		}
		else
		{
			_isGround = false;
		}

		// The reference height is saved for the next frame's drop measurement.
		_lastRaycastPosY = _position.y;
	}

	/// <summary>
	/// Only the owner sends, and it resets the send clock so UpdatePosition's interval counts from
	/// this send.
	/// </summary>
	protected void SyncTransForm()
	{
		//座標や角度を同期するRPCを設定する
		if (IsMine ()) {
			_paramSerializer.Serialize (_position, _angleY);
			PlayerManager.RequestRPCUpdateTransform (GetPhotonPlayerID (), _paramSerializer._data);
			_lastSendRPCTransformTime = Time.time;
		}
	}

	//　座標の更新
	override protected void UpdatePosition()
	{
		// 落下速度をポジションに代入
		_position.y += _moveY;

		//自分視点の処理　送受信が必要
		if (IsMine ()) {

			// 座標が違ったら更新する
			bool isUpdate = (_oldPosition != _position);
			// Sends are chosen only after a position change, so a standing player sends nothing
			// interval-based.
			bool isSend = false;

			float nowTime = Time.time;

			// ポジションが更新されていたら座標を反映する
			if (isUpdate) {

				// もし、CharacterControllerなら、その通りに反映する
				if (_characterController != null) {
					// With a CharacterController, the requested delta goes through Move, and the
					// collision-adjusted transform becomes the new _position. When disabled, for
					// example while dead, the position is re-read unchanged.
					if (_characterController.enabled == true) {
						Vector3 dirVec = _position - _oldPosition;
						_characterController.Move (dirVec);
					}
					_position = transform.position;
				}
				else if (_rigidbody != null) {
					// Rigidbodyを持ってる場合、速度に変更を加える
					Vector3 dirVec = _position - _oldPosition;

					// Update座標反映なので、Update一回の時間漏れが出ないように、1秒に補正する
					if (Time.deltaTime != 0f) {
						// For a Rigidbody, the per-frame delta becomes a per-second velocity. For
						// example 0.05 m at 0.02 s gives 2.5 m/s.
						dirVec /= Time.deltaTime;
					}

					_rigidbody.velocity = dirVec;
					_position = transform.position;
				}
				else {
					// もし無ければ普通に反映
					transform.position = _position;
				}

				//一つ前のカウント位置を登録
				_oldPosition = _position;

				//ある程度時間がたったら、新しい値を送信する設定
				if (Mathf.Abs (nowTime - _lastSendRPCTransformTime) >= _sendRPCTransformInterval.Value) {
					// The send check runs only when moved, using the distance-based interval from
					// UpdateRPCInterval.
					isSend = true;
				}
            }
			//※動いてないのにずっと重力が働く＆コントロールされず慣性のままにならないようにResetを行う
			//ポジションが更新されていない　かつ、Rigidbodyを持っている場合　かつ、Velocityに値が入っているなら、０にする
			else if (_rigidbody != null && _rigidbody.velocity != Vector3.zero)
			{
				// A Rigidbody that stopped moving has its velocity cleared, so it does not drift
				// on momentum or gravity.
				_rigidbody.velocity = Vector3.zero;
			}

			if (isSend) {
				SyncTransForm ();
			}
		}
		//他視点処理 VelocityをゼロにするだけだとGravity分下方向に動いてしまう為、CharacterControllerに代入
		else
		{
			// 前と比べて座標が変わっていたら座標を反映する
			if (transform.position != _position) {

				// もし、CharacterControllerなら、Moveでそのまま移動はできないので、transform.positionを強制的に操作
				if ((transform.position - _position).sqrMagnitude < 0.0001f) {
					// かなり近づいたら、強制的に座標を合わせる
					transform.position = _position;
				} else {
					// 算出した座標を入れる
					// _characterController.Moveで動かすだけでは座標がうまくいかなかったため
					Vector3 setPos = _position;
					// Remote copies write the transform directly. Both branches assign the same
					// position, and the near check only separates tiny differences.
					transform.position = setPos;
				}
			}

			// _oldPosition follows _position each frame on remote copies; UpdateJumpStateOther
			// reads it to detect falling.
			_oldPosition = _position;
		}
	}

	// 回転の更新
	protected override void UpdateRotation()
	{
		// The owner applies its angle at once. Remote copies ease 40% per frame and snap when
		// within 1 degree squared, or when the raw difference exceeds 180°.
		bool isUpdate = (_oldAngleY != _angleY);

		Vector3 nextRotation = new Vector3( 0, _angleY, 0 );

		//自分視点の処理　送受信が必要
		if (IsMine ()) {
			if (isUpdate) {
				transform.eulerAngles = nextRotation;
				_currentEulerAngle = nextRotation;

				// 一つ前のカウント位置を登録
				_oldAngleY = _angleY;
			}
		}
		//他視点処理
		else
		{
			if (_currentEulerAngle != nextRotation) {
				// The difference is taken without wrap-around, so 350° to 10° reads as 340 and
				// snaps instead of easing the long way round.
				float angleDiff = Mathf.Abs(_currentEulerAngle.y - _angleY);		// 次回から180以下に補正されるぜ
				if (angleDiff > 180f) {
					transform.eulerAngles = nextRotation;
					_currentEulerAngle = nextRotation;
				} else {
					_currentEulerAngle = _currentEulerAngle * 0.6f + nextRotation * 0.4f;
					transform.eulerAngles = _currentEulerAngle;

					if ((_currentEulerAngle - nextRotation).sqrMagnitude < 1) {
						transform.eulerAngles = nextRotation;
						_currentEulerAngle = nextRotation;
					}
				}
			}
		}
	}

	// どれだけ与えるダメージを算出
	short GetCalcAttackPower()
	{
		// The integer Random.Range excludes its maximum, so this rolls 80% to 100% inclusive, for
		// example 800 to 1000 for 1000.
		return (short)Random.Range((int)(_currentAttackPower.Value * 0.8f), _currentAttackPower.Value + 1);
	}

	// ショットの番号を進める
	void AddShotCount()
	{
		_shotCount++;
		// Shot IDs cycle through 0 to 9999 so they fit in the short sent with each shot.
		if (_shotCount > 9999) {
			_shotCount = 0;
		}
	}

	public override void OnTriggerEnterSafety(Collider other)
	{
		base.OnTriggerEnterSafety (other);
		if (IsMine()) {
			// Only the owner reacts to the trigger. Other clients learn of the change through the
			// safe-zone RPC, which sets the flag on their copy.
			_isOnSafetyZone = true;

			// BGM関連
			InGameScene.SetSafetyBGM();

			// 満腹RPC送る
			PlayerManager.RequestRPCSetEnableSafezone (_photonPlayerID);
            // The notification is shown only on the local player's screen.
            IngameNotification.AddNotification("安全地帯に入りました。");
		}
	}

	public override void OnTriggerExitSafety(Collider other)
	{
		base.OnTriggerExitSafety (other);
		// Leaving is mirrored the same way: the flag locally, then the disable RPC for the other
		// clients.
		if (IsMine()) {
			_isOnSafetyZone = false;

			// BGM関連
			InGameScene.SetGameZoneBGM();

			// 空腹RPC送る
			PlayerManager.RequestRPCSetDisableSafezone (_photonPlayerID);
            IngameNotification.AddNotification("安全地帯から退出しました。");
		}
	}

	// ダメージを食らった時（IMPORTANT:自分視点のみ呼ばれる）
	public override void OnDamage(short attackerPhotonPlayerID, int damage)
	{
		base.OnDamage (attackerPhotonPlayerID, damage);
		// Dead players take no damage, and only the owner applies it.
		if (_state.CurrentState == eState.Dead) {
			return;
		}

		if (IsMine ()) {
			// No damage is taken while either the victim or the attacker is inside the safe zone.
			if (_isOnSafetyZone) {
				return;
			}

			// 弾を受けた相手が安全地帯にいたら、ダメージを受けないようにする
			Player attackerPlayer = InGameObjectManager.GetPlayerFromPhotonPlayerID (attackerPhotonPlayerID);
			if (attackerPlayer != null) {
				if (attackerPlayer.IsOnSafetyZone ()) {
					return;
				}
			}

			// パラメータを減らす
			_baseParam.SubHP (damage);

			// 自分のプレイヤーIDと同じだったら 誰にも当てられてないから -1
			_lastAttackerPhotonPlayerID = attackerPhotonPlayerID;
			// A self-hit clears the attacker so a resulting death credits no one.
			if (_lastAttackerPhotonPlayerID == _photonPlayerID) {
				_lastAttackerPhotonPlayerID = -1;
			}
			// The damage time starts the 5 s window in which falls are still credited to this
			// attacker.
			_lastDamageTime = Time.time;

			// このタイミングでやったのは、被弾したときにたまにObjectが消えないように反映ミスっぽいからここでサクッと反映　同時にそのとき与えたダメージも反映してHPをマイナス表示しないようにする
			PlayerManager.RequestRPCSyncHPAndDamage( GetPhotonPlayerID(), (short)GetMaxHP(), (short)GetHP(), (short)damage );

			//カメラシェイク
			IngameCamera.SetCameraShake(0.1f, 0.125f, 0, this.transform.position);

			//HPが0になったら
			if (_baseParam.IsDeadHP()) {
				// Death is requested right after the HP sync, and the Dead state itself arrives
				// through RPCDead.
				PlayerManager.RequestRPCDead(GetPhotonPlayerID(), _lastAttackerPhotonPlayerID);
			}
		}
	}

	// 撃ボタンを押した
	public void OnPushFireButton()
	{
		// Firing is allowed from Wait, Move or Attack, so shots can be chained during the attack
		// animation.
		if ((_state.CurrentState != eState.Wait) && (_state.CurrentState != eState.Move) && (_state.CurrentState != eState.Attack))
		{
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			return;
		}

		if (_isOnSafetyZone) {
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			return;
		}

		// 攻撃回数がないと撃てないようにする処理
		if (_currentAttackCount.Value <= 0)
		{
            // 無いよ！って伝える音
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			return;
		}

		// 攻撃の発生ポジションを指定
		Vector3 shotSpawnPosition = _position;
		if (_shotPos != null) {
			shotSpawnPosition = _shotPos.transform.position;
		}

		// 射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
		_paramSerializer.Serialize( shotSpawnPosition, _angleY );
        // Both packets use the shared serializer, so each _data must be read right after its
        // Serialize call.
        long shotdata = _paramSerializer._data;

		// シューターの座標・角度をデータに
		_paramSerializer.Serialize( _position, _angleY );
		long shooterdata = _paramSerializer._data;

		// Far from everyone (over 50 m) the shot only runs locally via RPCShoot; otherwise it is
		// broadcast. In both cases the count drops and the shot ID advances.
		short attackPower = GetCalcAttackPower();

		// 距離が一定範囲内だったら、同期率を高くしてRPC送信する
		// ShotOwnerの番号は撃ったプレイヤーのやつ
		if (_nearPlayerLength > t_suitableSyncLength) {
			//自分の中でもRPC送る
			RPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Normal, shotdata, shooterdata, attackPower);
		} else {
			//いままでどおり他のプレイヤーに送信する
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Normal, shotdata, shooterdata, attackPower);
		}

		// 攻撃可能回数を減らす
		_currentAttackCount.Value--;

		// 番号を進める
		AddShotCount();
	}

	// ジャンプボタンを押した
	public void OnPushJumpButton()
	{
		// Jumping is allowed only from Wait or Move. The jump start is broadcast only when someone
		// is within 50 m.
		if (_state.CurrentState != eState.Wait && _state.CurrentState != eState.Move) {
			return;
		}

		// The state changes locally at once, without waiting for any RPC round trip.
		_state.ChangeState (eState.Jump);

		//もし一定距離以下にプレイヤーがいたら
		if (_nearPlayerLength <= t_suitableSyncLength) {
			//自分の中でもRPC送る
			PlayerManager.RequestRPCJump (GetPhotonPlayerID());
		}
	}

	// 特殊攻撃ボタンを押した
	public void OnPushExFireButton()
	{
		// Unlike the normal shot, a missing EX item returns silently, without the refusal sound.
		if ((_state.CurrentState != eState.Wait) && (_state.CurrentState != eState.Move) && (_state.CurrentState != eState.Attack))
		{
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			return;
		}

		// EX弾を持ってないなら
		if (_currentExAttackItem == ItemManager.eItemType.None)
		{
			// ボタンを押しても何も発射しないよ
			return;
		}

		if (_isOnSafetyZone) {
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			return;
		}

		// 攻撃可能回数がないと撃てないようにする処理
		if (_currentExAttackCount.Value <= 0)
		{
			// 無いよ！って伝える音
			SoundManager.PlaySE(SoundManager.SE_Type.ButtonNG);
			// Out of EX charges, the shot is refused with a sound; the item itself stays loaded.
			return;
		}

		// 攻撃の発生ポジションを指定
		Vector3 shotSpawnPosition = _position;
		if (_shotPos != null) {
			shotSpawnPosition = _shotPos.transform.position;
		}
		short attackPower = GetCalcAttackPower();

		// The shooter packet is serialized first, because each case below reuses the serializer
		// for the projectile packets.
		_paramSerializer.Serialize( _position, _angleY );
		long shooterdata = _paramSerializer._data;

		switch (_currentExAttackItem)
		{
		// Every EX case broadcasts; none takes the local-only path used by normal shots.
		case ItemManager.eItemType.ExAttackRocket:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
			_paramSerializer.Serialize( shotSpawnPosition, _angleY );

			// 追加表示
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Rocket, _paramSerializer._data, shooterdata, attackPower);

			break;
		// The two rockets spawn 0.5 m either side along transform.right, each with its own damage
		// roll and the same shot ID.
		case ItemManager.eItemType.ExAttackTwinRocket:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ（一つ目）
			_paramSerializer.Serialize( shotSpawnPosition + transform.right * 0.5f, _angleY );

			// 追加表示　※一つ目
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.TwinRocket, _paramSerializer._data, shooterdata, attackPower);

			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ（二つ目）

			// もう一回
			attackPower = GetCalcAttackPower();
			// The serializer is overwritten here, after the first request has already read its
			// _data.
			_paramSerializer.Serialize( shotSpawnPosition + transform.right * -0.5f, _angleY );

			// 追加表示　※二つ目
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.TwinRocket, _paramSerializer._data, shooterdata, attackPower);

			break;
		// Three rockets: centre, then +0.5 m and -0.5 m sideways. Each rolls damage separately and
		// all share one shot ID.
		case ItemManager.eItemType.ExAttackTripleRocket:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
			_paramSerializer.Serialize( shotSpawnPosition, _angleY );

			// 追加表示
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.TripleRocket, _paramSerializer._data, shooterdata, attackPower);

			// もう一回
			attackPower = GetCalcAttackPower();
			_paramSerializer.Serialize( shotSpawnPosition + transform.right * 0.5f, _angleY );

			// 追加表示　※二つ目
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.TripleRocket, _paramSerializer._data, shooterdata, attackPower);

			// もう一回
			attackPower = GetCalcAttackPower();
			_paramSerializer.Serialize( shotSpawnPosition + transform.right * -0.5f, _angleY );

			// 追加表示　※三つ目
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.TripleRocket, _paramSerializer._data, shooterdata, attackPower);

			break;
		// Laser, mine and bomb each send a single projectile from the spawn point.
		case ItemManager.eItemType.ExAttackLaser:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
			_paramSerializer.Serialize( shotSpawnPosition, _angleY );

			// 追加表示
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Laser, _paramSerializer._data, shooterdata, attackPower);

			break;
		case ItemManager.eItemType.ExAttackMine:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
			_paramSerializer.Serialize( shotSpawnPosition, _angleY );

            // 追加表示
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Mine, _paramSerializer._data, shooterdata, attackPower);

            break;
		case ItemManager.eItemType.ExAttackBomb:
			//射撃の弾（ターゲットカーソル）のデータをPhoton送信用データに変えておくよ
			_paramSerializer.Serialize( shotSpawnPosition, _angleY );

			// 追加表示
			PlayerManager.RequestRPCShoot (GetPhotonPlayerID (), _shotCount, (short)ShotManager.eShotType.Bomb, _paramSerializer._data, shooterdata, attackPower);

			break;
		}

		// 攻撃可能回数を減らす
		_currentExAttackCount.Value--;

		// 番号を進める
		AddShotCount();
	}

	// ブーストボタンを押した
	public void OnPushTurboButton()
	{
		// Turbo can start from Wait, Move or Jump, but not Attack or Dead, and only requests the
		// flag change.
		if ((_state.CurrentState != eState.Wait) && (_state.CurrentState != eState.Move) && (_state.CurrentState != eState.Jump))
		{
			return;
		}

		// もうブーストされていたらreturn
		if (_isTurbo) {
			return;
		}

		// _isTurbo turns true only when RPCSetEnableTurbo arrives, so repeated presses before then
		// each send a request.
		PlayerManager.RequestRPCSetEnableTurbo(GetPhotonPlayerID());
	}

	// ブーストボタンを離した
	public void OnReleaseTurboButton()
	{
		// 既にブーストしていなかったらreturn
		if (!_isTurbo) {
			return;
		}

		// Releasing while not in turbo sends nothing.
		PlayerManager.RequestRPCSetDisableTurbo(GetPhotonPlayerID());
	}

	// RPCによるJoin初期化処理
	public void RPCJoinSync( long data, short rate, short maxHP, short hp, uint wincount, uint losecount, float lifeChargeRate, float moveSpeed, short killCount, bool isOnSafety )
	{
		// Join sync unpacks one long into position and angle, then seeds every cached position and
		// angle with it, so interpolation starts at rest instead of sliding from the origin.
		_paramSerializer.Serialize ((ulong)data);

		_position = _paramSerializer.GetPos();
		_oldPosition = _position;

		_syncTargetPosition = _position;
		_lastSyncPosition = _position;
		transform.position = _position;

		_angleY = _paramSerializer.GetAngle();
		_syncTargetAngleY = _angleY;
		_oldAngleY = _angleY;

		_isOnSafetyZone = isOnSafety;

		Vector3 setAngle = new Vector3( 0, _angleY, 0 );
		transform.eulerAngles = setAngle;

		if( _userData != null )
		{
			_userData.rate = rate;
			_userData.wincount = wincount;
			_userData.losecount = losecount;
			_sendPlayerRate.Value = rate;
		}

		// HP and MaxHP are taken as sent, without clamping.
		if(_baseParam != null)
		{
			_baseParam.HP.Value = hp;
			_baseParam.MaxHP.Value = maxHP;
		}

		// Life regen rate and move speed are copied so remote regen and interpolation speed match
		// the owner's upgrades.
		_lifeChargeRate.Value = lifeChargeRate;
		_moveSpeed = moveSpeed;

		_currentKillCount = killCount;
	}

	// RPCによるHPの同期処理
	public void RPCSyncHP( short maxHP, short hp )
	{
		// Plain overwrite of HP and MaxHP, with no effects.
		if(_baseParam != null)
		{
			_baseParam.HP.Value = hp;
			_baseParam.MaxHP.Value = maxHP;
		}
	}

	// RPCによるHPの同期処理
	public void RPCSyncHPAndDamage( short maxHP, short hp, short damage )
	{
		if(_baseParam != null)
		{
			_baseParam.HP.Value = hp;
			_baseParam.MaxHP.Value = maxHP;
		}

		// ダメージ数の表示
		if (SingletonMonoBehaviour<NumEffectManager>.Instance != null) {
			// The damage number pops from the transform with an upward offset, and the damage
			// sound plays; this runs on every client receiving it, including the owner.
			Vector3 numPopOffset = new Vector3 (-0.5f, 0.5f, 0.5f);
			SingletonMonoBehaviour<NumEffectManager>.Instance.Set (damage, NumEffectManager.eNumType.CommonRed, DrawNumberSprite.AnimationType.Pop, transform, Vector3.up, numPopOffset, 1.5f);
		}

		PlaySEConsiderCameraDistance (SoundManager.SE_Type.Damage);
	}

	// RPCによるステート変更
	public void RPCChangeState( short stateID, long data )
	{
		// The state changes first, then position and angle are taken directly, bypassing
		// interpolation targets.
		_state.ChangeState( (eState)stateID );

		_paramSerializer.Serialize ((ulong)data);

		_position = _paramSerializer.GetPos();
		_angleY = _paramSerializer.GetAngle();
		_oldAngleY = _angleY;

		Vector3 setAngle = new Vector3( 0, _angleY, 0 );
		transform.eulerAngles = setAngle;
	}

	// RPCによる射撃
	public void RPCShoot( short shotOwnerPhotonPlayerID, short shotID, short shotType, long shotdata, long playerdata, short attackPower )
	{
		// Dead shooters fire nothing. Otherwise the shooter's transform is applied first so the
		// Attack state starts from the shot's origin.
		if (IsDead()) {
			return;
		}

		// 撃った時の撃ってるプレイヤーの情報を受け取ったやつを反映するよ
		RPCUpdateTransform( playerdata );

		// 弾の速度の受信用データを受け取って、変換します
		_paramSerializer.Serialize ((ulong)shotdata);
		float angleY = _paramSerializer.GetAngle ();
		Vector3 shotPos = _paramSerializer.GetPos ();

		// 角度から方向取得
		Vector3 toVec = Common.GetVectorFromRadAngle (angleY * Mathf.Deg2Rad);

		// 攻撃状態へ
		_state.ChangeState (eState.Attack);

		// 弾を呼ぶ処理
		ShotManager.eShotType shotTypeEnum = (ShotManager.eShotType)shotType;
		// The direction comes from the packed Y angle in degrees, turned into a vector by Common,
		// and the shot keeps the sender's ID and shot number.
		ShotManager.SetShot( shotOwnerPhotonPlayerID, shotID, shotTypeEnum, shotPos, toVec, attackPower );

		// 揺れの強さ
		float swingAmp = 0f;

		// 弾の種類ごとに出す音を変える（攻撃者以外は撃つことは出来ないから、種類で音をかえても違和感はない）
		switch (shotTypeEnum)
		{
		default:
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.NekoShot );
			break;

		case ShotManager.eShotType.Mine:
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.MineSet );
			break;

		case ShotManager.eShotType.Laser:
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.LaserShot );
			break;

		case ShotManager.eShotType.Rocket:
		case ShotManager.eShotType.TwinRocket:
		case ShotManager.eShotType.TripleRocket:
			PlaySEConsiderCameraDistance( SoundManager.SE_Type.RocketShot );
			// Only rockets shake the camera, at 0.3, centred on the shot position.
			swingAmp = 0.3f;
			break;
		}

		//攻撃エフェクト
		EffectManager.SetEffect( EffectManager.eEffectType.Shot, shotPos );

		// 画面を揺らしてみる
		if (swingAmp != 0) {
			IngameCamera.SetCameraShake (swingAmp, swingAmp, 20f, shotPos);
		}
	}

	// RPCによるブースト
	public void RPCSetEnableTurbo()
	{
		// The only place turbo turns on; every client's copy changes only here.
		_isTurbo = true;
	}

	// RPCによるブースト終了
	public void RPCSetDisableTurbo()
	{
		_isTurbo = false;
	}

	// RPCによる安全地帯への侵入
	public void RPCSetEnableSafezone()
	{
		// Entering the safe zone also disables this player's shots through ShotManager, keyed by
		// this player's ID.
		_isOnSafetyZone = true;

		// 安全地帯に入ったタイミングで付近にいる弾全て消す
		SingletonMonoBehaviour<ShotManager>.Instance.DisableTargetPlayerShotAll( GetPhotonPlayerID() );
	}

	// RPCによる安全地帯からの退出
	public void RPCSetDisableSafezone()
	{
		// Leaving only clears the flag; shots are not restored.
		_isOnSafetyZone = false;
	}

	// RPCによる死亡処理
	public void RPCDead()
	{
		// すでに死んでいたら
		if (IsDead()) {
			// Duplicate death RPCs are ignored once the state is Dead.
			return;
		}

		// 倒された側のプレイヤーの場合のみ、ゲームオーバー状態に移行する
		if (IsMine ()) {
			// 敗北した時の自分の順位はキャッシュする
			InGameScene.SetGameOverMyPlayerRank( IngameRanking.GetCurrentMyRank());
			// The owner records its rank and kill count before the count is cleared below.
			InGameScene.SetGameOverMyPlayerKill( _currentKillCount );
		}

		// キルカウントクリア
		_currentKillCount = 0;

		// 死亡したタイミングで付近にいる弾全て消す
		SingletonMonoBehaviour<ShotManager>.Instance.DisableTargetPlayerShotAll( GetPhotonPlayerID() );

		// 死んだ状態に移行して、アニメーション等を行う
		_state.ChangeState( eState.Dead );
	}

	// RPCによる再スポーン処理
	public void RPCRespawn( long data )
	{
		// Respawn applies only to a dead player, so a stray respawn RPC cannot reset a living one.
		if (!IsDead()) {
			return;
		}

		// 再スポーン処理を操作したプレイヤーはInGameCameraの初期化を行う
		if (IsMine ()) {
			// The owner resets the camera and the safe-zone flag before its stats are reset.
			IngameCamera.InitCamera ();

			//SEの初期化
			InGameScene.SetSafezoneFlag (true);
		}
		// Stats are reset before the new position is applied, and the visuals turn back on after
		// that.
		InitParam ();

		// 再スポーンの座標
		_paramSerializer.Serialize ((ulong)data);
		// The spawn position comes from the packed data, and the angle is always reset to 0.
		SetForcePosAngle (_paramSerializer.GetPos (), 0f);

		//生成演出
		SetEnablePlayerObjectAll (true);//プレイヤーを表示
		SetMoveParticle (false);
		SetMoveTurboParticle (false);

		// 待機状態に移行
		_state.ChangeState (eState.Wait);
	}

	// RPCによるジャンプ開始
	public void RPCJump()
	{
		// Remote jump start; UpdateJumpStateOther then runs the simulated arc.
		if (IsDead ()) {
			return;
		}

		_state.ChangeState (eState.Jump);
	}

	// RPCによるジャンプ終了
	public void RPCJumpEnd( long param )
	{
		if (IsDead ()) {
			return;
		}

		// Switching to Wait first stops the simulated arc. The y value then snaps to the synced
		// target after the packed transform is applied.
		_state.ChangeState (eState.Wait);

		// 座標はアレだから、接地した時点での座標もらう
		RPCUpdateTransform (param);

		_position.y = _syncTargetPosition.y;
	}
}
