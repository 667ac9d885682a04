/*
 * Holds the state of a TAN being confirmed: optional QR code bytes, TAN media descriptions, a
 * status string, the TAN and an integer counter. An instance comes either from an AuthCredential,
 * with status pending, or from JSON through ParseJson, and BuildJson writes back only the members
 * that hold a value. WriteActiveTan and ReadActiveTan carry this JSON through a file, so a file
 * written by one can be loaded by the other.
 */
using System;

using Galvira.Json;

namespace Galvira.AuthUI
{
	public class AuthActiveTan
	{
		private byte[] m_vbQrCode;
		private string[] m_vsTanMediaDescriptions;
		private string m_sStatus;
		private string m_sTan;
		private int m_nAtc;

		public const string STATUS_PENDING = "pending";
		public const string STATUS_RELEASED = "released";
		public const string STATUS_DECLINED = "declined";


		/// <summary>
		/// Leaves every field null or zero; ParseJson uses it and then fills the private fields
		/// directly.
		/// </summary>
		public AuthActiveTan()
		{
		}

		/// <summary>
		/// The credential must not be null; only its matrix code and TAN media names are taken
		/// over.
		/// </summary>
		public AuthActiveTan(AuthCredential aCredential)
		{
			if(aCredential == null)
			{
				throw new ArgumentNullException();
			}

			m_vbQrCode = aCredential.ChallengeMatrixCode;
			m_sStatus = STATUS_PENDING;

			// A non-empty name list wins over the single name; if both are empty, the descriptions
			// stay null and BuildJson leaves the key out.
			if (aCredential.TanMediaNames != null && aCredential.TanMediaNames.Length > 0)
			{
				m_vsTanMediaDescriptions = aCredential.TanMediaNames;
			}
			else if (!String.IsNullOrEmpty(aCredential.TanMediaName))
			{
				m_vsTanMediaDescriptions = new string[] { aCredential.TanMediaName };
			}
		}


		public string Status
		{
			get { return m_sStatus; }
		}

		public string Tan
		{
			get { return m_sTan; }
		}

		public int Atc
		{
			get { return m_nAtc; }
		}


		public static AuthActiveTan ParseJson(JsonObject jsActiveTan)
		{
			if(jsActiveTan == null)
			{
				throw new ArgumentNullException();
			}

			AuthActiveTan aNew = new AuthActiveTan();

			string sQrCode = jsActiveTan.GetIfNotEmpty("qrCode");

			if (!String.IsNullOrEmpty(sQrCode))
			{
				aNew.m_vbQrCode = Convert.FromBase64String(sQrCode);
			}

			JsonArray jsTanMediaDescriptions = jsActiveTan["tanMediaDescriptions"] as JsonArray;
			// A missing key, or a value that is not an array, leaves the descriptions null.
			aNew.m_vsTanMediaDescriptions = (jsTanMediaDescriptions != null) ? jsTanMediaDescriptions.ToStringArray() : null;
			aNew.m_sStatus = jsActiveTan.GetIfNotEmpty("status");
			aNew.m_sTan = jsActiveTan.GetIfNotEmpty("tan");
			// Uses 0 as the default, which BuildJson treats as absent.
			aNew.m_nAtc = jsActiveTan.GetIfNotNaN<int>("atc", 0);

			return aNew;
		}

		public JsonObject BuildJson()
		{
			JsonObject jsActiveTan = new JsonObject();

			if(m_vbQrCode != null)
			{
				jsActiveTan.SetIfNotEmpty("qrCode", Convert.ToBase64String(m_vbQrCode));
			}

			if (m_vsTanMediaDescriptions != null)
			{
				jsActiveTan["tanMediaDescriptions"] = new JsonArray(m_vsTanMediaDescriptions);
			}

			jsActiveTan.SetIfNotEmpty("status", m_sStatus);
			jsActiveTan.SetIfNotEmpty("tan", m_sTan);

			// Zero or negative counters are not written, so a counter of 0 round-trips as a
			// missing key.
			if (m_nAtc > 0)
			{
				jsActiveTan["atc"] = m_nAtc;
			}

			return jsActiveTan;
		}



		public static void WriteActiveTan(AuthCredential aCredential, string sActiveTanFilePath)
		{
			AuthActiveTan aMsg = new AuthActiveTan(aCredential);
			JsonObject jsMsg = aMsg.BuildJson();

			// File.Create replaces an existing file at that path.
			using (System.IO.Stream aStream = System.IO.File.Create(sActiveTanFilePath))
			{
				jsMsg.Save(aStream);
			}
		}


		public static AuthActiveTan ReadActiveTan(string sActiveTanFilePath)
		{
			JsonObject jsMsg;

			using (System.IO.Stream aStream = System.IO.File.OpenRead(sActiveTanFilePath))
			{
				// The cast throws if the loaded root is not an object; a null load returns null
				// below instead of parsing.
				jsMsg = (JsonObject)JsonValue.Load(aStream);
			}

			if (jsMsg == null)
			{
				return null;
			}

			return ParseJson(jsMsg);
		}
	}
}
