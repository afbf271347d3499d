using UnityEngine;

/// <summary>
/// ギズモ描画ユーティリティ
/// </summary>
public class GizmoUtility : MonoBehaviour
{
	/// <summary>
	/// ボックスの描画基準位置
	/// </summary>
	public enum eBoxDrawPosType
	{
		Center			= 0,//中心
		CenterBottom	= 1,//底面の中心
	}

	//描画対象のボックスコライダー
	[SerializeField]
	private BoxCollider _drawTargetBoxCollider	= null;

	//描画フラグ
	[SerializeField]
	private bool _enableDraw					= true;

	//ギズモの色
	[SerializeField]
	private Color _gizmoColor					= new Color( 1f ,0f ,0f ,0.5f );

	/// <summary>
	/// ボックスコライダー描画
	/// </summary>
	/// <param name="pos">座標</param>
	/// <param name="boxCollider">ボックスコライダー</param>
	/// <param name="color">色</param>
	public static void DrawBoxCollider( Vector3 pos ,BoxCollider boxCollider ,Color color )
	{
		// A missing collider draws nothing.
		if ( boxCollider == null )
		{
			return;
		}

		Gizmos.color = color;
		// Only pos and the collider's center are added; this method applies no rotation or scale
		// of its own.
		Gizmos.DrawCube( pos + boxCollider.center ,boxCollider.size );
	}

	/// <summary>
	/// ボックス描画
	/// </summary>
	/// <param name="posType">描画基準位置</param>
	/// <param name="pos">座標</param>
	/// <param name="size">大きさ</param>
	/// <param name="color">色</param>
	public static void DrawBox( eBoxDrawPosType posType ,Vector3 pos ,Vector3 size ,Color color )
	{
		Vector3 offset = Vector3.zero;

		switch ( posType )
		{
		case eBoxDrawPosType.Center:
			break;
		// Example: size.y 2 at pos.y 0 puts the cube centre at y 1, so its base sits at pos.
		case eBoxDrawPosType.CenterBottom:
			//底面が基準なので半分持ち上げる
			offset.y += size.y * 0.5f;
			break;
		}

		Gizmos.color = color;
		Gizmos.DrawCube( pos + offset ,size );
	}
}
