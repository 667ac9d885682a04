/*
 * Drives a FinTS security medium on a chip card through the FinSecurityMediaSmartCard base class.
 * It selects the card application, verifies the cardholder PIN and a second card PIN (PIN.EG), and
 * reads and writes per-bank contact records, key status entries and public keys held in card
 * files. A contact index n maps to EF.BNK record n + 1 and to key IDs from _GetKID. Those key IDs
 * locate 8-byte entries in EF.Key_Log and 121-byte entries in the IPF. BNK records, the EF.KD-ID
 * content and the IPF key-ID map are cached in fields, and OnReleaseCard clears them all together.
 * Contact and key writes call _EnsurePINEG first, and IPF lookups only find entries after
 * OnVerifyPinOK has read the key count.
 */
using System;
using System.Text;
using Galvira.SmartCard;


namespace Galvira.FinTS
{

  #region FinSecurityMediaGDM

  /// <summary>
  /// Implements the FinTS 4.1 SmartCard driver for the "Geldkarte 
  /// Deutschland mit Chipinhalt" (GDM)
  /// </summary>
  public class FinSecurityMediaGDM : FinSecurityMediaSmartCard
  {
    /// <summary>
    /// Application identifier held as hex text. OnSelectCard converts it with CardHex.ToByteArray
    /// for the SELECT, and RegisterSmartCardApps registers the driver under it.
    /// </summary>
    private const string APPID_GDM = "D27600007448420110";
    /// <summary>
    /// Contact count assumed before the card's IPF key count is known. It is also the fixed size of
    /// the BNK cache, so _ReadBnk and _WriteBnk accept record numbers 1 to 5 only.
    /// </summary>
    private const int MAXCONTACTCAPACITY = 5;
    private const int FID_EF_GDO = 0x2F02;
    private const byte SFI_EF_GDO = 0x01;
    private const int FID_EF_PROD = 0x2F03;
    private const byte SFI_EF_PROD = 0x03;
    private const int FID_EF_SEQ = 0xA601;
    private const int FID_EF_KEY_LOG = 0xA602;
    private const int FID_EF_BNK = 0xA603;
    private const int FID_EF_KD_ID = 0xA604;
    private const int FID_EF_ICC_INFO = 0xA606;
    private const int FID_IPF = 0xB300;
    /// <summary>
    /// Byte layout of one EF.BNK record. Each offset is the previous offset plus its length:
    /// country code 0..2, bank code 3..32, user ID 33..62, one comm-service byte at 63, and so on
    /// up to the customer system ID at 124..153, giving 154 bytes.
    /// </summary>
    private const int BNK_COUNTRYCODE_OFFSET = 0;
    private const int BNK_COUNTRYCODE_LENGTH = 3;
    private const int BNK_BANKCODE_OFFSET = 3;
    private const int BNK_BANKCODE_LENGTH = 30;
    private const int BNK_USERID_OFFSET = 33;
    private const int BNK_USERID_LENGTH = 30;
    private const int BNK_COMMSERVICE_OFFSET = 63;
    private const int BNK_COMMSERVICE_LENGTH = 1;
    private const int BNK_COMMADDRESS_OFFSET = 64;
    private const int BNK_COMMADDRESS_LENGTH = 28;
    private const int BNK_COMMSUFFIX_OFFSET = 92;
    private const int BNK_COMMSUFFIX_LENGTH = 2;
    private const int BNK_BANKUSERID_OFFSET = 94;
    private const int BNK_BANKUSERID_LENGTH = 30;
    private const int BNK_CUSTSYSID_OFFSET = 124;
    private const int BNK_CUSTSYSID_LENGTH = 30;
    private const int BNK_MAXLENGTH = 154;

    /// <summary>
    /// Usable contact slots. The constructor and OnReleaseCard set it to 5, and OnVerifyPinOK
    /// recomputes it from the IPF key count. It also sets how many EF.KD-ID header bytes are read
    /// and where the 0x8E/0x8F Key_Log entries lie.
    /// </summary>
    private int m_nContactCapacity;
    // Cache for 5 BNK entries. Entries with null values are not in the cache yet.
    private byte[][] m_vvbBnkCache;
    // Contents of the EF.KD-ID file, read on first access.
    private byte[] m_vbKdId;
    // Cache for the KIDs of the IPF entries. Filled while searching for a key
    // entry in the IPF.
    private byte[] m_vIPFMap;
    // Number of key entries in the IPF, read after successful PIN verification.
    private byte m_nKeyCount;
    // Indicates whether the PIN.EG has already been successfully applied
    private bool m_fPinEG;


    /// <summary>
    /// Registers all card applications provided with this library.
    /// </summary>
    internal static void RegisterSmartCardApps()
    {
      // Txt.Get returns the resource key itself when no text resource holds it, so registration
      // still succeeds without localized texts.
      FinSecurityMediaSmartCardFactory.RegisterSmartCardApp(
        new FinSecurityMediaSmartCardApp(
          APPID_GDM,
          Txt.Get("FinSecurityMediaGDM_Name"),
          Txt.Get("FinSecurityMediaGDM_Desc"),
          null,
          typeof(FinSecurityMediaGDM).FullName));
    }


    /// <summary>
    /// Constructs a new instance of the SmartCard driver for the GDM
    /// </summary>
    public FinSecurityMediaGDM()
    {
      m_nContactCapacity = MAXCONTACTCAPACITY;
      // Five null slots; a null slot tells _ReadBnk to fetch that record from the card on first
      // use.
      m_vvbBnkCache = (byte[][])Array.CreateInstance(typeof(byte[]), MAXCONTACTCAPACITY);
    }


    #region FinSecurityMediaSmartCard implementation

    protected override int OnGetContactCapacity()
    {
      return m_nContactCapacity;
    }


    protected override FinSecurityMediaCaps OnGetCapabilities()
    {
      // Only contacts and bank keys are advertised; passphrase handling is limited to the
      // 8-character, flag-free settings below.
      return (FinSecurityMediaCaps.CanStoreContact | 
        FinSecurityMediaCaps.CanStoreBankKeys);
    }


    protected override int OnGetPassphraseMaxLength()
    {
      // Matches the 8-byte PIN areas in _GetPinControl, _GetModifyPinControl and the padding in
      // OnInitPin.
      return 8;
    }


    protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags()
    {
      return FinSecurityMediaPassphraseFlags.None;
    }


    /// <summary>
    /// Reads EF.GDO by short file ID and keeps its data as the account identifier, then selects the
    /// application. An error status at either step, or an exception, gives null, so a non-null
    /// result means both steps succeeded.
    /// </summary>
    protected override byte[] OnSelectCard(CardExpress aCard)
    {
      byte[] vbAccountIdentifier = null;

      bool fCardOK = false;
      try
      {
        // GDM:v2, Kap. 5.1.2.1: select EF.GDO and read attributes

        CardResponseAPDU aRespAPDU = aCard.ReadBinary(SFI_EF_GDO, 0, 0);
        if (aRespAPDU.IsError)
        {
          return null;
        }
        vbAccountIdentifier = aRespAPDU.GetData();

        // GDM:v2, Kap. 5.1.2.1: select GeldKarte application

        aRespAPDU = aCard.SelectApplication(CardHex.ToByteArray(APPID_GDM));
        if (aRespAPDU.IsError)
        {
          return null;
        }

        fCardOK = true;
      }
      catch
      {
        fCardOK = false;
      }

      return fCardOK ? vbAccountIdentifier : null;
    }


    /// <summary>
    /// Returns every per-card cache and flag to its constructor state, so a later card never sees
    /// this card's BNK records, IPF map, key count or PIN.EG status.
    /// </summary>
    protected override void OnReleaseCard(CardExpress aCard)
    {
      m_nContactCapacity = MAXCONTACTCAPACITY;
      Array.Clear(m_vvbBnkCache, 0, m_vvbBnkCache.Length);
      m_vbKdId = null;
      m_vIPFMap = null;
      m_nKeyCount = 0;
      m_fPinEG = false;
    }


    /// <summary>
    /// Delegates to the base class with the VERIFY (INS 0x20) template for reference 0x90 built by
    /// _GetPinControl.
    /// </summary>
    protected override FinAuthenticateResult OnVerifyPin(string sPin)
    {
      return VerifyPin(_GetPinControl(), sPin);
    }


    protected override FinAuthenticateResult OnVerifyPinSecure()
    {
      return VerifyPinSecure(_GetPinControl());
    }


    /// <summary>
    /// Builds CHANGE REFERENCE DATA (INS 0x24) for reference 0x90. The data is 10 serial characters
    /// from SecurityMediaID decoded as 5 hex bytes, then 3 space bytes, then the PIN in code page
    /// 1252 padded with spaces to 8 bytes: 16 bytes in all. For example, PIN "1234" gives 4 PIN
    /// bytes followed by 4 spaces.
    /// </summary>
    protected override FinAuthenticateResult OnInitPin(string sPin)
    {
      string sICCSN = SecurityMediaID.Substring(12, 10);
      byte[] vbPinEG = Encoding.GetEncoding(1252).GetBytes(sPin);
      byte[] vbBlank = new byte[] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };

      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x24, 0x00, 0x90);
      aCmdAPDU.AppendData(CardHex.ToByteArray(sICCSN));
      aCmdAPDU.AppendData(vbBlank, 0, 3);
      aCmdAPDU.AppendData(vbPinEG);
      aCmdAPDU.AppendData(vbBlank, 0, 8 - vbPinEG.Length);

      CardResponseAPDU aRespAPDU = SendCommand(aCmdAPDU);
      // Any non-success status is reported as WrongSecurityMedia, not as a PIN error.
      if (!aRespAPDU.IsSuccessful)
      {
        return FinAuthenticateResult.WrongSecurityMedia;
      }

      return FinAuthenticateResult.Success;
    }


    /// <summary>
    /// Uses the 16-byte change template from _GetModifyPinControl, which carries an old and a new
    /// PIN area.
    /// </summary>
    protected override FinAuthenticateResult OnChangePin(string sOldPin, string sNewPin)
    {
      return ChangePin(_GetModifyPinControl(), sOldPin, sNewPin);
    }


    protected override FinAuthenticateResult OnChangePinSecure()
    {
      return ChangePinSecure(_GetModifyPinControl());
    }


    /// <summary>
    /// The first IPF byte is the number of key entries. Each contact uses 4 of them, and 2 are kept
    /// out of the count; for example, 22 keys give (22 - 2) / 4 = 5 contacts. Until this runs,
    /// m_nKeyCount is 0 and _FindOffsetInIPF finds nothing.
    /// </summary>
    protected override void OnVerifyPinOK()
    {
      SelectFile(FID_IPF);
      m_nKeyCount = ReadByte(0); 
      m_nContactCapacity = (m_nKeyCount - 2) / 4;
    }


    /// <summary>
    /// A blank record leaves the contact untouched. Each setter is wrapped in its own try/catch, so
    /// a value the contact rejects is skipped and the remaining fields are still read.
    /// </summary>
    protected override void OnReadContact(FinContact aContact, int nContactIndex)
    {
      byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
      if (IsBlank(vbBnk))
      {
        return;
      }
      string sBnkCountryCode = ExtractField(vbBnk, BNK_COUNTRYCODE_OFFSET, BNK_COUNTRYCODE_LENGTH);
      string sBnkBankCodeNID = ExtractField(vbBnk, BNK_BANKCODE_OFFSET, BNK_BANKCODE_LENGTH);
      string sBnkUserID = ExtractField(vbBnk, BNK_USERID_OFFSET, BNK_USERID_LENGTH);
      if (sBnkCountryCode != null)
      {
        // Not all banks specify EBIC (CountryCode)
        try
        {
          aContact.CountryCode = sBnkCountryCode;
        }
        catch
        {
        }
      }
      if (sBnkBankCodeNID != null)
      {
        // Banks with EBIC don't specify National Bank ID (BankCode)
        try
        {
          aContact.BankCode = sBnkBankCodeNID;
        }
        catch
        {
        }
      }
      if (sBnkUserID != null)
      {
        try
        {
          aContact.UserID = sBnkUserID;
        }
        catch
        {
        }
      }

      string sBnkCommAddress = ExtractField(vbBnk, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH);
      if (sBnkCommAddress != null)
      {
        try
        {
          // The stored comm-service byte is not consulted here; the address is always set with
          // TcpIp.
          aContact.SetCommService(FinCommService.TcpIp, sBnkCommAddress);
        }
        catch
        {
        }
      }

      // Read version 2 attributes (5 EF.BNK)

      if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
      {
        // Only records of at least 124 bytes reach the BankUserID field at 94..123; shorter
        // records leave the contact's BankUserID entry unset.
        string sBnkBankUserID = ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);
        aContact["BankUserID"] = sBnkBankUserID;
      }

      // v1.4: Optionally read the DefaultCustomerID
      aContact.DefaultCustID = _ReadCustID(nContactIndex);
    }


    /// <summary>
    /// Without a verified PIN.EG the write is skipped silently. The cached record is edited in
    /// place and written back, so bytes not set here, such as the customer system ID, keep their
    /// card values.
    /// </summary>
    protected override void OnWriteContact(FinContact aContact, int nContactIndex)
    {
      if (!_EnsurePINEG(aContact))
      {
        return;
      }

      byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
      InsertField(vbBnk, BNK_COUNTRYCODE_OFFSET, BNK_COUNTRYCODE_LENGTH, aContact.CountryCode);
      InsertField(vbBnk, BNK_BANKCODE_OFFSET, BNK_BANKCODE_LENGTH, aContact.BankCode);
      InsertField(vbBnk, BNK_USERID_OFFSET, BNK_USERID_LENGTH, aContact.UserID);
      // Stored as an ASCII digit; for example, a comm service value of 2 becomes '2' (0x32).
      vbBnk[BNK_COMMSERVICE_OFFSET] = (byte)((byte)'0' + aContact.CommService);
      InsertField(vbBnk, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH, aContact.CommAddress);
      InsertField(vbBnk, BNK_COMMSUFFIX_OFFSET, BNK_COMMSUFFIX_LENGTH, null);

      // Write version 2 attributes (5 EF.BNK)
      // Note that we don't support writing of BNK.CustomerSystemID.

      string sBnkBankUserID = aContact["BankUserID"];
      // BankUserID is written only when the contact has one and the record is long enough to hold
      // the field.
      if (sBnkBankUserID != null && vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
      {
        InsertField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, sBnkBankUserID);
      }

      _WriteBnk((byte)(nContactIndex + 1), vbBnk);
    }


    /// <summary>
    /// Fills the whole record with 0xFF, whatever its length. In EF.Key_Log, it then sets both bank
    /// keys to 0x08 (New in _GetKeyStatus) and the user signature and ciphering keys to 0x01
    /// (Passive).
    /// </summary>
    protected override void OnEraseContact(int nContactIndex)
    {
      if (!_EnsurePINEG(null))
      {
        return;
      }

      // Erase BNK and reset the key states. We read the BNK first, so we can
      // clear as many fields as the card's BNK happens to have...

      byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
      for (int i = 0; i < vbBnk.Length; i++)
      {
        vbBnk[i] = 0xFF;
      }
      _WriteBnk((byte)(nContactIndex + 1), vbBnk);

      _SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.BankCipheringKey), 0x08);
      _SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.BankAuthenticationKey), 0x08);

      _SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.UserSignatureKey), 0x01);
      _SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.UserCipheringKey), 0x01);
    }


    /// <summary>
    /// The key number and version arguments are ignored; the key is found by contact and key type
    /// alone.
    /// </summary>
    protected override FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType, 
      int nKeyNumber, int nKeyVersion)
    {
      return _ReadPublicKey(aContact, nKeyType);
    }


    /// <summary>
    /// Unlike contact writes, a missing PIN.EG throws NotSupportedException here.
    /// </summary>
    protected override void OnWriteKey(FinContact aContact, FinSecureKey aKey)
    {
      if (!_EnsurePINEG(aContact))
      {
        throw new NotSupportedException();
      }
      _WritePublicKey(aContact, aKey);
    }


    /// <summary>
    /// nKeyLength must be 96, the same value sent as the expected response length. For user keys
    /// the Key_Log status is set to 0x08 before generation. GENERATE ASYMMETRIC KEY PAIR (INS 0x46,
    /// P2 = KID) returns the public key, which is wrapped as a Passive key.
    /// </summary>
    protected override FinSecureKey OnGenerateKey(FinContact aContact, FinSecureKeyType nKeyType, 
      int nKeyLength, int nKeyNumber, int nKeyVersion)
    {
      if (nKeyLength != 96)
      {
        throw new NotSupportedException();
      }
      if (!_EnsurePINEG(aContact))
      {
        throw new NotSupportedException();
      }
      int nContactIndex = GetContactIndex(aContact);
      byte nKID = _GetKID(nContactIndex, nKeyType);
      if ((nKeyType == FinSecureKeyType.UserSignatureKey) || (nKeyType == FinSecureKeyType.UserCipheringKey))
      {
        _SetKeyStatus(nKID, 0x08);
      }
      byte[] vbKeyTemplate = new byte[] { 0x03, 0x00 };

      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x46, 0x00, nKID, vbKeyTemplate, 96);
      CardResponseAPDU aRespAPDU = SendCommand(aCmdAPDU);
      m_vIPFMap = null;		// IPF.Map may have changed

      FinSecureKey aKey = new FinSecureKey(aRespAPDU.GetData(), null);
      aKey.KeyType = nKeyType;
      aKey.KeyID = nKID;
      aKey.KeyState = FinSecureKeyState.Passive;
      aKey.KeyVersion = nKeyVersion;               // optional param
      aKey.KeyNumber = nKeyNumber;                 // optional param
      aKey.CountryCode = aContact.CountryCode;     // from BNK
      aKey.BankCode = aContact.BankCode;           // from BNK
      aKey.UserID = aContact.UserID;               // from BNK

      // SignatureID is read from EF.Seq only for user signature and authentication keys. The
      // Key_Log entry then gets status 0x01 together with the given number and version.
      _UpdateSeqInKey(aKey);
      _UpdateKeyLog(aKey);
      return aKey;
    }


    /// <summary>
    /// Only the Key_Log status changes to 0x08, which _ReadPublicKey treats as New and answers with
    /// null; the IPF entry stays in place.
    /// </summary>
    protected override void OnEraseKey(FinContact aContact, FinSecureKey aKey)
    {
      if (!_EnsurePINEG(aContact))
      {
        throw new NotSupportedException();
      }
      _SetKeyStatus((byte)aKey.KeyID, 0x08);
    }


    protected override void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
    {
      // EF.Key_Log contains a per-KID status byte with the values 08h, 01h,
      // 00h, 10h (DDBSIGNAL_NOT_INITIALIZED, _INITIALIZED, _UNBLOCKED,
      // _UNBLOCKED_LIMIT_EXCEEDED).

      if (!_EnsurePINEG(aContact))
      {
        throw new NotSupportedException();
      }
      // States without a case in _GetKeyStatus are written as 0x00.
      byte nStatus = _GetKeyStatus(aKey.KeyState);
      _SetKeyStatus((byte)aKey.KeyID, nStatus);
    }


    /// <summary>
    /// The three commands must keep their order: MSE selects the key by KID, the first PSO loads
    /// the hash, and the second PSO returns the signature.
    /// </summary>
    protected override byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, 
      FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
    {
      // Select KD, the private key by KeyID.
      _SelectKID((byte)aKey.KeyID);

      // Put Hash: INS=2A, P1=90, P2=81, Lc, Hash value
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x2A, 0x90, 0x81, vbHash);
      SendCommand(aCmdAPDU);

      // PSO Compute Digital Signature: INS=2A, P1=9E, P2=9A. 

      aCmdAPDU = new CardCommandAPDU(0x00, 0x2A, 0x9E, 0x9A, 0x00);
      // Up to 9 attempts go through Card.SendCommandEx and skip error responses; the tenth goes
      // through SendCommand.
      CardResponseAPDU aRespAPDU = _SendCommandWithRetries(aCmdAPDU, 10);

      // Read after signing, so SignatureID holds the card's sequence counter as it stands after
      // this signature.
      _UpdateSeqInKey(aKey);
      return aRespAPDU.GetData();
    }


    /// <summary>
    /// Same select-then-PSO pattern as OnSignHash. Ciphering KIDs are 0x86 or higher, so _SelectKID
    /// uses P2 0xB8, and the cryptogram goes in a single command retried up to 10 times.
    /// </summary>
    protected override byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, 
      FinOperationMode nOpMode, byte[] vbCrypt)
    {
      // Select DI, the private key by DI-KeyID.
      _SelectKID((byte)aKey.KeyID);

      // PSO Decipher: P1=80, P2=86, Lc, padding indicator (00), cryptogram

      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x2A, 0x80, 0x86, 0x00);
      aCmdAPDU.AppendData(new byte[] { 0x00 });
      aCmdAPDU.AppendData(vbCrypt);
      CardResponseAPDU aRespAPDU = _SendCommandWithRetries(aCmdAPDU, 10);
      return aRespAPDU.GetData();
    }
    #endregion


    /// <summary>
    /// VERIFY template for reference 0x90 with 8 placeholder bytes, ASCII encoding and position 0.
    /// Length limits run from 0 to 8, in line with OnGetPassphraseMaxLength.
    /// </summary>
    private CardPinControl _GetPinControl()
    {
      // X is filled with 0x20

      byte[] vbPinEntryTemplate = new byte[] {
        0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20
      };

      return new CardPinControl(new CardCommandAPDU(0x00, 0x20, 0x00, 0x90, vbPinEntryTemplate),
        CardPinEncoding.Ascii, 0)
      {
        MinLength = 0,
        MaxLength = 8,
      };
    }


    /// <summary>
    /// 16 placeholder bytes, twice the PIN length, with positions 0 and 8 passed to the control for
    /// the old and new PIN.
    /// </summary>
    private CardPinControl _GetModifyPinControl()
    {
      byte[] vbModifyPinEntryTemplate = new byte[] {
        0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
        0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 
      };

      return new CardPinControl(
        new CardCommandAPDU(0x00, 0x24, 0x00, 0x90, vbModifyPinEntryTemplate), 
        CardPinEncoding.Ascii, 0, 8)
      {
        MinLength = 0,
        MaxLength = 8,
      };
    }


    /// <summary>
    /// Returns the cached array itself, not a copy. OnWriteContact and OnEraseContact rely on this:
    /// they edit the returned bytes and hand them to _WriteBnk. nRecNo must be 1 to 5.
    /// </summary>
    private byte[] _ReadBnk(byte nRecNo)
    {
      byte[] vbBnk = m_vvbBnkCache[nRecNo - 1];
      if (vbBnk == null)
      {
        SelectFile(FID_EF_BNK);
        vbBnk = ReadRecord(nRecNo, 0);
        m_vvbBnkCache[nRecNo - 1] = vbBnk;
      }
      return vbBnk;
    }


    private void _WriteBnk(byte nRecNo, byte[] vbBnk)
    {
      // The cache is updated before the card write, so if UpdateRecord throws, the cache already
      // holds the new bytes.
      m_vvbBnkCache[nRecNo - 1] = vbBnk;
      SelectFile(FID_EF_BNK);
      UpdateRecord(nRecNo, vbBnk);
    }


    // v1.4: Read the CustomerID.

    private string _ReadCustID(int nContactIndex)
    {
      // Reads m_nContactCapacity + 1 header bytes once. A failed select or read returns null
      // without caching, so a later call tries again.
      if (m_vbKdId == null)
      {
        if (Card.SelectFile(FID_EF_KD_ID).IsError)
        {
          return null;
        }

        try
        {
          m_vbKdId = ReadBinary(0, (m_nContactCapacity + 1));
        }
        catch
        {
          return null;
        }
      }

      // Byte index + 1 holds this contact's count of customer IDs; a header too short to contain
      // it means no customer ID.
      if (m_vbKdId.Length < (nContactIndex + 2))
      {
        return null;
      }

      // Only the low nibble counts, and zero means no customer ID is stored for this contact.
      if ((m_vbKdId[nContactIndex + 1] & 0x0F) == 0)
      {
        return null;
      }

      // Sum up the CustID counts of all previous banks on the card and
      // calculate the offset of this bank's CustID.

      int nCID = 0;
      while (nContactIndex > 0)
      {
        nContactIndex--;
        nCID += (m_vbKdId[nContactIndex + 1] & 0x0F);
      }
      // Skips byte 0, then the number of bytes in byte 0's high nibble, then 30 bytes per earlier
      // ID. Example: header 20 01 02 01 with index 2 sums 2 + 1 = 3 earlier IDs, giving 1 + 2 + 3
      // * 30 = 93.
      int nStartPos = 1 + (m_vbKdId[0] >> 4) + (nCID * 30);

      try
      {
        // Selected again because, when the header came from the cache, another file may be
        // current.
        SelectFile(FID_EF_KD_ID);
        byte[] vbCustID = ReadBinary(nStartPos, 30);
        return ExtractField(vbCustID, 0, 30);
      }
      catch
      {
      }

      return null;
    }


    // Read a public key. The key state and the version numbers are taken from
    // EF.Key_Log, the key itself from its entry in the IPF.

    private FinSecureKey _ReadPublicKey(FinContact aContact, FinSecureKeyType nKeyType)
    {
      int nContactIndex = GetContactIndex(aContact);
      byte nKID = _GetKID(nContactIndex, nKeyType);

      // Layout of an 8-byte Key_Log entry:
      //  00 - status byte
      //  01 - 'S' or 'V'
      //  02 - key number, numeric (3 bytes)
      //  05 - key version, numeric (3 bytes)

      SelectFile(FID_EF_KEY_LOG);

      // The offset points at the status byte, so this 8-byte read covers the whole entry.
      int nKeyLogOffset = _FindOffsetInKeyLog(nKID);
      byte[] vKeyLog = ReadBinary(nKeyLogOffset, 8);

      int nKeyNumber = ExtractInteger(vKeyLog, 2, 3);
      int nKeyVersion = ExtractInteger(vKeyLog, 5, 3);

      FinSecureKeyState nKeyState;
      // Several status values map to Passive, and any unlisted value counts as Active. Only 0x08
      // gives New, which returns null below.
      switch (vKeyLog[0])     // Key Status bits
      {
        case 0x00: nKeyState = FinSecureKeyState.Active; break;
        case 0x01: nKeyState = FinSecureKeyState.Passive; break;
        case 0x02: nKeyState = FinSecureKeyState.Passive; break;
        case 0x07: nKeyState = FinSecureKeyState.Passive; break;
        case 0x08: nKeyState = FinSecureKeyState.New; break;
        case 0x0A: nKeyState = FinSecureKeyState.Passive; break;
        case 0x10: nKeyState = FinSecureKeyState.DeRegistered; break;
        default:   nKeyState = FinSecureKeyState.Active; break;
      }

      // The key is missing if its state is DDBSIGNAL_NOT_INITIALIZED.

      if (nKeyState == FinSecureKeyState.New)
      {
        return null;
      }

      // Read the key entry from the IPF.

      SelectFile(FID_IPF);
      int nKeyEntryOffset = _FindOffsetInIPF(nKID);

      // Starts one byte past the entry offset, after the KID byte that _FindOffsetInIPF matched.
      // The layout is the one _WritePublicKey writes, with byte 13 holding the modulus length and
      // the modulus starting at byte 19.
      byte[] vbDump = ReadBinary(nKeyEntryOffset + 1, 120);

      byte nLen = vbDump[13];
      byte[] vbData = new byte[nLen];
      // Only nLen bytes are copied, so the exponent that follows the modulus is not passed to
      // FinSecureKey.
      Buffer.BlockCopy(vbDump, 19, vbData, 0, nLen);

      // Entries written by _WritePublicKey have byte 5 set to 0x01, so their bytes are never
      // reversed.
      if ((vbDump[5] & 0x08) != 0)
      {
        Array.Reverse(vbData, 0, vbData.Length);
      }

      FinSecureKey aKey = new FinSecureKey(vbData, null);

      aKey.KeyType = nKeyType;
      aKey.KeyID = nKID;
      aKey.KeyState = nKeyState;
      aKey.KeyVersion = nKeyVersion;     // optional param
      aKey.KeyNumber = nKeyNumber;       // optional param
      aKey.CountryCode = aContact.CountryCode;          // from BNK
      aKey.BankCode = aContact.BankCode;                // from BNK
      // Bank keys take their user ID from the BNK BankUserID. User keys use the contact's UserID
      // and also get SignatureID from EF.Seq.
      if ((nKeyType == FinSecureKeyType.BankCipheringKey) || (nKeyType == FinSecureKeyType.BankAuthenticationKey))
      {
        aKey.UserID = _GetBankUserID(aContact);
      }
      else
      {
        aKey.UserID = aContact.UserID;                  // from BNK
        _UpdateSeqInKey(aKey);
      }

      return aKey;
    }


    // Write a public key into its IPF entry, update EF.Key_Log and store the
    // BankUserID of the key in EF.BNK.

    void _WritePublicKey(FinContact aContact, FinSecureKey aKey)
    {
      int nContactIndex = GetContactIndex(aContact);
      byte nKID = _GetKID(nContactIndex, aKey.KeyType);
      aKey.KeyID = nKID;

      byte[] vbModulus = aKey.GetPublicModulus();
      byte[] vbPubExponent = aKey.GetPublicExponent();

      int nModulusLength = vbModulus.Length;
      int nPubExponentLength = vbPubExponent.Length;
      // 19 header bytes, at most 96 modulus bytes and 3 exponent bytes fit the 120-byte entry (19
      // + 96 + 3 = 118).
      if ((nModulusLength > 96) || (nPubExponentLength != 3))
      {
        throw new InvalidOperationException();
      }
      // Only BankCipheringKey gets key usage 0x08; every other type gets 0x02.
      bool fIsEncryptionKey = (aKey.KeyType == FinSecureKeyType.BankCipheringKey);

      // Build the IPF key entry.

      byte[] vbIPFRecord = new byte[120];		// prepare partial dump
      // Fixed header bytes are copied as given; only bytes 6, 13, 17 and 18 vary with the key.
      vbIPFRecord[0]  = 0x00;
      vbIPFRecord[1]  = 0x6D;
      vbIPFRecord[2]  = 0x9A;
      vbIPFRecord[3]  = 0x0F;                 
      vbIPFRecord[4]  = 0x80;
      vbIPFRecord[5]  = 0x01;
      vbIPFRecord[6]  = (byte)(fIsEncryptionKey ? 0x08 : 0x02);   // KeyUsage
      vbIPFRecord[7]  = 0x80;
      vbIPFRecord[8]  = 0x6D;
      vbIPFRecord[9]  = 0x08;
      vbIPFRecord[10] = 0x01;
      vbIPFRecord[11] = 0x01;
      vbIPFRecord[12] = 0x10;
      vbIPFRecord[13] = (byte)nModulusLength;
      vbIPFRecord[14] = 0x13;
      vbIPFRecord[15] = 0x03;
      vbIPFRecord[16] = 0x00;
      // Unused modulus space. A 96-byte modulus gives 0 and puts the exponent at 115..117; a
      // 64-byte modulus gives 32 and puts it at 83..85.
      vbIPFRecord[17] = (byte)(96 - nModulusLength);
      vbIPFRecord[18] = nKID;
      Buffer.BlockCopy(vbModulus, 0, vbIPFRecord, 19, nModulusLength);
      Buffer.BlockCopy(vbPubExponent, 0, vbIPFRecord, 19 + nModulusLength, nPubExponentLength);

      // Load the key.

      SelectFile(FID_IPF);
      int nKeyEntryOffset = _FindOffsetInIPF(nKID);
      // Written one byte past the entry start, so the KID byte that identifies the entry is left
      // intact.
      UpdateBinary(nKeyEntryOffset + 1, vbIPFRecord);
      // Records the caller's KeyState, KeyNumber and KeyVersion; KeyID was set above, which
      // _UpdateKeyLog needs to find the entry.
      _UpdateKeyLog(aKey);

      // EF.BNK attribute BankUserID is set by the bank.

      string sBnkBankUserID = aKey.UserID;
      // The key's UserID becomes the contact's BankUserID and is stored in EF.BNK only if the
      // record reaches the field.
      aContact["BankUserID"] = sBnkBankUserID;

      byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
      if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
      {
        InsertField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, sBnkBankUserID);
        _WriteBnk((byte)(nContactIndex + 1), vbBnk);
      }
    }


    /// <summary>
    /// The value cached on the contact wins. Otherwise the value is read from EF.BNK and stored on
    /// the contact, and it stays null for records shorter than 124 bytes.
    /// </summary>
    private string _GetBankUserID(FinContact aContact)
    {
      // EF.BNK attribute BankUserID is set by the bank.

      string sBnkBankUserID = aContact["BankUserID"];
      if (sBnkBankUserID == null)
      {
        int nContactIndex = GetContactIndex(aContact);
        byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
        if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
        {
          sBnkBankUserID = ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);
          aContact["BankUserID"] = sBnkBankUserID;
        }
      }
      return sBnkBankUserID;
    }


    /// <summary>
    /// KID = contact index + a base per key type; for example, contact 2's user ciphering key is
    /// 0x86 + 2 = 0x88. User signature and authentication keys share base 0x81 and therefore one
    /// KID. Any other type throws.
    /// </summary>
    private byte _GetKID(int nContactIndex, FinSecureKeyType nKeyType)
    {
      byte nKID = (byte)nContactIndex;
      switch (nKeyType)
      {
        case FinSecureKeyType.UserCipheringKey: nKID += 0x86; break;
        case FinSecureKeyType.UserSignatureKey: nKID += 0x81; break;
        case FinSecureKeyType.UserAuthenticationKey: nKID += 0x81; break;
        case FinSecureKeyType.BankAuthenticationKey: nKID += 0x96; break;
        case FinSecureKeyType.BankCipheringKey: nKID += 0x91; break;
        default: throw new InvalidProgramException();
      }
      return nKID;
    }


    // Locate a key entry in the IPF by iterating the entries. Each entry
    // occupies 121 bytes; the KIDs found are cached in m_vIPFMap.

    private int _FindOffsetInIPF(byte nKID)
    {
      // Sized from m_nKeyCount and filled lazily. A zero entry means not yet read, so the card is
      // read only up to the first match. OnGenerateKey clears the map.
      if (m_vIPFMap == null)
      {
        m_vIPFMap = new byte[m_nKeyCount];
      }

      // Byte 0 of the IPF is the key count, so entry i starts at 1 + 121 * i; for example, entry 2
      // starts at 243.
      int i = 0, nOffset = 1;

      while (i < m_nKeyCount)
      {
        byte nTmpKID = m_vIPFMap[i];
        if (nTmpKID == 0)
        {
          nTmpKID = ReadByte(nOffset);
          m_vIPFMap[i] = nTmpKID;
        }

        if (nTmpKID == nKID)
        {
          return nOffset;
        }

        i++;
        nOffset += 121;
      }

      // Also reached when m_nKeyCount is still 0.
      throw new FinSecurityException(FinSecurityExceptionCode.IncompleteSecurityMedia,
        "Requested KID not found in IPF!");
    }	


    // Locate the entry of a KID in EF.Key_Log and return its byte offset.
    // Each record of EF.Key_Log has 32 bytes.

    private int _FindOffsetInKeyLog(byte nKID)
    {
      int i, nOffset;

      // Each contact's 32-byte record holds four 8-byte entries: user ciphering at 1, signature at
      // 9, bank authentication at 17 and bank ciphering at 25. Example: KID 0x93 is contact 2's
      // bank ciphering key, at 25 + 2 * 32 = 89.
      if ((nKID >= 0x81) && (nKID < 0x86))              // signature key
      {
        i = nKID - 0x81;
        nOffset = 9;
      }
      else if ((nKID >= 0x86) && (nKID < 0x8B))			// encrypt key
      {
        i = nKID - 0x86;
        nOffset = 1;
      }
      else if ((nKID >= 0x91) && (nKID < 0x96))
      {
        i = nKID - 0x91;
        nOffset = 25;
      }
      else if ((nKID >= 0x96) && (nKID < 0x9B))
      {
        i = nKID - 0x96;
        nOffset = 17;
      }
      else if (nKID == 0x8E)
      {
        // KIDs 0x8E and 0x8F use the record after the last contact; with 5 contacts they sit at 1
        // + 160 = 161 and 9 + 160 = 169.
        i = m_nContactCapacity;
        nOffset = 1;
      }
      else if (nKID == 0x8F)
      {
        i = m_nContactCapacity;
        nOffset = 9;
      }
      else
      {
        throw new InvalidProgramException();
      }
      return (nOffset + (i * 32));
    }


    /// <summary>
    /// Rewrites only the status byte and leaves the marker, key number and version as they are.
    /// </summary>
    private void _SetKeyStatus(byte nKID, byte nStatusByte)
    {
      SelectFile(FID_EF_KEY_LOG);
      int nKeyLogOffset = _FindOffsetInKeyLog(nKID);
      UpdateByte(nKeyLogOffset, nStatusByte);
    }


    /// <summary>
    /// Overwrites the whole 8-byte entry. The offset comes from aKey.KeyID, so callers must set
    /// KeyID first.
    /// </summary>
    private void _UpdateKeyLog(FinSecureKey aKey)
    {
      byte[] vbKeyLog = new byte[8];
      bool fIsSignKey = (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey) 
        || (aKey.KeyType == FinSecureKeyType.UserSignatureKey) 
        || (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey);

      byte nStatus = _GetKeyStatus(aKey.KeyState);
      vbKeyLog[0] = nStatus;
      // BankAuthenticationKey counts as 'S' here together with the user's signing keys.
      vbKeyLog[1] = (byte)(fIsSignKey ? 'S' : 'V');
      InsertInteger(vbKeyLog, 2, 3, aKey.KeyNumber);    // Numeric NC
      InsertInteger(vbKeyLog, 5, 3, aKey.KeyVersion);		// Numeric NC

      SelectFile(FID_EF_KEY_LOG);
      int nKeyLogOffset = _FindOffsetInKeyLog((byte)aKey.KeyID);
      UpdateBinary(nKeyLogOffset, vbKeyLog);
    }


    // Read the signature sequence counter from EF.Seq into the SignatureID
    // member of the FinSecureKey supplied.

    private void _UpdateSeqInKey(FinSecureKey aKey)
    {
      long nKeySeq;

      // The record number is the KID's low nibble; for example, KID 0x82 reads record 2. Other key
      // types get -1.
      if ((aKey.KeyType == FinSecureKeyType.UserSignatureKey) || (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey))
      {
        byte nRecNo = (byte)aKey.KeyID;
        SelectFile(FID_EF_SEQ);
        byte[] vbKeySeq = ReadRecord((byte)(nRecNo & 0x0F), 4);
        // Big-endian combination; 00 00 01 2C gives 300. Casting the top byte to long keeps values
        // with its high bit set positive.
        nKeySeq = ((long)vbKeySeq[0] << 24) + (vbKeySeq[1] << 16) + (vbKeySeq[2] << 8) + vbKeySeq[3];
      }
      else
      {
        nKeySeq = -1;
      }
      aKey.SignatureID = nKeySeq;
    }
    
    
    /// <summary>
    /// MSE SET (INS 0x22, P1 0x41) carrying the KID in both data objects. P2 is 0xB6 below 0x86 and
    /// 0xB8 otherwise; for example, KID 0x81 gives 0xB6 and KID 0x86 gives 0xB8.
    /// </summary>
    private void _SelectKID(byte nKID)
    {
      byte nP2 = (nKID < 0x86) ? (byte)0xB6 : (byte)0xB8; 
      byte[] vbCmdDoSelect = new byte[] { 0x84, 0x01, nKID, 0x83, 0x01, nKID };
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x22, 0x41, nP2, vbCmdDoSelect);
      SendCommand(aCmdAPDU);
    }


    private bool _EnsurePINEG(FinContact aContact)
    {
      // Once verified, the flag short-circuits every later call until OnReleaseCard.
      if (m_fPinEG)
      {
        return true;
      }

      string sICC_PIN = null;
      if (aContact != null)
      {
        sICC_PIN = aContact["PIN_EG"];
        // A contact marked "UNKNOWN" is refused without sending any VERIFY.
        if (sICC_PIN == "UNKNOWN")
        {
          return false;
        }
      }

      // A PIN_EG stored on the contact takes precedence. Without one the DDBAC guess is used, and
      // null from it (encrypted ICC info) means no PIN.EG can be derived.
      if (sICC_PIN == null)
      {
        sICC_PIN = _GuessPINEG(true);         // fDDBAC = true
      }

      if (sICC_PIN == null)
      {
        return false;
      }

      bool fTryAgain;
      do
      {
        fTryAgain = false;

        int nCardStatus = _VerifyPINEG(sICC_PIN);
        switch (nCardStatus)
        {
          // Success
          case 0x9000:
            m_fPinEG = true;
            break;

          // No PIN yet => try to initialize with PIN.EG
          case 0x6985:
            // The card reports no PIN.EG yet; the guessed value is installed, and success counts
            // as verified.
            m_fPinEG = _InitPINEG(sICC_PIN);
            break;

          // Wrong PIN value. Try the non-DDBAC guess once.
          case 0x63C2:
            string sICC_PIN2 = _GuessPINEG(false);      // try non-DDBAC
            // The loop repeats only if the non-DDBAC guess differs from the value just tried, so
            // at most two VERIFY commands are sent.
            if (sICC_PIN != sICC_PIN2)
            {
              sICC_PIN = sICC_PIN2;                     // try again
              fTryAgain = true;
            }
            else
            {
              m_fPinEG = false;
            }
            break;

          // Only one retry left. Don't try again with this contact.
          case 0x63C1:
            m_fPinEG = false;
            if (aContact != null)
            {
              aContact["PIN_EG"] = "UNKNOWN";
            }
            break;

          default:
            // Any other status word leaves PIN.EG unverified.
            m_fPinEG = false;
            break;
        }
      }
      while (fTryAgain);

      // Remember the working PIN.EG for this contact.

      if (m_fPinEG && (aContact != null))
      {
        // Stored so later calls with this contact skip guessing.
        aContact["PIN_EG"] = sICC_PIN;
      }

      return m_fPinEG;
    }


    private string _SerialPINEG()
    {
      // 10 serial characters plus 6, giving 16 hex digits, which decode to 8 bytes.
      return (SecurityMediaID.Substring(12, 10) + "202020");
    }


    private string _GuessPINEG(bool fDDBAC)
    {
      // Starts from the serial-based value. With fDDBAC, a match of characters 7..11 of
      // SecurityMediaID in the listed string replaces it with a fixed value.
      string sICC_PIN = _SerialPINEG();

      if (fDDBAC)
      {
        string sICCSN_BBN = SecurityMediaID.Substring(7, 5);
        if ("25825:28500:29230:28903:99999".IndexOf(sICCSN_BBN) >= 0)
        {
          sICC_PIN = "3131313131313131";
        }
      }

      // If EF.ICC_INFO is selectable and at least 13 bytes long, byte 4 decides: 0x01 gives null,
      // 0x02 takes bytes 5..12 as hex, and 0x00 or any other value keeps the guess.
      if (!Card.SelectFile(FID_EF_ICC_INFO).IsError)
      {
        byte[] vbICC_INFO = ReadBinary(0, 0);
        if ((vbICC_INFO != null) && (vbICC_INFO.Length >= 13))
        {
          switch (vbICC_INFO[4])      // ICCSecAlgorithm
          {
            case 0x00: // plain text
              break;

            case 0x01: // encryption
              sICC_PIN = null;
              break;

            case 0x02: // hashed card pin
              sICC_PIN = CardHex.FromByteArray(vbICC_INFO, 5, 8);
              break;
          }
        }
      }
      return sICC_PIN;
    }


    private int _VerifyPINEG(string sPINEG)
    {
      // VERIFY for reference 0x91 with the hex-decoded PIN.EG. It returns the raw status word so
      // _EnsurePINEG can branch on it.
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x20, 0x00, 0x91, CardHex.ToByteArray(sPINEG));
      return Card.SendCommand(aCmdAPDU).SW;
    }


    private bool _InitPINEG(string sPINEG)
    {
      string sICCSN = _SerialPINEG();

      // Serial value followed by the PIN.EG: 16 hex digits each, 16 data bytes in all.
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x24, 0x00, 0x91, 
        CardHex.ToByteArray(sICCSN + sPINEG));
      CardResponseAPDU aRespAPDU = Card.SendCommand(aCmdAPDU);
      return aRespAPDU.IsSuccessful;
    }

    #region Key management functions

    private static byte _GetKeyStatus(FinSecureKeyState nKeyState)
    {
      // Values not covered by a case give 0x00, the same byte as Active.
      byte nStatus = 0;
      switch (nKeyState)
      {
        case FinSecureKeyState.New:
          nStatus = 0x08;
          break;

        case FinSecureKeyState.Passive:
          nStatus = 0x01;
          break;

        case FinSecureKeyState.Active:
          nStatus = 0x00;
          break;

        case FinSecureKeyState.DeRegistered:
          nStatus = 0x10;
          break;
      }
      return nStatus;
    }
    #endregion


    /// <summary>
    /// Like SendCommand(), but retries the command a couple of times 
    /// if the reader returns an error.
    /// </summary>
    /// <param name="aCmdAPDU">The command APDU to execute</param>
    /// <param name="nTries">The number of times</param>
    /// <returns>The card response</returns>

    private CardResponseAPDU _SendCommandWithRetries(CardCommandAPDU aCmdAPDU, int nTries)
    {
      // With nTries 0 or less the loop never runs and null is returned.
      CardResponseAPDU aRespAPDU = null;
      for (int i = 0; i < nTries; i++)
      {
        if (i < (nTries - 1))
        {
          aRespAPDU = Card.SendCommandEx(aCmdAPDU);
          if (aRespAPDU.IsError)
          {
            continue;
          }
        }
        else
        {
          aRespAPDU = SendCommand(aCmdAPDU);
        }
        break;
      }
      return aRespAPDU;
    }
  }
  #endregion FinSecurityMediaGDM
}
