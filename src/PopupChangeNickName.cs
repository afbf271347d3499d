/*
 * Nickname change popup that runs its own Idle/WaitChange state inside the base Main mode. Yes
 * enforces a 24-hour gap since the last change stored in save data, rejects empty or censored
 * names, sends the update and switches to WaitChange. UpdateMain then polls every frame until the
 * request is no longer busy. On success it stores the time, updates the user data and the room
 * display, and closes. On error it shows a message and returns to Idle with the popup still open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// ニックネーム変更用ポップアップ
/// </summary>
public class PopupChangeNickName : Popup
{
	[SerializeField]
	private InputField _inputField;			// 入力テキスト

	// こいつはトップからあの手この手で呼ばれるので、ローカルでどうにかする
	StateMachine<eState> _state = new StateMachine<eState>();
	private bool _showNameChange = true;	// 「ニックネーム変更」が求められた旨のポップアップを出すか

	// ステータス
	public enum eState
	{
		Idle 	 = 0,
		WaitChange	,
	}

	/// <summary>
	/// ニックネーム変更通知ポップアップを表示するか
	/// </summary>
	/// <param name="show"></param>
	public void SetShowNameChangeFlag(bool show)
	{
		_showNameChange = show;
	}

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

	protected override void UpdateMain()
	{
		base.UpdateMain();

		switch (_state.CurrentState) {
			case eState.Idle:
				UpdateIdle();
				break;
			case eState.WaitChange:
				UpdateWaitChange();
				break;
		}
	}
	
	void UpdateIdle()
	{
	}

	void UpdateWaitChange()
	{
		if (SingletonMonoBehaviour<NetworkManager>.Instance) {
			if (SingletonMonoBehaviour<NetworkManager>.Instance.IsBusy) {
				return;
			}
			// The name is read from the input field again at this point; it is not the value kept
			// from the moment of sending.
			string changeNickName = GetInput();
			if (SingletonMonoBehaviour<NetworkManager>.Instance.LastError != NetworkManager.ErrorType.None) {
				// ニックネーム変更エラー
				PopupManager.OpenPopup("ニックネーム変更エラー : " + SingletonMonoBehaviour<NetworkManager>.Instance.LastError.ToString());
				// On error the popup stays open for another try.
				_state.ChangeState(eState.Idle);
				return;
			}
			else {
				// ニックネーム変更通知
				if (_showNameChange) {
					PopupManager.OpenPopup("ニックネームを" + changeNickName + "に変更しました。");
				}

				// 日付を保存
				SaveDataGlobal save = SaveDataManager.GetCurrentSaveData();
				if (save != null) {
					// Written in a format that DateTime.Parse reads back in ButtonPushYES for the
					// 24-hour check.
					save.lastNameChangeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					SaveDataManager.ExecSave();
				}

				// 即時反映
				UserDataManager.SetCurrentNickName(changeNickName);
				if (SingletonMonoBehaviour<RoomScene>.Instance) {
					SingletonMonoBehaviour<RoomScene>.Instance.SetPlayerNickName(changeNickName);
				}
			}
			ClosePop();
			_state.ChangeState(eState.Idle);
			return;
		}
		else {
			// 通信用オブジェクトがない場合は閉じちゃおうぜ
			ClosePop();
			_state.ChangeState(eState.Idle);
		}
	}
	void UpdateEnd()
	{

	}

	/// <summary>
	/// YESボタンが押された時の処理(ポップアップ処理は親でやっとく)
	/// </summary>
	public override void ButtonPushYES()
	{
		// Ignored while a request is pending, so a second tap cannot send again.
		if (_currentMode != PopMode.Main || _state.CurrentState == eState.WaitChange) {
			return;
		}
		// The result is set before the checks below, and those checks return with the popup left
		// open.
		_currentResult = PopResult.Yes;
		SoundManager.PlaySE(SoundManager.SE_Type.Select);

		// 変更から24時間以内か
		SaveDataGlobal save = SaveDataManager.GetCurrentSaveData();
		if (save != null) {
			if (save.lastNameChangeDate != string.Empty) {
				DateTime lastChangeTime = DateTime.Parse(save.lastNameChangeDate);
				// A change at 10:00 blocks further changes until 10:00 the next day; an empty
				// saved date skips this check.
				if (DateTime.Now < lastChangeTime.AddDays(1.0d)) {
					PopupManager.OpenPopup("名前の変更は24時間に一度可能です。", PopButtonType.OK);
					return;
				}
			}
		}

		string changeNickName = GetInput();
		if (changeNickName == string.Empty || StringCensorship.IsBadStrContent(changeNickName) || StringCensorship.IsBadNicknameContent(changeNickName) ) {
			PopupManager.OpenPopup("使用できない文字が含まれています。");
			return;
		}
		if (SingletonMonoBehaviour<NetworkManager>.Instance) {
			SingletonMonoBehaviour<NetworkManager>.Instance.UpdateNickName(changeNickName);
		}
		// Result handling and closing happen in UpdateWaitChange once the request is no longer
		// busy (or at once, without a NetworkManager).
		_state.ChangeState(eState.WaitChange);
	}
}
