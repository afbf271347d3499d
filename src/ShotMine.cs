/*
 * Mine that explodes when EndShot runs, spawning a MineChildBomb shot with the owner's power and
 * playing SE and camera shake.
 */
using UnityEngine;

//	地雷クラス.
public class ShotMine : BaseShot
{
	public override void EndShot()
	{
		if(IsEndShot())	{	return;	}

		base.EndShot();

		//	地雷の子供生成.
		ShotManager.SetShot(_shotOwnerPhotonPlayerID, -1, ShotManager.eShotType.MineChildBomb, _position, Vector3.forward, (short)_attackPow);
		IngameCamera.PlaySEConsiderCameraDistance(SoundManager.SE_Type.MineTrigger,transform.position);
		IngameCamera.SetCameraShake(0.5f,0.3f,50f,transform.position);
	}

	/// <summary>
	/// The base player handler is not called, so the mine itself never deals damage.
	/// </summary>
	public override void OnTriggerEnterPlayer(Player player)
	{
		//	敵のプレイヤーには当たり判定を出さないようにする.
		if(!player.IsMine())	{	return;	}

		//	初めは無視.
		if(GetElapsedTimeAfterSet() < 0.1f)
		{
			return;
		}

		// 地雷が残ってるのを避けたくてShot_Disableを削除したら、地雷が残って、計算が終わってもダメージを与え続けられた.
		{
			ShotManager.SetForceDisableShot(_shotOwnerPhotonPlayerID,_shotID,_shotType);
		}
	}
}
