namespace Galvira.EBICS
{
    //==========================================================================
    /// <summary>
    /// Concrete EBICS transport data object factory class for the Windows
    /// form platform.
    /// </summary>
    public class EbicsTransportFactoryWin32 : IEbicsTransportFactory
    {
        public IEbicsTransport CreateTransport()
        {
            // A new transport object is returned on every call, so none is shared between orders.
            return new EbicsTransportWin32();
        }
    }
}
