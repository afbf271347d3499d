/*
 * Holds one player's account record as public fields that JsonUtility fills from a server reply.
 * It has a default constructor and a copying constructor.
 */
using System;

/// <summary>
/// ユーザーデータ
/// </summary>
[Serializable]
public class UserData
{
    public int unique_id;               // ユーザー固有ID
    public string player_id;            // プレイヤーのログインID
    public string nickname;             // プレイヤーのニックネーム
    public string todohuken;            // 都道府県
    public int isban;                   // ban
    public uint player_point;           // プレイヤーポイント
    public int chara_hash;              // キャラクターのハッシュ
    public short chara_type;            // キャラクターの種類
    public short rate;                  // プレイヤーのレート
    public uint wincount;               // 勝利数
    public uint losecount;              // 敗北数
    public int is_gm;                   // GM

    public UserData()
    {
        unique_id = 0;
        player_id = string.Empty;
        nickname = string.Empty;
        todohuken = string.Empty;
        isban = 0;
        player_point = 0;
        // Unlike the other fields, the hash starts at -1 and the rate at
        // UserDataManager.t_defaultRate, 1500, rather than zero.
        chara_hash = -1;
        chara_type = 0;
        rate = UserDataManager.t_defaultRate;
        wincount = 0;
        losecount = 0;
        is_gm = 0;
    }

    public UserData(UserData data)
    {
        // With a null source, every field keeps its C# default: strings are null, and the rate and
        // hash are 0, unlike with the parameterless constructor.
        if(data == null)
        {
            return;
        }

        unique_id = data.unique_id;               
        player_id = data.player_id;            
        nickname = data.nickname;             
        todohuken = data.todohuken;            
        isban = data.isban;            
        player_point = data.player_point;           
        chara_hash = data.chara_hash;              
        chara_type = data.chara_type;            
        rate = data.rate;                  
        wincount = data.wincount;               
        losecount = data.losecount;
        is_gm = data.is_gm;
    }

    public bool IsGM()
    {
        // Only the exact value 1 counts; any other value, including 2, means not a GM.
        return (is_gm == 1);
    }
}
