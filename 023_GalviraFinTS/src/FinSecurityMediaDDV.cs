/*
 * Implements a smart-card security medium for two DDV card application types. OnSelectCard picks
 * the card type and reads a card ID, OnVerifyPinOK then loads a signature counter and two key
 * versions, and later key, signing and crypt calls depend on that stored state. Up to five bank
 * contacts are kept as fixed-layout records on the card, which are read and rewritten field by
 * field. The card performs signing and encryption through command sequences that differ between
 * type 0 and type 1, and each signature advances a two-byte counter that is written back to the
 * card.
 */
using System;
using Galvira.SmartCard;

namespace Galvira.FinTS
{
    public class FinSecurityMediaDDV : FinSecurityMediaSmartCard
    {
        // HBCI/FinTS application IDs for DDV cards
        private const string APPID_DDVTYPE0 = "D27600002548420100";
        private const string APPID_DDVTYPE1 = "D27600002548420200";

        /// <summary>
        /// Holds 0 or 1, set by OnSelectCard to the application that answered; it selects the
        /// command variant in the key-version reads, _Crypt and _Mac, and the key numbers in
        /// OnReadKey.
        /// </summary>
        private int    m_nDdvType      = 0;
        /// <summary>
        /// Response data of the card-ID read in OnSelectCard, copied into each key built by
        /// OnReadKey.
        /// </summary>
        private byte[] m_vbCID         = null;
        /// <summary>
        /// Signature counter, loaded after PIN verification and advanced by OnSignHash; it is zero
        /// before the PIN check.
        /// </summary>
        private int    m_nSignatureID  = 0;
        /// <summary>
        /// Key versions read after PIN verification: m_nKeyD for signature keys, m_nAutD for cipher
        /// and authentication keys in OnReadKey.
        /// </summary>
        private int    m_nKeyD         = 0;
        private int    m_nAutD         = 0;

        internal static void RegisterSmartCardApps()
        {
            // Type 1 is registered before type 0, and both entries name this class by its full
            // type name.
            FinSecurityMediaSmartCardFactory.RegisterSmartCardApp(
                new FinSecurityMediaSmartCardApp(APPID_DDVTYPE1, Txt.Get("FinSecurityMediaDDV_Type1_Name"), Txt.Get("FinSecurityMediaDDV_Type1_Desc"), null, typeof(FinSecurityMediaDDV).FullName));
            FinSecurityMediaSmartCardFactory.RegisterSmartCardApp(
                new FinSecurityMediaSmartCardApp(APPID_DDVTYPE0, Txt.Get("FinSecurityMediaDDV_Type0_Name"), Txt.Get("FinSecurityMediaDDV_Type0_Desc"), null, typeof(FinSecurityMediaDDV).FullName));
        }

        public FinSecurityMediaDDV()
        {
        }

        protected override FinSecurityProfile[] OnGetSecurityProfiles()
        {
            return new FinSecurityProfile[] { new FinSecurityProfile("DDV", 1) };
        }

        protected override int OnGetContactCapacity()
        {
            // Contacts map to record number index + 1, so indexes 0 to 4 use records 1 to 5.
            return 5;
        }

        protected override FinSecurityMediaCaps OnGetCapabilities()
        {
            return FinSecurityMediaCaps.CanStoreContact;
        }

        protected override int OnGetPassphraseMinLength()
        {
            // Minimum and maximum are both 5, the same limits _GetPinControl sets.
            return 5;
        }

        protected override int OnGetPassphraseMaxLength()
        {
            return 5;
        }

        protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags()
        {
            return FinSecurityMediaPassphraseFlags.Numeric | FinSecurityMediaPassphraseFlags.CanChange;
        }

        protected override byte[] OnSelectCard(CardExpress aCard)
        {
            byte[] vbCID = null;
            bool   bOK   = false;
            try
            {
                // The type is set before each select attempt, so once a select succeeds m_nDdvType
                // already names the application that answered.
                m_nDdvType = 1;
                CardResponseAPDU rsp = aCard.SelectApplication(CardHex.ToByteArray(APPID_DDVTYPE1));
                if (rsp.IsError)
                {
                    m_nDdvType = 0;
                    rsp = aCard.SelectApplication(CardHex.ToByteArray(APPID_DDVTYPE0));
                }
                // If neither application answers, null is returned, no CID is stored and
                // m_nDdvType is left at 0.
                if (rsp.IsError)
                    return null;

                // Reads record 1 with reference byte 0xCC; the response data is taken as the card
                // ID.
                CardCommandAPDU cmd = new CardCommandAPDU(0, 0xB2, 1, 0xCC, 0);
                rsp = aCard.SendCommandEx(cmd);
                if (rsp.IsError)
                    return null;

                vbCID = rsp.GetData();
                bOK = true;
            }
            catch
            {
                // Any exception from the card layer is swallowed and gives a null result, the same
                // as an error status.
                bOK = false;
            }
            if (bOK == true)
            {
                m_vbCID = vbCID;
                return m_vbCID;
            }
            return null;
        }

        protected override void OnReleaseCard(CardExpress aCard)
        {
            // Resets every card-derived value, so a following card starts from type 0, no CID and
            // zero counters.
            m_nDdvType      = 0;
            m_vbCID         = null;
            m_nSignatureID  = 0;
            m_nKeyD         = 0;
            m_nAutD         = 0;
        }

        protected override FinAuthenticateResult OnVerifyPin(string sPin)
        {
            return VerifyPin(_GetPinControl(), sPin);
        }

        protected override FinAuthenticateResult OnVerifyPinSecure()
        {
            return VerifyPinSecure(_GetPinControl());
        }

        protected override void OnVerifyPinOK()
        {
            // These reads run only after a successful PIN check; OnReadKey and OnSignHash use the
            // values stored here.
            m_nSignatureID = _ReadSeq();
            m_nKeyD        = _ReadKeyD();
            m_nAutD        = _ReadAutD();
        }

        protected override void OnReadContact(FinContact aContact, int nContactIndex)
        {
            // A failed read or a blank record leaves aContact untouched.
            byte[] vbBnk = _ReadBnk(nContactIndex + 1);
            if (vbBnk == null)
                return;

            if (IsBlank(vbBnk) == true)
                return; // blank record

            // Record layout used here: bytes 0-19 bank name, 20-23 bank code, low nibble of 24
            // comm service, 25-52 comm address, 55-57 country code, 58-87 user ID.
            string sCountryCode = ExtractField(vbBnk, 55, 3);
            if (sCountryCode != null)
            {
                // Each setter is wrapped, so a value the contact rejects is skipped without
                // stopping the remaining fields.
                try { aContact.CountryCode = sCountryCode; } catch {}
            }

            // The four bank code bytes become eight hex digits, for example 12 34 56 78 gives
            // "12345678"; all zeros, all FF bytes or four 0x20 bytes count as no bank code.
            string sBankCode = CardHex.FromByteArray(vbBnk, 20, 4);
            if (sBankCode == "00000000" || sBankCode == "FFFFFFFF" || sBankCode == "20202020")
                sBankCode = null;
            if (sBankCode != null)
            {
                try { aContact.BankCode = sBankCode; } catch {}
            }

            string sUserID = ExtractField(vbBnk, 58, 30);
            if (sUserID != null)
            {
                try { aContact.UserID = sUserID; } catch {}
            }

            aContact["BankName"] = ExtractField(vbBnk, 0, 20);

            // Only the low four bits of byte 24 are used, so 0x12 gives service 2.
            FinCommService nCommService = (FinCommService)(vbBnk[24] & 0x0F);
            string sCommAddress = ExtractField(vbBnk, 25, 28);
            if (sCommAddress != null)
            {
                try { aContact.SetCommService(nCommService, sCommAddress); } catch {}
            }
        }

        protected override void OnWriteContact(FinContact aContact, int nContactIndex)
        {
            // The existing record is read first, so bytes not written below keep their card
            // values; if the read fails, nothing is written.
            byte[] vbBnk = _ReadBnk(nContactIndex + 1);
            if (vbBnk == null)
                return;

            InsertField(vbBnk, 55, 3, aContact.CountryCode);
            // A bank code that is not exactly eight hex digits is stored as four zero bytes, which
            // OnReadContact reads back as no bank code.
            string sBankCode = "00000000";
            if (aContact.BankCode != null && aContact.BankCode.Length == 8 && CardHex.IsHex(aContact.BankCode) == true)
                sBankCode = aContact.BankCode;
            CardHex.ToByteArray(sBankCode, vbBnk, 20);
            InsertField(vbBnk, 58, 30, aContact.UserID);
            InsertField(vbBnk, 0, 20, aContact["BankName"]);
            // The whole byte is written here, while OnReadContact keeps only its low four bits.
            vbBnk[24] = (byte)aContact.CommService;
            InsertField(vbBnk, 25, 28, aContact.CommAddress);
            // Bytes 53-54 are passed a null value on every write.
            InsertField(vbBnk, 53, 2, null);

            _UpdateBnk(vbBnk, nContactIndex + 1);
        }

        protected override void OnEraseContact(int nContactIndex)
        {
            byte[] vbBnk = _ReadBnk(nContactIndex + 1);
            if (vbBnk == null)
                return;

            // Every byte of the record is zeroed in place and written back to the same record
            // number.
            for (int i = 0; i < vbBnk.Length; i++)
                vbBnk[i] = 0;
            _UpdateBnk(vbBnk, nContactIndex + 1);
        }

        protected override FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
        {
            FinSecureKey aKey = new FinSecureKey();
            // Cipher and authentication keys take m_nAutD as version and key number 3 on type 1
            // cards; every other key type takes m_nKeyD and key number 2; on type 0 cards the
            // number is 0.
            bool         bAut = ((nKeyType == FinSecureKeyType.UserCipheringKey) || (nKeyType == FinSecureKeyType.UserAuthenticationKey)) ? true : false;

            aKey.KeyType      = nKeyType;
            aKey.KeyState     = FinSecureKeyState.Active;
            aKey.KeyID        = (int)nKeyType;
            if (bAut == true)
            {
                aKey.KeyVersion = m_nAutD;
                aKey.KeyNumber  = (m_nDdvType == 1) ? 3 : 0;
            }
            else
            {
                aKey.KeyVersion = m_nKeyD;
                aKey.KeyNumber  = (m_nDdvType == 1) ? 2 : 0;
            }
            // Identity fields come from the contact, while SignatureID and CID come from state set
            // by OnVerifyPinOK and OnSelectCard.
            aKey.CountryCode  = aContact.CountryCode;
            aKey.BankCode     = aContact.BankCode;
            aKey.UserID       = aContact.UserID;
            aKey.SignatureID  = m_nSignatureID;
            aKey.CID          = m_vbCID;
            return aKey;
        }

        protected override byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
        {
            // The MAC is computed before the counter moves; for example, SignatureID 41 becomes
            // 42, is written to the card as bytes 00 2A and then mirrored in m_nSignatureID.
            byte[] vbSignature = _Mac(vbHash);
            // increment SignatureID and write it
            aKey.SignatureID++;
            _WriteSeq((int)aKey.SignatureID);
            m_nSignatureID = (int)aKey.SignatureID;
            return vbSignature;
        }

        protected override bool OnVerify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
        {
            return true; // we don't verify. smartcard will do that.
        }

        protected override byte[] OnEncrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
        {
            // Encrypt and decrypt both go through _Crypt, so the card receives the same command in
            // either direction.
            return _Crypt(vbData);
        }

        protected override byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
        {
            return _Crypt(vbCrypt);
        }

        private CardPinControl _GetPinControl()
        {
            // PIN verification command with P2 0x81 and a fixed eight-byte data field, with the
            // PIN encoded as ASCII.
            CardPinControl aCtrl = new CardPinControl(
                new CardCommandAPDU(0, 0x20, 0, 0x81, CardHex.ToByteArray("25FFFFFFFFFFFFFF")), 
                CardPinEncoding.Ascii, 
                1);
            aCtrl.MinLength = aCtrl.MaxLength = 5;
            return aCtrl;
        }

        private byte[] _ReadBnk(int nRecNo)
        {
            // Bank records are read by record number with reference byte 0xD4; an error status
            // yields null instead of an exception.
            CardCommandAPDU cmd = new CardCommandAPDU(0, 0xB2, (byte)nRecNo, 0xD4, 0);
            CardResponseAPDU rsp = Card.SendCommandEx(cmd);
            if (rsp.IsError)
                return null;
            return rsp.GetData();
        }

        private void _UpdateBnk(byte[] vbBnk, int nRecNo)
        {
            // Writes to the same record reference as _ReadBnk; error handling is left to
            // SendCommand.
            CardCommandAPDU cmd = new CardCommandAPDU(0, 0xDC, (byte)nRecNo, 0xD4, vbBnk);
            SendCommand(cmd);
        }

        private int _ReadSeq()
        {
            CardCommandAPDU cmd = new CardCommandAPDU(0, 0xB2, 0x01, 0xE4, 0);
            byte[] vbSeq = SendCommand(cmd).GetData();
            // The first two bytes form a big-endian counter, so 01 2C gives 300.
            return (vbSeq[0] << 8) + vbSeq[1];
        }

        private void _WriteSeq(int nSeq)
        {
            // Stores the counter as two big-endian bytes and keeps only the low 16 bits, so 300
            // becomes 01 2C.
            byte[] vbSeq = new byte[2] { (byte)((nSeq >> 8) & 0x000000FF), (byte)(nSeq & 0x000000FF) };
            CardCommandAPDU cmd = new CardCommandAPDU(0, 0xDC, 0x01, 0xE4, vbSeq);
            SendCommand(cmd);
        }

        private int _ReadKeyD()
        {
            int nKeyD = 0;
            // Type 0 cards select file 0x0013 by ID and take byte 4 of record 1; type 1 cards take
            // byte 0 of a single command's response.
            if (m_nDdvType == 0)
            {
                CardCommandAPDU cmd1 = new CardCommandAPDU(0, 0xA4, 0x02, 0x0C, new byte[] { 0x00, 0x13 });
                SendCommand(cmd1);
                CardCommandAPDU cmd2 = new CardCommandAPDU(0, 0xB2, 0x01, 0x04, 5);
                nKeyD = SendCommand(cmd2).GetData()[4];
            }
            else
            {
                CardCommandAPDU cmd = new CardCommandAPDU(0xB0, 0xEE, 0x80, 0x02, 0);
                nKeyD = SendCommand(cmd).GetData()[0];
            }
            return nKeyD;
        }

        private int _ReadAutD()
        {
            int nKeyD = 0;
            // Follows the same pattern as _ReadKeyD, with file 0x0014 and byte 3, or reference
            // 0x03 on type 1 cards.
            if (m_nDdvType == 0)
            {
                CardCommandAPDU cmd1 = new CardCommandAPDU(0, 0xA4, 0x02, 0x0C, new byte[] { 0x00, 0x14 });
                SendCommand(cmd1);
                nKeyD = ReadRecord(1, 0)[3];
            }
            else
            {
                CardCommandAPDU cmd = new CardCommandAPDU(0xB0, 0xEE, 0x80, 0x03, 0);
                nKeyD = SendCommand(cmd).GetData()[0];
            }
            return nKeyD;
        }

        private byte[] _Crypt(byte[] vbData)
        {
            byte[] vbCrypt = new byte[16];
            // The last parameter byte is 0x80 on type 0 cards and 0x83 on type 1 cards.
            CardCommandAPDU cmd = new CardCommandAPDU(0, 0x88, 0, (byte)((m_nDdvType == 0) ? 0x80 : 0x83), 0);
            // part 1
            cmd.SetData(vbData, 0, 8);
            // Data bytes 0-7 and 8-15 are sent as two separate commands and the first eight bytes
            // of each response are joined, so vbData must hold at least 16 bytes; any bytes after
            // that are not used.
            Buffer.BlockCopy(SendCommand(cmd).GetData(), 0, vbCrypt, 0, 8);
            // part 2
            cmd.SetData(vbData, 8, 8);
            Buffer.BlockCopy(SendCommand(cmd).GetData(), 0, vbCrypt, 8, 8);

            return vbCrypt;
        }

        private byte[] _Mac(byte[] vbHash)
        {
            byte[] vbSignature = new byte[8];
            // phase 1
            CardCommandAPDU cmd1 = new CardCommandAPDU(0, 0xDC, 0x01, 0xDC);
            // Hash bytes 8-19 are written first, so vbHash must hold at least 20 bytes.
            cmd1.SetData(vbHash, 8, 12);
            SendCommand(cmd1);

            if (m_nDdvType == 0)
            {
                // Type 0 sends hash bytes 0-7 in their own command, then reads record 1 with class
                // byte 4 and takes response bytes 12-19 as the signature.
                CardCommandAPDU cmd2 = new CardCommandAPDU(0, 0xDA, 0x01, 0x00);
                cmd2.SetData(vbHash, 0, 8);
                SendCommand(cmd2);
                CardCommandAPDU cmd3 = new CardCommandAPDU(4, 0xB2, 1, 0xDC, 0);
                Buffer.BlockCopy(SendCommand(cmd3).GetData(), 12, vbSignature, 0, 8);
            }
            else
            {
                // Type 1 uses one command that carries a fixed prefix, hash bytes 0-7 and a fixed
                // suffix, and takes response bytes 16-23 as the signature.
                CardCommandAPDU cmd2 = new CardCommandAPDU(8, 0xB2, 1, 0xDC, 0);
                cmd2.SetData(new byte[] { 0xBA, 0x0C, 0xB4, 0x0A, 0x87, 0x08 });
                cmd2.AppendData(vbHash, 0, 8);
                cmd2.AppendData(new byte[] { 0x96, 0x01, 0x00 });
                Buffer.BlockCopy(SendCommand(cmd2).GetData(), 16, vbSignature, 0, 8);
            }
            return vbSignature;
        }
    }
}
