namespace Galvira.Interweb;

/// <summary>
/// Chooses which underlying HTTP message handler the client uses.
/// </summary>
public enum HttpClientCoreMessageHandler
{
  /// <summary>
  ///   Default HTTP stack if not overridden or supplied. On development platforms, the default is SocketsHttpHandler or HttpClientHandler,
  ///   depending on the netcore version and environment settings (COREFX_USE_ANDROID_HTTPCLIENTHANDLER or COREFX_USE_IOS_HTTPCLIENTHANDLER).
  /// </summary>
  Default,

  /// <summary>
  ///   Microsoft implementation based on CFNetwork (iOS native networking stack), as of .NET 5.
  /// </summary>
  NSUrlSessionHandler,
}
