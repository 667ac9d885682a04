/*
 * Fixed-ID informational notification that offers the add-FinTS-contact action, with its heading
 * and text looked up through Txt.
 */
namespace Galvira.FinModel
{
	public class NewFinTSNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "NewFinTS";

		public NewFinTSNotification()
			: base(NOTIFICATIONID, ModelNotificationAction.AddContactFinTS, null, null, ModelNotificationSeverity.Info,
					Txt.Get("NewFinTSNotification_Heading"), Txt.Get("NewFinTSNotification_Text"), false, false)
		{
		}
	}
}
