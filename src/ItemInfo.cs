/*
 * Plain data record for one item kind: display name, rarity tier, notification text and a maximum
 * effect count, all set by the constructor.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class ItemInfo
{
    public eRare Rare;
    public int MaxEffectNum;
    public string Name = string.Empty;
    public string NotificationStr = string.Empty;

    public ItemInfo(string name, eRare rare, string notification, int maxEffectNum)
    {
        Name = name;
        Rare = rare;
        NotificationStr = notification;
        MaxEffectNum = maxEffectNum;
    }

    public enum eRare
    {
        Common,
        Rare,
    }
}
