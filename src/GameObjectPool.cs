/*
 * Holds added GameObjects and hands out an inactive one, searching round-robin from where the last
 * search stopped.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
	private int								_currentIdx;		//! 現在のインデックス
	private List<GameObject>				_objectList = new List<GameObject>();

	public List<GameObject> GetList() { return _objectList; }

	/// <summary>
	/// 生成したゲームオブジェクトの追加
	/// </summary>
	/// <param name="obj"></param>
	public void Add(GameObject obj)
	{
		_objectList.Add(obj);
	}

	/// <summary>
	/// 非アクティブなゲームオブジェクトを返す
	/// </summary>
	/// <returns></returns>
	public GameObject GetDisabledGameObject()
	{
		GameObject ret = null;

		// 登録数だけループ
		for (int i = 0; i < _objectList.Count; ++i)
		{
			// Wraps to 0 so one scan visits each entry once.
			if (_currentIdx >= _objectList.Count)
			{
				_currentIdx = 0;
			}

			// 非アクティブ状態（未使用状態）のゲームオブジェクトを見つける
			if (_objectList[_currentIdx] && !_objectList[_currentIdx].activeSelf)
			{
				ret = _objectList[_currentIdx];
				// Moves past the returned object; it stays inactive until the caller enables it.
				_currentIdx++;
				break;
			}

			_currentIdx++;
		}

		return ret;
	}
}
