namespace Galvira.Sepa
{
    /// <summary>
    /// DTAZV charge keys 00, 01 and 02 map to SHAR, DEBT and CRED respectively.
    /// </summary>
    public static class SepaChargeBearer
    {
        /*  <ChrgBr>: Charge Bearer
         *  Constant values for ChargeBearer1Code */

        /// <summary>SLEV: ServiceLevel</summary>
        public const string SLEV = "SLEV";
        /// <summary>DEBT: Debt</summary>
        public const string DEBT = "DEBT";
        /// <summary>SHAR: Shared</summary>
        public const string SHAR = "SHAR";
        /// <summary>CRED: Credit</summary>
        public const string CRED = "CRED";
    }
}
