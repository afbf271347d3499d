using UnityEngine;

/// <summary>
/// 文字列検閲処理
/// </summary>
public static class StringCensorship
{
	/// <summary>
	/// 穴埋めケツあな文字列生成
	/// </summary>
	/// <returns>The ketuana.</returns>
	/// <param name="str">String.</param>
	private static string GetKetuana(string str)
	{
		// One '*' per character, e.g. "カス" becomes "**", so the masked text keeps its length.
		int len = str.Length;
		if (len == 0) {
			return string.Empty;
		} else {
			string ret = string.Empty;
			for(int i=0; i<str.Length; ++i)
			{
				ret += "*";
			}
			return ret;
		}
	}

	/// <summary>
	/// 文字列の検閲を実行する
	/// </summary>
	/// <returns>The exec.</returns>
	/// <param name="str">String.</param>
	public static string Exec(string str)
	{
		// Contains and Replace match case-sensitively and ordinally, hence the listed case
		// variants. Words are masked in list order, so later entries are matched against already
		// masked text.
		foreach (string badStr in _badStrs)
		{
			if(str.Contains(badStr)){
				str = str.Replace(badStr, GetKetuana(badStr));
			}
		}
		
		return str;
	}

	/// <summary>
	/// 文章内に禁止ワードが含まれているかどうか
	/// </summary>
	/// <returns><c>true</c>, if bad string content was ised, <c>false</c> otherwise.</returns>
	/// <param name="str">String.</param>
	public static bool IsBadStrContent(string str)
	{
		// Same matching as Exec. Also true for the listed rich-text tag openings such as "<b>".
		foreach (string badStr in _badStrs)
		{
			if(str.Contains(badStr)){
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// ニックネーム用　文章内に禁止ワードが含まれているかどうか
	/// 0003141: [H2]キャラ名にコロンが設定できる
	/// </summary>
	/// <returns><c>true</c>, if bad string content was ised, <c>false</c> otherwise.</returns>
	/// <param name="str">String.</param>
	public static bool IsBadNicknameContent(string str)
	{
		// Checks only spaces (half and full width), square brackets and the colon. It does not
		// consult _badStrs.
		foreach (string badStr in _badNickName)
		{
			if(str.Contains(badStr)){
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// 検閲対象文字列    
	/// </summary>
	private static string[] _badStrs = {
		"ちんこ", "チンコ", "ﾁﾝｺ",
		"まんこ", "マンコ", "ﾏﾝｺ",
		"fuck",   "Fuck",
		"SEX", "sEX", "SEx", "SeX", "Sex", "sEx", "seX", "sex",
		"ＳＥＸ", "ｓｅｘ",
		"セックス", "せっくす",
		"殺す", "死ね", "しね",
		"カス",
		"膣", "精液", "精子", "精力",
		"アメ公", "アルバイト", "操る", "ウリ", "英会話",
		"穢多",
		"お花畑",
		"カジノ", "稼ぐ", "花粉", "キャッシュ",
		"驚異",
		"クソ", "クリニック", "競馬",
		"ゲス",
		"支那", "ジャップ",
		"スカトロ",
		"賎民", "賤民",
		"鮮人", "宝くじ",
		"痴", "姦", "チャンコロ", "チョッパリ", "チョン", "ちんちん",
		"つんぼ",
		"出会う", "デブ",
		"天安門", "TENGA",
		"どもり",
		"舐める",
		"ニダ", "ニガー",
		"白痴", "びっこ", "ひにん",
		"踏む", "包茎", "ポーカー", "ホモ", "本番",
		"めくら",
		"レイプ", "レズ",
		"<color",
		"<b>",
		"<i>",
		"<size",
		"<material",
		"<quad",
	};
	/// <summary>
	/// ニックネーム用　検閲対象文字列    
	/// </summary>
	private static string[] _badNickName = {
		" ", "　", "[", "]", ":",
	};
}
