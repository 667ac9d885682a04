/*
 * Holds an object identifier as its BER content bytes and converts between those bytes, integer
 * arcs and dotted text. The constructors encode once with _Encode, while ToString decodes through
 * _Decode each time. Equality and hashing both work on the encoded bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Galvira.Crypto
{

    public struct CryDataObjectIdentifier
    {
        /// <summary>
        /// True only for a default struct, since every constructor either sets the bytes or throws.
        /// </summary>
        public bool IsNull { get { return (f_vbValue == null); } }
        public byte[] Value { get { return f_vbValue; } }

        public CryDataObjectIdentifier(byte[] vbValue)
        {
            if (vbValue == null) throw new ArgumentNullException();
            f_vbValue = vbValue;
        }

        /// <summary>
        /// At least three arcs are required, and the first two must fit into the single combined
        /// first byte.
        /// </summary>
        public CryDataObjectIdentifier(params UInt32[] vnOID)
        {
            if (vnOID == null) throw new ArgumentNullException();
            if (vnOID.Length < 3) throw new ArgumentException();
            f_vbValue = _Encode(vnOID);
        }

        /// <summary>
        /// Dotted text such as 1.2.840.113549 is split on dots, and each part is parsed with
        /// invariant culture. A malformed or too-large part throws from UInt32.Parse.
        /// </summary>
        public CryDataObjectIdentifier(string sOID)
        {
            if (sOID == null) throw new ArgumentNullException();
            string[] vs = sOID.Split('.');
            int nCount = vs.Length;
            if (nCount < 3) throw new ArgumentException();
            uint[] vn = new uint[nCount];
            for (int xx = 0; xx < nCount; xx++) vn[xx] = UInt32.Parse(vs[xx], NumberFormatInfo.InvariantInfo);
            f_vbValue = _Encode(vn);
        }

        /// <summary>
        /// Equality is decided by CryUtil.CompareBytes on the two encoded byte arrays.
        /// </summary>
        public override bool Equals(object obj)
        {
            CryDataObjectIdentifier other = (CryDataObjectIdentifier)obj;
            return CryUtil.CompareBytes(this.f_vbValue, other.Value);
        }

        /// <summary>
        /// Starts at 17 and mixes in each byte as hash*31+b, wrapping on overflow; the default
        /// struct hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (f_vbValue == null) return 0;
            int nHash = 17;
            foreach (byte b in f_vbValue) nHash = unchecked(nHash * 31 + b);
            return nHash;
        }

        public static bool operator ==(CryDataObjectIdentifier obj1, CryDataObjectIdentifier obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(CryDataObjectIdentifier obj1, CryDataObjectIdentifier obj2)
        {
            return !obj1.Equals(obj2);
        }

        public override string ToString()
        {
            uint[] vnOID = _Decode(f_vbValue);
            StringBuilder sb = new StringBuilder(128);
            for (int xx = 0; xx < vnOID.Length; xx++)
            {
                if (xx != 0) sb.Append('.');
                sb.Append(vnOID[xx]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first byte is first*40+second, so 1.2 gives 42 (0x2A); the second arc must be below
        /// 40 and the sum at most 0x7F. Each later arc is written in base 128, most significant
        /// group first, with 0x80 set on every byte but the last. For example, 840 = 6*128+72 gives
        /// 86 48.
        /// </summary>
        private static byte[] _Encode(uint[] vnOID)
        {
            List<byte> vb = new List<byte>(16);
            uint nSumB0 = vnOID[0];
            uint nSumB1 = vnOID[1];
            if (nSumB1 >= 40) throw new ArgumentException();
            uint nValue = (nSumB0 * 40) + nSumB1;
            if (nValue > 0x7F) throw new ArgumentException();
            vb.Add((byte)nValue);

            for (int xx = 2; xx < vnOID.Length; xx++)
            {
                nValue = vnOID[xx];
                int nByteCount;
                if (nValue > 0x0FFFFFFF) nByteCount = 5;
                else if (nValue > 0x001FFFFF) nByteCount = 4;
                else if (nValue > 0x00003FFF) nByteCount = 3;
                else if (nValue > 0x0000007F) nByteCount = 2;
                else nByteCount = 1;
                byte[] vbValue = new byte[nByteCount];
                while (nValue > 0x7F)
                {
                    vbValue[--nByteCount] = (byte)(nValue & 0x7F);
                    nValue >>= 7;
                }
                vbValue[--nByteCount] = (byte)(nValue);
                for (int yy = 0; yy < vbValue.Length - 1; yy++) vbValue[yy] |= 0x80;
                vb.AddRange(vbValue);
            }
            return vb.ToArray();
        }

        /// <summary>
        /// Reverses _Encode: the first byte splits by 40, then 7-bit groups accumulate until a byte
        /// below 0x80 ends an arc. Leftover non-zero bits at the end throw ArgumentException.
        /// </summary>
        private static uint[] _Decode(byte[] vb)
        {
            List<uint> vn = new List<uint>(16);
            byte b0 = vb[0];
            if (b0 > 0x7F) throw new ArgumentException();
            uint nSumB0 = (uint)(b0 / 40);
            uint nSumB1 = (uint)(b0 % 40);
            vn.Add(nSumB0);
            vn.Add(nSumB1);

            uint nValue = 0;
            for (int xx = 1; xx < vb.Length; xx++)
            {
                byte b = vb[xx];
                nValue <<= 7;
                nValue += (uint)((b & 0x7F));
                if (b < 0x80)
                {
                    vn.Add(nValue);
                    nValue = 0;
                }
            }
            if (nValue != 0) throw new ArgumentException();
            return vn.ToArray();
        }

        private byte[] f_vbValue;
    }
}
