/*
 * Maps a player's point total and rate to one of 21 ranks, a display name and a text colour, and
 * shows the matching badge sprite. Points pick the rank through a threshold table whose order
 * matches BadgeType, and the top rank also needs a rate of at least t_masterRate. SetBadge is the
 * instance entry point: it stretches the badge to its anchors, sets the sprite for the computed
 * rank, and turns on the particle effect only for the top rank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RankBadge : MonoBehaviour {

    /// <summary>
    /// Order matters, because these values are used as indices into t_rankPoints and _badgeSprites.
    /// MAX only marks the count and has no threshold or name of its own.
    /// </summary>
    public enum BadgeType
    {
        Iron00, //駆け出し兵 (鉄級)   
        Iron01, //二等兵　   (鉄級)   
        Iron02, //一等兵　   (鉄級)   
        Iron03, //上等兵　   (鉄級)   
        Iron04, //兵長　     (鉄級)   
        Iron05, //伍長　     (鉄級)   
        Iron06, //軍曹　     (鉄級)   
        Iron07, //曹長　     (鉄級)   
        Blonze00, //准尉　     (青銅級) 
        Blonze01, //少尉　     (青銅級) 
        Blonze02, //中尉　     (青銅級) 
        Blonze03, //大尉　     (青銅級) 
        Silver00, //准佐      (銀級)   
        Silver01, //少佐      (銀級)   
        Silver02, //中佐      (銀級)   
        Silver03, //大佐      (銀級)   
        Gold00,   //准将      (金級)   
        Gold01,   //少将      (金級)   
        Gold02,   //中将      (金級)         
        Gold03,   //大将      (金級)     
        Gold04,   //元帥大将  (金級)     
        MAX,
    }

    [SerializeField]
    private Sprite[] _badgeSprites = null;
    [SerializeField]
    private Image _badgeImage = null;
    [SerializeField]
    private GameObject _particle = null;

    /// <summary>
    /// Minimum rate for Gold04. Players whose points reach Gold03 or above but whose rate is lower
    /// stay at Gold03.
    /// </summary>
    private static int t_masterRate = 2100;

    /// <summary>
    /// Minimum points for each rank, indexed by BadgeType, so the list must stay ascending and keep
    /// one entry per rank. The last two entries share a value because Gold04 is decided by rate,
    /// not by points.
    /// </summary>
    private static int[] t_rankPoints =
    {
        0,  //駆け出し兵    
        20,  //二等兵　   
        40,  //一等兵　   
        60, //上等兵　   
        100, //兵長　     
        200, //伍長　     
        300, //軍曹　     
        400, //曹長　     
        600, //准尉　     
        800, //少尉　     
        1000, //中尉　     
        1200, //大尉　     
        1500, //准佐      
        2000, //少佐      
        3000, //中佐      
        5000, //大佐      
        10000, //准将      
        20000, //少将      
        30000,  //中将            
        40000,  //大将      
        40000,  //元帥大将  
    };

    /// <summary>
    /// Checks thresholds from the highest down, so the first match wins. For example, 1950 fails
    /// 2100 and 2000 and passes 1900, giving Silver. Anything below 1600, including negative
    /// values, is White.
    /// </summary>
    public static TextGradation.eGradationType GetGradationTypeFromRate(Int16 rate)
    {
        if(rate >= 2100) { return TextGradation.eGradationType.Parple; }
        else if (rate >= 2000) { return TextGradation.eGradationType.Gold; }
        else if (rate >= 1900) { return TextGradation.eGradationType.Silver; }
        else if (rate >= 1800) { return TextGradation.eGradationType.Copper; }
        else if (rate >= 1700) { return TextGradation.eGradationType.Red; }
        else if (rate >= 1600) { return TextGradation.eGradationType.Blue; }

        return TextGradation.eGradationType.White;

        
    }

    public static BadgeType GetRankFromPoint(UInt32 point, Int16 rate)
    {
        if (t_rankPoints == null) { return BadgeType.Iron00;  }
        if (t_rankPoints.Length <= 0) { return BadgeType.Iron00; }


        BadgeType result = BadgeType.Iron00;

        // Scans from the highest threshold down and stops at the first one the points reach. For
        // example, 250 points fail 300 and pass 200 at index 5, giving Iron05. Index 0 holds 0, so
        // any point total matches at least Iron00.
        for(int i = t_rankPoints.Length - 1; i >= 0; --i)
        {
            if (t_rankPoints[i] <= point)
            {
                result = (BadgeType)i;
                break;
            }
        }

        // Points alone can reach Gold04 at 40000 or more, so both top ranks are settled by rate.
        // For example, 45000 points with rate 2050 becomes Gold03, and with rate 2100 becomes
        // Gold04.
        if (result >= BadgeType.Gold03)
        {
            if (rate >= t_masterRate) { result = BadgeType.Gold04; }
            else { result = BadgeType.Gold03; }
        }

        return result;
    }

    public static string GetRankString(UInt32 point, Int16 rate)
    {
        return GetRankString(GetRankFromPoint(point, rate));
    }

    public static string GetRankString(BadgeType rank)
    {
        switch (rank)
        {
            case BadgeType.Iron00://駆け出し兵
            // Unknown values, including MAX, fall through to the lowest rank's name.
            default:
                return "駆け出し兵";
            case BadgeType.Iron01://二等兵
                return "二等兵";
            case BadgeType.Iron02://一等兵
                return "一等兵";
            case BadgeType.Iron03://上等兵
                return "上等兵";
            case BadgeType.Iron04://兵長
                return "兵長";
            case BadgeType.Iron05://伍長
                return "伍長";
            case BadgeType.Iron06://軍曹
                return "軍曹";
            case BadgeType.Iron07://曹長
                return "曹長";


            case BadgeType.Blonze00://准尉
                return "准尉";
            case BadgeType.Blonze01://少尉
                return "少尉";
            case BadgeType.Blonze02://中尉
                return "中尉";
            case BadgeType.Blonze03://大尉
                return "大尉";

            case BadgeType.Silver00://准佐
                return "准佐";
            case BadgeType.Silver01://少佐
                return "少佐";
            case BadgeType.Silver02://中佐
                return "中佐";
            case BadgeType.Silver03://大佐
                return "大佐";

            case BadgeType.Gold00://准将
                return "准将";
            case BadgeType.Gold01://少将
                return "少将";
            case BadgeType.Gold02://中将
                return "中将";
            case BadgeType.Gold03://大将
                return "大将";
            case BadgeType.Gold04://元帥大将
                return "元帥大将";
        }

    }

    

    public void SetBadge(UInt32 point, Int16 rate)
    {
        // Zero offsets make the badge fill its anchor area exactly.
        RectTransform rect = GetComponent<RectTransform>();
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;


        if (_badgeImage && _badgeSprites != null)
        {
            BadgeType type = GetRankFromPoint(point, rate);

            // Indexed by rank, so the sprite array needs one entry per BadgeType in enum order.
            _badgeImage.sprite = _badgeSprites[(int)type];

            if (type == BadgeType.Gold04)
            {
                if (_particle) { _particle.SetActive(true); }
            }
            else
            {
                if (_particle) { _particle.SetActive(false); }
            }
        }
    }

    private void Awake()
    {
        // Starts hidden so the effect appears only once SetBadge finds the top rank.
        if (_particle) { _particle.SetActive(false); }

    }

    void Start () {

    }
}
