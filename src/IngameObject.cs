/*
 * Base class for moving in-game objects. FixedUpdate applies rotation, then position, then the
 * ground check with gravity, so vertical speed set in one step moves the object in the next.
 * Position is written through a CharacterController, a Rigidbody velocity or the transform,
 * whichever is present. Copies not marked as mine lose their CharacterController and get a
 * kinematic Rigidbody in Start, so SetIsMine has to come first. They receive position and angle as
 * one packed 64-bit value that TransformParamSerializer decodes.
 */
using UnityEngine;
using System;
using Belveren;

public class IngameObject : MonoBehaviour {
	/// <summary>
	/// Packs x, y and z at 0.01 units and the angle at 0.1 degrees into 16 bits each, so positions
	/// fit only within about ±327.67 and angles within ±3276.7.
	/// </summary>
	public class TransformParamSerializer{
		public float	_x;
		public float	_y;
		public float	_z;
		public float	_angle;
		public long		_data;	// RPCで送信時に使用[X,Y,Z,角度の各コンポーネントを16bitずつ]

		public TransformParamSerializer(){
		}
		/// 64ビットのデータをデシリアライズ
		public void Serialize(ulong param) {
			// 各コンポーネント用のビットマスク作成
			ulong mask = 65535U;		
			// Despite its name this overload decodes: each masked field is cast to short to
			// restore its sign and then scaled back, so a stored x of 65386 becomes -150 and then
			// -1.5.
			ulong x = 0;		
			ulong y = 0;		
			ulong z = 0;		
			ulong angle = 0;		
			x += mask;
			y += mask << 16;
			z += mask << 32;
			angle += mask << 48;

			// 各コンポーネントを取り出し
			_x = (short)(param & x);		
			_y = (short)((param & y) >> 16);
			_z = (short)((param & z) >> 32);
			_angle = (short)((param & angle) >> 48);

			_x /= 100;
			_y /= 100;
			_z /= 100;
			_angle /= 10;
		}
		// 各コンポーネントを精度落としながら64ビットに16ビットづつで保持して送る
		public void Serialize(short x,short y,short z,short angle) {
			// The fields are added rather than ORed; the ushort casts keep x, y and z inside their
			// own 16 bits, and the angle's extra sign bits shift out past bit 63.
			_data = 0;
			_data += (ushort)x;
			_data += ((long)(ushort)y << 16);
			_data += ((long)(ushort)z << 32);
			_data += ((long)angle << 48);
		}
		public void Serialize(Vector3 pos,float angle) {
			// Scaling and then casting truncates toward zero: a pos.x of 1.234 becomes 123, and an
			// angle of 90.57 becomes 905.
			Serialize((short)(pos.x * 100)
					 ,(short)(pos.y * 100)
					 ,(short)(pos.z * 100)
					 ,(short)(angle * 10));
		}
		// バイトで落とした精度を整数に合わせる
		public void Decrease(Vector3 pos,float angle) {
			// Encoding and then decoding at once leaves _x, _y, _z and _angle at the precision
			// receivers will get, so 1.234 becomes 1.23.
			Serialize(pos,angle);
			Serialize((ulong)_data);
		}
		public Vector3 GetPos(){
			return new Vector3(_x,_y,_z);
		}
		public float GetAngle(){
			return _angle;
		}
	}
	/// <summary>
	/// ゲームオブジェクト共通のパラメータ
	/// </summary>
	public class BaseParam{
		public ISecureValue<int>	HP = SecureValues.Int(0);				// 体力
		public ISecureValue<int>	MaxHP = SecureValues.Int(0);			// 最大体力
		public void SubHP(int param) {
			HP.Value -= param;
			ClampHP();
		}
		public void AddHP(int param) {
			HP.Value += param;
			ClampHP();
		}
		/// <summary>
		/// After any add or subtract, HP ends up in 0..MaxHP: subtracting 30 from 20 HP gives -10,
		/// which is clamped to 0, and IsDeadHP treats that as dead.
		/// </summary>
		public void ClampHP() {
			if(HP.Value>MaxHP.Value){
				HP.Value = MaxHP.Value;
			}else if(HP.Value<0){
				HP.Value = 0;
			}
		}
		public bool IsDeadHP(){
			return HP.Value<= 0;
		}
	}
	
	/// <summary>
	/// UpdateGround subtracts this from _moveY per second of fixed time, while _moveY itself is
	/// added to y once per physics step.
	/// </summary>
	protected static readonly float t_gravity = (1.0f);				// 重力(とりあえずここに)
	protected static readonly float t_defaultSendRPCTransformInterval = (0.125f);				// RPCで自分のTransform送信をする間隔の基本値
	
	[SerializeField]
	protected CharacterController	_characterController;
	[SerializeField]
	protected Rigidbody		_rigidbody;
	[SerializeField]
	protected Animation		_animation;
	[SerializeField]
	protected bool			_enableGroudCheck = true;			// false:接地判定しない [true]
	[SerializeField]
	protected bool			_showDebugInfo = true;				// false:デバッグ情報表示しない [true]
	
	protected bool			_isGround = true;					// [true]:接地中 false:空中
	protected TransformParamSerializer _paramSerializer = new TransformParamSerializer();						// データのシリアライザ
	
	// ポジション
	protected Vector3		_position = Vector3.zero;
	protected Vector3		_oldPosition = Vector3.zero;
	protected Vector3		_syncTargetPosition = Vector3.zero;
	
	// 角度
    protected Vector3		_currentEulerAngle = Vector3.zero; 	// Y軸回転値
	protected float			_angleY;
	protected float			_oldAngleY;
	protected float			_syncTargetAngleY = 0.0f;
	
	protected Renderer[]		_renderers;
	protected CommonSensor[]	_commonSensors;

	protected ISecureValue<float> _sendRPCTransformInterval = SecureValues.Float(0.1f);		// RPCでTransform送信をする時間(常にx秒おきに送れるならorGoodPing値)
	protected float		_lastSendRPCTransformTime = 0.0f;							// Transform送信を最後に行った時間
	protected float		_lastTransformSyncTime = 0.0f;								// Transform受信を最後にした時間
	protected Vector3	_lastSyncPosition = Vector3.zero;							// 最後に受け取った座標
	protected Vector3	_syncPosDelta = Vector3.zero;								// 最後に受け取った時の座標の差分
	
	protected RaycastHit	_raycaseHit;										// レイキャスト命中情報
	protected bool			_skipGroudCheckOneFrame = false;					// DirectionJumpの初動で１フレーム地面を突き抜けないように制御するため
	protected float			_moveY = 0.0f;										// 移動値（Y軸回転値）[Player,Enemyのみ使用]
	/// <summary>
	/// For any starting height below 1000, the first ground check sees a drop and casts.
	/// </summary>
	protected float			_lastRaycastPosY = 1000.0f;							// 前回レイキャスト時の位置(最適化用)

	protected string _currentAnimation = string.Empty;
	protected bool	  _isMine = false;											// 自分のローカルPlayerかどうか
	protected BaseParam _baseParam = new BaseParam();

	public void SetupCommonSensor(){
		// This runs on every enable, so the child sensors are bound to this object again;
		// SetEnableCollisionAll acts on whatever this call found.
		_commonSensors = GetComponentsInChildren<CommonSensor>();
		if(_commonSensors!=null){
			foreach(CommonSensor sensor in _commonSensors){
				if(sensor == null){
					continue;
				}
				sensor.Target = this;
			}
		}
	}
	public void OnEnable() {
		SetupCommonSensor();
	}
	public Vector3 GetLastSyncPosition(){
		return _lastSyncPosition;
	}
	public void SetIsMine(bool isMine){_isMine = isMine;}
	public virtual bool IsMine(){return _isMine;}
	public bool IsGround() { return _isGround; }
	/// <summary>
	/// Within the next FixedUpdate, UpdatePosition applies the jump power first and the skip flag
	/// then stops UpdateGround from zeroing it, so the object rises before any ground test.
	/// </summary>
	public void SetJump(float power) { _moveY = power; _isGround = false;_skipGroudCheckOneFrame = true; }

	// レンダリングON/OFF
	public void SetEnableRendererAll(bool enable) {
		if(_renderers!=null){
			// _renderers is filled in Start, so calls made before Start do nothing.
			foreach(Renderer rend in _renderers){
				if(rend == null){
					continue;
				}
				rend.enabled = enable;
			}
		}
	}
	// コリジョン形状のON/OFF
	public void SetEnableCollisionAll(bool enable) {
		if(_commonSensors!=null){
			foreach(CommonSensor sensor in _commonSensors){
				if(sensor == null){
					continue;
				}
				sensor.gameObject.SetActive(enable);
			}
		}
	}
	// 座標・角度強制セット
	public void SetForcePosAngle(Vector3 pos,float angleY) {
		// Current, previous and sync values are all set to the same position and angle, so the
		// next UpdatePosition and UpdateRotation find no change to apply.
		_position = pos;
		_oldPosition = _position;
		
		_syncTargetPosition = _position;
		
		this.transform.position = _position;
		
		// Y軸回転値
		_angleY = angleY;
		_oldAngleY = _angleY;
		_syncTargetAngleY = _angleY;
		Vector3 vt = new Vector3(0,_angleY,0);
		transform.eulerAngles = vt;
	}
	
	// アニメーション再生
	protected virtual void ChangeAnimation(string name,bool isForce = true) {
		if(_animation){
			// With isForce false, a clip that is already playing keeps running instead of
			// restarting.
			if(false == isForce && _animation.IsPlaying(name)){
				return;
			}
			_animation.Play(name);
			_currentAnimation = name;
		}
	}

	// アニメーションがすべて終了しているかどうかを返す
	protected virtual bool IsEndAnimation() {
		if(_animation){
			return !_animation.isPlaying;
		}
		return true;	// true:終了
	}

	// 角度算出
	protected void RotateFromVec(Vector3 vec) {
		if(vec == Vector3.zero){
			return;
		}
		// Gives the clockwise angle from +Z in the XZ plane, from 0 to 360: (1,0,0) gives 90, and
		// (-1,0,0) gives a Vector3.Angle of 90, which becomes 180 + 90 = 270.
		Vector3 vt = new Vector3(0,0,1);
		vec.y = 0;
		vec.Normalize();
		_angleY = Vector3.Angle(vt, vec);			// Y軸回転値
		if(vec.x<0){
			_angleY = 180 + (180-_angleY);
		}
	}
	
	/// <summary>
	/// [発動ポイント] enabk=trueになるとコール
	/// </summary>
	protected virtual void Start() {
		// レンダラ先行取得
		_renderers = GetComponentsInChildren<Renderer>();
		
		// 座標とか初期化計算
		_position = this.transform.position;
		_oldPosition = _position;
		
		// リモートサイドではRigidbodyはkinematic化
		if(!IsMine() && _rigidbody){
			// For remote copies the Rigidbody no longer responds to forces, and once the
			// CharacterController is destroyed UpdatePosition takes the Rigidbody or transform
			// path.
			_rigidbody.isKinematic = true;
		}
		// 自分のCharacterControllerはDestroy
		if(!IsMine() && _characterController){
			GameObject.Destroy(_characterController);
			_characterController = null;
		}
		// リスト登録(IsMine後)
		InGameObjectManager.AddInGameObject(this);
	
	}
	/// <summary>
	/// [発動ポイント] 毎フレーム呼ばれる
	/// </summary>
	protected virtual void Update() {
	}
	/// <summary>
	/// 毎フレーム再生した時間分の処理はここにまとめて
	/// </summary>
	protected virtual void FixedUpdate() {
		// 回転適用
		UpdateRotation();
		// ポジション更新
		UpdatePosition();
		// 接地確認
		UpdateGround();
	}
	/// <summary>
	/// 接地していなければ落とす
	/// </summary>
	protected virtual void UpdateGround() {
		if(_skipGroudCheckOneFrame){
			//上へジャンプしている初回は判定をスキップ
			_skipGroudCheckOneFrame = false;
			return;	
		}
		// With ground checks off, vertical speed is zeroed every step, so the object neither falls
		// nor keeps a jump.
		if(_enableGroudCheck == false){
			_moveY = 0;
			return;	
		}
		_moveY -= t_gravity * Time.deltaTime;
		
		bool isHitGround = false;
		// 最後に地面チェックした位置から移動してなければレイキャスト処理を省く(重量軽減のため)
		float moveDelta = _position.y - _lastRaycastPosY;
		// A cast runs only when y has dropped since the last check; a rising or unchanged height
		// counts as airborne, so gravity builds up until the next drop triggers a cast.
		if(moveDelta < 0.0f){
			// 落下
			isHitGround = Physics.SphereCast
				(this.transform.position + Vector3.up, 0.2f, Vector3.down, out _raycaseHit, moveDelta + 1, GameDef.GetGroundTreatedLayerMask());	// 1.0f:足の部分の高さをカバー
		}
		// 床に着いたら
		if(isHitGround){
			_moveY = 0;
			_isGround = true;
		}else{
			_isGround = false;
		}
		_lastRaycastPosY = _position.y;
	}
	/// <summary>
	/// 物理更新毎のポジション更新
	/// </summary>
	protected virtual void UpdatePosition() {
		if(_moveY!=0){
			_position.y += _moveY;
		}
		// 更新された？
		if(_oldPosition != _position){
			if(_characterController){
				// なぜかposition直書きはCharacterControllerが上手く処理しないので
				// Moveでカッコ悪いけど更新してる
				Vector3 delta = _position - _oldPosition;
				// The controller can stop the move at a collision, so the real transform position
				// is read back as the new _position.
				_characterController.Move(delta);
				_position = this.transform.position;
			}else if(_rigidbody){
				// ベロシティ(時間で除算しないと10倍で動かしている感じになってしまう・・・Unity5.5.0f)
				Vector3 delta = _position - _oldPosition;
				if(Time.deltaTime!=0f){
					// Dividing by the step time makes the body cover the whole delta in one
					// physics step; for example 0.1 units over 0.02 s gives 5 units per second.
					delta /= Time.deltaTime;
				}
				_rigidbody.velocity = delta;
				// ポジションは物理後の回転を反映させておく
				_position = this.transform.position;
			}else{
				this.transform.position = _position;
			}
			
			// カッコ悪いので条件整理
			_oldPosition = _position;
		}else{
			// リジッドボディならベロシティクリア（でないと斜めに動いたりする)
			if(_rigidbody && _rigidbody.velocity!=Vector3.zero){
				// Clearing leftover velocity keeps the body from drifting when nothing moved this
				// step.
				_rigidbody.velocity = Vector3.zero;
			}
		}
	}
	/// <summary>
	/// 物理更新毎の回転更新
	/// </summary>
	protected virtual void UpdateRotation() {
		// 角度更新？
		bool isUpdateAngle = (_oldAngleY != _angleY);
		Vector3 vt = new Vector3(0,_angleY,0);
		if(isUpdateAngle){
			this.transform.eulerAngles = vt;
			_currentEulerAngle = vt;
			_oldAngleY = _angleY;
		}
	}
#region 生成イベント

	// ダメージ
	public virtual void OnDamage(short attackerPhotonPlayerID,int damage){}

	// 壁へ侵入
	public virtual void OnTriggerEnterWall(Collider other){}
	public virtual void OnTriggerStayWall(Collider other){}
	public virtual void OnTriggerExitWall(Collider other){}
	
	// 安全空間へ侵入
	public virtual void OnTriggerEnterSafety(Collider other){}
	public virtual void OnTriggerStaySafety(Collider other){}
	public virtual void OnTriggerExitSafety(Collider other){}
	
	// ほかのゲームオブジェクトへ侵入
	public virtual void OnTriggerEnterInGameObject(IngameObject objct){}
	public virtual void OnTriggerStayInGameObject(IngameObject objct){}
	public virtual void OnTriggerExitInGameObject(IngameObject objct){}
	
	// プレイヤーへ侵入
	public virtual void OnTriggerEnterPlayer(Player player){}
	public virtual void OnTriggerStayPlayer(Player player){}
	public virtual void OnTriggerExitPlayer(Player player){}

	// アイテムへ侵入
	public virtual void OnTriggerEnterItem(BaseItem item){}
	public virtual void OnTriggerStayItem(BaseItem item){}
	public virtual void OnTriggerExitItem(BaseItem item){}

	// 弾へ侵入
	public virtual void OnTriggerEnterShot(BaseShot shot){}
	public virtual void OnTriggerStayShot(BaseShot shot){}
	public virtual void OnTriggerExitShot(BaseShot shot){}
#endregion
	/// <summary>
	/// Photonによるポジション同期
	/// サーバーから、Transformが更新された時に呼び出される
	/// </summary>
	/// <param name="param">シリアライズ済みのポジションと角度の情報</param>
	public void RPCUpdateTransform(long param){
		// 64bitのint64をデシリアライズ
		_paramSerializer.Serialize((ulong)param);
		
		// The ulong overload has already decoded the value here, so it is back in units and
		// degrees; _syncPosDelta holds the movement between the last two received positions.
		Vector3 pos = new Vector3(_paramSerializer._x,_paramSerializer._y,_paramSerializer._z);
		_syncPosDelta = pos - _lastSyncPosition;	// 合成向けデルタ
		_syncTargetPosition = pos;
		_syncTargetAngleY = _paramSerializer._angle;
		
		_lastSyncPosition = pos;
		
		// 受け取った時間
		_lastTransformSyncTime = Time.time;
	}
}
