namespace Galvira.Crypto;

/// <summary>
/// CryRSA implements the RSA (Rivest-Shamir-Adleman) algorithm.
/// (RSA Laboratories, see http://www.rsa.com)
/// </summary>
public class CryRSA
{
    /// <summary>
    /// P and Q may be null; when both are set, private operations use the Chinese Remainder
    /// Theorem, and the values below are derived from them on first use.
    /// </summary>
    private CryNN m_nnP;
    private CryNN m_nnQ;
    private CryNN m_nnModulus;
    private CryNN m_nnPublicExponent;
    private CryNN m_nnPrivateExponent;

    // Some additional values used to speed up private key operations:
    private CryNN m_nnDP;
    private CryNN m_nnDQ;
    private CryNN m_nnAP;
    private CryNN m_nnAQ;

    // Cached value:
    private int m_nModulusBytes;

    /// <summary>
    /// Private constructor.
    /// </summary>
    private CryRSA()
    {
    }

    /// <summary>
    /// Constructor for partial key creation.
    /// </summary>
    /// <param name="nnModulus">Modulus of the RSA algorithm.</param>
    /// <param name="nnPublicExponent">Public exponent of the RSA algorithm.</param>
    /// <param name="nnPrivateExponent">Private exponent of the RSA algorithm.</param>
    /// <remarks>Use null for <paramref name="nnPrivateExponent"/> if only the
    /// public key is available.
    /// </remarks>
    public CryRSA(CryNN nnModulus,
                  CryNN nnPublicExponent,
                  CryNN nnPrivateExponent)
    {
        // The private exponent may be null. That gives a public-only key, for which Sign and
        // Decrypt return null.
        if (nnModulus == null ||
            nnPublicExponent == null)
        {
            throw new System.ArgumentNullException();
        }

        m_nnModulus = nnModulus;
        // Cached once; no member reassigns the modulus after construction.
        m_nModulusBytes = m_nnModulus.Bytes;
        m_nnPublicExponent = nnPublicExponent;
        m_nnPrivateExponent = nnPrivateExponent;
    }

    /// <summary>
    /// Constructor for full key creation.
    /// </summary>
    /// <param name="nnP">Prime number p of the RSA algorithm.</param>
    /// <param name="nnQ">Prime number q of the RSA algorithm.</param>
    /// <param name="nnModulus">Modulus of the RSA algorithm.</param>
    /// <param name="nnPublicExponent">Public exponent of the RSA algorithm.</param>
    /// <param name="nnPrivateExponent">Private exponent of the RSA algorithm.</param>
    /// <remarks>Use null for parameters that are undefined, e.g.
    /// null for <paramref name="nnModulus"/> to calculate it from
    /// <paramref name="nnP"/> and <paramref name="nnQ"/>.
    /// </remarks>
    public CryRSA(CryNN nnP,
                  CryNN nnQ,
                  CryNN nnModulus,
                  CryNN nnPublicExponent,
                  CryNN nnPrivateExponent)
    {
        // P, Q and the public exponent are required. A null private exponent is derived on first
        // use by the PrivateExponent getter.
        if (nnP == null ||
            nnQ == null ||
            nnPublicExponent == null)
        {
            throw new System.ArgumentNullException();
        }

        m_nnP = nnP;
        m_nnQ = nnQ;

        if (nnModulus != null)
        {
            m_nnModulus = nnModulus;
        }
        else
        {
            // With p = 61 and q = 53 this gives 3233.
            m_nnModulus = CryNN.Mult(nnP, nnQ);
        }

        m_nModulusBytes = m_nnModulus.Bytes;
        m_nnPublicExponent = nnPublicExponent;
        m_nnPrivateExponent = nnPrivateExponent;
    }

    /// <summary>
    /// Constructor for full key creation that also initialized values used
    /// to speed-up the private operations.
    /// </summary>
    /// <param name="nnP">Prime number p of the RSA algorithm.</param>
    /// <param name="nnQ">Prime number q of the RSA algorithm.</param>
    /// <param name="nnModulus">Modulus of the RSA algorithm.</param>
    /// <param name="nnPublicExponent">Public exponent of the RSA algorithm.</param>
    /// <param name="nnPrivateExponent">Private exponent of the RSA algorithm.</param>
    /// <param name="nnDP">The private exponent modulo p minus 1.</param>
    /// <param name="nnDQ">The private exponent modulo q minus 1.</param>
    public CryRSA(CryNN nnP,
                  CryNN nnQ,
                  CryNN nnModulus,
                  CryNN nnPublicExponent,
                  CryNN nnPrivateExponent,
                  CryNN nnDP,
                  CryNN nnDQ)
                    : this(nnP, nnQ, nnModulus, nnPublicExponent, nnPrivateExponent)
    {
        // Null values are left for the DP and DQ getters to derive from d, p and q.
        if (nnDP != null)
        {
            m_nnDP = nnDP;
        }
        if (nnDQ != null)
        {
            m_nnDQ = nnDQ;
        }
    }

    /// <summary>
    /// Clones <i>this</i>.
    /// </summary>
    /// <returns>The clone.</returns>
    public CryRSA Clone()
    {
        // Built through the private constructor, so every field is copied and values already
        // derived lazily are not computed again.
        CryRSA aRSA = new();

        if (m_nnP != null) { aRSA.m_nnP = m_nnP.Clone(); }
        if (m_nnQ != null) { aRSA.m_nnQ = m_nnQ.Clone(); }
        if (m_nnModulus != null) { aRSA.m_nnModulus = m_nnModulus.Clone(); }
        if (m_nnPublicExponent != null) { aRSA.m_nnPublicExponent = m_nnPublicExponent.Clone(); }
        if (m_nnPrivateExponent != null) { aRSA.m_nnPrivateExponent = m_nnPrivateExponent.Clone(); }
        if (m_nnDP != null) { aRSA.m_nnDP = m_nnDP.Clone(); }
        if (m_nnDQ != null) { aRSA.m_nnDQ = m_nnDQ.Clone(); }
        if (m_nnAP != null) { aRSA.m_nnAP = m_nnAP.Clone(); }
        if (m_nnAQ != null) { aRSA.m_nnAQ = m_nnAQ.Clone(); }
        aRSA.m_nModulusBytes = m_nModulusBytes;

        return aRSA;
    }

    /// <summary>
    /// Gets the prime number P used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN P
    {
        get { return m_nnP; }
    }

    /// <summary>
    /// Gets the prime number Q used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN Q
    {
        get { return m_nnQ; }
    }

    /// <summary>
    /// Gets the parameter DP used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN DP
    {
        get
        {
            if (m_nnDP == null &&
                m_nnP != null &&
                m_nnQ != null)
            {
                // Reads the property, not the field, so a missing private exponent is derived
                // first. For p = 61, q = 53, e = 17: d = 2753 and DP = 2753 mod 60 = 53.
                m_nnDP = CryNN.Mod(PrivateExponent, CryNN.Sub(m_nnP, CryNN.NNONE));
                m_nnDP.Trim();
            }
            return m_nnDP;
        }
    }

    /// <summary>
    /// Gets the parameter DQ used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN DQ
    {
        get
        {
            if (m_nnDQ == null &&
                m_nnP != null &&
                m_nnQ != null)
            {
                // Same example: DQ = 2753 mod 52 = 49.
                m_nnDQ = CryNN.Mod(PrivateExponent, CryNN.Sub(m_nnQ, CryNN.NNONE));
                m_nnDQ.Trim();
            }
            return m_nnDQ;
        }
    }

    /// <summary>
    /// Gets the parameter AP used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN AP
    {
        get
        {
            if (m_nnAP == null &&
                m_nnP != null &&
                m_nnQ != null)
            {
                // By Fermat, q^(p-1) is 1 modulo p and 0 modulo q. This lets AP select the p-part
                // when _PrivateKeyOperation combines its two results.
                CryNN nnTemp = CryNN.Sub(m_nnP, CryNN.NNONE);
                m_nnAP = CryNN.ModExp(m_nnQ, nnTemp, m_nnModulus);
                m_nnAP.Trim();
            }
            return m_nnAP;
        }
    }


    /// <summary>
    /// Gets the parameter AQ used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN AQ
    {
        get
        {
            if (m_nnAQ == null &&
                m_nnP != null &&
                m_nnQ != null)
            {
                // n + 1 - AP is 0 modulo p and 1 modulo q, the counterpart of AP. Reading AP
                // through the property derives it first.
                m_nnAQ = CryNN.Sub(CryNN.Add(m_nnModulus, CryNN.NNONE), AP);
                m_nnAQ.Trim();
            }
            return m_nnAQ;
        }
    }

    /// <summary>
    /// Gets the parameter InverseQ used by the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN InverseQ
    {
        get
        {
            // Not cached: each read computes q^-1 mod p again.
            CryNN nnInv = null;
            if (m_nnP != null &&
                m_nnQ != null)
            {
                nnInv = CryNN.ModInv(m_nnQ, m_nnP);
            }
            return nnInv;
        }
    }

    /// <summary>
    /// Gets the Modulus for the RSA algorithm.
    /// </summary>
    public CryNN Modulus
    {
        get { return m_nnModulus; }
    }

    /// <summary>
    /// The number of bytes needed for the modulus.
    /// </summary>
    public int ModulusBytes
    {
        get { return m_nModulusBytes; }
    }

    /// <summary>
    /// Gets the PublicExponent for the RSA algorithm.
    /// </summary>
    public CryNN PublicExponent
    {
        get { return m_nnPublicExponent; }
    }

    /// <summary>
    /// Gets the private exponent for the RSA algorithm.
    /// Is null if undefined.
    /// </summary>
    public CryNN PrivateExponent
    {
        get
        {
            if (m_nnPrivateExponent == null &&
                m_nnP != null &&
                m_nnQ != null)
            {
                // d = e^-1 mod (p-1)(q-1). For p = 61, q = 53, e = 17 that is 17^-1 mod 3120 =
                // 2753.
                CryNN nnPEnc = CryNN.Mult(CryNN.Sub(m_nnP, CryNN.NNONE),
                                          CryNN.Sub(m_nnQ, CryNN.NNONE));
                m_nnPrivateExponent = CryNN.ModInv(m_nnPublicExponent, nnPEnc);
                m_nnPrivateExponent.Trim();
            }
            return m_nnPrivateExponent;
        }
    }

    /// <summary>
    /// Checks if the private key is available.
    /// </summary>
    public bool HavePrivateKey
    {
        // Either p and q, or d alone, is enough for _PrivateKeyOperation to produce a result.
        get { return (m_nnP != null && m_nnQ != null) || m_nnPrivateExponent != null; }
    }

    /// <summary>
    /// Directly calculates the signature of a given data block.
    /// </summary>
    /// <param name="nnData">The data to sign.</param>
    /// <returns>The signature, or null if the private key is not available.</returns>
    /// <remarks>This is a special function suitable for signing input hashes calculated on data.
    /// The data to sign must not be larger than the modulus.</remarks>
    public CryNN Sign(CryNN nnData)
    {
        return _PrivateKeyOperation(nnData);
    }

    /// <summary>
    /// Verify a signature created with <see cref="Sign"/>.
    /// </summary>
    /// <param name="nnSignature">The signature to verify.</param>
    /// <returns>The value of the signature before it was encrypted by
    /// <see cref="Sign"/>.</returns>
    public CryNN Verify(CryNN nnSignature)
    {
        // Returns s^e mod n; the caller compares this value with the expected encoding.
        return CryNN.ModExp(nnSignature, m_nnPublicExponent, m_nnModulus);
    }

    /// <summary>
    /// Public key encryption of an RSA block.
    /// </summary>
    /// <param name="nnData">Data to encrypt.</param>
    /// <returns>Encrypted data.</returns>
    /// <remarks>The data must be smaller than the modulus, i.e.
    /// <code>input &lt; <see cref="Modulus"/></code>.</remarks>
    public CryNN Encrypt(CryNN nnData)
    {
        // Input at or above the modulus is reduced, so decryption would not give it back.
        return CryNN.ModExp(nnData, m_nnPublicExponent, m_nnModulus);
    }

    /// <summary>
    /// Private key decryption.
    /// </summary>
    /// <param name="nnCrypt">Data to decrypt.</param>
    /// <returns>Decrypted data, or null if the private key is not available.</returns>
    public CryNN Decrypt(CryNN nnCrypt)
    {
        return _PrivateKeyOperation(nnCrypt);
    }

    /// <summary>
    /// Key identifiers are computed as the result of applying the
    /// SHA-1 hash function to the value of the DER-encoded public key.
    /// </summary>
    /// <remarks>
    /// The above definition implies that keyIdentifier is the 160bit SHA-1 hash
    /// of all the bytes of the DER-encoded ASN.1 type RSAPublicKey.
    /// </remarks>
    public byte[] GetKeyIdentifier()
    {
        // SHA-1 over the BER encoding of RSAPublicKey, as produced by ExportPublicKey.
        byte[] vbKeyValue = ExportPublicKey().Generate(CryDataObjectEncoding.BER);
        CrySHA1 aHash = new();

        byte[] vKeyIdentifier = aHash.Hash(vbKeyValue);    // 20 byte

        byte[] vbShortKeyIdentifier = new byte[8];

        // The short identifier is the last 8 of the 20 digest bytes, with the high nibble of the
        // first forced to 4. A digest byte 12 of 0xA7 becomes 0x47.
        vbShortKeyIdentifier[0] = (byte)(0x40 | (vKeyIdentifier[aHash.DigestSize - 8] & 0xF));
        for (int i = 1; i < 8; i++)
        {
            vbShortKeyIdentifier[i] = vKeyIdentifier[aHash.DigestSize - 8 + i];
        }

        return vbShortKeyIdentifier;
    }

    /// <summary>
    /// Export the public key as DER-encoded ASN.1 type RSAPublicKey.
    /// </summary>
    /// <returns>The exported key.</returns>
    /// <remarks>
    /// The ASN.1 syntax for the <b>RSAPublicKey</b> type is defined as follows:
    /// <code>
    /// RSAPublicKey ::= SEQUENCE {
    /// modulus INTEGER, -- n
    /// publicExponent INTEGER -- e
    /// }
    /// </code>
    /// </remarks>
    public CryDataObject ExportPublicKey()
    {
        CryDataObject aDO;
        aDO = CryDataObject.CreateAsnSequence(new CryDataObjectList {
            CryDataObject.CreateAsnInteger(this.Modulus),
            CryDataObject.CreateAsnInteger(this.PublicExponent) });
        return aDO;
    }

    /// <summary>
    /// Export the public key according to PKCS#1 PDVersion 1.5.
    /// </summary>
    /// <returns>The exported key.</returns>
    public CryDataObject ExportPublicKeyInfo()
    {
        // Object identifier of rsaEncryption. The algorithm identifier carries NULL parameters,
        // and the BIT STRING below has 0 unused bits and wraps the RSAPublicKey encoding.
        uint[] arrRsaEncryption = { 1, 2, 840, 113549, 1, 1, 1 };
        CryDataObject aARIs;
        aARIs = CryDataObject.CreateAsnSequence(new CryDataObjectList {
            CryDataObject.CreateAsnObjectIdentifier(arrRsaEncryption),
            CryDataObject.CreateAsnNull() });

        CryDataObject aPublicKeyBits;
        aPublicKeyBits = CryDataObject.CreateAsnBitString(
            this.ExportPublicKey().Generate(CryDataObjectEncoding.BER), 0);

        return CryDataObject.CreateAsnSequence(new CryDataObjectList { aARIs, aPublicKeyBits });
    }

    /// <summary>
    /// Export the private key according to PKCS#1 PDVersion 1.5.
    /// </summary>
    /// <returns>The exported key.</returns>
    public CryDataObject ExportPrivateKey()
    {
        // Field order is that of RSAPrivateKey: version 0, n, e, d, p, q, d mod (p-1), d mod
        // (q-1), q^-1 mod p. The getters derive d, DP and DQ from p and q when they are missing.
        CryDataObject aDO = CryDataObject.CreateAsnSequence(new CryDataObjectList {
            CryDataObject.CreateAsnInteger(0),
            CryDataObject.CreateAsnInteger(Modulus),
            CryDataObject.CreateAsnInteger(PublicExponent),
            CryDataObject.CreateAsnInteger(PrivateExponent),
            CryDataObject.CreateAsnInteger(P),
            CryDataObject.CreateAsnInteger(Q),
            CryDataObject.CreateAsnInteger(DP),
            CryDataObject.CreateAsnInteger(DQ),
            CryDataObject.CreateAsnInteger(InverseQ) });
        return aDO;
    }

    /// <summary>
    /// Test the RSA functionality.
    /// </summary>
    public bool Test()
    {
        // Round trip of a fixed 8-byte value; only meaningful when the modulus is larger than this
        // value.
        CryNN nnTest = CryNN.Decode(new byte[] { 0x12, 0x34, 0x56, 0x78,
                                                 0x9a, 0xbc, 0xde, 0xf0 });
        CryNN nnEncrypted = this.Encrypt(nnTest);
        CryNN nnDecrypted = this.Decrypt(nnEncrypted);
        bool fEqual = nnTest.Equals(nnDecrypted);

        return fEqual;
    }

    /// <summary>
    /// Extract key data from a DataObject containing a key in PKCS#1 PDVersion 1.5 format.
    /// </summary>
    /// <param name="aDO">DataObject containing the key data.</param>
    /// <returns>Key data object.</returns>
    /// <exception cref="System.ArgumentException"/>
    static public CryRSA ImportPublicKey(CryDataObject aDO)
    {
        if (aDO == null) { throw new System.ArgumentNullException(); }

        // Expects RSAPublicKey, a SEQUENCE whose first two elements are n and e. Further elements
        // are ignored, and the result is public-only.
        if (!aDO.IsConstructed || aDO.Tag != (byte)CryDataObjectType.Sequence)
        {
            throw new System.ArgumentException();
        }

        CryDataObjectList vSeqArg = aDO.List;
        const int INDEX_OF_MODULUS = 0;
        const int INDEX_OF_PUBLIC_EXPONENT = 1;

        if (vSeqArg.Count < 2)
        {
            throw new System.ArgumentException();
        }

        CryDataObject aMod = vSeqArg[INDEX_OF_MODULUS];
        CryDataObject aExp = vSeqArg[INDEX_OF_PUBLIC_EXPONENT];

        CryRSA aRSA = new(aMod.GetAsnInteger(), aExp.GetAsnInteger(), null);

        return aRSA;
    }

    /// <summary>
    /// Extract key data from a DataObject containing a key in PKCS#1 PDVersion 1.5 format.
    /// </summary>
    /// <param name="aDO">DataObject containing the key data.</param>
    /// <returns>Key data object.</returns>
    /// <exception cref="System.ArgumentException"/>
    public static CryRSA ImportPublicKeyInfo(CryDataObject aDO)
    {
        if (aDO == null) { throw new System.ArgumentNullException(); }

        if (!aDO.IsConstructed || aDO.Tag != (byte)CryDataObjectType.Sequence)
        {
            throw new System.ArgumentException();
        }

        // Element 1 is the BIT STRING holding an encoded RSAPublicKey; element 0, the algorithm
        // identifier, is not read.
        const int INDEX_OF_RSA_PUBLIC = 1;

        CryDataObject aPublicKey = CryDataObject.Parse(
                                            aDO.List[INDEX_OF_RSA_PUBLIC].GetAsnBitString());

        return CryRSA.ImportPublicKey(aPublicKey);
    }

    /// <summary>
    /// Extract key data from a DataObject containing a key in PKCS#1 PDVersion 1.5 format.
    /// </summary>
    /// <param name="aDO">DataObject containing the key data.</param>
    /// <returns>Key data object.</returns>
    /// <exception cref="System.ArgumentException"/>
    public static CryRSA ImportPrivateKey(CryDataObject aDO)
    {
        if (aDO == null) { throw new System.ArgumentNullException(); }

        if (!aDO.IsConstructed || aDO.Tag != (byte)CryDataObjectType.Sequence)
        {
            throw new System.ArgumentException();
        }

        // 0: version
        const int INDEX_OF_MODULUS = 1;
        const int INDEX_OF_PUBLIC_EXPONENT = 2;
        const int INDEX_OF_PRIVATE_EXPONENT = 3;
        const int INDEX_OF_PRIME1 = 4;
        const int INDEX_OF_PRIME2 = 5;
        const int INDEX_OF_EXPONENT1 = 6;
        const int INDEX_OF_EXPONENT2 = 7;
        // 8: coefficient

        CryDataObjectList vSeqArg = aDO.List;

        // Nine elements as in RSAPrivateKey. Version and coefficient are not read, since the
        // getters rebuild the CRT values from p and q.
        if (vSeqArg.Count < 9)
        {
            throw new System.ArgumentException();
        }

        CryDataObject aMod = vSeqArg[INDEX_OF_MODULUS];
        CryDataObject aPublicExponent = vSeqArg[INDEX_OF_PUBLIC_EXPONENT];
        CryDataObject aPrivateExponent = vSeqArg[INDEX_OF_PRIVATE_EXPONENT];
        CryDataObject aPrime1 = vSeqArg[INDEX_OF_PRIME1];
        CryDataObject aPrime2 = vSeqArg[INDEX_OF_PRIME2];
        CryDataObject aExponent1 = vSeqArg[INDEX_OF_EXPONENT1];
        CryDataObject aExponent2 = vSeqArg[INDEX_OF_EXPONENT2];

        return new CryRSA(aPrime1.GetAsnInteger(),
                          aPrime2.GetAsnInteger(),
                          aMod.GetAsnInteger(),
                          aPublicExponent.GetAsnInteger(),
                          aPrivateExponent.GetAsnInteger(),
                          aExponent1.GetAsnInteger(),
                          aExponent2.GetAsnInteger());
    }

    /// <summary>
    /// Generate an RSA key.
    /// </summary>
    /// <param name="nModulusBits">Required modulus length in bits.</param>
    /// <param name="nnPublicExponent">Desired public exponent.</param>
    /// <returns>RSA key pair consisting of public and private keys.</returns>
    public static CryRSA Generate(int nModulusBits, CryNN nnPublicExponent)
    {
        // Stays null if no attempt yields a candidate that passes the exponent check.
        CryRSA aRSA = null;

        // Keys are created repeatedly until one has the desired key length
        // and suits the public exponent.

        for (int i = 1; i < 1000; i++)
        {
            System.Security.Cryptography.RSAParameters rp;

            // Only p and q are taken from the platform key. Its exponents are discarded because
            // the caller's public exponent may differ.
            var aCSP = new System.Security.Cryptography.RSACryptoServiceProvider(nModulusBits);
            rp = aCSP.ExportParameters(true);

            CryNN nnP = CryNN.Decode(rp.P);
            CryNN nnQ = CryNN.Decode(rp.Q);

            // Check whether nnP and nnQ are sufficiently big.

            if (CryNN.Mult(nnP, nnQ).Bits >= (nModulusBits - 7))
            {
                // Reached only when p*q has at least nModulusBits - 7 bits, e.g. at least 2041
                // bits for a 2048-bit request.
                CryNN nnPEnc = CryNN.Mult(CryNN.Sub(nnP, CryNN.NNONE),
                                            CryNN.Sub(nnQ, CryNN.NNONE));

                // e must be coprime to (p-1)(q-1) for ModInv to exist; e = 3 with p = 7 fails,
                // since 3 divides 6.
                CryNN nnGCD = CryNN.CalculateGCD(nnPublicExponent, nnPEnc);

                // Let us check whether the public exponent is suitable for this key:

                if (nnGCD.Equals(CryNN.NNONE))
                {
                    CryNN nnPrivateExponent = CryNN.ModInv(nnPublicExponent, nnPEnc);
                    // With a null modulus, the constructor computes it as p*q.
                    aRSA = new CryRSA(nnP, nnQ, null, nnPublicExponent, nnPrivateExponent);

                    // Accept the key once a test encryption and decryption succeeds:

                    if (aRSA.Test())
                    {
                        break;
                    }
                }
            }
        }

        return aRSA;
    }

    /// <summary>
    /// Private key operation.
    /// </summary>
    /// <param name="nnData">Data to be signed or decrypted.</param>
    /// <returns>Signed or decrypted data, or null if there is no private key.</returns>
    private CryNN _PrivateKeyOperation(CryNN nnData)
    {
        // Returns null when neither p and q nor d is set.
        CryNN nnPriv = null;

        // Check whether we have the information needed to use the Chinese Remainder
        // Theorem.

        if (m_nnP != null &&
            m_nnQ != null)
        {
            CryNN nnDP = this.DP;
            CryNN nnDQ = this.DQ;

            // Each half works modulo a number about half the size of the modulus. For p = 61, q =
            // 53 and input 2790: 2790 mod 61 = 45 and 45^53 mod 61 = 4; 2790 mod 53 = 34 and 34^49
            // mod 53 = 12.
            CryNN nnPartP = CryNN.ModExp(CryNN.Mod(nnData, m_nnP), nnDP, m_nnP);
            CryNN nnPartQ = CryNN.Mod(nnData, m_nnQ);
            nnPartQ = CryNN.ModExp(nnPartQ, nnDQ, m_nnQ);

            CryNN nnAP = AP;
            CryNN nnAQ = AQ;

            // AP is 1 mod p and 0 mod q, and AQ the reverse, so in the example 4*AP + 12*AQ mod
            // 3233 = 65.
            CryNN nnPartP2 = CryNN.ModMult(nnPartP, nnAP, m_nnModulus);
            nnPartQ = CryNN.ModMult(nnPartQ, nnAQ, m_nnModulus);

            nnPriv = CryNN.Add(nnPartP2, nnPartQ);

            // Both products are below n, so the sum is below 2n and one subtraction brings it into
            // range.
            if (nnPriv.CompareTo(m_nnModulus) >= 0)
            {
                nnPriv = CryNN.Sub(nnPriv, m_nnModulus);
            }
        }
        else if (m_nnPrivateExponent != null)
        {
            // Without p and q this is a single exponentiation with d over the full modulus.
            nnPriv = CryNN.ModExp(nnData, m_nnPrivateExponent, m_nnModulus);
        }
        return nnPriv;
    }
}
