/*
 * Converts a symmetric key into the block that is RSA-encrypted for key exchange, and back again.
 * The factory picks the scheme. The PKCS scheme builds a block exactly one modulus long: a zero
 * byte, 0x02, random non-zero padding, a zero separator, then the key. Decoding walks that layout
 * and returns null on any mismatch. The zero-pad scheme passes bytes through unchanged.
 */
using System;


namespace Galvira.Crypto
{
    // ---------------------------------------------------------------------

    public sealed class CryKeyExchangeFactory
    {
        // Prevent instantiation
        private CryKeyExchangeFactory() { }


        /// <summary>
        /// Any scheme value not listed falls through and yields null, which callers must handle.
        /// </summary>
        public static CryKeyExchange Create ( CryKeyExchangeScheme nScheme, CryRSA aRSA )
        {
            switch ( nScheme )
            {
            case CryKeyExchangeScheme.ZeroPad:
                return new CryKeyExchangeZeroPad ( aRSA );

            case CryKeyExchangeScheme.PKCS1_V1_5:
                return new CryKeyExchangePKCS ( aRSA );
            }

            return null;
        }
    }


    // ---------------------------------------------------------------------

    public class CryKeyExchangePKCS : CryKeyExchange
    {
        public CryKeyExchangePKCS ( CryRSA aRSA ) : base ( aRSA )
        {
        }


        public override byte[] EncodeKey ( byte[] vbKey )
        {
            // The block length comes from the base class's RSA modulus.
            return EncodeMessage ( vbKey, RSA.ModulusBytes );
        }


        public override byte[] DecodeKey ( byte[] vbEncodedKey )
        {
            return DecodeMessage ( vbEncodedKey );
        }


        public static byte[] EncodeMessage ( byte[] vbMessage, int nModulusBytes )
        {
            int nModulusOctets = nModulusBytes;
            int nMessageOctets = vbMessage.Length;
            // A new array is zero-filled, so byte 0 and the separator before the key stay 0x00
            // without explicit writes. Example: with a 128-byte modulus and a 16-byte key, padding
            // fills indexes 2 to 110, index 111 stays zero, and the key occupies 112 to 127.
            byte[] vbEncodedMessage = new byte [nModulusOctets];

            // Type 2
            //
            vbEncodedMessage [1] = 0x02;

            // At least 8 non-zero octets
            //
            CryRandom.FillRandomNonZeroBytes ( vbEncodedMessage, 2, nModulusOctets - nMessageOctets - 3 );

            // The data
            //
            Buffer.BlockCopy ( vbMessage, 0, vbEncodedMessage, nModulusOctets - nMessageOctets, nMessageOctets );

            return vbEncodedMessage;
        }

        
        public static byte[] DecodeMessage ( byte[] vbEncodedMessage )
        {
            int i = 0;
            int nLength = vbEncodedMessage.Length;
            bool fFound = false;

            // Step to the first non-zero
            //
            while ( !fFound && i < nLength )
            {
                // Any run of leading zeros, including none, is accepted; the first non-zero byte
                // must be 0x02.
                switch ( vbEncodedMessage [i++] )
                {
                case 0x00:
                    continue;

                case 0x02:
                    fFound = true;
                    break;

                default:
                    return null;
                }
            }

            if ( i >= nLength )
            {
                return null;
            }


            // Pad bytes
            //
            int nPadBytes = 0;

            while ( i < nLength )
            {
                if ( vbEncodedMessage [i++] == 0x00 )
                {
                    break;
                }

                nPadBytes++;
            }

            // At least 8 pad bytes
            //
            if ( nPadBytes < 8 || i >= nLength )
            {
                return null;
            }


            // Example: 00 02, eight random bytes, 00, AA BB (13 bytes) leaves i at 11 and returns
            // AA BB. A missing separator, or one in the last byte, fails the check above, so an
            // empty key is never returned.
            byte[] vbMessage = new byte [nLength - i];
            Buffer.BlockCopy ( vbEncodedMessage, i, vbMessage, 0, nLength - i );

            return vbMessage;
        }
    }


    // ---------------------------------------------------------------------

    public class CryKeyExchangeZeroPad : CryKeyExchange
    {
        public CryKeyExchangeZeroPad ( CryRSA aRSA ) : base ( aRSA )
        {
        }


        public override byte[] EncodeKey ( byte[] vbKey )
        {
            // The very array passed in is returned, not a copy.
            return vbKey;
        }


        public override byte[] DecodeKey ( byte[] vbEncodedKey )
        {
            return vbEncodedKey;
        }
    }
}
