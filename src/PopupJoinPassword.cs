using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Password entry dialog; the caller reads the typed text with GetInput after the popup is shown.
/// </summary>
public class PopupJoinPassword : Popup
{
	//------ public メンバ変数宣言ここまで ---

	[SerializeField]
	private InputField _inputField = null;

	//------ private, protected メンバ変数宣言ここまで ---

	//------ public メンバ関数宣言ここまで ---

	// パスワードを取得する
	public string GetInput()
	{
		// A missing input field gives an empty string, which callers cannot tell apart from the
		// player typing nothing.
		if (_inputField == null)
		{
			return string.Empty;
		}

		return _inputField.text;
	}

	//------ public メンバ関数宣言ここまで ---
}
