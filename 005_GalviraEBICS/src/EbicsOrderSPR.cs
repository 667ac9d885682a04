/*
 * SPR upload order whose signing step differs from the inherited one: instead of hashing order
 * data, it signs the digest of a single space byte. The order carries standard params and the
 * fixed order attribute set in the constructor.
 */
using System;

namespace Galvira.EBICS
{
    public class EbicsOrderSPR : EbicsOrder
    {
        public EbicsOrderSPR()
        {
            OrderType = "SPR";
            TransferType = EbicsTransferType.Upload;
            OrderAttribute = "UZHNN";

            OrderParams = new EbicsStandardOrderParams();
        }

        public override EbicsSecurityMediumErrorCode Sign(EbicsContact aContact, IEbicsSecurityMedium aSecurityMedium)
        {
            if (aContact == null || aSecurityMedium == null)
            {
                throw new ArgumentNullException();
            }
            // The medium must already be authenticated; a medium in any other state is rejected
            // with ArgumentException rather than an error code.
            if (aSecurityMedium.State != EbicsSecurityMediumState.Authenticated)
            {
                throw new ArgumentException("SecurityMedium not Authenticated");
            }

            EbicsSecurityCode nMySigVersion = aContact.SignatureVersion;

            // The signed payload is the single byte 0x20, digested for the contact's signature
            // version.
            EbicsDataBuffer dataBuffer = new EbicsDataBuffer(new byte[] { 0x20 });
            EbicsDataDigest aBaseDataDigest = EbicsDataDigest.Create(dataBuffer, nMySigVersion);

            IEbicsSecurityOperations so = aSecurityMedium.GetSecurityOperations(aContact, nMySigVersion);
            if (so == null)
            {
                return EbicsSecurityMediumErrorCode.NoSecurityMedia;
            }

            byte[] btSignatureValue = so.SignHash(aBaseDataDigest.DataDigestBuffer.ToArray());
            if (btSignatureValue == null)
            {
                return aSecurityMedium.LastError;
            }

            // The digest is stored next to the signature value, so the signature list can report
            // it later through GetDataDigest.
            EbicsOrderSignature aSigDataItem = new EbicsOrderSignature(
                nMySigVersion, 
                OrderType, 
                new EbicsDataBuffer(btSignatureValue), 
                aBaseDataDigest.DataDigestBuffer, 
                aContact.PartnerID,
                aContact.UserID);

            OrderSignatures.Add(aSigDataItem);

            return EbicsSecurityMediumErrorCode.Success;
        }
    }
}
