/*
 * Converts VopGroupStatusCode values to and from the four-letter codes RCVC, RVCM and PDNG, and
 * looks up a localized description for each. The methods are plain static methods, not extension
 * methods, so they are called through the class name. ToString and GetDescription throw for a
 * value outside the four members. FromString never throws and maps anything unrecognized to None,
 * so None round-trips as null and back to None.
 */
using System;



namespace Galvira.Sepa.VerificationOfPayee
  {


  //========================================================================================
  public static class VopGroupStatusCodeExtensions
    {
    /// <summary>
    /// ToString and FromString share these constants so both directions use the same text.
    /// FromString compares exactly, so "rcvc" or " RCVC" gives None.
    /// </summary>
    public const string RCVC = "RCVC";
    public const string RVCM = "RVCM";
    public const string PDNG = "PDNG";

    //-------------------------------------------------------------------------------------
    public static string ToString (VopGroupStatusCode nCode)
      {
      switch (nCode)
        {
        case VopGroupStatusCode.None:                    return null;
        case VopGroupStatusCode.Completed:               return RCVC;
        case VopGroupStatusCode.CompletedWithMismatches: return RVCM;
        case VopGroupStatusCode.Pending:                 return PDNG;
        }

      // Reached only by an integer cast to VopGroupStatusCode that names no member, and the
      // message shows that raw value.
      throw new ArgumentException (string.Format ("Unknown {0} value {1}!", nameof (VopGroupStatusCode), nCode));
      }


    //-------------------------------------------------------------------------------------
    public static VopGroupStatusCode FromString (string sCode)
      {
      switch (sCode)
        {
        // Null, empty and unknown codes all give None, so a caller cannot tell a missing code from
        // an unrecognized one.
        case null: case "":         return VopGroupStatusCode.None;
        case RCVC:                  return VopGroupStatusCode.Completed;
        case RVCM:                  return VopGroupStatusCode.CompletedWithMismatches;
        case PDNG:                  return VopGroupStatusCode.Pending;
        }

      return VopGroupStatusCode.None;
      }


    //-------------------------------------------------------------------------------------
    public static string GetDescription (VopGroupStatusCode nCode)
      {
      switch (nCode)
        {
        case VopGroupStatusCode.None:                    return null;
        case VopGroupStatusCode.Completed:               return Txt.Get ("VopGroupStatusCode_Description_Completed");
        case VopGroupStatusCode.CompletedWithMismatches: return Txt.Get ("VopGroupStatusCode_Description_CompletedWithMismatches");
        case VopGroupStatusCode.Pending:                 return Txt.Get ("VopGroupStatusCode_Description_Pending");
        }

      throw new ArgumentException (string.Format ("Unknown {0} value {1}!", nameof (VopGroupStatusCode), nCode));
      }


    } // class VopGroupStatusCodeExtensions



  } // namespace Galvira.Sepa.VerificationOfPayee
