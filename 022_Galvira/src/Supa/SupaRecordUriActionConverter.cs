using System;

namespace Galvira.Supa
{
   /// <summary>
   /// Supa Record URI Action Converter.
   /// </summary>
   /// 
   public static class SupaRecordUriActionConverter
   {
      const string ACTION_REMITT = "remitt";
      const string ACTION_IMPORT = "import";

      /// <summary>
      /// Convert a Supa record URI action to a string.
      /// </summary>
      /// <param name="nAction">A Supa record URI action.</param>
      /// <returns>A Supa record URI action string.</returns>
      ///
      public static string ToString(SupaRecordUriAction nAction)
      {
         // Unknown actions, including Null, map to null.
         switch (nAction) {
            case SupaRecordUriAction.Remitt:
               return ACTION_REMITT;

            case SupaRecordUriAction.Import:
               return ACTION_IMPORT;
             
            default:
               return null;
         }
      }

      /// <summary>
      /// Convert a Supa record URI action string to an action type.
      /// </summary>
      /// <param name="sAction">Supa record URI action string.</param>
      /// <returns>A Supa record URI action type.</returns>
      ///
      public static SupaRecordUriAction FromString(string sAction)
      {
         // Matching is exact and case-sensitive. Anything unrecognised, including null, gives
         // SupaRecordUriAction.Null.
         switch (sAction) {
            case ACTION_REMITT:
               return SupaRecordUriAction.Remitt;

            case ACTION_IMPORT:
               return SupaRecordUriAction.Import;

            default: 
               return SupaRecordUriAction.Null;
         }
      }
   }
}
