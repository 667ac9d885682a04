using System.Xml;

namespace Galvira.EBICS
{
   /// <summary>
   /// Provides the interface for transport protocols.
   /// </summary>
   public interface IEbicsTransport
   {
      /// <summary>
      /// Send a http request, receive an xml response.
      /// </summary>
      /// <param name="aTrace">The Ebics trace.</param>
      /// <param name="xmlRequest">The request xml document.</param>
      /// <param name="sUrl">The url.</param>
      /// <remarks>
      /// Throws EbicsException on error.
      /// </remarks>
      XmlDocument SendRequest(EbicsTrace aTrace, XmlDocument xmlRequest, string sUrl);
   }

   /// <summary>
   /// Provides the interface for transport factories.
   /// </summary>
   /// <remarks>
   /// The Ebics client connection requires one transport object.
   /// </remarks>
   public interface IEbicsTransportFactory
   {
    /// <summary>
    /// Creates a transport object.
    /// </summary>
    IEbicsTransport CreateTransport();
    
  }
}
