/*
 * Lobbed bomb: gets an upward launch, falls under t_gravity, and on ending spawns a BombChildBomb
 * shot with camera shake and SE.
 */
using UnityEngine;

//	爆弾クラス.
public class ShotBomb : BaseShot
{
	public override void SetUp(Vector3 pos,short shotOwnerPhotonPlayerID,int shotID,ShotManager.eShotType type,Vector3 vec, short attackPower)
	{
		base.SetUp(pos,shotOwnerPhotonPlayerID,shotID,type,vec,attackPower);

		// Set after the base class normalizes the vector, so the launch direction is no longer
		// unit length and the bomb starts rising.
		_moveVec.y = 0.75f;
	}
	
	protected override void UpdateActiveState()
	{
		// Gravity is applied before the base class moves the shot, so this frame already uses the
		// reduced y.
		_moveVec.y -= t_gravity * Time.deltaTime;
		base.UpdateActiveState();
	}

	public override void EndShot()
	{
		// Checked before calling the base, so a second call cannot spawn a second child.
		if(IsEndShot())	{	return;	}

		base.EndShot();

		//	爆弾の子供生成.
		ShotManager.SetShot(_shotOwnerPhotonPlayerID, -1, ShotManager.eShotType.BombChildBomb, _position, Vector3.forward, (short)_attackPow);
		IngameCamera.PlaySEConsiderCameraDistance(SoundManager.SE_Type.MineTrigger,transform.position);
		IngameCamera.SetCameraShake(0.5f,0.3f,50f,transform.position);
	}

}
