/*
 * Exposes three persisted banking-form preferences as typed properties over the application
 * settings store. Each property falls back to a default when nothing is stored: false, -1 and 250
 * respectively.
 */
using AppKit;


using Galvira.AppBase;


namespace Galvira.BankingForms
{
	internal static class BankingFormSettings
	{
		/// <summary>
		/// Captured once, when the class is first used, so App.Singleton must already provide
		/// Settings before any property here is read.
		/// </summary>
		private static AppSettings g_aSettings = App.Singleton.Settings;

		// -----------------------------------------------------------------------------
		// /PreferBlueToothTab
		// -----------------------------------------------------------------------------
		internal static bool PreferBlueToothTab
		{
			get
			{
				return g_aSettings.GetBoolValue("PreferBlueToothTab", false);
			}

			set
			{
				g_aSettings.SetBoolValue("PreferBlueToothTab", value);
			}
		}

		// -----------------------------------------------------------------------------
		// /SecretCredentialPrefTab
		// -----------------------------------------------------------------------------
		internal static int SecretCredentialPrefTab
		{
			get
			{
				return g_aSettings.GetIntValue("SecretCredentialPrefTab", -1);
			}

			set
			{
				g_aSettings.SetIntValue("SecretCredentialPrefTab", value);
			}
		}

		// -----------------------------------------------------------------------------
		// /TanBeamerControlWidth
		// -----------------------------------------------------------------------------
		internal static int TanBeamerControlWidth
		{
			get
			{
				// Stored under "TanBeamerWidth" rather than the property name, and the getter and
				// setter must keep using the same key.
				return g_aSettings.GetIntValue("TanBeamerWidth", 250);
			}

			set
			{
				g_aSettings.SetIntValue("TanBeamerWidth", value);
			}
		}

	}
}
