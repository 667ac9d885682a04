/*
 * Models one signer entry under a caller-supplied element tag: partner, user, optional name,
 * timestamp and optional permission level. A collection type alongside it picks the most
 * significant entry for a user. Setters trim and length-check the IDs and validate the level
 * through EbicsAuthorisationLevelConverter. BuildXml leaves out the timestamp and permission when
 * they hold their unset values, and ParseXml fills the fields back from the child elements.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS SignerInfo Element.
	///  <!ELEMENT SignerInfo (
	///     PartnerID
	///    ,UserID
	///    ,Name?
	///    ,Timestamp
	///    ,Permission?
	///  )>
	/// </summary>
	public class EbicsHVSignerInfo : EbicsElement
	{
		private string                  m_sElementTag;
		private string                  m_sPartnerID;
		private string                  m_sUserID;
		private string                  m_sName;
		private DateTime             m_tTimestamp;
		private EbicsAuthorisationLevel m_nAuthorisationLevel;

		public EbicsHVSignerInfo( string sElementTag )
		{
			if( sElementTag == null )
				throw new ArgumentNullException();
			if( sElementTag == "" )
				throw new ArgumentException("ElementTag");

			m_sElementTag = sElementTag;
		}

		internal string ElementTag
		{
			get { return m_sElementTag; }
		}

	/*
	** Public Properties
	*/
		public string PartnerID
		{
			get { return m_sPartnerID; }
			set
			{
			// The check runs on the value returned by EbicsUtil.Trim, not on the raw input; a null
			// result is stored, while an empty or over-35-character one throws.
			string s = EbicsUtil.Trim(value);

				if( s != null && (s == "" || s.Length > 35 ) )
					throw new ArgumentException("PartnerID");

				m_sPartnerID = s;
			}
		}

		public string UserID
		{
			get { return m_sUserID; }
			set
			{
			string s = EbicsUtil.Trim(value);

				if( s != null && (s == "" || s.Length > 35 ) )
					throw new ArgumentException("UserID");

				m_sUserID = s;
			}
		}

		public string Name
		{
			get { return m_sName; }
			set
			{
			string s = EbicsUtil.Trim(value);

				m_sName = s;
			}
		}

		public DateTime Timestamp
		{
			get { return m_tTimestamp; }
			set { m_tTimestamp = value; }
		}

		public string AuthorisationLevelString
		{
			get { return EbicsAuthorisationLevelConverter.ToString(AuthorisationLevel); }
			// Goes through the AuthorisationLevel setter, so text that converts to a level failing
			// IsValid is refused there.
			set { AuthorisationLevel = EbicsAuthorisationLevelConverter.FromString(value); }
		}

		public EbicsAuthorisationLevel AuthorisationLevel
		{
			get { return m_nAuthorisationLevel; }
			set
			{
				if( !EbicsAuthorisationLevelConverter.IsValid(value) )
					throw new ArgumentException(string.Format("Invalid value {0}!", (object)value), "AuthorisationLevel");

				m_nAuthorisationLevel = value;
			}
		}

		public bool IsRealSignature
		{
			get { return EbicsAuthorisationLevelConverter.GetIsRealSignature(m_nAuthorisationLevel); }
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlElement = xmlDocument.CreateElement(ElementTag, sEbicsNamespace);

			EbicsUtil.AppendElement(xmlElement, "PartnerID", sEbicsNamespace, this.m_sPartnerID);
			EbicsUtil.AppendElement(xmlElement, "UserID"   , sEbicsNamespace, this.m_sUserID);
			EbicsUtil.AppendElement(xmlElement, "Name"     , sEbicsNamespace, this.m_sName);

			// DateTime.MinValue serves as the unset timestamp, so only later values are written,
			// serialized by XmlConvert in UTC mode.
			if( m_tTimestamp > DateTime.MinValue )
			{
			string s1 = XmlConvert.ToString(m_tTimestamp, XmlDateTimeSerializationMode.Utc);

				EbicsUtil.AppendElement(xmlElement, "Timestamp", sEbicsNamespace, s1);
			}

			if( m_nAuthorisationLevel != EbicsAuthorisationLevel.Null )
			{
			XmlElement xmlPermissionElement = xmlDocument.CreateElement("Permission", sEbicsNamespace);

				xmlPermissionElement.SetAttribute("AuthorisationLevel", AuthorisationLevelString);

				xmlElement.AppendChild(xmlPermissionElement);
			}

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			// The tag is taken from whatever element is passed in, with no match check, and
			// BuildXml later writes that same name.
			this.m_sElementTag = xmlElement.LocalName;

			this.m_sPartnerID = null;
			this.m_sUserID    = null;
			this.m_sName      = null;

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

			// Assigned straight to the fields, so the trimming and length checks of the property
			// setters are skipped for parsed text.
			this.m_sPartnerID = EbicsUtil.GetElement(xmlElement, "PartnerID", sEbicsNamespace, false);
			this.m_sUserID    = EbicsUtil.GetElement(xmlElement, "UserID"   , sEbicsNamespace, false);
			this.m_sName      = EbicsUtil.GetElement(xmlElement, "Name"     , sEbicsNamespace, false);

			this.m_tTimestamp = DateTime.MinValue;

		string s1 = EbicsUtil.GetElement(xmlElement, "Timestamp", sEbicsNamespace, false);

			this.m_tTimestamp = EbicsUtil.ParseDateTime(s1);

			this.m_nAuthorisationLevel = EbicsAuthorisationLevel.Null;

		XmlElement xmlPermissionElement = xmlElement["Permission", sEbicsNamespace];

			if( xmlPermissionElement != null )
			{
			string s2 = xmlPermissionElement.GetAttribute("AuthorisationLevel");

				if( s2 != "" )
				{
					// Unlike the other fields, the level passes through its validating setter, so
					// a value that converts to an invalid level throws ArgumentException; an empty
					// or missing attribute keeps the Null level.
					AuthorisationLevelString = s2;
				}
			}
		}
	}

	public class EbicsHVSignerInfos : Collection<EbicsHVSignerInfo>
	{
		/// <summary>
		/// Returns the first entry whose UserID equals the argument exactly, replaced only by a
		/// later entry of strictly higher significance. For significances 1, 2, 2 in list order,
		/// the second entry wins. Returns null when nothing matches.
		/// </summary>
		public EbicsHVSignerInfo FindSignerInfo( string sUserID )
		{
			if( sUserID == null )
				throw new ArgumentNullException("sUserID");

		EbicsHVSignerInfo xFoundSignerInfo = null;

			foreach( EbicsHVSignerInfo xSignerInfo in this )
			{
				if( xSignerInfo.UserID == sUserID )
				{
					if( xFoundSignerInfo == null )
						xFoundSignerInfo = xSignerInfo;
					else if( EbicsAuthorisationLevelConverter.GetSignificance(xSignerInfo.AuthorisationLevel) > EbicsAuthorisationLevelConverter.GetSignificance(xFoundSignerInfo.AuthorisationLevel) )
						xFoundSignerInfo = xSignerInfo;
				}
			}

			return xFoundSignerInfo;
		}
	}
}
