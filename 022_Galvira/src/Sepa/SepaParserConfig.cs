using System;

namespace Galvira.Sepa
{
    /// <summary>Flags for Galvira SEPA parser configuration.</summary>
    /// <claim id="4F59BC26-D646-4447-A944-13A6EA72209C"/>
    [Flags]
    public enum SepaParserConfig: int
    {
        /// <summary>Strict SEPA/IBAN parsing. Raises SepaException for invalid input.</summary>
        Strict = 0x0000,

        /// <summary>Read invalid IBANs as Other IDs.</summary>
        /// <claim id="DAFFC074-8482-4BDE-9552-ECD1976CEE7D" prio="high"/>
        ReadBadIBANasOtherId = 0x0001,

        /// <summary>Read invalid BICs as Other IDs.</summary>
        /// <claim id="8480EBF6-FC49-46C5-B479-D0F5AC57E55A" prio="high"/>
        ReadBadBICasOtherId = 0x0002,

        /// <summary>Highly Tolerant</summary>
        /// <claim id="68718B9F-354E-40FE-B3E8-1068DCA90EAA" prio="high"/>
        MaxTolerance = 0xFFFF,
    }
}
