using System;

namespace Galvira.Crypto
{
	/// <summary>
	/// Key usage extension as of RFC 3280.
	/// </summary>
	[Flags]
	public enum CryKeyUsage : ushort
	{
		/// <summary>
		/// Key Usage bit 0: The digitalSignature bit asserts that the subject public key MAY
		/// be used with a digital signature mechanism to support entity authentication, data origin authentication/data
		/// integrity (with or without non-repudiation services: see nonRepudiation), or integrity verification.
		/// </summary>
		DigitalSignature = 0x8000,
		/// <summary>
		/// Key Usage bit 1: The nonRepudiation bit is asserted when the subject public key is
		/// used to verify digital signatures used to provide a non-repudiation service which protects against the signing
		/// entity falsely denying some action (excluding certificate or CRL signing, where keyCertSign
		/// and cRLSign are used, respectively).
		/// </summary>
		NonRepudiation = 0x4000,
		/// <summary>
		/// Key Usage bit 2: The keyEncipherment bit asserts that the subject public key MAY
		/// be used for key transport.
		/// </summary>
		KeyEncipherment = 0x2000,
		/// <summary>
		/// Key Usage bit 3: The dataEncipherment bit asserts that the subject public key MAY
		/// be used for enciphering user data, other than cryptographic keys.
		/// </summary>
		DataEncipherment = 0x1000,
		/// <summary>
		/// Key Usage bit 4: The keyAgreement bit asserts that the subject public key MAY
		/// be used for key agreement.
		/// </summary>
		KeyAgreement = 0x0800,
		/// <summary>
		/// Key Usage bit 5: The keyCertSign bit asserts that the subject public key MAY
		/// be used for verifying signatures on certificates.
		/// </summary>
		KeyCertSign = 0x0400,
		/// <summary>
		/// Key Usage bit 6: The cRLSign bit asserts that the subject public key MAY
		/// be used for verifying signatures on CRLs.
		/// </summary>
		CRLSign = 0x0200,
		/// <summary>
		/// Key Usage bit 7: The encipherOnly bit asserts that the subject public key MAY
		/// be used only for enciphering data while performing key agreement.
		/// </summary>
		EncipherOnly = 0x0100,
		/// <summary>
		/// Key Usage bit 8: The decipherOnly bit asserts that the subject public key MAY
		/// be used only for deciphering data while performing key agreement.
		/// </summary>
		DecipherOnly = 0x0080,
	}
}
