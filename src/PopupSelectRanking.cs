using UnityEngine;

/// <summary>
/// Opens a new ranking popup on each press; this selector stays open behind it.
/// </summary>
public class PopupSelectRanking : Popup
{
	//------ public メンバ変数宣言ここまで ---


	//------ private, protected メンバ変数宣言ここまで ---


	//------ public メンバ関数宣言ここまで ---
	// RANK選択
	public void OnPushRateRanking()
	{
		RankingPopup r = PopupManager.OpenPopupRanking();
		if (r)
		{
			// The fetch starts only after the popup exists, so a missing prefab means no request
			// is sent.
			r.ExecGetRankingData(RankingPopup.eRankingType.Rate);
		}

	}
	// KILL選択
	public void OnPushWinRanking()
	{
		RankingPopup r = PopupManager.OpenPopupRanking();
		if (r)
		{
			r.ExecGetRankingData(RankingPopup.eRankingType.Win);
		}
	}

	//------ public メンバ関数宣言ここまで ---
}
