/*
 * Debug buttons that spawn items around the local player through ItemManager, plus a close
 * handler. Each spawn handler first requires an InGameScene instance and a player from
 * InGameObjectManager, and does nothing when either is missing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// インゲーム用のマスターモード
/// </summary>
public class MasterModeInGame : SingletonMonoBehaviour<MasterModeInGame>
{
	/// <summary>
	/// 全アイテムを生成
	/// </summary>
	public void OnPushSpawnAllItem()
	{
        // Pressed outside the in-game scene, no item is requested.
        if (InGameScene.Instance == null)
        {
            return;
        }

        // The spawn point is this player's position at the moment of the press.
        Player player = InGameObjectManager.GetMyPlayer();

        // Without a player there is no position to spawn at.
        if(player == null)
        {
            return;
        }

		// The eight stat items get angles 45 apart, from 45 to 360, one per kind.
		ItemManager.SpawnItemRequest(ItemManager.eItemType.LifeUp, player.transform.position, 45f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.LifeChargeUp, player.transform.position, 90f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.MoveSpeedUp, player.transform.position, 135f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.AttackPowerUp, player.transform.position, 180f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.AttackCountUp, player.transform.position, 225f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.AttackChargeUp, player.transform.position, 270f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.TurboTimeUp, player.transform.position, 315f);
		ItemManager.SpawnItemRequest(ItemManager.eItemType.TurboChargeUp, player.transform.position, 360f);
	}

	/// <summary>
	/// 爆弾アイテムを生成
	/// </summary>
	public void OnPushSpawnExItemBomb()
	{
        // The same guards as OnPushSpawnAllItem; each special item handler repeats them.
        if (InGameScene.Instance == null)
        {
            return;
        }

        // The player is looked up on every press; nothing is cached between calls.
        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Unlike the ring above, each single special item is requested with -1 instead of an
        // angle.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackBomb, player.transform.position, -1f);
    }

	/// <summary>
	/// レーザーアイテムを生成
	/// </summary>
	public void OnPushSpawnExItemLaser()
	{
        if (InGameScene.Instance == null)
        {
            return;
        }

        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Laser item, with the same call shape as the bomb.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackLaser, player.transform.position, -1f);
	}

	/// <summary>
	/// 地雷アイテムを生成
	/// </summary>
	public void OnPushSpawnExItemMine()
	{
        if (InGameScene.Instance == null)
        {
            return;
        }

        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Mine item, requested the same way.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackMine, player.transform.position, -1f);
	}

	/// <summary>
	/// ロケットアイテムを生成
	/// </summary>
	public void OnPushSpawnExItemRocket()
	{
        if (InGameScene.Instance == null)
        {
            return;
        }

        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Rocket item; the twin and triple versions below differ only in item type.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackRocket, player.transform.position, -1f);
    }

    /// <summary>
	/// ツインロケットアイテムを生成
	/// </summary>
    public void OnPushSpawnExItemTwinRocket()
    {
        if (InGameScene.Instance == null)
        {
            return;
        }

        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Twin rocket item at the player's position.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackTwinRocket, player.transform.position, -1f);
    }

    /// <summary>
    /// トリプルロケットアイテムを生成
    /// </summary>
    public void OnPushSpawnExItemTripleRocket()
    {
        if (InGameScene.Instance == null)
        {
            return;
        }

        Player player = InGameObjectManager.GetMyPlayer();

        if (player == null)
        {
            return;
        }

        // Triple rocket item at the player's position.
        ItemManager.SpawnItemRequest(ItemManager.eItemType.ExAttackTripleRocket, player.transform.position, -1f);
    }

    /// <summary>
    /// 閉じるボタンのクリックイベント
    /// </summary>
    public void OnPushClose()
    {
        // Hides this panel through the singleton base.
        MasterModeInGame.SetActiveGameObject(false);
    }
}
