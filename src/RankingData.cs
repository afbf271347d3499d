using UnityEngine;

// ランキングデータ
public class RankingData
{
	//------ public メンバ変数宣言ここまで ---

	public UserData[] user_datas;
	public string time_stamp = string.Empty;

	//------ public メンバ関数宣言ここまで ---
}
