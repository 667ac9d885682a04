/*
 * Reports outbox orders in the Received state. ProduceNotifications presents one fixed-ID
 * notification that carries the selected orders as its action context, or removes it when no
 * orders are selected. The title and body use the singular text for one order and a text formatted
 * with the count otherwise.
 */
namespace Galvira.FinModel
{
	public class OutboxReceivedNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "OutboxReceivedNotification";
		public const string COMMANDID = "OutboxReceivedNotification";

		public static void ProduceNotifications(Model aModel)
		{
			OutboxOrder[] aOutboxOrders = aModel.Outbox.SelectOrders(OutboxOrderState.Received);
			if (aOutboxOrders != null && aOutboxOrders.Length > 0)
			{
				OutboxReceivedNotification aNotification = new OutboxReceivedNotification(aOutboxOrders);
				aModel.Notifications.PresentNotification(aNotification);
			}
			else
			{
				// COMMANDID has the same text as NOTIFICATIONID, so this removes the entry
				// presented above.
				aModel.Notifications.RemoveNotification(COMMANDID);
			}
		}

		public OutboxReceivedNotification(OutboxOrder[] vOutboxOrders)
			: base(NOTIFICATIONID, COMMANDID, vOutboxOrders, "StatusProgress", ModelNotificationSeverity.Info,
					_GetTitleText(vOutboxOrders.Length),
					_GetBodyText(vOutboxOrders), false, true)
		{
		}

		private static string _GetTitleText(int nCount)
		{
			if (nCount == 1)
			{
				return Txt.Get("OutboxReceivedNotification_SubjectSingle");
			}
			else
			{
				return Txt.Format("OutboxReceivedNotification_SubjectMulti", nCount);
			}
		}

		private static string _GetBodyText(OutboxOrder[] vOutboxOrders)
		{
			if (vOutboxOrders.Length == 1)
			{
				return Txt.Get("OutboxReceivedNotification_Single");
			}
			else
			{
				return Txt.Format("OutboxReceivedNotification_Multi", vOutboxOrders.Length);
			}
		}
	}
}
