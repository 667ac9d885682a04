/*
 * Shows the purge notification while the outbox or any account needs purging, and removes it
 * otherwise. The check stops at the first object that needs purging. The constructor is private,
 * so only ProduceNotification creates the notification.
 */
namespace Galvira.FinModel
{
	public class PurgeNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "PurgeNotification";

		private PurgeNotification()
			: base(NOTIFICATIONID, ModelNotificationAction.Purge, null, "ToolDelete", ModelNotificationSeverity.Info,
					Txt.Get("PurgeNotification_Subject"), Txt.Get("PurgeNotification_BodyText"),
					false, true)
		{
		}

		public static void ProduceNotification(Model aModel)
		{
			if (_ModelNeedsPurge(aModel))
			{
				PurgeNotification aNotification = new PurgeNotification();
				aModel.Notifications.PresentNotification(aNotification);
			}
			else
			{
				aModel.Notifications.RemoveNotification(NOTIFICATIONID);
			}
		}

		private static bool _ModelNeedsPurge(Model aModel)
		{
			if (aModel.Outbox != null && aModel.Outbox.NeedsPurge)
			{
				return true;
			}
			foreach (ModelObject aObject in aModel.Accts)
			{
				// Every element of Accts is cast to Acct, so any other ModelObject there would
				// throw InvalidCastException.
				if (((Acct)aObject).NeedsPurge)
				{
					return true;
				}
			}
			return false;
		}
	}
}
