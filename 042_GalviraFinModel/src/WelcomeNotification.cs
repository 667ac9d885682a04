/*
 * Manages the onboarding notifications shown while the model has no accounts. These are the
 * welcome text, if the manifest supplies one, plus either a generic add-account prompt or separate
 * FinTS and EBICS contact prompts chosen by OEM flags. Once any account exists, all four are
 * removed by ID.
 */
namespace Galvira.FinModel
{
	public class WelcomeNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "Welcome";

		public static void ProduceNotifications(Model aModel)
		{
			ModelNotifications aNotifications = aModel.Notifications;
			if (aModel.Accts.IsEmpty)
			{
				if (HasWelcomeNotification)
				{
					aNotifications.PresentNotification(new WelcomeNotification());
				}

				// The generic prompt appears only for setups that are neither Business nor
				// PayCheck and whose new-account methods include Others. Otherwise FinTS and EBICS
				// are each checked on their own.
				if (!ModelOEM.Business && !ModelOEM.PayCheck && (ModelOEM.NewAcctBankingMethods & BankingMethods.Others) != 0)
				{
					aNotifications.PresentNotification(new NewAcctNotification());
				}
				else
				{
					if (!ModelOEM.NoFinTS && (ModelOEM.NewAcctBankingMethods & BankingMethods.FinTS) != 0)
					{
						// Each contact prompt shows only while there are no contacts, and is
						// removed as soon as one exists, even when there are still no accounts.
						if (aModel.Contacts.Count == 0)
						{
							aNotifications.PresentNotification(new NewFinTSNotification());
						}
						else
						{
							aNotifications.RemoveNotification(NewFinTSNotification.NOTIFICATIONID);
						}
					}
					if (!ModelOEM.NoEBICS && (ModelOEM.NewAcctBankingMethods & BankingMethods.EBICS) != 0)
					{
						if (aModel.Contacts.Count == 0)
						{
							aNotifications.PresentNotification(new NewEBICSNotification());
						}
						else
						{
							aNotifications.RemoveNotification(NewEBICSNotification.NOTIFICATIONID);
						}
					}
				}
			}
			else
			{
				aNotifications.RemoveNotification(NOTIFICATIONID);
				aNotifications.RemoveNotification(NewAcctNotification.NOTIFICATIONID);
				aNotifications.RemoveNotification(NewFinTSNotification.NOTIFICATIONID);
				aNotifications.RemoveNotification(NewEBICSNotification.NOTIFICATIONID);
			}
		}

		// Welcome notification is currently a static notification unaffected by the model state
		public static bool HasWelcomeNotification
		{
			get
			{
				// True when the manifest's OEM_WelcomeText parameter is neither null nor empty;
				// the same text becomes the body.
				return !string.IsNullOrEmpty(AppBase.App.Singleton.Manifest.GetAppParameter("OEM_WelcomeText"));
			}
		}

		public WelcomeNotification()
			: base(NOTIFICATIONID, _GetAction(), null, "ViewWelcome", ModelNotificationSeverity.Branding,
					_GetSubject(), _GetBodyText(), false, false)
		{
		}

		private static ModelNotificationAction _GetAction()
		{
			// Onboarding requires a single OEM bank code and FinTS enabled both by flag and in the
			// new-account methods; anything else falls back to AddAcct.
			if (!string.IsNullOrEmpty(ModelOEM.OEMSingleBankCode) && !ModelOEM.NoFinTS
					&& (ModelOEM.NewAcctBankingMethods & BankingMethods.FinTS) != 0)
			{
				return ModelNotificationAction.Onboarding;
			}
			else
			{
				return ModelNotificationAction.AddAcct;
			}
		}

		private static string _GetSubject()
		{
			AppBase.AppManifest aManifest = AppBase.App.Singleton.Manifest;
			string sHeading = aManifest.GetAppParameter("OEM_WelcomeHeading");
			if (string.IsNullOrEmpty(sHeading))
			{
				// Without an OEM heading, the default text is formatted with the app's full name.
				sHeading = Txt.Format("WelcomeNotification_DefaultHeading", aManifest.AppFullName);
			}
			return sHeading;
		}

		private static string _GetBodyText()
		{
			return AppBase.App.Singleton.Manifest.GetAppParameter("OEM_WelcomeText");
		}
	}
}
