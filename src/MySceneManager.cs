using System.Collections;
using System.Collections.Generic;

/// <summary>
/// シーン遷移管理
/// </summary>
public class MySceneManager : SingletonMonoBehaviour<MySceneManager>
{
	/// <summary>
	/// シーンタイプ
	/// </summary>
	public enum Scene
	{
		Splash	= 0,//スプラッシュ
		Title	= 1,//タイトル
		Login	= 2,//ログイン
		Room	= 3,//部屋
		InGame	= 4,//ゲーム
		MAX		= 5,//マックス値
	}

	//シーン名
	static private string[] t_SceneNames =
	{
		"splash",
		"title",
		"login",
		"room",
		"inGame"
	};

	//現在のシーン保持変数
	private Scene m_eCurrentSceneNo;

	//フェードの透明度
	private float fadeAlpha;

	//フェード中フラグ
	private bool isFading;

	//フェードカラー
	public UnityEngine.Color fadeColor = UnityEngine.Color.black;
	
	
	/// <summary>
	/// シーン名取得
	/// </summary>
	/// <param name="eSceneNo"></param>
	/// <returns></returns>
	static public string GetSceneName( Scene eSceneNo ) 
	{
		// Enum values index t_SceneNames, so both must stay in the same order; MAX has no name.
		return t_SceneNames[(int)eSceneNo];
	}

	/// <summary>
	/// シーン名からシーン番号取得
	/// </summary>
	/// <param name="sSceneName"></param>
	/// <returns></returns>
	static public Scene GetSceneNoFromName( string sSceneName ) 
	{
		// Unknown names return Splash, the same result as a real match on the first name.
		for ( int nCnt = 0 ; nCnt < (int)Scene.MAX ; ++nCnt )
		{
			if ( t_SceneNames[nCnt] == sSceneName )
			{
				return (Scene)nCnt;
			}
		}

		//見つからなければ0を返す
		return Scene.Splash;
	}

	/// <summary>
	/// 現在のシーン番号取得関数
	/// </summary>
	/// <returns></returns>
	public Scene GetCurrentSceneNo()
	{
		return m_eCurrentSceneNo;
	}

	/// <summary>
	/// 現在のシーン名取得関数
	/// </summary>
	/// <returns></returns>
	public string GetCurrentSceneName()
	{
		return t_SceneNames[(int)m_eCurrentSceneNo];
	}

	/// <summary>
	/// While fading, covers the whole screen in fadeColor at the current alpha.
	/// </summary>
	public void OnGUI(){
		if (isFading) {
			fadeColor.a = fadeAlpha;
			UnityEngine.GUI.color = fadeColor;
			UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height),UnityEngine.Texture2D.whiteTexture);
		}
	}
	/// <summary>
	/// シーン遷移
	/// </summary>
	/// <param name="eSceneNo"></param>
	/// <param name="interval"></param>
	public void LoadScene( Scene eSceneNo , float interval = 0.5f ) 
	{
		// interval is the length of each half, so a full change takes about twice as long.
		StartCoroutine(TransScene(eSceneNo, interval));
	}
	
	/// <summary>
	/// シーン遷移コルーチン
	/// </summary>
	/// <param name="eSceneNo"></param>
	/// <param name="interval"></param>
	/// <returns></returns>
	IEnumerator TransScene( Scene eSceneNo , float interval )
	{
		string scene = t_SceneNames[(int)eSceneNo];

		isFading = true;

		float time = 0f;
		
		//フェードアウト処理
		while (time < interval) {
			// Example: with interval 0.5, alpha is 0.5 after 0.25s.
			fadeAlpha = UnityEngine.Mathf.Lerp(0f,1f,time / interval);
			time += UnityEngine.Time.deltaTime;
			yield return 0;
		}

		// Goes through PhotonNetwork.LoadLevel, which Photon uses for scene sync within a room
		// when that is enabled.
		PhotonNetwork.LoadLevel(scene);


		// The current scene number changes only after the load call, while the screen is fully
		// covered.
		m_eCurrentSceneNo = eSceneNo; 

		time = 0f;

		//フェードイン
		while (time <= interval) {
			fadeAlpha = UnityEngine.Mathf.Lerp(1f,0f,time / interval);
			time += UnityEngine.Time.deltaTime;
			yield return 0;
		}

		isFading = false;

	}

}
