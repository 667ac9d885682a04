namespace Galvira.Interweb;

internal class NonDisposableStream : DelegatingStream
{
  public NonDisposableStream(Stream aDelegatedStream)
    : base(aDelegatedStream)
  {
  }

  /// <summary>
  /// Do nothing. Client is supposed to manage the lifetime of the underlying stream.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
  }
}
