using System.Text;
using UnityEngine;

/// <summary>
/// 色々なデバックの表示用のクラス
/// 
/// DebugManager.AddDebugStringを呼んだ場合のみ
/// こっちの方から画面上の左上に表示される。
/// </summary>
public class DebugManager : SingletonMonoBehaviour<DebugManager>
{
	private int					_debugStringCount;
	private static readonly int	t_maxStringLength = 2048;
	
	private bool _disped = false;				// GUI呼び出しをしたか確認用

	/// <summary>
	/// デバック用のテキストを追加する
	/// </summary>
	/// <param name="debugString">デバック用の文字列</param>
	public static void AddDebugString(string debugString)
	{
		// DebugManagerが起動している場合
		if (DebugManager.Instance)
		{
			// GUI呼び出しだったらクリア処理を入れる
			if (Instance._disped)
			{
				// Clearing waits until the next add after a draw, so the screen keeps showing the
				// last frame's lines until new ones arrive.
				Instance._dispString.Length = 0;
				Instance._debugStringCount	= 0;
				Instance._disped			= false;
			}

			Instance._dispString.Append(debugString + "\n");
			Instance._debugStringCount++;
		}
	}

	/// <summary>
	/// The StringBuilder's starting capacity is 2048 characters. Longer text still appends because
	/// the builder grows.
	/// </summary>
	StringBuilder					_dispString = new StringBuilder(t_maxStringLength);

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// 左Shift押下中はスロー再生
		if (Input.GetKey(KeyCode.LeftShift))
		{
			// デバック映像をスローにする
			Time.timeScale = 0.1f;
		}
		else
		{
			// 通常速度に戻す
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// GUI表示処理
	/// </summary>
	public void OnGUI()
	{
		if (_dispString == null)
		{
			return;
		}

		// メッセージ背景の大きさ設定↓
		int w = 320;
		// Each line gets 16 pixels of background height, so 5 added lines give 80.
		int h = _debugStringCount * 16;

		string val = _dispString.ToString();

		// ↓表示スタイル
		var fs = new GUIStyle();

		// ↓スタイルの状態設定
		var gs = new GUIStyleState();

		// ↓GUIの色を保存
		var _col = GUI.backgroundColor;

		// ↓半透明の黒背景
		GUI.backgroundColor = new Color(0f, 0f, 0f, 0.5f);

		// 背景テクスチャの設定↓
		gs.background = Texture2D.whiteTexture;

		// ↓文字の色設定
		gs.textColor = Color.white;

		fs.normal = gs;

		// ↓背景の上にメッセージ表示をする
		GUI.Label(new Rect(0, 0, w, h), val, fs);

		// ↓GUIの色を元に戻す。↓
		GUI.backgroundColor = _col;

		// 表示したのでクリアフラグをON
		_disped = true;
	}
}
