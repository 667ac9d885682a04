using System;
using System.Xml;
using Galvira.AppBase;
using Galvira.Json;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {

	/// <summary>A license data from the license endpoint.</summary>
	public class FimLicenseData {
		/// <summary>
		/// Fields that are absent in the JSON keep their defaults: null, DateTime.MinValue, or 0.
		/// </summary>
		public string LicenseKey;		// app license key
		public DateTime ValidUntil;		// app license valid until this date
		public FimLicenseStatus Status;	// license status (valid if NULL)
		public string PaymentPayeeName;	// payment payee name
		public string PaymentPayeeIban;	// payment payee IBAN
		public string PaymentRemittanceInfo; // payment remittance info
		public decimal PaymentAmount;	// payment amount

		public static FimLicenseData ParseJson(JsonObject jsLicenseData) {
			if (jsLicenseData == null) { return null; }

			FimLicenseData aLicenseData = new FimLicenseData();

			aLicenseData.LicenseKey = jsLicenseData.GetIfNotEmpty("licenseId");
			aLicenseData.ValidUntil = jsLicenseData.GetDateIfNotEmpty("validUntil");
			// A missing block reason maps to NULL, which means no problem.
			aLicenseData.Status = FimLicenseStatusCode.GetValue(jsLicenseData.GetIfNotEmpty("licenseBlockReasonId"));
			aLicenseData.PaymentPayeeName = jsLicenseData.GetIfNotEmpty("paymentPayeeName");
			aLicenseData.PaymentPayeeIban = jsLicenseData.GetIfNotEmpty("paymentPayeeIban");
			aLicenseData.PaymentRemittanceInfo = jsLicenseData.GetIfNotEmpty("paymentRemittanceInfo");
			string sAmount = jsLicenseData.GetIfNotEmpty("paymentAmount");
			if (!string.IsNullOrEmpty(sAmount)) {
				// XmlConvert reads the amount culture-invariantly, with "." as the decimal
				// separator; bad input throws to the caller.
				aLicenseData.PaymentAmount = XmlConvert.ToDecimal(sAmount);
			}

			return aLicenseData;
		}
	}


}
