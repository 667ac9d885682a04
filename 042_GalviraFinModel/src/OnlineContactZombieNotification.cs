/*
 * Informational notification for one zombie contact, titled with that contact's name. Its ID is a
 * fixed prefix plus the contact GUID, so each contact gets its own entry and presenting it again
 * updates that entry.
 */
namespace Galvira.FinModel
{
	public class OnlineContactZombieNotification : ModelNotification
	{
		private const string BASENOTIFICATIONID = "OnlineContactZombieNotification";
		public const string COMMANDID = "OnlineContactZombieNotification";

		public OnlineContactZombieNotification(OnlineContactZombie aZombie)
			: base(CreateNotificationID(aZombie), COMMANDID, aZombie, null, ModelNotificationSeverity.Info,
					aZombie.Data.ContactName, Txt.Get("OnlineContactZombieNotification_BodyText"), true, false)
		{
		}

		public static string CreateNotificationID(OnlineContactZombie aZombie)
		{
			return BASENOTIFICATIONID + aZombie.Data.ContactGuid;
		}
	}
}
