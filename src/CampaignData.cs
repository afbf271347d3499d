/*
 * Plain data holder for one campaign, filled from JSON by CampaignManager and copyable.
 */
using UnityEngine;

[System.Serializable]
public class CampaignData
{
	public int		campaign_id;		//	キャンペーンID.
	public string	campaign_title;		//	キャンペーンタイトル.
	public string	campaign_startDate;	//	キャンペーン日.
	public string	campaign_endDate;	//	キャンペーン終了日.
	public string	campaign_url;		//	キャンペーンURL.

	public CampaignData()
	{
		campaign_id			= -1;
		campaign_title		= string.Empty;
		campaign_startDate	= string.Empty;
		campaign_endDate	= string.Empty;
		campaign_url		= string.Empty;
	}

	/// <summary>
	/// A null argument leaves the fields at their language defaults (id 0, strings null), not at
	/// the -1 and empty values of the parameterless constructor.
	/// </summary>
	public CampaignData(CampaignData data)
	{
		if(data == null) { return; }

		campaign_id			= data.campaign_id;
		campaign_title		= data.campaign_title;
		campaign_startDate	= data.campaign_startDate;
		campaign_endDate	= data.campaign_endDate;
		campaign_url		= data.campaign_url;
	}
}
