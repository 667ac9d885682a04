using System.Runtime.CompilerServices;
using System.Resources;

namespace Galvira.Forms
{
//_____________________________________________________________________________
//                                                                         Txt

/// <summary>
/// A class for retrieving localized platform-specific application text.
/// </summary>

internal sealed class Txt
{
   private const string BASENAME = "Galvira.Forms";

   private const string RESOURCE = "Text";

   private const string PLATFORM = "Win32";

   private static System.Resources.ResourceManager g_aSharedTextResource;

   private static System.Resources.ResourceManager g_aPlatformTextResource;

   static Txt()
   {
      // Get an assembly reference to the executing assembly.

      System.Reflection.Assembly oAssembly =
         System.Reflection.Assembly.GetExecutingAssembly();

      // Get the shared text resource name.

      string sSharedResName = BASENAME + "." + RESOURCE;

      // Get the text resource manager for the executing assembly.

      g_aSharedTextResource =
         new System.Resources.ResourceManager(sSharedResName, oAssembly);

      // Get the platform-specific resource name as compiled in the assembly.

      string sPlatformResName = BASENAME + "." + PLATFORM + "." + RESOURCE;

      // Resolves to "Galvira.Forms.Win32.Text", next to the shared "Galvira.Forms.Text".
      g_aPlatformTextResource = new System.Resources.ResourceManager(
         sPlatformResName, oAssembly);
   }

   /// <summary>
   /// Attempts to retrieve the value for the specified string resource name
   /// from the localized application resources. Returns the resource name
   /// itself if the value could not be retrieved.
   /// </summary>
   /// <param name="sResName">application text resource name</param>
   /// <returns>application text</returns>

   public static string Get(string sResName)
   {
      // This method is a wrapper method for TryGet. It returns the
      // resource name itself if the value could not be retrieved.

      if (string.IsNullOrEmpty(sResName) == true)
      {
         // Argument null check .........................

         return null;
      }

      string sText = TryGet(sResName);

      // Only null means not found. An entry whose value is an empty string is returned as it is.
      if (sText == null)
      {
         // Not found, return the resource name itself.

         return sResName;
      }

      return sText;
   }

   /// <summary>
   /// Attempts to retrieve the value for the specified string resource name
   /// from the localized application resources. Returns null if the value
   /// could not be retrieved.
   /// </summary>
   /// <param name="sResName">application text resource name</param>
   /// <returns>application text</returns>

   public static string TryGet(string sResName)
   {
      // Handled here because GetString throws ArgumentNullException on a null name.
      if (string.IsNullOrEmpty(sResName) == true)
      {
         // Argument null check .........................

         return null;
      }

      // Platform text is tried first so it overrides shared text with the same name. GetString
      // returns null for a missing key, which lets the shared lookup follow.
      string sValue = g_aPlatformTextResource.GetString(sResName);

      if (sValue != null)
      {
         // Found platform-specific resource.

         return sValue;
      }

      // Not found as platform-specific resource; use shared Forms assembly
      // resource.

      sValue = g_aSharedTextResource.GetString(sResName);

      return sValue;
   }

   /// <summary>
   /// Format a string using the passed parameters.
   /// </summary>
   /// <param name="sResName">application text resource name of the format</param>
   /// <param name="vaParams">values to insert into the format</param>
   /// <returns>formatted application text</returns>

   public static string Format(string sResName, params object[] vaParams)
   {
      // A null or empty name makes Get return null, which string.Format rejects with
      // ArgumentNullException. A missing entry makes the key itself the pattern, so braces in a
      // key are parsed as format items.
      return string.Format(Get(sResName), vaParams);
   }
}
//*****************************************************************************
}
