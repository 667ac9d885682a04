/*
 * Presents a fixed-ID informational notification that points to the outbox view while the outbox
 * reports new protocol entries, and removes it once that flag is false.
 */
namespace Galvira.FinModel
{
	public class OutboxProtocolEntriesNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "OutboxProtocolEntries";

		public static void ProduceNotifications(Model aModel)
		{
			if (aModel.Outbox.NewProtocolEntries)
			{
				aModel.Notifications.PresentNotification(new OutboxProtocolEntriesNotification());
			}
			else
			{
				aModel.Notifications.RemoveNotification(NOTIFICATIONID);
			}
		}

		public OutboxProtocolEntriesNotification()
			: base(NOTIFICATIONID, ViewID.Outbox, ModelNotificationSeverity.Info,
					Txt.Get("OutboxProtocolEntriesNotification_Heading"),
					Txt.Get("OutboxProtocolEntriesNotification_Text"),
					decimal.Zero)
		{
		}
	}
}
