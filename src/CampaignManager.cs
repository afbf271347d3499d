/*
 * Singleton holder for the current campaign, set from JSON and read through static accessors that
 * return null or false when no instance exists.
 */
using UnityEngine;
using UnityEngine.Networking;

//	キャンペーン情報のクラス.
public class CampaignManager : SingletonMonoBehaviour<CampaignManager>
{
	private CampaignData _currentCampaignData = null;

	public static CampaignData GetCurrentCampaignData()
	{
		if(CampaignManager.Instance == null)
		{
			return null;
		}

		return CampaignManager.Instance._currentCampaignData;
	}

	public static bool SetCurrentCampaignDataFromJson(string json)
	{
		if(CampaignManager.Instance == null)
		{
			return false;
		}

		try
		{
			// On any exception the method returns false, and the previously stored campaign is
			// kept.
			CampaignManager.Instance._currentCampaignData = JsonUtility.FromJson<CampaignData>(json);
			return true;
		}
		catch
		{
			return false;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
