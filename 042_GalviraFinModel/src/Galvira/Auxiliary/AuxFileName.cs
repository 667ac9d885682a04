/*
 * Turns free text into a string usable as a file name. It trims the input, then walks it one
 * character at a time: characters the platform rejects in file names become the substitute, and
 * whitespace is dropped, replaced or kept according to the option flags. The invalid set is
 * fetched once in the static constructor and shared by every call. Input that trims to nothing, or
 * output that ends up empty, yields null rather than an empty string.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Auxiliary
{
   public static class AuxFileName
   {
      static char[] g_vsInvalidFileNameChars;

      static AuxFileName()
      {
         g_vsInvalidFileNameChars = Path.GetInvalidFileNameChars();
      }


      [Flags]
      public enum Options
      {
         None = 0,
         RemoveWhitespace = 1,
         ReplaceWhiteSpace = 2
      }


      public static string MakeValidFileName(string sBasename)
      {
         // With an empty substitute and RemoveWhitespace, invalid characters and whitespace are
         // simply deleted, e.g. "a b/c" becomes "abc".
         return MakeValidFileName(sBasename, string.Empty, Options.RemoveWhitespace);
      }


      public static string MakeValidFileName(string sBasename, string sSubstitute, Options nOptions)
      {
         sBasename = Txt.NullTrim(sBasename);
         if (sBasename == null)
            return null;

         StringBuilder asb = new StringBuilder(sBasename.Length);

         for (int ix = 0; ix < sBasename.Length; ix++)
         {
            Char chThis = sBasename[ix];

            // Whitespace is tested before the invalid set, so a whitespace character the platform
            // also rejects follows the whitespace options instead of getting the substitute.
            if (char.IsWhiteSpace(chThis))
            {
               // ReplaceWhiteSpace wins when both flags are set; with None, whitespace is copied
               // unchanged.
               if (nOptions.HasFlag(Options.ReplaceWhiteSpace))
                  asb.Append(sSubstitute);
               else if (!nOptions.HasFlag(Options.RemoveWhitespace))
                  asb.Append(chThis);
            }
            else if (Array.IndexOf(g_vsInvalidFileNameChars, chThis) >= 0)
            {
               asb.Append(sSubstitute);
            }
            else
            {
               asb.Append(chThis);
            }
         }

         if (0 < asb.Length)
            return asb.ToString();

         return null;
      }
   }
}
