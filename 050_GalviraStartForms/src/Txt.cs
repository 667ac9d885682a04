namespace Galvira.StartForms {
using System;
using System.Resources;
using System.Web;
using System.Reflection;

// ===============================================================
/// <summary>
/// Provides support for localized resource strings in an application.
/// </summary>
// ---------------------------------------------------------------
internal sealed partial class Txt {
   static private System.Resources.ResourceManager g_aTextResource;

   static Txt() {
      Assembly aAssembly = Assembly.GetExecutingAssembly();
      // If no embedded resource matches this base name, lookups throw
      // MissingManifestResourceException.
      g_aTextResource = new ResourceManager("Galvira.StartForms.Text", aAssembly);
   }

   /// <summary>
   /// Returns the string for the given resource name ID in the Text.resx file.
   /// </summary>
   public static string Get(string sResName) {
      if (sResName == null || sResName == String.Empty) {
         return null;
      }

      // The cast throws InvalidCastException when the resource is not a string; TryGet's "as"
      // returns null instead.
      string sText = (string) g_aTextResource.GetObject(sResName);

      if (sText == null) {
         // Text resource not found, return ID as text
         return sResName;
      }
      else {      
         return sText;
      }
   }

   /// <summary>
   /// Try to find resource text, return null if not found
   /// </summary>
   static public string TryGet(string sResName) {
      if (sResName == null || sResName == String.Empty) {
         return null;
      }

      return g_aTextResource.GetObject(sResName) as string;
   }

   /// <summary>
   /// Outputs formatted resource string with variable parameters.
   /// </summary>
   public static string Format(string sResName, params object[] vaParams) {
      // A null or empty key makes Get return null, so String.Format throws ArgumentNullException.
      // A missing key becomes the format string itself.
      return String.Format(Get(sResName), vaParams);
   }

} // end of Txt class

// ===============================================================

} //end of namespace
