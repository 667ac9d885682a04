/*
 * Turns a currency-kind flag value into localized display text by looking up a fixed key through
 * Txt.Get, after discarding any bits above All.
 */
using System;

namespace Galvira.World
{
   /// <summary>
   /// Convert between WorldCurrencyTypes and other types.
   /// </summary>
   public static class WorldCurrencyTypesConverter
   {
      public static string ToDisplayString(this WorldCurrencyTypes nCurrencyTypes)
      {
         // Stays null for None, ActiveOrHistoric, All and any mix of several kinds, because only
         // single-kind values have cases.
         string sDisplay = null;
         
         // Only use the currency type key
         switch (nCurrencyTypes & WorldCurrencyTypes.All)
         {
            // Example: Active|ECB is 257, and 257 & 255 = 1, so that value lands here.
            case WorldCurrencyTypes.Active:
               // If no resource holds the key, Txt.Get returns the key itself rather than null.
               sDisplay = Txt.Get("WorldCurrencyTypes_Active");
               break;
            case WorldCurrencyTypes.Historic:
               sDisplay = Txt.Get("WorldCurrencyTypes_Historic");
               break;
            case WorldCurrencyTypes.Crypto:
               sDisplay = Txt.Get("WorldCurrencyTypes_Crypto");
               break;
            case WorldCurrencyTypes.PreciousMetal:
               sDisplay = Txt.Get("WorldCurrencyTypes_PreciousMetal");
               break;
            // Returns null, the same result as an unmatched value.
            case WorldCurrencyTypes.ActiveOrHistoric:
               break;
         }

         return sDisplay;
      }
   }
}
