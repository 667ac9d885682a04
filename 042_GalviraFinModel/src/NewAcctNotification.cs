/*
 * Fixed-ID informational notification that offers the add-account action, with its heading and
 * text looked up through Txt.
 */
namespace Galvira.FinModel
{
	public class NewAcctNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "NewAcct";

		public NewAcctNotification()
			: base(NOTIFICATIONID, ModelNotificationAction.AddAcct, null, null, ModelNotificationSeverity.Info,
					Txt.Get("NewAcctNotification_Heading"), Txt.Get("NewAcctNotification_Text"), false, false)
		{
		}
	}
}
