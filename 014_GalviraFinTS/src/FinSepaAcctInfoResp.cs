using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
    /// <summary>
    /// This is basically an encapsulation of the HISPA segment.
    /// </summary>
    public class FinSepaAcctInfoResp
    {
        private readonly FinSegment m_aHISPA;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FinSepaAcctInfoResp(FinSegment aHISPA)
        {
            if (aHISPA == null)
            {
                throw new ArgumentNullException();
            }
            // Only HISPA versions 1 to 3 are accepted; other versions throw ArgumentException.
            if ((aHISPA.Type != "HISPA") || (aHISPA.Version <= 0) || (aHISPA.Version > 3))
            {
                throw new ArgumentException();
            }
            m_aHISPA = aHISPA;
        }
        /// <summary>
        /// Segment from which this SEPA info is derived.
        /// </summary>
        public FinSegment HISPA
        {
            get { return m_aHISPA; }
        }
        /// <summary>
        /// All SEPA account infos in this response.
        /// </summary>
        public FinAcct[] AllSepaAcctInfos
        {
            get
            {
                List<FinAcct> vbaAcctInfos = new List<FinAcct>();

                int nMaxDEG = m_aHISPA.MaxDEG;
                // Group 1 is skipped; account records start at group 2 and run to the last group.
                for (int nDEG = 2; nDEG <= nMaxDEG; nDEG++)
                {
                    // Malformed records come back as null and are dropped rather than aborting the
                    // whole list.
                    FinAcct aAcctInfo = _GetSepaAcctInfo(nDEG);
                    if (aAcctInfo != null)
                    {
                        vbaAcctInfos.Add(aAcctInfo);
                    }
                }

                return vbaAcctInfos.ToArray();
            }
        }
        /// <summary>
        /// Returns a particular SEPA account information, or null if there is no match.
        /// </summary>
        /// <remarks>
        /// The account number, sub-account characteristic, (ISO 3166) country code, and BLZ
        /// must all match.
        /// </remarks>
        public FinAcct FindSepaAcctInfo(string sAcctNo, string sSubAcctCharacteristic, string sCountryCode, string sBankCode)
        {
            // Sub-account characteristic and bank code may be null; they are then matched only
            // against records where they are also null.
            if ((sAcctNo == null) || (sCountryCode == null))
            {
                throw new ArgumentNullException();
            }

            int nMaxDEG = m_aHISPA.MaxDEG;
            for (int nDEG = 2; nDEG <= nMaxDEG; nDEG++)
            {
                FinAcct aAcctInfo = _GetSepaAcctInfo(nDEG);
                // Account numbers go through FinUtil.CompareAcctNo rather than plain equality,
                // while the other fields must be exactly equal. The first matching record wins.
                if ((aAcctInfo != null) 
                    && (FinUtil.CompareAcctNo(sAcctNo, aAcctInfo.AcctNo) == 0)
                    && (sSubAcctCharacteristic == aAcctInfo.SubAcctCharacteristic)
                    && (sCountryCode == aAcctInfo.CountryCode)
                    && (sBankCode == aAcctInfo.BankCode))
                {
                    return aAcctInfo;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns a SEPA account info record at given DEG, or null if the element is malformed.
        /// </summary>
        private FinAcct _GetSepaAcctInfo(int nDEG)
        {
            FinAcct aAcctInfo = new FinAcct();
            try
            {
                aAcctInfo.IBAN                  = m_aHISPA.GetStringElement(nDEG, 2);
                aAcctInfo.BIC                   = m_aHISPA.GetStringElement(nDEG, 3);
                aAcctInfo.AcctNo                = m_aHISPA.GetStringElement(nDEG, 4);
                aAcctInfo.SubAcctCharacteristic = m_aHISPA.GetStringElement(nDEG, 5);
                aAcctInfo.CountryCode           = m_aHISPA.GetStringElement(nDEG, 6);
                aAcctInfo.BankCode              = m_aHISPA.GetStringElement(nDEG, 7);
            }
            catch
            {
                aAcctInfo = null;
            }
            return aAcctInfo;
        }
    }
}
