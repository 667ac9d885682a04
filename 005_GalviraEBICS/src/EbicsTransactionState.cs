using Galvira.Crypto;

namespace Galvira.EBICS
{
   /// <summary>
   /// Ebics transaction processing phase.
   /// </summary>
   public enum EbicsTransactionPhase
   {
      /// <summary>
      /// Null.
      /// </summary>
      Null,
      /// <summary>
      /// Initialisation phase.
      /// </summary>
      Initialisation,
      /// <summary>
      /// Data transfer phase.
      /// </summary>
      Transfer,
      /// <summary>
      /// Receipt phase.
      /// </summary>
      Receipt = 4
   };

   /// <summary>
   /// Ebics transaction order state.
   /// </summary>
   public enum EbicsTransactionState
   {
      /// <summary>
      /// No order state.
      /// </summary>
      None,
      /// <summary>
      /// Initialisation request.
      /// </summary>
      InitialisationRequest,
      /// <summary>
      /// Transfer request.
      /// </summary>
      TransferRequest,
      /// <summary>
      /// Receipt request.
      /// </summary>
      ReceiptRequest = 0x04,
      /// <summary>
      /// Unencrypted request.
      /// </summary>
      UnsecuredRequest = 0x08,
      /// <summary>
      /// Unsigned request.
      /// </summary>
      UnsignedRequest = 0x10,
      /// <summary>
      /// NoPubKeyDigest request.
      /// </summary>
      NoPubKeyDigestsRequest = 0x20,
      /// <summary>
      /// Standard masked state.
      /// </summary>
      StandardMask = InitialisationRequest | TransferRequest | ReceiptRequest,
      /// <summary>
      /// Nonce dependend request state that is masked.
      /// </summary>
      NonceMask = NoPubKeyDigestsRequest | InitialisationRequest,
      /// <summary>
      /// Apply only for HIA, INI, HPB request state that is masked.
      /// </summary>
      /// <remarks>
      /// They distinguish in UnsecuredRequest.
      /// </remarks>
      InitMask = NoPubKeyDigestsRequest | UnsignedRequest | UnsecuredRequest | InitialisationRequest,
      /// <summary>
      /// Transaction masked state.
      /// </summary>
      TransactionMask = TransferRequest | ReceiptRequest,
      /// <summary>
      /// Order data masked state for upload.
      /// </summary>
      OrderDataUploadMask = TransferRequest | UnsecuredRequest | UnsignedRequest,
      /// <summary>
      /// Order data masked state for dowmload.
      /// </summary>
      OrderDataDownloadMask = NoPubKeyDigestsRequest | TransferRequest | InitialisationRequest,
      /// <summary>
      /// Signature data masked state.
      /// </summary>
      SignatureDataMask = InitialisationRequest | UnsignedRequest
   };

   /// <summary>
   /// User state as reported by the bank. PartlyInitialisedINI and PartlyInitialisedHIA mean only
   /// one of the two initialisation letters has been processed.
   /// </summary>
   public enum EbicsUserStatus
   {
      /// <summary>
      /// Unknown.
      /// </summary>
      Unknown = 0,
      /// <summary>
      /// Listed as 'Ready'.
      /// </summary>
      Ready,
      /// <summary>
      /// Listed as 'New'.
      /// </summary>
      New,
      /// <summary>
      /// Partly initialised INI
      /// </summary>
      /// <remarks>
      /// EBKS key only
      /// </remarks>
      PartlyInitialisedINI,
      /// <summary>
      /// Partly initialised HIA
      /// </summary>
      /// <remarks>
      /// Authentication key only
      /// </remarks>
      PartlyInitialisedHIA,
      /// <summary>
      /// Initialised.
      /// </summary>
      Initialised,      
      /// <summary>
      /// Suspended (by the user).
      /// </summary>
      Suspended,
      /// <summary>
      /// New (FTAM).
      /// </summary>
      NewFTAM,
      /// <summary>
      /// SuspendedSPR.
      /// </summary>
      SuspendedSPR,
      /// <summary>
      /// Suspended by the bank.
      /// </summary>
      SuspendedBank
   }

   /// <summary>
   /// Direction of the order data. Unknown (0) is the default value.
   /// </summary>
   public enum EbicsTransferType
   {
      /// <summary>
      /// Unknown type.
      /// </summary>
      Unknown,
      /// <summary>
      /// Upload a file (client -> server).
      /// </summary>
      Upload,
      /// <summary>
      /// Download a file (server -> client).
      /// </summary>
      Download
   }
}
