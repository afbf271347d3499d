/*
 * Starting scene that sets a 30 fps target, background running and no screen sleep, then loads the
 * Login scene.
 */
using UnityEngine;

public class BootScene : MonoBehaviour {

    void Start () {
        Application.targetFrameRate = 30;
        Application.runInBackground = true;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        SingletonMonoBehaviour<MySceneManager>.Instance.LoadScene(MySceneManager.Scene.Login, 0.5f);

    }
	
	void Update () {
		
	}
}
