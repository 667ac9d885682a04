/*
 * Holds the limits that apply to one payment scheme and checks user input against them: maximum
 * amount, purpose text size, schedule window, name, address, account and bank code lengths, and
 * allowed purpose codes. Both constructors start from per-scheme defaults set by
 * _SetDefaultPaymtLimits. The account constructor then lets order parameters from the account's
 * order contact narrow or replace some of those defaults. Each Validate method returns a bool and
 * leaves its message in ErrorText, null on success, so ErrorText belongs to the most recent call;
 * ValidateSepaScheduleDate instead returns its message and leaves ErrorText alone.
 * PaymtLimitsVopOptionsConverter turns a colon-separated option string into flags and back.
 */
using System;
using System.Collections.Generic;

using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel {
	//################################ Paymt Limits
	public class PaymtLimits {
		private const int DTAZV_MAXNAMELENGTH = 70;
		private const int DTAZV_MAXPURPOSELINECOUNT = 4;
		private const int DTAZV_MAXPURPOSELINELENGTH = 35;
		private const int DTAZV_MAXBANKIDLENGTH = 11;
		private const int DTAZV_MAXACCTIDLENGTH = 35;
		private const int DTAZV_MAXADDRESSLINELENGTH = 35;

		/// <summary>
		/// Default for MonthDays, a run of two-digit values; kept unless the order parameter
		/// Month_Days_Available gives something other than empty or "00".
		/// </summary>
		private const string DEFAULTMONTHDAYS = "01020304050607080910111213141516171819202122232425262728293031979899";

		/// <summary>
		/// Fixed at construction; selects the defaults and the scheme-specific branches of the
		/// account, bank code, amount and date checks.
		/// </summary>
		private readonly PaymtSchemeType m_nSchemeType;

		/// <summary>
		/// Captured once when the instance is built; MaxScheduleDate and the date checks compare
		/// against it, so an instance kept past midnight still treats the earlier day as today.
		/// </summary>
		private DateTime m_tToday = DateTime.Today;
		private string m_sMonthDays = DEFAULTMONTHDAYS;
		/// <summary>
		/// Not touched by _SetDefaultPaymtLimits, so it stays at Paymt.MAXSCHEDULEDAYS unless the
		/// Max_ScheduleDays order parameter lowers it.
		/// </summary>
		private int m_nMaxScheduleDays = Paymt.MAXSCHEDULEDAYS;
		/// <summary>
		/// These starting values are overwritten by _SetDefaultPaymtLimits, whose every branch
		/// assigns each of them; its default branch repeats the same numbers.
		/// </summary>
		private int m_nMaxPaymtPurposeChars = 140;
		private int m_nMaxPaymtPurposeLines = 14;
		private int m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
		private int m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
		private int m_nMaxAcctNoLength = 34;
		private int m_nMaxBankCodeLength = 30;
		/// <summary>
		/// Message of the last Validate call that set it; null after a successful check.
		/// </summary>
		private string m_sErrorText;

		private decimal m_nMaxAmount;
		private string[] m_vsPurposeCodes;
		private string[] m_vsCategoryPurposeCodes;

		/// <summary>
		/// Set only from the Supported_VopOptions parameter in the account constructor; otherwise
		/// keeps the enum's default value.
		/// </summary>
		private PaymtLimitsVopOptions m_nPayCheckVopOptions;

		public PaymtLimits (PaymtSchemeType nSchemeType) {
			m_nSchemeType = nSchemeType;
			_SetDefaultPaymtLimits (nSchemeType);
		}

		/// <summary>
		/// Only the defaults apply when the order type is None, the account or its order contact is
		/// null, or the contact does not support this order; otherwise each order parameter below
		/// is applied on its own.
		/// </summary>
		public PaymtLimits (Acct aAcct, OutboxOrderType nOrderType) {
			m_nSchemeType = nOrderType.GetPaymtSchemeType ();
			_SetDefaultPaymtLimits (m_nSchemeType);

			if (nOrderType != OutboxOrderType.None) {
				OnlineContact aContact = aAcct?.OrderContact;
				if (aContact != null && aContact.SupportsOrder (null, nOrderType)) {
					// Max_ScheduleDays
					int nMaxScheduleDays;
					string sValue = aContact.GetOrderParameter (nOrderType, "Max_ScheduleDays");
					if (!string.IsNullOrEmpty (sValue)) {
						// A negative result is ignored and a value above Paymt.MAXSCHEDULEDAYS is
						// capped to it; zero is accepted and makes MaxScheduleDate equal to today.
						nMaxScheduleDays = Model.ParseInt (sValue);
						if (nMaxScheduleDays >= 0) {
							if (nMaxScheduleDays > Paymt.MAXSCHEDULEDAYS) { // Max legal value
								nMaxScheduleDays = Paymt.MAXSCHEDULEDAYS;
							}
							m_nMaxScheduleDays = nMaxScheduleDays;
						}
					}

					// MaxNo_PaymtPurposeChars
					sValue = aContact.GetOrderParameter (nOrderType, "MaxNo_PaymtPurposeChars");
					if (sValue != null) {
						int nPurposeChars = Model.ParseInt (sValue);
						// Accepted only when 1 to 139, so it can raise as well as lower the scheme
						// default: with the DTAZV default of 35, a value of 100 gives 100
						// characters per line, while 140 or 0 leaves 35.
						if (nPurposeChars > 0 && nPurposeChars < 140) {
							m_nMaxPaymtPurposeChars = nPurposeChars;
						}
					}

					// MaxNo_PaymtPurposeLines
					sValue = aContact.GetOrderParameter (nOrderType, "MaxNo_PaymtPurposeLines");
					if (sValue != null) {
						int nPurposeLines = Model.ParseInt (sValue);
						// Accepted only when 1 to 13; 14 or more keeps the scheme default, such as
						// 4 for DTAZV or 1 for the SEPA schemes.
						if (nPurposeLines > 0 && nPurposeLines < 14) {
							m_nMaxPaymtPurposeLines = nPurposeLines;
						}
					}

					// Max_Amount
					sValue = aContact.GetOrderParameter (nOrderType, "Max_Amount");
					if (sValue != null) {
						decimal nMaxAmount = SwiftAmt.TryParse (sValue);
						// A result of zero or below, or 99999999999999 and above, keeps the scheme
						// default; any smaller positive value replaces it, even one larger than
						// that default.
						if (nMaxAmount > 0 && nMaxAmount < 99999999999999M) {
							m_nMaxAmount = nMaxAmount;
						}
					}

					// Supported_PurposeCodes
					sValue = aContact.GetOrderParameter (nOrderType, "Supported_PurposeCodes");
					if (sValue != null) {
						// The colon-separated list replaces the scheme default outright; an empty
						// string yields a one-element array holding an empty string, since only
						// null is skipped.
						m_vsPurposeCodes = sValue.Split (new char[] { ':' });
					}

					// Supported_CategoryPurposeCodes
					sValue = aContact.GetOrderParameter (nOrderType, "Supported_CategoryPurposeCodes");
					if (sValue != null) {
						m_vsCategoryPurposeCodes = sValue.Split (new char[] { ':' });
					}

					// Month_Days_Available
					sValue = aContact.GetOrderParameter (nOrderType, "Month_Days_Available");
					// An empty value or "00" keeps the current MonthDays string.
					if (sValue != null && sValue != "" && sValue != "00") {
						m_sMonthDays = sValue;
					}

					// PayCheck Verification of Payee (VOP) Options
					sValue = aContact.GetOrderParameter (OutboxOrderType.PayCheckSign, "Supported_VopOptions");
					if (!string.IsNullOrEmpty (sValue)) {
						m_nPayCheckVopOptions = PaymtLimitsVopOptionsConverter.FromString (sValue);
					}
				}
			}
		}

		public int MaxPurposeChars { get { return m_nMaxPaymtPurposeChars; } }

		public int MaxPurposeLines { get { return m_nMaxPaymtPurposeLines; } }

		/// <summary>
		/// Adds two characters per line to the character limit and multiplies by the line count:
		/// DTAZV defaults give (35 + 2) * 4 = 148, single-line SEPA defaults give (140 + 2) * 1 =
		/// 142.
		/// </summary>
		public int MaxPurposeLength { get { return (m_nMaxPaymtPurposeChars + 2) * m_nMaxPaymtPurposeLines; } }

		public string[] SupportedPurposeCodes {  get { return m_vsPurposeCodes; } }

		public string[] SupportedCategoryPurposeCodes { get { return m_vsCategoryPurposeCodes; } }

		public decimal MaxAmount { get { return m_nMaxAmount; } }

		/// <summary>
		/// Direct debits cannot start before the next bank business day as given by SepaDateUtil;
		/// every other scheme may start today.
		/// </summary>
		public DateTime MinScheduleDate {
			get {
				if (!_IsSepaDirectDebit)
					return m_tToday;
				return SepaDateUtil.GetNextBankBusinessDay ();
			}
		}

		/// <summary>
		/// Counted in calendar days from the day captured at construction, with no business-day
		/// adjustment.
		/// </summary>
		public DateTime MaxScheduleDate { get { return m_tToday.AddDays (m_nMaxScheduleDays); } }

		public string MonthDays { get { return m_sMonthDays; } }

		public int MaxPayeeNameLength { get { return m_nMaxPayeeNameLength; } }

		public int MaxAddressLineLength { get { return m_nMaxAddressLineLength; } }

		public int MaxAcctNoLength { get { return m_nMaxAcctNoLength; } }

		public int MaxBankCodeLength { get { return m_nMaxBankCodeLength; } }

		public PaymtLimitsVopOptions PayCheckVopOptions { get { return m_nPayCheckVopOptions; } }

		public string ErrorText { get { return m_sErrorText; } }

		/// <summary>
		/// Checks run in a fixed order and the first failure sets the message: missing, too short,
		/// too long, character not in sCharset. Only a null result from Model.Trim counts as
		/// missing. A length bound of zero or below disables that bound, and a null or empty
		/// sCharset allows any character. Lengths are measured on the trimmed text.
		/// </summary>
		public bool ValidateText (string sText, bool fMandatory, int nMinLength, int nMaxLength, string sCharset) {
			sText = Model.Trim (sText);
			if (sText == null) {
				if (fMandatory) {
					m_sErrorText = Txt.Get ("PaymtLimits_Required");
					return false;
				} else {
					m_sErrorText = null;
					return true;
				}
			}
			int nLen = sText.Length;
			if (nMinLength > 0 && nLen < nMinLength) {
				m_sErrorText = Txt.Get ("PaymtLimits_TooShort");
				return false;
			}
			if (nMaxLength > 0 && nLen > nMaxLength) {
				m_sErrorText = Txt.Get ("PaymtLimits_TooLong");
				return false;
			}
			if (!string.IsNullOrEmpty (sCharset)) {
				foreach (char c in sText) {
					if (sCharset.IndexOf (c) < 0) {
						m_sErrorText = Txt.Get ("PaymtLimits_Invalid"); ;
						return false;
					}
				}
			}
			m_sErrorText = null;
			return true;
		}

		public bool ValidatePayeeName (string sPayeeName, bool fMandatory) {
			// A present name needs at least one character and at most the scheme's payee name
			// length; no character set is enforced.
			return ValidateText (sPayeeName, fMandatory, 1, m_nMaxPayeeNameLength, null);
		}

		/// <summary>
		/// Counts fractional digits by repeatedly dropping the integer part and multiplying the
		/// rest by 10 until nothing remains. For 12.345 the remainders are 0.345, 0.45, 0.5 and
		/// then 0, giving 3; trailing zeros in the decimal's scale do not count, so 1.50 gives 1.
		/// The loop ends because a decimal has a finite number of fractional digits.
		/// </summary>
		private static int _DecimalPlaces (decimal d) {
			int nDecimals = 0;
			for ( ; ; ) {
				d -= decimal.Truncate (d);
				if (d == 0) {
					break;
				}
				d *= 10;
				nDecimals++;
			}
			return nDecimals;
		}

		/// <summary>
		/// The first failing check wins: negative, zero, above MaxAmount, too many decimal places.
		/// Zero is allowed only for the Null scheme type. For example, 100000.01 fails for SEPA
		/// instant transfers with their default maximum of 100000.00, and 10.005 with two allowed
		/// places fails on its three decimals.
		/// </summary>
		public bool ValidateAmount (decimal dAmount, int nMaxDecimalPlaces) {
			if (dAmount < 0) {
				m_sErrorText = Txt.Get ("PaymtLimits_AmountInvalid");
				return false;
			} else if (m_nSchemeType != PaymtSchemeType.Null && dAmount == 0) {
				m_sErrorText = Txt.Get ("PaymtLimits_AmountRequired"); ;
				return false;
			} else if (dAmount > m_nMaxAmount) {
				m_sErrorText = Txt.Get ("PaymtLimits_AmountExceedsMax"); ;
				return false;
			} else if (_DecimalPlaces (dAmount) > nMaxDecimalPlaces) {
				m_sErrorText = Txt.Get ("PaymtLimits_AmountInvalid");
				return false;
			} else {
				m_sErrorText = null;
				return true;
			}
		}

		/// <summary>
		/// The value is squeezed before its length is checked against the scheme limit, and the
		/// too-long message quotes that limit. The format check depends on the scheme: German
		/// account numbers for DTAUS, a captured IBAN for the SEPA schemes and urgent transfers,
		/// nothing for the rest. A null squeezed value passes unless fMandatory is set.
		/// </summary>
		public bool ValidateAcctNo (string sAcctNo, bool fMandatory) {
			sAcctNo = Model.Squeeze (sAcctNo);
			if (sAcctNo != null) {
				if (sAcctNo.Length > m_nMaxAcctNoLength) {
					m_sErrorText = Txt.Format ("PaymtLimits_AcctNoTooLong", m_nMaxAcctNoLength);
					return false;
				} else {
					bool bValid = true;
					switch (m_nSchemeType) {
						case PaymtSchemeType.DtausCreditTransfer:
							bValid = Model.IsValidGermanAcctNo (sAcctNo);
							break;
						case PaymtSchemeType.SepaCreditTransfer:
						case PaymtSchemeType.SepaDirectDebitCore:
						case PaymtSchemeType.SepaDirectDebitB2B:
						case PaymtSchemeType.SepaInstantCreditTransfer:
						case PaymtSchemeType.GbicUrgentCreditTransfer:
							bValid = SepaIBAN.IsValid (SepaIBAN.Capture (sAcctNo));
							break;
						case PaymtSchemeType.DtazvCreditTransfer:
						case PaymtSchemeType.GbicForeignCreditTransfer:
							// no validation
							bValid = true;
							break;
						default:
							// no validation
							bValid = true;
							break;
					}
					if (!bValid) {
						m_sErrorText = Txt.Get ("PaymtLimits_AcctNoInvalid");
						return false;
					}
				}
			} else if (fMandatory) { 
				m_sErrorText = Txt.Get ("PaymtLimits_AcctNoRequired");
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		/// <summary>
		/// Same flow as ValidateAcctNo: squeeze, length against the scheme limit, then a German
		/// bank code check for DTAUS, a captured BIC check for the SEPA schemes and urgent
		/// transfers, and no check otherwise.
		/// </summary>
		public bool ValidateBankCode (string sBankCode, bool fMandatory) {
			sBankCode = Model.Squeeze (sBankCode);
			if (sBankCode != null) {
				if (sBankCode.Length > m_nMaxBankCodeLength) {
					m_sErrorText = Txt.Format ("PaymtLimits_BankCodeTooLong", m_nMaxBankCodeLength);
					return false;
				} else {
					bool bValid = true;
					switch (m_nSchemeType) {
						case PaymtSchemeType.DtausCreditTransfer:
							bValid = Model.IsValidGermanBankCode (sBankCode);
							break;
						case PaymtSchemeType.SepaCreditTransfer:
						case PaymtSchemeType.SepaDirectDebitCore:
						case PaymtSchemeType.SepaDirectDebitB2B:
						case PaymtSchemeType.SepaInstantCreditTransfer:
						case PaymtSchemeType.GbicUrgentCreditTransfer:
							bValid = SepaBIC.IsValid (SepaBIC.Capture (sBankCode));
							break;
						case PaymtSchemeType.DtazvCreditTransfer:
						case PaymtSchemeType.GbicForeignCreditTransfer:
							// no validation
							bValid = true;
							break;
						default:
							// no validation
							bValid = true;
							break;
					}
					if (!bValid) {
						m_sErrorText = Txt.Get ("PaymtLimits_BankCodeInvalid");
						return false;
					}
				}
			} else if (fMandatory) { 
				m_sErrorText = Txt.Get ("PaymtLimits_BankCodeRequired");
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		/// <summary>
		/// Applies IBAN rules whatever the scheme; input is captured first, and a null capture
		/// passes unless fMandatory is set.
		/// </summary>
		public bool ValidateIBAN (string sIBAN, bool fMandatory) {
			sIBAN = SepaIBAN.Capture (sIBAN);
			if (sIBAN != null) {
				if (!SepaIBAN.IsValid (sIBAN)) {
					m_sErrorText = Txt.Get ("PaymtLimits_InvalidIBAN");
					return false;
				}
			} else if (fMandatory) {
				m_sErrorText = Txt.Get ("PaymtLimits_Required");
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		/// <summary>
		/// Same as ValidateIBAN, but with BIC capture and BIC rules.
		/// </summary>
		public bool ValidateBIC (string sBIC, bool fMandatory) {
			sBIC = SepaBIC.Capture (sBIC);
			if (sBIC != null) {
				if (!SepaBIC.IsValid (sBIC)) {
					m_sErrorText = Txt.Get ("PaymtLimits_InvalidBIC");
					return false;
				}
			} else if (fMandatory) {
				m_sErrorText = Txt.Get ("PaymtLimits_Required");
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		/// <summary>
		/// Formats the text as FormatPurpose does and counts the resulting lines. When only one
		/// line is allowed, a second line is reported as the text being too long and quotes the
		/// character limit; otherwise going over the line limit reports too many lines and quotes
		/// that limit.
		/// </summary>
		public bool ValidatePurpose (string sPurpose) {
			SwiftTextLines vLines = FormatPurpose (sPurpose);
			if (m_nMaxPaymtPurposeLines == 1 && vLines.Count > 1) {
				m_sErrorText = Txt.Format ("PaymtLimits_PurposeTooLong", m_nMaxPaymtPurposeChars);
				return false;
			}
			if (vLines.Count > m_nMaxPaymtPurposeLines) {
				m_sErrorText = Txt.Format ("PaymtLimits_PurposeTooManyLines", m_nMaxPaymtPurposeLines);
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		public SwiftTextLines FormatPurpose (string sPurpose) {
			sPurpose = Model.Trim (sPurpose);
			// For single-line schemes every line break becomes a space, so the text is split only
			// by width. CRLF is replaced before lone CR and LF so that each pair turns into one
			// space rather than two.
			if (m_nMaxPaymtPurposeLines == 1 && sPurpose != null) {
				// Make sure no line breaks in single-line field
				sPurpose = sPurpose.Replace (Model.CRLF, " ");
				sPurpose = sPurpose.Replace ('\r', ' ');
				sPurpose = sPurpose.Replace ('\n', ' ');
			}
			return new SwiftTextLines (Model.Trim (sPurpose), m_nMaxPaymtPurposeChars,
				true, true);
		}

		/// <summary>
		/// The Null scheme type accepts any date, and DateTime.MinValue counts as no date. The time
		/// of day is dropped before comparing, and the date must lie between today and
		/// MaxScheduleDate inclusive. Unlike MinScheduleDate, direct debits are not held to the
		/// next bank business day here.
		/// </summary>
		public bool ValidateScheduleDate (DateTime dt) {
			if (m_nSchemeType == PaymtSchemeType.Null) { // AccountStatement
				m_sErrorText = null;
				return true;
			} else if (dt == DateTime.MinValue) {
				m_sErrorText = Txt.Get ("PaymtLimits_ScheduleDateRequired");
				return false;
			}

			dt = dt.Date;
			if (dt < m_tToday) {
				m_sErrorText = Txt.Get ("PaymtLimits_ScheduleDateExpired");
				return false;
			} else if (dt > MaxScheduleDate) {
				m_sErrorText = Txt.Format ("PaymtLimits_ScheduleDateTooLate", MaxScheduleDate);
				return false;
			}
			m_sErrorText = null;
			return true;
		}

		/// <summary>
		/// Returns the message instead of setting ErrorText, and null when the date is acceptable.
		/// A missing date (DateTime.MinValue) is an error only for direct debits; other schemes
		/// accept it.
		/// </summary>
		public string ValidateSepaScheduleDate (DateTime tScheduleDate) {
			if (m_nSchemeType == PaymtSchemeType.Null) { // AccountStatement
				return null;
			} else if (tScheduleDate == DateTime.MinValue) {
				if (_IsSepaDirectDebit) { // SepaDirectDebit
					return Txt.Get ("PaymtLimits_ScheduleDateRequired");
				}
			} else {
				if (tScheduleDate < m_tToday) {
					return Txt.Get ("PaymtLimits_ScheduleDateExpired");
				} else if (_IsSepaDirectDebit) {
					// Direct debits must fall on or after the next bank business day and must
					// themselves be a bank business day.
					DateTime tNextBankBusinessDay = SepaDateUtil.GetNextBankBusinessDay ();
					if (tScheduleDate < tNextBankBusinessDay) {
						// Date must be >= tomorrow
						return Txt.Get ("PaymtLimits_ScheduleDateTooEarly");
					} else if (!SepaDateUtil.IsBankBusinessDay (tScheduleDate)) {
						return Txt.Get ("PaymtLimits_ScheduleDateNoBankBusinessDay");
					}
				} else if (m_nSchemeType == PaymtSchemeType.SepaCreditTransfer) {
					// A credit transfer dated today passes even on a non-business day; only later
					// dates must be bank business days.
					if (tScheduleDate > m_tToday && !SepaDateUtil.IsBankBusinessDay (tScheduleDate)) {
						// Date must be a business day
						return Txt.Get ("PaymtLimits_ScheduleDateNoBankBusinessDay");
					}
				}
				// Reached for every scheme type once the earlier checks pass.
				if (tScheduleDate > MaxScheduleDate) {
					return Txt.Format ("PaymtLimits_ScheduleDateTooLate", MaxScheduleDate);
				}
			}
			return null;
		}

		/// <summary>
		/// Every branch assigns the same set of fields, so the result depends only on the scheme
		/// type. SEPA, urgent and foreign transfers allow one purpose line of 140 characters, DTAZV
		/// four lines of 35, and any other type 14 lines of 140. Only SEPA credit and instant
		/// transfers list purpose codes, and only foreign transfers list category purpose codes;
		/// the rest get empty arrays, not null.
		/// </summary>
		private void _SetDefaultPaymtLimits (PaymtSchemeType nSchemeType) {
			switch (nSchemeType) {
				case PaymtSchemeType.SepaCreditTransfer:
					m_nMaxAmount = 999999999.99M; // EPC131-18
					m_vsPurposeCodes = SepaPurposeCodeConverter.GetAllCodes ();
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 1;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = 34; // IBAN
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				case PaymtSchemeType.SepaInstantCreditTransfer:
					// Instant transfers get a lower amount cap than the other SEPA schemes.
					m_nMaxAmount = 100000.00M;
					m_vsPurposeCodes = SepaPurposeCodeConverter.GetAllCodes ();
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 1;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = 34; // IBAN
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				case PaymtSchemeType.SepaDirectDebitCore:
				case PaymtSchemeType.SepaDirectDebitB2B:
					m_nMaxAmount = 999999999.99M; // EPC131-18
					m_vsPurposeCodes = new string[0];
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 1;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = 34; // IBAN
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				case PaymtSchemeType.GbicUrgentCreditTransfer:
					m_nMaxAmount = 999999999.99M;
					m_vsPurposeCodes = new string[0];
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 1;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = 34;
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				case PaymtSchemeType.DtazvCreditTransfer:
					m_nMaxAmount = 99999999999999.0M;
					m_vsPurposeCodes = new string[0];
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = PaymtLimits.DTAZV_MAXPURPOSELINELENGTH;
					m_nMaxPaymtPurposeLines = PaymtLimits.DTAZV_MAXPURPOSELINECOUNT;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = PaymtLimits.DTAZV_MAXACCTIDLENGTH;
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				case PaymtSchemeType.GbicForeignCreditTransfer:
					m_nMaxAmount = 99999999999999.0M;
					m_vsPurposeCodes = new string[0];
					m_vsCategoryPurposeCodes = IntRemittInstructionCodeConverter.GetAllCodes ();
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 1;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = PaymtLimits.DTAZV_MAXACCTIDLENGTH;
					m_nMaxBankCodeLength = PaymtLimits.DTAZV_MAXBANKIDLENGTH;
					break;
				default:
					m_nMaxAmount = 999999999.99M;
					m_vsPurposeCodes = new string[0];
					m_vsCategoryPurposeCodes = new string[0];
					m_nMaxPaymtPurposeChars = 140;
					m_nMaxPaymtPurposeLines = 14;
					m_nMaxPayeeNameLength = PaymtLimits.DTAZV_MAXNAMELENGTH;
					m_nMaxAddressLineLength = PaymtLimits.DTAZV_MAXADDRESSLINELENGTH;
					m_nMaxAcctNoLength = 34;
					m_nMaxBankCodeLength = 30;
					break;
			}
		}

		/// <summary>
		/// Decided by the scheme type's IsDirectDebit extension; used by MinScheduleDate and
		/// ValidateSepaScheduleDate.
		/// </summary>
		private bool _IsSepaDirectDebit { get { return m_nSchemeType.IsDirectDebit (); } }

		private PaymtClass _PaymtClass { get { return m_nSchemeType.DerivePaymtClass (); } }
	} // PaymtLimits

	public static class PaymtLimitsVopOptionsConverter {
		public const string OPTIN = "OptIn";
		public const string OPTOUT = "OptOut";

		/// <summary>
		/// Splits on ':' and ORs in each token that matches OPTIN or OPTOUT exactly, case included;
		/// other tokens are ignored and repeats are harmless. "OptIn:OptOut" sets both flags, while
		/// null or empty input gives None.
		/// </summary>
		public static PaymtLimitsVopOptions FromString (string sVopOptions) {
			PaymtLimitsVopOptions nVopOptions = PaymtLimitsVopOptions.None;
			if (!string.IsNullOrEmpty (sVopOptions)) {
				string[] vs = sVopOptions.Split (new char[] { ':' });
				foreach (string sVopOption in vs) {
					switch (sVopOption) {
						case OPTIN:
							nVopOptions |= PaymtLimitsVopOptions.OptIn;
							break;
						case OPTOUT:
							nVopOptions |= PaymtLimitsVopOptions.OptOut;
							break;
					}
				}
			}
			return nVopOptions;
		}

		/// <summary>
		/// Writes OptIn before OptOut, joined by ':'. With neither flag set it returns null, which
		/// FromString maps back to None.
		/// </summary>
		public static string ToString (PaymtLimitsVopOptions nVopOptions) {
			List<string> vValues = new List<string> (2);
			if (nVopOptions.HasFlag (PaymtLimitsVopOptions.OptIn)) {
				vValues.Add (OPTIN);
			}
			if (nVopOptions.HasFlag (PaymtLimitsVopOptions.OptOut)) {
				vValues.Add (OPTOUT);
			}
			if (vValues.Count > 0) {
				return string.Join (":", vValues);
			} else {
				return null;
			}
		}
	}
}
