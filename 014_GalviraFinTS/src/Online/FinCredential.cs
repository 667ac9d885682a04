using System;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Combines the different prompts related to a single credential.
	/// </summary>
	public class FinCredential
	{
		/// <summary>
		/// Set for TAN and decoupled prompts only; PIN and card prompts leave it null.
		/// </summary>
		public FinTanProcessParameters TanProcessParameters;

		/// <summary>
		/// Taken from the bank's TAN info when present, otherwise from the contact.
		/// </summary>
		public string TanMediaName;

		/// <summary>
		/// Prompting requirements and restrictions.
		/// </summary>
		public FinCredentialFlags Options;

		/// <summary>
		/// Header text.
		/// </summary>
		public string Heading;

		/// <summary>
		/// Prompt text.
		/// </summary>
		public string Prompt;

		/// <summary>
		/// Input caption.
		/// </summary>
		public string InputLabel;

		/// <summary>
		/// Input value.
		/// </summary>
		public string InputValue;

		/// <summary>
		/// Secret caption.
		/// </summary>
		public string SecretLabel;

		/// <summary>
		/// Secret value.
		/// </summary>
		public string SecretValue;

		/// <summary>
		/// Minimum number of visible characters of the user input.
		/// </summary>
		public int InputMinLength = 0;

		/// <summary>
		/// Maximum number of visible characters of the user input.
		/// </summary>
		public int InputMaxLength = 0;

		/// <summary>
		/// Minimum number of invisible characters of the credential.
		/// </summary>
		public int SecretMinLength = 0;

		/// <summary>
		/// Maximum number of invisible characters of the credential.
		/// </summary>
		public int SecretMaxLength = 0;

		/// <summary>
		/// Caption of the checkbox, or button, e.g. "Already save this password" in German.
		/// </summary>
		public string SaveOption;

		/// <summary>
		/// Challenge related to HHD optical USB interface.
		/// Note: The challenge is displayed to the user as an optical flicker code.
		/// </summary>
		public string ChallengeHHDUC;

		/// <summary>
		/// Version of challenge related to proc 7 HHD optical USB interface.
		/// </summary>
		public string VersionHHDUC;

		/// <summary>
		/// Challenge related to Matrix code.
		/// Note: The challenge is displayed as a square matrix of B/W dots.
		/// </summary>
		public byte[] ChallengeMatrixCode;
	}
}
