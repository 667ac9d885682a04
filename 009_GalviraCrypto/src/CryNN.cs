using System;
using System.Numerics;

namespace Galvira.Crypto
{
    /// <summary>
    /// CryNN is a natural number of any size, as RSA and ASN.1 integers need it. Byte forms are
    /// big endian and unsigned; the arithmetic is done by System.Numerics.BigInteger.
    /// </summary>
    public class CryNN : IComparable<CryNN>
    {
        public static readonly CryNN NNZERO = new CryNN(BigInteger.Zero);
        public static readonly CryNN NNONE = new CryNN(BigInteger.One);
        /// <summary>
        /// The fourth Fermat number, 65537, the usual RSA public exponent.
        /// </summary>
        public static readonly CryNN NNFERMAT4 = new CryNN(new BigInteger(65537));

        private BigInteger m_nValue;

        //---------------------------------------------------------------------

        private CryNN(BigInteger nValue)
        {
            if (nValue.Sign < 0)
            {
                throw new ArithmeticException();
            }
            m_nValue = nValue;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Reads a big endian unsigned number.
        /// </summary>
        public static CryNN Decode(byte[] vbData)
        {
            if (vbData == null)
            {
                throw new ArgumentNullException();
            }
            return Decode(vbData, 0, vbData.Length);
        }

        public static CryNN Decode(byte[] vbData, int nOffset, int nLength)
        {
            if (vbData == null)
            {
                throw new ArgumentNullException();
            }
            // BigInteger reads little endian two's complement: reverse and add a zero sign byte.
            byte[] vbLittle = new byte[nLength + 1];
            for (int i = 0; i < nLength; i++)
            {
                vbLittle[i] = vbData[nOffset + nLength - 1 - i];
            }
            return new CryNN(new BigInteger(vbLittle));
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Number of bytes needed for the value (0 for zero).
        /// </summary>
        public int Bytes
        {
            get { return (Bits + 7) / 8; }
        }

        /// <summary>
        /// Number of significant bits (0 for zero).
        /// </summary>
        public int Bits
        {
            get
            {
                int nBits = 0;
                byte[] vb = m_nValue.ToByteArray();
                int i = vb.Length - 1;
                while (i >= 0 && vb[i] == 0)
                {
                    i--;
                }
                if (i < 0)
                {
                    return 0;
                }
                nBits = i * 8;
                int nTop = vb[i];
                while (nTop != 0)
                {
                    nBits++;
                    nTop >>= 1;
                }
                return nBits;
            }
        }

        /// <summary>
        /// True for the value zero.
        /// </summary>
        public bool IsZero()
        {
            return m_nValue.IsZero;
        }

        /// <summary>
        /// Number of bytes of the big endian form; with fSigned one more where the top bit is set,
        /// so the form reads as a positive two's complement number (ASN.1 INTEGER).
        /// </summary>
        public int GetByteCount(bool fSigned)
        {
            int nBytes = Bytes;
            if (nBytes == 0)
            {
                return 1;
            }
            if (fSigned && (Bits % 8) == 0)
            {
                nBytes++;
            }
            return nBytes;
        }

        /// <summary>
        /// The 32-bit digit i, counted from the least significant end.
        /// </summary>
        public uint this[int i]
        {
            get { return (uint)((m_nValue >> (32 * i)) & uint.MaxValue); }
        }

        /// <summary>
        /// Drops leading zero digits; the value keeps no such digits, so nothing is left to do.
        /// </summary>
        public void Trim()
        {
        }

        public CryNN Clone()
        {
            return new CryNN(m_nValue);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Big endian bytes, as few as the value needs (one zero byte for zero).
        /// </summary>
        public byte[] ToBytes()
        {
            return ToBytes(Math.Max(1, Bytes));
        }

        /// <summary>
        /// Big endian bytes, left padded with zeros to nLength.
        /// </summary>
        public byte[] ToBytes(int nLength)
        {
            byte[] vb = new byte[nLength];
            Encode(vb, 0, nLength);
            return vb;
        }

        /// <summary>
        /// Writes the value big endian into nLength bytes at nOffset, left padded with zeros.
        /// </summary>
        public void Encode(byte[] vbTarget, int nOffset, int nLength)
        {
            if (vbTarget == null)
            {
                throw new ArgumentNullException();
            }
            if (Bytes > nLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] vbLittle = m_nValue.ToByteArray();
            for (int i = 0; i < nLength; i++)
            {
                vbTarget[nOffset + nLength - 1 - i] = (i < vbLittle.Length) ? vbLittle[i] : (byte)0;
            }
        }

        //---------------------------------------------------------------------

        public static CryNN Add(CryNN a, CryNN b)
        {
            return new CryNN(a.m_nValue + b.m_nValue);
        }

        public static CryNN Sub(CryNN a, CryNN b)
        {
            return new CryNN(a.m_nValue - b.m_nValue);
        }

        public static CryNN Mult(CryNN a, CryNN b)
        {
            return new CryNN(a.m_nValue * b.m_nValue);
        }

        public static CryNN Mod(CryNN a, CryNN nnModulus)
        {
            return new CryNN(BigInteger.Remainder(a.m_nValue, nnModulus.m_nValue));
        }

        public static CryNN ModMult(CryNN a, CryNN b, CryNN nnModulus)
        {
            return new CryNN(BigInteger.Remainder(a.m_nValue * b.m_nValue, nnModulus.m_nValue));
        }

        public static CryNN ModExp(CryNN nnBase, CryNN nnExponent, CryNN nnModulus)
        {
            return new CryNN(BigInteger.ModPow(nnBase.m_nValue, nnExponent.m_nValue, nnModulus.m_nValue));
        }

        /// <summary>
        /// The inverse of a modulo nnModulus; a and nnModulus must be coprime.
        /// </summary>
        public static CryNN ModInv(CryNN a, CryNN nnModulus)
        {
            BigInteger nM = nnModulus.m_nValue;
            BigInteger nOldR = BigInteger.Remainder(a.m_nValue, nM), nR = nM;
            BigInteger nOldS = BigInteger.One, nS = BigInteger.Zero;
            while (!nR.IsZero)
            {
                BigInteger nQ = BigInteger.Divide(nOldR, nR);
                BigInteger nTemp = nOldR - nQ * nR; nOldR = nR; nR = nTemp;
                nTemp = nOldS - nQ * nS; nOldS = nS; nS = nTemp;
            }
            if (!nOldR.IsOne)
            {
                throw new ArithmeticException();
            }
            nOldS = BigInteger.Remainder(nOldS, nM);
            if (nOldS.Sign < 0)
            {
                nOldS += nM;
            }
            return new CryNN(nOldS);
        }

        public static CryNN CalculateGCD(CryNN a, CryNN b)
        {
            return new CryNN(BigInteger.GreatestCommonDivisor(a.m_nValue, b.m_nValue));
        }

        //---------------------------------------------------------------------

        public int CompareTo(CryNN aOther)
        {
            return m_nValue.CompareTo(aOther.m_nValue);
        }

        public override bool Equals(object aObject)
        {
            CryNN aOther = aObject as CryNN;
            return aOther != null && m_nValue.Equals(aOther.m_nValue);
        }

        public override int GetHashCode()
        {
            return m_nValue.GetHashCode();
        }
    }
}
