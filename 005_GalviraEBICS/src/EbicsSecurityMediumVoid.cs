using System;
using System.Collections.Generic;
using System.Reflection;
using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// EBICS void security media backend.
    /// </summary>
    /// <remarks>
    /// The void SMB stores the private keys encrypted with a password-derived key
    /// in the parameters of the EBICS contact.
    /// </remarks>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class EbicsSecurityMediumVoid : IEbicsSecurityMedium, IEbicsSecurityMediumPrivKeys
    {
        // the EBICS contact with which this security medium is associated with
        private readonly EbicsContact m_aContact;

        // currently loaded private keys
        private readonly Dictionary<EbicsSecurityCode, EbicsPrivKey> m_vPrivKeys;

        // current state of the security medium object
        private EbicsSecurityMediumState m_nState;

        // security medium ID
        private string m_sSecurityMediumID;

        // last error code of this security medium
        private EbicsSecurityMediumErrorCode m_nLastError;

        // authenticated password storing encryption key (PK) for 32-byte AES block cipher
        private byte[] m_vbPassKey;

        // minimum password length in bytes
        private const int PASSWORDMINLENGTH = 0;

        // maximum password length in bytes
        private const int PASSWORDMAXLENGTH = 256;

        // length of the random salt in front of the password-verifying hash; a hash no longer than
        // that (20 bytes, RIPEMD-160) is of the older form, made with the fixed salt
        private const int SALTLENGTH = 32;

        // iterations of PBKDF2 (HMAC-SHA-256) that derive the encryption key from password and salt
        private const int ITERATIONS = 100000;

        // parameter name for the password-verifying hash value
        private const string PASSWORDVERIFYHASHNAME = "_EbicsSecurityMediumVoid_PasswordVerifyHash";

        // prefix for the parameter name for the encrypted keys
        private const string NAMEPREFIX = "_EbicsSecurityMediumVoid_";

        /// <summary>
        /// Get the class name.
        /// </summary>
        public const string CLASSNAME = "Galvira.EBICS.EbicsSecurityMediumVoid";

        /// <summary>
        /// Construct an instance of EbicsSecurityMediumVoid.
        /// </summary>
        /// <param name="aContact">The EBICS contact with which this security medium will be associated with.</param>
        public EbicsSecurityMediumVoid(EbicsContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException("aContact");

            m_aContact = aContact;

            m_vPrivKeys = new Dictionary<EbicsSecurityCode, EbicsPrivKey>();
        }

        internal void DeleteParameters()
        {
            // delete the void password hash
            m_aContact.Parameters[PASSWORDVERIFYHASHNAME] = null;

            // delete each encrypted private key parameter
            foreach (EbicsSecurityCode nCode in _GetSupportedSecurityCodes())
            {
                string sParameterName = NAMEPREFIX + EbicsSecurity.CodeToString(nCode);
                m_aContact.Parameters[sParameterName] = null;
            }
        }

        #region IEbicsSecurityMedium Members

        /// <summary>
        /// Get the SMB type.
        /// </summary>
        public EbicsSecurityMediumType SecurityMediumType
        {
            get { return EbicsSecurityMediumType.Void; }
        }

        /// <summary>
        /// Get the supported security codes.
        /// </summary>
        public EbicsSecurityCode SupportedSecurityCodes
        {
            get
            {
                return
                    // ES version A004 or earlier
                    EbicsSecurityCode.A004 | EbicsSecurityCode.X001 | EbicsSecurityCode.E001
                    // ES version A005 or later
                    | EbicsSecurityCode.A005 | EbicsSecurityCode.X002 | EbicsSecurityCode.E002
                    // ES version A006 or later
                    | EbicsSecurityCode.A006
                ;
            }
        }

        /// <summary>
        /// Get the security medium of the SMB (see EBICS spec table 9).
        /// </summary>
        public string SecurityMedium
        {
            get { return "0000"; }
        }

        /// <summary>
        /// Get the SMB state.
        /// </summary>
        public EbicsSecurityMediumState State
        {
            get { return m_nState; }
        }

        /// <summary>
        /// Get the Security Medium ID.
        /// </summary>
        public string SecurityMediumID
        {
            get { return m_sSecurityMediumID; }
        }

        /// <summary>
        /// Query the user identification information.
        /// </summary>
        public EbicsPasswordInfo GetPasswordInfo()
        {
            EbicsPasswordInfo aInfo = new EbicsPasswordInfo();
            aInfo.Heading = Txt.Get("EbicsSecurityMediumVoid_PasswordHeading");
            aInfo.Prompt = Txt.Get("EbicsSecurityMediumVoid_PasswordPrompt");
            aInfo.PasswordLabel = Txt.Get("EbicsSecurityMediumVoid_PasswordLabel");
            return aInfo;
        }

        /// <summary>
        /// Get whether the SMB supports PIN changes.
        /// </summary>
        public bool CanChangePIN
        {
            get { return true; }
        }

        /// <summary>
        /// Change the security medium PIN.
        /// </summary>
        /// <param name="sOldPassword">The old PIN.</param>
        /// <param name="sNewPassword">The new PIN.</param>
        /// <returns>True if the PIN was changed, else false.</returns>
        public bool ChangePIN(string sOldPassword, string sNewPassword)
        {
            if (sOldPassword == null || sNewPassword == null)
                throw new ArgumentNullException();
            if (m_nState != EbicsSecurityMediumState.Selected
                && m_nState != EbicsSecurityMediumState.Authenticated)
                throw new InvalidOperationException();

            if (sOldPassword.Length < PASSWORDMINLENGTH || sOldPassword.Length > PASSWORDMAXLENGTH ||
                sNewPassword.Length < PASSWORDMINLENGTH || sNewPassword.Length > PASSWORDMAXLENGTH)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.BadPIN;
                return false;
            }

            if (Authenticate(sOldPassword))
            {
                // ensure that all keys are loaded with the current key (otherwise they end
                // up encrypted with the new password)
                foreach (EbicsSecurityCode nCode in _GetSupportedSecurityCodes())
                    _GetPrivKey(nCode);

                m_aContact.Parameters[PASSWORDVERIFYHASHNAME] = _ComputePasswordVerifyHash(sNewPassword, null);
                m_vbPassKey = _DerivePassKey(sNewPassword);

                // and re-save all keys
                foreach (EbicsPrivKey aEbicsPrivKey in m_vPrivKeys.Values)
                    _SaveKey(aEbicsPrivKey);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a new security medium and select it.
        /// </summary>
        /// <param name="sSecurityMediaID">The security medium ID</param>
        /// <param name="sPassword">The PIN</param>
        /// <returns>True for success, else false</returns>
        /// <remarks>
        /// Any previously stored private keys of the contact are deleted.
        /// After Create() the SMB is in the Authenticated state.
        /// </remarks>
        public bool Create(string sSecurityMediaID, string sPassword)
        {
            if (sPassword == null)
                throw new ArgumentNullException();
            if (m_nState != EbicsSecurityMediumState.Null)
                throw new InvalidOperationException();

            m_aContact.Parameters[PASSWORDVERIFYHASHNAME] = _ComputePasswordVerifyHash(sPassword, null);
            m_vbPassKey = _DerivePassKey(sPassword);

            m_vPrivKeys.Clear();

            // batch parameter writes
            m_aContact.BeginUpdate();
            foreach (EbicsSecurityCode nCode in _GetSupportedSecurityCodes())
            {
                string sParameterName = NAMEPREFIX + EbicsSecurity.CodeToString(nCode);
                m_aContact.Parameters[sParameterName] = null;
            }
            m_aContact.EndUpdate();

            m_nState = EbicsSecurityMediumState.Authenticated;
            m_sSecurityMediumID = sSecurityMediaID;

            return true;
        }

        /// <summary>
        /// Select a security medium.
        /// </summary>
        /// <param name="sSecurityMediaID">The security medium ID.</param>
        /// <returns>True for success, else false.</returns>
        /// <remarks>
        /// After a successful Select() the SMB is in the Selected state.
        /// </remarks>
        public bool Select(string sSecurityMediaID)
        {
            // the contact is passed in the constructor
            // the void security medium does not need initialisation

            m_nState = EbicsSecurityMediumState.Selected;
            m_sSecurityMediumID = sSecurityMediaID;
            Authenticate(string.Empty);
            m_nLastError = EbicsSecurityMediumErrorCode.Success;

            return true;
        }

        /// <summary>
        /// Authenticate to the security medium with the specified PIN.
        /// </summary>
        /// <param name="sPassword">The PIN.</param>
        /// <returns>True for success, else false.</returns>
        /// <remarks>
        /// The application should call GetPasswordInfo() to determine
        /// if and how to query the PIN from the user and which User IDs
        /// are available using this SMB. The user with the selected User
        /// ID must enter the specified PIN to retrieve a signing key.
        /// After Authenticate() the SMB is in the Authenticated state.
        /// </remarks>
        public bool Authenticate(string sPassword)
        {
            if (sPassword == null)
                throw new ArgumentNullException();

            if (sPassword.Length < PASSWORDMINLENGTH || sPassword.Length > PASSWORDMAXLENGTH)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.BadPIN;
                return false;
            }

            string sPasswordVerifyHash = (string)m_aContact.Parameters[PASSWORDVERIFYHASHNAME];
            if (sPasswordVerifyHash == null)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.BadSecurityMedia;
                return false;
            }
            string sPasswordHash = _ComputePasswordVerifyHash(sPassword, sPasswordVerifyHash);
            if (sPasswordVerifyHash != sPasswordHash)
            {
                m_nLastError = EbicsSecurityMediumErrorCode.WrongPIN;
                return false;
            }

            m_vbPassKey = _DerivePassKey(sPassword);

            m_nState = EbicsSecurityMediumState.Authenticated;
            return true;
        }

        /// <summary>
        /// Release the security medium.
        /// </summary>
        public void Release()
        {
            m_nState = EbicsSecurityMediumState.Null;
            m_sSecurityMediumID = null;
            m_nLastError = EbicsSecurityMediumErrorCode.NoSecurityMedia;
            m_vbPassKey = null;
            m_vPrivKeys.Clear();
        }

        /// <summary>
        /// Get the last error code returned from this SMB.
        /// </summary>
        public EbicsSecurityMediumErrorCode LastError
        {
            get { return m_nLastError; }
        }

        /// <summary>
        /// Get the security operations object.
        /// </summary>
        /// <param name="aContact">The EBICS contact.</param>
        /// <param name="nCode">The security code.</param>
        /// <returns>The security operations object.</returns>
        /// <remarks>
        /// This method can only be called when the SMB is authenticated.
        /// </remarks>
        public IEbicsSecurityOperations GetSecurityOperations(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            if (State != EbicsSecurityMediumState.Authenticated)
                throw new InvalidOperationException();

            EbicsPrivKey aPrivKey = ((IEbicsSecurityMediumPrivKeys)this).GetPrivKey(aContact, nCode);
            if (aPrivKey == null)
                return null;

            return new EbicsSecurityOperations(aPrivKey);
        }

        private IEnumerable<EbicsSecurityCode> _GetSupportedSecurityCodes()
        {
            return SupportedSecurityCodes.GetSecurityCodes();
        }

        #endregion

        #region IEbicsSecurityMediumPrivKeys Members

        void IEbicsSecurityMediumPrivKeys.StorePrivKey(EbicsContact aContact, EbicsPrivKey aPrivKey)
        {
            // in the Void SMB the contact is always the same as in the constructor
            if (aPrivKey == null)
                throw new ArgumentNullException();
            if (m_nState != EbicsSecurityMediumState.Authenticated)
                throw new InvalidOperationException();

            _StorePrivKey(aPrivKey);
        }

        EbicsPrivKey IEbicsSecurityMediumPrivKeys.GetPrivKey(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            // in the Void SMB the contact is always the same as in the constructor
            if (m_nState != EbicsSecurityMediumState.Authenticated)
                throw new InvalidOperationException();

            return _GetPrivKey(nCode);
        }

        void IEbicsSecurityMediumPrivKeys.DeletePrivKey(EbicsContact aContact, EbicsSecurityCode nCode)
        {
            _DeleteKey(nCode);
        }

        #endregion

        #region Private Methods

        private void _StorePrivKey(EbicsPrivKey aPrivKey)
        {
            m_vPrivKeys[aPrivKey.SecurityCode] = aPrivKey;
            _SaveKey(aPrivKey);
        }

        private EbicsPrivKey _GetPrivKey(EbicsSecurityCode nCode)
        {
            if (!m_vPrivKeys.TryGetValue(nCode, out EbicsPrivKey aPrivKey))
            {
                aPrivKey = _LoadKey(nCode);
                if (aPrivKey != null)
                    m_vPrivKeys[nCode] = aPrivKey;
            }
            return aPrivKey;
        }

        private void _SaveKey(EbicsPrivKey aPrivKey)
        {
            // serialise, encrypt, encode and store the key
            EbicsSecurityCode nSecurityCode = aPrivKey.SecurityCode;
            string sParameterName = NAMEPREFIX + EbicsSecurity.CodeToString(nSecurityCode);
            EbicsDataBuffer aKeyData = aPrivKey.ExportKeyBlob();
            byte[] vbKeyData = _PassKeyEncryptDecrypt(aKeyData.ToArray(), true);
            string s64 = Convert.ToBase64String(vbKeyData, 0, vbKeyData.Length);
            m_aContact.Parameters[sParameterName] = s64;
        }

        private EbicsPrivKey _LoadKey(EbicsSecurityCode nCode)
        {
            // load, decode, decrypt and deserialise the key
            string sParameterName = NAMEPREFIX + EbicsSecurity.CodeToString(nCode);
            string s64 = (string)m_aContact.Parameters[sParameterName];
            if (s64 == null)
                return null;

            byte[] vbKeyData = Convert.FromBase64String(s64);
            return EbicsPrivKey.ImportKeyBlob(new EbicsDataBuffer(_PassKeyEncryptDecrypt(vbKeyData, false)));
        }

        private void _DeleteKey(EbicsSecurityCode nCode)
        {
            m_vPrivKeys.Remove(nCode);

            string sParameterName = NAMEPREFIX + EbicsSecurity.CodeToString(nCode);
            m_aContact.Parameters[sParameterName] = null;
        }

        // compute password verifying hash for storing in the contact: a salt (that of sStoredHash, or a
        // new one) followed by the SHA-256 of the key derived with it; a stored hash of the older form
        // is computed in that form
        private static string _ComputePasswordVerifyHash(string sPassword, string sStoredHash)
        {
            byte[] vbSalt = _GetSalt(sStoredHash);
            if (vbSalt != null)
            {
                byte[] vbKeyHash = new CrySHA256().Hash(_DeriveSaltedKey(sPassword, vbSalt));
                byte[] vbSaltedHash = new byte[SALTLENGTH + vbKeyHash.Length];
                Buffer.BlockCopy(vbSalt, 0, vbSaltedHash, 0, SALTLENGTH);
                Buffer.BlockCopy(vbKeyHash, 0, vbSaltedHash, SALTLENGTH, vbKeyHash.Length);
                return Convert.ToBase64String(vbSaltedHash, 0, vbSaltedHash.Length);
            }

            // older form: placeholder for the 32-byte salt
            byte[] vbConstSalt = new byte[32];

            byte[] vbHash = _ComputeHash(sPassword, vbConstSalt);
            return Convert.ToBase64String(vbHash, 0, vbHash.Length);
        }

        // derive 32-byte AES encryption key to encrypt decrypt EBICS private keys
        private byte[] _DerivePassKey(string sPassword)
        {
            byte[] vbStoredSalt = _GetSalt((string)m_aContact.Parameters[PASSWORDVERIFYHASHNAME]);
            if (vbStoredSalt != null)
                return _DeriveSaltedKey(sPassword, vbStoredSalt);

            // older form: placeholder for the 32-byte salt
            byte[] vbSalt = new byte[32];

            byte[] vbHash = _ComputeHash(sPassword, vbSalt);
            byte[] vbKey = new byte[32];
            byte bXorReg = 0;
            int nCount = vbHash.Length;
            for (int i = 0; i < 32; i++)
            {
                bXorReg ^= vbHash[i % nCount];
                vbKey[i] = bXorReg;
            }

            return vbKey;
        }

        // the salt in front of a stored password-verifying hash, a new random one where there is no
        // hash (null), or null for a hash of the older form
        private static byte[] _GetSalt(string sStoredHash)
        {
            if (sStoredHash == null)
                return CryRandom.GetRandomBytes(SALTLENGTH);
            byte[] vbStoredHash = Convert.FromBase64String(sStoredHash);
            if (vbStoredHash.Length <= SALTLENGTH)
                return null;
            byte[] vbSalt = new byte[SALTLENGTH];
            Buffer.BlockCopy(vbStoredHash, 0, vbSalt, 0, SALTLENGTH);
            return vbSalt;
        }

        // derive the 32-byte AES key from password and salt (PBKDF2 with HMAC-SHA-256)
        private static byte[] _DeriveSaltedKey(string sPassword, byte[] vbSalt)
        {
            CryPasswordPKCS aPDF = new CryPasswordPKCS();
            aPDF.PasswordEncoding = System.Text.Encoding.Unicode;
            return aPDF.DeriveKey(sPassword, vbSalt, ITERATIONS, CryDigestAlgorithm.SHA256, 32);
        }

        private static byte[] _ComputeHash(string sPassword, byte[] vbSalt)
        {
            byte[] vbData = System.Text.Encoding.Unicode.GetBytes(sPassword);

            CryDigest aDigest = (CryDigest)new CryRipeMD160();
            aDigest.HashCore(vbSalt);
            aDigest.HashCore(vbData);
            return aDigest.HashFinal();
        }

        // password-based encryption and decryption depending on fEncrypt
        private byte[] _PassKeyEncryptDecrypt(byte[] vbData, bool fEncrypt)
        {
            CryAES aAES = new CryAES(32);
            aAES.Initialize(m_vbPassKey, fEncrypt);
            byte[] vbCrypt = new byte[vbData.Length];
            for (int i = 0; i < vbData.Length; i += aAES.BlockSize)
                aAES.CryptBlock(vbData, i, vbCrypt, i);
            return vbCrypt;
        }

        #endregion

    }
}
