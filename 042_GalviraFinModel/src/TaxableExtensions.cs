/*
 * Derives net amount and VAT percent for taxable objects from their gross Amount and stored
 * VatAmount, and sets VatAmount from a percent. Every method casts the object to MonetaryObject,
 * so the implementer must derive from it, or the call throws.
 */
using System;

namespace Galvira.FinModel
{
    public static class TaxableExtensions
    { 
        public static decimal GetNetAmount(this ITaxableObject aThis)
        { return ((MonetaryObject)aThis).Amount - aThis.VatAmount; }

        /// <summary>
        /// Rounds the rate to one decimal, half away from zero: an amount of 119 with 19 VAT gives
        /// a net of 100 and 19.0. It returns 0 when VAT is zero, when VAT is not below the amount
        /// (which also avoids dividing by a zero net) or when the rate exceeds
        /// ModelRegionVatRate.MAXPERCENT.
        /// </summary>
        public static decimal GetVatPercent(this ITaxableObject aThis)
        {
            MonetaryObject iMonetaryObject = (MonetaryObject)aThis;
            if ((aThis.VatAmount == 0) || (aThis.VatAmount >= iMonetaryObject.Amount))
                return 0;

            decimal nNetAmount = aThis.GetNetAmount();
            decimal nVatRate = Math.Round(aThis.VatAmount / nNetAmount * 100, 1, MidpointRounding.AwayFromZero);
            if (nVatRate > ModelRegionVatRate.MAXPERCENT) return 0;
            return nVatRate;
        }

        public static string GetVatPercentString(this ITaxableObject aThis)
        {
            decimal nVatRate = aThis.GetVatPercent();
            // Zero or negative rates give null rather than a formatted "0".
            if (nVatRate <= 0) return null;
            return ModelRegionVatRate.FormatVatPercent(nVatRate);
        }

        /// <summary>
        /// Treats Amount as gross and lets ModelRegionVatRate.DeductVatAmount take out the VAT
        /// portion at the given percent and the currency's decimals.
        /// </summary>
        public static void SetVatPercent(this ITaxableObject aThis, decimal nVatPercent)
        {
            MonetaryObject iMonetaryObject = (MonetaryObject)aThis;
            aThis.VatAmount = ModelRegionVatRate.DeductVatAmount(
                iMonetaryObject.Amount, 
                nVatPercent,
                iMonetaryObject.CurrencyDecimals);
        }

        public static void ApplyVatRate(this ITaxableObject aThis, ModelRegionVatRate aVatRate)
        {
            // A null rate leaves VatAmount unchanged.
            if (aVatRate == null) return;
            aThis.SetVatPercent(aVatRate.VatPercent);
        }
    }
}
