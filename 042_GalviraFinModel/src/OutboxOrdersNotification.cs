/*
 * Warns about active outbox orders. ProduceNotifications presents one notification with a fixed ID
 * when GetActiveOrders returns any orders, and removes it when the result is null or empty.
 * Because the ID is fixed, a later call updates the existing entry. The title and body are chosen
 * by count: the singular text for exactly one order, and a text formatted with the count
 * otherwise, such as 3 for three orders.
 */
namespace Galvira.FinModel
{
	public class OutboxOrdersNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "OutboxOrdersNotification";

		public static void ProduceNotifications(Model aModel)
		{
			OutboxOrder[] aOutboxOrders = aModel.Outbox.GetActiveOrders();
			if (aOutboxOrders != null && aOutboxOrders.Length > 0)
			{
				OutboxOrdersNotification aNotification = new OutboxOrdersNotification(aOutboxOrders);
				aModel.Notifications.PresentNotification(aNotification);
			}
			else
			{
				aModel.Notifications.RemoveNotification(NOTIFICATIONID);
			}
		}

		public OutboxOrdersNotification(OutboxOrder[] vOutboxOrders)
			: base(NOTIFICATIONID, ViewID.Outbox, ModelNotificationSeverity.Warn,
					_GetTitleText(vOutboxOrders.Length),
					_GetBodyText(vOutboxOrders), decimal.Zero)
		{
		}

		private static string _GetTitleText(int nCount)
		{
			if (nCount == 1)
			{
				return Txt.Get("OutboxOrdersNotification_SubjectSingle");
			}
			else
			{
				return Txt.Format("OutboxOrdersNotification_SubjectMulti", nCount);
			}
		}

		private static string _GetBodyText(OutboxOrder[] vOutboxOrders)
		{
			if (vOutboxOrders.Length == 1)
			{
				return Txt.Get("OutboxOrdersNotification_Single");
			}
			else
			{
				return Txt.Format("OutboxOrdersNotification_Multi", vOutboxOrders.Length);
			}
		}
	}
}
