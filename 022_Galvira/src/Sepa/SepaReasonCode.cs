/*
 * Validates reason codes with an alphanumeric check of length 4 and maps valid ones to a
 * text-resource description, returning null for invalid codes.
 */
namespace Galvira.Sepa
{
    /// <summary>
    /// SEPA Reason Code.
    /// </summary>
    public static class SepaReasonCode
    {
        public static bool IsValid( string sSepaReasonCode )
        {
            return SepaUtil.IsAlphaNumeric( sSepaReasonCode, 4 );
        }

        public static string? GetDescription( string sSepaReasonCode )
        {
            if( !IsValid( sSepaReasonCode ) )
                return null;

            string sDescr = Txt.TryGet( "SepaReasonCode_" + sSepaReasonCode );
            if( string.IsNullOrEmpty( sDescr ) )
                sDescr = Txt.Get( "SepaReasonCode__Unknown" );

            // Example: a code ABCD becomes the found or fallback text followed by (ABCD).
            sDescr += " (" + sSepaReasonCode + ")";
            return sDescr;
        }
    }
}
