// EbicsFileSpoolerCredentials, a spooler user's name and password; the pass code is
// the password encrypted for storing it in the environment (EbicsConfig).
namespace Galvira.EBICS
{
	using System;
	using System.Text;

	//----------------------------------------------------------------------------------------
	public class EbicsFileSpoolerCredentials
	{
		public EbicsFileSpoolerCredentials(string sUserName, string sPassword)
		{
			UserName = sUserName;
			Password = sPassword;
		}

		public string UserName { get; }

		public string Password { get; }

		/// <summary>The password encrypted with a key from the user name.</summary>
		public string PassCode
		{
			get { return UserName == null ? null : EbicsFileSpoolerCryptor.Encrypt(Encoding.UTF8.GetBytes(UserName), Password); }
		}

		/// <summary>The credentials of a stored pass code (null where it does not decrypt).</summary>
		public static EbicsFileSpoolerCredentials FromPassCode(string sUserName, string sPassCode)
		{
			if (sUserName == null) throw new ArgumentNullException("sUserName");
			string sPassword = EbicsFileSpoolerCryptor.Decrypt(Encoding.UTF8.GetBytes(sUserName), sPassCode);
			return sPassword == null ? null : new EbicsFileSpoolerCredentials(sUserName, sPassword);
		}
	}
}
