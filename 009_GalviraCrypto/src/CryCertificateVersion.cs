namespace Galvira.Crypto
{
	/// <summary>
	/// the version number of the certificate payload.
	/// version must be set for every certificate from V3 on.
	/// default is V1 if version number is not set (omitted).
	/// </summary>
	public enum CryCertificateVersion : int
	{
		/// <summary>
		/// V1 is 0 because the encoded version number is one less than the version name.
		/// </summary>
		V1 = 0,
		V2,
		V3
	}
}
