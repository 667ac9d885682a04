/*
 * Builds an SRZ upload order from SEPA payment documents: each document's initiating party is
 * stamped with the service center id, its data is added to one XML container, and the container
 * plus BTU parameters become the order at transport authorisation level.
 */
using System;
using Galvira.Sepa;
using System.Diagnostics.CodeAnalysis;

namespace Galvira.EBICS.Core {
    /// <summary>
    /// Represents the EBICS "SRZ" upload-order.
    /// </summary>
    
    public class EbicsOrderSRZ: EbicsOrder {

        public EbicsOrderSRZ(string sServiceCenterId,
                             string sSenderUserId,
                             string sOrderType,
                             SepaDocument[] vSepaDocs) {
            
            // Any null argument fails before work begins; an empty document array is rejected
            // next.
            if(sServiceCenterId == null || sSenderUserId == null || sOrderType == null || vSepaDocs == null)
                throw new ArgumentNullException();
            
            if(vSepaDocs.Length == 0)
                throw new ArgumentException(nameof(vSepaDocs));
            
            EbicsService service = EbicsServiceMap.CreateService(sOrderType);
            // Only services with container type SVC and message pain.001 or pain.008 are accepted,
            // so other order types throw here.
            if(service == null || service.ContainerType != "SVC" || (service.MsgName != "pain.001" && service.MsgName != "pain.008"))
                throw new ArgumentException("Unsupported Order Type " + sOrderType, nameof(sOrderType));
            
            EbicsXmlContainer container = new EbicsXmlContainer(null, null);
            container.SenderId = sSenderUserId;
            
            foreach(SepaDocument doc in vSepaDocs) {
                SepaMessage msg = doc.Message;
                // Every document must carry the service's message name, so a pain.008 document
                // under a pain.001 order type throws.
                if(msg.MessageName != service.MsgName)
                    throw new ArgumentException("Incompatible SEPA document", nameof(vSepaDocs));
                
                SepaPaymentInitiation paymentInitiation = (SepaPaymentInitiation) msg;
                SepaOtherId id = paymentInitiation.InitiatingParty.OtherIdentification;
                // The initiating party is identified by the service center id under scheme SRZ and
                // issuer DK.
                id.Identification = sServiceCenterId;
                id.SchemeNameProprietary = "SRZ";
                id.Issuer = "DK";
                
                EbicsDataBuffer buffer = EbicsOrderSepa.CreateSepaOrderData(doc);
                container.AddMessage(buffer, null, null);
            }
            
            AdminOrderType = "BTU";
            OrderType = sOrderType;
            TransferType = EbicsTransferType.Upload;
            AuthorisationLevel = EbicsAuthorisationLevel.Transport;
            // The container is serialised for EBICS H003 only after all messages are added.
            OrderData = container.ToBuffer(EbicsVersion.H003);
            EbicsBTUOrderParams btuParams = new EbicsBTUOrderParams();
            btuParams.Service = service;
            EbicsAuthorisationLevelConverter.SetAuthorisationLevel(btuParams, EbicsAuthorisationLevel.Transport);
            OrderParams = btuParams;
        }
    }
    

}
