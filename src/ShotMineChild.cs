/*
 * Blast shot that damages the local player on every contact, skipping the owner check and never
 * ending itself.
 */
using UnityEngine;

//	爆弾クラス.
public class ShotMineChild : BaseShot
{
	public override void OnTriggerEnterPlayer(Player player)
	{
		//	相手から見てるので自分は処理しない.
		if(!player.IsMine())	{	return;	}

		player.OnDamage(_shotOwnerPhotonPlayerID,_attackPow);

		return;
	}
}
