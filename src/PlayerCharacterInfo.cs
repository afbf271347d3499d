/*
 * Data record for one character: its display name, the kind of unlock condition, and the threshold
 * that PlayerCharacter.IsRelease checks for win-count conditions.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCharacterInfo
{
    public enum eReleaseTerms
    {
        Wincount,
        Credit,
    }
    public string       Name = string.Empty;
    public eReleaseTerms    Terms;
    public int          ReleaseParam;
    
    public PlayerCharacterInfo( string name ,eReleaseTerms terms, int releaseParam)
    {
        this.Name = name;
        this.Terms = terms;
        this.ReleaseParam = releaseParam;
    }
}
