using UnityEngine;

/// <summary>
/// Tracks whether the local player has been spawned and whether it has died.
/// </summary>
public class GameManager : SingletonMonoBehaviour<GameManager>
{
    //処理のステート
    public enum eState
    {
        Init,
        Main,
        PlayerDead,
    }
    private StateMachine<eState> _state = new StateMachine<eState>();

    // Use this for initialization
    void Start ()
    {
        // States are registered in Start, then Init is entered so Update runs it from the first frame.
        _state.RegistStateFunc(eState.Init, new StateMachine<eState>.BaseStateFunction(null, UpdateInitState, null));
        _state.RegistStateFunc(eState.Main, new StateMachine<eState>.BaseStateFunction(null, UpdateMainState, null));
        _state.RegistStateFunc(eState.PlayerDead, new StateMachine<eState>.BaseStateFunction(null, UpdatePlayerDeadState, null));
        _state.ChangeState(eState.Init);
	}
	
	// Update is called once per frame
	void Update ()
    {
        _state.UpdateCurrentState();
	}

    //初期化状態更新
    protected void UpdateInitState()
    {
        //自分を生成したらメイン状態へ
        if (InGameObjectManager.GetMyPlayer() != null)
        {
            // Main is entered only once the local Player is registered with InGameObjectManager.
            _state.ChangeState(eState.Main);
        }
    }

    //メイン状態
    protected void UpdateMainState()
    {

    }

    //プレイヤー死亡状態
    protected void UpdatePlayerDeadState()
    {

    }

    //自分の死亡処理
    public void OnMyPlayerDead()
    {
        _state.ChangeState(eState.PlayerDead);
    }
}
