/*
 * Holds either a calendar date with optional time or a four-character date code for a 98a field,
 * and picks the matching option when generating. DateTime.MinValue and a null code mark each part
 * as unset, and exactly one of them must be set for OnValidate to pass. With the wildcard
 * provision, OnChooseFieldTag selects 98A, 98B or 98C from whichever part is set.
 * OnGenerateFieldContent then formats for that tag, and OnParseFieldContent reads the option named
 * by the parsed field's tag.
 */
using System;
using System.Globalization;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents field types 98a - Date and (various) time formats.
    /// </summary>
    public class SecuritiesDateTimeField : SecuritiesGenericField
    {
        /// <summary>
        /// DateTime.MinValue is the unset marker, so that instant itself cannot be stored as a
        /// date.
        /// </summary>
        private DateTime m_tDate;
        private string m_sDateCode;

        /// <summary>
        /// Instantiates a new SecuritiesDateTimeField.
        /// </summary>
        public SecuritiesDateTimeField(string sTag, string sQualifier)
            : base(sTag ?? "98a", sQualifier)
        {
        }

        /// <summary>
        /// Gets or sets the calendar date and optionally time. Must be set if and only if the field type is not 98B. Set to <see cref="DateTime.MinValue" /> or stop using the field.
        /// </summary>
        public DateTime Date
        {
            get { return m_tDate; }
            set { m_tDate = value; }
        }

        /// <summary>
        /// Gets or sets the SWIFT date code. Must be set if and only if the field type is 98B; the code consists of four alphanumeric characters.
        /// </summary>
        public string DateCode
        {
            get { return m_sDateCode; }
            set
            {
                // Null clears the code; otherwise the value must be exactly four alphanumeric
                // characters.
                if (value != null)
                {
                    if (value.Length != 4 || !SwiftCharset.IsAlphaNumeric(value))
                    {
                        throw new ArgumentException(value, "DateCode");
                    }
                }

                m_sDateCode = value;
            }
        }

        /// <summary>
        /// Indicates if this field is completely empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return m_tDate == DateTime.MinValue && String.IsNullOrEmpty(m_sDateCode);
            }
        }

        protected override string OnValidate()
        {
            if (m_tDate == DateTime.MinValue && String.IsNullOrEmpty(m_sDateCode))
            {
                return "SecuritiesDateTimeField either Date or DateCode must be set.";
            }

            if (m_tDate != DateTime.MinValue && !String.IsNullOrEmpty(m_sDateCode))
            {
                return "SecuritiesDateTimeField only one of Date or DateCode must be set.";
            }

            return null;
        }

        /// <summary>
        /// This is used only while Tag is null. A date at midnight chooses 98A, any other time of
        /// day chooses 98C, and a date code chooses 98B. For a time of 14:30:00 the 98C content
        /// ends in 143000.
        /// </summary>
        protected override string OnChooseFieldTag()
        {
            if (String.IsNullOrEmpty(m_sDateCode))
            {
                if (m_tDate.TimeOfDay == TimeSpan.Zero)
                    return "98A";
                else
                    return "98C";
            }

            return "98B";
        }

        protected override void OnClear()
        {
            m_tDate = DateTime.MinValue;
            m_sDateCode = null;
        }

        protected override string OnGenerateFieldContent(string sTag, string sQualifier)
        {
            string dateTimeString;
            // The tag may have been fixed by a caller or an earlier parse rather than chosen here.
            // Each case therefore checks that its own part is set and throws CannotGenerate
            // otherwise, for example Tag 98A with only DateCode set.
            switch (sTag)
            {
                case "98A":
                    if (m_tDate == DateTime.MinValue)
                    {
                        throw new SwiftException(SwiftExceptionCode.CannotGenerate);
                    }
                    // The invariant culture keeps the output in Gregorian yyyyMMdd digits whatever
                    // the thread culture is.
                    dateTimeString = m_tDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "98B":
                    if (String.IsNullOrEmpty(m_sDateCode))
                    {
                        throw new SwiftException(SwiftExceptionCode.CannotGenerate);
                    }
                    dateTimeString = m_sDateCode;
                    break;

                case "98C":
                    if (m_tDate == DateTime.MinValue)
                    {
                        throw new SwiftException(SwiftExceptionCode.CannotGenerate);
                    }
                    dateTimeString = m_tDate.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    break;

                default:
                    throw new SwiftException(SwiftExceptionCode.CannotGenerate);
            }

            return dateTimeString;
        }

        protected override void OnParseFieldContent(SwiftField aField)
        {
            switch (aField.Tag)
            {
                case "98A":
                    {
                        SwiftDate aDate = SwiftDate.Parse(aField.Content, SwiftDateFormat.SwiftDateYYYYMMDD);
                        m_tDate = aDate.ToDateTime();
                        m_sDateCode = null;
                        break;
                    }

                case "98B":
                    {
                        // The content is stored as the code without the DateCode setter's length
                        // and character-set check.
                        m_tDate = DateTime.MinValue;
                        m_sDateCode = aField.Content;
                        break;
                    }

                case "98C":
                    {
                        // The first eight characters are the date and the rest is the time.
                        // Shorter content makes Substring throw.
                        SwiftDate aDate = SwiftDate.Parse(aField.Content.Substring(0, 8), SwiftDateFormat.SwiftDateYYYYMMDD);
                        SwiftTime aTime = SwiftTime.Parse(aField.Content.Substring(8));
                        m_tDate = aDate.ToDateTime(aTime);
                        m_sDateCode = null;
                        break;
                    }

                // ProcessField catches any exception raised here, including this one, then clears
                // the field and rethrows it as an UnexpectedFieldContent SwiftException.
                default:
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField);
            }
        }
    }
}
