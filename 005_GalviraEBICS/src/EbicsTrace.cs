using System.Diagnostics;
using System.Text;
using System.Xml;


namespace Galvira.EBICS
{
  /// <summary>
  /// Implements a trace facility and trace display.
  /// </summary>
  public class EbicsTrace
  {
    #region Private

    /// <summary>
    /// The initial capacity of 20000 characters avoids early reallocations for typical request and
    /// response traces.
    /// </summary>
    private StringBuilder m_sbTrace = new StringBuilder(20000);

    #endregion
    #region Static trace banner and configuration

    /// <summary>
    /// The static switch is shared by all instances, and its level only gates output to trace
    /// listeners.
    /// </summary>
    private static TraceSwitch g_aTraceSwitch = new TraceSwitch("Galvira.EBICS.TraceSwitch", "Galvira.EBICS.TraceSwitch");

    /// <summary>
    /// Trace switch may be configured externally in appSetting section of your app.config file.
    /// Use "1" for error info, "2" for warning info, "3" for all trace messages.
    /// </summary>
    public static TraceSwitch TraceSwitch
    {
      get { return g_aTraceSwitch; }
    }

    #endregion
    #region Public interface

    /// <summary>
    /// Get the text trace.
    /// </summary>
    public string TraceText
    {
      get
      {
        return m_sbTrace == null ? null : m_sbTrace.ToString();
      }
    }

    /// <summary>
    /// Clear the text trace.
    /// </summary>
    public void ClearTrace()
    {
      // This empties the buffer but keeps its allocated capacity.
      m_sbTrace.Length = 0;
    }

    /// <summary>
    /// Trace to text trace buffer and optionally trace to .Net Framework trace listeners.
    /// </summary>
    /// <param name="nTraceLevel">Trace level.</param>
    /// <param name="sTraceText">Text to trace.</param>
    /// <param name="vaParams">Optional parameters to insert into trace text.</param>
    public void TraceLine(TraceLevel nTraceLevel, string sTraceText, params object[] vaParams)
    {
      if (sTraceText == null)
        return;

      // The text is formatted only when parameters exist, so literal braces in plain text do not
      // throw.
      if (vaParams.Length > 0)
        sTraceText = string.Format(sTraceText, vaParams);

      // Every line is always buffered; only lines at or below the switch level also go to
      // listeners.
      if (nTraceLevel <= g_aTraceSwitch.Level)
      {
        // Trace to .Net Framework trace listeners.
        Trace.WriteLine(sTraceText);
        Trace.Flush();
      }

      m_sbTrace.AppendLine(sTraceText);
    }

    /// <summary>
    /// Trace to text trace buffer and optionally trace to .Net Framework trace listeners.
    /// </summary>
    /// <param name="nTraceLevel">Trace level.</param>
    /// <param name="sHeader">Optional header string.</param>
    /// <param name="xmlDocument">The XML document to trace.</param>
    public void TraceXml(TraceLevel nTraceLevel, string sHeader, XmlDocument xmlDocument)
    {
      if (sHeader != null)
        TraceLine(nTraceLevel, sHeader);

      if (xmlDocument == null)
        TraceLine(nTraceLevel, "null");
      else
        TraceLine(nTraceLevel, EbicsUtil.FormatXml(xmlDocument));
    }

    /// <summary>
    /// Trace to text trace buffer and optionally trace to .Net Framework trace listeners.
    /// </summary>
    /// <param name="nTraceLevel">Trace level.</param>
    /// <param name="sHeader">Header string.</param>
    /// <param name="aBlob">Blob with content to trace.</param>
    internal void TraceData(TraceLevel nTraceLevel, string sHeader, EbicsDataBuffer aBlob)
    {
      if (!string.IsNullOrEmpty(sHeader))
        TraceLine(nTraceLevel, sHeader);

      if (aBlob == null)
        TraceLine(nTraceLevel, "null");
      else
      {
        // Blobs of 256 KiB (262144 bytes) or more are logged by size only.
        if (aBlob.Length >= (1 << 18))
          TraceLine(nTraceLevel, aBlob.Length + " bytes"); // Large data chunks may cause OutOfMemoryException in Trace.
        else
        {
          // Content is shown as formatted XML when parseable, then as strict UTF-8 text, and
          // Base64 is the fallback.
          XmlDocument xmlBlob = aBlob.ToXml();
          if (xmlBlob != null)
            TraceXml(nTraceLevel, null, xmlBlob);
          else
          {
            string sBlob = null;
            if (aBlob.IsValidUTF8())
            {
              try
              {
                // A strict decoder throws on invalid bytes, and the empty catch then falls through
                // to Base64.
                Encoding aEncoding = new UTF8Encoding(false, true); // True enables ecxeption when bytes are not UTF-8.
                sBlob = aBlob.ToString(aEncoding);
              }
              catch
              {
                // Nix.
              }
            }
            if (sBlob == null)
            {
              TraceLine(nTraceLevel, "--- Binary content shown in Base64 ---");
              sBlob = aBlob.ToBase64();
            }
            TraceLine(nTraceLevel, sBlob);
          }
        }
      }
    }

    internal void TraceReturnCode(EbicsReturnCode aReturnCode)
    {
      if (aReturnCode != null)
      {
        // Success or no-data codes are logged at Info, all others at Error.
        string sText = aReturnCode.BusinessReturnCode ? "BusinessReturnCode: " : "TechnicalReturnCode: ";
        sText += aReturnCode.ToString();
        if (aReturnCode.SuccessOrNoData)
          TraceLine(TraceLevel.Info, sText);
        else
          TraceLine(TraceLevel.Error, sText);
      }
    }

    /// <summary>
    /// Adds the specified trace text to the text trace buffer.
    /// </summary>
    /// <param name="sTraceText">Text to trace.</param>
    protected internal void TraceAppend(string sTraceText)
    {
      // Unlike TraceLine, this appends without a line break and never reaches trace listeners.
      if (sTraceText != null)
        m_sbTrace.Append(sTraceText);
    }

    #endregion
  }
}
