/*
 * Holds the prefix and the current structured reference used by ReferenceGeneratorPanel, built
 * from a reference sequence and optional user input.
 */
using System.Text;

using Galvira.Sepa;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public class ReferenceObject
    {
        private string      m_sPrefix;
        private SepaRF      m_tReference;

        /// <summary>
        /// Empty input takes the sequence's next reference. Other input is first parsed as a
        /// complete reference, then as a bare number.
        /// </summary>
        public ReferenceObject(IModelReferenceSequence aReferenceSequence, string sReferenceOrNumber)
        {
            m_sPrefix = aReferenceSequence.ReferencePrefix;

            if(string.IsNullOrEmpty(sReferenceOrNumber))
            {
                m_tReference = aReferenceSequence.BuildNextReference();
            }
            else
            {
                // Try to use the user-specified string.

                m_tReference = SepaRF.TryCapture(sReferenceOrNumber);

                // If that didn't work, try to interpret the user-specified string as
                // just a reference part number, ignoring any non-digits in the string.

                if(m_tReference.IsNull && !string.IsNullOrEmpty(sReferenceOrNumber))
                {
                    // Keeps only ASCII digits, so "No. 12-34" gives "1234". One to ten digits are
                    // joined to the prefix, while no digits or more than ten leave the failed
                    // capture result in place.
                    StringBuilder aBuilder = new StringBuilder(10);
                    foreach(char chr in sReferenceOrNumber)
                    {
                        if(chr >= '0' && chr <= '9')
                        {
                            aBuilder.Append(chr);
                        }
                    }

                    sReferenceOrNumber = aBuilder.ToString();
                    if(!string.IsNullOrEmpty(sReferenceOrNumber) && sReferenceOrNumber.Length <= 10)
                    {
                        m_tReference = new SepaRF(Galvira.Sepa.SepaUtil.BuildID(m_sPrefix, sReferenceOrNumber));
                    }
                }
            }
        }

        public string Prefix
        {
            get { return m_sPrefix; }
        }

        /// <summary>
        /// Settable so that the panel can replace the reference on read-out.
        /// </summary>
        public SepaRF Reference
        {
            get { return m_tReference; }
            set { m_tReference = value; }
        }
    }
}
