/*
 * Maps SwiftPriceQualifier values to and from their four-letter tokens. For MRKT and INDC, ToToken
 * and FromToken are inverses, so the constants here and the enum cases must stay in step.
 */
namespace Galvira.Swift
{
  //---------------------------------------------------------------------------

  public static class SwiftPriceQualifierExtensions
  {
    public const string MRKT = "MRKT";
    public const string INDC = "INDC";

    //---------------------------------------------------------------------------

    public static string ToToken(this SwiftPriceQualifier nPriceQualifier)
    {
      // Any other value, such as Undefined, has no token and yields null.
      switch (nPriceQualifier)
      {
        case SwiftPriceQualifier.MRKT:
          return MRKT;
        case SwiftPriceQualifier.INDC:
          return INDC;
      }
      return null;
    }

    //---------------------------------------------------------------------------

    public static SwiftPriceQualifier FromToken(string sPriceQualifier)
    {
      // Matching is exact and case-sensitive; null or unknown text gives Undefined.
      switch (sPriceQualifier)
      {
        case MRKT:
          return SwiftPriceQualifier.MRKT;
        case INDC:
          return SwiftPriceQualifier.INDC;
      }
      return SwiftPriceQualifier.Undefined;
    }
  }
}
