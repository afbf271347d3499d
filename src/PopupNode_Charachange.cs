/*
 * Fills one character-select node with a face image, name and background tint, and forwards clicks
 * to its PopupCharacterChange parent. SetCharacterType must run first, because OnPushNode reads
 * the type and release flag it stores. A locked node opens a message popup instead of notifying
 * the parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupNode_Charachange : MonoBehaviour {

	[SerializeField] GameObject _faceImagePrefab = null;
	[SerializeField] Transform _faceImageParent = null;

	[SerializeField] Image _bg = null;
	
	[SerializeField] Text _charaName = null;

	GameObject _faceImage = null;
	PlayerCharacter.eCharacterType _charaType;
	PopupCharacterChange _parent = null;
	bool _isRelease = false;
	
	public void SetParentPopup(PopupCharacterChange parent)
	{
		_parent = parent;
	}

	public PlayerCharacter.eCharacterType GetCharaType()
	{
		return _charaType;
	}

	/// <summary>
	/// キャラクタータイプをセットする
	/// </summary>
	public void SetCharacterType(PlayerCharacter.eCharacterType type, bool isRelease)
	{
		// Returning early here leaves _charaType and _isRelease unchanged, so OnPushNode acts on
		// the previous or default values.
		if (_faceImageParent == null) {
			return;
		}
		if(_faceImagePrefab == null){
			return;
		}
		_charaType = type;
		_isRelease = isRelease;
		
		// 名前設定
		PlayerCharacterInfo info = PlayerCharacter.GetCharacterInfo( _charaType );
		if( info != null && _charaName != null){
			_charaName.text = info.Name;
		}
		// The face image is instantiated only once and reused, so calling SetCharacterType again
		// just swaps its sprite and colours.
		if (_faceImage == null) {
			_faceImage = GameObject.Instantiate( _faceImagePrefab ) as GameObject;
			Common.SetParent2D(_faceImage.transform, _faceImageParent, true);
		}
		
		FaceImage faceImageComp = _faceImage.GetComponent<FaceImage>();
		if (faceImageComp) {
			faceImageComp.SetSprite(type);
			if (_isRelease) {
				faceImageComp.SetImageColor(Color.white);
				if( _bg ){
					_bg.color = Color.white;
				}
			} else {
				// A locked character is drawn almost black (0.1 grey) over a half-grey background.
				// A released one uses white for both.
				faceImageComp.SetImageColor(new Color(0.1f,0.1f,0.1f));
				if( _bg ){
					_bg.color = new Color(0.5f,0.5f,0.5f);
				}
			}
		}
	}
	
	void Start () {
	}
	
	void Update () {
	}
	
	/// <summary>
	/// ボタンを押した
	/// </summary>
	public void OnPushNode()
	{
		// A locked node builds its condition text from info.Terms. Any other Terms value, or
		// missing info, leaves the condition empty.
		if (!_isRelease) {
			// 解除条件の表示
			string prompt = string.Empty;
			PlayerCharacterInfo info = PlayerCharacter.GetCharacterInfo(_charaType);
			if (info != null) {
				switch (info.Terms) {
				case PlayerCharacterInfo.eReleaseTerms.Wincount:
					prompt = info.ReleaseParam + "勝";
					break;
					
				case PlayerCharacterInfo.eReleaseTerms.Credit:
					prompt = info.ReleaseParam + "ポイントで購入";
					break;
				}
			}
			
			PopupManager.OpenPopup("使用条件を満たしていません。\n条件:"+prompt, Popup.PopButtonType.OK);
			return;
		}
		// The parent is only told about released characters.
		if (_parent) {
			_parent.OnPushNode(_charaType);
		}
	}
}
