/*
 * Bit flags for kinds of currency, which can be combined with bitwise OR.
 */
using System;

namespace Galvira.World
{
   /// <summary>
   /// Kinds of currencies.
   /// </summary>
   [Flags]
   public enum WorldCurrencyTypes : int
   {
      None = 0,
      Active = 1,
      Historic = 2,
      PreciousMetal = 4,
      Crypto = 8,
      ActiveOrHistoric = 3,
      All = 255,
      /// <summary>
      /// This bit lies outside All, so masking with All removes it.
      /// </summary>
      ECB = 256,
   }
}
