#define TRACE

using System;
using System.Diagnostics;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Tracing helper for the model library.
  /// </summary>
  internal static class ModelTrace
    {
    /// <summary>
    /// Write an informational message to the debug trace and to the trace
    /// source, prefixed with the current UTC time.
    /// </summary>
    public static void TraceInfo(string sMessage)
      {
      // The plain trace line carries no timestamp; only the trace source message gets the UTC
      // time.
      Trace.WriteLine(sMessage);
      g_aTraceSource.TraceInformation(DateTime.UtcNow.ToString("o") + ": " + sMessage);
      }

    /// <summary>
    /// Private: The name of the trace source.
    /// </summary>
    private const string TRACESOURCE_NAME = "FinModel";

    private static TraceSource g_aTraceSource = new TraceSource(TRACESOURCE_NAME);
    }
  }
