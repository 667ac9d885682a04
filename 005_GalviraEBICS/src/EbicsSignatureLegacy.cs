using System.IO;
using System.Security.Cryptography;

using Galvira.Crypto;


namespace Galvira.EBICS
{
  /// <remarks>
  /// "EBICS client and server applications need only implement these legacy algorithms to the extent needed
  /// to perform product updates. For example, a server implementation may only need to implement the verification
  /// part of the signature as used for X002. A common library performing the verification and encryption may
  /// leave out the signature and decryption implementation."
  /// </remarks>
  internal class EbicsSignatureA004 : CrySignatureDINSIG
  {
    #region Construction

    public EbicsSignatureA004(CryRSA aRSA)
      : base(aRSA)
    {
    }

    #endregion
    #region Operations

    /// <summary>
    /// The signature value is encoded as a big-endian byte string padded to the modulus length.
    /// </summary>
    public override byte[] EncodeSignature(CryNN nnSignature)
    {
      return nnSignature.ToBytes(RSA.ModulusBytes);
    }

    #endregion
  }


  /// <remarks>
  /// "EBICS client and server applications need only implement these legacy algorithms to the extent needed
  /// to perform product updates. For example, a server implementation may only need to implement the verification
  /// part of the signature as used for X002. A common library performing the verification and encryption may
  /// leave out the signature and decryption implementation."
  /// </remarks>
  internal class EbicsSignatureA006 : CrySignaturePSS
  {
    #region Construction

    public EbicsSignatureA006(CryRSA aRSA)
      : base(aRSA)
    {
    }

    #endregion
    #region Operations

    /// <summary>
    /// The incoming hash is hashed again before verification, matching EncodeHash, so both sides
    /// see the same double digest.
    /// </summary>
    public override bool VerifyHash(byte[] vbMessageHash, CryDigestAlgorithm nDigestAlgorithm, byte[] vbSignature)
    {
      vbMessageHash = _HashHash(vbMessageHash, nDigestAlgorithm);
      return base.VerifyHash(vbMessageHash, nDigestAlgorithm, vbSignature);
    }

    public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm)
    {
      vbHash = _HashHash(vbHash, nDigestAlgorithm);
      // The encoding length is the modulus bit size minus one, e.g. 2047 bits for a 2048-bit key.
      return EncodeHash(vbHash, nDigestAlgorithm, RSA.Modulus.Bits - 1, Salt);
    }

    private static byte[] _HashHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm)
    {
      // The digest uses the same algorithm as the incoming hash.
      CryDigest aDigest = CryDigestFactory.Create(nDigestAlgorithm);
      aDigest.HashCore(vbHash);
      return aDigest.HashFinal();
    }

    #endregion
  }


  public class EbicsSignaturePubKeyOrderData : EbicsPubKeyOrderData
  {
    #region Construction

    public EbicsSignaturePubKeyOrderData()
      : base("SignaturePubKeyOrderData")
    {
    }

    #endregion
    #region Overrides

    protected override string GetOrderDataNamespace(EbicsVersion nVersion)
    {
      return EbicsVersionConverter.GetSignatureNamespace(nVersion);
    }

    #endregion
  }
}
