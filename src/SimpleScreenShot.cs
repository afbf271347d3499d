using System.IO;
using UnityEngine;

/// <summary>
/// スクリーンショットを persistentDataPath に撮る
/// </summary>
public static class SimpleScreenShot
{
	//ファイル名
	static readonly string t_fileName = "screenshot.png";

	//撮影中フラグ
	static bool _isBusy = false;

	/// <summary>
	/// スクリーンショット撮影
	/// </summary>
	public static void ExecScreenShot()
	{
		if (File.Exists(GetScreenShotPath()))
		{
			File.Delete(GetScreenShotPath());
		}
		_isBusy = true;
		ScreenCapture.CaptureScreenshot(t_fileName);
	}

	/// <summary>
	/// ファイルが書かれるまで撮影中
	/// </summary>
	public static bool IsBusy()
	{
		if (_isBusy && File.Exists(GetScreenShotPath()))
		{
			_isBusy = false;
		}
		return _isBusy;
	}

	/// <summary>
	/// 撮ったファイルのパス
	/// </summary>
	public static string GetScreenShotPath()
	{
		return Path.Combine(Application.persistentDataPath, t_fileName);
	}
}
