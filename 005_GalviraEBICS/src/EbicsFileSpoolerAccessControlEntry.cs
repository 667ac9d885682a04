using System;
using System.Xml;

using Galvira.Crypto;

namespace Galvira.EBICS {

	/// <summary>
	/// Describes a user that has access to a spooler folder.
	/// </summary>
	public class EbicsFileSpoolerAccessControlEntry : EbicsElement {

		private string m_sUserName;
		private byte[] m_vbPasswordHash;
		private byte[] m_vbKeyData;

		// length of the random salt in front of the password hash; a hash no longer than that (32 bytes,
		// the bare SHA-256 of the password) is of the older form, whose key data is encrypted with the password
		private const int SALTLENGTH = 32;

		// iterations of PBKDF2 (HMAC-SHA-256) that derive the key from password and salt
		private const int ITERATIONS = 100000;

		/// <summary>
		/// Default constructor primarily for serialization.
		/// </summary>
		internal EbicsFileSpoolerAccessControlEntry() {

		}

		/// <summary>
		/// Constructor for serialzation.
		/// </summary>
		/// <param name="sUserName">The user name.</param>
		/// <param name="vbPasswordHash">The password hash for the user credentials.</param>
		/// <param name="vbKeyData">The encrypted spooler folder key.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="sUserName"/>, <paramref name="vbPasswordHash"/> or <paramref name="vbKeyData"/> are null.
		/// </exception>
		internal EbicsFileSpoolerAccessControlEntry( string sUserName, byte[] vbPasswordHash, byte[] vbKeyData ) {

			if ( sUserName == null ) {
				throw new ArgumentNullException( "sUserName" );
			}

			if ( vbPasswordHash == null ) {
				throw new ArgumentNullException( "vbPasswordHash" );
			}

			if ( vbKeyData == null ) {
				throw new ArgumentNullException( "vbKeyData" );
			}

			m_sUserName     = sUserName;
			m_vbPasswordHash = vbPasswordHash;
			m_vbKeyData      = vbKeyData;
		}

		/// <summary>
		/// Constructs an entry for a spooler folder user.
		/// </summary>
		/// <param name="aUserCredentials">The user credentials.</param>
		/// <param name="vbFolderKey">The spooler folder access key.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="aUserCredentials"/> or <paramref name="vbFolderKey"/> are null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="aUserCredentials"/> has a null <see cref="EbicsFileSpoolerCredentials.UserName"/>
		/// or <see cref="EbicsFileSpoolerCredentials.Password"/> property.
		/// </exception>
		internal EbicsFileSpoolerAccessControlEntry( EbicsFileSpoolerCredentials aUserCredentials, byte[] vbFolderKey ) {

			if ( aUserCredentials == null ) {
				throw new ArgumentNullException( "aUserCredentials" );
			}

			if ( vbFolderKey == null ) {
				throw new ArgumentNullException( "vbFolderKey" );
			}

			if ( aUserCredentials.UserName == null ) {
				throw new ArgumentException( "UserName", "aUserCredentials" );
			}

			if ( aUserCredentials.Password == null ) {
				throw new ArgumentException( "Password", "aUserCredentials" );
			}

			m_sUserName      = aUserCredentials.UserName;
			m_vbPasswordHash = _HashPassword( aUserCredentials.Password, null );
			m_vbKeyData      = _EncryptFolderKey( vbFolderKey, aUserCredentials.Password, _GetSalt( m_vbPasswordHash ) );
		}

		/// <summary>
		/// Returns the user name.
		/// </summary>
		public string UserName {
			get { return m_sUserName; }
		}

		/// <summary>
		/// Determines whether the entry's password hash matches the hash of a specified password string.
		/// </summary>
		/// <param name="sPassword">The password string.</param>
		/// <returns>
		/// <c>true</c> if the specifed password value is correct for the user, 
		/// <c>false</c> if the password is invalid.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="sPassword"/> is null.
		/// </exception>
		public bool VerifyPassword( string sPassword ) {

			if ( sPassword == null ) {
				throw new ArgumentNullException( "sPassword" );
			}

			return Galvira.Crypto.CryUtil.CompareBytes( EbicsFileSpoolerAccessControlEntry._HashPassword( sPassword, m_vbPasswordHash ), m_vbPasswordHash );
		}

		/// <summary>
		/// Extracts and decrypts the spooler folder key from the entry.
		/// </summary>
		/// <param name="aUserCredentials">The user credentials.</param>
		/// <returns>
		/// The folder key as a byte array or <c>null</c> if the password is invalid.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="aUserCredentials"/> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="aUserCredentials"/> has a null <see cref="EbicsFileSpoolerCredentials.UserName"/>
		/// or <see cref="EbicsFileSpoolerCredentials.Password"/> property or the supplied
		/// user name doesn't match.
		/// </exception>
		public byte[] ObtainFolderKey( EbicsFileSpoolerCredentials aUserCredentials ) {

			if ( aUserCredentials == null ) {
				throw new ArgumentNullException( "aUserCredentials" );
			}

			if ( aUserCredentials.UserName != m_sUserName ) {
				throw new ArgumentException( "UserName", "aUserCredentials" );
			}

			if ( aUserCredentials.Password == null ) {
				throw new ArgumentException( "Password", "aUserCredentials" );
			}

			if ( !this.VerifyPassword( aUserCredentials.Password ) ) {
				return null;
			}

			return _DecryptFolderKey( m_vbKeyData, aUserCredentials.Password, _GetSalt( m_vbPasswordHash ) );
		}

		/// <summary>
		/// Surface for the <see cref="EbicsElement.BuildXml"/> method.
		/// </summary>
		/// <param name="xmlDocument"></param>
		/// <param name="nVersion"></param>
		/// <returns></returns>
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion ) {

			if ( xmlDocument == null ) {
				throw new ArgumentNullException();
			}

			string sNamespace = EbicsVersionConverter.GetEbicsNamespace( nVersion );
			XmlElement xmlRoot = xmlDocument.CreateElement( "EbicsFileSpoolerAccessControlEntry", sNamespace );

			//-----------------------------------------------------------------
			// Serialize the data.

			EbicsUtil.AppendElement( xmlRoot, "UserName", sNamespace, m_sUserName );
			EbicsUtil.AppendElement( xmlRoot, "PasswordHash", sNamespace, Convert.ToBase64String( m_vbPasswordHash ) );
			EbicsUtil.AppendElement( xmlRoot, "KeyData", sNamespace, Convert.ToBase64String( m_vbKeyData ) );

			return xmlRoot;
		}

		/// <summary>
		/// Surface for the <see cref="EbicsElement.ParseXml"/> method.
		/// </summary>
		/// <param name="xmlElement"></param>
		/// <param name="nVersion"></param>
		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion ) {

			if ( xmlElement == null ) {
				throw new ArgumentNullException();
			}

			if ( xmlElement.LocalName != "EbicsFileSpoolerAccessControlEntry" ) {
				throw new EbicsException( "EbicsFileSpoolerAccessControlEntry Bad XML" );
			}

			m_sUserName             = null;
			m_vbPasswordHash = null;
			m_vbKeyData      = null;

			string sNamespace = EbicsVersionConverter.GetEbicsNamespace( nVersion );

			m_sUserName     = EbicsUtil.GetElement( xmlElement, "UserName", sNamespace, true );
			m_vbPasswordHash = Convert.FromBase64String( EbicsUtil.GetElement( xmlElement, "PasswordHash", sNamespace, true ) );
			m_vbKeyData      = Convert.FromBase64String( EbicsUtil.GetElement( xmlElement, "KeyData", sNamespace, true ) );
		}

		//===========================================================================
		// Utility methods

		/// <summary>
		/// Hashes a password to return a byte array that can be authenticated: a salt followed by the
		/// SHA-256 of the key derived with it, or for a stored hash of the older form the SHA-256 of the password.
		/// </summary>
		/// <param name="sPassword">The password string.</param>
		/// <param name="vbStoredHash">The stored hash whose salt and form are taken, or <c>null</c> for a new salt.</param>
		/// <returns>The hashed bytes.</returns>
		private static byte[] _HashPassword( string sPassword, byte[] vbStoredHash ) {

			CryDigest digest = new CrySHA256();

			digest.Initialize();
			byte[] vbSalt = _GetSalt( vbStoredHash );
			if ( vbSalt != null ) {
				byte[] vbHash = new byte[SALTLENGTH + digest.DigestSize];
				Buffer.BlockCopy( vbSalt, 0, vbHash, 0, SALTLENGTH );
				Buffer.BlockCopy( digest.Hash( _DeriveKey( sPassword, vbSalt ) ), 0, vbHash, SALTLENGTH, digest.DigestSize );
				return vbHash;
			}
			digest.HashCore( System.Text.Encoding.UTF8.GetBytes( sPassword ) );
			return digest.HashFinal();
		}

		/// <summary>
		/// Returns the salt in front of a stored password hash, a new random salt for none (<c>null</c>),
		/// or <c>null</c> for a hash of the older form.
		/// </summary>
		private static byte[] _GetSalt( byte[] vbStoredHash ) {

			if ( vbStoredHash == null ) {
				return CryRandom.GetRandomBytes( SALTLENGTH );
			}
			if ( vbStoredHash.Length <= SALTLENGTH ) {
				return null;
			}
			byte[] vbSalt = new byte[SALTLENGTH];
			Buffer.BlockCopy( vbStoredHash, 0, vbSalt, 0, SALTLENGTH );
			return vbSalt;
		}

		/// <summary>
		/// Derives the 32-byte key from a password and salt (PBKDF2 with HMAC-SHA-256).
		/// </summary>
		private static byte[] _DeriveKey( string sPassword, byte[] vbSalt ) {

			CryPasswordPKCS pdf = new CryPasswordPKCS();
			pdf.PasswordEncoding = System.Text.Encoding.UTF8;
			return pdf.DeriveKey( sPassword, vbSalt, ITERATIONS, CryDigestAlgorithm.SHA256, 32 );
		}

		/// <summary>
		/// Encrypts a spooler key using a password.
		/// </summary>
		/// <param name="vbFolderKey">The spooler folder key.</param>
		/// <param name="sPassword">The encryption password.</param>
		/// <param name="vbSalt">The salt of the password hash.</param>
		/// <returns>The encrypted key.</returns>
		private static byte[] _EncryptFolderKey( byte[] vbFolderKey, string sPassword, byte[] vbSalt ) {

			var crypt = new CrySimpleCrypt();

			crypt.SetKey( _DeriveKey( sPassword, vbSalt ) );
			return crypt.Encrypt( vbFolderKey );
		}

		/// <summary>
		/// Decrypts a spooler folder key using a password.
		/// </summary>
		/// <param name="vbKeyData">The encrypted key bytes.</param>
		/// <param name="sPassword">The decryption password.</param>
		/// <param name="vbSalt">The salt of the password hash, or <c>null</c> for the older form.</param>
		/// <returns>The decrypted key.</returns>
		private static byte[] _DecryptFolderKey( byte[] vbKeyData, string sPassword, byte[] vbSalt ) {

			var crypt = new CrySimpleCrypt();

			if ( vbSalt != null ) {
				crypt.SetKey( _DeriveKey( sPassword, vbSalt ) );
			} else {
				crypt.SetPassword( sPassword );
			}

			return crypt.Decrypt( vbKeyData );
		}
	}
}
