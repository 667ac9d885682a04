/*
 * Collects the authentication, encryption and signature public keys of one subscriber with partner
 * and user IDs, and writes or reads them as one XML element. A derived class fixes the element's
 * tag through the protected constructor. Each key is handled by EbicsPubKeyInfo.BuildXml and
 * ParseXml, which pick their own element names and namespaces; this class only nests them under
 * its root. The root and ID elements use the namespace from the overridable GetOrderDataNamespace,
 * which defaults to the EBICS namespace.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
	public class EbicsPubKeyOrderData : EbicsElement
	{
		private string m_sOrderParamsTag;
		private EbicsPubKeyInfo m_aAuthenticationPubKeyInfo;
		private EbicsPubKeyInfo m_aEncryptionPubKeyInfo;
		private EbicsPubKeyInfo m_aSignaturePubKeyInfo;

		private string m_sPartnerID;
		private string m_sUserID;
		//----------------------------------------------------------------------

		protected EbicsPubKeyOrderData(string sOrderParamsTag)
		{
			// The tag becomes the root element name in BuildXml, so null and empty strings are
			// rejected here.
			if (sOrderParamsTag == null)
				throw new ArgumentNullException();
			if (sOrderParamsTag == "")
				throw new ArgumentException("OrderParamsTag");

			m_sOrderParamsTag = sOrderParamsTag;
		}

		public string OrderParamsTag
		{
			get { return m_sOrderParamsTag; }
		}

		public EbicsPubKeyInfo AuthenticationPubKeyInfo
		{
			get { return m_aAuthenticationPubKeyInfo; }
			set { m_aAuthenticationPubKeyInfo = value; }
		}

		public EbicsPubKeyInfo EncryptionPubKeyInfo
		{
			get { return m_aEncryptionPubKeyInfo; }
			set { m_aEncryptionPubKeyInfo = value; }
		}

		public EbicsPubKeyInfo SignaturePubKeyInfo
		{
			get { return m_aSignaturePubKeyInfo; }
			set { m_aSignaturePubKeyInfo = value; }
		}

		public string PartnerID
		{
			get { return m_sPartnerID; }
			set { m_sPartnerID = value; }
		}

		public string UserID
		{
			get { return m_sUserID; }
			set { m_sUserID = value; }
		}

		public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
		{
			// Namespace depending on the EBICS version
			string sNamespace = GetOrderDataNamespace(nVersion);

			// Root Element
			XmlElement xmlElemRoot = xmlDocument.CreateElement(m_sOrderParamsTag, sNamespace);
			// Declaring the ds prefix on the root lets the ds: child elements produced by
			// EbicsPubKeyInfo use this one declaration.
			xmlElemRoot.SetAttribute("xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");

			// Children are written in fixed order: authentication, encryption and signature keys,
			// then PartnerID and UserID. Null members are skipped, and a key without a security
			// code makes its BuildXml throw.
			if (m_aAuthenticationPubKeyInfo != null)
			{
				XmlElement xmlElemKeyInfo = m_aAuthenticationPubKeyInfo.BuildXml(xmlDocument, nVersion);
				xmlElemRoot.AppendChild(xmlElemKeyInfo);
			}

			if (m_aEncryptionPubKeyInfo != null)
			{
				XmlElement xmlElemKeyInfo = m_aEncryptionPubKeyInfo.BuildXml(xmlDocument, nVersion);
				xmlElemRoot.AppendChild(xmlElemKeyInfo);
			}

			if (m_aSignaturePubKeyInfo != null)
			{
				XmlElement xmlElemKeyInfo = m_aSignaturePubKeyInfo.BuildXml(xmlDocument, nVersion);
				xmlElemRoot.AppendChild(xmlElemKeyInfo);
			}
			
			if (m_sPartnerID != null)
			{
				EbicsUtil.AppendElement(xmlElemRoot, "PartnerID", sNamespace, m_sPartnerID);
			}
		
			if (m_sUserID != null)
			{
				EbicsUtil.AppendElement(xmlElemRoot, "UserID", sNamespace, m_sUserID);
			}
			return xmlElemRoot;
		}

		public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
		{
			// Reset so a reused instance keeps nothing from a previous parse when an element is
			// missing.
			m_aAuthenticationPubKeyInfo = null;
			m_aEncryptionPubKeyInfo = null;
			m_aSignaturePubKeyInfo = null;

			m_sPartnerID = null;
			m_sUserID = null;

			// Namespace depending on the EBICS version
			string sOrderDataNamespace     = GetOrderDataNamespace(nVersion);
			string sAuthOrEncPubKeyInfoNS  = EbicsVersionConverter.GetEbicsNamespace(nVersion);
			string sSignaturePubKeyInfoNS  = EbicsVersionConverter.GetSignatureNamespace(nVersion);

			// Authentication and encryption keys are looked up in the EBICS namespace and the
			// signature key in the signature namespace, matching what EbicsPubKeyInfo writes. An
			// element in any other namespace counts as absent.
			XmlElement xmlElemAuthPubKeyInfo = xmlElement["AuthenticationPubKeyInfo", sAuthOrEncPubKeyInfoNS];
			if (xmlElemAuthPubKeyInfo != null)
			{
				m_aAuthenticationPubKeyInfo = new EbicsPubKeyInfo();
				m_aAuthenticationPubKeyInfo.ParseXml(xmlElemAuthPubKeyInfo, nVersion);
			}

			XmlElement xmlElemEncPubKeyInfo = xmlElement["EncryptionPubKeyInfo", sAuthOrEncPubKeyInfoNS];
			if (xmlElemEncPubKeyInfo != null)
			{
				m_aEncryptionPubKeyInfo = new EbicsPubKeyInfo();
				m_aEncryptionPubKeyInfo.ParseXml(xmlElemEncPubKeyInfo, nVersion);
			}

			XmlElement xmlElemSigPubKeyInfo = xmlElement["SignaturePubKeyInfo", sSignaturePubKeyInfoNS];
			if (xmlElemSigPubKeyInfo != null)
			{
				m_aSignaturePubKeyInfo = new EbicsPubKeyInfo();
				m_aSignaturePubKeyInfo.ParseXml(xmlElemSigPubKeyInfo, nVersion);
			}

			m_sPartnerID = EbicsUtil.GetElement(xmlElement, "PartnerID", sOrderDataNamespace, false);
			m_sUserID = EbicsUtil.GetElement(xmlElement, "UserID", sOrderDataNamespace, false);
		}

		/// <summary>
		/// Derived classes can override this to move the root and ID elements into another
		/// namespace; key info elements keep their own namespaces either way.
		/// </summary>
		protected virtual string GetOrderDataNamespace(EbicsVersion nVersion)
		{
			return EbicsVersionConverter.GetEbicsNamespace(nVersion);
		}
	}
}
