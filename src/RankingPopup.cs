/*
 * Shows win and rate leaderboards in a popup and keeps the last downloaded ranking of each kind in
 * static fields shared by all instances, so reopening the popup reuses cached data without another
 * request. ExecGetRankingData picks the kind and either goes straight to building nodes or asks
 * NetworkManager for the data. UpdateMain, driven by the Popup base, then waits for the request,
 * parses the JSON into the cache, and creates one node per entry for up to 50 distinct score
 * values. Static lookups turn a player ID into a list position or a tie-aware rank from the cached
 * data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RankingPopup : Popup
{
    /// <summary>
    /// Caches filled from JSON, where null means not yet loaded. They persist across popups until
    /// replaced.
    /// </summary>
    private static RankingData t_winRankingData = null;
    private static RankingData t_rateRankingData = null;

    public enum State
    {
        WaitRankingDataWait,
        CreateRankingNode,
        Main,
        End,
    }

    

    public enum eRankingType
    {
        Win = 0,
        Rate = 1,
    }

    [SerializeField]
    private GameObject _rankingNodePrefab = null;
    [SerializeField]
    private Transform _contentParent = null;
    [SerializeField]
    private Text _titleText = null;
    [SerializeField]
    private Text _rankingTimeStampText = null;

    private eRankingType _rankingType = eRankingType.Win;

    private StateMachine<State> _state = new StateMachine<State>();

    public static int GetRateRankingNumFromPlayerLoginID(string id)
    {
        //получить номер рейтинга
        if (t_rateRankingData != null)
        {
            // Position is the 1-based order among non-null entries, with no tie handling. Returns
            // -1 when the data is missing or the ID is absent.
            int num = 1;
            foreach (UserData data in t_rateRankingData.user_datas)
            {
                if (data == null) { continue; }
                //* Если PlayerID равно
                if (data.player_id == id)
                {
                    //вернуть номер
                    return num;
                }
                ++num;
            }
        }
        //вернуть номер
        return -1;

    }
    //получить номера в порядке выигрышей
    public static int GetWinRankingNumFromPlayerLoginID(string id)
    {
        //получить номер рейтинга
        if (t_winRankingData != null)
        {
            // Same positional count as the rate version, but over the win ranking.
            int num = 1;
            foreach (UserData data in t_winRankingData.user_datas)
            {
                if (data == null) { continue; }
                //* Если PlayerID равно
                if (data.player_id == id)
                {
                    //вернуть номер
                    return num;
                }
                ++num;
            }
        }
        //вернуть номер
        return -1;

    }

    /// <summary>
    /// Overwrites the cache of the given kind with a fresh object parsed from the JSON string.
    /// </summary>
    public static void SetRankingDataFromJsonString(string str, eRankingType type)
    {
        switch (type)
        {
            case eRankingType.Win:
                {
                    t_winRankingData = JsonUtility.FromJson<RankingData>(str);
                    break;
                }
            case eRankingType.Rate:
                {
                    t_rateRankingData = JsonUtility.FromJson<RankingData>(str);
                    break;
                }
        }
        
    }

    public static RankingData GetRateRankingData()
    {
        return t_rateRankingData;
    }
    public static RankingData GetWinRankingData()
    {
        return t_winRankingData;
    }

    public void ExecGetRankingData(eRankingType type)
    {
        _rankingType = type;

        // Without a NetworkManager nothing is requested and the state is not changed, even if
        // cached data exists.
        if (SingletonMonoBehaviour<NetworkManager>.Instance)
        {
            switch (_rankingType)
            {


                case eRankingType.Rate:
                    {
                        // With cached data the popup builds nodes at once; otherwise a request is
                        // sent and the state is not changed here.
                        if (t_rateRankingData != null) { _state.ChangeState(State.CreateRankingNode); }
                        else { SingletonMonoBehaviour<NetworkManager>.Instance.GetRateRankingData(); }
                        break;
                    }
                // Any other value is treated as Win.
                case eRankingType.Win:
                default:
                    {
                        if (t_winRankingData != null) { _state.ChangeState(State.CreateRankingNode); }
                        else { SingletonMonoBehaviour<NetworkManager>.Instance.GetWinRankingData(); }
                        break;
                    }
            }
        }
        return;
    }
    public static int GetUserRankNumFromRankingData(string userID, eRankingType type)
    {
        RankingData targetData = null;
        switch (type)
        {
            case eRankingType.Rate:
                {
                    targetData = t_rateRankingData;
                    break;
                }
            case eRankingType.Win:
                {
                    targetData = t_winRankingData;
                    break;
                }
        }

        if (targetData == null) { return -1; }

        // Dense ranking by player_point: entries with equal points share a rank, and the next
        // distinct value is one higher, so points 90, 90, 70 give ranks 1, 1, 2. temp starts at
        // UInt32.MaxValue so the first entry counts as new and gets rank 1. Ranks follow list
        // order, so they are only meaningful if the list is ordered by points.
        int num = 0;
        UInt32 temp = UInt32.MaxValue;

        foreach (UserData data in targetData.user_datas)
        {
            if (data == null) { continue; }

            if (temp != data.player_point) { ++num; }

            temp = data.player_point;
            if (data.player_id == userID)
            {
                return num;
            }

        }

        return -1;
    }







    protected override void Start()
    {
        base.Start();

    }

    protected override void UpdateMain()
    {
        base.UpdateMain();

        switch (_state.CurrentState)
        {
            case State.WaitRankingDataWait:
                {
                    UpdateWaitRankingDataWait();
                    break;
                }
            case State.CreateRankingNode:
                {
                    UpdateCreateRankingNode();
                    break;
                }
            case State.Main:
                {


                    break;
                }
        }
    }

    private void UpdateWaitRankingDataWait()
    {
        // With no NetworkManager there is no reply to wait for, so the popup goes straight to Main
        // with no nodes.
        if (SingletonMonoBehaviour<NetworkManager>.Instance == null)
        {
            _state.ChangeState(State.Main);
            return;
        }

        // Once the request finishes, a successful reply replaces the cache. On error a popup is
        // shown, and the old cache, if any, is used for the nodes.
        if (!SingletonMonoBehaviour<NetworkManager>.Instance.IsBusy)
        {
            if (SingletonMonoBehaviour<NetworkManager>.Instance.LastError == NetworkManager.ErrorType.None)
            {
                SetRankingDataFromJsonString(SingletonMonoBehaviour<NetworkManager>.Instance.LastWWWStr, _rankingType);
            }
            else
            {
                PopupManager.OpenPopup("ネットワークエラー", Popup.PopButtonType.OK);
            }

            _state.ChangeState(State.CreateRankingNode);
        }
    }

    private void UpdateCreateRankingNode()
    {
        RankingData targetData = null;
        switch (_rankingType)
        {
            case eRankingType.Rate:
                {
                    targetData = t_rateRankingData;


                    break;
                }
            case eRankingType.Win:
                {
                    targetData = t_winRankingData;
                    break;
                }


        }
        // Returns without changing state when no data exists, so this step runs again on each
        // later UpdateMain.
        if (targetData == null) { return; }


        if (_titleText)
        {
            switch (_rankingType)
            {
                case eRankingType.Rate:
                    {
                        _titleText.text = "レートランキング";
                        break;
                    }
                case eRankingType.Win:
                    {
                        _titleText.text = "キル数ランキング";
                        break;
                    }
            }
        }






        if (targetData != null
            && targetData.user_datas != null
            && _contentParent
            && _rankingNodePrefab)
        {

            GameObject obj = null;

            PopupNode_Ranking nodeParams = null;

            if (_rankingTimeStampText)
            {
                _rankingTimeStampText.text = "ランキング更新日時:" + targetData.time_stamp;
            }


            // totalNum is the dense rank and checkValue the previous score. Starting checkValue at
            // UInt32.MaxValue makes the first entry rank 1.
            int totalNum = 0;
            UInt32 totalTemp = 0;

            UInt32 checkValue = UInt32.MaxValue;

            for (int i = 0; i < targetData.user_datas.Length; ++i)
            {
                obj = GameObject.Instantiate(_rankingNodePrefab);
                Common.SetParent2D(obj.transform, _contentParent, false);

                nodeParams = obj.GetComponent<PopupNode_Ranking>();

                if (nodeParams)
                {


                    switch (_rankingType)
                    {
                        case eRankingType.Rate:
                            {
                                // The rate is cast to unsigned for comparison; only equality with
                                // the previous value matters here.
                                totalTemp = (uint)(targetData.user_datas[i].rate);
                                break;
                            }
                        case eRankingType.Win:
                            {
                                totalTemp = targetData.user_datas[i].wincount;
                                break;
                            }
                    }

                    // A new score value raises the rank, so scores 9, 9, 8 give ranks 1, 1, 2. The
                    // 51st distinct value destroys its just-made node and stops, so every player
                    // tied at rank 50 is still shown.
                    if (checkValue != totalTemp)
                    {
                        ++totalNum;
                        if (totalNum > 50)
                        {
                            Destroy(obj);

                            break;
                        }
                    }


                    checkValue = totalTemp;



                    nodeParams.SetData(totalNum, targetData.user_datas[i], _rankingType);
                }
            }
        }

        _state.ChangeState(State.Main);
    }
}
