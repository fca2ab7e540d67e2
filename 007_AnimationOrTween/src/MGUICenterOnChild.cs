using UnityEngine;

/// <summary>
/// Snaps the order list's scroll view to its nearest cell, keeping the given distances from the top
/// and the bottom of the list (Layout_TableOrder sets them for each layout).
/// </summary>
public class MGUICenterOnChild : MonoBehaviour
{
	public int manualOffsetTop;
	public int manualOffsetBot;
}
