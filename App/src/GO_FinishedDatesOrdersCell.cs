/// <summary>
/// Links its adapter and layout back to itself on init; a click calls ShowFO on the parent while
/// the UI state is ViewFODates and ShowFOSum while it is ViewFO, and does nothing in other states.
/// </summary>
public class GO_FinishedDatesOrdersCell : GraphicalObject
{
	public GO_FinishedDatesOrders goFinishedDatesOrders;
	public Adapter_FinishedDatesOrdersCell adapter;
	public Layout_FinishedDatesOrdersCell layoutC;

	protected override void OnInit()
	{
		layoutC.GO = layoutC.go = this;
		this.Layout = layoutC;

		adapter.GO = adapter.go = this;
		this.Adapter = adapter;
	}

	public void OnClick()
	{
		if (MGUI.UIState == GUIState.ViewFODates)
		{
			goFinishedDatesOrders.ShowFO(this);
		}
		else if (MGUI.UIState == GUIState.ViewFO)
		{
			goFinishedDatesOrders.ShowFOSum(this);
		}
	}
}
