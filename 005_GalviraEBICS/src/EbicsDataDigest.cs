// EbicsDataDigest, the digest of an order's data that its signature signs
// (DataDigest element of EBICS 3.0 upload requests).
namespace Galvira.EBICS
{
	using System;
	using Galvira.Crypto;

	//----------------------------------------------------------------------------------------
	public class EbicsDataDigest
	{
		public EbicsSecurityCode SignatureVersion { get; set; }

		public EbicsDataBuffer DataDigestBuffer { get; set; }

		//------------------------------------------------------------------------------------
		public static EbicsDataDigest Create(EbicsOrder aOrder, EbicsSecurityCode nSignatureVersion)
		{
			if (aOrder == null) throw new ArgumentNullException("aOrder");
			return Create(aOrder.OrderData, nSignatureVersion);
		}

		//------------------------------------------------------------------------------------
		/// <summary>The hash of the order data with the digest of the signature version; A004
		/// leaves out CR, LF and Ctrl-Z before hashing.</summary>
		public static EbicsDataDigest Create(EbicsDataBuffer aOrderData, EbicsSecurityCode nSignatureVersion)
		{
			if (aOrderData == null) throw new ArgumentNullException("aOrderData");
			EbicsSecurity aSecurity = new EbicsSecurity(nSignatureVersion);
			CryDigest aDigest = CryDigestFactory.Create(aSecurity.GetDigestAlgorithm());
			EbicsDataBuffer aData = aOrderData;
			if (nSignatureVersion == EbicsSecurityCode.A004)
			{
				aData = new EbicsDataBuffer(aOrderData.Length);
				for (int i = 0; i < aOrderData.Length; i++)
				{
					byte b = aOrderData[i];
					if (b != 0x0D && b != 0x0A && b != 0x1A) aData.AppendByte(b);
				}
			}
			return new EbicsDataDigest()
			{
				SignatureVersion = nSignatureVersion,
				DataDigestBuffer = aData.ComputeDigest(aDigest)
			};
		}
	}
}
