/*
 * Implements Triple DES on 8-byte blocks in CBC mode, with 16- or 24-byte keys turned into three
 * DES key schedules by CryDES. The constructor fixes the key size and an optional IV. Initialize
 * must then be called to build the schedules for one direction and to load the chaining state from
 * the IV, or from zero. Each CryptBlock call packs one block into two big-endian words, chains it
 * with the stored feedback words, runs all 48 rounds in _Crypt and updates the feedback, so blocks
 * must be passed in order. Static helpers apply CryDES checks to every 8-byte part of a key.
 */
using System;

namespace Galvira.Crypto
{
public class CryTrippleDES : CryBlockCipher
{
	//-------------------------------------------------------------------------

    public CryTrippleDES( int nKeySize )
        : this( nKeySize, null )
	{
	}

	//-------------------------------------------------------------------------

	public CryTrippleDES( int nKeySize, byte[] vbIV )
	{
		// Only 16-byte and 24-byte keys are accepted; any other size throws before any field is
		// set.
		switch ( nKeySize )
        {
            case 16 :
            case 24 :
                // A null IV is allowed and makes chaining start from zero words; a non-null IV
                // must be exactly one 8-byte block.
                if ( vbIV != null  &&  vbIV.Length != BLOCKSIZE )
                    throw new ArgumentException();

                m_nKeySize = nKeySize;
                // The caller's array is kept by reference and read only in Initialize, so its
                // contents at that moment are what count.
                m_vbIV = vbIV;
                break;
            default :
                throw new ArgumentOutOfRangeException();
        }
	}

	//-------------------------------------------------------------------------

	public override int KeySize
    {
		get { return m_nKeySize; }
	}

	//-------------------------------------------------------------------------

	public override int BlockSize
    {
		get { return BLOCKSIZE; }
	}

	//-------------------------------------------------------------------------

    public override void Initialize( byte[] vbKeys, bool fEncrypt )
    {
        // Must run before CryptBlock; calling it again rebuilds the schedules and restarts
        // chaining from the IV.
        if ( vbKeys == null )
            throw new ArgumentNullException();
        if ( vbKeys.Length != m_nKeySize )
            throw new ArgumentException();

        // Key offsets are 0, 8, 0 for a 16-byte key and 0, 8, 16 for a 24-byte key.
        if ( m_nKeySize == 16 )
        {
            m_vSK1 = CryDES.ComputeSubKeys( vbKeys, 0 );
            m_vSK2 = CryDES.ComputeSubKeys( vbKeys, 8 );
            m_vSK3 = CryDES.ComputeSubKeys( vbKeys, 0 );   // Use K1 as the third.
        }
        else
        {
            m_vSK1 = CryDES.ComputeSubKeys( vbKeys, 0 );
            m_vSK2 = CryDES.ComputeSubKeys( vbKeys, 8 );
            m_vSK3 = CryDES.ComputeSubKeys( vbKeys, 16 );
        }

        // Encryption applies SwapSubKeys to the middle schedule only, so the middle stage runs in
        // the opposite direction from the outer two.
        if ( fEncrypt )
        {
            CryDES.SwapSubKeys( m_vSK2 );
        }
        else // Decrypt.
        {
            CryDES.SwapSubKeys( m_vSK1 );
            CryDES.SwapSubKeys( m_vSK3 );

            // Exchanging the references makes the third key's schedule run first during
            // decryption, which undoes the encryption stages in reverse order.
            uint[] vSKSwap = m_vSK1;
            m_vSK1 = m_vSK3;
            m_vSK3 = vSKSwap;
        }

        if ( m_vbIV != null )
        {
            // IV bytes are packed big-endian, matching CryptBlock: IV 01 02 03 04 05 06 07 08
            // gives m_nFB1 = 0x01020304 and m_nFB2 = 0x05060708.
            m_nFB1 = (((uint)m_vbIV[0]) << 24) |
                     (((uint)m_vbIV[1]) << 16) |
                     (((uint)m_vbIV[2]) <<  8) |
                     (uint)m_vbIV[3];
            m_nFB2 = (((uint)m_vbIV[4]) << 24) |
                     (((uint)m_vbIV[5]) << 16) |
                     (((uint)m_vbIV[6]) <<  8) |
                     (uint)m_vbIV[7];
        }
        else
        {
            m_nFB1 = 0;
            m_nFB2 = 0;
        }

        m_fEncrypt = fEncrypt;
	}

	//-------------------------------------------------------------------------

    public override byte[] GenerateKey()
    {
        // Uses only m_nKeySize, not any loaded key; the loop fills offsets 0 and 8 for 16 bytes,
        // or 0, 8 and 16 for 24, one DES key per 8 bytes.
        byte[] vbKeys = new byte[m_nKeySize];

        // Generate DES keys, individually.
        for ( int i = 0; i < m_nKeySize; i += 8 )
            CryDES.GenerateKey( vbKeys, i );

        return vbKeys;
    }

	//-------------------------------------------------------------------------

    public override void CryptBlock( byte[] vbFromData, int nFromOffset,
                                     byte[] vbToData, int nToOffset )
    {
        // Handles exactly one 8-byte block with no bounds checks; the whole input is read into X
        // and Y before any output byte is written, so the same buffer and offset may serve as
        // both.
        uint X, Y;
        uint OldX = 0, OldY = 0;   // Set to avoid compiler errors.

        X = (((uint)vbFromData[nFromOffset]) << 24) |
            (((uint)vbFromData[nFromOffset + 1]) << 16) |
            (((uint)vbFromData[nFromOffset + 2]) <<  8) |
            vbFromData[nFromOffset + 3];
        Y = (((uint)vbFromData[nFromOffset + 4]) << 24) |
            (((uint)vbFromData[nFromOffset + 5]) << 16) |
            (((uint)vbFromData[nFromOffset + 6]) <<  8) |
            vbFromData[nFromOffset + 7];

        if ( m_fEncrypt )
        {
            // Encryption XORs the plaintext with the previous ciphertext, or with the IV words for
            // the first block, before the cipher runs.
            X ^= m_nFB1;
            Y ^= m_nFB2;
        }
        else // Decrypt.
        {
			// The ciphertext is saved because _Crypt overwrites X and Y through ref, and it must
			// become the feedback for the next block.
			OldX = X;
			OldY = Y;
        }

        _Crypt(ref X, ref Y);

        if ( m_fEncrypt )
        {
            m_nFB1 = X;
            m_nFB2 = Y;
        }
        else // Decrypt.
        {
            // Decryption XORs after the cipher, then advances the feedback to this block's
            // ciphertext.
            X ^= m_nFB1;
            Y ^= m_nFB2;

            m_nFB1 = OldX;
            m_nFB2 = OldY;
        }

        vbToData[nToOffset] = (byte)((X >> 24) & 0xFF);
        vbToData[nToOffset + 1] = (byte)((X >> 16) & 0xFF);
        vbToData[nToOffset + 2] = (byte)((X >> 8) & 0xFF);
        vbToData[nToOffset + 3] = (byte)(X & 0xFF);
        vbToData[nToOffset + 4] = (byte)((Y >> 24) & 0xFF);
        vbToData[nToOffset + 5] = (byte)((Y >> 16) & 0xFF);
        vbToData[nToOffset + 6] = (byte)((Y >> 8) & 0xFF);
        vbToData[nToOffset + 7] = (byte)(Y & 0xFF);
	}

	//-------------------------------------------------------------------------

    public static bool IsOddParity( byte[] vbKeys )
    {
        // Any multiple of 8 bytes is accepted, not just 16 or 24; parts at offsets 0, 8, ... are
        // checked and the first failing part returns false, so an empty array returns true.
        if ( vbKeys == null )
            throw new ArgumentNullException();
        if ( (vbKeys.Length & 0x07) != 0 )
            throw new ArgumentOutOfRangeException();

        for ( int i = 0; i < vbKeys.Length; i += 8 )
        {
            if ( ! CryDES.IsOddParity(vbKeys, i) )
                return false;
        }

        return true;
    }

	//-------------------------------------------------------------------------

    public static void MakeOddParity( byte[] vbKeys )
    {
        // Each 8-byte part is adjusted in place by CryDES.MakeOddParity.
        if ( vbKeys == null )
            throw new ArgumentNullException();
        if ( (vbKeys.Length & 0x07) != 0 )
            throw new ArgumentOutOfRangeException();

        for ( int i = 0; i < vbKeys.Length; i += 8 )
            CryDES.MakeOddParity( vbKeys, i );
    }

	//-------------------------------------------------------------------------

    public static bool IsWeakKey( byte[] vbKeys )
    {
        // Returns true if any single 8-byte part is weak; an empty array returns false.
        if ( vbKeys == null )
            throw new ArgumentNullException();
        if ( (vbKeys.Length & 0x07) != 0 )
            throw new ArgumentOutOfRangeException();

        for ( int i = 0; i < vbKeys.Length; i += 8 )
        {
            if ( CryDES.IsWeakKey( vbKeys, i ) )
                return true;
        }

        return false;
    }

	//-------------------------------------------------------------------------

    public static bool IsSemiWeakKey( byte[] vbKeys )
    {
        // Same scan as IsWeakKey, returning true on the first semi-weak 8-byte part.
        if ( vbKeys == null )
            throw new ArgumentNullException();
        if ( (vbKeys.Length & 0x07) != 0 )
            throw new ArgumentOutOfRangeException();

        for ( int i = 0; i < vbKeys.Length; i += 8 )
        {
            if ( CryDES.IsSemiWeakKey( vbKeys, i ) )
                return true;
        }

        return false;
    }

	//-------------------------------------------------------------------------

    private void _Crypt( ref uint X, ref uint Y )
    {
	    // IP.
        CryDES.DES_IP( ref X, ref Y );

        // Round 1-16.
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[0], m_vSK1[1] );
	    // Each schedule supplies 16 rounds as consecutive word pairs, indexes 0 to 31; IP above
	    // and FP below are applied once around all 48 rounds, not around each stage.
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[2], m_vSK1[3] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[4], m_vSK1[5] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[6], m_vSK1[7] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[8], m_vSK1[9] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[10], m_vSK1[11] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[12], m_vSK1[13] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[14], m_vSK1[15] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[16], m_vSK1[17] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[18], m_vSK1[19] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[20], m_vSK1[21] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[22], m_vSK1[23] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[24], m_vSK1[25] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[26], m_vSK1[27] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK1[28], m_vSK1[29] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK1[30], m_vSK1[31] );

	    // This stage begins with the same argument order that the first stage ended with, breaking
	    // the alternation; the third stage starts the same way.
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[0], m_vSK2[1] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[2], m_vSK2[3] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[4], m_vSK2[5] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[6], m_vSK2[7] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[8], m_vSK2[9] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[10], m_vSK2[11] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[12], m_vSK2[13] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[14], m_vSK2[15] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[16], m_vSK2[17] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[18], m_vSK2[19] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[20], m_vSK2[21] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[22], m_vSK2[23] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[24], m_vSK2[25] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[26], m_vSK2[27] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK2[28], m_vSK2[29] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK2[30], m_vSK2[31] );

	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[0], m_vSK3[1] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[2], m_vSK3[3] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[4], m_vSK3[5] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[6], m_vSK3[7] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[8], m_vSK3[9] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[10], m_vSK3[11] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[12], m_vSK3[13] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[14], m_vSK3[15] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[16], m_vSK3[17] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[18], m_vSK3[19] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[20], m_vSK3[21] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[22], m_vSK3[23] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[24], m_vSK3[25] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[26], m_vSK3[27] );
	    CryDES.DES_ROUND( ref Y, ref X, m_vSK3[28], m_vSK3[29] );
	    CryDES.DES_ROUND( ref X, ref Y, m_vSK3[30], m_vSK3[31] );   // 48.

	    // FP and exchange the halves.
        CryDES.DES_FP( ref Y, ref X );
	    // After FP the halves are exchanged, so X holds the word that CryptBlock writes first.
	    uint nTemp = X;
	    X = Y;
	    Y = nTemp;
    }

    //-------------------------------------------------------------------------

    private int m_nKeySize;
    private byte[] m_vbIV;

    /// <summary>
    /// Key schedules in the order _Crypt uses them; which key each one holds depends on the
    /// direction set in Initialize.
    /// </summary>
    private uint[] m_vSK1;
    private uint[] m_vSK2;
    private uint[] m_vSK3;

    /// <summary>
    /// Chaining words carried between CryptBlock calls: the last ciphertext block, or the IV words
    /// before the first block.
    /// </summary>
    private uint m_nFB1;
    private uint m_nFB2;

    /// <summary>
    /// Set by Initialize; decides whether CryptBlock XORs before or after the cipher and what it
    /// keeps as feedback.
    /// </summary>
    private bool m_fEncrypt;

    private const int BLOCKSIZE = 8;
}
}
