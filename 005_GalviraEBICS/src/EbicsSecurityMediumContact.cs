using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// IEbicsSecurityMedium implementation that handles private keys inside the Contact Parameters.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class EbicsSecurityMediumContact : IEbicsSecurityMedium, IEbicsSecurityMediumSignature, IEbicsSecurityMediumPrivKeys
    {
        #region members/attributes/indexers/properties

        /// <summary>
        /// Name of the class.
        /// </summary>
        public const string CLASSNAME = "Galvira.EBICS.EbicsSecurityMediumContact";


        private readonly EbicsContact m_aContact;
        private EbicsSecurityMediumState m_nState;
        private string m_sSecurityMediumID;
        private EbicsSecurityMediumErrorCode m_nLastError;
        private byte[] m_vbMasterKeyHIA;
        private byte[] m_vbMasterKeyINI;

        private const string PARAMPREFIX = "_EbicsSecurityMediumContact_";    // EbicsContact parameter prefix
        private const int PASSWORDMINLENGTH = 0;			            // Minimum password length
        private const int PASSWORDMAXLENGTH = 256;		                // Maximum password length
        private const int SALTLENGTH = 32;							    // Size of password salt (256 Bits)
        private const int ITERATIONS = 100000;							// number of iterations after hashing the password

        #endregion
        #region type definitions

        /// <summary>
        /// Type used to encrypt security medium keys with a (user defined password) key.
        /// </summary>
        private class MasterKeyCrypt
        {
            public byte[] Salt;                 // Salt value to decode the encrypted MasterKey.
            public int Iterations;			    // number of iterations
            public byte[] EncryptedSaltValue;	// Salt encrypted by PassKey.
            public byte[] EncryptedMasterKey;	// MasterKey encrypted by PassKey.

            public const string ITERATIONS = "Iterations";
            public const string SALT = "Salt";
            public const string ENCRYPTEDSALTVALUE = "EncryptedSaltValue";
            public const string ENCRYPTEDMASTERKEY = "EncryptedMasterKey";
        }

        #endregion
        #region constructors/destructors

        /// <summary>
        /// Construct a new EbicsSecurityMediumContact instance.
        /// </summary>
        public EbicsSecurityMediumContact(EbicsContact aContact)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException(nameof(aContact));
            }
            m_aContact = aContact;
        }

        #endregion

        #region implemenation of IEbicsSecurityMedium

        /// <summary>
        /// Type of security medium.
        /// </summary>
        public EbicsSecurityMediumType SecurityMediumType
        {
            get { return EbicsSecurityMediumType.Void; }
        }

        /// <summary>
        /// Flags of supported security codes.
        /// </summary>
        public EbicsSecurityCode SupportedSecurityCodes
        {
            get
            {
                return EbicsSecurityCode.A004 | EbicsSecurityCode.A005 | EbicsSecurityCode.A006 | EbicsSecurityCode.X001 | EbicsSecurityCode.X002 | EbicsSecurityCode.E001 | EbicsSecurityCode.E002;
            }
        }
        /// <summary>
        /// String identifier of the hardware, like the COM port!
        /// </summary>
        public string SecurityMedium
        {
            get
            {
                return "0000";
            }
        }

        /// <summary>
        /// Query security medium state: Unselected, Selected or Authenticated.
        /// </summary>
        public EbicsSecurityMediumState State
        {
            get
            {
                return m_nState;
            }
        }

        /// <summary>
        /// Returns the security mediums card ID.
        /// </summary>
        public string SecurityMediumID
        {
            get
            {
                return m_sSecurityMediumID;
            }
        }

        /// <summary>
        /// Queries password info.
        /// </summary>
        public EbicsPasswordInfo GetPasswordInfo()
        {
            EbicsPasswordInfo aPasswordInfo = new EbicsPasswordInfo();
            aPasswordInfo.MinLength = PASSWORDMINLENGTH;
            aPasswordInfo.MaxLength = PASSWORDMAXLENGTH;
            aPasswordInfo.Heading = Txt.Get("EbicsSecurityMediumContact_PasswordHeading");
            aPasswordInfo.Prompt = Txt.Format("EbicsSecurityMediumContact_PasswordPrompt", m_aContact.ContactName);
            aPasswordInfo.PasswordLabel = Txt.Get("EbicsSecurityMediumContact_PasswordLabel");
            return aPasswordInfo;
        }

        /// <summary>
        /// Returns whether ChangePIN() is implemented.
        /// </summary>
        public bool CanChangePIN
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Change security medium' password.
        /// </summary>
        /// <param name="sOldPassword">Old password.</param>
        /// <param name="sNewPassword">New password.</param>
        public bool ChangePIN(string sOldPassword, string sNewPassword)
        {
            if (sOldPassword == null)
            {
                throw new ArgumentNullException(nameof(sOldPassword));
            }
            if (sNewPassword == null)
            {
                throw new ArgumentNullException(nameof(sNewPassword));
            }

            // Hole MasterKey:
            // Erneuere Passwortschlüssel und Salt.
            // Verschlüssele MasterKey erneut
            if (m_nState != EbicsSecurityMediumState.Selected && m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException();
            }

            if (sNewPassword.Length < PASSWORDMINLENGTH || sNewPassword.Length > PASSWORDMAXLENGTH)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.BadPIN;
                return false;   // Bad PIN!
            }

            bool fAuthenticated = Authenticate(sOldPassword);
            if (fAuthenticated)
            {
                _UpdateMasterKey(m_vbMasterKeyHIA, "HIA", sNewPassword);
                // *** There are no new private keys to be updated.
            }
            return fAuthenticated;
        }

        /// <summary>
        /// Create a new security medium.
        /// </summary>
        /// <param name="sSecurityMediaID">Card ID: The unique ID of the creation site.</param>
        /// <param name="sPassword">New password.</param>
        public bool Create(string sSecurityMediaID, string sPassword)
        {
            if (sPassword == null)
            {
                throw new ArgumentNullException(nameof(sPassword));
            }

            if (m_nState != EbicsSecurityMediumState.Null)
            {
                throw new InvalidOperationException();
            }
            _Create(sPassword);
            m_nState = EbicsSecurityMediumState.Authenticated;
            m_sSecurityMediumID = sSecurityMediaID;
            return true;
        }

        /// <summary>
        /// Select EBICS security medium.
        /// </summary>
        /// <param name="sSecurityMediaID">Card ID: The unique ID of the creation site.</param>
        public bool Select(string sSecurityMediaID)
        {
            m_sSecurityMediumID = sSecurityMediaID;
            if (Authenticate(string.Empty))
            {
                m_nState = EbicsSecurityMediumState.Authenticated;
            }
            else
            {
                m_nState = EbicsSecurityMediumState.Selected;
            }
            m_nLastError = EbicsSecurityMediumErrorCode.Success;
            return true;
        }

        /// <summary>
        /// Authenticate EBICS security medium via password: Login.
        /// </summary>
        /// <param name="sPassword">New password.</param>
        public bool Authenticate(string sPassword)
        {
            if (sPassword == null)
            {
                throw new ArgumentNullException(nameof(sPassword));
            }

            byte[] vbMasterKeyHIA = m_vbMasterKeyHIA, vbMasterKeyINI = m_vbMasterKeyINI;   // kept on a wrong password
            m_vbMasterKeyHIA = _ObtainMasterKey("HIA", sPassword);
            m_vbMasterKeyINI = null;
            if (m_vbMasterKeyHIA == null)
            {
                if (m_nLastError == EbicsSecurityMediumErrorCode.NoSecurityMedia)
                {
                    _TryMigrateVoid(sPassword);
                }
            }
            if (m_vbMasterKeyHIA != null)
            {
                m_vbMasterKeyINI = _ObtainMasterKey("INI", _GetDefaultSignaturePassword());
                m_nState = EbicsSecurityMediumState.Authenticated;
                m_nLastError = EbicsSecurityMediumErrorCode.Success;
                return true;
            }
            m_vbMasterKeyHIA = vbMasterKeyHIA;
            m_vbMasterKeyINI = vbMasterKeyINI;
            m_nLastError = EbicsSecurityMediumErrorCode.WrongPIN;
            return false;
        }

        /// <summary>
        /// End access to EBICS security medium.
        /// </summary>
        public void Release()
        {
            m_nState = EbicsSecurityMediumState.Null;
            m_sSecurityMediumID = null;
            m_nLastError = EbicsSecurityMediumErrorCode.NoSecurityMedia;
            m_vbMasterKeyHIA = null;
            m_vbMasterKeyINI = null;
        }

        /// <summary>
        /// Returns the last error code.
        /// </summary>
        public EbicsSecurityMediumErrorCode LastError
        {
            get
            {
                return m_nLastError;
            }
        }

        /// <summary>
        /// Route security operations to this security medium.
        /// </summary>
        /// <param name="aContact">The EBICS Contact doing the security operations.</param>
        /// <param name="nCode">Requested kind of security operations.</param>
        public IEbicsSecurityOperations GetSecurityOperations(
            EbicsContact aContact, EbicsSecurityCode nCode)
        {
            if (State != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException("Not Authenticated");
            }
            if ((nCode & EbicsSecurityCode.SignatureMask) != 0)
            {
                if (m_vbMasterKeyINI == null)
                {
                    throw new InvalidOperationException("Signature not Authenticated!");
                }
            }

            EbicsPrivKey aPrivKey = ((IEbicsSecurityMediumPrivKeys)this).GetPrivKey(aContact, nCode);
            if (aPrivKey == null)
            {
                return null;
            }
            return new EbicsSecurityOperations(aPrivKey);
        }

        #endregion
        #region IEbicsSecurityMediumSignature implementation

        /// <summary>
        /// Queries password info.
        /// </summary>
        public EbicsPasswordInfo GetSignaturePasswordInfo()
        {
            EbicsPasswordInfo aPasswordInfo = new EbicsPasswordInfo();
            aPasswordInfo.MinLength = PASSWORDMINLENGTH;
            aPasswordInfo.MaxLength = PASSWORDMAXLENGTH;
            aPasswordInfo.Heading = Txt.Get("EbicsSecurityMediumContact_SignaturePasswordHeading");
            aPasswordInfo.Prompt = Txt.Format("EbicsSecurityMediumContact_SignaturePasswordPrompt", m_aContact.ContactName);
            aPasswordInfo.PasswordLabel = Txt.Get("EbicsSecurityMediumContact_SignaturePasswordLabel");
            return aPasswordInfo;
        }

        /// <summary>
        /// Gets whether signature password can be changed.
        /// </summary>
        public bool CanChangeSignaturePassword
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Change signature password.
        /// </summary>
        /// <param name="sOldPassword">The old signature password. Empty, if unknown.</param>
        /// <param name="sNewPassword">The new signature password. Empty, to restore default password.</param>
        public bool ChangeSignaturePassword(string sOldPassword, string sNewPassword)
        {
            if (sOldPassword == null)
            {
                throw new ArgumentNullException(nameof(sOldPassword));
            }
            if (sNewPassword == null)
            {
                throw new ArgumentNullException(nameof(sNewPassword));
            }

            // Hole MasterKey:
            // Erneuere Passwortschlüssel und Salt.
            // Verschlüssele MasterKey erneut
            if (m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException();
            }

            // Default password is reversable function of authentication key:
            if (!string.IsNullOrEmpty(sNewPassword))
            {
                if (sNewPassword.Length < PASSWORDMINLENGTH || sNewPassword.Length > PASSWORDMAXLENGTH)
                {
                    m_nLastError = EbicsSecurityMediumErrorCode.BadPIN;
                    return false;   // Bad PIN!
                }
            }
            if (string.IsNullOrEmpty(sOldPassword))
            {
                sOldPassword = _GetDefaultSignaturePassword();
            }
            if (string.IsNullOrEmpty(sNewPassword))
            {
                sNewPassword = _GetDefaultSignaturePassword();
            }

            bool fAuthenticated = AuthenticateSignature(sOldPassword);
            if (fAuthenticated)
            {
                _UpdateMasterKey(m_vbMasterKeyINI, "INI", sNewPassword);
                // *** There are no new private keys to be updated.
            }
            return fAuthenticated;
        }

        /// <summary>
        /// Authenticate signature from EBICS card.
        /// </summary>
        /// <param name="sPassword">New password. Empty, if default password is to be used.</param>
        public bool AuthenticateSignature(string sPassword)
        {
            if (sPassword == null)
            {
                throw new ArgumentNullException(nameof(sPassword));
            }
            if (m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException();
            }

            // Default password is reversable function of authentication key:
            if (string.IsNullOrEmpty(sPassword))
            {
                sPassword = _GetDefaultSignaturePassword();
            }

            m_vbMasterKeyINI = _ObtainMasterKey("INI", sPassword);
            return m_vbMasterKeyINI != null;
        }

        /// <summary>
        /// Gets whether signature password needs to be authenticated.
        /// </summary>
        public bool NeedAuthenticateSignature
        {
            get
            {
                return m_vbMasterKeyINI == null;
            }
        }

        /// <summary>
        /// Get caller's defaul signature password.
        /// </summary>
        private string _GetDefaultSignaturePassword()
        {
            // Default password is reversable function of authentication key:
            return Convert.ToBase64String(m_vbMasterKeyHIA);
        }

        #endregion
        #region IEbicsSecurityMediumPrivKeys implementation

        /// <summary>
        /// Stores caller's private key.
        /// </summary>
        /// <param name="aContact">The EBICS Contact.</param>
        /// <param name="aPrivKey">The EBICS private key.</param>
        void IEbicsSecurityMediumPrivKeys.StorePrivKey(EbicsContact aContact, EbicsPrivKey aPrivKey)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException(nameof(aContact));
            }
            if (aContact != m_aContact)
            {
                throw new ArgumentException("Wrong EbicsContact!", nameof(aContact));
            }
            if (aPrivKey == null)
            {
                throw new ArgumentNullException(nameof(aPrivKey));
            }
            if (m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException("Not Authenticated!");
            }
            _StorePrivKey(aPrivKey);
        }

        /// <summary>
        /// Retrieves private key by security code.
        /// </summary>
        /// <param name="aContact">The EBICS Contact.</param>
        /// <param name="nCode">The EBICS security code (EBICS.E002).
        /// Use EbicsSecurityCode.Inactive to retrieve the identification key.
        /// </param>
        EbicsPrivKey IEbicsSecurityMediumPrivKeys.GetPrivKey(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException(nameof(aContact));
            }
            if (aContact != m_aContact)
            {
                throw new ArgumentException("Wrong EbicsContact!", nameof(aContact));
            }
            if (m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException("Not Authenticated!");
            }
            if ((nCode & EbicsSecurityCode.SignatureMask) != 0)
            {
                if (m_vbMasterKeyINI == null)
                {
                    throw new InvalidOperationException("Signature not Authenticated!");
                }
            }
            return _GetPrivKey(nCode);
        }

        /// <summary>
        /// Deletes caller's private key.
        /// </summary>
        /// <param name="aContact">The EBICS Contact.</param>
        /// <param name="nCode">The EBICS security code (EBICS.E002).
        /// Use EbicsSecurityCode.Inactive to delete the identification key.
        /// </param>
        void IEbicsSecurityMediumPrivKeys.DeletePrivKey(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException(nameof(aContact));
            }
            if (aContact != m_aContact)
            {
                throw new ArgumentException("Wrong EbicsContact!", nameof(aContact));
            }
            if (m_nState != EbicsSecurityMediumState.Authenticated)
            {
                throw new InvalidOperationException("Not Authenticated!");
            }
            _DeletePrivKey(nCode);
        }

        #endregion
        #region helper methods

        /// <summary>
        /// Live backup of a EBICS key pair to allow undo operation.
        /// </summary>
        /// <param name="aContact">The contact.</param>
        /// <param name="nCode">The security code.</param>
        /// <param name="vbKeyBlob">The key blob obtained by EncryptKeyBlob(). Use NULL to delete the key pair.</param>
        protected virtual void StoreKey(EbicsContact aContact, EbicsSecurityCode nCode, byte[] vbKeyBlob)
        {
            string sName = PARAMPREFIX + EbicsSecurity.CodeToString(nCode);
            string sValue = null;
            if (vbKeyBlob != null)
            {
                sValue = Convert.ToBase64String(vbKeyBlob);
            }
            aContact.Parameters[sName] = sValue;
        }

        /// <summary>
        /// Live retrieval of a backed up EBICS key pair.
        /// </summary>
        /// <param name="aContact">The contact.</param>
        /// <param name="nCode">The security code.</param>
        /// <returns>The crypted key blob obtained by StoreKey(), NULL otherwise.</returns>
        protected virtual byte[] RetrieveKey(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            string sName = PARAMPREFIX + EbicsSecurity.CodeToString(nCode);
            string sValue = (string)aContact.Parameters[sName];
            if (sValue == null)
            {
                return null;
            }
            return Convert.FromBase64String(sValue);
        }



        /// <summary>
        /// Saves key in EbicsContact parameters.
        /// </summary>
        private void _StorePrivKey(EbicsPrivKey aPrivKey)
        {
            byte[] vbMasterKey = _GetMasterKey(aPrivKey.SecurityCode);
            if (vbMasterKey == null)
            {
                throw new InvalidOperationException();
            }
            EbicsDataBuffer vbKeyBlob = aPrivKey.ExportKeyBlob();
            byte[] vbBuffer = _EncryptDecrypt(vbMasterKey, vbKeyBlob.ToArray(), true);
            StoreKey(m_aContact, aPrivKey.SecurityCode, vbBuffer);
        }

        /// <summary>
        /// Retrieves key from EbicsContact parameters.
        /// </summary>
        private EbicsPrivKey _GetPrivKey(EbicsSecurityCode nCode)
        {
            byte[] vbKeyBlob = RetrieveKey(m_aContact, nCode);
            if (vbKeyBlob == null)
            {
                return null;
            }
            byte[] vbMasterKey = _GetMasterKey(nCode);
            if (vbMasterKey == null)
            {
                throw new InvalidOperationException();
            }
            return EbicsPrivKey.ImportKeyBlob(new EbicsDataBuffer(_EncryptDecrypt(vbMasterKey, vbKeyBlob, false)));
        }

        /// <summary>
        /// Remove the key from EbicsContact parameters.
        /// </summary>
        private void _DeletePrivKey(EbicsSecurityCode nCode)
        {
            StoreKey(m_aContact, nCode, null);
        }

        /// <summary>
        /// Derive PassKey from password.
        /// </summary>
        private static byte[] _DerivePassKey(string sPassword, int nIterations, byte[] vbSalt)
        {
            byte[] vbPassKey = _ComputePassHash(sPassword, vbSalt);
            CryAES aCrypt = new CryAES(SALTLENGTH);
            byte[] vbSaltBuffer = new byte[SALTLENGTH];

            for (int i = 0; i < nIterations; ++i)
            {
                aCrypt.Initialize(vbPassKey, true);
                aCrypt.CryptBlock(vbSalt, 0, vbSaltBuffer, 0);
                aCrypt.CryptBlock(vbSalt, 16, vbSaltBuffer, 16);
                for (int k = 0; k < SALTLENGTH; ++k)
                {
                    vbPassKey[k] ^= vbSaltBuffer[k];
                }
            }
            return vbPassKey;
        }

        /// <summary>
        /// Compute password Hash.
        /// </summary>
        private static byte[] _ComputePassHash(string sPassword, byte[] vbSalt)
        {
            byte[] vbHash = _ComputeHash(sPassword, vbSalt);
            byte[] vbPassKey = new byte[SALTLENGTH];
            byte xor = 0;
            int nLen = vbHash.Length;
            for (int i = 0; i < SALTLENGTH; ++i)
            {
                xor ^= vbHash[i % nLen];
                vbPassKey[i] = xor;
            }

            return vbPassKey;
        }

        /// <summary>
        /// Compute RipeMD160 hash with password..
        /// </summary>
        private static byte[] _ComputeHash(string sPassword, byte[] vbSalt)
        {
            // Unicode encoding of 16 bit char in Little-Endian:
            byte[] vbPasswordBuffer = Encoding.Unicode.GetBytes(sPassword);

            CryDigest aHash = new CryRipeMD160();
            aHash.HashCore(vbSalt);
            aHash.HashCore(vbPasswordBuffer);
            byte[] vbHash = aHash.HashFinal();

            return vbHash;
        }

        /// <summary>
        /// Symmetric crypt.
        /// </summary>
        private static byte[] _EncryptDecrypt(byte[] vbKey, byte[] vbData, bool fEncrypt)
        {
            CryAES aCrypt = new CryAES(SALTLENGTH);

            aCrypt.Initialize(vbKey, fEncrypt);
            byte[] vbOut = new byte[vbData.Length];
            for (int i = 0; i < vbData.Length; )
            {
                aCrypt.CryptBlock(vbData, i, vbOut, i);
                i += aCrypt.BlockSize;
            }

            return vbOut;
        }

        /// <summary>
        /// Load MasterKeyCrypt instance from the resource store.
        /// </summary>
        private MasterKeyCrypt _LoadMasterKeyCrypt(EbicsContact aContact, string sKeyParamPrefix)
        {
            byte[] __GetBase64(string sName)
            {
                string sValue = (string)aContact.Parameters[sName];
                if (sValue == null)
                {
                    return null;
                }
                return Convert.FromBase64String(sValue);
            }

            MasterKeyCrypt aKeyCrypt = new MasterKeyCrypt();
            object nValue = aContact.Parameters[sKeyParamPrefix + "_Iterations"];
            if (nValue != null)
            {
                aKeyCrypt.Iterations = (int)nValue;
            }
            aKeyCrypt.Salt = __GetBase64(sKeyParamPrefix + "_Salt");
            aKeyCrypt.EncryptedSaltValue = __GetBase64(sKeyParamPrefix + "_EncryptedSaltValue");
            aKeyCrypt.EncryptedMasterKey = __GetBase64(sKeyParamPrefix + "_EncryptedMasterKey");
            if (aKeyCrypt.Salt == null || aKeyCrypt.EncryptedSaltValue == null || aKeyCrypt.EncryptedMasterKey == null)
            {
                return null;
            }

            return aKeyCrypt;
        }

        /// <summary>
        /// Save MasterKeyCrypt instance in the resource store.
        /// </summary>
        private void _SaveMasterKeyCrypt(EbicsContact aContact, string sKeyName, MasterKeyCrypt aKeyCrypt)
        {
            aContact.Parameters[sKeyName + "_Iterations"] = aKeyCrypt.Iterations;
            aContact.Parameters[sKeyName + "_Salt"] = Convert.ToBase64String(aKeyCrypt.Salt);
            aContact.Parameters[sKeyName + "_EncryptedSaltValue"] = Convert.ToBase64String(aKeyCrypt.EncryptedSaltValue);
            aContact.Parameters[sKeyName + "_EncryptedMasterKey"] = Convert.ToBase64String(aKeyCrypt.EncryptedMasterKey);
        }

        /// <summary>
        /// Decrypt from MasterKeyCrypt instance.
        /// </summary>
        private byte[] _DecryptMasterKey(EbicsContact aContact, string sPassword, MasterKeyCrypt aKeyCrypt)
        {
            byte[] vbPassKey = _DerivePassKey(sPassword, aKeyCrypt.Iterations, aKeyCrypt.Salt);
            byte[] vbSaltVerification = _EncryptDecrypt(vbPassKey, aKeyCrypt.EncryptedSaltValue, false);

            if (!CryUtil.CompareBytes(aKeyCrypt.Salt, vbSaltVerification))
            {
                m_nLastError = EbicsSecurityMediumErrorCode.WrongPIN;
                return null;
            }
            return _EncryptDecrypt(vbPassKey, aKeyCrypt.EncryptedMasterKey, false);
        }

        /// <summary>
        /// Encrypt MasterKeyCrypt instance.
        /// </summary>
        private static MasterKeyCrypt _EncryptMasterKey(EbicsContact aContact, string sPassword, int nPassIterations, byte[] vbMasterKey)
        {
            MasterKeyCrypt aKeyCrypt = new MasterKeyCrypt();
            aKeyCrypt.Iterations = nPassIterations;
            aKeyCrypt.Salt = new byte[SALTLENGTH];
            CryRandom.FillRandomBytes(aKeyCrypt.Salt, 0, SALTLENGTH);
            byte[] vbPassKey = _DerivePassKey(sPassword, aKeyCrypt.Iterations, aKeyCrypt.Salt);
            aKeyCrypt.EncryptedSaltValue = _EncryptDecrypt(vbPassKey, aKeyCrypt.Salt, true);
            aKeyCrypt.EncryptedMasterKey = _EncryptDecrypt(vbPassKey, vbMasterKey, true);

            return aKeyCrypt;
        }

        /// <summary>
        /// Enumerate supported EBICS private keys.
        /// </summary>
        private IEnumerable<EbicsSecurityCode> _GetSupportedSecurityCodes()
        {
            return SupportedSecurityCodes.GetSecurityCodes();
        }

        /// <summary>
        /// Retrieve Master Key.
        /// </summary>
        /// <param name="nCode">EBICS key code.</param>
        private byte[] _GetMasterKey(EbicsSecurityCode nCode)
        {
            if ((nCode & EbicsSecurityCode.AuthenticationMask) != 0)
            {
                return m_vbMasterKeyHIA;
            }
            if ((nCode & EbicsSecurityCode.EncryptionMask) != 0)
            {
                return m_vbMasterKeyHIA;
            }
            if ((nCode & EbicsSecurityCode.SignatureMask) != 0)
            {
                return m_vbMasterKeyINI;
            }
            return null;
        }

        /// <summary>
        /// Obtain Master Key from ResourceStore.
        /// </summary>
        private byte[] _ObtainMasterKey(string sKeyName, string sPassword)
        {
            MasterKeyCrypt aKeyCrypt = _LoadMasterKeyCrypt(
                m_aContact,
                PARAMPREFIX + sKeyName);
            if (aKeyCrypt == null)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.NoSecurityMedia;
                return null;
            }
            byte[] vbMasterKey = _DecryptMasterKey(m_aContact, sPassword, aKeyCrypt);
            if (vbMasterKey == null)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.WrongPIN;
            }
            return vbMasterKey;
        }

        /// <summary>
        /// Update (update local and resource storage) Master Key.
        /// </summary>
        private void _UpdateMasterKey(byte[] vbMasterKey, string sKeyName, string sPassword)
        {
            MasterKeyCrypt aKeyCrypt = _EncryptMasterKey(m_aContact, sPassword, ITERATIONS, vbMasterKey);
            _SaveMasterKeyCrypt(
                m_aContact,
                PARAMPREFIX + sKeyName,
                aKeyCrypt);
        }

        /// <summary>
        /// Create a new Security Medium.
        /// </summary>
        private void _Create(string sPasswordHIA)
        {
            m_aContact.BeginUpdate();

            CryBlockCipher aBlockCipher = new CryAES(SALTLENGTH);
            m_vbMasterKeyHIA = aBlockCipher.GenerateKey();
            MasterKeyCrypt aMasterKeyHIACrypt = _EncryptMasterKey(
                m_aContact,
                sPasswordHIA,
                ITERATIONS,
                m_vbMasterKeyHIA);
            _SaveMasterKeyCrypt(
                m_aContact,
                PARAMPREFIX + "HIA",
                aMasterKeyHIACrypt);
            string sPasswordINI = _GetDefaultSignaturePassword();
            m_vbMasterKeyINI = aBlockCipher.GenerateKey();
            MasterKeyCrypt aMasterKeyINICrypt = _EncryptMasterKey(
                m_aContact,
                sPasswordINI,
                ITERATIONS,
                m_vbMasterKeyINI);
            _SaveMasterKeyCrypt(
                m_aContact,
                PARAMPREFIX + "INI",
                aMasterKeyINICrypt);
            // delete existing private keys:
            foreach (var nCode in _GetSupportedSecurityCodes())
            {
                _DeletePrivKey(nCode);
            }

            m_aContact.EndUpdate();
        }

        /// <summary>
        /// Try to migrate from EbicsSecurityMediumVoid.
        /// </summary>
        private void _TryMigrateVoid(string sPassword)
        {
            EbicsSecurityMediumVoid aOldMedium = new EbicsSecurityMediumVoid(m_aContact);
            if (aOldMedium.Authenticate(sPassword))
            {
                m_aContact.BeginUpdate();
                _Create(sPassword);

                IEbicsSecurityMediumPrivKeys aOldPrivKeys = aOldMedium;
                foreach (var nSecurityCode in _GetSupportedSecurityCodes())
                {
                    EbicsPrivKey aPrivKey = aOldPrivKeys.GetPrivKey(m_aContact, nSecurityCode);
                    if (aPrivKey != null)
                    {
                        _StorePrivKey(aPrivKey);
                    }
                }

                aOldMedium.Release();
                aOldMedium.DeleteParameters();
                m_aContact.EndUpdate();
            }
        }

        #endregion
    }
}
