namespace Galvira.Interweb;

/// <summary>
///   Settings for use of an HTTP proxy server.
/// </summary>
public class HttpProxy
{
  /// <summary>
  ///   The address of the HTTP proxy server.
  /// </summary>
  public string ServerAddress { get; set; }

  /// <summary>
  ///   The port on which the HTTP proxy listens for connections.
  /// </summary>
  public int ServerPort { get; set; }

  /// <summary>
  ///   Username for proxy login.
  /// </summary>
  public string UserName { get; set; }

  /// <summary>
  ///   Password for proxy login.
  /// </summary>
  public string Password { get; set; }
}
