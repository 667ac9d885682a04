/*
 * Carries the outcome of one bank lookup: the requested bank code, plus a cancel flag, an error
 * message or a SepaBankInfo. The SepaBankInfo may be null when the reply named no bank. The
 * setters are internal, so only this assembly fills these values in, and the class does not derive
 * from EventArgs.
 */
using Galvira.Sepa;

namespace Galvira.FinBanks
{
    public class BankInfoRequestEventArgs
    {
        private string m_sBankCode;
        private bool m_fCancelled;
        private string m_sErrorMessage;
        private SepaBankInfo m_aBankInfo;

        internal BankInfoRequestEventArgs(string sBankCode)
        {
            m_sBankCode = sBankCode;
        }
        public string BankCode
        {
            get { return m_sBankCode; }
        }
        public bool Cancelled
        {
            get { return m_fCancelled; }
        }
        internal void SetCancelled( bool fCancelled )
        {
            m_fCancelled = fCancelled;
        }
        public string ErrorMessage
        {
            get { return m_sErrorMessage; }
        }
        internal void SetErrorMessage( string sErrorMessage )
        {
            m_sErrorMessage = sErrorMessage;
        }
        public SepaBankInfo BankInfo
        {
            get { return m_aBankInfo; }
        }
        internal void SetBankInfo( SepaBankInfo aBankInfo )
        {
            m_aBankInfo = aBankInfo;
        }
    }
}
