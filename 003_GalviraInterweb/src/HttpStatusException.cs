namespace Galvira.Interweb;

/// <summary>
///   Exception containing HTTP status informaiton.
/// </summary>
public class HttpStatusException : Exception
{
  private int m_nHttpStatus;
  private string m_sReasonPhrase;

  public HttpStatusException(HttpRequest aRequest)
  {
    m_nHttpStatus   = aRequest.HttpStatus;
    m_sReasonPhrase = aRequest.ReasonPhrase;
  }

  /// <summary>
  ///   HTTP result code.
  /// </summary>
  public int HttpStatus
  {
    get { return m_nHttpStatus; }
  }

  /// <summary>
  ///   Human-reedable result string.
  /// </summary>
  public string ReasonPhrase
  {
    get { return m_sReasonPhrase; }
  }

  /// <summary>
  /// The message is built from the status and reason phrase rather than passed to the base
  /// constructor.
  /// </summary>
  public override string Message => $"HTTP Status and Reason: {m_nHttpStatus} {m_sReasonPhrase}";
}
