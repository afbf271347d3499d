/*
 * Singleton scene base; Start is an empty hook for subclasses.
 */
using UnityEngine;

public class BaseScene : SingletonMonoBehaviour<BaseScene>
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected virtual void Start()
	{

	}
}
