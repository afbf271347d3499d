/*
 * Options popup that loads three saved settings (sound effects, music, shadows) into toggles in
 * Start and writes each toggle back when it changes. Each change handler copies its toggle into
 * the current save data, calls SaveDataManager.ExecSave at once, and then plays the select sound.
 * The music handler also stops or restarts the lobby music to match the new state.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupGameOption : Popup
{
	//------ public メンバ変数宣言ここまで ---

	[SerializeField]
	private Toggle _toggleSE = null;
	[SerializeField]
	private Toggle _toggleBGM = null;
	[SerializeField]
	private Toggle _toggleShadow = null;

	//------ private, protected メンバ変数宣言ここまで ---

	//------ public メンバ関数宣言ここまで ---

	// Start is called before the first frame update
	protected override void Start()
	{
		// 基底クラスの処理を実行
		base.Start();

		// セーブデータ取得
		SaveDataGlobal data = SaveDataManager.GetCurrentSaveData();
		// Without save data the toggles keep their prefab values. The handlers below then skip
		// saving but still play the select sound.
		if (data != null)
		{
			// 現在のオプション読み込み
			if (_toggleSE)
			{
				_toggleSE.isOn = data.isPlaySE;
			}
			if (_toggleBGM)
			{
				_toggleBGM.isOn = data.isPlayBGM;
			}
			if (_toggleShadow)
			{
				_toggleShadow.isOn = data.isEnableShadow;
			}
		}
	}

	// SE再生のオンオフ切り替えが切り替わったとき呼ばれる
	public void ToggleChangePlaySE()
	{
		// 参照が無ければ実行しない
		if (_toggleSE == null)
		{
			return;
		}

		// 設定保存
		SaveDataGlobal data = SaveDataManager.GetCurrentSaveData();
		if (data != null)
		{
			// Each change saves right away, so a setting persists even if the popup is closed
			// without any confirm step.
			data.isPlaySE = _toggleSE.isOn;
			SaveDataManager.ExecSave();
		}

		// ボタン切り替え時のSE
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
	}

	// BGM再生のオンオフ切り替えが切り替わったとき呼ばれる
	public void ToggleChangePlayBGM()
	{
		// 参照が無ければ実行しない
		if (_toggleBGM == null)
		{
			return;
		}

		// 設定保存
		SaveDataGlobal data = SaveDataManager.GetCurrentSaveData();
		if (data != null)
		{
			data.isPlayBGM = _toggleBGM.isOn;
			SaveDataManager.ExecSave();
		}

		// The music follows the toggle even when no save data exists, so what plays always matches
		// what the toggle shows.
		if (!_toggleBGM.isOn)
		{
			// BGM停止
			if (SoundManager.Instance)
			{
				SoundManager.Instance.ExecStopBGM();
			}
		}
		else
		{
			// BGM開始
			SoundManager.Instance.ExecPlayBGM(SoundManager.BGM_Type.Lobby, 1, 0, true, true);
		}

		// ボタン切り替え時のSE
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
	}

	// 影のオンオフ切り替えが切り替わったとき呼ばれる
	public void ToggleChangeShadow()
	{
		// 参照が無ければ実行しない
		if (_toggleShadow == null)
		{
			return;
		}

		// 設定保存
		SaveDataGlobal data = SaveDataManager.GetCurrentSaveData();
		if (data != null)
		{
			data.isEnableShadow = _toggleShadow.isOn;
			SaveDataManager.ExecSave();
		}

		// ボタン切り替え時のSE
		SoundManager.PlaySE(SoundManager.SE_Type.Select);
	}

	//------ public メンバ関数宣言ここまで ---
}
