namespace Galvira.EBICS
{
    //***********************************************************************
    /// <summary>
    /// HCA - 10.9.2.2 (auftrag eines bereits aktiven EBICS-Teilnehmers mit
    /// alten Schlüsseln neue Schlüssel zu signieren)
    /// </summary>
    public class EbicsHCARequestOrderData : EbicsPubKeyOrderData
    {
        /// <summary>
        /// Reuses the public key order data layout with HCARequestOrderData as the root tag name.
        /// </summary>
        public EbicsHCARequestOrderData()
            :
            base("HCARequestOrderData")
        {
        }
    }
}
