/*
 * Holds the state of one step of a TAN process and writes and reads it as XML. InternalBuild in
 * the TAN builder reads these fields to assemble HKTAN segments. WriteXml and ReadXml handle the
 * same fields in the same order. ResponseHHDUC is held only in memory and is neither written nor
 * read.
 */
using System;
using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// Enthält Informationen, die sich auf das Segment einer existierenden Order beziehen.
	/// <para>Mehr Informationen hierzu finden Sie im Kapitel "TAN-Verfahren" der DFÜ-Spezifikation.</para>
	/// </summary>
	public class FinTanInfo : FinPersist
	{
		public string OrderRef;
		/// <summary>
		/// If this is null at step 1, the TAN builder fills it from the associated order's hash.
		/// That happens only when the process uses a hash mode.
		/// </summary>
		public byte[] OrderSegmentHash;
		/// <summary>
		/// Nummer der TAN-Liste.
		/// </summary>
		public string TanListNumber;
		public string TanExtraInfo;
		public string BEN;
		/// <summary>
		/// Bezeichnung des TAN-Mediums.
		/// </summary>
		public string TanMediaName;
		public FinAcct SmsChargingAcct;
		/// <summary>
		/// The builder falls back to the associated order's type when this is null. Step 1, and
		/// from version 5 on also step 4 with version 6, fail if neither is set.
		/// </summary>
		public string OrderSegmentType;
		/// <summary>
		/// Zero means no version is known. The TAN builder then rejects the step unless process
		/// parameters supply the version.
		/// </summary>
		public int TanSegmentVersion;
		public FinResponseHHDUC ResponseHHDUC;

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			WriteXmlElement(aXmlWriter, "OrderRef", OrderRef);
			// Written only when present, as Base64. A missing element reads back as null.
			if (OrderSegmentHash != null)
			{
				aXmlWriter.WriteElementString("OrderSegmentHash", Convert.ToBase64String(OrderSegmentHash));
			}
			WriteXmlElement(aXmlWriter, "TanListNumber", TanListNumber);
			WriteXmlElement(aXmlWriter, "TanExtraInfo", TanExtraInfo);
			WriteXmlElement(aXmlWriter, "BEN", BEN);
			WriteXmlElement(aXmlWriter, "TanMediaName", TanMediaName);
			WriteXmlElementAcct(aXmlWriter, "SmsChargingAcct", SmsChargingAcct);
			WriteXmlElement(aXmlWriter, "OrderSegmentType", OrderSegmentType);
			WriteXmlElementInt(aXmlWriter, "TanSegmentVersion", TanSegmentVersion);
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			OrderRef = ReadXmlElement(aXmlReader, "OrderRef");
			string sOrderSegmentHash = ReadXmlElement(aXmlReader, "OrderSegmentHash");
			OrderSegmentHash = sOrderSegmentHash != null ? Convert.FromBase64String(sOrderSegmentHash) : null;
			TanListNumber = ReadXmlElement(aXmlReader, "TanListNumber");
			TanExtraInfo = ReadXmlElement(aXmlReader, "TanExtraInfo");
			BEN = ReadXmlElement(aXmlReader, "BEN");
			TanMediaName = ReadXmlElement(aXmlReader, "TanMediaName");
			SmsChargingAcct = ReadXmlElementAcct(aXmlReader, "SmsChargingAcct");
			OrderSegmentType = ReadXmlElement(aXmlReader, "OrderSegmentType");
			TanSegmentVersion = ReadXmlElementInt(aXmlReader, "TanSegmentVersion");
		}
	} // class FinTanInfo
}
