namespace Galvira.EBICS
{
    //***********************************************************************
    /// <summary>
    /// HCS - 10.9.2.3 (neuer auftrag eines EBICS-Teilnehmers für ein Anlegen
    /// von 3 neue Schlüsseln)
    /// </summary>
    public class EbicsHCSRequestOrderData : EbicsPubKeyOrderData
    {
        /// <summary>
        /// Reuses the public key order data layout with HCSRequestOrderData as the root tag name.
        /// </summary>
        public EbicsHCSRequestOrderData()
            :
            base("HCSRequestOrderData")
        {
        }
    }
}
