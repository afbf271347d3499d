/*
 * Holds static data and unlock rules for each character, and on each instance spawns a character
 * model and switches its animations. eCharacterType values double as indexes into
 * t_characterInfomations, _characterPrefabs and the FaceImage sprite array, so their orders must
 * stay aligned.
 */
using UnityEngine;

/**
 * @brief キャラクターの情報を持たせるクラス
 */

public class PlayerCharacter : MonoBehaviour {

    public enum eCharacterType
    {
        SenshaSironeko,
        SenshaKuroneko,
        SenshaAkaneko,
        SenshaMidorineko,
        SenshaAoneko,
        /// <summary>
        /// Follows the five real types; the info table has no entry at this index.
        /// </summary>
        Max,
    }
    /// <summary>
    /// Unlock thresholds in wins are 0, 20, 100, 300 and 600, in enum order.
    /// </summary>
    protected static PlayerCharacterInfo[] t_characterInfomations = new PlayerCharacterInfo[]
    {
        new PlayerCharacterInfo( "しろねこ",  PlayerCharacterInfo.eReleaseTerms.Wincount, 0   ),
        new PlayerCharacterInfo( "くろねこ",  PlayerCharacterInfo.eReleaseTerms.Wincount, 20  ),
        new PlayerCharacterInfo( "あかねこ",  PlayerCharacterInfo.eReleaseTerms.Wincount, 100 ),
        new PlayerCharacterInfo( "みどりねこ",  PlayerCharacterInfo.eReleaseTerms.Wincount, 300 ),
        new PlayerCharacterInfo( "あおねこ",  PlayerCharacterInfo.eReleaseTerms.Wincount, 600 ),
    };

    [SerializeField]
    private GameObject[] _characterPrefabs;
    [SerializeField]
    private Transform _characterParent;

    [SerializeField]
    private Animation _animation;
    protected string _currentAnimation = string.Empty;

	public static PlayerCharacterInfo GetCharacterInfo( eCharacterType type )
	{
		int t = (int)type;
		if (!Common.CheckArray(t_characterInfomations, t))
			return null;

		return t_characterInfomations[t];
	}

    public static string GetCharacterName( eCharacterType type )
    {
		PlayerCharacterInfo info = PlayerCharacter.GetCharacterInfo( type );
      
        if ( info == null )
        {
            // A fixed fallback name for a type with no table entry.
            return "ぬるぽ";
        }

        return info.Name;
    }

    /**
     * @brief このプレイヤーキャラクターが解放されてるかどうか
     * @param type キャラクタータイプ
     * @param winCount プレイヤーの勝利数
     */
    public static bool IsRelease( eCharacterType type, uint winCount )
    {
		PlayerCharacterInfo info = PlayerCharacter.GetCharacterInfo( type );
		// Unknown types count as unlocked.
		if (info == null)
			return true;

        // Credit terms fall through to the final return and count as unlocked.
        if ( info.Terms == PlayerCharacterInfo.eReleaseTerms.Credit )
        {
        }
        else
        {
            int param = info.ReleaseParam;
            // Widening to long compares the unsigned count with the int threshold without sign
            // problems. With 150 wins the third type (100) is unlocked and the fourth (300) is
            // not.
            return (long)winCount >= param;
        }
        return true;
    }

    public void CreateCharacter( eCharacterType type )
    {
        int idx = (int)type;
        if ( !Common.CheckArray( _characterPrefabs, idx ) )
            return;

        GameObject plObj = GameObject.Instantiate( this._characterPrefabs[ idx ] );
        Common.SetParent3D( plObj.transform, this._characterParent );
    }

    public virtual void ChangeAnimation( string name, bool isForce = true ) {
        if ( this._animation ) {
            // If the same clip is already playing, the default restarts it from the beginning;
            // with isForce false it keeps playing untouched.
            if ( this._animation.IsPlaying( name ) ) {
                if ( !isForce )
                    return;
                this._animation.Stop();
                this._animation.Play( name );
                this._currentAnimation = name;
            }
            else {
                // A different clip blends in over 0.1 seconds.
                this._animation.CrossFade( name, 0.1f );
                this._currentAnimation = name;
            }
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


}
