/*
 * Describes a challenge shown to the user: image bytes, text lines, an answer length limit,
 * whether the answer is numeric, and additional text. ParseJson and BuildJson map it to and from a
 * JSON object, with the image carried as Base64 under "image".
 */
using System;

using Galvira.Json;

namespace Galvira.AuthUI
{
	public class AuthChallenge
	{
		private byte[] m_vbImageData;
		private string[] m_vsTextData;
		private int m_nMaxLength;
		private bool m_fIsNumeric;
		private string m_sAdditionalInformation;

		public byte[] ImageData
		{
			get { return m_vbImageData; }
			set { m_vbImageData = value; }
		}

		/// <summary>
		/// Returns null when no image is set.
		/// </summary>
		public string GetImageBase64()
		{
			if (m_vbImageData == null)
			{
				return null;
			}

			return Convert.ToBase64String(m_vbImageData);
		}

		public void SetImageBase64(string sBase64)
		{
			if(sBase64 == null)
			{
				m_vbImageData = null;
				return;
			}

			// Convert.FromBase64String throws FormatException for text that is not valid Base64.
			m_vbImageData = Convert.FromBase64String(sBase64);
		}


		public string[] ChallengeData
		{
			get { return m_vsTextData; }
			set { m_vsTextData = value; }
		}

		public int MaxLength
		{
			get { return m_nMaxLength; }
			set
			{
				// Zero is allowed and means no limit is written by BuildJson; ParseJson sets the
				// field directly, so it skips this check.
				if(value < 0) throw new ArgumentException();
				m_nMaxLength = value;
			}
		}

		public bool IsNumeric
		{
			get { return m_fIsNumeric; }
			set { m_fIsNumeric = value; }
		}

		public string AdditionalInformation
		{
			get { return m_sAdditionalInformation; }
			set { m_sAdditionalInformation = value; }
		}

		public static AuthChallenge ParseJson(JsonObject jsAuthChallenge)
		{
			if(jsAuthChallenge == null)
			{
				throw new ArgumentNullException();
			}

			AuthChallenge aNew = new AuthChallenge();
			aNew.SetImageBase64(jsAuthChallenge.GetIfNotEmpty("image"));

			JsonArray jsData = jsAuthChallenge["data"] as JsonArray;

			if (jsData != null)
			{
				aNew.m_vsTextData = jsData.ToStringArray();
			}

			aNew.m_nMaxLength = jsAuthChallenge.GetIfNotNaN<int>("otpMaxLength", 0);
			string sOtpFormat = jsAuthChallenge.GetIfNotEmpty("otpFormat");
			// Only the exact text "integer" makes the answer numeric; any other or missing format
			// gives false, and BuildJson writes only "integer", so other formats do not survive a
			// round trip.
			aNew.m_fIsNumeric = (sOtpFormat == "integer");
			aNew.m_sAdditionalInformation = jsAuthChallenge.GetIfNotEmpty("additionalInformation");

			return aNew;
		}

		public JsonObject BuildJson()
		{
			JsonObject jsAuthChallenge = new JsonObject();

			jsAuthChallenge.SetIfNotEmpty("image", GetImageBase64());

			if (m_vsTextData != null)
			{
				jsAuthChallenge["data"] = new JsonArray(m_vsTextData);
			}

			if(m_nMaxLength > 0)
			{
				jsAuthChallenge["otpMaxLength"] = m_nMaxLength;
			}

			if (m_fIsNumeric)
			{
				jsAuthChallenge["otpFormat"] = "integer";
			}

			jsAuthChallenge.SetIfNotEmpty("additionalInformation", m_sAdditionalInformation);

			return jsAuthChallenge;
		}
	}
}
