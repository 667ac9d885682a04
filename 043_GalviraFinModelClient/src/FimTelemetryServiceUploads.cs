//
//  FimTelemetryServiceUploads.cs
//

using System;

namespace Galvira.FinModelClient {

   /// <summary>
   /// Flags selecting which items are uploaded to the Telemetry Service.
   /// </summary>

   [Flags]
   public enum FimTelemetryServiceUploads : int {
      /// <summary>
      /// Values are bit flags and may be combined; a manifest value of 5 enables both data and
      /// ping. Bit value 2 has no member.
      /// </summary>
      None = 0,
      TelemetryData = 1,
      TelemetryPing = 4,
   }
}
