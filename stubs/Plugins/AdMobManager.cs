// Stand-in for the ad plugin's AdMobManager, written from what src/ calls: it logs what it is
// asked and shows nothing. Compiled into the game (src/Game.csproj), as the plugin's scripts are.
using UnityEngine;

public class AdMobManager : SingletonMonoBehaviour<AdMobManager>
{
    public bool BannerShown { get; private set; }
    public int InterstitialsOpened { get; private set; }

    public void ShowBanner(bool show = true)
    {
        BannerShown = show;
        Debug.Log("[AdMobManager] ShowBanner(" + show + ")");
    }

    public void OpenInterstitial()
    {
        InterstitialsOpened++;
        Debug.Log("[AdMobManager] OpenInterstitial");
    }
}
