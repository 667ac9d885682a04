using System;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements the IFinBankingPinStore interface to persistently store the PIN to speed up PIN/TAN entry.
	/// </summary>
	/// <remarks>
	/// Since the PIN is stored non-securely in the local storage of the contact or the Application preferences,
	/// and can thus be determined with some forensic effort, this is not ready for production code.
	/// Integrate with secure storage on target platform (KeyChain on iOS).
	/// </remarks>
	public class FinBankingPinStore : IFinBankingPinStore
	{
		/// <summary>
		/// Both fields stay null until SetAppCredentials is called, and while they are null the
		/// store neither reads nor writes anything.
		/// </summary>
		static string g_sAppDomain;
		static Crypto.CrySimpleCrypt g_aAppCrypt;

		/// <summary>
		/// Sets the app-specific credentials used to store a PIN in the application local storage.
		/// If this method is not called, no application storage is used.
		/// </summary>
		/// <param name="sAppDomain">An app specific domain, preferably app GUID, that qualifies
		/// the PIN storage key name to isolate the PIN from other apps. The PIN is stored in
		/// the file system of the app folder, which is reserved by the platform for the
		/// access of the exclusively owning app, so this key name is mostly concerned with
		/// other apps on the platform having the same developer without specific access rights.</param>
		/// <param name="sAppPassword">An app specific password used to obfuscate the PIN
		/// stored in the application local storage. The local storage ideally resides in
		/// the sandbox accessible only by the app's process, but might end up in backup
		/// databases that are accessible by others outside this domain, so some encryption
		/// is applied to make retrieving the PIN from these external places more awkward
		/// and expensive.</param>
		public static void SetAppCredentials(string sAppDomain, string sAppPassword)
		{
			if (sAppDomain == null || sAppPassword == null)
			{
				throw new ArgumentNullException();
			}
			// The settings are static, so they apply to every instance and to every contact alike.
			g_sAppDomain = sAppDomain;
			g_aAppCrypt = new Crypto.CrySimpleCrypt();
			g_aAppCrypt.SetPassword(sAppPassword);
		}


		// IFinBankingPinStore implementation

		public void SetStoredPin(FinContact aContact, string sPin)
		{
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}
			if (g_sAppDomain != null && g_aAppCrypt != null)
			{
				if (sPin == null)
				{
					// A null PIN removes the entry rather than encrypting an empty value.
					aContact[g_sAppDomain + "_PIN"] = null;
				}
				else
				{
					sPin = g_aAppCrypt.Encrypt(sPin);
					aContact[g_sAppDomain + "_PIN"] = sPin;
				}
			}
		}

		public string GetStoredPin(FinContact aContact)
		{
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}
			string sPin = null;
			if (g_sAppDomain != null && g_aAppCrypt != null)
			{
				// The key is the app domain plus "_PIN", so two apps with different domains keep
				// separate entries on the same contact.
				sPin = aContact[g_sAppDomain + "_PIN"];
				if (sPin != null)
				{
					sPin = g_aAppCrypt.Decrypt(sPin);
				}
			}
			return sPin;
		}
	}
}
