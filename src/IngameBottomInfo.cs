/*
 * Five-line message log for the bottom of the screen. AddInfo pushes the newest entry into slot 0
 * and drops the oldest. UpdateInfo then rebuilds one text with a rich-text color for each type.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameBottomInfo : SingletonMonoBehaviour<IngameBottomInfo> {
	[SerializeField]
	private Text _showText;

	public enum eInfoType
	{
		Chat = 0,
		Kill,
		Info,
		Warning,
	}

	public class IngameBottomInfoData
	{
		public eInfoType Type;
		public string String = string.Empty;

		public IngameBottomInfoData()
		{
		}

		public void SetData(eInfoType type, string str)
		{
			Type = type;
			String = str;
		}

		public void SetData(IngameBottomInfoData data)
		{
			if (data == null)
			{
				return;
			}
			Type = data.Type;
			String = data.String;
		}
	}


	/// <summary>
	/// Fixed at five slots, which Awake fills; AddInfo relies on Awake having run first.
	/// </summary>
	IngameBottomInfoData[] _arrInfoDatas = new IngameBottomInfoData[5];

	public static void AddInfo(eInfoType type, string str)
	{
		if (null == Instance)
		{
			return;
		}

		if (Instance._arrInfoDatas == null)
		{
			return;
		}

		//下に移動したりするのが現在の仕様なんでな・・・
		for (int i = (Instance._arrInfoDatas.Length - 1); i > 0; i--)
		{
			Instance._arrInfoDatas[i].SetData(Instance._arrInfoDatas[i - 1]);
		}
		Instance._arrInfoDatas[0].SetData(type,str);
		Instance.UpdateInfo();
	}

	public void UpdateInfo()
	{
		if (_arrInfoDatas == null)
		{
			return;
		}

		if (null == _showText)
		{
			return;
		}

		_showText.text = string.Empty;
		// The text is built from slot 4 down to slot 0, so the newest line is at the bottom. Every
		// slot adds a newline, so empty slots show as blank lines.
		for (int i = (_arrInfoDatas.Length - 1); i >= 0; i--)
		{
			if (_arrInfoDatas[i] == null)
			{
				continue;
			}
			switch (_arrInfoDatas[i].Type)
			{
			case eInfoType.Chat:
				{
					_showText.text += _arrInfoDatas[i].String;
				}
				break;
			case eInfoType.Kill:
				{
					_showText.text += "<color=yellow>" + _arrInfoDatas[i].String + "</color>";
				}
				break;
			case eInfoType.Info:
				{
					_showText.text += "<color=green>" + _arrInfoDatas[i].String + "</color>";
				}
				break;
			case eInfoType.Warning:
				{
					_showText.text += "<color=red>" + _arrInfoDatas[i].String + "</color>";
				}
				break;
			}
			_showText.text += "\n";
		}
	}


	//----------------------------------------
	//MonoBehaviour
	//----------------------------------------
	protected override void Awake()
	{
		base.Awake();

		for (int i = 0; i < _arrInfoDatas.Length; i++)
		{
			_arrInfoDatas[i] = new IngameBottomInfoData();
		}

		if( _showText ){
			_showText.text = string.Empty;
		}
	}
}
