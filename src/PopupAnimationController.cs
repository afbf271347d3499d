using UnityEngine;

/// <summary>
/// ポップアップのアニメーション切替
/// 単純におなじみの表示用として
/// </summary>
public class PopupAnimationController : MonoBehaviour
{
	// アニメーション種別
	public enum AnimType{
		PopupOpen = 0,
		PopupClose,
	}

	// なんかいろいろ
	Animator _animator;
	float _currentAnimPlayTime; 

	// アニメーター検索
	private bool CheckAnimator()
	{
		if (_animator) {
			return true;
		}
		// The lookup is retried on every call until an Animator is found, so one added later is
		// still picked up.
		_animator = GetComponentInChildren<Animator>();
		if (_animator == null) {
			return false;
		}
		return true;
	}

	// Use this for initialization
	void Start ()
	{
		CheckAnimator();
	}

	/// <summary>
	/// アニメーションをセット
	/// </summary>
	/// <param name="type">Type.</param>
	public void SetAnimation(AnimType type)
	{
		if (!CheckAnimator()) {
			return;
		}
		float blendTime = 0.3f;
		switch (type) {
			case AnimType.PopupOpen:
				_animator.CrossFade("PopupOpen", blendTime, 0);
				break;
			case AnimType.PopupClose:
				_animator.CrossFade("PopupClose", blendTime, 0);
				break;
		}
		// The timer restarts at the call, while the 0.3 s crossfade means the new state only
		// becomes current partway through.
		_currentAnimPlayTime = 0f;
	}

	/// <summary>
	/// アニメーションが終わったか確認する
	/// </summary>
	/// <returns><c>true</c>, if end animation was ised, <c>false</c> otherwise.</returns>
	public bool IsEndAnimation()
	{
		if (!CheckAnimator()) {
			// With no Animator, animations count as finished at once, so open and close complete
			// immediately.
			return true;
		}
		// This compares against the current state's length, which during a crossfade may still be
		// the previous state.
		if (_animator.GetCurrentAnimatorStateInfo(0).length <= _currentAnimPlayTime) {
			return true;
		}
		return false;
	}

	// Update is called once per frame
	void Update ()
	{
		_currentAnimPlayTime += Time.deltaTime;
	}
}
