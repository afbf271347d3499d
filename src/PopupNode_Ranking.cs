/*
 * Ranking list entry. SetData fills in the rank, name, rate, win/loss count and a point text that
 * depends on the ranking type. It also tints the gradient by rate and adds a character face and a
 * rank badge. Tapping the node opens a player info popup for that user, with their rate and win
 * ranking positions looked up by player id.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ポップアップノードランキング
/// </summary>
public class PopupNode_Ranking : PopupNode_BaseIcon
{
	[SerializeField]
	private GameObject _characterPefab;				// 生成時用プレハブ
	[SerializeField]
	private Transform _characterParent; 
	[SerializeField]
	private GameObject _rankBadgePefab;				// 生成時用プレハブ
	[SerializeField]
	private TextGradation _gradation;				// グラディエーション
	[SerializeField]
	private Transform _rankBadgePos;				// ランクバッジ格納位置
	[SerializeField]
	private Text _rankNumText;						// ランク数表示用テキスト
	[SerializeField]
	private Text _userNameText;						// ユーザ名表示用テキスト
	[SerializeField]
	private Text _winloseText;						// 勝利敗北数表示用テキスト
	[SerializeField]
	private Text _pointText;						// ポイント表示用テキスト
	[SerializeField]
	private Text _rateText;							// レート表示用テキスト

	protected FaceImage _faceImage;
	protected int 	_rankNum	= 0;
	protected UserData _userData = null;

	/// <summary>
	/// Awake, unlike Start, runs during Instantiate, so the face image exists before a caller runs
	/// SetData right after creating the node.
	/// </summary>
	private void Awake()
	{
		// キャラクタ用オブジェクト生成
		if (_characterPefab) {
			GameObject obj = Instantiate(_characterPefab) as GameObject;
			Common.SetParent2D(obj.transform, _characterParent, true);
			_faceImage = obj.GetComponent<FaceImage>();
		}
	}

	protected override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// ユーザデータを元に各テキスト項目をセットする
	/// </summary>
	public void SetData(int rankingNum, UserData userdata, RankingPopup.eRankingType type)
	{
		_rankNum = rankingNum;
		_userData = userdata;
		// The user data and rank are stored even when the display is skipped, so PushNode still
		// works. The display needs all six references assigned.
		if (userdata != null) {
			if (_rankNumText && _userNameText && _rateText && _winloseText && _rankBadgePos && _pointText) {
				SetCharacter((PlayerCharacter.eCharacterType)userdata.chara_type);
				SetRankBadge(userdata.wincount, userdata.rate);
				// For rank 3 this reads "3 位", and the name shows as nickname@player_id.
				_rankNumText.text = rankingNum + " 位";
				_userNameText.text = userdata.nickname + "@" + userdata.player_id;
				_rateText.text = "レート " + userdata.rate;
				_winloseText.text = userdata.wincount + "勝 " + userdata.losecount + "敗";

				// グラジエーション色を変更
				if (_gradation) {
					_gradation.SetColor(RankBadge.GetGradationTypeFromRate(userdata.rate));
				}

				// Only the Rate and Win ranking types set the point text; any other type leaves it
				// unchanged.
				switch (type) {
					case RankingPopup.eRankingType.Rate:
						_pointText.text = "レート " + userdata.rate;
						break;
					case RankingPopup.eRankingType.Win:
						_pointText.text = userdata.wincount + " キル";
						break;
				}
			}
		}
	}

	/// <summary>
	/// キャラ画像をセット
	/// </summary>
	/// <param name="type"></param>
	public void SetCharacter(PlayerCharacter.eCharacterType type)
	{
		if (_faceImage) {
			_faceImage.SetSprite(type);
		}
	}

	/// <summary>
	/// ランクバッジをセット
	/// </summary>
	/// <param name="point">スコア</param>
	/// <param name="rate">レート</param>
	public void SetRankBadge(uint point, short rate)
	{
		if (_rankBadgePos && _rankBadgePefab) {
			// Each call adds a new badge instance under _rankBadgePos; nothing here removes
			// earlier ones.
			GameObject obj = Instantiate(_rankBadgePefab) as GameObject;
			Common.SetParent2D(obj.transform, _rankBadgePos, false);
			RankBadge badge = obj.GetComponent<RankBadge>();
			if (badge) {
				badge.SetBadge(point, rate);
			}
		}
	}

	/// <summary>
	/// ノードがクリックされたら、対象ユーザのパーソナルポップアップを開く
	/// </summary>
	public void PushNode()
	{
		// Does nothing until SetData has supplied user data, or when no PopupManager exists.
		if (SingletonMonoBehaviour<PopupManager>.Instance && _userData != null) {
			// SE
			SoundManager.PlaySE(SoundManager.SE_Type.Select);
			// ポップアップを開く
			PopupPlayerInfo popup = PopupManager.OpenPopupPlayerInfo();
			if (popup) {
				// The first Setup argument here is false. PopupNode_RoomPlayers passes a value
				// saying whether the player differs from the local login instead.
				int rateRankNumber = RankingPopup.GetRateRankingNumFromPlayerLoginID(_userData.player_id);
				int winRankNumber = RankingPopup.GetWinRankingNumFromPlayerLoginID(_userData.player_id);
				// プレイヤー情報をセット
				popup.Setup(false, _userData.nickname, _userData.player_id, _userData.wincount, _userData.losecount, _userData.rate, (PlayerCharacter.eCharacterType)_userData.chara_type, rateRankNumber, winRankNumber);
			}
		}
	}
}
