using System;

namespace Galvira.FinTS
{
   // Must be bit-mapped!
   [Flags]
   public enum FinMailArchiveStatus
   {
      Null           = 0X0,
      Current        = 0X1, // Mails: fetch current
      Archived       = 0X2, // Mails: fetch archived
      /// <summary>
      /// Both bits are set, so both current and archived mails are fetched.
      /// </summary>
      All            = (Current|Archived)
   }
}
