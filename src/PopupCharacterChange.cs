/*
 * Character selection popup. Start creates one node for each character type value 0 through 4, and
 * tells each node whether the current win count has released it. Tapping a node stores the type
 * and opens a Yes/No confirmation whose Yes delegate, ExecCharacterChange, sends the update and
 * moves the local state to WaitNetwork. UpdateMain, which the base calls only in Main mode, then
 * polls until the request ends and reports the result. On success it applies the change to the
 * room scene and user data, and in either case it returns to Main with the popup still open.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクター変更用ポップアップ
/// </summary>
public class PopupCharacterChange : Popup
{
	[SerializeField]
	private GameObject _nodePrefab;		// ノード用プレハブ
	[SerializeField]
	private Transform _nodeParent;		// ノード格納位置

	private Popup _popupIsChangeCharacter;
	// ノードから指定されたキャラクタID
	private PlayerCharacter.eCharacterType _changeTargetCharaType;

	// ステータス
	public enum eState
	{
		Main = 0,
		WaitNetwork,
	}
	StateMachine<eState> _state = new StateMachine<eState>();

	/// <summary>
	/// キャラクター設定ノード生成
	/// </summary>
	/// <returns>The node.</returns>
	public PopupNode_Charachange CreateNode(PlayerCharacter.eCharacterType type)
	{
		// プレハブがなさそうだったよ
		if (_nodePrefab == null) {
			// Returns null without creating anything when either the prefab or the parent is
			// unassigned.
			return null;
		}
		// 生成先不明
		if (_nodeParent == null) {
			return null;
		}

		// 生成したよ
		GameObject obj = Instantiate(_nodePrefab) as GameObject;
		Common.SetParent2D(obj.transform, _nodeParent, false);

		// 現在の勝利敗北数でリリースされてるか
		uint win = UserDataManager.GetCurrentWinCount();
		bool release = PlayerCharacter.IsRelease(type, win);

		// ノード取得してキャラクタのタイプをセットしとく
		PopupNode_Charachange node = obj.GetComponent<PopupNode_Charachange>();
		if (node) {
			node.SetParentPopup(this);
			node.SetCharacterType(type, release);
		}

		return node;
	}

	/// <summary>
	/// キャラクターID
	/// </summary>
	public void ExecCharacterChange()
	{
		// Without a NetworkManager nothing is sent and the state stays Main.
		if (SingletonMonoBehaviour<NetworkManager>.Instance == null) {
			return;
		}
		// 変更リクエスト送る
		SingletonMonoBehaviour<NetworkManager>.Instance.UpdateCharacterType((short)_changeTargetCharaType);
		// ネットワーク処理待ち
		_state.ChangeState(eState.WaitNetwork);
	}

	// Use this for initialization
	protected override void Start()
	{
		base.Start();

		for (int i = 0; i < 5; i++) {
			PopupNode_Charachange node = CreateNode((PlayerCharacter.eCharacterType)i);
		}
	}

	/// <summary>
	/// メインでごにょる
	/// </summary>
	protected override void UpdateMain()
	{
		base.UpdateMain();

		switch (_state.CurrentState) {
			case eState.Main:
				break;
			case eState.WaitNetwork:
				UpdateWaitNetwork();
				break;
		}
	}

	/// <summary>
	/// ネットワーク処理待ち
	/// </summary>
	void UpdateWaitNetwork()
	{
		int step = _state.CurrentStep;
		switch (step) {
			// ネットワーク処理
			case 0:
			{
				// The character applied here is whatever _changeTargetCharaType holds when the
				// request finishes.
				if (!SingletonMonoBehaviour<NetworkManager>.Instance.IsBusy) {
					if (SingletonMonoBehaviour<NetworkManager>.Instance.LastError != NetworkManager.ErrorType.None) {
						PopupManager.OpenPopup("ネットワークエラー:" + SingletonMonoBehaviour<NetworkManager>.Instance.LastError.ToString());
					}
					else {
						// 変更完了ポップアップ
						PopupManager.OpenPopup("キャラクターを変更しました。");
						// 即時反映
						if (SingletonMonoBehaviour<RoomScene>.Instance) {
							SingletonMonoBehaviour<RoomScene>.Instance.SetCharacter(_changeTargetCharaType);
						}

						// ユーザデータ上書き
						UserData userData = UserDataManager.GetCurrentUserData();
						if (userData != null) {
							userData.chara_type = (short)_changeTargetCharaType;
						}
					}
					// The state returns to Main on both error and success, so another character
					// can be chosen.
					_state.ChangeState(eState.Main);
				}
				break;
			}
		}
	}

	/// <summary>
	/// ノードがクリックされた時に呼ばれる
	/// </summary>
	/// <param name="charaType">Chara type.</param>
	public void OnPushNode(PlayerCharacter.eCharacterType charaType)
	{
		// 変更対象のキャラクタIDを保持しておく
		_changeTargetCharaType = charaType;
		// Passing null for OK and ExecCharacterChange for Yes means only the Yes button sends the
		// request.
		string name = PlayerCharacter.GetCharacterName(charaType);
		_popupIsChangeCharacter = PopupManager.OpenPopup(
				"使用キャラクターを\n「" + name + "」\nに変更しますか？",
				PopButtonType.YesNo,
				0f,
				null,
				ExecCharacterChange);
	}
}
