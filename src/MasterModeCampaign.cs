/*
 * Builds CampaignData from the input fields and shows it as JSON in another field, and can hide
 * its own singleton object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャンペーンを作るためのマスターモード
/// </summary>
public class MasterModeCampaign : SingletonMonoBehaviour<MasterModeCampaign>
{
    [SerializeField] private InputField _inputCampaignID;               // キャンペーンのID
    [SerializeField] private InputField _inputCampaignTitle;            // キャンペーンのタイトル
    [SerializeField] private InputField _inputCampaignStart;			// キャンペーン開始時間
    [SerializeField] private InputField _inputCampaignEnd;				// キャンペーン終了時間
	[SerializeField] private InputField _inputCampaignURL;				// キャンペーンのリンク先
    [SerializeField] private InputField _inputCampaignJson;			// 作ったデータのjsonを表示する先

    /// <summary>
    /// 送信ボタンのクリックイベント
    /// </summary>
    public void OnPushToJson()
    {
        // int.Parse throws on an empty or non-numeric ID, so the JSON field is left unchanged.
        var campaignData = new CampaignData()
        {
            campaign_id = int.Parse(_inputCampaignID.text),
            campaign_title = _inputCampaignTitle.text,
            campaign_startDate = _inputCampaignStart.text,
            campaign_endDate = _inputCampaignEnd.text,
            campaign_url = _inputCampaignURL.text,

        };

        // Start, end and link text are copied as typed, without checks; the JSON is only
        // displayed, not sent.
        string json = JsonUtility.ToJson(campaignData);
        _inputCampaignJson.text = json;
    }

    /// <summary>
    /// 閉じるボタンのクリックイベント
    /// </summary>
    public void OnPushClose()
    {
        // Hides the panel through the singleton base.
        SetActiveGameObject(false);
    }
}
