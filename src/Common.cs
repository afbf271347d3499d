/*
 * Static helpers for direction turns, index checks, reparenting with reset transforms,
 * frame-rate-scaled smoothing and hit tests. The smoothing helpers repeat one step per whole
 * 0.016-second slice of Time.deltaTime.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 共通プログラムをまとめたもの
/// </summary>
public static class Common
{
	public enum eDirection
	{
		Up = 0,
		Down,
		Right,
		Left,

		Max
	}
	public enum eDirectionLR
	{
		Right = 0,
		Left,

		Max
	}

	// 回転マトリクスの逆
	public static eDirection RotationReverse(eDirection dir)
	{
		// Max, or any value outside the four directions, falls through the switch and comes back
		// unchanged; the same holds for the two turns below.
		eDirection revDir = dir;
		switch(dir)
		{
			case eDirection.Up:		revDir = eDirection.Down;	break;
			case eDirection.Down:	revDir = eDirection.Up;		break;
			case eDirection.Right:	revDir = eDirection.Left;	break;
			case eDirection.Left:	revDir = eDirection.Right;	break;
		}

		return revDir;
	}

	// 回転マトリクスの右
	public static eDirection RotationRight(eDirection dir)
	{
		eDirection revDir = dir;
		switch(dir)
		{
			case eDirection.Up:		revDir = eDirection.Right;	break;
			case eDirection.Down:	revDir = eDirection.Left;	break;
			case eDirection.Right:	revDir = eDirection.Down;	break;
			case eDirection.Left:	revDir = eDirection.Up;		break;
		}

		return revDir;
	}

	// 回転マトリクスの左
	public static eDirection RotationLeft(eDirection dir)
	{
		eDirection revDir = dir;
		switch(dir)
		{
			case eDirection.Up:		revDir = eDirection.Left;	break;
			case eDirection.Down:	revDir = eDirection.Right;	break;
			case eDirection.Right:	revDir = eDirection.Up;		break;
			case eDirection.Left:	revDir = eDirection.Down;	break;
		}

		return revDir;
	}

	// 配列の指定idxが存在するか確認する
	public static bool CheckArrayLength(int length, int index)
	{
		// Valid only for 0 <= index < length; length 3 accepts 0 to 2 and rejects 3 and -1.
		if (index < 0)
		{
			return false;
		}

		if (length <= index)
		{
			return false;
		}

		return true;
	}

	// 配列の指定idxが存在するか確認する
	public static bool CheckArray<Type>(Type[] array, int index)
	{
		if(index < 0)
		{
			return false;
		}

		if(array == null)
		{
			return false;
		}

		if(array.Length <= index)
		{
			return false;
		}

		return true;
	}

	// リストの指定idxが存在するか確認する
	public static bool CheckList<Type>(List<Type> list, int index)
	{
		if (index < 0)
		{
			return false;
		}

		if (list == null)
		{
			return false;
		}

		if (list.Count <= index)
		{
			return false;
		}

		return true;
	}

	// 親の変更 3Drayの子Transform系
	public static void SetParent3D(Transform trans, Transform parent)
	{
		if(trans == null)
		{
			return;
		}

		// 親の設定とposやrotationの初期化
		trans.SetParent(parent);
		// The local position and scale are reset, but rotation is set in world space, so the child
		// ends up unrotated in the world whatever the parent's rotation.
		trans.localPosition = Vector3.zero;
		trans.localScale	= Vector3.one;
		trans.rotation		= Quaternion.identity;
	}

	// 親の変更 2Drayの子Transform系
	public static void SetParent2D(Transform trans, Transform parent, bool bestFit = false)
	{
		if (trans == null)
		{
			return;
		}

		// 親の設定とposやrotationの初期化
		trans.SetParent(parent);
		trans.localPosition = Vector3.zero;
		trans.localScale = Vector3.one;
		trans.rotation = Quaternion.identity;

		// With bestFit, zero offsets make the RectTransform exactly fill its anchor area.
		if(bestFit)
		{
			var rect = trans.GetComponent<RectTransform>();
			if(rect)
			{
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = Vector2.zero;
			}
		}
	}

	// 指定方向のベクトルを取得
	public static Vector3 GetVectorFromRadAngle(float angle)
	{
		// The angle is in radians, measured from +Z toward +X on the XZ plane: 0 gives (0,0,1),
		// PI/2 gives (1,0,0).
		return new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
	}

	// フレームレートで減少割合を合わせる
	public static float GetDecay(float value, float rate)
	{
		// This is the number of whole 0.016-second steps in this frame, at least 1: deltaTime 0.05
		// gives 3, so the result is value*rate^3; anything under 0.032 gives one step.
		var fix = (int)(Time.deltaTime / 0.016f);
		if(fix == 0)
		{
			fix = 1;
		}

		for (var i = 0; i < fix; ++i)
		{
			value *= rate;
		}

		return value;
	}

	// 球形補完をフレームレートで合わせる
	public static Vector3 GetSlerp(Vector3 current, Vector3 end, float rate)
	{
		var fix = (int)(Time.deltaTime / 0.016f);
		if (fix == 0)
		{
			fix = 1;
		}

		for (var i = 0; i < fix; ++i)
		{
			// Each step moves current rate of the way toward end along a straight line; rate 0.1
			// over two steps covers 19 percent of the gap.
			current = end * rate + current * (1f - rate);
		}

		return current;
	}

	#region ■当たり判定
	/// <summary>
	/// 矩形と矩形の当たり判定
	/// </summary>
	/// <param name="cLT1"></param>
	/// <param name="cRB1"></param>
	/// <param name="cLT2"></param>
	/// <param name="cRB2"></param>
	/// <returns></returns>
	public static bool HitRect(Vector2 cLT1, Vector2 cRB1, Vector2 cLT2, Vector2 cRB2)
	{
		// Y grows upward here: LT corners hold the larger y and RB the smaller, and touching edges
		// count as a hit.
		return (cLT1.x <= cRB2.x &&
				cRB1.x >= cLT2.x &&
				cLT1.y >= cRB2.y &&
				cRB1.y <= cLT2.y);
	}

	/// <summary>
	/// 矩形と点の当たり判定
	/// </summary>
	/// <param name="cLT1"></param>
	/// <param name="cRB1"></param>
	/// <param name="cDot"></param>
	/// <returns></returns>
	public static bool HitRect(Vector2 cLT1, Vector2 cRB1, Vector2 cDot)
	{
		return (cDot.x >= cLT1.x &&
				cDot.x <= cRB1.x &&
				cDot.y <= cLT1.y &&
				cDot.y >= cRB1.y);
	}


	// 3D空間用当たり
	/// <summary>
	/// 3D空間・AABBと点の当たり判定用関数
	/// </summary>
	/// <param name="cLTF1"></param>
	/// <param name="cRBB1"></param>
	/// <param name="cDot"></param>
	/// <returns></returns>
	public static bool HitAABB(Vector3 cLTF1, Vector3 cRBB1, Vector3 cDot)
	{
		// The same convention holds in 3D: the first corner holds the smaller x but the larger y
		// and z.
		return (cDot.x >= cLTF1.x &&
				cDot.x <= cRBB1.x &&
				cDot.y <= cLTF1.y &&
				cDot.y >= cRBB1.y &&
				cDot.z <= cLTF1.z &&
				cDot.z >= cRBB1.z);
	}

	/// <summary>
	/// 3D空間・AABBと点の当たり判定用関数
	/// </summary>
	/// <param name="cPos"></param>
	/// <param name="cSize"></param>
	/// <param name="cDot"></param>
	/// <returns></returns>
	public static bool HitAABB(Vector3 cPos, float cSize, Vector3 cDot)
	{
		Vector3 LTF = cPos;
		Vector3 RBB = cPos;

		// cSize is a half-extent: size 1 at the origin spans -1 to 1 on every axis.
		LTF.x -= cSize;
		LTF.y += cSize;
		LTF.z += cSize;
		RBB.x += cSize;
		RBB.y -= cSize;
		RBB.z -= cSize;

		return HitAABB(LTF, RBB, cDot);
	}
	#endregion ■当たり判定
}
