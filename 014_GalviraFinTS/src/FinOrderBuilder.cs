using System;

namespace Galvira.FinTS
{
#region FinOrderBuilder class

    /// <summary>
    /// Base for order builders: a subclass calls Init with its candidate segment versions, and the
    /// builder then holds the first version the bank's BPD offers plus its parameter segment.
    /// </summary>
    public class FinOrderBuilder
    {
    // Members:

        private FinContact           m_aContact;
        private FinAcctTypeClass     m_nAcctTypeClass;
        private FinOrderSegmentInfo  m_aSegmentInfo;
        private FinOrderSegmentInfo  m_aNonSepaSegmentInfo;
        private FinSegment           m_aBankParamSegment;

        private bool                 m_fTanSecuritySupported;
        private bool                 m_fTanRequired;

    // Constructor:

        /// <summary>
        /// Protected constructor. Use from derived classes only.
        /// </summary>
        protected FinOrderBuilder(FinContact aContact)
           : this(aContact, FinAcctTypeClass.Giro)
        {
        }

        /// <summary>
        /// Protected constructor. Use from derived classes only.
        /// </summary>
        protected FinOrderBuilder(FinContact aContact, FinAcctTypeClass nAcctTypeClass)
        {
            // The contact is read on every BPD and UPD lookup, so a null here would only fail
            // later.
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }

            m_aContact      = aContact;
            m_nAcctTypeClass = nAcctTypeClass;
        }

    // Properties:

        /// <summary>
        /// Gets the underlying FinTS dialog context for this FinTS order.
        /// </summary>
        public FinContact Contact
        {
            get
            { 
                return m_aContact;
            }
        }

        /// <summary>
        /// Tests whether the bank supports the FinTS order.
        /// </summary>
        public virtual bool IsSupported
        {
            get
            {
                // Both fields are set together by Init(info, segment), so a builder that found no
                // matching version reports false here.
                return (m_aSegmentInfo != null && m_aBankParamSegment != null);
            }
        }

        /// <summary>
        /// Tests whether the order supports addressing a domestic account via IBAN.
        /// </summary>
        protected virtual bool SepaDomesticAcctAllowed
        {
            get
            {
                FinSepaAcctInfoBuilder aBuilder = Contact.SepaAcctInfoBuilder;
                if (aBuilder == null || !aBuilder.IsSupported)
                {
                    // Without a supported SEPA account info order there is no bank statement on
                    // domestic accounts, so IBAN addressing of domestic accounts is allowed by
                    // default.
                    return true;
                }

                return aBuilder.DomesticAcctAllowed;
            }
        }

        /// <summary>
        /// Gets whether the order addresses the order account with a SEPA DE data element group.
        /// </summary>
        public bool SepaOrderCustAcct
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.SepaOrderCustAcct : false;
            }
        }

        /// <summary>
        /// Gets the FinTS protocol version (e.g. 220, 300) implied by the order parameter segment chosen, or 0.
        /// </summary>
        public int FinTSVersion
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.FinTSVersion : 0;
            }
        }

        /// <summary>
        /// Gets the order segment type (e.g. "HKUEB") used by this builder.
        /// </summary>
        public string OrderSegmentType
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.OrderSegmentType : null;
            }
        }

        /// <summary>
        /// Gets the parameter segment type (e.g. "HIUEBS") used by this builder.
        /// </summary>
        public string ParamSegmentType
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.ParamSegmentType : null;
            }
        }

        /// <summary>
        /// Gets the version number of the order parameter and order segments chosen.
        /// </summary>
        public int SegmentVersion
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.SegmentVersion : 0;
            }
        }

        /// <summary>
        /// Gets the DEG containing the parameters.
        /// </summary>
        public int ParameterDEG
        {
            get
            {
                return (m_aSegmentInfo != null) ? m_aSegmentInfo.ParameterDEG : 0;
            }
        }

        /// <summary>
        /// Gets the number of parameter GDs present.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                // MaxGD counts the element groups in the parameter DEG, e.g. three filled
                // parameter groups give 3; this is zero when the order is unsupported.
                return (m_aSegmentInfo != null && m_aBankParamSegment != null) ? m_aBankParamSegment.MaxGD(m_aSegmentInfo.ParameterDEG) : 0;
            }
        }

        /// <summary>
        /// Builds an order segment of the applicable type and version.
        /// If the specified order account isn't null, sets the order account, with any missing
        /// pieces of information pulled from a pertaining HIUPD.
        /// </summary>
        /// <param name="aOrderAcct">The order account or null to set the order account later.</param>
        /// <returns>A FinSegment with order information.</returns>
        protected virtual FinSegment BuildOrderSegment(FinAcct aOrderAcct)
        {
            // Only m_aBankParamSegment is checked; Init always sets it together with
            // m_aSegmentInfo, so the info can be read below.
            if (m_aBankParamSegment == null)
            {
                throw new InvalidOperationException();
            }

            FinOrderSegmentInfo aOrderSegmentInfo = m_aSegmentInfo;

            // Falls back to the non-SEPA version only when the preferred version addresses the
            // account as SEPA, the bank also offers a non-SEPA version, and the account lacks IBAN
            // or BIC.
            if (aOrderSegmentInfo.SepaOrderCustAcct && m_aNonSepaSegmentInfo != null && aOrderAcct != null)
            {
                // Check, whether this is a domestic transaction and the bank supports old DE format for those.
                if (aOrderAcct.IBAN == null || aOrderAcct.BIC == null)
                {
                    aOrderSegmentInfo = m_aNonSepaSegmentInfo;
                }
            }

            FinSegment aOrderSegment = new FinSegment(aOrderSegmentInfo.OrderSegmentType, aOrderSegmentInfo.SegmentVersion);

            if (aOrderAcct != null)
            {
                // Must run before the account is written, so that a sub account characteristic
                // found in the UPD goes into the segment.
                AugmentSubAcctCharacteristic(aOrderAcct);

                if (aOrderSegmentInfo.SepaOrderCustAcct)
                {
                    // The SEPA account is written at DE 2, sub-element 1; whether a domestic
                    // account may be sent by IBAN comes from the SEPA account info order.
                    aOrderSegment.SetIntlAccount(2,1,aOrderAcct,SepaDomesticAcctAllowed);
                }
                else
                {
                    // Versions below FinTS 220 have no sub account characteristic, so the flag
                    // controls whether that field is written.
                    aOrderSegment.SetAccount(2,aOrderSegmentInfo.WithSubAcctCharacteristic,aOrderAcct);
                }
            }

            return aOrderSegment;
        }

        /// <summary>
        /// Builds an order segment of the applicable type and version.
        /// </summary>
        /// <returns>A FinSegment with order information.</returns>
        protected FinSegment BuildOrderSegment()
        {
            return BuildOrderSegment(null);
        }

        /// <summary>
        /// Gets a text parameter with the specified DE index in the bank's parameter GD, or null.
        /// </summary>
        /// <param name="nGD">The DE index (1..) relative to the start of the containing DEG.</param>
        public string GetStringParameter(int nGD)
        {
            if (m_aSegmentInfo == null || m_aBankParamSegment == null)
            {
                throw new InvalidOperationException();
            }

            return m_aBankParamSegment.GetStringElement(m_aSegmentInfo.ParameterDEG,nGD);
        }

        /// <summary>
        /// Gets an integer parameter with the specified DE index in the bank's parameter GD, or zero.
        /// </summary>
        /// <param name="nGD">The DE index (1..) relative to the start of the containing DEG.</param>
        public int GetIntegerParameter(int nGD)
        {
            if (m_aSegmentInfo == null || m_aBankParamSegment == null)
            {
                throw new InvalidOperationException();
            }

            return m_aBankParamSegment.GetIntegerElement(m_aSegmentInfo.ParameterDEG,nGD);
        }

        /// <summary>
        /// Gets a boolean parameter with the specified DE index in the bank's parameter GD. Empty or unset reads as false.
        /// </summary>
        /// <param name="nGD">The DE index (1..) relative to the start of the containing DEG.</param>
        public bool GetBoolParameter(int nGD)
        {
            if (m_aSegmentInfo == null || m_aBankParamSegment == null)
            {
                throw new InvalidOperationException();
            }

            return m_aBankParamSegment.GetBoolElement(m_aSegmentInfo.ParameterDEG,nGD);
        }

        /// <summary>
        /// Gets an amount parameter with the specified DE index in the bank's parameter GD, or null.
        /// </summary>
        /// <param name="nGD">The DE index (1..) relative to the start of the containing DEG.</param>
        public Galvira.Swift.SwiftAmt GetAmountParameter(int nGD)
        {
            if (m_aSegmentInfo == null || m_aBankParamSegment == null)
            {
                throw new InvalidOperationException();
            }

            return m_aBankParamSegment.GetAmount(m_aSegmentInfo.ParameterDEG, nGD);
        }

        /// <summary>
        /// Gets the order segment info structure being used. If not supported, returns null.
        /// </summary>
        public FinOrderSegmentInfo OrderSegmentInfo
        {
            get
            {
                return m_aSegmentInfo;
            }
        }

        /// <summary>
        /// Gets the bank parameter segment being used. If not supported, returns null.
        /// </summary>
        public FinSegment BankParamSegment
        {
            get
            {
                return m_aBankParamSegment;
            }
        }

        /// <summary>
        /// Gets the maximum number of FinTS orders per message. If not supported, returns 0.
        /// </summary>
        public int MaxOrders
        {
            get
            {
                // Segment header is DEG 1, so the BPD parameter segment's common fields start at
                // DEG 2: max orders, then min signatures at DEG 3.
                return (m_aBankParamSegment != null) ? m_aBankParamSegment.GetIntegerElement(2,1) : 0;
            }
        }

        /// <summary>
        /// Gets the minimum number of signatures required in the signature header. If not supported, returns 0.
        /// </summary>
        public int MinSignatures
        {
            get
            {
                return (m_aBankParamSegment != null) ? m_aBankParamSegment.GetIntegerElement(3,1) : 0;
            }
        }

        /// <summary>
        /// Gets the security level for which the parameters are valid (applies to FinTS protocol version 300 and up).
        /// </summary>
        public int SecurityLevel
        {
            get
            {
                if (m_aSegmentInfo != null && m_aBankParamSegment != null)
                {
                    // Before FinTS 300 the parameter segment has no security level field, so level
                    // 1 is reported; 0 means the order is unsupported.
                    return (m_aSegmentInfo.WithSecurityLevel)
                         ? m_aBankParamSegment.GetIntegerElement(4,1)
                         : 1
                         ;
                }

                return 0;
            }
        }

        /// <summary>
        /// Tests whether the bank supports any type of TAN security (iTAN or iTAN-per-order).
        /// If true, a FinTS 3.0 TAN process is supported (but not necessarily for this specific order).
        /// </summary>
        public bool TanSecuritySupported
        {
            get
            {
                return m_fTanSecuritySupported;
            }
        }

        /// <summary>
        /// Tests whether a TAN is required for executing this order.
        /// </summary>
        public bool TanRequired
        {
            get
            {
                return m_fTanRequired;
            }
        }

    // Internal stuff:

        // Derived classes can only call these methods:

        protected bool Init(FinOrderSegmentInfo[] vaSegmentInfos)
        {
            // The array is in order of preference: the first entry the bank supports becomes the
            // active version.
            if (vaSegmentInfos == null)
            {
                throw new ArgumentNullException();
            }

            if (vaSegmentInfos.Length < 1)
            {
                throw new ArgumentException();
            }

            // May only run once per builder; a second call would replace the chosen version after
            // it could already be in use.
            if (m_aSegmentInfo != null || m_aBankParamSegment != null)
            {
                throw new InvalidOperationException();
            }

            foreach (FinOrderSegmentInfo aSegmentInfo in vaSegmentInfos)
            {
                FinSegment aBankParamSegment = FindParameterSegment(aSegmentInfo);
                if (aBankParamSegment != null)
                {
                    if (m_aSegmentInfo == null)
                    {
                        Init(aSegmentInfo,aBankParamSegment);
                    }

                    // The first non-SEPA version seen is kept as fallback for accounts without
                    // IBAN/BIC; it may be the same entry as the chosen one.
                    if (m_aNonSepaSegmentInfo == null && !aSegmentInfo.SepaOrderCustAcct)
                    {
                        m_aNonSepaSegmentInfo = aSegmentInfo;
                    }
                    // The loop stops early only once both are found; otherwise it scans all
                    // entries for a non-SEPA fallback.
                    if (m_aSegmentInfo != null && m_aNonSepaSegmentInfo != null)
                    {
                        break;
                    }
                }
            }

            return (m_aSegmentInfo != null);
        }

        protected void Init(FinOrderSegmentInfo aOrderSegmentInfo, FinSegment aBankParamSegment)
        {
            m_aSegmentInfo      = aOrderSegmentInfo;
            m_aBankParamSegment = aBankParamSegment;

            FinBankParamData aBPD = m_aContact.BPD;
            if (aBPD != null)
            {
                // TanRequired reports -1 for no TAN, 0 for optional and 1 for mandatory; any other
                // value, or a missing BPD, leaves both flags false.
                switch (aBPD.TanRequired(aOrderSegmentInfo.OrderSegmentType))
                {
                    default:
                        break;
                    case -1:
                        // TAN not supported at all.
                        m_fTanSecuritySupported = false;
                        m_fTanRequired = false;
                        break;
                    case 0:
                        // TAN supported, but is optional for this FinTS order type.
                        m_fTanSecuritySupported = true;
                        m_fTanRequired = false;
                        break;
                    case 1:
                        // TAN supported and is mandatory for this FinTS order type.
                        m_fTanSecuritySupported = true;
                        m_fTanRequired = true;
                        break;
                }
            }
        }

        protected FinSegment FindParameterSegment(FinOrderSegmentInfo aSegInfo)
        {
            FinBankParamData aBPD = m_aContact.BPD;
            if (aBPD == null)
            {
                return null;
            }

            FinSegment aBankParamSegment = aBPD.FindParameterSegment(aSegInfo.ParamSegmentType, aSegInfo.SegmentVersion);
            // An exact version match is required, because the order segment is built with this
            // version's layout.
            if (aBankParamSegment != null && aBankParamSegment.Version != aSegInfo.SegmentVersion)
            {
                aBankParamSegment = null;    // If bank reports supported version lower than ours, try another order version.
            }

            return aBankParamSegment;
        }

        // Attempts to augment missing sub account characteristic from a HIUPD.
        protected void AugmentSubAcctCharacteristic(FinAcct aAcct)
        {
            // Reads m_aSegmentInfo, so it may only be called after Init has chosen a version.
            if (!m_aSegmentInfo.WithSubAcctCharacteristic)
            {
                return;    // Only supported in FinTS protocol version >= "220"
            }

            if (aAcct.FromUPD != null)
            {
                return;    // Account came from HIUPD. It either has the subAcct characteristic or it doesn't.
            }

            if (!string.IsNullOrEmpty(aAcct.SubAcctCharacteristic))
            {
                return;    // Account already has sub account characteristic.
            }

            FinUserParamData aUPD = m_aContact.UPD;
            if (aUPD == null)
            {
                return;
            }

            FinAcctInfo           aAcctInfo = null;

            // Lookup by account number is preferred; the IBAN is used only when no account number
            // is set and the IBAN is valid.
            if (!string.IsNullOrEmpty(aAcct.AcctNo))
            {
                aAcctInfo = aUPD.FindAccount(aAcct.BankCode,aAcct.AcctNo,aAcct.Currency,m_nAcctTypeClass);
            }
            else if (Galvira.Sepa.SepaIBAN.IsValid(aAcct.IBAN))                                    // Otherwise look the account up by its IBAN.
            {
                aAcctInfo = aUPD.FindAccount(new Galvira.Sepa.SepaIBAN(aAcct.IBAN), aAcct.Currency);    // Find account in user parameters (HIUPD).
            }

            // If found and it has a sub account characteristic, add it:

            if (aAcctInfo != null)
            {
                // This may copy a null or empty characteristic if the UPD entry has none.
                aAcct.SubAcctCharacteristic = aAcctInfo.Acct.SubAcctCharacteristic;
            }
        }
    }

#endregion

#region FinOrderSegmentInfo class

    public class FinOrderSegmentInfo
    {
        public string OrderSegmentType;
        public string ParamSegmentType;
        public int    SegmentVersion;
        public int    FinTSVersion;
        public int    ParameterDEG;
        public bool   SepaOrderCustAcct;

        public FinOrderSegmentInfo(string sOrderSegmentType, string sParamSegmentType, int nSegmentVersion, int nFinTSVersion, bool fSepaOrderCustAcct)
        {
            OrderSegmentType = sOrderSegmentType;
            ParamSegmentType = sParamSegmentType;
            SegmentVersion   = nSegmentVersion;
            FinTSVersion     = nFinTSVersion;
            // The parameter DEG shifts by one from FinTS 300, where DEG 4 carries the security
            // level; e.g. version 300 gives 5 and 220 gives 4.
            ParameterDEG     = (nFinTSVersion >= 300) ? 5 : 4;
            SepaOrderCustAcct = fSepaOrderCustAcct;
        }

        /// <summary>
        /// Constructs for non-SEPA type segments
        ///  </summary>
        public FinOrderSegmentInfo(string sOrderSegmentType, string sParamSegmentType, int nSegmentVersion, int nFinTSVersion)
            : this(sOrderSegmentType, sParamSegmentType, nSegmentVersion, nFinTSVersion, false)
        {
        }

        /// <summary>
        /// Sub account characteristic exists from FinTS 220, e.g. 210 gives false and 220 gives
        /// true.
        /// </summary>
        public bool WithSubAcctCharacteristic
        {
            get
            {
                return (FinTSVersion >= 220);
            }
        }

        public bool WithSecurityLevel
        {
            get
            {
                return (FinTSVersion >= 300);
            }
        }
    }
#endregion

#region FinParseException class

    /// <summary>
    /// Provides exception conditions which may be raised by FinTS parsing.
    /// </summary>
    public class FinParseException : Exception
    {
        // Members:

        private FinParseExceptionCode m_nCode;

        // Properties:

        public FinParseExceptionCode Code
        {
            get
            {
                return m_nCode;
            }
        }

        // Constructors:

        public FinParseException(FinParseExceptionCode nCode)
        {
            m_nCode = nCode;
        }

        public FinParseException(FinParseExceptionCode nCode, string sMessage) : base(sMessage)
        {
            m_nCode = nCode;
        }
    }

#endregion

}
