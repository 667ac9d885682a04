namespace Galvira.Sepa
{
    /// <summary>
    /// NURG and URGP are the codes set from the DTAZV payment type field.
    /// </summary>
    public static class SepaServiceLevel
    {
        /// <summary>SEPA Payment</summary>
        public const string SEPA = "SEPA";

        /// <summary>URGP = Urgent Payment, funds will be available same day</summary>
        public const string URGP = "URGP";

        /// <summary>NURG = Non–Urgent Payment, SEPA urgent service not applicable</summary>
        public const string NURG = "NURG";

        /// <summary>SDVA = Same-Day Value, funds will be available same day, retryable after rejection if reason code equals 'RR04' (RegulatoryReason)</summary>
        public const string SDVA = "SDVA";

        /// <summary>AZV: plannmaßiger Zahlungsverkehr</summary>
        public const string AZV = "AZV";

        /// <summary>IZV: beschleunigter Zahlungsverkehr</summary>
        public const string IZV = "IZV";

        /// <summary>SPS: Swiss Domestic Euro Payment</summary>
        public const string SPS = "SPS";

        /// <summary>Any Service</summary>
        public const string ANY = "ANY";
    }
}
