/*
 * Player profile popup. Awake instantiates a face image under a container, and Setup then fills
 * the name, stats, ranking lines, rank badge and face. Setup also stores the target's name and ID
 * for the report and ban buttons. Because Awake runs during Instantiate, the face image already
 * exists when a caller invokes Setup on the popup returned by PopupManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPlayerInfo : Popup
{
	//------ public メンバ変数宣言ここまで ---

	[SerializeField]
	private Text _textPlayerName = null;	// 対象プレイヤー名
	[SerializeField]
	private Text _textRankName = null;	// バッチランク名
	[SerializeField]
	private Text _textPlayerInfo = null;	// 対象プレイヤー戦績
	[SerializeField]
	private Text _textRankingRate = null;	// レートランキング順位
	[SerializeField]
	private Text _textRankingKill = null;	// キル数ランキング順位
	[SerializeField]
	private Button _buttonUserReport = null;
	[SerializeField]
	private GameObject _characterPefab = null;
	[SerializeField]
	private Transform _characterParent = null;
	[SerializeField]
	private GameObject _badgePrefab = null;
	[SerializeField]
	private RectTransform _badgePos = null;

	/// <summary>
	/// Null when no character prefab is assigned or the prefab has no FaceImage. SetCharacter then
	/// does nothing.
	/// </summary>
	protected FaceImage _faceImage = null;

	//------ private, protected メンバ変数宣言ここまで ---

	private string _targetPlayerName = string.Empty;
	/// <summary>
	/// Read later by OnPushUserReport and OnPushName, so both act on whichever player the last
	/// Setup call named.
	/// </summary>
	private string _targetPlayerID = string.Empty;

	//------ public メンバ関数宣言ここまで ---

	void Awake()
	{
		// 2Dイメージのインスタンスをコンテナに入れる
		if (_characterPefab)
		{
			// Awake fires during Instantiate, so this runs before OpenPopupPlayerInfo returns and
			// before any Setup call.
			GameObject faceObj = Instantiate(_characterPefab) as GameObject;
			Common.SetParent2D(faceObj.transform, _characterParent, true);
			_faceImage = faceObj.GetComponent<FaceImage>();
		}
	}

	// Start is called before the first frame update
	protected override void Start()
	{
		// 基底クラスの処理を実行
		base.Start();
	}

	// パラメーターを設定
	public void Setup(bool isEnableReport, string playerName, string playerID
				, uint kill, uint dead, short rate, PlayerCharacter.eCharacterType charaType
				, int rateRank, int winRank)
	{
		_targetPlayerName = playerName;
		_targetPlayerID = playerID;

		if (_textPlayerName)
		{
			_textPlayerName.text = playerName + "@" + playerID;
		}
		if (_textPlayerInfo)
		{
			string kd = "-";
			// Zero deaths show "-" instead of dividing. For example, kill 7 and dead 2 give 7/2 =
			// 3.5, formatted as "3.50".
			if (dead != 0)
			{
				kd = ((float)kill / (float)dead).ToString("0.00");
			}

			_textPlayerInfo.text = "RATE " + rate.ToString()
														+ "\nKILL " + kill.ToString()
														+ "\nDEAD " + dead.ToString()
														+ "\nK/D  " + kd;
		}
		if (_textRankingRate)
		{
			// A value of -1 marks an unranked player and selects the out-of-range text. Any other
			// value, including 0, is printed as the rank.
			if (rateRank != -1)
			{
				_textRankingRate.text = "レートランキング : 暫定 " + rateRank + "位";
			}
			else
			{
				_textRankingRate.text = "レートランキング : 圏外";
			}
		}
		if (_textRankingKill)
		{
			if (winRank != -1)
			{
				// The kill-count line is filled from winRank, the parameter used for that ranking.
				_textRankingKill.text = "キル数ランキング : 暫定 " + winRank + "位";
			}
			else
			{
				_textRankingKill.text = "キル数ランキング : 圏外";
			}
		}

		SetBadgeType(kill, rate);

		SetCharacter(charaType);

		// A false flag only disables the button. A true flag leaves it as the prefab set it.
		if (isEnableReport == false && _buttonUserReport)
		{
			_buttonUserReport.interactable = false;
		}
	}

	// キャラ設定
	public void SetCharacter(PlayerCharacter.eCharacterType type)
	{
		if (_faceImage)
		{
			_faceImage.SetSprite(type);
		}
	}

	//Badge
	public void SetBadgeType(uint playerPoint, short rate)
	{
		//Badge表示
		if (_badgePrefab == null)
		{
			return;
		}
		if (_badgePos == null)
		{
			return;
		}
		//--------------------------------

		GameObject instance = Instantiate(_badgePrefab) as GameObject;
		// Each call instantiates a fresh badge under _badgePos, so calling SetBadgeType twice
		// leaves two badges there.
		Common.SetParent3D(instance.transform, _badgePos);
		RankBadge badge = instance.GetComponent<RankBadge>();
		if (badge)
		{
			badge.SetBadge(playerPoint, rate);
		}

		if (_textRankName)
		{
			// The rank text is set only when both badge references exist, because the early
			// returns above skip this line too.
			_textRankName.text = RankBadge.GetRankString(playerPoint, rate);
		}
	}

	// ユーザー報告画面 表示
	public void OnPushUserReport()
	{
		PopupSendUserReport p = PopupManager.OpenPopupSendUserReport();
		if (p)
		{
			// Channel and room name are read from RoomScene at the moment of the press, not when
			// the profile opened.
			p.Setup(_targetPlayerName, _targetPlayerID, RoomScene.GetCurrentRoomName(), RoomScene.GetCurrentChannel());
		}
	}
	public void OnPushName()
	{
		// Acts only while a MasterMode instance exists. Otherwise pressing the name does nothing
		// and plays no sound.
		if (MasterMode.Instance != null)
		{
			MasterMode.Instance.SetBanTarget(_targetPlayerID);
			SoundManager.PlaySE(SoundManager.SE_Type.DeadBomb);
		}
	}

	//------ public メンバ関数宣言ここまで ---
}
