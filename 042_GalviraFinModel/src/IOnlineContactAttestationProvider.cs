namespace Galvira.FinModel
    {
     /// <summary>
     /// Supplies an attestation for an online contact.
     /// </summary>
     public interface IOnlineContactAttestationProvider
          {
          /// <summary>
          /// Requests an attestation for the given nonce.
          /// </summary>
          string RequestAttestation(byte[] vbNonce);
          }
     }
