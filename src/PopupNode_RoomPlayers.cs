/*
 * Room participant entry. SetData keeps the user data and Photon player id, shows the face, rank
 * badge, rank name and name@id, and greys out the kick button for the local player. The kick
 * button opens a Yes/No confirmation whose Yes delegate asks IngameKickout to start a kick vote
 * for the stored Photon id. Tapping the node opens a player info popup with ranking positions and
 * a flag saying whether the player is someone other than the local login.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 個建てされたルーム内の参加者情報
/// </summary>
public class PopupNode_RoomPlayers : PopupNode_BaseIcon
{
	[SerializeField]
	private GameObject _characterPefab; // 生成時用プレハブ
	[SerializeField]
	private Transform _characterParent;
	[SerializeField]
	private GameObject _rankBadgePefab; // 生成時用プレハブ
	[SerializeField]
	private TextGradation _gradation; // グラディエーション
	[SerializeField]
	private Transform _rankBadgePos; // ランクバッジ格納位置
	[SerializeField]
	private Text _userNameText; // ユーザ名表示用テキスト
	[SerializeField]
	private Text _rankNameText; // ユーザランク名表示用テキスト
	[SerializeField]
    private Button _buttonKickout;

    protected FaceImage _faceImage;
    protected UserData _userData = null;
    /// <summary>
    /// Stays -1 until SetData runs; PushKick and ExecKickRequest use whatever value is stored.
    /// </summary>
    protected short _photonPlayerID = -1;

	// Use this for initialization
	private void Awake()
	{
		// キャラクタ用オブジェクト生成
		if (_characterPefab) {
			GameObject obj = Instantiate(_characterPefab) as GameObject;
			Common.SetParent2D(obj.transform, _characterParent, true);
			_faceImage = obj.GetComponent<FaceImage>();
		}
	}

	// Use this for initialization
	protected override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// ユーザデータを元に各テキスト項目をセットする
	/// </summary>
	public void SetData(UserData userdata, short photonPlayerID)
	{
		// A null userdata leaves every field and the display as they were.
		if (userdata == null) {
			return;
		}

        _userData       = userdata;
		_photonPlayerID = photonPlayerID;
		// The user data and Photon id are kept even when the name text or the badge position is
		// unassigned and the display is skipped.
		if (_userNameText && _rankBadgePos) {
			SetCharacter((PlayerCharacter.eCharacterType)userdata.chara_type);
			SetRankBadge(userdata.wincount, userdata.rate);
			_userNameText.text = userdata.nickname + "@" + userdata.player_id;
			// グラジエーション色を変更
			if (_gradation) {
				_gradation.SetColor(RankBadge.GetGradationTypeFromRate(userdata.rate));
			}

            // 自分のPhotonPlayerIDと一致する場合、ボタン表示不可
            if (_buttonKickout && _photonPlayerID == InGameObjectManager.GetMyPhotonPlayerID()) {
                _buttonKickout.interactable = false;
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
		// Unlike the ranking node, this one also needs the rank name text assigned, or no badge is
		// created.
		if (_rankBadgePos && _rankBadgePefab && _rankNameText) {
			GameObject obj = Instantiate(_rankBadgePefab) as GameObject;
			Common.SetParent2D(obj.transform, _rankBadgePos, false);
			RankBadge badge = obj.GetComponent<RankBadge>();
			if (badge) {
				badge.SetBadge(point, rate);
			}
			// The rank name comes from the same win count and rate as the badge.
			_rankNameText.text = RankBadge.GetRankString(point, rate);
		}
	}

    /// <summary>
    /// キックリクエスト実行
    /// </summary>
    public void ExecKickRequest()
    {
        // Without an IngameKickout instance, a confirmed kick does nothing.
        if (SingletonMonoBehaviour<IngameKickout>.Instance) {
            SingletonMonoBehaviour<IngameKickout>.Instance.RequestStartKickout(_photonPlayerID);
        }
    }

    /// <summary>
    /// キックボタンをクリックした時に呼ばれる、起動確認用ポップアップ
    /// </summary>
    public void PushKick()
    {
        // お尋ね用ポップアップ
        PopupManager.OpenPopup(InGameObjectManager.GetPlayerNameFromPhotonPlayerID(_photonPlayerID) + "\nのキック投票を行いますか？",
                               Popup.PopButtonType.YesNo, 0f, null, ExecKickRequest);
    }

	/// <summary>
	/// ノードがクリックされたら、対象ユーザのパーソナルポップアップを開く
	/// </summary>
	public void PushNode()
	{
		if (SingletonMonoBehaviour<PopupManager>.Instance && _userData != null) {
			// SE
			SoundManager.PlaySE(SoundManager.SE_Type.Select);
			// ポップアップを開く
			PopupPlayerInfo popup = PopupManager.OpenPopupPlayerInfo();
			if (popup) {
				int rateRankNumber = RankingPopup.GetRateRankingNumFromPlayerLoginID(_userData.player_id);
				int winRankNumber = RankingPopup.GetWinRankingNumFromPlayerLoginID(_userData.player_id);
				string loginIDitself = UserDataManager.GetCurrentLoginID();
				// True for anyone but the local player; for example, it is false when this node
				// shows the logged-in user.
				bool isFriendPlayer = (loginIDitself != _userData.player_id);
				// プレイヤー情報をセット
				popup.Setup(isFriendPlayer, _userData.nickname, _userData.player_id, _userData.wincount, _userData.losecount, _userData.rate, (PlayerCharacter.eCharacterType)_userData.chara_type, rateRankNumber, winRankNumber);
			}
		}
	}
}
