/*
 * Reports a parsing failure as a SwiftExceptionCode plus, when known, the input line and the
 * offending SwiftField, and builds its Message from these rather than from a passed text.
 */
using System;

namespace Galvira.Swift
{
    public class SwiftException : System.Exception
    {
        private SwiftExceptionCode m_nCode;
        private SwiftField m_aField;
        private int m_nLine;

        public SwiftExceptionCode Code { get { return(m_nCode); } }
        public SwiftField Field { get { return(m_aField); } }
        public int Line { get { return(m_nLine); }}

        public SwiftException(SwiftExceptionCode nCode) { m_nCode = nCode; }
        public SwiftException(SwiftExceptionCode nCode, int nLine) 
        { m_nCode = nCode; m_nLine = nLine; }
        /// <summary>
        /// Copies the line from the field, so aField must not be null here.
        /// </summary>
        public SwiftException(SwiftExceptionCode nCode, SwiftField aField) 
        { m_nCode = nCode; m_aField = aField; m_nLine = aField.Line; }

        public override string Message 
        {
            get 
            {
                // Line shows as 0 when no line was given.
                string sMessage = string.Format("SwiftException {0} at Line {1}", (int)m_nCode, m_nLine);
                if (m_aField != null)
                    sMessage += " [" + m_aField.ToString() + "]";

                return(sMessage);
            }
        }
    }
}
