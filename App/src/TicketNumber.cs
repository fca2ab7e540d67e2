/// <summary>
/// A bar ticket's number, kept for the ticket's key so that the ticket shows the same number while
/// it is open (Adapter_Bar).
/// </summary>
public class TicketNumber
{
	public string key;
	public int number;
}
