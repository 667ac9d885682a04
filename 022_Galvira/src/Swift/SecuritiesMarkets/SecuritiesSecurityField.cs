/*
 * Holds the identification of a financial instrument as up to one ISIN-kind code, up to one
 * national-kind code and free description lines, and converts between that state and a 35B
 * SwiftField. ProcessField reads an incoming field line by line: it keeps the first ISIN-kind code
 * and the first national-kind code that SwiftISIN.Parse recognises, and stores every other
 * non-empty line as description. GenerateField writes the state back in the order ISIN, national
 * code, description, with at most five lines in total. The two code setters reject codes of the
 * wrong kind, and the description passes through Clone on both get and set.
 */
using System;
using System.Text;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents a Securities Identification or a Narrative Identification of the
    /// financial instrument concerned (Tags 35A, 35B, or 35R).
    /// </summary>
    public class SecuritiesSecurityField : SecuritiesField
    {
        /// <summary>
        /// Returns or sets the ISIN.
        /// </summary>
        public SwiftISIN ISIN
        {
            get
            {
                return m_tISIN;
            }
            set
            {
                // Only a code whose Kind is ISIN is accepted here; any other kind throws.
                if (value.Kind != SwiftISINKind.ISIN)
                    throw new ArgumentException(value.ToString(), nameof(ISIN));

                m_tISIN = value;
            }
        }

        /// <summary>
        /// Returns or sets the National Code.
        /// </summary>
        public SwiftISIN NationalCode
        {
            get
            {
                return m_tNationalCode;
            }
            set
            {
                // Only ISIN-kind codes are rejected, so national and any other kinds are stored
                // here.
                if (value.Kind == SwiftISINKind.ISIN)
                    throw new ArgumentException(value.ToString(), "ISIN");

                m_tNationalCode = value;
            }
        }

        // -------------------------------------------------------------------------------

        /// <summary>
        /// Returns or sets the Description.
        /// </summary>
        public SwiftTextLines Description
        {
            get
            {
                // Cloning on read and on write keeps the stored lines apart from the caller's
                // object; a null description stays null.
                return m_aDescription?.Clone();
            }
            set
            {
                m_aDescription = value?.Clone();
            }
        }

        /// <summary>
        /// Sets the Description.
        /// </summary>
        /// <param name="sDescriptionText">The description text.</param>
        public void SetDescriptionText(string sDescriptionText)
        {
            // The text is forced into the SWIFT charset and then wrapped into lines of at most 35
            // characters, replacing any previous description.
            sDescriptionText = SwiftCharset.Enforce(sDescriptionText);

            m_aDescription = new SwiftTextLines();
            m_aDescription.AddLine(sDescriptionText, 35, SwiftTextLines.WrapOption.SwiftField);
        }

        // -------------------------------------------------------------------------------

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override bool IsEmpty
        {
            get
            {
                // Empty only when both codes are null and the description is null or has no lines.
                return (m_tISIN.IsNull
                     && m_tNationalCode.IsNull
                     && (
                         (m_aDescription == null)
                         || m_aDescription.IsEmpty()
                     ));
            }
        }

        /// <inheritdoc />
        public override bool IsValid
        {
            get
            {
                // A description alone does not make the field valid; at least one code must be
                // present.
                return (!m_tISIN.IsNull || !m_tNationalCode.IsNull);
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void Clear()
        {
            m_tISIN = SwiftISIN.NullISIN;
            m_tNationalCode = SwiftISIN.NullISIN;
            m_aDescription = null;
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void ProcessField(SwiftField aField)
        {
            // Codes already held before this call are kept, so a matching code in the incoming
            // field then goes into the description instead.
            string[] vsLines = aField.SplitLines();

            if ((vsLines != null) && (vsLines.Length > 0))
            {
                var aDescription = new SwiftTextLines();

                foreach (string sLine in vsLines)
                {
                    if (string.IsNullOrEmpty(sLine)) continue;

                    // A line parsed as an ISIN while one is already held falls through to the
                    // description, as does any invalid line; with two ISIN lines, the second is
                    // kept as description text.
                    SwiftISIN tISINCode = SwiftISIN.Parse(sLine);

                    if (tISINCode.Kind != SwiftISINKind.Invalid)
                    {
                        if (m_tISIN.IsNull && (tISINCode.Kind == SwiftISINKind.ISIN))
                        {
                            m_tISIN = tISINCode;
                            continue;
                        }

                        if (m_tNationalCode.IsNull && (tISINCode.Kind == SwiftISINKind.National))
                        {
                            m_tNationalCode = tISINCode;
                            continue;
                        }
                    }

                    aDescription.AddLine(sLine);
                }

                // The description is replaced even when every line was taken as a code, which
                // leaves an empty line list rather than null.
                m_aDescription = aDescription;
            }
            else
            {
                // A field with no lines resets all three parts.
                m_tISIN = SwiftISIN.NullISIN;
                m_tNationalCode = SwiftISIN.NullISIN;
                m_aDescription = null;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override SwiftField GenerateField()
        {
            var sb = new StringBuilder();

            int nTextLineCount = 0;
            void __Append(string n)
            {
                // Lines past the fifth are dropped; with an ISIN, a national code and four
                // description lines, only the first three description lines are written.
                if (nTextLineCount >= 5) return; // Maximum number of lines per field in Securities Messages.
                // A newline separates lines and none is added after the last one.
                if (nTextLineCount > 0) sb.Append('\n');
                sb.Append(n);
                nTextLineCount++;
            }

            if (!m_tISIN.IsNull)
            {
                __Append("ISIN " + m_tISIN.ISIN);
            }
            if (!m_tNationalCode.IsNull)
            {
                // The national code is written through its own ToString, without the "ISIN "
                // prefix used above.
                __Append(m_tNationalCode.ToString());
            }

            if (m_aDescription != null)
            {
                foreach (object s in m_aDescription)
                {
                    __Append((string) s);
                }
            }

            string sText = sb.ToString();

            // Output always carries tag 35B, the same single tag MatchField accepts.
            return new SwiftField("35B", sText);
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override bool MatchField(SwiftField aField)
        {
            return (aField.Tag == "35B");
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SwiftISIN m_tISIN;
        private SwiftISIN m_tNationalCode;
        private SwiftTextLines m_aDescription;

        #endregion Private objects
    }
}
