/*
 * Orders country entries by display name, ignoring case, for sorting pick lists. Null entries sort
 * before any non-null one.
 */
using System.Collections;
using System.Collections.Generic;

namespace Galvira.World
{
   /// <summary>
   /// Comparer for WorldCountryInfo objects.
   /// </summary>
   public sealed class WorldCountryComparer : IComparer, IComparer<WorldCountryInfo>
   {
      public int Compare(object x, object y)
      {
         // A non-null argument of any other type throws InvalidCastException; a null argument
         // passes through as null.
         WorldCountryInfo aCountryInfoX = (WorldCountryInfo)x;
         WorldCountryInfo aCountryInfoY = (WorldCountryInfo)y;

         return Compare(aCountryInfoX, aCountryInfoY);
      }

      public int Compare(WorldCountryInfo aCountryInfoX, WorldCountryInfo aCountryInfoY)
      {
         // Two nulls are equal, and a single null sorts first.
         if (aCountryInfoX == null)
         {
            if (aCountryInfoY == null) return 0;
            return -1;
         }

         if (aCountryInfoY == null) return 1;

         // The case-insensitive comparison uses the current culture, so order can vary with the UI
         // language.
         return string.Compare(aCountryInfoX.Name, aCountryInfoY.Name, true);
      }
   }
}
