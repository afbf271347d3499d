/*
 * Singleton debug panel that opens ban, campaign and in-game sub-panels from button handlers and
 * keeps itself drawn in front of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// マスターモード
/// 
/// デバック機能の起動用ボタンを置く場所。デバックモードでお使いください。
/// </summary>
public class MasterMode : SingletonMonoBehaviour<MasterMode>
{
    [SerializeField] private GameObject _uiParent;						// UIの親オブジェクト
    [SerializeField] private InputField _banTarget;						// アカウントIDを外部設定するためのUI
    [SerializeField] private GameObject _banParent;						// BANするマスターUIの親オブジェクト
    [SerializeField] private GameObject _campaignParent;				// キャンペーンを作成する親オブジェクト
    [SerializeField] private GameObject _ingameParent;					// インゲームで使う管理用オブジェクト

    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        // It moves to last sibling every frame so that objects added later under the same parent
        // never render over it.
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Prefills the ban panel's account ID field; does nothing if the field is unassigned.
    /// </summary>
    public void SetBanTarget(string userID)
    {
        if(_banTarget)
        {
            _banTarget.text = userID;
        }
    }

    public void OnPushMasterButton()
    {
        if(_uiParent)
        {
            // This toggles, while the handlers below only open their panels.
            _uiParent.SetActive(!_uiParent.activeSelf);
        }
    }

    public void OnPushBan()
    {
        if (_banParent)
        {
            _banParent.SetActive(true);
        }
    }

    public void OnPushCampaign()
    {
        if (_campaignParent)
        {
            _campaignParent.SetActive(true);
        }
    }

    public void OnPushIngame()
    {
        if (_ingameParent)
        {
            _ingameParent.SetActive(true);
        }
    }
}
