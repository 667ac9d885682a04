/*
 * Defines the data behind a credential request and its answer: dialog flags, labels and values for
 * user name and secret, length limits, save option texts and challenge data. AuthMethod names an
 * authentication method and maps it to and from JSON under four string keys. AuthCredential
 * carries the chosen method and TAN media names, which AuthActiveTan takes over, and ConvertFromQR
 * passes an image to the QRService singleton when one exists.
 */
using System;

using Galvira.Json;
using Galvira.VisionML;

namespace Galvira.AuthUI
{
	/// <summary>
	/// Values combine by bitwise OR; aliases share a bit, so testing ShowSavePin, Savable or
	/// SaveSecret checks the same 0x0010 bit.
	/// </summary>
	[Flags]
	public enum AuthCredentialFlags
	{
		None = 0x0000,
		VisibleInput = 0x0001,
		NumericInput = 0x0004,
		SaveOption = 0x0010,
		PromptOnly = 0x0100,
		EditableUserName = 0x1000,
		HiddenUserName = 0x2000,

		// Names other parts use (FinModel, BankingForms): the same bits under their names,
		// and bits for what the dialog is told besides.
		Visible = VisibleInput,
		ShowNumericOSK = NumericInput,
		SaveSecret = SaveOption,
		ShowSave = SaveOption,
		ShowSavePin = SaveOption,
		Savable = SaveOption,
		EditUserName = EditableUserName,
		Editable = EditableUserName,
		UsernamePrompt = EditableUserName,
		Secret = 0x0002,
		Modal = 0x0008,
		ShowUserName = 0x0020,
		UserNameField = ShowUserName,
		ShowSecret = 0x0040,
		ShowPin = 0x0080,
		AuthOnly = 0x0200,
		TanOnly = 0x0400,
		ShowCli = 0x0800,
		ReadOnlyUserName = 0x4000,
		DoNotStoreUserName = 0x8000,
		EditUrl = 0x20000
	}

	public class AuthMethod
	{
		public const string AUTHTYPE_SMS = "SMS_OTP";
		public const string AUTHTYPE_CHIP = "CHIP_OTP";
		public const string AUTHTYPE_PHOTO = "PHOTO_OTP";
		public const string AUTHTYPE_PUSH = "PUSH_OTP";

		public string AuthType;
		public string AuthVersion;
		public string AuthMethodId;
		public string Name;


		public static AuthMethod ParseJson(JsonObject jsAuthMethod)
		{
			if(jsAuthMethod == null)
			{
				throw new ArgumentNullException();
			}

			return new AuthMethod
			{
				AuthType = jsAuthMethod.GetIfNotEmpty("authenticationType"),
				AuthVersion = jsAuthMethod.GetIfNotEmpty("authenticationVersion"),
				AuthMethodId = jsAuthMethod.GetIfNotEmpty("authenticationMethodId"),
				Name = jsAuthMethod.GetIfNotEmpty("name"),
			};
		}

		public JsonObject BuildJson()
		{
			JsonObject jsAuthMethod = new JsonObject();
			jsAuthMethod.SetIfNotEmpty("authenticationType", AuthType);
			jsAuthMethod.SetIfNotEmpty("authenticationVersion", AuthVersion);
			jsAuthMethod.SetIfNotEmpty("authenticationMethodId", AuthMethodId);
			jsAuthMethod.SetIfNotEmpty("name", Name);
			return jsAuthMethod;
		}

		/// <summary>
		/// String concatenation treats null as empty, so an object with no Name and no AuthType
		/// prints " ()".
		/// </summary>
		public override string ToString()
		{
			return (Name + " (" + AuthType + ")");
		}
	}

	/// <summary>
	/// Fields are public and unchecked; any length limits or flags are applied by whoever reads
	/// them.
	/// </summary>
	public class AuthCredential
	{
		private AuthMethod m_aAuthMethod;
		private string m_sTanMediaName;
		private string[] m_vsTanMediaNames;

		public AuthCredentialFlags Flags;
		public string Caption;
		public string Prompt;
		public string UserNameLabel;
		public string UserNameValue;
		public int UserNameMaxLength;
		public string SecretLabel;
		public string SecretValue;
		public int SecretMinLength;
		public int SecretMaxLength;
		public string SaveOption;
		public string SaveOptionDisclaimer;
		public string ChallengeHHDUC;
		public string VersionHHDUC;
		/// <summary>
		/// AuthActiveTan stores these bytes as its QR code and writes them as Base64.
		/// </summary>
		public byte[] ChallengeMatrixCode;
		public Uri ChallengeAlternateLink;
		public bool SaveSecretValue;


		public AuthMethod Method
		{
			get { return m_aAuthMethod; }
			set { m_aAuthMethod = value; }
		}

		public string TanMediaName
		{
			get { return m_sTanMediaName; }
			set { m_sTanMediaName = value; }
		}

		/// <summary>
		/// AuthActiveTan prefers this list over TanMediaName when it holds at least one entry.
		/// </summary>
		public string[] TanMediaNames
		{
			get { return m_vsTanMediaNames; }
			set { m_vsTanMediaNames = value; }
		}


		public static AuthCredential ParseJson(JsonObject jsAuthCredential)
		{
			if(jsAuthCredential == null)
			{
				throw new ArgumentNullException();
			}

			return new AuthCredential();
		}

		public JsonObject BuildJson()
		{
			return new JsonObject();
		}


		/// <summary>
		/// Returns null when no QRService singleton is registered; otherwise whatever the service
		/// returns for the image.
		/// </summary>
		public string ConvertFromQR(byte[] aQRImage)
		{
			if(QRService.Singleton != null)
			{
				return QRService.Singleton.GetQRCode(aQRImage);
			}

			return null;
		}
	}
}
