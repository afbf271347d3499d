/*
 * Holds the settings and progress kept on the device between runs. SaveDataManager serializes it
 * to JSON as a whole through its public fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// グローバルセーブデータ
/// </summary>
[Serializable]
public class SaveDataGlobal
{
    public int LoginCount;  // ログイン回数

    public string LoginID = string.Empty;     // ログインID（ユニットかID）
    public string LoginPW = string.Empty;     // ログインパスワード
    
    // 効果音再生
    public bool isPlaySE = true;
    // BGM再生
    public bool isPlayBGM = true;
    
    public bool isEnableShadow = true;  // シャドウが有効化

    public string lastNameChangeDate = string.Empty;    // 最後に名前を変更した日時
    public List<int> _endCampaignIDs = new List<int>();     // 完了したキャンペーンIDリスト
    public List<string> _kickOutRooms = new List<string>();     // キックアウトされたら抜ける

    /// <summary>
    /// Records a finished campaign once; a repeated id or a null list leaves the list unchanged.
    /// </summary>
    public void SetEndCampaign(int id)
    {
        if(_endCampaignIDs == null)
        {
            return;
        }
        if (_endCampaignIDs.Contains(id))
        {
            return;
        }

        _endCampaignIDs.Add(id);
    }

    /// <summary>
    /// True only when the list exists and lacks the id, so a null list disables every campaign.
    /// </summary>
    public bool IsEnableCampaign(int id)
    {
        if (_endCampaignIDs == null)
        {
            return false;
        }
        if (_endCampaignIDs.Contains(id))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Duplicates are allowed here, unlike campaign ids; a null list silently drops the room name.
    /// </summary>
    public void AddKickoutRoom(string roomName)
    {
        if (_kickOutRooms == null)
        {
            return;
        }
        _kickOutRooms.Add(roomName);
    }

    public bool IsKickOutRoom(string roomName)
    {
        if (_kickOutRooms == null)
        {
            return false;
        }
        if (_kickOutRooms.Contains(roomName))
        {
            return true;
        }

        return false;
    }
};
