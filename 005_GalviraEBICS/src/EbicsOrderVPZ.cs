using System;
using System.Collections.Generic;

using Galvira.Sepa;

namespace Galvira.EBICS
{
    /// <summary>
    /// A specialized variant of EbicsOrderDownloadZip for
    /// order type "VPZ" (show payment status).
    /// </summary>
    public class EbicsOrderVPZ : EbicsOrderDownloadZip
    {
        private const string ORDERTYPE = "VPZ";

        /// <summary>
        /// Initializes a new instance of the EbicsOrderVPZ class.
        /// </summary>
        public EbicsOrderVPZ() :
            base(ORDERTYPE)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EbicsOrderVPZ class.
        /// </summary>
        /// <param name="tFrom">Start date of download date range.</param>
        /// <param name="tTo">End date of download date range.</param>
        public EbicsOrderVPZ(DateTime tFrom, DateTime tTo = default) :
            base(ORDERTYPE, tFrom, tTo)
        {
        }

        /// <summary>
        /// A collection of SEPA documents.
        /// </summary>
        public virtual IEnumerable<SepaDocument> VopDocuments
        {
            get
            {
                // Entries are parsed lazily one by one during enumeration, so a malformed entry
                // only throws when the loop reaches it.
                foreach(EbicsOrderZipEntry aEntry in ZipEntries)
                {
                    SepaDocument aDocument = SepaDocument.NewDocument(aEntry.FileData);
                    yield return aDocument;
                }
            }
        }
    }
}
