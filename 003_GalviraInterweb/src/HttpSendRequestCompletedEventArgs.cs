namespace Galvira.Interweb;

using System.ComponentModel;

/// <summary>
///   Arguments returned by HttpSendRequestCompleted event.
/// </summary>
public class HttpSendRequestCompletedEventArgs : AsyncCompletedEventArgs
{
  private readonly HttpRequest m_aRequest;

  /// <summary>
  ///   The HTTP request that was executed.
  /// </summary>
  public HttpRequest Request
  {
    get { return m_aRequest; }
  }

  internal HttpSendRequestCompletedEventArgs(HttpRequest aRequest, AsyncCompletedEventArgs e)
    : base(_GetError(aRequest,e),e.Cancelled,e.UserState)
  {
    m_aRequest = aRequest;
  }

  private static Exception _GetError(HttpRequest aRequest, AsyncCompletedEventArgs e)
  {
    Exception aException = e.Error;

    // Generate an error for HTTP status error codes.
    if (aException==null && aRequest.HttpStatus>=400)
    {
      aException = new HttpStatusException(aRequest);
    }

    return aException;
  }
}
