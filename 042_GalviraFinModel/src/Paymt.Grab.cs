using System;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.VisionML.Banking;

namespace Galvira.FinModel
{
	/// <summary>
	/// A source of payment grabs.
	/// </summary>
	public enum PaymtGrabSource
	{
		/// <summary>
		/// Unknown source.
		/// </summary>
		Unknown,
		/// <summary>
		/// Generated SEPA QR code.
		/// </summary>
		SepaQrCode,
		/// <summary>
		/// Bezahlcode.
		/// </summary>
		Bezahlcode,
		/// <summary>
		/// Text corpus.
		/// </summary>
		Text,
		/// <summary>
		/// Photographed remittance form.
		/// </summary>
		PhotoRemitt,
		/// <summary>
		/// SUPA URI.
		/// </summary>
		SupaUri
	} // enum PaymtGrabSource

	/// <summary>
	/// Extends the VisionML enum with a convenience method.
	/// </summary>
	public static class PaymtGrabSourceConvertor
	{
		public static PaymtGrabSource VisionSourceToPaymtSource(VisionPaymtGrabSource nSource)
		{
			switch (nSource)
			{
				case VisionPaymtGrabSource.Bezahlcode:
					return PaymtGrabSource.Bezahlcode;
				case VisionPaymtGrabSource.PhotoRemitt:
					return PaymtGrabSource.PhotoRemitt;
				case VisionPaymtGrabSource.SepaQrCode:
					return PaymtGrabSource.SepaQrCode;
				case VisionPaymtGrabSource.SupaUri:
					return PaymtGrabSource.SupaUri;
				case VisionPaymtGrabSource.Text:
					return PaymtGrabSource.Text;
				// Any source without a counterpart here, including future ones, maps to Unknown.
				default:
					return PaymtGrabSource.Unknown;
			}
		}
	}

	/// <summary>
	/// Represents the successful grabbing of a payment template.
	/// </summary>
	public class PaymtGrab : IPaymtTemplate
	{
		#region Instance Variables
		private PaymtGrabSource m_nSource;
		private string m_sName;
		private string m_sDomesticAcctNo;
		private string m_sIBAN;
		private string m_sDomesticBankCode;
		private string m_sBIC;
		private string m_sCurrencyCode;
		private decimal m_dAmount;
		private string m_sEndToEndId;
		private SwiftTextLines m_aPaymtPurpose;
		private string m_sCountryCode;
		private string m_sStreetName;
		private string m_sTownName;
		private string m_sBankName;
		private string m_sBankStreetName;
		private string m_sBankTownName;
		private string m_sMandateId;
		private SwiftDate m_aMandateDateOfSignature;
		#endregion

		#region Constructors
		/// <summary>
		/// Explicit constructor.
		/// </summary>
		/// <param name="nSource">The grab source.</param>
		public PaymtGrab(PaymtGrabSource nSource)
		{
			m_nSource = nSource;
			m_aPaymtPurpose = new SwiftTextLines();
		}

		/// <summary>
		/// Copy constructor; converts from VisionML type to FinModel type.
		/// </summary>
		/// <param name="aVisionPaymtGrab">A grab from VisionML.</param>
		public PaymtGrab(VisionPaymtGrab aVisionPaymtGrab)
		{
			m_nSource = PaymtGrabSourceConvertor.VisionSourceToPaymtSource(aVisionPaymtGrab.Source);
			// Properties are used rather than fields, so the IBAN, BIC and currency normalisation
			// applies to grabbed values.
			Name = aVisionPaymtGrab.Name;
			// The IBAN setter also sets the country code; the explicit CountryCode assignment
			// below then overwrites it.
			IBAN = aVisionPaymtGrab.IBAN;
			BIC = aVisionPaymtGrab.BIC;
			CurrencyCode = aVisionPaymtGrab.CurrencyCode;
			Amount = aVisionPaymtGrab.Amount;
			EndToEndId = aVisionPaymtGrab.EndToEndId;
			// Copies the purpose lines, so later edits do not reach the vision grab.
			PaymtPurpose = new SwiftTextLines(aVisionPaymtGrab.PaymtPurpose.ToArray());
			// Street, town, bank, mandate and domestic fields are not taken from the vision grab.
			CountryCode = aVisionPaymtGrab.CountryCode;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// The source of this grab.
		/// </summary>
		public PaymtGrabSource Source
		{
			get { return m_nSource; }
		}

		/// <summary>
		/// The payment submitted from this grab (set when its order goes to the outbox), else null.
		/// </summary>
		public AcctPaymt SubmittedPaymt { get; private set; }

		internal void OnSubmitPaymt(AcctPaymt aPaymt)
		{
			SubmittedPaymt = aPaymt;
		}
		#endregion

		#region IPaymtTemplate Members
		/// <summary>
		/// Not applicable.
		/// </summary>
		public Acct Acct
		{
			get { return null; }
		}

		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		public string DomesticAcctNo
		{
			get { return m_sDomesticAcctNo; }
			set { m_sDomesticAcctNo = value; }
		}

		public string IBAN
		{
			get { return m_sIBAN; }
			set
			{
				// An IBAN that cannot be parsed leaves the field null and keeps the previous
				// country, bank code and account number.
				SepaIBAN aIBAN = SepaIBAN.TryCapture(value);
				if (aIBAN.IsNull)
				{
					m_sIBAN = null;
				}
				else
				{
					m_sIBAN = aIBAN.IBAN;
					m_sCountryCode = aIBAN.CountryCode;
					// The bank code and account number are derived only for German IBANs; other
					// countries keep any earlier values.
					if(m_sCountryCode == "DE")
					{
						m_sDomesticBankCode = SepaIBAN.GetGermanBankCode(m_sIBAN);
						m_sDomesticAcctNo = SepaIBAN.GetGermanAcctNo(m_sIBAN);
					}
				}
			}
		}

		public string DomesticBankCode
		{
			get { return m_sDomesticBankCode; }
			set { m_sDomesticBankCode = value; }
		}

		public string BIC
		{
			get { return m_sBIC; }

			set
			{
				// The BIC is squeezed before validation, and an invalid BIC becomes null instead
				// of throwing.
				string sBIC = Model.Squeeze(value);
				if (SepaBIC.IsValid(sBIC))
				{
					m_sBIC = sBIC;
				}
				else
				{
					m_sBIC = null;
				}
			}
		}

		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set
			{
				// The currency is trimmed but not validated, so any text is kept.
				string sCurrencyCode = Model.Trim(value);
				m_sCurrencyCode = sCurrencyCode;
			}
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		public bool Debit
		{
			// A grab is always a debit template.
			get { return true; }
		}

		public string EndToEndId
		{
			get { return m_sEndToEndId; }
			set { m_sEndToEndId = value; }
		}

		public SwiftTextLines PaymtPurpose
		{
			get { return m_aPaymtPurpose; }
			set { m_aPaymtPurpose = value; }
		}

		public string PaymtPurposeDisplayString
		{
			// Gives null when PaymtPurpose was set to null.
			get { return m_aPaymtPurpose?.Pack(); }
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
			set { m_sCountryCode = value; }
		}

		public string StreetName
		{
			get { return m_sStreetName; }
			set { m_sStreetName = value; }
		}

		public string TownName
		{
			get { return m_sTownName; }
			set { m_sTownName = value; }
		}

		public string BankName
		{
			get { return m_sBankName; }
			set { m_sBankName = value; }
		}

		public string BankStreetName
		{
			get { return m_sBankStreetName; }
			set { m_sBankStreetName = value; }
		}

		public string BankTownName
		{
			get { return m_sBankTownName; }
			set { m_sBankTownName = value; }
		}

		public string MandateId
		{
			get { return m_sMandateId; }
			set { m_sMandateId = value; }
		}

		public SwiftDate MandateDateOfSignature
		{
			get { return m_aMandateDateOfSignature; }
			set { m_aMandateDateOfSignature = value; }
		}
		#endregion
	} // PaymtGrab

	/// <summary>
	/// The result of a paymt grab.
	/// </summary>
	public enum PaymtGrabResultCode
	{
		/// <summary>
		/// Operation succeeded.
		/// </summary>
		Success,
		/// <summary>
		/// Operation failed (ErrorMessage should be populated).
		/// </summary>
		Failure,
		/// <summary>
		/// Operation was attempted but cancelled by the user.
		/// </summary>
		Cancelled,
		/// <summary>
		/// Nothing to pay: the grab only carries a notice for the user (ErrorMessage).
		/// </summary>
		NotificationOnly
	} // enum PaymtGrabResultCode

	/// <summary>
	/// The result of a paymt grab.
	/// </summary>
	public class PaymtGrabResult
	{
		// Instance variables
		private PaymtGrabResultCode m_nResultCode;
		private string m_sErrorMessage;
		private PaymtGrab m_aResultPaymt;

		/// <summary>
		/// Explicit constructor.
		/// </summary>
		/// <param name="nResultCode">Result code.</param>
		public PaymtGrabResult(PaymtGrabResultCode nResultCode)
		{
			m_nResultCode = nResultCode;
		}

		/// <summary>
		/// Explicit constructor.
		/// </summary>
		/// <param name="sErrorMessage">Text of the error that occurred.</param>
		public PaymtGrabResult(string sErrorMessage)
		{
			m_nResultCode = PaymtGrabResultCode.Failure;
			m_sErrorMessage = sErrorMessage;
		}

		/// <summary>
		/// Explicit constructor.
		/// </summary>
		/// <param name="aResultPaymt">Template for a grabbed payment.</param>
		public PaymtGrabResult(PaymtGrab aResultPaymt)
		{
			m_nResultCode = PaymtGrabResultCode.Success;
			m_aResultPaymt = aResultPaymt;
		}

		/// <summary>
		/// The result code.
		/// </summary>
		public PaymtGrabResultCode ResultCode
		{
			get { return m_nResultCode; }
		}

		/// <summary>
		/// True if the result was success.
		/// </summary>
		public bool IsSuccess
		{
			// A Success code alone is not enough; a result paymt must also be present.
			get { return (m_nResultCode == PaymtGrabResultCode.Success) && (m_aResultPaymt != null); }
		}

		/// <summary>
		/// The error message (if any).
		/// </summary>
		public string ErrorMessage
		{
			get { return m_sErrorMessage; }
		}

		/// <summary>
		/// The result paymt (if any).
		/// </summary>
		public PaymtGrab ResultPaymt
		{
			get { return m_aResultPaymt; }
		}

		/// <summary>
		/// Convenience singleton object for the cancelled result.
		/// </summary>
		public static PaymtGrabResult Cancelled = new PaymtGrabResult(PaymtGrabResultCode.Cancelled);
	} // PaymtGrabResult

	/// <summary>
	/// Manages all operations related to payment grabbing; this is the model layer equivalent
	/// to camera capture.
	/// </summary>
	public static class PaymtGrabber
	{
		/// <summary>
		/// Grabs a PaymtGrab from a QR code string.
		/// </summary>
		/// <param name="sQRCode">The input string from the barcode reader.</param>
		/// <returns></returns>
		public static PaymtGrabResult GrabQrCode(string sQRCode)
		{
			PaymtGrabResult aGrabResult;

			// Extract the grab from VisionML.
			VisionPaymtGrab aVisionPaymtGrab = VisionPaymtGrabber.GrabQrCode(sQRCode);

			if (aVisionPaymtGrab != null)
			{
				aGrabResult = new PaymtGrabResult(new PaymtGrab(aVisionPaymtGrab));
			}
			else
			{
				// The raw QR text is appended so the error shows what was scanned.
				aGrabResult = new PaymtGrabResult(Txt.Get("PaymtGrabber_BadQRCode") + Environment.NewLine + sQRCode);
			}

			return aGrabResult;
		}
	} // PaymtGrabber
} // Galvira.FinModel
