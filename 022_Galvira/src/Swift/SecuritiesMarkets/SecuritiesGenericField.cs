using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A base class for field types corresponding to a pattern 'nat' in a particular context.
    /// </summary>
    public abstract class SecuritiesGenericField : SecuritiesField
    {
        /// <summary>
        /// A provision is the tag or qualifier pattern fixed at construction. In a tag provision, a
        /// third character 'a' is a wildcard for any option letter, e.g. "98a" matches 98A, 98B and
        /// 98C.
        /// </summary>
        private string m_sTagProvision;
        private string m_sQualifierProvision;
        private string m_sTag;
        private string m_sQualifier;
        private string m_sDataSourceScheme;

        public abstract override bool IsEmpty
        {
            get;
        }

        protected abstract string OnValidate();

        protected abstract void OnClear();

        protected abstract string OnGenerateFieldContent(string sTag, string sQualifier);

        protected abstract void OnParseFieldContent(SwiftField aField);

        internal SecuritiesGenericField(string sTagProvision, string sQualifierProvision)
        {
            // check for valid or null tag and qualifier
            if (sTagProvision != null)
            {
                _ValidateTagArgument(sTagProvision, true);
            }

            if (sQualifierProvision != null)
            {
                _ValidateQualifierArgument(sQualifierProvision);
            }

            m_sTagProvision = sTagProvision;
            m_sQualifierProvision = sQualifierProvision;

            // _Clear fills Tag from a fixed (non-wildcard) provision and Qualifier from the
            // qualifier provision, so most fields need neither set.
            this._Clear();
        }

        /// <summary>
        /// Gets the tag provision (if any) set on instantiation.
        /// </summary>
        public string TagProvision
        {
            get { return m_sTagProvision; }
        }

        /// <summary>
        /// Gets or sets the field Tag, if any. May be set if and only if the tag that will be used in the field provision is indeterminate.
        /// </summary>
        /// <exception cref="ArgumentException">A non-null Tag does not match the supplied field provision or is not valid SWIFT.</exception>
        public string Tag
        {
            get { return m_sTag; }
            set
            {
                if (value != null)
                {
                    // A concrete tag can never carry the 'a' wildcard; only a provision can.
                    _ValidateTagArgument(value, false); // value cannot be wildcard

                    if (!this._MatchTagProvision(value)) // value must match provision, if any
                    {
                        throw new ArgumentException("Expected Tag " + m_sTagProvision + " got " + value + "!", "Tag");
                    }
                }

                m_sTag = value;
            }
        }

        /// <summary>
        /// Gets the qualifier provision (if any) set on instantiation.
        /// </summary>
        public string QualifierProvision
        {
            get { return m_sQualifierProvision; }
        }

        /// <summary>
        /// Gets or sets the field Qualifier, if any. A non-null value must match the qualifier provision, if any.
        /// </summary>
        /// <exception cref="ArgumentException">A non-null qualifier does not match the supplied field provision or is not valid SWIFT.</exception>
        public string Qualifier
        {
            get { return m_sQualifier; }
            set
            {
                if (value != null)
                {
                    _ValidateQualifierArgument(value);

                    if (!this._MatchQualifierProvision(value))
                    {
                        throw new ArgumentException("Expected Qualifier " + m_sQualifierProvision + " got " + value + "!", "Qualifier");
                    }
                }

                m_sQualifier = value;
            }
        }

        /// <summary>
        /// Gets or sets the Data Source Scheme (if any).
        /// </summary>
        public string DataSourceScheme
        {
            get { return m_sDataSourceScheme; }
            set
            {
                if (value != null)
                {
                    if (value.Length > 8 || !SwiftCharset.IsAlphaNumeric(value))
                    {
                        throw new ArgumentException("Malformed DataSourceScheme " + value + ".", "DataSourceScheme");
                    }
                }
                m_sDataSourceScheme = value;
            }
        }

        /// <summary>
        /// Indicates if this SecuritiesGenericField is in a complete and valid state.
        /// </summary>
        public sealed override bool IsValid
        {
            // Validity checks only the subclass content; a missing qualifier is detected later, in
            // GenerateField.
            get { return this.OnValidate() == null; }
        }

        /// <summary>
        /// Clears this SecuritiesGenericField to a default state.
        /// </summary>
        public override void Clear()
        {
            this._Clear();
            this.OnClear();
        }

        /// <summary>
        /// Generates a valid SwiftField.
        /// </summary>
        public override SwiftField GenerateField()
        {
            // check for a complete and valid state
            string sError = this.OnValidate();
            if (sError != null)
            {
                throw new SwiftException(SwiftExceptionCode.CannotGenerate, "Cannot generate Field " + (m_sTag ?? m_sTagProvision) + "/" + (m_sQualifier ?? m_sQualifierProvision) + ": " + sError);
            }

            if (m_sQualifier == null)
            {
                throw new SwiftException(SwiftExceptionCode.CannotGenerate);
            }

            // apply wildcard or choose a tag as needed
            string sTag = m_sTag;
            // A provision with no wildcard is used as is. Only when the option letter is open, or
            // there is no provision, does the subclass choose the tag.
            if (sTag == null && m_sTagProvision != null)
            {
                if (m_sTagProvision.Length == 2)
                {
                    sTag = m_sTagProvision;
                }
                else if (m_sTagProvision.Length == 3 && m_sTagProvision[2] != 'a')
                {
                    sTag = m_sTagProvision;
                }
            }

            if (sTag == null)
            {
                sTag = this.OnChooseFieldTag();
            }

            // must not be null and must match provision
            if (sTag == null || !this._MatchTagProvision(sTag))
            {
                throw new SwiftException(SwiftExceptionCode.CannotGenerate);
            }

            // generate field content
            string sContent = OnGenerateFieldContent(sTag, m_sQualifier);

            // construct field
            SwiftField aField = new SwiftField(sTag, m_sQualifier, sContent);
            aField.DataSourceScheme = m_sDataSourceScheme;

            return aField;
        }

        /// <summary>
        /// Parses a SwiftField into the SecuritiesGenericField.
        /// </summary>
        /// <param name="aField">A valid SwiftField.</param>
        public override void ProcessField(SwiftField aField)
        {
            if (aField == null)
            {
                throw new ArgumentNullException("aField");
            }

            if (!_MatchTagProvision(aField.Tag))
            {
                throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
            }

            if (!_MatchQualifierProvision(aField.Qualifier))
            {
                throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
            }

            // Tag and qualifier are assigned before the content is parsed, and they are not reset
            // if parsing fails; only the content is cleared.
            this.Tag = aField.Tag;
            this.Qualifier = aField.Qualifier;
            this.DataSourceScheme = aField.DataSourceScheme;

            try
            {
                // Clearing first means a parse that fails partway cannot leave values left over
                // from an earlier field.
                this.OnClear();

                aField.ExtractRestart(); // begin validation on first line
                this.OnParseFieldContent(aField);
            }
            catch
            {
                this.OnClear();

                throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
            }
        }

        /// <summary>
        /// Determines if the indicated field should be processed by this sequence.
        /// </summary>
        /// <param name="aField">The SwiftField.</param>
        /// <exception cref="ArgumentNullException"><paramref name="aField"/> is null.</exception>
        /// <returns><b>true</b> if both the field tag and qualifier match their provisions, else <b>false</b>.</returns>
        public override bool MatchField(SwiftField aField)
        {
            if (aField == null)
            {
                throw new ArgumentNullException("aField");
            }

            return _MatchTagProvision(aField.Tag) && _MatchQualifierProvision(aField.Qualifier);
        }

        protected virtual string OnChooseFieldTag()
        {
            return null;
        }

        public override string ToString()
        {
            return ":" + m_sTagProvision + "::" + m_sQualifierProvision;
        }

        private void _Clear()
        {
            // Ordering matters: Length == 2 is tested first so that indexing [2] is safe for
            // two-character provisions.
            if (m_sTagProvision != null && (m_sTagProvision.Length == 2 || m_sTagProvision[2] != 'a'))
            {
                m_sTag = m_sTagProvision;
            }
            else
            {
                m_sTag = null;
            }

            m_sQualifier = m_sQualifierProvision;
            m_sDataSourceScheme = null;
        }

        private bool _MatchTagProvision(string sTag)
        {
            if (m_sTagProvision != null)
            {
                // Lengths must match, the two digits must match, and the option letter must equal
                // the provision's unless the provision is 'a'. A null sTag with a provision set
                // throws.
                return sTag.Length == m_sTagProvision.Length &&
                    sTag[0] == m_sTagProvision[0] && sTag[1] == m_sTagProvision[1] &&
                    (sTag.Length == 2 || (m_sTagProvision[2] == 'a' || sTag[2] == m_sTagProvision[2]));
            }
            return true;
        }

        private bool _MatchQualifierProvision(string sQualifier)
        {
            // A null provision accepts any qualifier, null included.
            return m_sQualifierProvision == null || sQualifier == m_sQualifierProvision;
        }

        private static void _ValidateTagArgument(string sTag, bool fAllowOptionWildcard)
        {
            if (sTag == null)
            {
                throw new ArgumentNullException("Tag");
            }

            if (sTag.Length != 2 && sTag.Length != 3)
            {
                throw new ArgumentException(sTag, "Tag");
            }

            if (!SwiftCharset.IsNumeric(sTag[0]) || !SwiftCharset.IsNumeric(sTag[1]))
            {
                throw new ArgumentException("Malformed SWIFT field tag " + sTag + ".", "Tag");
            }

            if (sTag.Length == 3)
            {
                char cWildcard = sTag[2];
                if (cWildcard == 'a')
                {
                    if (!fAllowOptionWildcard)
                    {
                        throw new ArgumentException("Invalid SWIFT field wildcard tag option " + sTag + ".", "Tag");
                    }
                }
                else if (!SwiftCharset.IsAlpha(cWildcard))
                {
                    throw new ArgumentException("Malformed SWIFT field tag option " + sTag + ".", "Tag");
                }
            }
        }

        private static void _ValidateQualifierArgument(string sQualifier)
        {
            if (sQualifier == null)
            {
                throw new ArgumentNullException("Qualifier");
            }

            // A qualifier is exactly 4 alphanumeric characters.
            if (sQualifier.Length != 4 || !SwiftCharset.IsAlphaNumeric(sQualifier))
            {
                throw new ArgumentException("Malformed Qualifier " + sQualifier + ".", "Qualifier");
            }
        }
    }
}
