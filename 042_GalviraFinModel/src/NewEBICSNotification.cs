/*
 * Fixed-ID informational notification that offers the add-EBICS-contact action, with its heading
 * and text looked up through Txt.
 */
namespace Galvira.FinModel
{
	public class NewEBICSNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "NewEBICS";

		public NewEBICSNotification()
			: base(NOTIFICATIONID, ModelNotificationAction.AddContactEBICS, null, null, ModelNotificationSeverity.Info,
					Txt.Get("NewEBICSNotification_Heading"), Txt.Get("NewEBICSNotification_Text"), false, false)
		{
		}
	}
}
