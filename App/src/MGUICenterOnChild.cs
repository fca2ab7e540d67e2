using UnityEngine;

/// <summary>
/// The order list's snapping component, with only what the app sets on it: the distances from the
/// top and the bottom of the list that Layout_TableOrder gives for each layout. The snapping itself
/// is not among the sources, so nothing here moves the scroll view.
/// </summary>
public class MGUICenterOnChild : MonoBehaviour
{
	public int manualOffsetTop;
	public int manualOffsetBot;
}
