/// <summary>
/// Event data that carries one picked decimal value in DecPicked.
/// </summary>
public class OnPicked_Decimal_EventArgs : System.EventArgs
{
	public decimal DecPicked;

	public OnPicked_Decimal_EventArgs(decimal decPicked)
	{
		DecPicked = decPicked;
	}
}
