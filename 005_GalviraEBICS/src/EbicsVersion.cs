using System;

namespace Galvira.EBICS
{
   /// <summary>
   /// Specifies the EBICS version.
   /// </summary>
   public enum EbicsVersion
   {
      /// <summary>
      /// The H000 EBICS version.
      /// </summary>
      H000 = 0,
      /// <summary>
      /// The H001 EBICS version.
      /// </summary>
      H001,
      /// <summary>
      /// The H002 EBICS version.
      /// </summary>
      H002,
      /// <summary>
      /// The H003 EBICS version.
      /// </summary>
      H003,
      /// <summary>
      /// The H004 EBICS version.
      /// </summary>
      H004,
      /// <summary>
      /// The H005 EBICS version.
      /// </summary>
      H005,
      /// <summary>
      /// The default EBICS version.
      /// </summary>
      Default = H004,
      /// <summary>
      /// The highest supported EBICS version.
      /// </summary>
      Highest = H005,
      /// <summary>
      /// The ConXml EBICS schema version.
      /// </summary>
      ConXml = H003,
      /// <summary>
      /// The Contact EBICS schema version.
      /// </summary>
      Contact = H003,
      /// <summary>
      /// The EBICS 3.0 schema version.
      /// </summary>
      [Obsolete("Use H005 instead.")]
      EBICS300 = H005
   }
}
