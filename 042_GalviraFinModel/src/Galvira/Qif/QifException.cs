/*
 * Signals malformed QIF content, such as bad dates, categories or a missing type.
 */
using System;

namespace Galvira.Qif
{
   public class QifException : System.Exception
   {
   }
}
