/*
 * Reads, verifies and writes password-protected key files made of a sequence of TLV records: a
 * head with format, salt and iteration count, then user blocks holding user data and keys, then
 * bank keys, a date and a closing MAC. Load reads the records but parses only the head.
 * Authenticate must follow with the password: it checks the HMAC over all non-MAC records and only
 * then parses user and bank keys. Create or ChangePassword set a fresh random salt, and Save
 * rebuilds the records from the in-memory collections and appends a new MAC. The MAC key and the
 * Triple-DES key used by Encrypt and Decrypt both come from one password-based derivation over the
 * current password, salt and iteration count.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Galvira.Crypto
{
    /// <summary>
    /// Represents an HBCI or FinTS key file.
    /// </summary>
    public class CryKeyFile
    {
        // Constants

        private const int	DEFAULT_ITERATION_COUNT = 10000; // number of HMAC-SHA1 iterations

        // - TLV tags

        internal const string	TAG_HEAD_HBCI   = "VN";   // RDH keys file type
        internal const string	TAG_HEAD_EBICS  = "EX";   // EBICS keys file type
        internal const string	TAG_HEAD_SUB    = "SB";   // Galvira keys file type
        /// <summary>
        /// A user block nests one KD record followed by any number of SE records, as built by Save
        /// and read back by _ParseUserDataTLV.
        /// </summary>
        internal const string	TAG_USER	= "KV";   // user block
        internal const string	TAG_USER_DATA	= "KD";   // user data within user block
        internal const string	TAG_USER_KEY	= "SE";   // user key within user block
        internal const string	TAG_BANKKEY	= "ÖS";   // bank key
        internal const string	TAG_DATE	= "RD";   // date
        /// <summary>
        /// Must be the last record of a file; Authenticate checks that, and _ComputeMAC leaves
        /// records with this tag out of the hash.
        /// </summary>
        internal const string	TAG_MAC		= "DM";   // MAC

        // Members

        private CryKeyFileFormat	m_nFormat;              // keys-file format / profile type
        private byte[]			m_vbSalt;               // PDF salt
        private int			m_nIterationCount;      // PDF iteration count
        /// <summary>
        /// Non-null only between Load and a successful Authenticate, which consumes the list and
        /// then sets it to null.
        /// </summary>
        private List<CryKeyFileTLV>	m_vTLVs;	        // loaded file
        /// <summary>
        /// Null after Load until Authenticate verifies the MAC; Save, Encrypt and Decrypt depend on
        /// it being set.
        /// </summary>
        private string			m_sPassword;            // used user password
        private CryKeyFileUserDatas	m_vUserDatas;           // user datas contained
        private CryKeyFileKeyInfos	m_vBankKeys;            // bank keys contained
        /// <summary>
        /// Load sets it from the head for RDH10 and to 0 for every other format; Create uses 10 for
        /// RDH10 and 0 otherwise.
        /// </summary>
        private int                     m_nProfileVersion = 10; // specified or loaded profile version

        /// <summary>
        /// Creates a new instance of the <see cref="CryKeyFile"/> class.
        /// </summary>
        public CryKeyFile()
        {
            // Initialize 

            m_vUserDatas = new CryKeyFileUserDatas();
            m_vBankKeys = new CryKeyFileKeyInfos();
        }

        /// <summary>
        /// Gets or sets the file format.
        /// </summary>
        /// <value>The file format.</value>
        public CryKeyFileFormat Format
        {
            get {	return m_nFormat;  }
            set {	m_nFormat = value;  }
        }

        /// <summary>
        /// Gets or sets the profile version.
        /// </summary>
        /// <value>The profile version.</value>
        public int ProfileVersion
        {
            get {   return m_nProfileVersion;   }
            set {   m_nProfileVersion = value;  }
        }

        /// <summary>
        /// Gets the user datas.
        /// </summary>
        public CryKeyFileUserDatas UserDatas  { get {	return m_vUserDatas;  }  }

        /// <summary>
        /// Gets the bank keys contained.
        /// </summary>
        public CryKeyFileKeyInfos BankKeys   { get {	return m_vBankKeys;  }  }

        /// <summary>
        /// Loads an existing key file. The file is not authenticated yet.
        /// </summary>
        /// <param name="sFilename">The filename.</param>
        public CryKeyFileResult Load(string sFilename)
        {
            if (sFilename == null)
            {	throw new ArgumentNullException();  }
            if (sFilename.Length == 0)
            {	throw new ArgumentException();  }

            // Clears any previous format, salt, password and collections, so after Load alone no
            // password is set and Save throws until Authenticate succeeds.
            Dispose();

            List<CryKeyFileTLV> vTLVs = new List<CryKeyFileTLV>();

            using (FileStream aInput = File.OpenRead(sFilename))
            {
                // Records are read until CryKeyFileTLV.Read returns null at the end of the stream.
                while (true) 
                {
                    CryKeyFileTLV aTLV = CryKeyFileTLV.Read(aInput);
                    if (aTLV == null) {	break;  }  // EOF
                    vTLVs.Add(aTLV);
                }
            }

            // At least a head and a closing MAC record are needed.
            if (vTLVs.Count < 2)
            {	return CryKeyFileResult.ErrorBrokenKeyFile;  }

            CryKeyFileFormat nFormat = CryKeyFileFormat.Null;
            int nProfileVersion = 0;
            byte[] vbSalt;
            int nIterationCount;

            // VN - head

            CryKeyFileTLV tlvHead = vTLVs[0];

            // The first int is the head version, except for RDH10 where it is the profile version;
            // a head starting 10, 1 yields RDH10 with profile version 10, while a head starting 1
            // yields RDH2.
            int nHeadVersion = tlvHead.ExtractInt();
            switch (tlvHead.Tag)
            {
                case TAG_HEAD_HBCI:

                    if (nHeadVersion == 1)
                    {
                        nFormat = CryKeyFileFormat.RDH2;
                    }
                    else
                    {
                        nFormat = CryKeyFileFormat.RDH10;
                        nProfileVersion = nHeadVersion;
                        nHeadVersion = tlvHead.ExtractInt();
                        // For RDH10 the second int must be 1, otherwise the file is rejected.
                        if (nHeadVersion != 1)
                        {   return CryKeyFileResult.ErrorNotSupported;  }
                    }
                    break;

                case TAG_HEAD_EBICS:

                    nFormat = CryKeyFileFormat.EBICS;

                    if (nHeadVersion != 1)
                    {   return CryKeyFileResult.ErrorNotSupported;  }
                    break;

                case TAG_HEAD_SUB:

                    nFormat = CryKeyFileFormat.GALVIRA;
                    break;

                default:

                    return CryKeyFileResult.ErrorNotSupported;
            }

            // Salt and iteration count follow the version ints, in the same order Save writes
            // them; fields are assigned only after the whole head is parsed, so an unsupported
            // head leaves the instance in its cleared state.
            vbSalt = tlvHead.ExtractBlock(20);
            nIterationCount = tlvHead.ExtractLong();

            // Success

            m_nFormat = nFormat;
            m_nProfileVersion = nProfileVersion;
            m_vbSalt = vbSalt;
            m_nIterationCount = nIterationCount;

            // Kept for Authenticate; the user and bank records are not parsed until the MAC has
            // been verified.
            m_vTLVs = vTLVs;

            return (CryKeyFileResult.OK);
        }

        /// <summary>
        /// Creates a new empty key file.
        /// </summary>
        /// <param name="nFormat">The key file format to create.</param>
        /// <param name="sPassword">The user password to (later) protect the key file with.</param>

        public void Create(CryKeyFileFormat nFormat, string sPassword)
        {
            Dispose();

            m_nFormat = nFormat;
            m_nProfileVersion = nFormat == CryKeyFileFormat.RDH10 ? 10 : 0;
            // Each new file gets a fresh 20-byte salt, so the same password yields a different
            // derived key each time.
            m_vbSalt = CryRandom.GetRandomBytes(20);
            m_nIterationCount = DEFAULT_ITERATION_COUNT;
            m_sPassword = sPassword;
        }

        /// <summary>
        /// Authenticates a newly loaded key file with the specified user password.
        /// This operation must be done after Load().
        /// </summary>
        /// <param name="sPassword">The user password the file is protected with.</param>
        public CryKeyFileResult Authenticate(string sPassword)
        {
            if (sPassword == null)
            {	throw new ArgumentNullException();  }

            // Throws unless Load has supplied records that have not yet been authenticated.
            if (m_vTLVs == null)
            {	throw new InvalidOperationException();  }

            m_vUserDatas.Clear();
            m_vBankKeys.Clear();

            // Read file completely

            foreach (CryKeyFileTLV aTLV2 in m_vTLVs)
            {
                // Every record is re-read before the MAC check and parsing extract from it,
                // including the head, whose fields Load already extracted.
                aTLV2.ReRead();
            }

            // Verify checksum

            CryKeyFileTLV tlvMac = m_vTLVs[m_vTLVs.Count - 1];
            // The MAC record must be last, and its whole value is taken as the stored MAC.
            if (tlvMac.Tag != TAG_MAC)
            {	return CryKeyFileResult.ErrorBrokenKeyFile;  }
            byte[] vbFileMAC = tlvMac.ExtractBlock(tlvMac.Length);

            // The HMAC covers all records except the MAC one; a mismatch from either a wrong
            // password or altered content is reported as ErrorWrongPassword.
            byte[] vbMAC = _ComputeMAC(sPassword, m_vTLVs);
            if (!CryUtil.CompareBytes(vbFileMAC, vbMAC))
            {	return CryKeyFileResult.ErrorWrongPassword;  }

            // Set before parsing because user key parsing receives this instance, and Decrypt
            // derives its key from m_sPassword.
            m_sPassword = sPassword;

            // Parse content
            
            foreach (CryKeyFileTLV aTLV in m_vTLVs)
            {
                // Head, date and unknown tags are ignored here; a bank key that parses to null is
                // skipped.
                switch (aTLV.Tag)
                {
                    case TAG_USER:
                        CryKeyFileUserData aUserData = _ParseUserDataTLV(aTLV);
                        m_vUserDatas.Add(aUserData);
                        break;

                    case TAG_BANKKEY:
                        CryKeyFileKeyInfo aBankKey = CryKeyFileKeyInfo.ParseBankKeyTLV(this, aTLV);
                        if (aBankKey != null)
                        {   m_vBankKeys.Add(aBankKey);  }
                        break;
                }
            }

            // Dropping the records makes a second Authenticate throw InvalidOperationException
            // until the next Load; after a failed check they remain, so another password can be
            // tried.
            m_vTLVs = null;
            return (CryKeyFileResult.OK);
        }

        /// <summary>
        /// Changes the current password.
        /// </summary>
        /// <param name="sNewPassword">Nonnull new password.</param>

        public void ChangePassword(string sNewPassword)
        {
            if (sNewPassword == null)
            {	throw new ArgumentNullException();  }

            // A new salt and the default count replace the loaded ones; nothing is re-encrypted
            // here, and the next Save derives its MAC and encryption keys from these values.
            m_vbSalt = CryRandom.GetRandomBytes(20);
            m_nIterationCount = DEFAULT_ITERATION_COUNT;
            m_sPassword = sNewPassword;
        }

        /// <summary>
        /// Stores the key data within a file.
        /// </summary>
        /// <param name="sFilename">Name of the file.</param>
        public void Save(string sFilename)
        {
            if (sFilename == null)
            {	throw new ArgumentNullException();  }
            if (sFilename.Length == 0)
            {	throw new ArgumentException();  }

            // Requires Create or a successful Authenticate; after Load alone the salt is set but
            // the password is still null.
            if (m_vbSalt == null || m_sPassword == null)
            {	throw new InvalidOperationException();  }

            // Create file data

            List<CryKeyFileTLV> vTLVs = new List<CryKeyFileTLV>();

            // Add head structure

            string sHeadTag;
            switch (m_nFormat)
            {
                case CryKeyFileFormat.RDH2:
                case CryKeyFileFormat.RDH10:   sHeadTag = TAG_HEAD_HBCI;   break;
                case CryKeyFileFormat.EBICS:   sHeadTag = TAG_HEAD_EBICS;  break;
                case CryKeyFileFormat.GALVIRA: sHeadTag = TAG_HEAD_SUB;  break;
                default: throw new InvalidOperationException();
            }

            // The head is written in the layout Load expects: version ints, then the 20-byte salt,
            // then the iteration count.
            CryKeyFileTLV tlvHead = new CryKeyFileTLV(sHeadTag, 28);
            switch (m_nFormat)
            {
                case CryKeyFileFormat.RDH2:
                    tlvHead.AppendInt(1);
                    break;
                case CryKeyFileFormat.RDH10:
                    // RDH10 writes the profile version first and 1 second; Load tells this apart
                    // from RDH2, whose only version int is 1.
                    tlvHead.AppendInt(m_nProfileVersion);
                    tlvHead.AppendInt(1);
                    break;
                case CryKeyFileFormat.EBICS:
                    tlvHead.AppendInt(1);
                    break;
                case CryKeyFileFormat.GALVIRA:
                    tlvHead.AppendInt(1);
                    break;
                default: throw new NotSupportedException();
            }
            tlvHead.AppendBlock(m_vbSalt, -1);
            tlvHead.AppendLong(m_nIterationCount);
            vTLVs.Add(tlvHead);

            // Add user datas

            foreach (CryKeyFileUserData aUserData in m_vUserDatas)
            {
                // Each user record nests its KD record first and then one SE record per user key,
                // the order _ParseUserDataTLV requires.
                CryKeyFileTLV tlvUser = new CryKeyFileTLV(TAG_USER, DEFAULT_ITERATION_COUNT);

                // - Add user data structure

                CryKeyFileTLV tlvUserData = aUserData.CreateTLV(m_nFormat);
                tlvUser.AppendTLV(tlvUserData);

                // - Add user keys of this user

                foreach (CryKeyFileKeyInfo aUserKey in aUserData.UserKeys)
                {
                    CryKeyFileTLV tlvUserKey = aUserKey.CreateUserKeyTLV(this);
                    tlvUser.AppendTLV(tlvUserKey);
                }

                // - Add entire user structure to file

                vTLVs.Add(tlvUser);
            }

            // Add bank keys

            foreach (CryKeyFileKeyInfo aBankKey in m_vBankKeys)
            {
                CryKeyFileTLV tlvBankKey = aBankKey.CreateBankKeyTLV(this);
                vTLVs.Add(tlvBankKey);
            }

            // Add date field

            CryKeyFileTLV tlvDate = new CryKeyFileTLV(TAG_DATE, 14);
            // Local time as a 14-character stamp; it is included in the MAC like every other
            // non-MAC record.
            tlvDate.AppendString(DateTime.Now.ToString("yyyyMMddHHmmss"), 14);
            vTLVs.Add(tlvDate);

            // Add closing MAC

            CryKeyFileTLV tlvMac = new CryKeyFileTLV(TAG_MAC, 14);
            // The MAC is computed over the records collected so far, before the MAC record itself
            // is appended, so it covers head, users, bank keys and date in that order.
            tlvMac.AppendBlock(_ComputeMAC(m_sPassword, vTLVs), -1);
            vTLVs.Add(tlvMac);

            // Write entire file

            using (FileStream aOutput = File.Create(sFilename))
            {
                // File.Create truncates an existing file; records are written in list order,
                // matching how Load reads them back.
                foreach (CryKeyFileTLV aTLV in vTLVs)
                {
                    aTLV.Write(aOutput);
                }
            }
        }

        /// <summary>
        /// Resets the key file data.
        /// </summary>
        public void Dispose()
        {
            // The collections are cleared in place, so the objects returned by UserDatas and
            // BankKeys stay the same but become empty.
            m_nFormat = CryKeyFileFormat.Null;
            m_vbSalt = null;
            m_nIterationCount = DEFAULT_ITERATION_COUNT;
            m_sPassword = null;
            m_vUserDatas.Clear();
            m_vBankKeys.Clear();
        }

        internal byte[] Encrypt(byte[] vbInput, int nOffset, int nLength)
        {
            // Pad length to 64 bits

            int nPaddedLen = (nLength + 8) & ~7;
            // The padded length is the next multiple of 8 strictly above nLength, so 1 to 8 pad
            // bytes are always added: 13 bytes become 16, and 16 become 24.
            byte[] vb = new byte[nPaddedLen];
            Buffer.BlockCopy(vbInput, nOffset, vb, 0, nLength);

            // Each pad byte holds the pad count, for example three bytes of 3 for 13 input bytes,
            // which Decrypt reads back from the last byte.
            byte nPadBytes = (byte)(nPaddedLen - nLength);

            for (int i = nLength; i < nPaddedLen; i++)
            {	vb[i] = nPadBytes;  }

            // Encrypt data

            byte[] vbKey = _DeriveKey(m_sPassword, 24);

            // The 24-byte key is the first 24 bytes of the password derivation, using the current
            // password, salt and iteration count.
            CryTrippleDES cudesEngine = new CryTrippleDES(24);
            cudesEngine.Initialize(vbKey, true);

            // Each 8-byte block is processed in place on its own; this loop applies no chaining
            // between blocks.
            for (int i = 0; i < nPaddedLen; i += 8)
            {
                cudesEngine.CryptBlock(vb, i, vb, i);
            }

            // Done

            return (vb);
        }

        /// <summary>
        /// nLength must be a multiple of 8 for every block to be complete; blocks are decrypted
        /// separately with the same derived key as Encrypt.
        /// </summary>
        internal byte[] Decrypt(byte[] vbInput, int nOffset, int nLength, bool fRemovePadding = false)
        {
            // Decrypt data

            byte[] vbKey = _DeriveKey(m_sPassword, 24);

            CryTrippleDES cudesEngine = new CryTrippleDES(24);
            cudesEngine.Initialize(vbKey, false);

            byte[] vb = new byte[nLength];

            for (int i = 0; i < nLength; i += 8)
            {
                cudesEngine.CryptBlock(vbInput, nOffset + i, vb, i);
            }

            // Remove padding added by Encrypt()

            if (!fRemovePadding)
            {   return (vb);    }

            // The last byte is the pad count written by Encrypt, so 16 bytes ending in 3 give 13
            // bytes of data.
            int nRealLength = nLength - vb[nLength - 1];
            byte[] vb2 = new byte[nRealLength];

            Buffer.BlockCopy(vb, 0, vb2, 0, nRealLength);
            return (vb2);
        }

        private CryKeyFileUserData _ParseUserDataTLV(CryKeyFileTLV aTLV)
        {
            // The first nested record must be KD, otherwise the block yields null.
            CryKeyFileTLV tlvUserData = aTLV.ExtractTLV();
            if (tlvUserData == null || tlvUserData.Tag != TAG_USER_DATA)
            {	return null;  }

            CryKeyFileUserData aUserData = CryKeyFileUserData.ParseTLV(tlvUserData, m_nFormat);

            while (true)
            {
                // The remaining nested records are read until ExtractTLV returns null; only SE
                // records become user keys, and others are skipped.
                CryKeyFileTLV tlvUserKey = aTLV.ExtractTLV();
                if (tlvUserKey == null) {	break;  }

                if (tlvUserKey.Tag == TAG_USER_KEY)
                {
                    // Decrypt key block

                    CryKeyFileKeyInfo aUserKey = CryKeyFileKeyInfo.ParseUserKeyTLV(this, tlvUserKey);
                    aUserData.UserKeys.Add(aUserKey);
                }
            }

            return (aUserData);
        }

        /// <summary>
        /// Always derives 32 bytes and keeps the first nLen, so nLen must be at most 32; the
        /// 20-byte MAC key and the 24-byte Triple-DES key are prefixes of the same output.
        /// </summary>
        private byte[] _DeriveKey(string sPassword, int nLen)
        {
            // Derive 256-bit key

            CryDigestAlgorithm nDigest = m_nFormat == CryKeyFileFormat.RDH10 ? CryDigestAlgorithm.SHA256 : CryDigestAlgorithm.SHA1;

            // RDH10 derives with SHA-256, all other formats with SHA-1.
            CryPasswordPKCS aPDF = new CryPasswordPKCS();
            byte[] vbKey = aPDF.DeriveKey(sPassword, m_vbSalt, m_nIterationCount, nDigest, 32);

            // Truncate key

            byte[] vbTruncatedKey = new byte[nLen];
            Buffer.BlockCopy(vbKey, 0, vbTruncatedKey, 0, nLen);

            return (vbTruncatedKey);
        }

        /// <summary>
        /// Uses HMAC-SHA256 with a 32-byte key for RDH10 and HMAC-SHA1 with a 20-byte key
        /// otherwise, giving 32 or 20 bytes of MAC.
        /// </summary>
        private byte[] _ComputeMAC(string sPassword, IEnumerable<CryKeyFileTLV> vTLVs)
        {
            // Derive MAC key

            bool fVersion2 = (m_nFormat == CryKeyFileFormat.RDH10);
            int nOutLen = fVersion2 ? 32 : 20;

            byte[] vbKey = _DeriveKey(sPassword, nOutLen);

            // HMAC-Sha1/256 over the file's parts

            CryHMAC aHMAC = new CryHMAC(fVersion2 ? CryDigestAlgorithm.SHA256 : CryDigestAlgorithm.SHA1);
            aHMAC.Initialize(vbKey);

            foreach (CryKeyFileTLV aTLV in vTLVs)
            {
                // MAC records are skipped so the same method serves Authenticate, whose list ends
                // with the stored MAC, and Save, whose list does not yet have one.
                if (aTLV.Tag != TAG_MAC)
                {	aTLV.Hash(aHMAC);  }
            }

            return (aHMAC.HashFinal());
        }
    }
}
