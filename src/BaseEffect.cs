/*
 * Self-hiding visual effect: SetUp places and shows it, and Update hides the whole object once
 * none of its AutoDisableParticle children still reports active particles.
 */
using UnityEngine;

public class BaseEffect : MonoBehaviour {

	EffectManager.eEffectType _type;
	AutoDisableParticle[] _particles;


	//=============================================================

	//共通部分。

	public void SetUp( Vector3 pos, EffectManager.eEffectType type ){
		transform.position = pos;

		_type = type;
		gameObject.SetActive( true );
		if( null != _particles ){
			foreach( AutoDisableParticle p in _particles ){
				if( null == p ){
					continue;
				}
				p.gameObject.SetActive( true );
			}
		}
	}

	//=============================================================

	void Start () {
		// The child list is collected once, so a SetUp call made before Start has run only
		// activates the root object.
		_particles = transform.GetComponentsInChildren<AutoDisableParticle>();
	}

	void Update () {
		bool isDead = true;
		if( null != _particles ){
			foreach( AutoDisableParticle p in _particles ){
				if( null == p ){
					continue;
				}
				if (p.IsActiveParticle()) {
					isDead = false;
					break;
				}
			}
		}
		// This is also true when there are no such children, so such an effect hides on its first
		// Update.
		if( isDead ){
			gameObject.SetActive( false );
		}
	}
}
