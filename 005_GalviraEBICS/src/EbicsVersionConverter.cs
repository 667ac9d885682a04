using System;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS version converter.
	/// </summary>
	public static class EbicsVersionConverter 
	{
		public static EbicsVersion[] GetAllVersions()
		{
			// Listed oldest first. H000 is left out because it marks "no version".
			return new EbicsVersion[] { 
				EbicsVersion.H001, 
				EbicsVersion.H002, 
				EbicsVersion.H003, 
				EbicsVersion.H004, 
				EbicsVersion.H005
			};
		}

		/// <summary>Returns the localized description for an EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version</param>
		/// <returns>Description.</returns>
		public static string GetDescription(this EbicsVersion nVersion)
		{
			switch (nVersion)
			{
				case EbicsVersion.H001 : return Txt.Get("EbicsVersion_H001");
				case EbicsVersion.H002 : return Txt.Get("EbicsVersion_H002");
				case EbicsVersion.H003 : return Txt.Get("EbicsVersion_H003");
				case EbicsVersion.H004 : return Txt.Get("EbicsVersion_H004");
				case EbicsVersion.H005 : return Txt.Get("EbicsVersion_H005");
			}

			// Versions without a localized text fall back to their code, for example "H006".
			// Values outside 0–999 throw from GetVersionCode.
			return EbicsVersionConverter.ToString(nVersion);
		}

		/// <summary>Returns the EBICS version number for an EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version</param>
		/// <returns>Version number.</returns>
		public static string GetVersionNumber(this EbicsVersion nVersion)
		{
			switch (nVersion)
			{
				case EbicsVersion.H001 : return "2.1";
				case EbicsVersion.H002 : return "2.3";
				case EbicsVersion.H003 : return "2.4";
				case EbicsVersion.H004 : return "2.5";
				case EbicsVersion.H005 : return "3.0";
			}

			// Unknown versions have no number mapping, so their code is returned instead.
			return EbicsVersionConverter.ToString(nVersion);
		}

		/// <summary>Returns the EBICS version code for an EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version</param>
		/// <returns>Version code.</returns>
		public static string GetVersionCode(this EbicsVersion nVersion)
		{
			//== Prevent version codes from exceeding width
			
			int nNumber = (int)nVersion;
			// D3 pads to three digits, for example 4 becomes "H004". This check keeps every code
			// exactly four characters, which FromString requires.
			if (nNumber < 0 || nNumber > 999)			// Version up to H999
			{
				throw new ArgumentException("GetVersionCode", "nVersion");
			}

			return string.Format("H{0:D3}", (int)nVersion);
		}

		/// <summary>Converts an EBICS version into its inner string representation.
		/// </summary>
		/// <param name="nVersion">EBICS version</param>
		/// <returns>String equivalent.</returns>
		public static string ToString(EbicsVersion nVersion)
		{
			return nVersion.GetVersionCode();
		}

		/// <summary>Converts an EBICS version given in inner format
		/// into its enum representation.
		/// </summary>
		/// <param name="sVersion">Converter version.</param>
		public static EbicsVersion FromString(string sVersion)
		{
			if (sVersion == null || sVersion == string.Empty)
			{
				// Null and empty map to H000, the "no version" value, rather than throwing.
				return EbicsVersion.H000;
			}

			if (sVersion.Length != 4 || sVersion[0] != 'H')
			{
				throw new ArgumentException("EbicsVersionConverter.FromString");
			}

			string sNumber = sVersion.Substring(1);
			if (!EbicsUtil.IsDigits(sNumber))
			{
				throw new ArgumentException("EbicsVersionConverter.FromString");
			}

			// Three digits always parse without overflow. The result may be a number with no named
			// enum member, for example "H042".
			return (EbicsVersion)(int.Parse(sNumber));
		}

		/// <summary>Returns a bitmask of supported security codes for an EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		public static EbicsSecurityCode GetSupportedSecurityCodes(EbicsVersion nVersion)
		{
			switch (nVersion)
			{
				case EbicsVersion.H001 : 
				case EbicsVersion.H002 : return EbicsSecurityCode.A004 | 
					EbicsSecurityCode.X001 | EbicsSecurityCode.E001;

				case EbicsVersion.H003 : 
				case EbicsVersion.H004 : return EbicsSecurityCode.A004 | 
					EbicsSecurityCode.A005 | EbicsSecurityCode.A006 |
					EbicsSecurityCode.X002 | EbicsSecurityCode.E002;

				case EbicsVersion.H005 :
					return EbicsSecurityCode.A005 | EbicsSecurityCode.A006 |
						EbicsSecurityCode.X002 | EbicsSecurityCode.E002;
			}

			return EbicsSecurityCode.None;
		}

		/// <summary>Returns the <b>default</b> bitmask of security codes for
		/// encryption, authentication and signature for a given EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		[Obsolete("Use overload with CountryCode parameter instead.")]
		public static EbicsSecurityCode GetDefaultSecurityCodes(EbicsVersion nVersion)
		{
			return GetDefaultSecurityCodes(nVersion, null);
		}

		/// <summary>Returns the <b>default</b> bitmask of security codes for 
		/// encryption, authentication and signature for a given EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		/// <param name="sCountryCode">ISO 3166-1 alpha-2 country code (e.g. "DE").</param>
		public static EbicsSecurityCode GetDefaultSecurityCodes(EbicsVersion nVersion, string sCountryCode)
		{
			int nNumber = (int)nVersion;
			// The range check works on the numeric value, so it relies on the enum values being
			// ordered H001 < H002 < … < H005.
			if (nNumber >= (int)EbicsVersion.H001 && nNumber <= (int)EbicsVersion.H002)
			{
				return EbicsSecurityCode.A004 | EbicsSecurityCode.X001 | EbicsSecurityCode.E001;
			}
			else if (nNumber >= (int)EbicsVersion.H003 && nNumber <= (int)EbicsVersion.H005)
			{
				// The country code comparison is exact and case-sensitive. Only "FR" selects A005;
				// null or any other code gets A006.
				if (sCountryCode == "FR")
				{
					return EbicsSecurityCode.A005 | EbicsSecurityCode.X002 | EbicsSecurityCode.E002;
				}
				else
				{
					return EbicsSecurityCode.A006 | EbicsSecurityCode.X002 | EbicsSecurityCode.E002;
				}
			}
			else
			{
				return EbicsSecurityCode.None;
			}
		}

		/// <summary>Returns the EBICS XMLNS for a given EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		public static string GetEbicsNamespace(EbicsVersion nVersion)
		{
			const string s1 = "http://www.ebics.org/";
			const string s2 = "urn:org:ebics:";

			string sVersion = ToString(nVersion);

			//== Constuct namespace; specification up to H003 uses old namespace
			//== style with "http://...", while specification for H004 and later
			//== uses a "URN:..." URN

			if (nVersion < EbicsVersion.H004)
			{
				return s1 + sVersion;
			}
			else
			{
				return s2 + sVersion;
			}
		}

		/// <summary>Returns the EBICS XML schema location for a given schema location
		/// type and EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		/// <param name="nLocation">Location type.</param>
		public static string GetEbicsSchemaLocation(EbicsVersion nVersion, EbicsSchemaLocation nLocation)
		{
			const string s1 = "http://www.ebics.org/";
			const string s2 = "";

			string sVersion = ToString(nVersion);
			string sPrefix = s1 + sVersion;
			string sSuffix = null;

			//== Create suffix = location; note difference between newer
			//== specifications (H004 and later): "_HXXX" is before extension.

			if (nVersion < EbicsVersion.H004)
			{
				switch (nLocation)
				{
					case EbicsSchemaLocation.Request:
						sSuffix = "/ebics_request.xsd"; break;

					case EbicsSchemaLocation.KeyManagementRequest:
						sSuffix = "/ebics_keymgmt_request.xsd"; break;

					case EbicsSchemaLocation.Orders:
						sSuffix = "/ebics_orders.xsd"; break;

					case EbicsSchemaLocation.HEV:
						sSuffix = "/ebics_hev.xsd"; break;

					default:
						sSuffix = "/ebics.xsd"; break;
				}
			}
			else
			{
				// For H004 and later, the location is a bare file name with no URL prefix.
				sPrefix = s2;

				switch (nLocation)
				{
					case EbicsSchemaLocation.Request:
						sSuffix = "ebics_request_" + sVersion + ".xsd"; break;

					case EbicsSchemaLocation.KeyManagementRequest:
						sSuffix = "ebics_keymgmt_request_" + sVersion + ".xsd"; break;

					case EbicsSchemaLocation.Orders:
						sSuffix = "ebics_orders_" + sVersion + ".xsd"; break;

					case EbicsSchemaLocation.HEV:
						// The HEV schema has no version suffix in either style.
						sSuffix = "ebics_hev.xsd"; break;
					
					default:
						sSuffix = "ebics_" + sVersion + ".xsd"; break;
				}
			}

			return sPrefix + sSuffix;
		}

		/// <summary>Returns the signature XMLNS for a given EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		public static string GetSignatureNamespace(EbicsVersion nVersion)
		{
			switch (nVersion)
			{
				case EbicsVersion.H000:
					throw new InvalidOperationException();
				case EbicsVersion.H001 : return EbicsVersionConverter.GetEbicsNamespace(nVersion);
				case EbicsVersion.H002 : return EbicsVersionConverter.GetEbicsNamespace(nVersion);

				//== Access to EBICS H003 and H004 was very flexible in terms of XMLNS and XML 
				//== schema location, however implementations accept only 
				//== http://www.ebics.org/S001/ebics_signature.xsd nowadays

				case EbicsVersion.H003 : return "http://www.ebics.org/S001";
				case EbicsVersion.H004 : return "http://www.ebics.org/S001";

				case EbicsVersion.H005 : return "http://www.ebics.org/S002";
			}

			// Values with no named member return null here, while the methods above fall back to
			// the code.
			return null;
		}

		/// <summary>Returns the signature XML schema location for a given EBICS version.
		/// </summary>
		/// <param name="nVersion">EBICS version.</param>
		public static string GetSignatureSchemaLocation(EbicsVersion nVersion)
		{
			const string s1 = "http://www.ebics.org/";
			const string s2 = "";

			switch (nVersion)
			{
				case EbicsVersion.H000:
					throw new InvalidOperationException();
				case EbicsVersion.H001 : return s1 + EbicsVersionConverter.ToString(nVersion) + "/ebics_orders.xsd";
				case EbicsVersion.H002 : return s1 + EbicsVersionConverter.ToString(nVersion) + "/ebics_orders.xsd";
				case EbicsVersion.H003 : return s1 + "S001/ebics_signature.xsd";
				// For H004 and H005 this is a bare file name, not a URL.
				case EbicsVersion.H004 : return s2 + "ebics_signature.xsd";
				case EbicsVersion.H005 : return s2 + "ebics_signature.xsd";
			}

			return null;

		}
	}
}
