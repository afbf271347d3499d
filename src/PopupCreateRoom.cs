using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// チャンネル作成リクエスト
/// </summary>
public class PopupCreateRoom : Popup
{
	[SerializeField]
	private InputField _roomNameInputField;			// ルーム名入力テキスト
	[SerializeField]
	private InputField _passwordInputField;			// パスワード入力テキスト
	[SerializeField]
	private InputField _rateInputField;				// レート入力テキスト

	/// <summary>
	/// ルーム名取得
	/// </summary>
	/// <returns>The create room name.</returns>
	public string GetRoomName()
	{
		if (_roomNameInputField) {
			return _roomNameInputField.text;
		}
		return string.Empty;
	}

	/// <summary>
	/// ルーム作成用パスワード取得
	/// </summary>
	/// <returns>The create password.</returns>
	public string GetPassword()
	{
		if (_passwordInputField) {
			return _passwordInputField.text;
		}
		return string.Empty;
	}

	/// <summary>
	/// 設定フリールームレートを取得
	/// </summary>
	/// <returns></returns>
	public int GetRate()
	{
		// Returns -1 for a missing field, empty text or non-numeric text, so -1 covers both unset
		// and invalid input. Negative numbers that parse are returned unchanged.
		if (_rateInputField) {
			if (_rateInputField.text == string.Empty) {
				return -1;
			}
			int getRate = -1;
			if (int.TryParse(_rateInputField.text, out getRate)) {
				return getRate;
			}
		}
		return -1;
	}
}
