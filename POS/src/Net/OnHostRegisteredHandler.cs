namespace POS.Net
{
	/// <summary>
	/// Handles host registeration process.
	/// </summary>
	public delegate void OnHostRegisteredHandler();
}
