/*
 * Result screen after a defeat. Show fills in the killer's name, face and final record and plays
 * the open animation. Update then runs the Open state, which waits, takes a screenshot, waits for
 * it to finish and enters Main. Close plays the closing animation, and Main deactivates the object
 * once that animation ends. The buttons open the killer's player info or post the rank, kill count
 * and screenshot path for sharing.
 */
using UnityEngine;
using UnityEngine.UI;

//---------------------------
//ゲームリザルト画面
//---------------------------
public class GameOver : MonoBehaviour {

	public enum eState : int{
		Open =0,
		Main,
	};

	[SerializeField]
	private GameObject _characterPefab;
	[SerializeField]
	private Transform _characterParent;

	[SerializeField]
	private GameObject _characterButton;

	[SerializeField]
	private Text _result;

	[SerializeField]
	private Text			_playerName;				//プレイヤー名
	[SerializeField]
	private Text			_taosareMashita;			//「に倒されました」
	[SerializeField]
	private Text			_jimetuShimasita;
	[SerializeField]
	private Animation		_animation;					//アニメーション

	[SerializeField]
	private TextGradation _nameGradation;	//プレイヤー名グラデーション

	/// <summary>
	/// Not serialized; it is created in Awake from _characterPefab and stays null without that
	/// prefab.
	/// </summary>
	protected FaceImage _faceImage;				//フェイスアイコン
	protected Player _killer;						//倒したプレイヤー
	protected bool _isClose;						//閉じるかどうか
	protected int _rankingNum;
	protected int _killCount;

	protected StateMachine<eState>	_state = new StateMachine<eState> ();
	//==========================================

	//表示しているかメインステートにいるかどうか
	public bool IsMainState()
	{
		// True only after the open sequence's screenshot has finished.
		return _state.CurrentState == eState.Main;
	}

	//ゲームオーバー画面表示
	public void Show(Player killer, bool isSelfKill, int rankingNum, int killCount){
		// A null killer leaves the screen untouched, without even a state change.
		if( null == killer ){
			return;
		}
		_state.ChangeState (eState.Open);

		_killer = killer;
		_rankingNum = rankingNum;
		_killCount = killCount;


		if (_faceImage) {
			_faceImage.SetSprite (killer.GetCharacterType());
		}


		// A self kill hides the killer's name, the 倒されました text, the character button and the face,
		// and shows _jimetuShimasita instead.
		if (isSelfKill) {
			if( _playerName ){
				_playerName.gameObject.SetActive (false);
			}
			if( _jimetuShimasita ){
				_jimetuShimasita.gameObject.SetActive( true );
			}

			if( _taosareMashita ){
				_taosareMashita.gameObject.SetActive (false);
			}

			if (_characterButton) {
				_characterButton.SetActive (false);
			}
			if (_faceImage) {
				_faceImage.gameObject.SetActive (false);
			}
		} else {
			if( _playerName ){
				// The name is shown as name@loginID and tinted by the killer's rate.
				_playerName.text = killer.GetPlayerName() + "@"+killer.GetPlayerLoginID();
				_playerName.gameObject.SetActive (true);
			}
			if( _jimetuShimasita ){
				_jimetuShimasita.gameObject.SetActive( false );
			}

			//レート別の名前グラデーション色
			if (_nameGradation) {
				_nameGradation.SetColor (RankBadge.GetGradationTypeFromRate(killer.GetPlayerRate()));
			}

			if( _taosareMashita ){
				_taosareMashita.gameObject.SetActive (true);
			}

			if (_characterButton) {
				_characterButton.SetActive (true);
			}
			if (_faceImage) {
				_faceImage.gameObject.SetActive (true);
			}
		}



		if (_animation) {
			_animation.Play ("GameOverShow");
		}

		if( _result ){
			// A kill count of 0 or less omits the rank: rankingNum 3 with killCount 5 reads 最終記録
			// 3位 5KILL, and killCount 0 reads 最終記録 0KILL.
			if (killCount <= 0) {
				_result.text = "最終記録 " + killCount + "KILL";
			} else {
				_result.text = "最終記録 " + rankingNum + "位 " + killCount + "KILL";
			}
		}
		// Without this reset, a screen that was closed earlier would hide itself again as soon as
		// it reached Main.
		_isClose = false;

	}


	//-------------------------------------
	// Unity
	//-------------------------------------
	void Awake () {
		// The face icon is created once here, so it exists before any Show call.
		if (_characterPefab) {
			GameObject character = GameObject.Instantiate (_characterPefab) as GameObject;
			Common.SetParent2D(character.transform, _characterParent, true);

			_faceImage = character.GetComponent<FaceImage> ();
		}
	}
	
	void Update(){
		switch (_state.CurrentState) {
		case eState.Open:
			UpdateOpenState ();
			break;
		case eState.Main:
			UpdateMainState ();
			break;
		}
	}



	//=========================
	//オープン時の演出
	void UpdateOpenState(){
		switch (_state.CurrentStep) {
		case 0:
			_state.UpdateStepTimer (-1);

			// The step timer must reach 1.7 before the screenshot is taken; OnPushGameShare later
			// posts that file's path.
			if (_state.StepTimer >= 1.7f) {
				//1.7秒でスクリーンショットを取る。。
				SimpleScreenShot.ExecScreenShot ();
				_state.NextStep ();
			}

			break;
		case 1:
			// Main, and so IsMainState, waits until the screenshot capture is no longer busy.
			if (!SimpleScreenShot.IsBusy ()) {
				_state.ChangeState (eState.Main);
			}
			break;
		}
	}

	//終了時の演出
	void UpdateMainState(){
		//アニメーションで消える処理。
		if (_isClose) {
			// The object deactivates only after Close has set _isClose and the close animation has
			// stopped; without an Animation component it stays active.
			if( _animation && !_animation.isPlaying ){
				gameObject.SetActive( false );
			}
		}
	}

	//=========================
	//閉じる
	public void Close(){
		if( _animation ){
			_animation.Play ("GameOverClose");
		}
		_isClose = true;
	}

	//キャラクターボタンを押したとき
	public void OnPushCharacterImage()
	{
		if (null == _killer)
		{
			return;
		}

		// The popup may be null; the two rankings are looked up by the killer's login ID.
		PopupPlayerInfo popup = PopupManager.OpenPopupPlayerInfo();

		if (popup)
		{
			int rateRanking = RankingPopup.GetRateRankingNumFromPlayerLoginID(_killer.GetPlayerLoginID());
			int winRanking = RankingPopup.GetWinRankingNumFromPlayerLoginID(_killer.GetPlayerLoginID());

			popup.Setup(true, _killer.GetPlayerName(), _killer.GetPlayerLoginID(), _killer.GetKill(), _killer.GetDead(), _killer.GetPlayerRate(), _killer.GetCharacterType(), rateRanking, winRanking);
		}
	}

	public void OnPushGameShare()
	{
		PostManager.Instance.PostGameShare(_rankingNum, _killCount, SimpleScreenShot.GetScreenShotPath());
	}
}//class GameOver {
