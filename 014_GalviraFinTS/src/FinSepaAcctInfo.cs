using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
    /// <summary>
    /// This is an order class for SEPA account information.
    /// It implements all versions of the "SEPA Information" (HKSPA) segment.
    /// </summary>
    public class FinSepaAcctInfo : FinOrder
    {
        private FinSepaAcctInfoResp[] m_vSepaInfos;


        /// <summary>
        /// Reflection based constructor.
        /// </summary>
        public FinSepaAcctInfo() : base()
        {
        }
        /// <summary>
        /// Explicit constructor.
        /// </summary>
        public FinSepaAcctInfo(FinSegment aHKSPA, FinAcct aOrderAcct) 
            : base(aHKSPA, aOrderAcct)
        {
        }
        /// <summary>
        /// Returns SEPA info responses from bank for this account.
        /// </summary>
        public FinSepaAcctInfoResp[] SepaAcctInfos
        {
            get
            {
                return m_vSepaInfos;
            }
        }
        /// <summary>
        /// Version 1 of the segment has no scroll reference field, so false tells the caller paging
        /// is not possible.
        /// </summary>
        protected override bool InsertScrollRef(string sScrollRef)
        {
            if (OrderSegment.Version > 1)
            {
                OrderSegment.SetStringElement(4, 1, sScrollRef);
                return true;
            }
            return false;
        }
        protected override void OnExecuteComplete(FinDialog aDialog)
        {
            List<FinSepaAcctInfoResp> vSepaInfos = new List<FinSepaAcctInfoResp>();

            // collect SEPA account info responses
            foreach (FinSegment aHISPA in ResponseSegments)
            {
                FinSepaAcctInfoResp aSepaInfo = new FinSepaAcctInfoResp(aHISPA);
                vSepaInfos.Add(aSepaInfo);
            }
            m_vSepaInfos = vSepaInfos.ToArray();

            FinAcct aOrderAcct = OrderAcct;
            if (aOrderAcct != null)
            {
                // Only a single response can be matched unambiguously against the requested
                // account; with zero or several, the order account is left unchanged.
                if (m_vSepaInfos.Length == 1)
                {
                    // since we asked for a specific account, the response from the bank should match
                    FinAcct aSepaAcct = m_vSepaInfos[0].FindSepaAcctInfo(
                        aOrderAcct.AcctNo,
                        aOrderAcct.SubAcctCharacteristic,
                        aOrderAcct.CountryCode,
                        aOrderAcct.BankCode);

                    // fill in missing IBAN/BIC values in order account
                    if (aSepaAcct != null)
                    {
                        // Only non-empty values are copied so an existing IBAN or BIC is never
                        // overwritten with an empty one.
                        if (!String.IsNullOrEmpty(aSepaAcct.IBAN))
                        {
                            aOrderAcct.SetIBAN(aSepaAcct.IBAN);
                        }
                        if (!String.IsNullOrEmpty(aSepaAcct.BIC))
                        {
                            aOrderAcct.SetBIC(aSepaAcct.BIC);
                        }
                    }
                }
                // A request for one account never touches the UPD; only a request without an
                // account updates it.
                return;
            }

            // set SEPA account info in UPD
            FinContact aContact = aDialog.Contact;
            if ((aContact != null) && (aContact.UPD != null))
            {
                aContact.UPD.SetSepaAcctInfos(m_vSepaInfos);
                // Update is called after SetSepaAcctInfos so the stored contact reflects the new
                // IBAN/BIC data.
                aContact.Update();
            }
        }
    }
}
