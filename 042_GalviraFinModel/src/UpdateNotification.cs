/*
 * Offers an application update when the app's update info reports a beta or regular build newer
 * than the last build the user dismissed. The dismissed build number is kept in the app settings:
 * OnDismissed stores the offered build, and ShouldShow then hides the notification until a higher
 * build appears. ProduceNotifications does nothing at all when there is no update object or when
 * it doesn't support updates.
 */
using Galvira.AppBase;

namespace Galvira.FinModel
{
	public class UpdateNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "AppUpdateNotification";
		const string MINBUILDNOTIFICATION = "UpdateMinBuildNotification";

		public static void ProduceNotifications(Model aModel)
		{
			AppUpdate aUpdate = App.Singleton.Update; // assume that Update is already set
			if (aUpdate != null && aUpdate.SupportsUpdate)
			{
				if (ShouldShow(aUpdate))
				{
					UpdateNotification aNotification = new UpdateNotification(aUpdate);
					aModel.Notifications.PresentNotification(aNotification);
				}
				else
				{
					aModel.Notifications.RemoveNotification(NOTIFICATIONID);
				}
			}
		}

		public static bool ShouldShow(AppUpdate aUpdate)
		{
			// the current model build number needs to be strictly exceeded,
			// otherwise the notification should be removed (lowest common denominator not to annoy the user
			// with outdated update information)
			int nMinBuildNotification = MinBuildNotification;
			// Example: with 120 stored, a beta build 121 shows the notification, but a regular
			// build 120 on its own does not. The stored value defaults to 0 when unset.
			if ((aUpdate.BetaUpdateAvailable && (aUpdate.BetaUpdateBuildNumber > nMinBuildNotification)) ||
				(aUpdate.UpdateAvailable && (aUpdate.UpdateBuildNumber > nMinBuildNotification)))
			{
				return true;
			}
			return false;
		}

		// needed to dismiss the notification for this build also
		public static int MinBuildNotification
		{
			get
			{
				// The value is read and written through App.Singleton.Settings under its own key.
				// The setter is private, so only dismissal changes it.
				return App.Singleton.Settings.GetIntValue(MINBUILDNOTIFICATION, 0);
			}
			private set
			{
				App.Singleton.Settings.SetIntValue(MINBUILDNOTIFICATION, value);
			}
		}

		public UpdateNotification(AppUpdate aUpdate)
					: base(NOTIFICATIONID, ModelNotificationAction.DoUpdate, null, "ToolUpdate", ModelNotificationSeverity.Info,
							_GetSubject(aUpdate), _GetBodyText(aUpdate), true, true)
		{
		}

		private static string _GetSubject(AppUpdate aUpdate)
		{
			if (aUpdate.BetaUpdateAvailable)
			{
				return Txt.Get("UpdateNotification_BetaUpdateHeading");
			}
			else
			{
				return Txt.Get("UpdateNotification_UpdateHeading");
			}
		}

		private static string _GetBodyText(AppUpdate aUpdate)
		{
			string sBody;
			if (aUpdate.BetaUpdateAvailable)
			{
				sBody = Txt.Format("UpdateNotification_BetaUpdateAvailable", aUpdate.BetaUpdateVersion, App.Singleton.AppBuild);
				if (!string.IsNullOrWhiteSpace(aUpdate.BetaUpdateInfo))
				{
					// Release info that is not blank is appended after an empty line.
					sBody += System.Environment.NewLine + System.Environment.NewLine + aUpdate.BetaUpdateInfo;
				}
			}
			else
			{
				sBody = Txt.Format("UpdateNotification_UpdateAvailable", aUpdate.UpdateVersion, App.Singleton.AppBuild);
				if (!string.IsNullOrWhiteSpace(aUpdate.UpdateInfo))
				{
					sBody += System.Environment.NewLine + System.Environment.NewLine + aUpdate.UpdateInfo;
				}
			}
			return sBody;
		}

		protected override void OnDismissed()
		{
			base.OnDismissed();
			_SetMinimumBuildNotification();
		}

		private static void _SetMinimumBuildNotification()
		{
			AppUpdate aUpdate = App.Singleton.Update;   // assume the current build has been checked for updateness correctly
			int nCurrentBuild = 0;   
			// This follows the same precedence as the subject and body: when a beta is available,
			// its build is the one stored.
			if (aUpdate.BetaUpdateAvailable)
			{
				nCurrentBuild = aUpdate.BetaUpdateBuildNumber;
			}
			else
			{
				nCurrentBuild = aUpdate.UpdateBuildNumber;
			}
			MinBuildNotification = nCurrentBuild;
		}
	}
}
