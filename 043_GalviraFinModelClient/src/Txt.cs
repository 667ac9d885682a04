///
/// Txt.cs
///

using System;
using System.Reflection;
using System.Resources;

namespace Galvira.FinModelClient {
   //==== Class Txt ==============================

   /// <summary>
   /// This class provides access to the resources embedded in the Text.resx file. 
   /// </summary>

   internal sealed class Txt {
      #region Constants

      /// <summary>
      /// The base name under which these resources will be stored.
      /// </summary>

      private const String BASENAME = "Galvira.FinModelClient";

      /// <summary>
      /// The name of the resource file without the extension.
      /// </summary>

      private const String RESOURCE = "Text";

      #endregion

      #region Static data

      /// <summary>
      /// This is the resource manager that is used to access the language resources.
      /// </summary>

      private static readonly ResourceManager g_aSharedTextResource;

      #endregion

      #region Constructor

      //---- Txt() --------------------------------
      /// <summary>
      ///   Static initializer that creates the resource manager for the
      ///   embedded text resources.
      /// </summary>

      static Txt() {
         Assembly aAssembly = Assembly.GetExecutingAssembly();
         // The resource name is BASENAME and RESOURCE joined with a dot,
         // "Galvira.FinModelClient.Text", and must match the name under which the assembly embeds
         // the resx.
         g_aSharedTextResource = new ResourceManager(BASENAME + "." + RESOURCE, aAssembly);
      }

      #endregion

      #region Get methods

      //---- Get() --------------------------------

      public static String Get(String sResName) {
         // Returns null for a null or empty name. An unknown name yields the name itself, so
         // missing translations show the key instead of failing.
         if (String.IsNullOrEmpty(sResName)) {
            return null;
         }

         String sString = TryGet(sResName);
         return sString ?? sResName;
      }

      //---- TryGet() --------------------------------

      /// <summary>
      ///   Gets the string from the resource file. Returns null if the resource
      ///   name is unknown.
      /// </summary>
      /// <param name="sResName">The resource name.</param>
      /// <returns>The text from the resource file.</returns>

      public static String TryGet(String sResName) {
         if (String.IsNullOrEmpty(sResName)) {
            return null;
         }
         // The lookup uses the current UI culture and falls back to the neutral resources.
         return g_aSharedTextResource.GetString(sResName);
      }

      //---- Format() --------------------------------

      public static String Format(String sResName, params Object[] vaParams) {
         // Because Get falls back to the key, an unknown name is used as the format string. A null
         // or empty name makes String.Format throw ArgumentNullException.
         return String.Format(Get(sResName), vaParams);
      }

      #endregion
   }
}
