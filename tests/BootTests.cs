/*
 * Boots the game and runs up to 120 frames until the login scene is current, keeping the highest
 * GUI alpha seen on the way. It then checks the 30 fps target, a fade that reached full opacity,
 * the version label, the login scene number and that the network, popup and Photon managers exist.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests : World
{
    [Fact]
    public void BootFadesIntoTheLoginSceneWithTheManagersAlive()
    {
        float maxAlpha = 0f;
        Scenes.Boot();
        Engine.RunUntil(() => { maxAlpha = Mathf.Max(maxAlpha, GUI.color.a); return Engine.CurrentScene == "login"; }, 120);

        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(1f, maxAlpha, 2);
        LoginScene login = Object.FindObjectOfType<LoginScene>();
        Assert.NotNull(login);
        Engine.Frames(2);
        Assert.Equal("Version 1.0.4", Get<Text>(login, "_textVersion").text);
        Assert.Equal(MySceneManager.Scene.Login, MySceneManager.Instance.GetCurrentSceneNo());
        Assert.NotNull(NetworkManager.Instance);
        Assert.NotNull(PopupManager.Instance);
        Assert.NotNull(Object.FindObjectOfType<PhotonNetworkManager>());
    }
}
