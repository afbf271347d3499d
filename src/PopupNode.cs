using UnityEngine;

/// <summary>
/// PopupNodeのベース
/// </summary>
public class PopupNode : MonoBehaviour
{
}
