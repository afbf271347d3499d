using UnityEngine;

/// <summary>
/// シングルトンオブジェクトのベース
/// </summary>
public class SingletonMonoBehaviour <T> : MonoBehaviour where T : MonoBehaviour
{
	/// <summary>
	/// インスタンスをシーン繋ぎでも保持するかどうか
	/// </summary>
	[SerializeField] bool _dontDestroyOnLoad = false;

	/// <summary>
	/// インスタンス
	/// </summary>
	private static T instance;
	/// <summary>
	/// Looks up the first active T once and caches it. It stays null when none exists, so static
	/// callers check for null before use.
	/// </summary>
	public static T Instance
	{
		get
		{
			if( instance == null ){
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}
	
	/// <summary>
	/// awake
	/// シーン繋ぎ保存と重複チェック
	/// </summary>
	protected virtual void Awake()
	{
		// シーン繋ぎでも保持
		if( _dontDestroyOnLoad){
			DontDestroyOnLoad(gameObject);
		}

		//  重複チェック
		CheckInstance();
	}

	/// <summary>
	/// インスタンス継続確認
	/// 重複していれば削除する
	/// </summary>
	protected bool CheckInstance()
	{
		// 空なら自分を保持
		if( this == Instance ) {
			return true;
		}

		// 自分は削除
		Destroy( this );
		return false;
	}

	/// <summary>
	/// ゲームオブジェクトのアクティブ設定
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	public static void SetActiveGameObject(bool active)
	{
		if(Instance == null){
			return;
		}
		Instance.gameObject.SetActive(active);
	}
}
