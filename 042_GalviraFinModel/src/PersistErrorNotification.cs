/*
 * Turns a persistence error code into an error-severity notification. A corrupted stream offers to
 * delete the named file, an incompatibility offers an update, and a failed save offers no action.
 * Any other code produces nothing.
 */
namespace Galvira.FinModel
{
	public class PersistErrorNotification : ModelNotification
    {
		private const string NOTIFICATIONID = "PersistErrorNotification";    // combined with sFileName to ensure uniqueness!

		private PersistErrorNotification(string sID, ModelNotificationAction nAction, string sActionContext,
											string sSubject, string sBodyText)
						: base(sID, nAction, sActionContext, null, ModelNotificationSeverity.Error, sSubject, sBodyText, false, false)
		{
		}

		public static void ProduceNotification(Model aModel, PersistErrorCode nErrorCode, string sFileName)
		{
			PersistErrorNotification aNotification = null;
			if (nErrorCode == PersistErrorCode.StreamCorrupted)
			{
				// The file name is part of the ID, so each corrupted file gets its own entry,
				// while a repeat for the same file updates the existing one.
				aNotification = new PersistErrorNotification(NOTIFICATIONID + "Corrupted" + sFileName,
																ModelNotificationAction.DeleteFile, sFileName,
																Txt.Get("PersistErrorNotification_StreamCorruptedSubject"),
																Txt.Format("PersistErrorNotification_StreamCorruptedBody", sFileName));
			}
			else if (nErrorCode == PersistErrorCode.Compatibility)
			{
				// Compatibility and save failures each use one fixed ID, so repeated errors
				// collapse into a single entry.
				aNotification = new PersistErrorNotification(NOTIFICATIONID + "Compatibility",
																ModelNotificationAction.DoUpdate, null,
																Txt.Get("PersistErrorNotification_IncompatibleSubject"),
																Txt.Get("PersistErrorNotification_IncompatibleBody"));
			}
			else if (nErrorCode == PersistErrorCode.SavingFailed)
			{
				aNotification = new PersistErrorNotification(NOTIFICATIONID + "SavingFailed",
																ModelNotificationAction.None, null,
																Txt.Get("PersistErrorNotification_SavingFailedSubject"),
																Txt.Get("PersistErrorNotification_SavingFailedBody"));
			}

			if (aNotification != null)
			{
				aModel.Notifications.PresentNotification(aNotification);
			}
		}
    }
}
