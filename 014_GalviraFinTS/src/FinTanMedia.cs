/*
 * Holds one TAN medium parsed from a HITAB response and writes and reads it as XML. The media list
 * order fills these fields from the segment. Fields the segment version does not carry keep their
 * defaults. The resulting array is stored on the contact. WriteXml and ReadXml cover every field
 * in the same order, and the status enum is stored as its integer value.
 */
using System.Xml;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Verkörpert einen Tan-Media-Eintrag innerhalb einer Tan-Media-Liste (HITAB).
	/// </summary>
	public class FinTanMedia : FinPersist
	{
		public string TanMediaClass;
		public FinTanMediaStatus TanMediaStatus;
		/// <summary>
		/// Parsed only from HITAB version 5 on, and stays 0 for older versions.
		/// </summary>
		public int SecurityFunction;	// code of PIN/TAN method in use
		public string CardNumber;
		public string CardSequenceNumber;
		/// <summary>
		/// CardType, OrderingCustAcct, ValidFrom and ValidTo are parsed only from HITAB version 2
		/// on.
		/// </summary>
		public int CardType;
		/// <summary>
		/// Set only when the parsed account number is non-null. Otherwise it stays null even if the
		/// other account parts were present.
		/// </summary>
		public FinAcct OrderingCustAcct;	// optional
		public SwiftDate ValidFrom;
		public SwiftDate ValidTo;
		public string TanListNumber;
		public string TanMediaName;
		/// <summary>
		/// MobilePhoneNumberMasked is parsed from version 3 and MobilePhoneNumber from version 4.
		/// TanMediaName and SmsChargingAcct are parsed from version 2.
		/// </summary>
		public string MobilePhoneNumberMasked;
		public string MobilePhoneNumber;
		public FinAcct SmsChargingAcct;		// optional
		public int AvailableTANCount;
		public SwiftDate LastUseDate;
		public SwiftDate ActivationDate;

		#region Member...
		/// <summary>
		/// The active and follow-up active states count alike. The same holds for the two available
		/// states in IsAvailable. A status outside these four makes both properties false.
		/// </summary>
		public bool IsActive
		{
			get { return TanMediaStatus == FinTanMediaStatus.Active || TanMediaStatus == FinTanMediaStatus.ActiveFollowupCard; }
		}
		public bool IsAvailable
		{
			get { return TanMediaStatus == FinTanMediaStatus.Available || TanMediaStatus == FinTanMediaStatus.AvailableFollowupCard; }
		}
		#endregion

		/// <summary>
		/// Returns the first non-null of name, list number and card number as a label. An empty
		/// string still wins over the later choices.
		/// </summary>
		public override string ToString()
		{
			if (TanMediaName != null)
				return TanMediaName;
			if (TanListNumber != null)
				return TanListNumber;
			if (CardNumber != null)
				return CardNumber;
			return base.ToString();
		}

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			WriteXmlElement(aXmlWriter, "TanMediaClass", TanMediaClass);
			WriteXmlElementInt(aXmlWriter, "TanMediaStatus", (int) TanMediaStatus);
			WriteXmlElementInt(aXmlWriter, "SecurityFunction", SecurityFunction);
			WriteXmlElement(aXmlWriter, "CardNumber", CardNumber);
			WriteXmlElement(aXmlWriter, "CardSequenceNumber", CardSequenceNumber);
			WriteXmlElementInt(aXmlWriter, "CardType", CardType);
			WriteXmlElementAcct(aXmlWriter, "OrderingCustAcct", OrderingCustAcct);
			WriteXmlElementDate(aXmlWriter, "ValidFrom", ValidFrom);
			WriteXmlElementDate(aXmlWriter, "ValidTo", ValidTo);
			WriteXmlElement(aXmlWriter, "TanListNumber", TanListNumber);
			WriteXmlElement(aXmlWriter, "TanMediaName", TanMediaName);
			WriteXmlElement(aXmlWriter, "MobilePhoneNumberMasked", MobilePhoneNumberMasked);
			WriteXmlElement(aXmlWriter, "MobilePhoneNumber", MobilePhoneNumber);
			WriteXmlElementAcct(aXmlWriter, "SmsChargingAcct", SmsChargingAcct);
			WriteXmlElementInt(aXmlWriter, "AvailableTANCount", AvailableTANCount);
			WriteXmlElementDate(aXmlWriter, "LastUseDate", LastUseDate);
			WriteXmlElementDate(aXmlWriter, "ActivationDate", ActivationDate);
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			TanMediaClass = ReadXmlElement(aXmlReader, "TanMediaClass");
			// Casts the stored integer straight back to the enum, mirroring the int cast in
			// WriteXml.
			TanMediaStatus = (FinTanMediaStatus) ReadXmlElementInt(aXmlReader, "TanMediaStatus");
			SecurityFunction = ReadXmlElementInt(aXmlReader, "SecurityFunction");
			CardNumber = ReadXmlElement(aXmlReader, "CardNumber");
			CardSequenceNumber = ReadXmlElement(aXmlReader, "CardSequenceNumber");
			CardType = ReadXmlElementInt(aXmlReader, "CardType");
			OrderingCustAcct = ReadXmlElementAcct(aXmlReader, "OrderingCustAcct");
			ValidFrom = ReadXmlElementDate(aXmlReader, "ValidFrom");
			ValidTo = ReadXmlElementDate(aXmlReader, "ValidTo");
			TanListNumber = ReadXmlElement(aXmlReader, "TanListNumber");
			TanMediaName = ReadXmlElement(aXmlReader, "TanMediaName");
			MobilePhoneNumberMasked = ReadXmlElement(aXmlReader, "MobilePhoneNumberMasked");
			MobilePhoneNumber = ReadXmlElement(aXmlReader, "MobilePhoneNumber");
			SmsChargingAcct = ReadXmlElementAcct(aXmlReader, "SmsChargingAcct");
			AvailableTANCount = ReadXmlElementInt(aXmlReader, "AvailableTANCount");
			LastUseDate = ReadXmlElementDate(aXmlReader, "LastUseDate");
			ActivationDate = ReadXmlElementDate(aXmlReader, "ActivationDate");
		}
	}
}
