using UnityEngine;

public class AutoDisableParticle : MonoBehaviour
{
	[SerializeField] private ParticleSystem	_targetParticle;        // 利用するパーティクル
	[SerializeField] private bool			_isDestroy;				// 消えると同時に削除するかの確認

	private bool							_isActiveParticle;		// パーティクルが動作中かどうか

	public bool IsActiveParticle()	{ return _isActiveParticle; }

    /// <summary>
	/// パーティクルのON・OFF
	/// </summary>
    /// <param name="isActive"></param>
	public void SetParticleState(bool isActive)
	{
		if(_targetParticle == null)
		{
			return;
		}

		// Play is called before activating the object. OnEnable then marks it active so Update
		// does not disable it on the same frame.
		if(isActive)
		{
			_targetParticle.Play();
			gameObject.SetActive(true);
		}
		else
		{
			// Stop lets live particles finish, and Update disables or destroys the object once
			// none remain.
			_targetParticle.Stop();
		}
	}

	// Use this for initialization
	void Start()
	{
		if(_targetParticle == null)
		{
			// This fallback runs only in Start, so calling SetParticleState before Start with no
			// assigned system does nothing.
			_targetParticle = GetComponentInChildren<ParticleSystem>();
		}
	}

	/// <summary>
	/// 有効化されると同時に
	/// パーティクルが動作中かどうかをONにする
	/// </summary>
	void OnEnable()
	{
		_isActiveParticle = true;
	}
	
	// Update is called once per frame
	void Update()
	{
		// 死んでいる且つ粒子がなくなったとき
		if(_targetParticle != null && !_targetParticle.IsAlive() && _targetParticle.particleCount == 0)
		{
			_isActiveParticle = false;

			if(_isDestroy)
			{
				// ゲームオブジェクトを削除
				Destroy(gameObject);
			}
			else
			{
				// ゲームオブジェクトを無効化
				gameObject.SetActive(false);
			}
		}
		else
		{
			// まだ動作中
			_isActiveParticle = true;
		}
	}
}
