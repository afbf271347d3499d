using System.Collections.Generic;

/// <summary>
/// List拡張
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// リストをその場でシャッフルする
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
