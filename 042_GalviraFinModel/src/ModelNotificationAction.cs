namespace Galvira.FinModel
{
	/// <summary>
	/// Entries marked for AttachedData need it set on the notification to act.
	/// </summary>
	public enum ModelNotificationAction : int
	{
		None = 0,
		NavigateToView,
		SendOrders,
		DoUpdate,
		DeleteFile, // Needs AttachedData
		OpenPortfItem, // Needs AttachedData
		OpenUrl, // Needs AttachedData
		/// <summary>
		/// Keep the unused member so later values keep their numbers.
		/// </summary>
		_UNUSED_BulkSubmitOrder,
		AddAcct,
		AddContactFinTS, // NEW - UNUSED
		AddContactEBICS, // NEW - UNUSED
		Onboarding, // Needs Message string ( onboarding step name ), AttachedData (onboarding identifier)
		UrlRequestAction, // Needs AttachedData
		Purge,
		ExecuteCommand, // Needs AttachedData
	}
}
