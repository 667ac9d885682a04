/*
 * Builds a PUB upload order that sends a new user signature public key. It reuses the INI
 * order-data builders, so the data has the same format: the A004 binary record for A004 keys,
 * otherwise the XML key document. Unlike INI, it attaches standard order params and sets no order
 * attribute.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
    public class EbicsOrderPUB : EbicsOrder
    {
        public EbicsOrderPUB(EbicsContact aContact, EbicsPubKeyInfo aNewUserSignaturePubKey)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }
            if (aNewUserSignaturePubKey == null)
            {
                throw new ArgumentNullException();            
            }

            OrderType = "PUB";
            TransferType = EbicsTransferType.Upload;

            OrderParams = new EbicsStandardOrderParams();        

            if (aNewUserSignaturePubKey.Version == EbicsSecurityCode.A004)
            {
                OrderData = EbicsOrderINI.BuildOrderDataA004(aContact, aNewUserSignaturePubKey);
            }
            else
            {
                XmlDocument xmlOrderData = EbicsOrderINI.BuildOrderData(aContact, aNewUserSignaturePubKey);
                OrderData = EbicsUtil.XmlToData(xmlOrderData);
            }
        }
    }
}
