/*
 * Holds the signed-in player's UserData in a singleton and offers static accessors that still work
 * when no instance or record exists. In those cases each getter returns a fallback: an empty
 * string, 0, or the default rate. Only GetCurrentUserData can return null. The record is replaced
 * wholesale from JSON and cleared by Logout.
 */
using UnityEngine;

/// <summary>
/// ユーザーデータを管理するクラス
/// </summary>
public class UserDataManager : SingletonMonoBehaviour<UserDataManager>
{
    public readonly static short t_defaultRate = 1500;    // デフォルトレート値

    /// <summary>
    /// Stays null until SetCurrentUserDataFromJson runs, and becomes null again after Logout.
    /// </summary>
    UserData _currentUserData;              // 現在のユーザー情報

    public UserData CurrentUserData
    {
        get { return _currentUserData; }
    }

    /// <summary>
    /// 現在のユーザーデータ情報を取得
    /// </summary>
    public static UserData GetCurrentUserData()
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return null;
        }

        return SingletonMonoBehaviour<UserDataManager>.Instance.CurrentUserData;
    }
    /// <summary>
    /// 現在のユーザーのIDを取得
    /// </summary>
    public static string GetCurrentLoginID()
    {
        // The instance check repeats the one in GetCurrentUserData; a null instance or a null
        // record both lead to the empty-string fallback.
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return string.Empty;
        }
        UserData userData = GetCurrentUserData();

        if (userData != null)
        {
            return userData.player_id;
        }

        return string.Empty;
    }
    /// <summary>
    /// 現在のユーザーのニックネームを取得
    /// </summary>
    public static string GetCurrentNickName()
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return string.Empty;
        }
        UserData userData = GetCurrentUserData();

        if (userData != null)
        {
            return userData.nickname;
        }

        return string.Empty;
    }
    /// <summary>
    /// 現在のユーザーの勝利数を取得
    /// </summary>
    public static uint GetCurrentWinCount()
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return 0;
        }
        UserData userData = GetCurrentUserData();

        if (userData != null)
        {
            return userData.wincount;
        }

        return 0;
    }
    /// <summary>
    /// 現在のユーザーの敗北数を取得
    /// </summary>
    public static uint GetCurrentLoseCount()
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return 0;
        }
        UserData userData = GetCurrentUserData();

        if (userData != null)
        {
            return userData.losecount;
        }

        return 0;
    }
    /// <summary>
    /// 現在のユーザーのレートを取得
    /// </summary>
    public static short GetCurrentRate()
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            // The rate falls back to t_defaultRate rather than 0, the same value a new UserData
            // starts with.
            return t_defaultRate;
        }
        UserData userData = GetCurrentUserData();

        if (userData != null)
        {
            return userData.rate;
        }

        return t_defaultRate;
    }

    /// <summary>
    /// 現在のユーザーをセットする
    /// </summary>
    public static void SetCurrentUserDataFromJson(string json)
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return;
        }
        // Replaces the whole record with a new object, so no field of the previous record carries
        // over.
        SingletonMonoBehaviour<UserDataManager>.Instance._currentUserData = JsonUtility.FromJson<UserData>(json);
    }

    /// <summary>
    /// 現在のプレイヤーのニックネームを設定
    /// </summary>
    /// <param name="nickName"></param>
    public static void SetCurrentNickName(string nickName)
    {
        if (SingletonMonoBehaviour<UserDataManager>.Instance == null)
        {
            return;
        }
        if(SingletonMonoBehaviour<UserDataManager>.Instance.CurrentUserData == null)
        {
            return;
        }

        // Changes only the local record; nothing here contacts the server.
        SingletonMonoBehaviour<UserDataManager>.Instance._currentUserData.nickname = nickName;
    }

    /// <summary>
    /// ログアウト
    /// </summary>
    public void Logout()
    {
        // After this, the static getters return their fallbacks until a new record is set from
        // JSON.
        _currentUserData = null;
    }
}
