/*
 * Bundles one or more SEPA payment initiation documents into a single XML container and sends it
 * as a BTU upload at transport authorisation level. The order type must map, through
 * EbicsServiceMap.Default, to an SVC service for pain.001 or pain.008, and every document must
 * carry that same message name. Each document's initiating party is given the service center ID
 * before the document is serialized and added to the container.
 */
using System;

using Galvira.Sepa;

namespace Galvira.EBICS
{
    public class EbicsOrderSRZ : EbicsOrder
    {
        public EbicsOrderSRZ(string sServiceCenterId, string sSenderUserId, string sOrderType,
            SepaDocument[] vSepaDocs)
        {
            if (sServiceCenterId == null || sSenderUserId == null || sOrderType == null || vSepaDocs == null)
            {
                throw new ArgumentNullException();
            }
            if (vSepaDocs.Length == 0)
            {
                throw new ArgumentException("vSepaDocs");
            }
            EbicsService aService = EbicsServiceMap.Default.CreateService(sOrderType);

            // For example, an order type whose service names pain.008 accepts only pain.008
            // documents in the loop below.
            if (aService == null || aService.ContainerType != "SVC"
                || (aService.MsgName != "pain.001" && aService.MsgName != "pain.008"))
            {
                throw new ArgumentException("Unsupported Order Type " + sOrderType, "sOrderType");
            }

            EbicsXmlContainer aContainer = new EbicsXmlContainer(null, null);
            aContainer.SenderId = sSenderUserId;

            foreach(SepaDocument aSepaDoc in vSepaDocs)
            {
                SepaMessage aSepaMsg = aSepaDoc.Message;

                if (aSepaMsg.MessageName != aService.MsgName) {
                    throw new ArgumentException("Incompatible SEPA document", "vSepaDocs");
                }

                SepaPaymentInitiation aPain = (SepaPaymentInitiation) aSepaMsg;
                aPain.InitiatingParty.SetEbicsServiceCenterId(sServiceCenterId);

                EbicsDataBuffer dDataBuffer = EbicsOrderSepa.CreateSepaOrderData(aSepaDoc);

                aContainer.AddMessage(dDataBuffer, null, null);
            }

            // SRZ (without authentication) container can only be own message in upload BTU request
            AdminOrderType = "BTU";
            OrderType = sOrderType;
            TransferType = EbicsTransferType.Upload;
            AuthorisationLevel = EbicsAuthorisationLevel.Transport;
            // The container is serialized in H003 form here, whatever version the order is sent
            // with later.
            OrderData = aContainer.ToBuffer(EbicsVersion.H003);

            // The BTU params carry the service and the same transport level as the order itself.
            EbicsBTUOrderParams btuOrderParams = new EbicsBTUOrderParams();
            btuOrderParams.Service = aService;
            EbicsAuthorisationLevelConverter.SetAuthorisationLevel(btuOrderParams, EbicsAuthorisationLevel.Transport);
            OrderParams = btuOrderParams;
        }
     
    }
}
