/*
 * Models a tag-length-value data object that is either primitive, holding a byte array, or
 * constructed, holding a CryDataObjectList of children, and converts it to and from bytes in three
 * encodings: BER, a one-byte-tag "Simple" form, and ZkaNotepadF0. Parse runs a small state machine
 * over the tag and length bytes, then either copies the value or hands the value range to
 * CryDataObjectList.Parse, which calls back into Parse for each child. Generate and
 * ComputeTotalSize go the other way, recursing through the child list so the length field can be
 * sized before any bytes are written. The ASN.1 helpers build or read primitive objects for common
 * universal types, including sequences and sets stored as already-encoded bytes.
 */
using System;
using System.Globalization;
using System.Text;

namespace Galvira.Crypto
{
    public class CryDataObject
    {
        #region public types

        /// <summary>
        /// Universal-class tag numbers that the ASN.1 helpers write and check; for primitive types
        /// the bare number is the whole one-byte tag.
        /// </summary>
        public const int ASNTYPE_BOOLEAN = 1;
        public const int ASNTYPE_INTEGER = 2;
        public const int ASNTYPE_BITSTRING = 3;
        public const int ASNTYPE_OCTETSTRING = 4;
        public const int ASNTYPE_NULL = 5;
        public const int ASNTYPE_OBJECTIDENTIFIER = 6;
        public const int ASNTYPE_UTF8STRING = 12;
        public const int ASNTYPE_PRINTABLESTRING = 19;
        public const int ASNTYPE_IA5STRING = 22;
        public const int ASNTYPE_UTCTIME = 23;
        public const int ASNTYPE_GENERALIZEDTIME = 24;
        public const int ASNTYPE_BMPSTRING = 30;
        /// <summary>
        /// Sequence and set carry the constructed bit 0x20, so their tags are 0x30 and 0x31, and
        /// Parse turns such tags into list-holding objects.
        /// </summary>
        public const int ASNTYPE_SEQUENCE = 0x10 | ASN_CONSTRUCTED;
        public const int ASNTYPE_SET = 0x11 | ASN_CONSTRUCTED;
        public const int ASN_CONSTRUCTED = 0x20;
        /// <summary>
        /// The class sits in the top two bits of the first tag byte; Parse also uses
        /// ASNCLASS_CONTEXT (0x80) as the "more bytes follow" mask in tags and lengths.
        /// </summary>
        public const int ASNCLASS_UNIVERSAL = 0x00;
        public const int ASNCLASS_APPLICATION = 0x40;
        public const int ASNCLASS_CONTEXT = 0x80;
        public const int ASNCLASS_PRIVATE = 0xC0;

        #endregion

        #region public protperties

        /// <summary>
        /// Tags are kept as up to three bytes packed big-endian into an int, e.g. 0x9F1A. Zero and
        /// anything over 0xFFFFFF are rejected, so Generate never needs more than three tag bytes.
        /// </summary>
        public int Tag
        {
            get { return m_nTag; }
            set
            {
                if (value <= 0 || value > 0xFFFFFF) throw new ArgumentOutOfRangeException();
                m_nTag = value;
            }
        }

        /// <summary>
        /// Counts only the primitive value; a constructed object reports 0 because its children
        /// live in List.
        /// </summary>
        public int Length
        {
            get
            {
                if (m_vbValue != null) return m_vbValue.Length;
                else return 0;
            }
        }

        /// <summary>
        /// Values are capped at 0xFFFF bytes so the encoded length fits the two-byte long form.
        /// Setting a value on a constructed object throws, which keeps value and list mutually
        /// exclusive.
        /// </summary>
        public byte[] Value
        {
            get { return m_vbValue; }
            set
            {
                if (value != null && value.Length > 0xFFFF) throw new ArgumentOutOfRangeException();
                if (m_aList != null) throw new InvalidOperationException();
                m_vbValue = value;
            }
        }

        /// <summary>
        /// Non-null exactly when the object was made by the tag-only constructor, which Parse also
        /// uses for constructed tags.
        /// </summary>
        public CryDataObjectList List
        {
            get { return m_aList; }
        }

        public bool IsConstructed
        {
            get { return (m_aList != null); }
        }
        #endregion
        #region public methods

        #region ctor

        /// <summary>
        /// Creates a primitive object; a null value is allowed and encodes as zero length.
        /// </summary>
        public CryDataObject(int nTag, byte[] vbValue)
        {
            if (nTag <= 0 || nTag > 0xFFFFFF ||
                (vbValue != null && vbValue.Length > 0xFFFF))
                throw new ArgumentOutOfRangeException();
            m_nTag = nTag;
            m_vbValue = vbValue;
            m_aList = null;
        }

        /// <summary>
        /// Creates a constructed object with an empty child list and no value; children are added
        /// through List.
        /// </summary>
        public CryDataObject(int nTag)
        {
            if (nTag <= 0 || nTag > 0xFFFFFF)
                throw new ArgumentOutOfRangeException();
            m_nTag = nTag;
            m_vbValue = null;
            m_aList = new CryDataObjectList();
        }

        #endregion

        #region ASN.1
        public static CryDataObject CreateAsnBoolean(bool fValue)
        {
            // TRUE is encoded as the single byte 0xFF and FALSE as 0x00.
            return new CryDataObject(ASNTYPE_BOOLEAN, new byte[] { fValue ? (byte)0xFF : (byte)0 });
        }

        /// <summary>
        /// Any non-zero byte reads as true. A missing value, or one that is not exactly one byte,
        /// throws; the tag itself is not checked.
        /// </summary>
        public bool GetAsnBoolean()
        {
            if (m_vbValue == null) throw new InvalidOperationException();
            if (m_vbValue.Length != 1) throw new InvalidOperationException();
            return (m_vbValue[0] != 0);
        }

        /// <summary>
        /// Writes the unsigned value big-endian in the fewest bytes, never fewer than one. For
        /// example, 0x1234 gives nSize 2 and the bytes 12 34, and 0 gives the single byte 00.
        /// </summary>
        public static CryDataObject CreateAsnInteger(uint nValue)
        {
            // remove leading zeros
            int nSize = 0;
            if (nValue > 0xFFFFFF) nSize = 4;
            else if (nValue > 0xFFFF) nSize = 3;
            else if (nValue > 0xFF) nSize = 2;
            else nSize = 1;
            byte[] vb = new byte[nSize];
            // Fills the array from its last byte backwards, shifting the value right by one byte
            // on each step.
            while (nSize > 0)
            {
                vb[--nSize] = (byte)(nValue & 0xFF);
                nValue = (nValue >> 8);
            }
            return CreateAsnInteger(vb);
        }
        /// <summary>
        /// The byte width passed to ToBytes comes from nn.GetByteCount(true);
        /// CreateAsnInteger(byte[]) then stores those bytes unchanged.
        /// </summary>
        public static CryDataObject CreateAsnInteger(CryNN nn)
        {
            if (nn == null) throw new ArgumentNullException();
            return CreateAsnInteger(nn.ToBytes(nn.GetByteCount(true)));
        }
        public static CryDataObject CreateAsnInteger(byte[] vb)
        {
            return new CryDataObject(ASNTYPE_INTEGER, vb);
        }
        /// <summary>
        /// Only valid on an INTEGER tag. A null value reads as CryNN.NNZERO; otherwise the bytes go
        /// to CryNN.Decode.
        /// </summary>
        public CryNN GetAsnInteger()
        {
            if (m_nTag != ASNTYPE_INTEGER) throw new InvalidOperationException();
            if (m_vbValue == null) return CryNN.NNZERO;
            return CryNN.Decode(m_vbValue);
        }

        /// <summary>
        /// The value is one byte holding the unused-bit count, followed by the bit bytes: bytes A5
        /// F0 with 4 unused bits become 04 A5 F0. Counts from 0 to 255 are accepted here, but
        /// GetAsnBitString only reads back counts below 8.
        /// </summary>
        public static CryDataObject CreateAsnBitString(byte[] vbBytes, int nUnusedBits)
        {
            if (vbBytes == null) throw new ArgumentNullException();
            if (nUnusedBits < 0 || nUnusedBits > 255) throw new ArgumentException();
            int nSize = vbBytes.Length;
            byte[] vb = new byte[1 + nSize];
            vb[0] = (byte)nUnusedBits;
            Buffer.BlockCopy(vbBytes, 0, vb, 1, nSize);
            return new CryDataObject(ASNTYPE_BITSTRING, vb);
        }
        /// <summary>
        /// Returns the bit bytes without the leading count byte. A null value gives null. A value
        /// with no bit bytes, or with a count of 8 or more, throws FormatException.
        /// </summary>
        public byte[] GetAsnBitString()
        {
            if (m_vbValue == null) return null;
            int nSize = m_vbValue.Length - 1;
            if (nSize < 1) throw new FormatException();
            int nUnusedBits = m_vbValue[0];
            if (nUnusedBits >= 8) throw new FormatException();
            byte[] vb = new byte[nSize];
            Buffer.BlockCopy(m_vbValue, 1, vb, 0, nSize);

            // clear unused bits
            byte mask = (byte)(0xFF << nUnusedBits);
            // The unused bits are the low bits of the last byte. With 2 unused bits the mask is
            // 0xFC, so a last byte F7 becomes F4.
            vb[nSize - 1] &= mask;

            return vb;
        }
        /// <summary>
        /// Packs a 16-bit flag word as the count byte plus two bytes, high byte first. For example,
        /// flags 0x8000 with 15 unused bits give 0F 80 00.
        /// </summary>
        public static CryDataObject CreateAsnBitString(ushort nFlags, int nUnusedBits)
        {
            if (nUnusedBits < 0 || nUnusedBits >= 16) throw new ArgumentException();
            byte[] vb = new byte[3];
            vb[0] = (byte)nUnusedBits;
            vb[1] = (byte)((nFlags >> 8) & 0xFF);
            vb[2] = (byte)(nFlags & 0xFF);
            return new CryDataObject(ASNTYPE_BITSTRING, vb);
        }
        /// <summary>
        /// Reads one or two flag bytes into a 16-bit word with the first byte as the high byte,
        /// then clears the unused low bits. For the value 07 80, nValue is 0x8000, the mask 0xFFFF
        /// shifted by 7 truncates to 0xFF80, and the result is 0x8000. A null value reads as 0.
        /// </summary>
        public ushort GetAsnBitStringUInt16()
        {
            if (m_vbValue == null) return 0;
            int nSize = m_vbValue.Length;
            if (nSize != 2 && nSize != 3) throw new FormatException();
            int nUnusedBits = m_vbValue[0];
            if (nUnusedBits >= 16) throw new FormatException();
            ushort mask = (ushort)(0xFFFF << nUnusedBits);
            ushort nValue = 0;
            switch (nSize)
            {
                case 2:
                    // A single data byte fills the high half, the same position
                    // CreateAsnBitString(ushort, int) gives the first flag byte.
                    nValue = (ushort)(m_vbValue[1] << 8);
                    break;
                case 3:
                    nValue = (ushort)((m_vbValue[1] << 8) | m_vbValue[2]);
                    break;
            }
            return (ushort)(nValue & mask);
        }

        public static CryDataObject CreateAsnOctetString(byte[] vbBytes)
        {
            if (vbBytes == null) throw new ArgumentNullException();
            return new CryDataObject(ASNTYPE_OCTETSTRING, vbBytes);
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, and does not check the tag.
        /// </summary>
        public byte[] GetAsnOctetString()
        {
            return m_vbValue;
        }

        /// <summary>
        /// NULL gets an empty, non-null array, which Generate writes as tag 05 with length 00.
        /// </summary>
        public static CryDataObject CreateAsnNull()
        {
            return new CryDataObject(ASNTYPE_NULL, new byte[0]);
        }

        /// <summary>
        /// Stores the identifier's already-encoded bytes directly as the value; a default struct
        /// gives a null value.
        /// </summary>
        public static CryDataObject CreateAsnObjectIdentifier(CryDataObjectIdentifier tOID)
        {
            return new CryDataObject(ASNTYPE_OBJECTIDENTIFIER, tOID.Value);
        }
        public static CryDataObject CreateAsnObjectIdentifier(string sOID)
        {
            if (sOID == null) throw new ArgumentNullException();
            return CreateAsnObjectIdentifier(new CryDataObjectIdentifier(sOID));
        }
        public static CryDataObject CreateAsnObjectIdentifier(uint[] vnOID)
        {
            if (vnOID == null) throw new ArgumentNullException();
            return CreateAsnObjectIdentifier(new CryDataObjectIdentifier(vnOID));
        }
        /// <summary>
        /// Wraps the raw value bytes without checking the tag; a null value throws from the
        /// identifier constructor.
        /// </summary>
        public CryDataObjectIdentifier GetAsnObjectIdentifier()
        {
            return new CryDataObjectIdentifier(m_vbValue);
        }

        /// <summary>
        /// Converts to UTC first, then writes a two-digit year through seconds plus a literal Z in
        /// ASCII, 13 characters in all.
        /// </summary>
        public static CryDataObject CreateAsnUtcTime(DateTime tTime)
        {
            // load YY-MM-DD-HH-MM-SS-Z
            string s = tTime.ToUniversalTime().ToString("yyMMddHHmmssZ", DateTimeFormatInfo.InvariantInfo);
            return CreateAsnString(ASNTYPE_UTCTIME, s);
        }
        /// <summary>
        /// Chooses an exact parse pattern by string length and prefixes "20", so two-digit years
        /// land in 2000–2099. A 13-character value, as CreateAsnUtcTime writes, uses
        /// yyyyMMddHHmmssZ. An empty string, an unlisted length or a failed parse returns
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetAsnUtcTime()
        {
            string s = GetAsnString();
            DateTime tTime = DateTime.MinValue;
            if (!string.IsNullOrEmpty(s))
            {
                // For lengths 15 and 17, a trailing Z selects a fractional-seconds pattern;
                // without it, an offset (zzz) pattern is used.
                bool fZ = s.EndsWith("Z"); // UTC time?
                switch (s.Length)
                {
                    case 11: // YMDhm -
                        tTime = _TryParseDate("20" + s, "yyyyMMddHHmmZ");
                        break;
                    case 13: // YMDhms -
                        tTime = _TryParseDate("20" + s, "yyyyMMddHHmmssZ");
                        break;
                    case 15: // YMDhms-zzz -
                        tTime = _TryParseDate("20" + s, fZ ? "yyyyMMddHHmmss.fZ" : "yyyyMMddHHmmzzz");
                        break;
                    case 16: // YMDhms.f -
                        tTime = _TryParseDate("20" + s, "yyyyMMddHHmmss.ffZ");
                        break;
                    case 17: // YMDhms.f-zzz 
                        tTime = _TryParseDate("20" + s, fZ ? "yyyyMMddHHmmss.fffZ" : "yyyyMMddHHmmsszzz");
                        break;
                }
            }
            return tTime;
        }

        /// <summary>
        /// Works like CreateAsnUtcTime but writes a four-digit year, giving 15 ASCII characters.
        /// </summary>
        public static CryDataObject CreateAsnGeneralizedTime(DateTime tTime)
        {
            // load YYYY-MM-DD-HH-MM-SS-Z
            string s = tTime.ToUniversalTime().ToString("yyyyMMddHHmmssZ", DateTimeFormatInfo.InvariantInfo);
            return CreateAsnString(ASNTYPE_GENERALIZEDTIME, s);
        }
        /// <summary>
        /// Lengths 13, 18 and 19, and lengths 15 and 17 ending in Z, parse as four-digit years.
        /// Length 11 and the offset forms of 15 and 17 get "20" prepended as two-digit years.
        /// Failures return DateTime.MinValue.
        /// </summary>
        public DateTime GetAsnGeneralizedTime()
        {
            string s = GetAsnString();
            DateTime tTime = DateTime.MinValue;
            if (!string.IsNullOrEmpty(s))
            {
                bool fZ = s.EndsWith("Z"); // UTC time?
                switch (s.Length)
                {
                    case 11: // YMDhm -
                        tTime = _TryParseDate("20" + s, "yyyyMMddHHmmZ");
                        break;
                    case 13: // YMDhm 
                        tTime = _TryParseDate(s, "yyyyMMddHHmmZ");
                        break;
                    case 15: // YMDhms -
                        if (fZ)
                            tTime = _TryParseDate(s, "yyyyMMddHHmmssZ");
                        else
                            tTime = _TryParseDate("20" + s, "yyyyMMddHHmmzzz");
                        break;
                    case 17: // YMDhms-zzz 
                        if (fZ)
                            tTime = _TryParseDate(s, "yyyyMMddHHmmss.fZ");
                        else
                            tTime = _TryParseDate("20" + s, "yyyyMMddHHmmsszzz");
                        break;
                    case 18: // YMDhms.f -
                        tTime = _TryParseDate(s, "yyyyMMddHHmmss.ffZ");
                        break;
                    case 19: // YMDhms.f-zzz 
                        tTime = _TryParseDate(s, "yyyyMMddHHmmss.fffZ");
                        break;
                }
            }
            return tTime;
        }

        /// <summary>
        /// Maps the ASN.1 string type to a text encoding: UTF-8, ASCII for printable, IA5 and both
        /// time types, or big-endian UTF-16 for BMP. Any other type throws ArgumentException.
        /// </summary>
        public static CryDataObject CreateAsnString(int nAsnType, string sString)
        {
            byte[] vb;
            switch (nAsnType)
            {
                case ASNTYPE_UTF8STRING:
                    vb = Encoding.UTF8.GetBytes(sString);
                    break;
                case ASNTYPE_PRINTABLESTRING:
                case ASNTYPE_IA5STRING:
                case ASNTYPE_UTCTIME:
                case ASNTYPE_GENERALIZEDTIME:
                    vb = Encoding.ASCII.GetBytes(sString);
                    break;
                case ASNTYPE_BMPSTRING:
                    vb = Encoding.BigEndianUnicode.GetBytes(sString);
                    break;
                default:
                    throw new ArgumentException();
            }
            return new CryDataObject(nAsnType, vb);
        }
        /// <summary>
        /// Decodes by the object's own tag, and unknown tags fall back to ASCII instead of failing.
        /// ToString relies on this to show any value. Returns null only when there is no value.
        /// </summary>
        public string GetAsnString()
        {
            string s = null;

            if (m_vbValue != null)
            {
                switch (m_nTag)
                {
                    case ASNTYPE_UTF8STRING:
                        s = Encoding.UTF8.GetString(m_vbValue);
                        break;
                    case ASNTYPE_PRINTABLESTRING:
                    case ASNTYPE_IA5STRING:
                    case ASNTYPE_UTCTIME:
                    case ASNTYPE_GENERALIZEDTIME:
                        s = Encoding.ASCII.GetString(m_vbValue);
                        break;
                    case ASNTYPE_BMPSTRING:
                        s = Encoding.BigEndianUnicode.GetString(m_vbValue);
                        break;
                    default:
                        s = Encoding.ASCII.GetString(m_vbValue);
                        break;
                }
            }
            return s;
        }

        /// <summary>
        /// Encodes aDO in BER and stores those bytes as the primitive value of a new object tagged
        /// nTag. The wrapper therefore has no List, and later changes to aDO are not reflected in
        /// it.
        /// </summary>
        public static CryDataObject CreateAsnExplicitTag(int nTag, CryDataObject aDO)
        {
            if (aDO == null) throw new ArgumentNullException();
            byte[] vbData = aDO.Generate(CryDataObjectEncoding.BER);
            return new CryDataObject(nTag, vbData);
        }

        /// <summary>
        /// The list is serialised immediately, so the result is a primitive object with tag 0x30
        /// whose value is the BER bytes, and later changes to aList are not reflected. Parsing the
        /// generated bytes back yields a constructed object instead.
        /// </summary>
        public static CryDataObject CreateAsnSequence(CryDataObjectList aList)
        {
            if (aList == null) throw new ArgumentNullException();
            byte[] vbData = aList.Generate(CryDataObjectEncoding.BER);
            return new CryDataObject(ASNTYPE_SEQUENCE, vbData);
        }

        /// <summary>
        /// Same as CreateAsnSequence but with tag 0x31; the children keep the list's order.
        /// </summary>
        public static CryDataObject CreateAsnSet(CryDataObjectList aList)
        {
            if (aList == null) throw new ArgumentNullException();
            byte[] vbData = aList.Generate(CryDataObjectEncoding.BER);
            return new CryDataObject(ASNTYPE_SET, vbData);
        }
        #endregion

        #region integer

        /// <summary>
        /// Reads up to four value bytes as a big-endian two's-complement number: the first byte is
        /// sign-extended and later bytes are shifted in. FF 00 gives -1, then -256, then -256 + 0 =
        /// -256; 01 00 gives 256. More than four bytes throws, and null gives 0.
        /// </summary>
        public int GetIntegerValue()
        {
            if (m_vbValue == null) return 0;
            int nLength = m_vbValue.Length;
            if (nLength > 4) throw new FormatException();
            int nValue = 0;
            for (int xx = 0; xx < nLength; xx++)
                if (xx == 0) nValue = (sbyte)m_vbValue[0]; // Vorzeichen-Erweiterung!
                else { nValue <<= 8; nValue += m_vbValue[xx]; }
            return nValue;
        }

        #endregion

        #region string

        /// <summary>
        /// Decodes the value with the caller's encoding; a null value gives null.
        /// </summary>
        public string GetStringValue(Encoding aEncoding)
        {
            if (aEncoding == null) throw new ArgumentNullException();
            if (m_vbValue == null) return null;
            return aEncoding.GetString(m_vbValue, 0, m_vbValue.Length);
        }

        /// <summary>
        /// A null string clears the value. Constructed objects throw, which keeps value and list
        /// exclusive.
        /// </summary>
        public void SetStringValue(Encoding aEncoding, string sValue)
        {
            if (aEncoding == null) throw new ArgumentNullException();
            if (m_aList != null) throw new InvalidOperationException();
            if (sValue == null) { m_vbValue = null; return; }
            m_vbValue = aEncoding.GetBytes(sValue);
        }
        #endregion

        #region encode and decode
        /// <summary>
        /// The value size is computed first because the size of the length field depends on it; for
        /// constructed objects this recurses through the child list.
        /// </summary>
        public int ComputeTotalSize(CryDataObjectEncoding nEncoding)
        {
            int nValueSize = _ComputeValueSize(nEncoding);
            int nTagSize = _ComputeTagSize(nEncoding);
            int nLengthSize = _ComputeLengthSize(nEncoding, nValueSize);
            return nTagSize + nLengthSize + nValueSize;
        }

        /// <summary>
        /// Parses one object from the window vbData[nOffset, nOffset+nLength) and moves both ref
        /// arguments past what it consumed, so CryDataObjectList.Parse can call it in a loop.
        /// Returns null when the window is empty or holds only 0x00/0xFF filler bytes. A header cut
        /// short, or a value running past the window, throws FormatException.
        /// </summary>
        public static CryDataObject Parse(byte[] vbData, ref int nOffset, ref int nLength,
            CryDataObjectEncoding nEncoding)
        {
            if (vbData == null) throw new ArgumentNullException();
            if (nOffset < 0 || nLength < 0 || nLength > 0xFFFF ||
                nOffset > vbData.Length || nOffset + nLength > vbData.Length)
                throw new ArgumentOutOfRangeException();
            FsmState nState = FsmState.FsmBeginTag;
            int nTag = 0;
            int nSize = 0;
            int nSizeBytes = 0;
            bool fConstructed = false;
            // Each pass consumes one header byte; the loop stops once the state reaches FsmAtData
            // or the window is used up.
            while (nState != FsmState.FsmAtData && nLength > 0)
            {
                byte b = vbData[nOffset];
                switch (nState)
                {
                    case FsmState.FsmBeginTag:
                        {
                            // Filler bytes before a tag are skipped; the offset still advances at
                            // the bottom of the loop.
                            if (b == 0x00 || b == 0xFF) break;
                            nTag = b;
                            // Simple encoding has one-byte tags and never builds constructed
                            // objects.
                            if (nEncoding == CryDataObjectEncoding.Simple)
                                nState = FsmState.FsmBeginLength;
                            else
                            {
                                // Under ZkaNotepadF0, tag 0xE0 is read as primitive even though
                                // its constructed bit is set.
                                if (nEncoding == CryDataObjectEncoding.ZkaNotepadF0)
                                    fConstructed = ((b & ASN_CONSTRUCTED) != 0 && b != 0xE0);
                                else
                                    fConstructed = ((b & ASN_CONSTRUCTED) != 0);
                                // If the low five bits are all set, the tag continues in the
                                // following bytes.
                                if ((b & 0x1F) == 0x1F)
                                    nState = FsmState.FsmContinueTag;
                                else
                                    nState = FsmState.FsmBeginLength;
                            }
                        }
                        break;
                    case FsmState.FsmContinueTag:
                        {
                            // Each further tag byte is shifted in, and bit 0x80 set means another
                            // byte follows. 9F 1A ends after 1A and gives tag 0x9F1A. A third byte
                            // is accepted only if it ends the tag.
                            if (b == 0x00) throw new FormatException("BER-TLV tag must not contain nul byte!");
                            nTag <<= 8;
                            nTag |= b;
                            if ((b & ASNCLASS_CONTEXT) == 0)
                                nState = FsmState.FsmBeginLength;
                            else if (nTag >= 0x010000) throw new FormatException
                                    ("Only BER-TLV tags with a maximum length of three bytes are supported!");
                        }
                        break;
                    case FsmState.FsmBeginLength:
                        {
                            // Simple lengths are one byte from 0x00 to 0xFE, or 0xFF followed by
                            // two big-endian length bytes.
                            if (nEncoding == CryDataObjectEncoding.Simple)
                            {
                                if (b == 0xFF) { nSizeBytes = 2; nState = FsmState.FsmCollectLength; }
                                else { nSize = b; nState = FsmState.FsmAtData; }
                            }
                            else
                            {
                                // BER short form: with bit 0x80 clear, the byte is the length
                                // itself. Long form: the low bits give the number of length bytes
                                // that follow, limited to 1 or 2, so lengths stay within 0xFFFF.
                                if ((b & ASNCLASS_CONTEXT) == 0)
                                { nSize = (b & 0x7F); nState = FsmState.FsmAtData; }
                                else
                                {
                                    nSizeBytes = (b & 0x7F);
                                    if (nSizeBytes == 0) throw new FormatException("Illegal BER-TLV length field encoding!");
                                    if (nSizeBytes > 2) throw new FormatException("Size of BER-TLV length field exceeds max limit!");
                                    nState = FsmState.FsmCollectLength;
                                }
                            }
                        }
                        break;
                    case FsmState.FsmCollectLength:
                        {
                            // Length bytes are big-endian: 82 01 2C gives nSize 0x012C = 300.
                            nSize <<= 8;
                            nSize += b;
                            nSizeBytes--;
                            if (nSizeBytes == 0) nState = FsmState.FsmAtData;
                        }
                        break;
                }
                nOffset++;
                nLength--;
            }
            // Running out of bytes before any tag means nothing is left to parse, which is how a
            // list parse ends.
            if (nState == FsmState.FsmBeginTag) return null;
            if (nState != FsmState.FsmAtData) throw new FormatException("Incomplete TLV header!");
            // ZkaNotepadF0 lets the value run past the caller's window as long as it fits in the
            // array. It widens nLength so the subtraction below cannot go negative.
            if (nEncoding == CryDataObjectEncoding.ZkaNotepadF0)
            {
                if (nSize > vbData.Length - nOffset) throw new FormatException("Incomplete TLV data object!");
                if (nSize > nLength) nLength = nSize;
            }
            else
            {
                if (nSize > nLength) throw new FormatException("Incomplete TLV data object!");
            }
            CryDataObject aDO;
            // For a constructed tag, the value bytes are first removed from the caller's window.
            // The child list then parses exactly nSize bytes from nOffset and moves nOffset past
            // them. For example, 30 03 02 01 05 yields a constructed 0x30 with one INTEGER child
            // whose value is 05.
            if (fConstructed)
            {
                aDO = new CryDataObject(nTag);
                nLength -= nSize;
                aDO.List.Parse(vbData, ref nOffset, ref nSize, nEncoding);
            }
            else if (nSize > 0)
            {
                byte[] vbValue = new byte[nSize];
                Buffer.BlockCopy(vbData, nOffset, vbValue, 0, nSize);
                nOffset += nSize;
                nLength -= nSize;
                aDO = new CryDataObject(nTag, vbValue);
            }
            else aDO = new CryDataObject(nTag, null);
            return aDO;
        }

        /// <summary>
        /// Parses one BER object from the start of the array, skipping leading filler; any bytes
        /// after that object are ignored.
        /// </summary>
        public static CryDataObject Parse(byte[] vbData)
        {
            if (vbData == null) throw new ArgumentNullException();
            int nOffset = 0;
            int nLength = vbData.Length;
            return Parse(vbData, ref nOffset, ref nLength, CryDataObjectEncoding.BER);
        }

        /// <summary>
        /// Same as Parse(byte[]) but uses the Simple encoding.
        /// </summary>
        public static CryDataObject ParseSimple(byte[] vbData)
        {
            if (vbData == null) throw new ArgumentNullException();
            int nOffset = 0;
            int nLength = vbData.Length;
            return Parse(vbData, ref nOffset, ref nLength, CryDataObjectEncoding.Simple);
        }

        /// <summary>
        /// Builds tag, length and value in one buffer. Constructed objects regenerate their
        /// children here, so the output reflects the list's current contents.
        /// </summary>
        public byte[] Generate(CryDataObjectEncoding nEncoding)
        {
            // compute value data
            byte[] vbValue = (m_aList != null) ? m_aList.Generate(nEncoding) : m_vbValue;
            int nValueLength = (vbValue != null) ? vbValue.Length : 0;

            // compute tag and length lengths
            int nTagLength = _ComputeTagSize(nEncoding);
            int nLengthLength = _ComputeLengthSize(nEncoding, nValueLength);

            // generate result
            byte[] vbData = new byte[nTagLength + nLengthLength + nValueLength];

            // encode tag
            if (nTagLength == 1) vbData[0] = (byte)m_nTag;
            else if (nTagLength == 2)
            {
                // Multi-byte tags are written big-endian from the packed int, so 0x9F1A becomes 9F
                // 1A.
                vbData[0] = (byte)((m_nTag >> 8) & 0xFF);
                vbData[1] = (byte)(m_nTag & 0xFF);
            }
            else
            {
                vbData[0] = (byte)((m_nTag >> 16) & 0xFF);
                vbData[1] = (byte)((m_nTag >> 8) & 0xFF);
                vbData[2] = (byte)(m_nTag & 0xFF);
            }

            // encode length
            if (nLengthLength == 1) vbData[nTagLength] = (byte)nValueLength;
            else if (nLengthLength == 2)
            {
                // The 0x81 form with one length byte covers lengths 0x80–0xFF in BER, and every
                // length for tag 0xF0 under ZkaNotepadF0.
                vbData[nTagLength] = 0x81;
                vbData[nTagLength + 1] = (byte)(nValueLength & 0xFF);
            }
            else
            {
                // For a three-byte length field, Simple marks it with 0xFF and BER with 0x82,
                // followed by the length high byte first.
                if (nEncoding == CryDataObjectEncoding.Simple) vbData[nTagLength] = 0xFF;
                else vbData[nTagLength] = 0x82;
                vbData[nTagLength + 1] = (byte)((nValueLength >> 8) & 0xFF);
                vbData[nTagLength + 2] = (byte)(nValueLength & 0xFF);
            }

            // add value
            if (vbValue != null)
                Buffer.BlockCopy(vbValue, 0, vbData, nTagLength + nLengthLength, nValueLength);

            return vbData;
        }

        #endregion

        #region others
        /// <summary>
        /// Only constructed objects can be searched. The search starts at the children, so this
        /// object's own tag never matches.
        /// </summary>
        public CryDataObject Find(int nTag, bool fRecurse)
        {
            if (!IsConstructed) throw new InvalidOperationException
                ("Cannot find another data object inside primitive data object!");
            return m_aList.Find(nTag, fRecurse);
        }

        public override string ToString()
        {
            return ToString(0);
        }

        /// <summary>
        /// Prints the tag and value length in hex; for primitives it then adds the value in hex and
        /// as text from GetAsnString. Children follow on their own lines, each indented four more
        /// spaces.
        /// </summary>
        public string ToString(int nIndent)
        {
            StringBuilder aText = new StringBuilder();
            string sIndent = new string(' ', nIndent);
            aText.Append(sIndent);
            if (m_nTag >= 0x0100) aText.Append(CryUtil.HexFromWord(m_nTag));
            else aText.Append(CryUtil.HexFromByte((byte)m_nTag));
            aText.Append('-');
            aText.Append(Length.ToString("X2", NumberFormatInfo.InvariantInfo));
            if (m_vbValue != null)
            {
                aText.Append('-');
                aText.Append(CryUtil.HexFromByteArray(m_vbValue));
                aText.Append(" (");
                aText.Append(GetAsnString());
                aText.Append(')');
            }
            if (m_aList != null)
            {
                foreach (CryDataObject aDO in m_aList)
                {
                    aText.AppendLine();
                    aText.Append(aDO.ToString(nIndent + 4));
                }
            }
            aText.AppendLine();
            return aText.ToString();
        }

        #endregion

        #endregion
        #region private types
        /// <summary>
        /// These are the states of Parse's header reader, in reading order. FsmContinueTag and
        /// FsmCollectLength repeat for multi-byte tags and lengths.
        /// </summary>
        private enum FsmState
        {
            FsmBeginTag,
            FsmContinueTag,
            FsmBeginLength,
            FsmCollectLength,
            FsmAtData
        }
        #endregion
        #region private methods

        /// <summary>
        /// Simple tags must fit one byte and stay below 0xFF, which Parse would skip as filler. BER
        /// and ZkaNotepadF0 use one to three bytes depending on the tag's magnitude.
        /// </summary>
        private int _ComputeTagSize(CryDataObjectEncoding nEncoding)
        {
            switch (nEncoding)
            {
                case CryDataObjectEncoding.Simple:
                    if (m_nTag > 0xFE) throw new FormatException();
                    return 1;
                case CryDataObjectEncoding.BER:
                case CryDataObjectEncoding.ZkaNotepadF0:
                    if (m_nTag >= 0x010000) return 3;
                    else if (m_nTag >= 0x0100) return 2;
                    else return 1;
                default:
                    throw new InvalidProgramException();
            }
        }

        /// <summary>
        /// Returns the byte count of the length field. Simple uses 1 for lengths up to 254,
        /// otherwise 3. BER uses 1 up to 0x7F, 2 up to 0xFF, otherwise 3; a 200-byte BER value
        /// therefore needs 81 C8.
        /// </summary>
        private int _ComputeLengthSize(CryDataObjectEncoding nEncoding, int nValueSize)
        {
            switch (nEncoding)
            {
                case CryDataObjectEncoding.Simple:
                    if (nValueSize > 254) return 3;
                    else return 1;
                // ZkaNotepadF0 always writes tag 0xF0 in the 0x81 form and throws FormatException
                // above 0xFF; other tags fall through to BER.
                case CryDataObjectEncoding.ZkaNotepadF0:
                    if (m_nTag == 0xF0) // only for "F0" tag!
                    {
                        if (nValueSize > 0xFF) throw new FormatException();
                        else return 1 + 1;
                    }
                    else goto case CryDataObjectEncoding.BER;
                case CryDataObjectEncoding.BER:
                    if (nValueSize > 0xFF) return 1 + 2;
                    else if (nValueSize > 0x7F) return 1 + 1;
                    else return 1;
                default:
                    throw new InvalidProgramException();
            }
        }

        /// <summary>
        /// Constructed objects measure their children's full encodings; primitives measure the raw
        /// value.
        /// </summary>
        private int _ComputeValueSize(CryDataObjectEncoding nEncoding)
        {
            if (m_aList != null) return m_aList.ComputeTotalSize(nEncoding);
            return (m_vbValue == null) ? 0 : m_vbValue.Length;
        }

        /// <summary>
        /// Advances the window past 0x00 and 0xFF bytes, the same bytes Parse skips before a tag.
        /// </summary>
        private static void _SkipEmpty(byte[] vbData, ref int nOffset, ref int nLength)
        {
            while (nLength > 0)
            {
                if (vbData[nOffset] != 0x00 && vbData[nOffset] != 0xFF) break;
                nOffset++;
                nLength--;
            }
        }
        #endregion
        #region variables

        /// <summary>
        /// m_vbValue and m_aList are exclusive: m_aList is non-null only for constructed objects,
        /// which never hold a value.
        /// </summary>
        private int m_nTag;
        private byte[] m_vbValue;
        private CryDataObjectList m_aList;
        /// <summary>
        /// Format info shared by every date parse; it is created once in the static constructor.
        /// </summary>
        private static DateTimeFormatInfo g_aCertDateFormatInfo;
        #endregion

        #region stuff

        static CryDataObject()
        {
            g_aCertDateFormatInfo = new DateTimeFormatInfo();
        }

        /// <summary>
        /// Parses with the exact pattern, treating times without an offset as UTC and returning
        /// UTC. TryParseExact leaves DateTime.MinValue on failure, and callers pass that through.
        /// </summary>
        private static DateTime _TryParseDate(string s, string sFormat)
        {
            DateTime tTime = DateTime.MinValue;
            if (!string.IsNullOrEmpty(s))
            {
                DateTime.TryParseExact(s, sFormat, g_aCertDateFormatInfo,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out tTime);
            }
            return tTime;
        }
        #endregion
    }
}
