using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Convenience Extension methods for converting between the enumeration representation of the quantity balance type and its string token representation.
    /// </summary>
    public static class SecuritiesBalanceTypeExtensions
    {
        public const string AVAI = "AVAI";
        public const string NAVL = "NAVL";


        /// <summary>
        /// Convert the enumeration value to its string token representation.
        /// </summary>
        /// <param name="nBalanceType">A SecuritiesBalanceType enum value.</param>
        /// <returns>The string token representation of the value, or null if <paramref name="nBalanceType"/> it not a valid value.</returns>
        public static string ToToken(this SecuritiesBalanceType nBalanceType)
        {
            // Values outside the two known types, None included, give null, which callers
            // concatenate as an empty string.
            switch (nBalanceType)
            {
                case SecuritiesBalanceType.AVAI:
                    return AVAI;

                case SecuritiesBalanceType.NAVL:
                    return NAVL;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Convert the string token to its enumeration value.
        /// </summary>
        /// <param name="sBalanceType">The quantity balance type token.</param>
        /// <returns>The enumeration value represented by the token, or SecuritiesBalanceType.None if the token is not recognized.</returns>
        public static SecuritiesBalanceType FromToken(string sBalanceType)
        {
            // FromToken(null) returns None; the parser relies on this for 93B fields, which have
            // no balance type.
            switch (sBalanceType)
            {
                case AVAI:
                    return SecuritiesBalanceType.AVAI;

                case NAVL:
                    return SecuritiesBalanceType.NAVL;

                default:
                    return SecuritiesBalanceType.None;
            }
        }
    }
}
