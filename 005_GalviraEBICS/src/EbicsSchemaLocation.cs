namespace Galvira.EBICS
{
    /// <summary>
    /// Enum values for the schema location of an XML document.
    /// </summary>

    public enum EbicsSchemaLocation
    {
        /// <summary>
        /// Use only for non-EBICS schemas.
        /// </summary>
        Default = 0,
        /// <summary>
        /// 'ebics_request_H003.xsd'
        /// </summary>
        Request = 1,
        /// <summary>
        /// 'ebics_keymgmt_request_H003.xsd'
        /// </summary>
        KeyManagementRequest = 2,
        /// <summary>
        /// 'ebics_orders_H00x.xsd'
        /// </summary>
        Orders = 3,
        /// <summary>
        /// 'ebics_hev.xsd'
        /// </summary>
        HEV = 4
    }
}
