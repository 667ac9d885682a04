/*
 * Data class for one prepaid card provider, built from bank parameters by the prepaid load
 * builder. The setters enforce ranges: provider number 0 to 99, names up to 35 characters, and
 * each amount between 0 and 999.
 */
using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Data class for the accepted prepaid card service providers.
    /// </summary>
    public class FinPrepaidProvider
    {
        // Member variables.
        private int m_nProviderNum;
        private string m_sProviderName;
        private string m_sProductName;
        private bool m_fArbitraryAmountAllowed;
        private int m_nMinLoadAmount;
        private int m_nMaxLoadAmount;
        private int[] m_vnFixedLoadAmounts;

        public int ProviderNum
        {
            get { return m_nProviderNum; }
            set
            {
                // An out-of-range value throws, and the stored value stays unchanged.
                if (value < 0 || value > 99)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nProviderNum = value;
            }
        }

        public string ProviderName
        {
            get { return m_sProviderName; }
            set
            {
                // Null is allowed. A name longer than 35 characters throws ArgumentException.
                if(value != null && value.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sProviderName = value;
            }
        }

        public string ProductName
        {
            get { return m_sProductName; }
            set
            {
                if (value != null && value.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sProductName = value;
            }
        }

        public bool ArbitraryAmountAllowed
        {
            get { return m_fArbitraryAmountAllowed; }
            set { m_fArbitraryAmountAllowed = value; }
        }

        public int MinLoadAmount
        {
            get { return m_nMinLoadAmount; }
            set
            {
                // No check ensures that the minimum is not greater than MaxLoadAmount. Each setter
                // only checks its own range.
                if(value < 0 || value > 999)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMinLoadAmount = value;
            }
        }

        public int MaxLoadAmount
        {
            get { return m_nMaxLoadAmount; }
            set
            {
                if (value < 0 || value > 999)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMaxLoadAmount = value;
            }
        }

        public int[] FixedLoadAmounts
        {
            get { return m_vnFixedLoadAmounts; }
            set
            {
                // A null array is stored as "no fixed amounts". Otherwise every element must be
                // between 0 and 999. The whole array is rejected on the first bad entry, and the
                // old array is kept.
                if(value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        if (value[i] < 0 || value[i] > 999)
                        {
                            throw new ArgumentException();
                        }
                    }
                }
                m_vnFixedLoadAmounts = value;
            }
        }

        public override string ToString()
        {
            // A null name or product becomes empty in the concatenation. For example, a null name
            // with product "X" gives ": X".
            return m_sProviderName + ": " + m_sProductName;
        }
    }
}
