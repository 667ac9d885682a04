/*
 * Looks up localized texts in the "Galvira.EBICS.Core.Text" resources through one ResourceManager
 * built by the static constructor. Get falls back to the key, TryGet returns null, and Format
 * fills placeholders in Get's result.
 */
namespace Galvira.EBICS
{
   using System.Reflection;
   using System.Resources;


   internal static class Txt
   {
      private static ResourceManager g_aTextResource;


      static Txt()
      {
         Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;
         g_aTextResource = new ResourceManager("Galvira.EBICS.Core.Text", aAssembly);
      }


      public static string Get(string sResName)
      {
         if (string.IsNullOrEmpty(sResName))
         {
            return(null);
         }
         string sText = g_aTextResource.GetString(sResName);
         if (sText == null)
         {
            // A missing key yields the key itself, so a caller still gets text to show.
            return(sResName);
         }
         return(sText);
      }


      public static string Get(string sResName, System.Globalization.CultureInfo aLanguageInfo)
      {
         if (string.IsNullOrEmpty(sResName))
         {
            return(null);
         }
         // Looks up the text for the given culture instead of the current UI culture.
         string sText = g_aTextResource.GetString(sResName, aLanguageInfo);
         if (sText == null)
         {
            return(sResName);
         }
         return(sText);
      }


      public static string TryGet(string sResName)
      {
         if (string.IsNullOrEmpty(sResName))
         {
            return(null);
         }
         // Unlike Get, returns null when the key has no text.
         return(g_aTextResource.GetString(sResName));
      }


      public static string Format(string sResName, params object[] vaParams)
      {
         // A null or empty key makes Get return null, which string.Format rejects with
         // ArgumentNullException.
         return(string.Format(Get(sResName), vaParams));
      }
   }
}
