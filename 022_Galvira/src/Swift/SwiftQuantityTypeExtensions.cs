/*
 * Maps SwiftQuantityType values to and from their four-letter tokens. For FAMT and UNIT, ToToken
 * and FromToken are inverses, so the constants here and the enum cases must stay in step.
 */
namespace Galvira.Swift
{
  //---------------------------------------------------------------------------

  public static class SwiftQuantityTypeExtensions
  {
    public const string FAMT = "FAMT";
    public const string UNIT = "UNIT";

    //---------------------------------------------------------------------------

    public static string ToToken(this SwiftQuantityType nQuantityType)
    {
      // Any other value, such as Undefined, has no token and yields null.
      switch (nQuantityType)
      {
        case SwiftQuantityType.FAMT:
          return FAMT;
        case SwiftQuantityType.UNIT:
          return UNIT;
      }
      return null;
    }

    //---------------------------------------------------------------------------

    public static SwiftQuantityType FromToken(string sQuantityType)
    {
      // Matching is exact and case-sensitive; null or unknown text gives Undefined.
      switch (sQuantityType)
      {
        case FAMT:
          return SwiftQuantityType.FAMT;
        case UNIT:
          return SwiftQuantityType.UNIT;
      }
      return SwiftQuantityType.Undefined;
    }
  }
}
