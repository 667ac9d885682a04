/*
 * Orders currency entries by name, ignoring case, so each currency section of a pick list is
 * alphabetical. Null entries come before every non-null entry.
 */
using System.Collections;
using System.Collections.Generic;

namespace Galvira.World
{
   /// <summary>
   /// Comparer for WorldCurrencyInfo objects.
   /// </summary>
   public sealed class WorldCurrencyComparer : IComparer, IComparer<WorldCurrencyInfo>
   {
      public int Compare(object x, object y)
      {
         // Objects of other types throw InvalidCastException here; null is still accepted.
         WorldCurrencyInfo aCurrencyInfoX = (WorldCurrencyInfo)x;
         WorldCurrencyInfo aCurrencyInfoY = (WorldCurrencyInfo)y;

         return Compare(aCurrencyInfoX, aCurrencyInfoY);
      }

      public int Compare(WorldCurrencyInfo aCurrencyInfoX, WorldCurrencyInfo aCurrencyInfoY)
      {
         // Example: comparing null with null gives 0, and comparing null with any entry gives -1.
         if (aCurrencyInfoX == null)
         {
            if (aCurrencyInfoY == null) return 0;
            return -1;
         }

         if (aCurrencyInfoY == null) return 1;

         // The comparison is culture-sensitive, so the order follows the current culture's rules.
         return string.Compare(aCurrencyInfoX.Name, aCurrencyInfoY.Name, true);
      }
   }
}
