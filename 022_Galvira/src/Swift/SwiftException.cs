/*
 * Carries a SwiftExceptionCode plus an optional offending field and line number, and builds its
 * message from them. When no line is passed but a field is, the field's own Line is used both for
 * the Line property and in the message.
 */
using System;

namespace Galvira.Swift
{
    public class SwiftException : Exception
    {
        SwiftExceptionCode m_nCode;
        SwiftField m_aField;
        int m_nLine;

        public SwiftExceptionCode Code
        {
            get
            {
                return m_nCode;
            }
        }

        public SwiftField Field
        {
            get
            {
                return m_aField;
            }
        }

        public int Line
        {
            get
            {
                return m_nLine;
            }
        }

        public SwiftException(SwiftExceptionCode nCode)
            : this(nCode, null, 0, null)
        {
        }

        /// <summary>
        /// Uses the message as given; Field stays null and Line stays 0.
        /// </summary>
        public SwiftException(SwiftExceptionCode nCode, string sMessage)
            : base(sMessage)
        {
            m_nCode = nCode;
        }

        public SwiftException(SwiftExceptionCode nCode, int nLine)
            : this(nCode, null, nLine, null)
        {
        }

        public SwiftException(SwiftExceptionCode nCode, SwiftField aField)
            : this(nCode, aField, 0, null)
        {
        }

        public SwiftException(SwiftExceptionCode nCode, SwiftField aField, int nLine, Exception aInnerException)
            : base(_BuildMessage(nCode, aField, nLine), aInnerException)
        {
            m_nCode = nCode;
            m_aField = aField;

            if (nLine == 0 && aField != null)
                m_nLine = aField.Line;
            else
                m_nLine = nLine;
        }

        private static string _BuildMessage(SwiftExceptionCode nCode, SwiftField aField, int nLine)
        {
            string sCode = Enum.GetName(typeof(SwiftExceptionCode), nCode);

            string sResult = "SwiftException " + sCode;
            if (nLine == 0 && aField != null)
                nLine = aField.Line;

            if (nLine != 0)
                sResult += string.Format(" at Line {0}", nLine);

            if (aField != null)
                sResult += string.Format(" [{0}]", aField);

            return sResult;
        }
    }
}
