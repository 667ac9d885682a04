/*
 * Maps SwiftPriceType values to and from their four-letter tokens. For ACTU, PRCT and YIEL,
 * ToToken and FromToken are inverses, so the constants here and the enum cases must stay in step.
 */
namespace Galvira.Swift
{
  //---------------------------------------------------------------------------

  public static class SwiftPriceTypeExtensions
  {
    public const string ACTU = "ACTU";
    public const string PRCT = "PRCT";
    public const string YIEL = "YIEL";

    //---------------------------------------------------------------------------

    public static string ToToken(this SwiftPriceType nPriceType)
    {
      // Any other value, such as Undefined, has no token and yields null.
      switch (nPriceType)
      {
        case SwiftPriceType.ACTU:
          return ACTU;
        case SwiftPriceType.PRCT:
          return PRCT;
        case SwiftPriceType.YIEL:
          return YIEL;
      }
      return null;
    }

    //---------------------------------------------------------------------------

    public static SwiftPriceType FromToken(string sPriceType)
    {
      // Matching is exact and case-sensitive; null or unknown text gives Undefined.
      switch (sPriceType)
      {
        case ACTU:
          return SwiftPriceType.ACTU;
        case PRCT:
          return SwiftPriceType.PRCT;
        case YIEL:
          return SwiftPriceType.YIEL;
      }
      return SwiftPriceType.Undefined;
    }
  }
}
