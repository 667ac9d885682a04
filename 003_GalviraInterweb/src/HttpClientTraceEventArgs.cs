namespace Galvira.Interweb;

/// <summary>
///   Argument for the TraceMessageRequested event.
/// </summary>
public class HttpClientTraceEventArgs : EventArgs
{
  private readonly TraceLevel m_nTraceLevel;
  private readonly string     m_sTraceText;

  /// <summary>
  ///   TraceLevel.Verbose messages are detailed information on HTTP requests.
  /// </summary>
  public TraceLevel TraceLevel => m_nTraceLevel;

  /// <summary>
  ///   Text of the trace message.
  /// </summary>
  public string TraceText => m_sTraceText;

  /// <summary>
  /// Set only within this assembly, so trace levels and text come from the client that raises the
  /// event and are fixed once created.
  /// </summary>
  internal HttpClientTraceEventArgs(TraceLevel nTraceLevel, string sTraceText)
  {
    m_nTraceLevel = nTraceLevel;
    m_sTraceText  = sTraceText;
  }
}
