using System;

namespace Galvira.FinTS
{
   /// <summary>
   /// Exception for errors related to the lower-level communication services.
   /// </summary>
   /// <remarks>
   /// <para>
   /// <see cref="FinCommServiceException"/> represents errors related to problems with the
   /// underlying communcation service.
   /// </para>
   /// </remarks>
   public class FinCommServiceException : Exception
   {
      /// <summary>
      /// Callers branch on this code; Message is only display text.
      /// </summary>
      private FinCommServiceExceptionCode    m_nCode;          // specific error code

      /// <summary>Gets the error code.</summary>
      public FinCommServiceExceptionCode Code
      {
         get { return m_nCode; }
      }

      /// <summary>
      /// Initializes a new instance of FinCommServiceException.
      /// </summary>
      /// <param name="nCode">Error code describing nature of error.</param>
      /// <remarks>
      /// <para>
      /// <see cref="FinCommServiceException.Message"/> is formatted using the error code.
      /// </para>
      /// </remarks>
      public FinCommServiceException(FinCommServiceExceptionCode nCode) : base(GetMessage(nCode))
      {
         m_nCode = nCode;
      }

      /// <summary>
      /// Initializes a new instance of FinCommServiceException.
      /// </summary>
      /// <param name="nCode">Error code describing nature of error.</param>
      /// <param name="aInnerException">Inner exception that caused this error.</param>
      /// <remarks>
      /// <para>
      /// <see cref="FinCommServiceException.Message"/> is formatted using the error code.
      /// When the exception is displayed to the user, web browsers will typically use the value
      /// of <see cref="FinCommServiceException.Message"/>, which should be sufficient to describe
      /// the nature of the error. Logging tools can display the entire exception context which is
      /// formatted by the base Exception class.
      /// </para>
      /// </remarks>
      public FinCommServiceException(FinCommServiceExceptionCode nCode, Exception aInnerException)
         : base(GetMessage(nCode), aInnerException)
      {
         m_nCode = nCode;
      }

      /// <summary>
      /// Initializes a new instance of FinCommServiceException.
      /// </summary>
      /// <param name="nCode">Error code describing nature of error.</param>
      /// <param name="sMessage">Text message describing error.</param>
      public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage) : base(sMessage)
      {
         m_nCode = nCode;
      }

      /// <summary>
      /// Initializes a new instance of FinCommServiceException.
      /// </summary>
      /// <param name="nCode">Error code describing nature of error.</param>
      /// <param name="sMessage">Text message describing error.</param>
      /// <param name="aInnerException">Inner exception that caused this error.</param>
      public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage, Exception aInnerException)
         : base(sMessage, aInnerException)
      {
         m_nCode = nCode;
      }

      /// <summary>
      /// Returns a default error message for the specified code.
      /// </summary>
      /// <param name="nCode">Error code.</param>
      /// <returns>Error message.</returns>
      public static string GetMessage(FinCommServiceExceptionCode nCode)
      {
         // Stays null for any code not listed below, which gives the base Exception its default
         // message.
         string sMessage = null;

         switch (nCode)
         {
            // A bad address and a bad address suffix share the same message.
            case FinCommServiceExceptionCode.BadCommAddress:
            case FinCommServiceExceptionCode.BadCommAddressSuffix:
               sMessage = Txt.Get("FinCommServiceException_BadCommAddress");
               break;
            case FinCommServiceExceptionCode.ConnectFailure:
               sMessage = Txt.Get("FinCommServiceException_ConnectFailure");
               break;
            case FinCommServiceExceptionCode.ConnectionClosed:
               sMessage = Txt.Get("FinCommServiceException_ConnectionClosed");
               break;
            case FinCommServiceExceptionCode.ProtocolError:
               sMessage = Txt.Get("FinCommServiceException_ProtocolError");
               break;
            case FinCommServiceExceptionCode.Timeout:
               sMessage = Txt.Get("FinCommServiceException_Timeout");
               break;
            case FinCommServiceExceptionCode.ProxyError:
               sMessage = Txt.Get("FinCommServiceException_ProxyError");
               break;
         }
         
         return sMessage;
      }
   };
}
