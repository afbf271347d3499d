/*
 * Writes Mono heap and total memory use in kilobytes with percentages, plus FPS, into a Text each
 * frame.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

/// <summary>
/// 現在のメモリ情報を表示する
/// 
/// デバック用のGUI
/// </summary>
public class DebugShowMemory : MonoBehaviour
{
	[SerializeField] protected Text		_totalMemory;

    // Use this for initialization
    void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		long mono_used  = Profiler.GetMonoUsedSizeLong();
		long mono_total = Profiler.GetMonoHeapSizeLong();
		long total_used = Profiler.GetTotalAllocatedMemoryLong();
		long total_total= Profiler.GetTotalReservedMemoryLong();

		// Byte counts are integer-divided by 1024, while percentages use double math, so 1536 of
		// 4096 bytes reads 1/4 kb (37.5%).
		var str = string.Format("mono:{0}/{1} kb({2:f1}%)\ntotal:{3}/{4} kb({5:f1}%)\n",
						mono_used / 1024,
						mono_total / 1024,
						(100.0 * mono_used / mono_total),
						total_used / 1024,
						total_total / 1024,
						(100.0 * total_used / total_total)
						);
		// FPS reflects only this frame's deltaTime.
		str += "FPS " + (1f / Time.deltaTime).ToString("0.0");

		if (_totalMemory)
		{
			_totalMemory.text = str;
		}
	}
}
