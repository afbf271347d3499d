/*
 * Third-person follow camera. Update turns an orbit angle from the sub-stick input, places the
 * camera at the rotated offset from the target with an optional distance-weighted shake, and looks
 * at the target. Static helpers reset the angle, start a shake, and scale sound volume by distance
 * from the camera.
 */
using UnityEngine;

//ゲーム中のカメラ
public class IngameCamera : SingletonMonoBehaviour<IngameCamera> {

	/// <summary>
	/// In radians, since the angle is passed straight to Sin and Cos.
	/// </summary>
	float _targetAngleY;	//回転角ターゲット
	float _currentAngleY;	//回転角

	[SerializeField]
	private Camera _camera;

	GameObject _target;
	[SerializeField]
	private Vector3 _offset = new Vector3(0,4,-8);

	float _shakeTime;
	float _shakePower;
	float _shakeLength;
	Vector3 _shakePos = Vector3.zero;
	//-----------------------------

	//初期化
	public static void InitCamera()
	{
		if (null == SingletonMonoBehaviour<IngameCamera>.Instance)
		{
			return;
		}
		SingletonMonoBehaviour<IngameCamera>.Instance._targetAngleY = 0;
		SingletonMonoBehaviour<IngameCamera>.Instance._currentAngleY = 0;
	}

	//カメラをシェイク
	public static void SetCameraShake(float time, float power, float length, Vector3 pos)
	{
		if (null == SingletonMonoBehaviour<IngameCamera>.Instance)
		{
			return;
		}
		SingletonMonoBehaviour<IngameCamera>.Instance._shakeTime = time;
		SingletonMonoBehaviour<IngameCamera>.Instance._shakePower = power;
		SingletonMonoBehaviour<IngameCamera>.Instance._shakeLength = length;
		SingletonMonoBehaviour<IngameCamera>.Instance._shakePos = pos;
	}

	//音を鳴らすとき、カメラとの距離でボリュームを調整する
	public static void PlaySEConsiderCameraDistance(SoundManager.SE_Type seType, Vector3 pos)
	{
		float distance = (GetCameraPos () - pos).magnitude;
		// Sounds 50 units or more away are skipped. Closer ones are scaled by distance: at 10
		// units the volume is 0.8, and at 45 units it is 0.1, which is raised to 0.2.
		if (distance >= 50.0f)
		{
			return;
		}
		float rate = distance / 50.0f;
		float vol = 1.0f - rate; 
		if (vol < 0.2f)
		{
			vol = 0.2f;
		}
		SoundManager.PlaySE (seType, vol);
	}

	//カメラポジション
	public static Vector3 GetCameraPos()
	{
		if (null == SingletonMonoBehaviour<IngameCamera>.Instance)
		{
			// With no camera instance, distances are measured from the world origin.
			return Vector3.zero;
		}
		return SingletonMonoBehaviour<IngameCamera>.Instance.transform.position;
	}

	public Vector3 GetFront(){
		return transform.forward;
	}
	public Vector3 GetRight(){
		return transform.right;
	}

	void Start(){
	}

	//ターゲットを設定する。
	public void SetTarget( GameObject target ){
		_target = target;
	}
	//---------------------
	//回転だけ

	void Update(){
		Vector2 sub = MainGameInput.GetMoveVecSub();

		// The target angle turns by 3 radians per second for each unit of horizontal sub-input.
		_targetAngleY += sub.x * 3 * Time.deltaTime;

		// Each frame the current angle covers 30% of the remaining gap: going from 0 toward 1 it
		// reads 0.3, 0.51, then 0.657.
		_currentAngleY = _currentAngleY * 0.7f + _targetAngleY * 0.3f;

		Vector3 shake = Vector3.zero;

		//カメラシェイク判定
		if (_shakeTime > 0) {
			_shakeTime -= Time.deltaTime;

			Vector3 t_term = _shakePos - transform.position;
			// Shake applies only while the camera is within _shakeLength of the source, weaker
			// with distance: at half the length, half the power. A length of 0 shakes at full
			// power wherever the camera is.
			if (t_term.magnitude < _shakeLength || _shakeLength == 0) {
				float power = 1.0f;
				float magni = _shakeLength;
				if (t_term.magnitude != 0 && _shakeLength != 0 ) {
					magni = t_term.magnitude;
					float lenRate = magni / _shakeLength;
					power = 1.0f - lenRate;
				}

				if(power < 0){
					power = 0;
				}
				if(power > 1){
					power = 1;
				}
				float shakePower = _shakePower * power;

				// Each axis gets its own random value within plus or minus shakePower.
				shake.x = Random.Range (-shakePower, shakePower);
				shake.y = Random.Range (-shakePower, shakePower);
				shake.z = Random.Range (-shakePower, shakePower);
			}
		}//if (_shakeTime > 0) {

		if( _target ){
			Vector3 targetPos = _target.transform.position;
			Vector3 term = _offset;

			// offset.x is unused, and offset.z is the orbit radius: angle 0 puts the camera at -8
			// on Z from the target with the default offset, and π/2 puts it at -8 on X.
			term.x = Mathf.Sin (_currentAngleY) * _offset.z;
			term.z = Mathf.Cos (_currentAngleY) * _offset.z;

			Vector3 t_setPos = targetPos + term + shake;
			//Y軸だけは下に行き過ぎないようにする
			if( t_setPos.y < term.y - 1 ){
				t_setPos.y = term.y-1;
			}
			transform.position = t_setPos;

			// Adding the same shake to the look point makes the jitter move the view sideways
			// rather than change where it aims.
			transform.LookAt( _target.transform.position + shake);
		}
	}

}//class IngameCamera : MonoBehaviour {
