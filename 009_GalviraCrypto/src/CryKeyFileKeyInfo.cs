/*
 * Reads and writes the key records of a key file: a user record with an encrypted private part,
 * and a bank record holding only a public key. Each Parse method consumes fields from a
 * CryKeyFileTLV cursor in a fixed order, and its matching Create method appends them in that same
 * order, so any change must be made on both sides. Numeric blocks are stored length-prefixed and
 * byte-reversed relative to CryNN, hence the reversal after every read and before every write. The
 * private part passes through the given CryKeyFile's Encrypt and Decrypt.
 */
using System;
using System.IO.Compression;
using System.Collections.ObjectModel;


namespace Galvira.Crypto
{
    // ---------------------------------------------------------------------

    public class CryKeyFileKeyInfos : Collection<CryKeyFileKeyInfo>
    {
        public CryKeyFileKeyInfos ( ) : base ( )
        {
        }
    }



    // ---------------------------------------------------------------------

    public class CryKeyFileUserDatas : Collection<CryKeyFileUserData>
    {
        public CryKeyFileUserDatas ( ) : base ( )
        {
        }
    }



    // ---------------------------------------------------------------------

    public class CryKeyFileKeyInfo
    {
        //
        // User key blob
        //
        private const int USERKEY_RFU_OFFSET = 0;
        /// <summary>
        /// Each offset is the previous offset plus its length, so with these sizes the user key
        /// data after the header starts at offset 6 (1 + 1 + 2 + 2).
        /// </summary>
        private const int USERKEY_RFU_LENGTH = sizeof ( byte );             // = 0x02
        //
        private const int USERKEY_KEYTYPE_OFFSET = USERKEY_RFU_OFFSET + USERKEY_RFU_LENGTH;
        private const int USERKEY_KEYTYPE_LENGTH = sizeof ( byte );
        //
        private const int USERKEY_KEYNUMBER_OFFSET = USERKEY_KEYTYPE_OFFSET + USERKEY_KEYTYPE_LENGTH;
        private const int USERKEY_KEYNUMBER_LENGTH = sizeof ( Int16 );
        //
        private const int USERKEY_KEYVERSION_OFFSET = USERKEY_KEYNUMBER_OFFSET + USERKEY_KEYNUMBER_LENGTH;
        private const int USERKEY_KEYVERSION_LENGTH = sizeof ( Int16 );
        //
        private const int USERKEY_KEYDATA_OFFSET = USERKEY_KEYVERSION_OFFSET + USERKEY_KEYVERSION_LENGTH;


        //
        // Bank key blob
        //
        private const int BANKKEY_COUNTRYCODE_OFFSET = 0;
        /// <summary>
        /// Chaining 3 + 30 + 1 + 1 + 2 + 2 + 30 puts the modulus length at offset 69 and the
        /// modulus at 71. Unlike in the user record, version comes before number here.
        /// </summary>
        private const int BANKKEY_COUNTRYCODE_LENGTH = 3;
        //
        private const int BANKKEY_BANKCODE_OFFSET = BANKKEY_COUNTRYCODE_OFFSET + BANKKEY_COUNTRYCODE_LENGTH;
        private const int BANKKEY_BANKCODE_LENGTH = 30;
        //
        private const int BANKKEY_RFU_OFFSET = BANKKEY_BANKCODE_OFFSET + BANKKEY_BANKCODE_LENGTH;
        private const int BANKKEY_RFU_LENGTH = sizeof ( byte );             // = 0x02
        //
        private const int BANKKEY_KEYTYPE_OFFSET = BANKKEY_RFU_OFFSET + BANKKEY_RFU_LENGTH;
        private const int BANKKEY_KEYTYPE_LENGTH = sizeof ( byte );
        //
        private const int BANKKEY_KEYVERSION_OFFSET = BANKKEY_KEYTYPE_OFFSET + BANKKEY_KEYTYPE_LENGTH;
        private const int BANKKEY_KEYVERSION_LENGTH = sizeof ( Int16 );
        //
        private const int BANKKEY_KEYNUMBER_OFFSET = BANKKEY_KEYVERSION_OFFSET + BANKKEY_KEYVERSION_LENGTH;
        private const int BANKKEY_KEYNUMBER_LENGTH = sizeof ( Int16 );
        //
        private const int BANKKEY_KEYNAME_OFFSET = BANKKEY_KEYNUMBER_OFFSET + BANKKEY_KEYNUMBER_LENGTH;
        private const int BANKKEY_KEYNAME_LENGTH = 30;
        //
        private const int BANKKEY_MODULUSLENGTH_OFFSET = BANKKEY_KEYNAME_OFFSET + BANKKEY_KEYNAME_LENGTH;
        private const int BANKKEY_MODULUSLENGTH_LENGTH = sizeof ( Int16 );
        //
        private const int BANKKEY_MODULUS_OFFSET = BANKKEY_MODULUSLENGTH_OFFSET + BANKKEY_MODULUSLENGTH_LENGTH;


        // Public
        //
        public string CountryCode { get; set; }

        public string BankCode { get; set; }

        public byte KeyType { get; set; }

        public int KeyNumber { get; set; }

        public int KeyVersion { get; set; }

        public string KeyName { get; set; }

        public CryRSA KeyRSA { get; set; }


        /// <summary>
        /// Reads, from the TLV's current position, the header, the public exponent, the public
        /// modulus and the encrypted private part. It then decrypts that part with aKeyFile and
        /// builds a full private CryRSA from it.
        /// </summary>
        internal static CryKeyFileKeyInfo ParseUserKeyTLV ( CryKeyFile aKeyFile, CryKeyFileTLV aTLV )
        {
            CryKeyFileKeyInfo aUserKey = new CryKeyFileKeyInfo ( );

            // Skip the unused byte
            //
            aTLV.SkipBytes ( USERKEY_RFU_LENGTH );
            
            // Extract the header from the TLV
            //
            aUserKey.KeyType = aTLV.ExtractByte ( );
            // Number comes before version, the reverse of the bank record; CreateUserKeyTLV writes
            // them in this same order.
            aUserKey.KeyNumber = aTLV.ExtractInt ( );
            aUserKey.KeyVersion = aTLV.ExtractInt ( );


            // Public exponent bytes
            //
            int nPublicExponentBytes = aTLV.ExtractInt ( );
            // Each block is preceded by its length. In a user record the exponent precedes the
            // modulus, the opposite of a bank record.
            byte[] vbPublicExponent = aTLV.ExtractBlock ( nPublicExponentBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPublicExponent, 0, vbPublicExponent.Length );


            // Public modulus bytes
            //
            int nPublicModulusBytes = aTLV.ExtractInt ( );
            byte[] vbPublicModulus = aTLV.ExtractBlock ( nPublicModulusBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPublicModulus, 0, vbPublicModulus.Length );


            // Encrypted block
            //
            int nEncryptedBytes = aTLV.ExtractInt ( );
            // CreateUserKeyTLV reversed the ciphertext before storing it, so this reversal
            // restores Encrypt's output before it is decrypted.
            byte[] vbEncrypted = aTLV.ExtractBlock ( nEncryptedBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbEncrypted, 0, vbEncrypted.Length );


            // Decode
            //
            byte[] vbKeyData = aKeyFile.Decrypt ( vbEncrypted, 0, vbEncrypted.Length, false );


            // Parse and create the RSA from the parts

            CryKeyFileTLV aDummyTLV = new CryKeyFileTLV ( "XX", vbKeyData );

            // The plaintext begins directly with the modulus length because the writer encrypted
            // the inner TLV without its first 4 bytes. Wrapping it in a TLV lets the same
            // length-prefixed extract calls read it.
            aUserKey.KeyRSA = _ParsePrivateKeyTLV ( vbPublicModulus, vbPublicExponent, aDummyTLV );

            return aUserKey;
        }


        /// <summary>
        /// Reads a bank record: fixed-width country code and bank code, the RFU byte, type,
        /// version, number, a fixed-width key name, then the modulus and exponent blocks. The
        /// result is a public-only CryRSA.
        /// </summary>
        internal static CryKeyFileKeyInfo ParseBankKeyTLV ( CryKeyFile aKeyFile, CryKeyFileTLV aTLV )
        {
            CryKeyFileKeyInfo aBankKey = new CryKeyFileKeyInfo ( );

            // Extract the header from the TLV
            //
            aBankKey.CountryCode = aTLV.ExtractString ( BANKKEY_COUNTRYCODE_LENGTH );
            aBankKey.BankCode = aTLV.ExtractString ( BANKKEY_BANKCODE_LENGTH );

            // Skip the unused byte
            //
            aTLV.SkipBytes ( BANKKEY_RFU_LENGTH );
            
            // Extract the header from the TLV
            //
            aBankKey.KeyType = aTLV.ExtractByte ( );
            aBankKey.KeyVersion = aTLV.ExtractInt ( );
            aBankKey.KeyNumber = aTLV.ExtractInt ( );
            aBankKey.KeyName = aTLV.ExtractString ( BANKKEY_KEYNAME_LENGTH );


            // Modulus
            //
            int nModulusBytes = aTLV.ExtractInt ( );
            byte[] vbModulus = aTLV.ExtractBlock ( nModulusBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbModulus, 0, nModulusBytes );


            // Exponent
            //
            int nExponentBytes = aTLV.ExtractInt ( );
            byte[] vbExponent = aTLV.ExtractBlock ( nExponentBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbExponent, 0, nExponentBytes );


            // Both blocks are consumed before this check, so a null return still leaves the TLV
            // positioned after the whole record.
            if ( nModulusBytes == 0 )
            {
                return null;
            }
            
            CryNN nnModulus = CryNN.Decode ( vbModulus );

            CryNN nnExponent;

            // An empty exponent block falls back to the CryNN.NNFERMAT4 constant instead of
            // decoding zero bytes.
            if ( nExponentBytes == 0 )
            {
                nnExponent = CryNN.NNFERMAT4;
            }
            else
            {
                nnExponent = CryNN.Decode ( vbExponent );	    
            }


            aBankKey.KeyRSA = new CryRSA ( nnModulus, nnExponent, null );

            return aBankKey;
        }


        /// <summary>
        /// Serializes this key as a user record tagged "SE", in the exact order ParseUserKeyTLV
        /// reads it. KeyRSA must carry its private parts, since P, Q, DP, DQ, AP and AQ are all
        /// read from it.
        /// </summary>
        internal CryKeyFileTLV CreateUserKeyTLV ( CryKeyFile aKeyFile )
        {
            // Public part
            //
            CryKeyFileTLV aUserKeyTLV = new CryKeyFileTLV ( "SE", 2000 );

            // Written as 0x02 but skipped unread by ParseUserKeyTLV.
            aUserKeyTLV.AppendByte ( (byte) 0x02 );         // RFU
            aUserKeyTLV.AppendByte ( KeyType );
            aUserKeyTLV.AppendInt ( KeyNumber );
            aUserKeyTLV.AppendInt ( KeyVersion );

            CryRSA aRSA = KeyRSA;


            // Exponent

            byte[] vbExponent = aRSA.PublicExponent.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbExponent, 0, vbExponent.Length );


            aUserKeyTLV.AppendInt ( vbExponent.Length );
            aUserKeyTLV.AppendBlock ( vbExponent, -1 );


            // Modulus

            byte[] vbModulus = aRSA.Modulus.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbModulus, 0, vbModulus.Length );

            aUserKeyTLV.AppendInt ( vbModulus.Length );
            aUserKeyTLV.AppendBlock ( vbModulus, -1 );


            // Private part encrypted
            //

            CryKeyFileTLV aDummyTLV = new CryKeyFileTLV ( "XX", 2000 );


            // The private plaintext holds the modulus, P, Q, DP, DQ, AP and AQ, each
            // length-prefixed. _ParsePrivateKeyTLV reads only the first five, so reordering these
            // pieces breaks parsing.
            byte[] vbPiece = aRSA.Modulus.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.P.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.Q.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.DP.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.DQ.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.AP.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            vbPiece = aRSA.AQ.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbPiece, 0, vbPiece.Length );


            aDummyTLV.AppendInt ( vbPiece.Length );
            aDummyTLV.AppendBlock ( vbPiece, -1 );  


            // Skip the leading length

            byte[] vbPrivatePart = aDummyTLV.ToBytes ( );

            // Leaving out the first 4 bytes of the serialized inner TLV makes the ciphertext cover
            // only the length-prefixed pieces, which is the form ParseUserKeyTLV expects after
            // decrypting.
            byte[] vbEncrypted = aKeyFile.Encrypt ( vbPrivatePart, 4, vbPrivatePart.Length - 4 );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbEncrypted, 0, vbEncrypted.Length );

            
            // The reversed ciphertext is stored length-prefixed as the record's last field.
            aUserKeyTLV.AppendInt ( vbEncrypted.Length );
            aUserKeyTLV.AppendBlock ( vbEncrypted, -1 );  


            return aUserKeyTLV;
        }


        /// <summary>
        /// Serializes a bank record in the order ParseBankKeyTLV reads it. Strings are written at
        /// widths of 3, 30 and 30, and the modulus comes before the exponent. Only the public parts
        /// of KeyRSA are used.
        /// </summary>
        internal CryKeyFileTLV CreateBankKeyTLV ( CryKeyFile aKeyFile )
        {
            CryKeyFileTLV aBankKeyTLV = new CryKeyFileTLV ( "ÖS", 1000 );

            aBankKeyTLV.AppendString ( CountryCode, BANKKEY_COUNTRYCODE_LENGTH );
            aBankKeyTLV.AppendString ( BankCode, BANKKEY_BANKCODE_LENGTH );
            aBankKeyTLV.AppendByte ( 0x02 );            // RFU
            aBankKeyTLV.AppendByte ( KeyType );
            aBankKeyTLV.AppendInt ( KeyVersion );
            aBankKeyTLV.AppendInt ( KeyNumber );
            aBankKeyTLV.AppendString ( KeyName, BANKKEY_KEYNAME_LENGTH );


            // Modulus

            byte[] vbModulus = KeyRSA.Modulus.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbModulus, 0, vbModulus.Length );

            aBankKeyTLV.AppendInt ( vbModulus.Length );
            aBankKeyTLV.AppendBlock ( vbModulus, -1 );


            // Exponent

            byte[] vbExponent = KeyRSA.PublicExponent.ToBytes ( );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbExponent, 0, vbExponent.Length );

            aBankKeyTLV.AppendInt ( vbExponent.Length );
            aBankKeyTLV.AppendBlock ( vbExponent, -1 );


            return aBankKeyTLV;
        }


        // Parses a CryRSA private key from its parts
        //
        private static CryRSA _ParsePrivateKeyTLV ( byte[] vbPublicModulus, byte[] vbPublicExponent, CryKeyFileTLV aDummyTLV )
        {
            // Private parts
            //

            int nModulusBytes = aDummyTLV.ExtractInt ( );
            // Reads the five length-prefixed blocks in the order CreateUserKeyTLV wrote them; the
            // AP and AQ blocks that follow are left unread.
            byte[] vbModulus = aDummyTLV.ExtractBlock ( nModulusBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbModulus, 0, vbModulus.Length );


            int nPBytes = aDummyTLV.ExtractInt ( );
            byte[] vbP = aDummyTLV.ExtractBlock ( nPBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbP, 0, vbP.Length );


            int nQBytes = aDummyTLV.ExtractInt ( );
            byte[] vbQ = aDummyTLV.ExtractBlock ( nQBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbQ, 0, vbQ.Length );


            int nDPBytes = aDummyTLV.ExtractInt ( );
            byte[] vbDP = aDummyTLV.ExtractBlock ( nDPBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbDP, 0, vbDP.Length );


            int nDQBytes = aDummyTLV.ExtractInt ( );
            byte[] vbDQ = aDummyTLV.ExtractBlock ( nDQBytes );

            // CryNN assumes Big Endian
            //
            Array.Reverse ( vbDQ, 0, vbDQ.Length );


            // Now parse the private key

            CryNN nnP = CryNN.Decode ( vbP );
            CryNN nnQ = CryNN.Decode ( vbQ );
            CryNN nnModulus = CryNN.Decode ( vbModulus );

            // Extract the public exponent
            //
            CryNN nnPublicExponent = CryNN.Decode ( vbPublicExponent );

            CryNN nnDP = CryNN.Decode ( vbDP );
            CryNN nnDQ = CryNN.Decode ( vbDQ );

            // The modulus used here comes from the decrypted part, and the public exponent from
            // the record header; the slot between the exponent and DP is passed null.
            return new CryRSA ( nnP, nnQ, nnModulus, nnPublicExponent, null, nnDP, nnDQ );
        }
    }
}
