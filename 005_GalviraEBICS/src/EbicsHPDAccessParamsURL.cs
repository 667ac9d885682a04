using System;

namespace Galvira.EBICS
{
    //*****************************************************************
    /// <summary>
    /// HPD-Auftrag - Service-Adresse (url, ausreichend für N P M 14.2.5)
    /// 
    /// <para>
    /// Added in element EbicsHPDAccessParams
    /// </para>
    /// </summary>
    public sealed class EbicsHPDAccessParamsURL
    {
        //*****************************************************************
        /// <summary>
        /// Konstruktor
        /// </summary>
        public EbicsHPDAccessParamsURL(string sURL)
            :
            this(sURL, DateTime.MinValue)
        {
        }

        //*****************************************************************
        /// <summary>
        /// Konstruktor
        /// </summary>
        public EbicsHPDAccessParamsURL(string sURL, DateTime dtValidFrom)
        {
            // URL must be non-empty; ValidFrom is free, and DateTime.MinValue means no start date.
            if (sURL == null)
            {
                throw new ArgumentNullException("sURL");
            }

            if (sURL.Length == 0)
            {
                throw new ArgumentException(null, "sURL");
            }

            this.URL = sURL;
            this.ValidFrom = dtValidFrom;
        }

        /// <summary>
        /// Gets underlying property URL
        /// </summary>
        public string URL
        {
            get;
        }

        /// <summary>
        /// Gets underlying property ValidFrom
        /// </summary>
        public DateTime ValidFrom
        {
            get;
        }
    }
}
