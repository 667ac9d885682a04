/*
 * Defines the exception raised when a container's structure or a request on it is invalid, such as
 * a bad file size, a corrupt allocation table or a looping cluster chain. It carries a
 * SubFileExceptionCode and an optional message, and builds a default message from the code when no
 * message is given.
 */
using System;


namespace Galvira
{
    //==============================================================================================
    //
    //  Class SubFileException
    //
    //==============================================================================================

    public class SubFileException: Exception
    {
        // Private variables
        private SubFileExceptionCode            m_nCode;
        /// <summary>
        /// Null when the constructor got no message; the Message getter then builds a text from the
        /// code.
        /// </summary>
        private string                          m_sMessage;


    // Internal constructors
    internal
        SubFileException (SubFileExceptionCode nCode, string sMessage = null)
        {
            m_nCode = nCode;
            m_sMessage = sMessage;
        }


    // Public properties
    public SubFileExceptionCode ExceptionCode
        {
            get
                {
                    return m_nCode;
                }
        }

    public override
        string Message
        {
            get
                {
                    // Without an explicit message the code's name is used, e.g.
                    // ClusterChainCorrupt gives "SubFileException: ClusterChainCorrupt".
                    return m_sMessage ?? ("SubFileException: " + _GetExceptionCodeName(m_nCode));
                }
        }


    //==========================================================================================
    // _GetExceptionCodeName
    //==========================================================================================

    private static
        string _GetExceptionCodeName (SubFileExceptionCode nCode)
        {
            switch (nCode)
            {
                case SubFileExceptionCode.Unknown:
                    return "Unknown";

                case SubFileExceptionCode.InvalidFile:
                    return "InvalidFile";

                case SubFileExceptionCode.AllocationTableCorrupt:
                    return "AllocationTableCorrupt";

                case SubFileExceptionCode.ClusterChainCorrupt:
                    return "ClusterChainCorrupt";

                case SubFileExceptionCode.Truncated:
                    return "Truncated";

                default:
                    // Codes without a case here are shown as their number, so a code with value 7
                    // gives "7".
                    return "" + (int)nCode;
            }
        }
}


} // Galvira
