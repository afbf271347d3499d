/*
 * Runs the in-game scene as a singleton. A state machine polled in Update moves from Init, which
 * waits for the local player, to Main, which watches for its death, then to DeadPlayer, which
 * shows the game-over screen, and back to Main when the player continues. Static helpers let other
 * code set the game-over rank and kill count, toggle the safe zone, switch music and leave the
 * room, and each does nothing when no instance exists. Awake sends the player back to the Room
 * scene if Photon is not connected or no player ID is available. Update also keeps the network
 * session ticking in every state.
 */
using System;
using UnityEngine;



public class InGameScene : SingletonMonoBehaviour<InGameScene>
{
    /// <summary>
    /// Init waits for the local player, Main watches it, DeadPlayer runs the game-over sequence,
    /// and End stops state work once the scene is leaving.
    /// </summary>
    public enum eState
    {
        Init = 0,
        Main,
        DeadPlayer,
        End
    }

    //-----------------------------
    [SerializeField]
    private IngameCamera _camera = null;
    [SerializeField]
    private GameOver _gameOver = null;
    [SerializeField]
    private Light _light = null;


    [SerializeField]
    private GameObject _safezoneBlue = null;
    [SerializeField]
    private GameObject _safezoneRed = null;
    [SerializeField]
    private Collider _safezoneCol = null;


    //-----------------------------
    private Player _myPlayer = null;

    /// <summary>
    /// Set by LeaveRoomToLobby so that leaving the room and loading the Room scene happen at most
    /// once per scene instance.
    /// </summary>
    private bool _isLeave = false;

    private StateMachine<eState> _state = new StateMachine<eState>();

    /// <summary>
    /// Stored ahead of death by the static setters and passed to the game-over screen when it
    /// opens.
    /// </summary>
    private int _gameoverMyPlayerRank = 0;
    private int _gameoverMyPlayerKill = 0;

    //----------------------------------------------------------------
    public static void SetGameOverMyPlayerRank(int num)
    {
        if (SingletonMonoBehaviour<InGameScene>.Instance == null) { return; }

        SingletonMonoBehaviour<InGameScene>.Instance._gameoverMyPlayerRank = num;
    }
    public static void SetGameOverMyPlayerKill(int num)
    {
        if (SingletonMonoBehaviour<InGameScene>.Instance == null) { return; }

        SingletonMonoBehaviour<InGameScene>.Instance._gameoverMyPlayerKill = num;
    }




    public static IngameCamera GetMainCamera()
    {
        if (SingletonMonoBehaviour<InGameScene>.Instance == null) { return null; }

        return SingletonMonoBehaviour<InGameScene>.Instance._camera;
    }

    /// <summary>
    /// Enabled shows the blue marker and makes the collider a trigger, so bodies pass through it.
    /// Disabled shows the red marker and makes the collider solid. Each object is checked on its
    /// own, so a missing one is skipped.
    /// </summary>
    public static void SetSafezoneFlag(bool isEnable)
    {
        if (SingletonMonoBehaviour<InGameScene>.Instance == null) { return; }

        if (isEnable)
        {
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneBlue) { SingletonMonoBehaviour<InGameScene>.Instance._safezoneBlue.SetActive(true); }
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneRed) { SingletonMonoBehaviour<InGameScene>.Instance._safezoneRed.SetActive(false); }
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneCol) { SingletonMonoBehaviour<InGameScene>.Instance._safezoneCol.isTrigger = true; }
        }
        else
        {
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneBlue) { SingletonMonoBehaviour<InGameScene>.Instance._safezoneBlue.SetActive(false); }
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneRed) { SingletonMonoBehaviour<InGameScene>.Instance._safezoneRed.SetActive(true); }
            if (SingletonMonoBehaviour<InGameScene>.Instance._safezoneCol) {  SingletonMonoBehaviour<InGameScene>.Instance._safezoneCol.isTrigger = false;  }
        }
    }

    public static void LeaveRoomToLobby()
    {
        if (SingletonMonoBehaviour<InGameScene>.Instance == null) { return; }

        // Guards against repeat calls, for example from both Awake and UpdateMain, which would
        // otherwise leave the room and load the scene twice.
        if (SingletonMonoBehaviour<InGameScene>.Instance._isLeave) { return; }



        PhotonNetwork.LeaveRoom(true);

        if (SingletonMonoBehaviour<MySceneManager>.Instance)
        {
            SingletonMonoBehaviour<MySceneManager>.Instance.LoadScene(MySceneManager.Scene.Room, 0.5f);
        }

        // The flag is set even when no scene manager exists, so a later call still returns early.
        SingletonMonoBehaviour<InGameScene>.Instance._isLeave = true;

    }


    public static void SetSafetyBGM()
    {
        SoundManager.PlayBGMCrossFade(SoundManager.BGM_Type.InGameSafety);
    }
    public static void SetGameZoneBGM()
    {
        SoundManager.PlayBGMCrossFade(SoundManager.BGM_Type.InGame);
    }





    //----------------------------------------------------------------

    protected void RestartGameAndRespawn()
    {
        // Respawn runs before the state change, so the next Main update checks the respawned
        // player.
        _myPlayer.Respawn();

        _state.ChangeState(eState.Main);
    }

    protected override void Awake()
    {
        base.Awake();

        // Without a Photon connection the scene cannot run, so it returns to the Room scene and
        // skips the rest of setup.
        if (!PhotonNetwork.connected)
        {
            if (SingletonMonoBehaviour<MySceneManager>.Instance)
            {
                SingletonMonoBehaviour<MySceneManager>.Instance.LoadScene(MySceneManager.Scene.Room, 0.5f);
            }

            DebugConsole.Log("InGameScene PhotonNetwork.connected == false !!!!");

            return;
        }

        // Resumes dispatch of incoming Photon messages for this scene.
        PhotonNetwork.isMessageQueueRunning = true;

        SoundManager.PlayBGM(SoundManager.BGM_Type.InGameSafety);

        //если режим тени выключен, отключите это
        SaveDataGlobal saveData = SaveDataManager.GetCurrentSaveData();
        // Shadows are turned off only when save data exists and disables them; otherwise the light
        // keeps its scene setting.
        if (saveData != null && _light != null && !saveData.isEnableShadow)
        {
            _light.shadows = LightShadows.None;
        }

        Int16 myPhotonID = PhotonNetworkManager.GetShortPhotonPlayerID();
        // A result of -1 sends the player back to the lobby instead of continuing setup.
        if (myPhotonID == -1)
        {
            LeaveRoomToLobby();
            return;
        }

    }

    void Start()
    {
        Application.targetFrameRate = 30;

        if (SingletonMonoBehaviour<AdMobManager>.Instance) { SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(false); }

        // May still be null here; UpdateInit keeps looking it up until it appears.
        _myPlayer = InGameObjectManager.GetMyPlayer();
    }

    void Update()
    {
        switch (_state.CurrentState)
        {
            case eState.Init:
                {
                    UpdateInit();
                    break;
                }
            case eState.Main:
                {
                    UpdateMain();
                    break;
                }
            case eState.DeadPlayer:
                {
                    UpdateDeadPlayer();

                    break;
                }
            case eState.End:
                {
                    break;
                }
        }

        // Runs after the state switch on every frame, including in End.
        if (SingletonMonoBehaviour<NetworkManager>.Instance)
        {
            SingletonMonoBehaviour<NetworkManager>.Instance.UpdateSessionAuto();
        }

    }

    private void UpdateInit()
    {
        // Polled each frame because the local player object may appear after this scene starts.
        _myPlayer = InGameObjectManager.GetMyPlayer();
        if (_myPlayer)
        {
            _state.ChangeState(eState.Main);
        }
    }

    private void UpdateMain()
    {
        // Losing the player object mid-game is treated as fatal: a popup is shown, the room is
        // left, and End stops further state work.
        if (_myPlayer == null)
        {
            PopupManager.OpenPopup("myplayer is null.", Popup.PopButtonType.OK);

            LeaveRoomToLobby();
            _state.ChangeState(eState.End);
            return;
        }

        if (_myPlayer.IsDead())
        {
            _state.ChangeState(eState.DeadPlayer);
        }
    }

    private void UpdateDeadPlayer()
    {
        if (_myPlayer == null)
        {
            PopupManager.OpenPopup("myplayer is null.", Popup.PopButtonType.OK);

            LeaveRoomToLobby();
            _state.ChangeState(eState.End);
            return;
        }

        switch (_state.CurrentStep)
        {
            case 0:
                {
                    // Advances StepTimer; the game-over screen opens once the timer passes 1.0,
                    // which gives a delay after death.
                    _state.UpdateStepTimer(-1.0f);

                    if (_state.StepTimer > 1.0f)
                    {
                        //GameOver画面表示
                        if (_gameOver)
                        {
                            _gameOver.gameObject.SetActive(true);

                            // The screen shows the last attacker when that ID resolves to a player
                            // in this scene. Otherwise it shows the local player with the flag set
                            // to true.
                            Player attackerPlayer = InGameObjectManager.GetPlayerFromPhotonPlayerID(_myPlayer.GetLastAttackerPhotonPlayerID());
                            if (attackerPlayer)
                            {
                                _gameOver.Show(attackerPlayer, false, _gameoverMyPlayerRank, _gameoverMyPlayerKill);
                            }
                            else
                            {
                                _gameOver.Show(_myPlayer, true, _gameoverMyPlayerRank, _gameoverMyPlayerKill);
                            }

                        }

                        SoundManager.PlayBGMCrossFade(SoundManager.BGM_Type.InGameSafety);

                        // Step 1 does nothing, so the scene waits there until OnPushContinue
                        // respawns the player.
                        _state.NextStep();
                    }
                    break;
                }
            case 1:
                {
                    break;
                }
        }
    }

    public void OnPushContinue()
    {
        // Ignored unless the player is dead and the game-over screen reports its main state, so
        // early or repeated presses do nothing.
        if (_state.CurrentState != eState.DeadPlayer) { return; }

        if (_gameOver == null) { return; }

        if (_gameOver.IsMainState() == false) { return; }

        RestartGameAndRespawn();

        _gameOver.Close();

        // Non-master clients get an interstitial with a one-in-three chance, because the integer
        // Random.Range excludes 3 and returns 0, 1 or 2.
        if (PhotonNetwork.isMasterClient == false)
        {
            if (UnityEngine.Random.Range(0, 3) == 0)
            {
                if (SingletonMonoBehaviour<AdMobManager>.Instance)
                {
                    SingletonMonoBehaviour<AdMobManager>.Instance.OpenInterstitial();
                }
            }
        }
    }
}
