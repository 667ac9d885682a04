using System;
using System.Collections.Generic;

using Galvira.Json;

namespace Galvira.Sepa {
	/// <summary>
	/// Erweiterungen für EBICS-Teilnehmeridentifikationen.
	/// </summary>
	/// <remarks>
	/// EBICS-Teilnehmeridentifikationen werden im SEPA-Umfeld als OrgId-Transportmechanismus eingesetzt.
	/// D.h. PartyChoice = OrgId und die EBICS-Teilnehmerkennung steht in einem Eintrag
	/// mit dem Issuer ISO-Code "EBICS"; und optional kann die Service-Center-Nr. und
	/// weitere Informationen über Proprietary-Namensidentifikationen mitgeführt werden.
	/// </remarks>
	public static class SepaEbicsPartyIdentificationExtensions {
		#region Konstanten
		/// <summary>
		/// The partner ID is stored as the identification whose issuer is this value; the getter
		/// and setter rely on the same string.
		/// </summary>
		private const string ISSUER_EBICS = "EBICS";
		private const string ISSUER_DK = "DK";
		/// <summary>
		/// The service-center number is found only by this issuer and proprietary scheme name
		/// together; either alone does not match.
		/// </summary>
		private const string SCHMENMPRTRY_SRZ = "SRZ";
		#endregion

		#region Teilnehmerkennung
		/// <summary>
		/// EBICS-Teilnehmerkennung abfragen.
		/// </summary>
		public static string GetEbicsPartnerId(this SepaPartyIdentification aPty) {
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			return aPty.OtherIdentifications.GetIssuerIdentification(ISSUER_EBICS);
		}//GetEbicsPartnerId()

		/// <summary>
		/// EBICS-Teilnehmerkennung setzen.
		/// </summary>
		/// <param name="sPartnerId">EBICS-Teilnehmerkennung. null oder "" um zu löschen.</param>
		public static void SetEbicsPartnerId(
			 this	SepaPartyIdentification	aPty,
			 string						sPartnerId
		) {
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			// An empty value skips validation because it means delete, not an invalid ID.
			if (!string.IsNullOrEmpty(sPartnerId) && !SepaUtil.CheckIdentification(sPartnerId)) {
				throw new ArgumentException(sPartnerId, "sPartnerId");
			}
			if (!string.IsNullOrEmpty(sPartnerId)) {
				aPty.OtherIdentifications.SetIssuerIdentification(
					ISSUER_EBICS, sPartnerId
				);
				// Setting an ID forces OrgId so the entry is carried as an organisation
				// identification.
				aPty.PartyChoice = SepaPartyIdentification.Choice.OrgId;
			} else {
				// Removal leaves PartyChoice unchanged, even when no other identifications remain.
				aPty.OtherIdentifications.RemoveIssuerIdentification(ISSUER_EBICS);
			}
		}//SetEbicsPartnerId
		#endregion

		#region Service-Center-Nr.
		/// <summary>
		/// Service-Center-Nr. abfragen (optional).
		/// </summary>
		public static string GetEbicsServiceCenterId(this SepaPartyIdentification aPty) {
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			// A missing entry passes null to Trim, so the result is whatever SepaUtil.Trim returns
			// for null.
			return SepaUtil.Trim(_FindEbicsServiceCenterId(aPty)?.Identification);
		}//GetEbicsServiceCenterId()

		/// <summary>
		/// Service-Center-Nr. setzen.
		/// </summary>
		/// <param name="sServiceCenterId">Service-Center-Nr. des Absenders. null oder "" um zu löschen.</param>
		public static void SetEbicsServiceCenterId(
			 this	SepaPartyIdentification	aPty,
			 string						sServiceCenterId
		)
		{
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			if (!string.IsNullOrEmpty(sServiceCenterId) && !SepaUtil.CheckIdentification(sServiceCenterId)) {
				throw new ArgumentException(sServiceCenterId, "sServiceCenterId");
			}
			// Looked up once so an existing entry is updated in place; adding a second one would
			// leave the getter reading only the first match.
			SepaOtherId	aItm = _FindEbicsServiceCenterId(aPty);
			if (!string.IsNullOrEmpty(sServiceCenterId)) {
				if (aItm == null) {
					aItm = new SepaOtherId(true);
					aItm.Issuer                    = ISSUER_DK;
					aItm.SchemeNameProprietary     = SCHMENMPRTRY_SRZ;
					aPty.OtherIdentifications.Add(aItm);
				}
				aItm.Identification = sServiceCenterId;
				// Only the value path switches to OrgId; clearing the number keeps the current
				// choice.
				aPty.PartyChoice    = SepaPartyIdentification.Choice.OrgId;
			} else {
				if (aItm != null) {
					aPty.OtherIdentifications.Remove(aItm);
				}
			}
		}//SetEbicsServiceCenterId()
		#endregion

		#region sonstige EBICS-Protokolleinträge
		/// <summary>
		/// Sonstigen Protokolleintrag zum EBICS-Teilnehmer setzen (optional).
		/// </summary>
		/// <param name="sTag">Name des Protokolleintrags bzw. der Proprietary-Namensidentifikation.</param>
		/// <param name="sValue">Inhalt des Protokolleintrags. Entfernt den Eintrag wenn null oder "".</param>
		public static void SetEbicsProtocolEntry(this SepaPartyIdentification aPty, string sTag, string sValue) {
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			// Only null is rejected for the tag; an empty tag is passed on to the collection.
			if (sTag == null) {
				throw new ArgumentNullException("sTag");
			}
			if (!string.IsNullOrEmpty(sValue)) {
				aPty.OtherIdentifications.SetProprietaryNameIdentification(
					sTag, sValue
				);
				aPty.PartyChoice = SepaPartyIdentification.Choice.OrgId;
			} else {
				aPty.OtherIdentifications.RemoveProprietaryNameIdentification(sTag);
			}
		}//SetEbicsProtocolEntry()
		#endregion

		#region HostId
		/// <summary>
		/// ID des Empfängers setzen.
		/// </summary>
		/// <param name="sHostId">EBICS-HostID des Empfängers. null oder "" um die Optionen zu löschen.</param>
		public static void SetEbicsHostId(
			 this	SepaPartyIdentification	aPty,
			 string						sHostId
		) {
			if (aPty == null) {
				throw new ArgumentNullException("aPty");
			}
			if (!string.IsNullOrEmpty(sHostId) && !SepaUtil.CheckIdentification(sHostId)) {
				throw new ArgumentException(sHostId, "sHostId");
			}
			// Every other identification is cleared first, including the partner ID and
			// service-center number, so the host ID becomes the only entry.
			aPty.OtherIdentifications.Clear();
			if (!string.IsNullOrEmpty(sHostId)) {
				aPty.OtherIdentifications.AddIdentification(sHostId);
				aPty.PartyChoice = SepaPartyIdentification.Choice.OrgId;
			}
		}//SetEbicsHostId()
		#endregion

		/// <summary>
		/// Returns the first match in list order, or null when there is none.
		/// </summary>
		private static SepaOtherId _FindEbicsServiceCenterId(SepaPartyIdentification aPty) {
			foreach (SepaOtherId aItm in aPty.OtherIdentifications) {
				if (
					 aItm.Issuer == ISSUER_DK
					 && aItm.SchemeNameProprietary == SCHMENMPRTRY_SRZ
				) {
					return aItm;
				}
			}
			return null;
		}//_FindEbicsServiceCenterId()
	}//class SepaEbicsPartyIdentificationExtensions

}//namespace Galvira.Sepa
