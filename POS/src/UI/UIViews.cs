namespace POS.UI
{
	/// <summary>
	/// Specifies UI view.
	/// </summary>
	public enum UIViews
	{
		/// <summary>
		/// The initialization view is being displaied.
		/// </summary>
		InitializationView,
		/// <summary>
		/// The staff login is being displaied.
		/// </summary>
		StaffLoginView,
		/// <summary>
		/// The bartender view is being displaied.
		/// </summary>
		BartenderView,
		/// <summary>
		/// The table view is being displaied.
		/// </summary>
		TableView,
		/// <summary>
		/// The menu view is being displaied.
		/// </summary>
		MenuView,
		// The names the app's screens use for the same views.
		Initialization = InitializationView,
		/// <summary>
		/// Aliases share values with the views, so a switch cannot have cases for both names, and
		/// ToString of a shared value may give either name.
		/// </summary>
		PinPad = StaffLoginView,
		Action = StaffLoginView,
		Messages = BartenderView,
		TakeOut = BartenderView,
		KitchenBarWindow = BartenderView,
		Bar = BartenderView,
		Tables = TableView,
		MenuItems = MenuView
	}
}
