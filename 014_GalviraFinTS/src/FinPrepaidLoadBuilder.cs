/*
 * Builds prepaid card load orders (HKPPD) for giro accounts. PrepaidProviders decodes the bank
 * parameters into provider descriptions. Build checks a provider number, phone number and amount,
 * then fills the order segment, attaches the amount, and adds challenge and visualization data
 * derived from the phone number and account.
 */
using System;
using System.Text;

namespace Galvira.FinTS
{
    public class FinPrepaidLoadBuilder : FinOrderBuilder
    {
        public FinPrepaidLoadBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            // Two segment descriptions for the HKPPD request and HIPPDS response are registered
            // through Init. The order builder uses them for the order segment and the bank
            // parameters.
            FinOrderSegmentInfo[] vInfo = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKPPD", "HIPPDS", 1, 300),
                new FinOrderSegmentInfo("HKPPD", "HIPPDS", 2, 300, true)
            };
            this.Init(vInfo);
        }

        public FinPrepaidProvider[] PrepaidProviders {
            get {
                // Each provider uses seven consecutive parameters, and a partial last block still
                // counts as one provider. For example, 14 parameters give 2 providers and 15 give
                // 3.
                int nCount = (this.ParameterCount + 6) / 7;
                FinPrepaidProvider[] vProviders = new FinPrepaidProvider[nCount];
                for (int i = 0; i < nCount; ++i)
                {
                    FinPrepaidProvider aProvider = new FinPrepaidProvider();

                    // Parameter positions start at 1, so provider 0 reads positions 1 to 7 and
                    // provider 1 reads positions 8 to 14.
                    var nPos = 1 + (i * 7);

                    // Values are passed through the FinPrepaidProvider setters. A provider number
                    // above 99, or a minimum or maximum above 999, throws here.
                    aProvider.ProviderNum = this.GetIntegerParameter(nPos);
                    aProvider.ProviderName = this.GetStringParameter(nPos+1);
                    aProvider.ProductName = this.GetStringParameter(nPos+2);
                    aProvider.ArbitraryAmountAllowed = this.GetBoolParameter(nPos+3);
                    aProvider.MinLoadAmount = this.GetIntegerParameter(nPos+4);
                    aProvider.MaxLoadAmount = this.GetIntegerParameter(nPos+5);
                    var sFixedLoadAmounts = this.GetStringParameter(nPos + 6);
                    // The fixed amounts are a semicolon-separated list. For example, "15;30;50"
                    // becomes {15, 30, 50}. Null or empty leaves FixedLoadAmounts null. A
                    // non-numeric entry makes int.Parse throw.
                    if(sFixedLoadAmounts != null && sFixedLoadAmounts != "")
                    {
                        string[] vFixedLoadAmounts = sFixedLoadAmounts.Split(';');
                        int[] vAmounts = new int[vFixedLoadAmounts.Length];
                        for (int j = 0; j < vAmounts.Length; ++j)
                        {
                            vAmounts[j] = int.Parse(vFixedLoadAmounts[j]);
                        }
                        aProvider.FixedLoadAmounts = vAmounts;
                    }

                    vProviders[i] = aProvider;
                }

                return vProviders;
            }
        }

        public FinOrder Build(FinAcct aOrderAcct, int nProviderNum, string sPhoneNumber, Swift.SwiftAmt tLoadAmount)
        {
            // Check parameters.
            if (sPhoneNumber == null)
            {
                throw new ArgumentNullException();
            }
            // The phone number must be 1 to 35 characters and contain only digits.
            if(sPhoneNumber == "" || !FinUtil.IsDigits(sPhoneNumber) || sPhoneNumber.Length > 35)
            {
                throw new ArgumentException();
            }
            // Only values above 0 and up to 999 are accepted, matching the 0 to 999 range of the
            // provider amounts.
            if(tLoadAmount.Value <= 0 || tLoadAmount.Value > 999)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Elements are filled in this order: provider number in 3, phone number in 4, and the
            // amount with value and currency in elements 1 and 2 of group 5.
            FinSegment aHKPPD = base.BuildOrderSegment(aOrderAcct);
            aHKPPD.SetIntegerElement(3, 1, nProviderNum);
            aHKPPD.SetStringElement(4, 1, sPhoneNumber);
            aHKPPD.SetDecimalElement(5, 1, tLoadAmount.Value);
            aHKPPD.SetStringElement(5, 2, tLoadAmount.Currency);

            FinOrder aOrder = new FinOrder(aHKPPD, aOrderAcct);
            aOrder.OrderAmount = tLoadAmount;
            aOrder.OrderChallengeClass = 41;
            StringBuilder aChallengeParameter = new StringBuilder(12);
            // This collects at most the first 12 digit characters. Since the phone number has
            // already been checked to be digits only, this means its first 12 characters. For
            // example, "01701234567890" becomes "017012345678".
            for (int i = 0; i < sPhoneNumber.Length && aChallengeParameter.Length < 12; ++i)
            {
                char c = sPhoneNumber[i];
                if (c >= 48 && c <= 57)
                {
                    aChallengeParameter.Append(c);
                }
            }
            var sChallengeParameter = aChallengeParameter.ToString();
            aOrder.OrderChallengeParameter = sChallengeParameter;
            aOrder.OrderVisualizationClass = 65; // Prepaid card load.
            // The visualization parameters are added in this order: amount, bank code, account
            // number, then the shortened phone number.
            aOrder.AddOrderVisualizationParameter(new FinDataElement(tLoadAmount.Value));
            aOrder.AddOrderVisualizationParameter(new FinDataElement(aOrderAcct.BankCode));
            aOrder.AddOrderVisualizationParameter(new FinDataElement(aOrderAcct.AcctNo));
            aOrder.AddOrderVisualizationParameter(new FinDataElement(sChallengeParameter));
            return aOrder;
        }
    }
}
