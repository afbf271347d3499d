/*
 * Shows the local player's power-up counts and current special attack on the HUD each frame.
 * Update looks up the local player, writes each assigned counter text as "x" followed by the
 * count, then passes the player's current special item to ShowEx, which picks the matching icon or
 * hides the icon when the item is not a special attack.
 */
using UnityEngine;
using UnityEngine.UI;

// インゲームキャラクターオブジェクトのアイテムカウント
public class IngameItemCount : MonoBehaviour {
	/// <summary>
	/// These values index _exItemSprites, so the inspector array has to list the icons in exactly
	/// this order; ShowEx never produces Max.
	/// </summary>
	public enum eExItem{
		ExAttackRocket,
		ExAttackTwinRocket,
		ExAttackTripleRocket,
		ExAttackLaser,
		ExAttackMine,
		ExAttackBomb,
		Max
	};
	
	[SerializeField]
	Text _textLifeUp;
	[SerializeField]
	Text _textLifeChargeUp;
	[SerializeField]
	Text _textMoveSpeedUp;
	[SerializeField]
	Text _textAttackPowerUp;
	[SerializeField]
	Text _textAttackCountUp;
	[SerializeField]
	Text _textAttackChargeUp;
	[SerializeField]
	Text _textTurboTimeUp;
	[SerializeField]
	Text _textTurboChargeUp;
	[SerializeField]
	Image _imageExItem;
	[SerializeField]
	Sprite[] _exItemSprites;

	void ShowEx(ItemManager.eItemType type){
		if(_imageExItem==null){
			return;
		}
		if(_exItemSprites==null){
			return;
		}
		
		// Each special item type maps to the entry of the same name here; for example
		// ExAttackLaser becomes index 3 and selects _exItemSprites[3].
		eExItem setIndex = eExItem.ExAttackRocket;
		switch(type){
			case ItemManager.eItemType.ExAttackRocket:
				setIndex = eExItem.ExAttackRocket;
				break;
			case ItemManager.eItemType.ExAttackTwinRocket:
				setIndex = eExItem.ExAttackTwinRocket;
				break;
			case ItemManager.eItemType.ExAttackTripleRocket:
				setIndex = eExItem.ExAttackTripleRocket;
				break;
			case ItemManager.eItemType.ExAttackLaser:
				setIndex = eExItem.ExAttackLaser;
				break;
			case ItemManager.eItemType.ExAttackMine:
				setIndex = eExItem.ExAttackMine;
				break;
			case ItemManager.eItemType.ExAttackBomb:
				setIndex = eExItem.ExAttackBomb;
				break;
			// Any other item type, including having no special item, hides the icon and returns
			// before the sprite is touched.
			default:if(_imageExItem.gameObject.activeSelf){_imageExItem.gameObject.SetActive(false);}return;
		}
		int index = (int)setIndex;
		// If the array check rejects the index, the icon stays exactly as it was, whether shown or
		// hidden.
		if(false==Common.CheckArray(_exItemSprites,index)){
			return;
		}
		if(false==_imageExItem.gameObject.activeSelf){
			_imageExItem.gameObject.SetActive(true);
		}
		_imageExItem.sprite = _exItemSprites[index];
	}
	// Use this for initialization
	void Start () {	}
	
	// Update is called once per frame
	void Update () {
		Player targetPlayer = InGameObjectManager.GetMyPlayer();
		// With no local player nothing is refreshed, so the texts and icon keep their last values.
		if(targetPlayer){
			if(_textLifeUp){
				_textLifeUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.LifeUp).ToString();
			}
			if(_textLifeChargeUp){
				_textLifeChargeUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.LifeChargeUp).ToString();
			}
			if(_textMoveSpeedUp){
				_textMoveSpeedUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.MoveSpeedUp).ToString();
			}
			if(_textAttackPowerUp){
				_textAttackPowerUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.AttackPowerUp).ToString();
			}
			if(_textAttackCountUp){
				_textAttackCountUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.AttackCountUp).ToString();
			}
			if(_textAttackChargeUp){
				_textAttackChargeUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.AttackChargeUp).ToString();
			}
			if(_textTurboTimeUp){
				_textTurboTimeUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.TurboTimeUp).ToString();
			}
			if(_textTurboChargeUp){
				_textTurboChargeUp.text = "x"+targetPlayer.GetItemCount(ItemManager.eItemType.TurboChargeUp).ToString();
			}
			ShowEx(targetPlayer.GetCurrentExItem());
		}
	}
}
