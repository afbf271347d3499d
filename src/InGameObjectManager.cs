/*
 * Keeps the scene's registry of players and in-game objects: the local player, a list of all
 * players and a list of other registered objects. Every public method is static and works on the
 * single instance. When no instance exists, they do nothing or return a neutral value (null, 0, -1
 * or an empty string), so callers may query before the manager exists. Players are found by linear
 * scans of the player list, either by an ID or by distance from their last synced position.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameObjectManager : SingletonMonoBehaviour<InGameObjectManager>
{
    //リストで管理してもいいかもしれないが
    //プレイヤー関係は特に独立が良いと思われる
    private Player _myPlayer = null;
    /// <summary>
    /// Neither list rejects duplicates. Adding the same entry twice stores it twice, and one Remove
    /// call takes out only the first copy.
    /// </summary>
    private List<IngameObject> _listInGameObject = new List<IngameObject>();
    private List<Player> _listPlayer = new List<Player>();

    //自分を登録
    public static void SetMyPlayer(Player player)
    {
        if(InGameObjectManager.Instance == null)
        {
            return;
        }
        InGameObjectManager.Instance._myPlayer = player;
    }
    
    //自分を取得
    public static Player GetMyPlayer()
    {
        if(InGameObjectManager.Instance == null)
        {
            return null;
        }
        return InGameObjectManager.Instance._myPlayer;
    }

    //プレイヤーリストを取得
    public static List<Player> GetPlayerList()
    {
        if(InGameObjectManager.Instance == null)
        {
            return null;
        }
        // Returns the manager's own list, not a copy, so changes a caller makes to it show up in
        // every later lookup.
        return InGameObjectManager.Instance._listPlayer;
    }
    public static int GetPlayerCount()
    {
        if (InGameObjectManager.Instance == null)
        {
            return 0;
        }
        if (InGameObjectManager.Instance._listPlayer == null)
        {
            return 0;
        }
        return InGameObjectManager.Instance._listPlayer.Count;
    }

    //自分のPhotonPlayerIDを取得
    public static int GetMyPhotonPlayerID()
    {
        if(InGameObjectManager.Instance == null)
        {
            return -1;
        }

        if(InGameObjectManager.Instance._myPlayer == null)
        {
            return -1;
        }
        // -1 is returned both when the manager is missing and when no local player has been set.
        return InGameObjectManager.Instance._myPlayer.GetPhotonPlayerID();
    }

    //指定ログインIDのプレイヤー情報を取得
    public static Player GetPlayerFromLoginID(string loginID)
    {
        if(InGameObjectManager.Instance == null)
        {
            return null;
        }
        // Returns the first player whose login ID is equal by ordinal string comparison; null
        // entries are skipped.
        foreach(var player in InGameObjectManager.Instance._listPlayer)
        {
            if(player == null)
            {
                continue;
            }
            if(player.GetPlayerLoginID() == loginID)
            {
                return player;
            }
        }
        return null;
    }

    //指定PhotonPlayerIDのプレイヤー情報を取得
    public static Player GetPlayerFromPhotonPlayerID(int photonPlayerID)
    {
        if(InGameObjectManager.Instance == null)
        {
            return null;
        }
        foreach(var player in InGameObjectManager.Instance._listPlayer)
        {
            if (player == null)
            {
                continue;
            }
            if (player.GetPhotonPlayerID() == photonPlayerID)
            {
                return player;
            }
        }
        return null;
    }

    //指定PhotonPlayerIDのプレイヤー名を取得
    public static string GetPlayerNameFromPhotonPlayerID(int photonPlayerID)
    {
        Player player = GetPlayerFromPhotonPlayerID(photonPlayerID);
        if (player)
        {
            return player.GetPlayerName();
        }

        // Returned when no player has that ID, so callers get an empty name rather than null.
        return string.Empty;
    }

    //インゲームオブジェクトのみ管理したい場合の登録
    public static void AddInGameObject(IngameObject obj)
    {
        if (InGameObjectManager.Instance == null)
        {
            return;
        }
        if (obj == null)
        {
            return;
        }
        InGameObjectManager.Instance._listInGameObject.Add(obj);
    }

    //インゲームオブジェクトの削除
    public static void RemoveInGameObject(IngameObject obj)
    {
        if (InGameObjectManager.Instance == null)
        {
            return;
        }
        if (obj == null)
        {
            return;
        }
        InGameObjectManager.Instance._listInGameObject.Remove(obj);
    }

    //指定座標から一番近いプレイヤーを取得
    //自分は除外して
    public static Player GetNearPlayer(Player me, out float length)
    {
        //長さを最大値に
        length = float.MaxValue;
        if (InGameObjectManager.Instance == null)
        {
            return null;
        }

        // Keeps the smallest distance seen so far. Since length starts at float.MaxValue, length
        // stays MaxValue and the result is null when no other player is listed.
        Player player = null;
        float nearLength = 0f;
        foreach (var loop in InGameObjectManager.Instance._listPlayer)
        {
            if (loop == null)
            {
                continue;
            }
            //自分なら除外
            if (loop == me)
            {
                continue;
            }
            // Measures the other player's last synced position against the caller's live transform
            // position. Example: others at distances 5 and 3 give the player at 3 and length 3. On
            // a tie the earlier list entry is kept, because the test is strict.
            nearLength = (loop.GetLastSyncPosition() - me.transform.position).magnitude;
            if (nearLength < length)
            {
                player = loop;
                length = nearLength;
            }
        }

        return player;
    }

    //指定座標から一番近いプレイヤーを取得
    //指定IDを除外しつつ
    public static Player GetNearPlayer(int ignorePlayerViewID, Vector3 pos, out float length)
    {
        //長さを最大値に
        length = float.MaxValue;
        if (InGameObjectManager.Instance == null)
        {
            return null;
        }

        Player player = null;
        float nearLength = 0f;
        foreach (var loop in InGameObjectManager.Instance._listPlayer)
        {
            if (loop == null)
            {
                continue;
            }
            // Skips the player whose GetPhotonPlayerID equals ignorePlayerViewID, so a caller
            // holding only a position can still exclude one player by ID.
            if(loop.GetPhotonPlayerID() == ignorePlayerViewID)
            {
                continue;
            }
            nearLength = (loop.GetLastSyncPosition() - pos).magnitude;
            if (nearLength < length)
            {
                player = loop;
                length = nearLength;
            }
        }

        return player;
    }

    //プレイヤーの登録
    public static void AddPlayer(Player player)
    {
        if (InGameObjectManager.Instance == null)
        {
            return;
        }

        if (player == null)
        {
            return;
        }
        // Null players are never stored by this method, though the scans above still skip null
        // entries.
        InGameObjectManager.Instance._listPlayer.Add(player);
    }

    //プレイヤーの削除
    public static void RemovePlayer(Player player)
    {
        if (InGameObjectManager.Instance == null)
        {
            return;
        }

        if (player == null)
        {
            return;
        }
        InGameObjectManager.Instance._listPlayer.Remove(player);
    }

    // Update is called once per frame
    void Update () {
		
	}
}
