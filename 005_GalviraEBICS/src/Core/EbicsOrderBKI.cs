/*
 * Defines the BKI download order, whose constructors pass the order type and an optional date
 * range to the zip download base.
 */
using System;
using Galvira.Sepa;
using System.Diagnostics.CodeAnalysis;

namespace Galvira.EBICS.Core {


    /// <summary>
    /// Represents the EBICS "BKI" download order.
    /// </summary>
    
    public class EbicsOrderBKI: EbicsOrderDownloadZip {
    
        /// <summary>
        /// Omitted bounds are passed as DateTime.MinValue.
        /// </summary>
        public EbicsOrderBKI() :
            this(DateTime.MinValue, DateTime.MinValue) { }
    
    
        public EbicsOrderBKI(DateTime tFrom) :
            this(tFrom, DateTime.MinValue) { }
    
        
        public EbicsOrderBKI(DateTime tFrom, DateTime tTo): base("BKI", tFrom, tTo) {}
    }
    
    
}
