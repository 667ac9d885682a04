using System;
using System.Net.Http;

using Galvira.Crypto;
using Galvira.Interweb;


namespace Galvira.AppBase
   {
   //=======================================================================
   // Enum: AppNotificationSeverity
   //=======================================================================
   /// <summary>
   /// App error severity.
   /// </summary>
   public enum AppNotificationSeverity : int
      {
      /// <summary>
      /// Undefined severity.
      /// </summary>
      None = 0,
      /// <summary>
      /// Success severity.
      /// </summary>
      Success,
      /// <summary>
      /// Info severity.
      /// </summary>
      Info,
      /// <summary>
      /// Warning severity.
      /// </summary>
      Warn,
      /// <summary>
      /// Failure severity.
      /// </summary>
      Fail
      }//end enum

   }//end namespace
