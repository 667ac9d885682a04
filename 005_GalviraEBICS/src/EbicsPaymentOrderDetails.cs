/*
 * Holds the summary of a batch of payment orders (order count, total amount, currency, first
 * order's party and account) and moves it between a plain-text display file with German labels, an
 * EBICS XML element for a given version, and other instances. ParseDisplayFile scans "label:
 * value" lines and, for most fields, keeps the first value it finds. ParseXml resets all state
 * with Clear before reading child elements. BuildXml creates the wrapper element and delegates its
 * children to AppendXml. Private helpers parse counts, amounts in two number formats and
 * dd.mm.yy(yy) dates; text that does not fit leaves the field unchanged or yields
 * DateTime.MinValue.
 */
using System;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Galvira.EBICS {
	/**
	 * Represents the XML element 'HVZPaymentOrderDetailsStructure'.
	 * <p/>
	 * Parses and renders the element to look like this:
	 * &lt;HVZPaymentOrderDetailsStructure&gt;
	 *	&lt;TotalOrders&gt;3&lt;/TotalOrders&gt; <!-- total count of payment orders -->
	 *	&lt;TotalAmount&gt;170001.48&lt;/TotalAmount&gt; <!-- total amount of orders -->
	 *	&lt;Currency&gt;EUR&lt;/Currency&gt; <!-- currency of all orders -->
	 *	&lt;FirstOrderInfo&gt; <!-- info about first order -->
	 *		&lt;OrderPartyInfo&gt;Mustermann GmbH&lt;/OrderPartyInfo&gt; <!-- info about order party -->
	 *		&lt;AccountInfo&gt; <!-- account of order party -->
	 *			...
	 *		&lt;/AccountInfo&gt;
	 *	&lt;/FirstOrderInfo&gt;
	 * &lt;/HVZPaymentOrderDetailsStructure&gt;
	 *</p>
	 */
	public class EbicsPaymentOrderDetails : EbicsElement {



		#region MEMBER FIELDS

		/// <summary>
		/// Taken from the first non-blank display line that has no colon and does not start with
		/// "====", with all spaces removed, so "Foo Bar" becomes "FooBar".
		/// </summary>
		private string		m_sTitle;
		private int			m_nTotalOrders;
		private decimal		m_nTotalAmount;
		/// <summary>
		/// In display parsing this is set only together with the total amount, and stays null when
		/// the amount came from a label without a currency.
		/// </summary>
		private string		m_sCurrency;	// e.g. "EUR"
		private string		m_sFirstOrderPartyInfo;
		private string		m_sAcctNoCheckSum;
		private string		m_sBankCodeCheckSum;
		/// <summary>
		/// DateTime.MinValue means no date was parsed.
		/// </summary>
		private DateTime	m_tScheduledDate;
		private string		m_sBatchReference;

		private EbicsAccountInfo  m_aFirstOrderAccountInfo;


		#endregion	// MEMBER FIELDS

		#region PROPERTIES

		public string Title {
			get { return m_sTitle; }
		}
		public int TotalOrders {
			get { return m_nTotalOrders; }
		}
		public decimal TotalAmount {
			get { return m_nTotalAmount; }
		}
		public string Currency {
			get { return m_sCurrency; }
		}
		public string FirstOrderPartyInfo {
			get { return m_sFirstOrderPartyInfo; }
		}
		public string AcctNoCheckSum {
			get { return m_sAcctNoCheckSum; }
		}
		public string BankCodeCheckSum {
			get { return m_sBankCodeCheckSum; }
		}
		public DateTime ScheduledDate {
			get { return m_tScheduledDate; }
		}
		public string BatchReference {
			get { return m_sBatchReference; }
		}

		public EbicsAccountInfo FirstOrderAccountInfo { 
			get { return m_aFirstOrderAccountInfo; }
		}

		#endregion	// PROPERTIES
		#region METHODS

		/// <summary>
		/// ParseXml calls this first so values from an earlier parse cannot leak in; title,
		/// checksums, date and batch reference are not read from XML and stay cleared afterwards.
		/// </summary>
		public void Clear() {
			m_sTitle = null;
			m_nTotalOrders = 0;
			m_nTotalAmount = 0;
			m_sCurrency = null;
			m_sFirstOrderPartyInfo = null;
			m_sAcctNoCheckSum = null;
			m_sBankCodeCheckSum = null;
			m_tScheduledDate = DateTime.MinValue;
			m_sBatchReference = null;

			m_aFirstOrderAccountInfo = null;
		}
		/// <summary>
		/// Does not call Clear, so it adds to existing state; a field that is already non-null or
		/// non-zero blocks most later labels for that field.
		/// </summary>
		public void ParseDisplayFile(string sDisplayFile) {

			StringReader bufDisplayLines = new StringReader(sDisplayFile);

			for ( ; ; ) {
				// parse line by line
				string sLine = bufDisplayLines.ReadLine();
				if (sLine == null) { break; }
				sLine = sLine.Trim();
				if (sLine == "") { continue; }

				string sLabel = null;
				string sValue = null;

				// Splits only at the first colon, so "Zeit: 12:30" gives label "Zeit" and value
				// "12:30"; a line ending in a colon leaves the value null and is skipped below.
				int cColon = sLine.IndexOf(':');
				if (cColon >= 0) {
					sLabel = sLine.Substring(0, cColon++).Trim();
					if (cColon < sLine.Length) {
						sValue = sLine.Substring(cColon).Trim();
					}
				}
				else {	// no colon in display line
					// Only the first eligible colon-free line becomes the title; later ones and
					// "====" separator lines are ignored.
					if (m_sTitle == null) {
						if (!sLine.StartsWith("====")) {
							m_sTitle = sLine.Replace(" ", "");
						}
					}
					continue;
				}

				// "NOTPROVIDED" is treated like an absent value.
				if ((sValue == null) || (sValue == "NOTPROVIDED")) { continue; }

				switch (sLabel) {
					case "Bankleitzahl":
					case "Bank-Code":
						if (m_aFirstOrderAccountInfo == null) {
							m_aFirstOrderAccountInfo = new EbicsAccountInfo();
						}
						// The same label feeds either BIC or BankCode depending on
						// EbicsUtil.IsBIC; the first value of each kind wins.
						if (EbicsUtil.IsBIC(sValue)) {
							if (m_aFirstOrderAccountInfo.BIC != null) { continue; }
							m_aFirstOrderAccountInfo.BIC = sValue;
						} else {
							if (m_aFirstOrderAccountInfo.BankCode != null) { continue; }
							m_aFirstOrderAccountInfo.BankCode = sValue;
						}
						continue;

					case "Kontonummer":
						if (m_aFirstOrderAccountInfo == null) {
							m_aFirstOrderAccountInfo = new EbicsAccountInfo();
						}
						// Likewise the value goes to IBAN or AcctNo depending on EbicsUtil.IsIBAN,
						// first value of each kind kept.
						if (EbicsUtil.IsIBAN(sValue)) {
							if (m_aFirstOrderAccountInfo.IBAN != null) { continue; }
							m_aFirstOrderAccountInfo.IBAN = sValue;
						} else {
							if (m_aFirstOrderAccountInfo.AcctNo != null) { continue; }
							m_aFirstOrderAccountInfo.AcctNo = sValue;
						}
						continue;

					case "Kontowaehrung":
					case "Kontowährung":
						if (m_aFirstOrderAccountInfo == null) {
							m_aFirstOrderAccountInfo = new EbicsAccountInfo();
						}
						if (m_aFirstOrderAccountInfo.Currency != null) { continue; }
						m_aFirstOrderAccountInfo.Currency = sValue;
						continue;

					case "Auftraggeberdaten":
					case "Auftraggeber":
						if (m_sFirstOrderPartyInfo != null) { continue; }
						m_sFirstOrderPartyInfo = sValue;
						continue;

					case "Anzahl der Zahlungssaetze":
					case "Anzahl der Datensaetze T":
					case "Anzahl der Zahlungssätze":
					case "Anzahl der Datensätze T":
						// Zero counts as unset, so if a parsed value is zero, a later count label
						// can still fill it.
						if (m_nTotalOrders != 0) { continue; }
						_ParseTotalOrders(sValue);
						continue;

					case "Summe der Betraege (EUR)":
					case "Summe der Betraege EURO":
					case "Summe der Beträge (EUR)":
					case "Summe der Beträge EURO":
						// These labels tag the amount with currency "EUR".
						if (m_nTotalAmount != 0) { continue; }
						_ParseTotalAmount(sValue, "EUR");
						continue;

					case "Summe aller Betraege":
					case "Summe aller Beträge":
					case "Kontrollsumme":
						if (m_nTotalAmount != 0) { continue; }
						// Generic sum labels set the amount with a null currency.
						_ParseTotalAmount(sValue, null);
						continue;

					case "Summe der Kontonummern":
						// Checksums, batch reference and scheduled date have no guard: the last
						// line with the label wins.
						m_sAcctNoCheckSum = sValue;
						continue;

					case "Summe der Bank-Codes":
					case "Summe der Bankleitzahlen":
						m_sBankCodeCheckSum = sValue;
						continue;

					case "Sammlerreferenz":
						m_sBatchReference = sValue;
						continue;

					case "Ausfuehrungstermin":
						// A date that cannot be parsed overwrites any earlier one with
						// DateTime.MinValue.
						m_tScheduledDate = _ParseDate(sValue);
						continue;


					default:
						// Fallback for unlisted labels: any label starting with "Anzahl" is taken
						// as the order count while none is set; otherwise a label such as "Summe
						// Betrag EUR" that matches the regex is taken as a EUR amount.
						if (sLabel.StartsWith("Anzahl") && (m_nTotalOrders == 0)) {
							EbicsUtil.TraceLine("Assuming Total Orders: \"{0}\"", sLabel);
							_ParseTotalOrders(sValue);
						}
						else {	// not yet handled
							Regex rxAmount = new Regex(@"^Summe.+EUR.*");
							if (rxAmount.IsMatch(sLabel)) {
								if (m_nTotalAmount == 0) {
									EbicsUtil.TraceLine("Assuming Total Amount: \"{0}\"", sLabel);
									_ParseTotalAmount(sValue, "EUR");
								}
							}
						}
						break;

				}	// switch

			}	// for
		}

		// EbicsElement
		public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion) {

			string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
			// The element's namespace depends on the EBICS version, and AppendXml must use the
			// same version so the children share it.
			XmlElement xmlPaymentOrderDetails = xmlDocument.CreateElement("HVZPaymentOrderDetailsStructure", sEbicsNamespace);

			AppendXml(xmlPaymentOrderDetails, xmlDocument, nVersion);

			return xmlPaymentOrderDetails;
		}

		// EbicsElement
		public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion) {

			Clear();

			string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
			string sChildElement;

			// A missing TotalOrders leaves 0; text that XmlConvert cannot read throws instead of
			// being skipped.
			sChildElement = EbicsUtil.GetElement(xmlElement, "TotalOrders", sEbicsNamespace, false);
			if (sChildElement != null) {
				m_nTotalOrders = System.Xml.XmlConvert.ToInt32(sChildElement);
			}

			sChildElement = EbicsUtil.GetElement(xmlElement, "TotalAmount", sEbicsNamespace, false);
			if (sChildElement != null) {
				m_nTotalAmount = System.Xml.XmlConvert.ToDecimal(sChildElement);
			}
			m_sCurrency = EbicsUtil.GetElement(xmlElement, "Currency", sEbicsNamespace, false);

			// FirstOrderInfo is optional; the indexer returns the first child with this local name
			// and namespace, or null.
			XmlElement xmlFirstOrderInfo = xmlElement["FirstOrderInfo", sEbicsNamespace];
			if (xmlFirstOrderInfo != null) {
				m_sFirstOrderPartyInfo = EbicsUtil.GetElement(xmlFirstOrderInfo, "OrderPartyInfo", sEbicsNamespace, false);

				XmlElement xmlAccountInfo = xmlFirstOrderInfo["AccountInfo", sEbicsNamespace];
				if (xmlAccountInfo != null) {
					EbicsAccountInfo aAccountInfo = new EbicsAccountInfo();
					aAccountInfo.ParseXml(xmlAccountInfo, nVersion);
					m_aFirstOrderAccountInfo = aAccountInfo;
				}
			}
		}

		// used by BuildXml above
		internal void AppendXml(XmlElement xmlParent, XmlDocument xmlDocument, EbicsVersion nVersion) {
			string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

			// TotalOrders, TotalAmount and Currency are always passed, even when 0 or null;
			// XmlConvert writes invariant text, e.g. 170001.48.
			EbicsUtil.AppendElement(xmlParent, "TotalOrders", sEbicsNamespace, XmlConvert.ToString(m_nTotalOrders));
			EbicsUtil.AppendElement(xmlParent, "TotalAmount", sEbicsNamespace, XmlConvert.ToString(m_nTotalAmount));
			EbicsUtil.AppendElement(xmlParent, "Currency", sEbicsNamespace, m_sCurrency);

			// FirstOrderInfo is written only when party info or account info exists.
			if ((m_sFirstOrderPartyInfo != null) || (m_aFirstOrderAccountInfo != null)) {
				XmlElement xmlFirstOrderInfo = xmlDocument.CreateElement("FirstOrderInfo", sEbicsNamespace);

				EbicsUtil.AppendElement(xmlFirstOrderInfo, "OrderPartyInfo", sEbicsNamespace, m_sFirstOrderPartyInfo);
				if (m_aFirstOrderAccountInfo != null) {
					XmlElement xmlAccountInfo = m_aFirstOrderAccountInfo.BuildXml(xmlDocument, nVersion);
					xmlFirstOrderInfo.AppendChild(xmlAccountInfo);
				}
				xmlParent.AppendChild(xmlFirstOrderInfo);
			}
		}

		/** 
		 * Overwrites the values of this payment order details with all non-empty values of the given payment order details.
		 */
		internal void AugmentPaymentOrderDetails(EbicsPaymentOrderDetails aPaymentOrderDetails) {
			// Zero and null count as empty and never overwrite; title, checksums, date and batch
			// reference are not taken over.
			if (aPaymentOrderDetails.TotalOrders != 0) {
				m_nTotalOrders = aPaymentOrderDetails.TotalOrders;
			}
			if (aPaymentOrderDetails.TotalAmount != 0m) {
				m_nTotalAmount = aPaymentOrderDetails.TotalAmount;
			}
			if (aPaymentOrderDetails.Currency != null) {
				m_sCurrency = aPaymentOrderDetails.Currency;
			}
			if (aPaymentOrderDetails.FirstOrderPartyInfo != null) {
				m_sFirstOrderPartyInfo = aPaymentOrderDetails.FirstOrderPartyInfo;
			}
			if (aPaymentOrderDetails.FirstOrderAccountInfo != null) {
				// The account info object itself is assigned, so both instances then refer to the
				// same EbicsAccountInfo.
				m_aFirstOrderAccountInfo = aPaymentOrderDetails.FirstOrderAccountInfo;
			}
		}

		private void _ParseTotalOrders(string sValue) {

			// German grouping: "1.234" parses to 1234; AllowDecimalPoint is not set, so "12,5"
			// fails and the count stays unchanged, while a leading sign like "-3" is accepted and
			// stored.
			NumberFormatInfo numFormat = new NumberFormatInfo();
			numFormat.NumberDecimalSeparator = ",";
			numFormat.NumberGroupSeparator = ".";
			numFormat.NumberGroupSizes = new int[] {3};
			numFormat.NegativeSign = "-";
			numFormat.PositiveSign = "+";

			int nTotalOrders;
			bool bOk = Int32.TryParse(sValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, numFormat, out nTotalOrders);
			if (bOk) {
				m_nTotalOrders = nTotalOrders;
			}
		}

		/**
		 * Parses the given string value into a decimal and stores it as total amount together with the given currency.
		 * <p/>
		 * We handle the following formats, each with at most two decimal digits:
		 * <p/>
		 * 1. German/Austrian number format: decimal separator "," group separator "." in groups of three
		 * 		e.g. "987654321,10", "987.654.321,10"
		 *
		 * 2. English number format: decimal separator "." group separator "," in groups of three
		 * 		e.g. "987654321.10", "987,654,321.10"
		 * <p/>
		 * Any other value is ignored.
		 **/
		private void _ParseTotalAmount(string sValue, string sCurrency) {

			NumberFormatInfo numFormat = new NumberFormatInfo();
			numFormat.NumberGroupSizes = new int[] {3};
			numFormat.NegativeSign = "-";
			numFormat.PositiveSign = "+";

			// The regexes allow at most 15 integer digits; plain form (_1) or groups of three
			// (_2). German is tried first, so the ambiguous "1.500" becomes 1500, while "1.50"
			// fails both German patterns and matches English as 1.50; "1,500" matches only
			// rxTypeB_2 and becomes 1500.
			Regex rxTypeA_1 = new Regex(@"^\d{1,15}(?:\,\d{1,2})?$");
			Regex rxTypeA_2 = new Regex(@"^\d{1,3}(?:\.\d{3}){0,4}(?:\,\d{1,2})?$");
			Regex rxTypeB_1 = new Regex(@"^\d{1,15}(?:\.\d{1,2})?$");
			Regex rxTypeB_2 = new Regex(@"^\d{1,3}(?:\,\d{3}){0,4}(?:\.\d{1,2})?$");

			if (rxTypeA_1.IsMatch(sValue) || rxTypeA_2.IsMatch(sValue)) {	// German/Austrian
				numFormat.NumberDecimalSeparator = ",";
				numFormat.NumberGroupSeparator = ".";
			}
			else if (rxTypeB_1.IsMatch(sValue) || rxTypeB_2.IsMatch(sValue)) {	// English
				numFormat.NumberDecimalSeparator = ".";
				numFormat.NumberGroupSeparator = ",";
			}
			else {
				// not a recognized total amount type
				return;
			}

			// The matching regex has already ruled out signs and malformed groups, so the parse
			// matches the format chosen above.
			m_nTotalAmount = Decimal.Parse(sValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, numFormat);
			// The currency is replaced even with null, so a generic sum clears an earlier
			// currency.
			m_sCurrency = sCurrency;
		}

		/// <summary>
		/// Accepts d.m.y with 1–2 digit day and month; two-digit years are taken as 20xx, so
		/// "5.3.24" gives 5 March 2024, and four-digit years stay as they are.
		/// </summary>
		private DateTime _ParseDate(string sValue) {
			DateTime dtValue = DateTime.MinValue;

			if (!String.IsNullOrEmpty(sValue)) {
				Regex rxDateG = new Regex(@"^(\d{1,2})\.(\d{1,2})\.(\d{2,4})$");
				Match matchDateG = rxDateG.Match(sValue);
				if ((matchDateG != null) && matchDateG.Success) {
					string sDay = matchDateG.Groups[1].Value;
					string sMonth = matchDateG.Groups[2].Value;
					string sYear = matchDateG.Groups[3].Value;

					int nDay = int.Parse(sDay);
					int nMonth = int.Parse(sMonth);
					int nYearShort = int.Parse(sYear);

					int nYear = nYearShort;
					if (nYear < 100) {	// Deutsches Datum, kurz
						nYear += 2000;
					}
					
					try {
						// Impossible dates such as 31.02.2024 make the constructor throw; the
						// empty catch leaves DateTime.MinValue.
						dtValue = new DateTime(nYear, nMonth, nDay);
					} catch { }
				}
			}
			return dtValue;	// can be DateTime.MinValue
		}

		#endregion	// METHODS
	}

}
