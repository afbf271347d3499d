using System.Text;

/// <summary>
/// 文字幅変換
/// </summary>
public static class StringWidthConverter
{
	/// <summary>
	/// 数字と"/"を全角にする
	/// </summary>
	public static string ConvertToFullWidthNum(string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (c >= '0' && c <= '9')
			{
				sb.Append((char)('０' + (c - '0')));
			}
			else if (c == '/')
			{
				sb.Append('／');
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}
}
