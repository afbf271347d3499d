/*
 * Channel switch popup: on Yes it parses the input and passes a valid number to
 * RoomScene.ChangeChannel, otherwise it shows an error popup, and it closes in both cases.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// チャンネル変更
/// </summary>
public class PopupChangeChannel : Popup
{
	[SerializeField]
	private InputField _inputField;			// 入力テキスト

	// とりあえず4桁程度に抑える
	[SerializeField]
	private int _maxChannel = 9999;

	/// <summary>
	/// 入力テキストを取得
	/// </summary>
	/// <returns></returns>
	public string GetInput()
	{
		if (_inputField == null) {
			return string.Empty;
		}
		return _inputField.text;
	}

	/// <summary>
	/// YESボタンが押された時の処理(ポップアップ処理は親でやっとく)
	/// </summary>
	public override void ButtonPushYES()
	{
		if (_currentMode != PopMode.Main) {
			return;
		}
		_currentResult = PopResult.Yes;
		SoundManager.PlaySE(SoundManager.SE_Type.Select);

		int channel = 0;
		bool isError = false;
		if(!int.TryParse(GetInput(), out channel)) {
			isError = true;
		}
		// A failed parse leaves channel at 0, so "12a", "0" and "10000" (with the default maximum)
		// all count as errors.
		if (channel <= 0 || channel > _maxChannel) {
			isError = true;
		}

		if (!isError) {
			RoomScene.ChangeChannel(channel);
		}
		else {
			PopupManager.OpenPopup("チャンネル変更エラー:不正なチャンネル");
		}
		ClosePop();
	}
}
