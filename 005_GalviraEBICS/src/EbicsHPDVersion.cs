/*
 * Keeps two bit sets: which EBICS protocol versions and which security codes are offered. It
 * converts them to and from a version element whose four child texts are space-separated token
 * lists. Versions are held in a nullable int where enum value n sets bit 1 << n, and null means
 * none was ever added. Security codes are held in one flags value shared by all versions, so the
 * signature, authentication and encryption lists are masked views of that one set. ParseXml clears
 * both sets and refills them through the private string setters, while BuildXml reads the string
 * getters.
 */
using System;
using System.Text;
using System.Xml;

using System.Collections.Generic;

namespace Galvira.EBICS
{
	/// <summary>
	/// H??D EBICS Version Element.
	/// </summary>
	public class EbicsHPDVersion : EbicsElement
	{
		private readonly string					m_sTagName;

		private int?							m_nEbicsVersionSet; // EbicsVersion bit flags
		private EbicsSecurityCode				m_nEbicsSecurityCodeSet; // EbicsSecurityCodes bit flags

		public EbicsHPDVersion( string sTagName = "Version" )
		{
			if( sTagName == null )
				throw new ArgumentNullException("sTagName");
			if( sTagName.Length == 0 )
				throw new ArgumentException(null, "sTagName");

			m_sTagName = sTagName;

		Clear();
		}

		/// <summary>
		/// Check whether the specified version is supported.
		/// </summary>
		/// <param name="nVersion"></param>
		public bool IsSupported( EbicsVersion nVersion )
		{
		int? nEbicsVersionSet = m_nEbicsVersionSet;

			if( nEbicsVersionSet == null )
				return false;

		// A null set answers false for every version. Otherwise enum value n is tested as bit 1 <<
		// n; for n = 3 the mask is 8, and the result is true only when bit 3 of the set is on.
		int nBit = 1 << (int)nVersion;

			return ((nEbicsVersionSet.Value & nBit) == nBit);
		}

		/// <summary>
		/// Check whether the specified security code is supported.
		/// </summary>
		/// <param name="nSecurityCode"></param>
		public bool IsSupported( EbicsSecurityCode nSecurityCode )
		{
			// Every bit of the argument must be present, so a combined code is supported only when
			// each of its flags is, and a value with no bits set always returns true.
			return ((m_nEbicsSecurityCodeSet & nSecurityCode) == nSecurityCode);
		}

		public void Add( EbicsVersion nVersion )
		{
			_Add(ref m_nEbicsVersionSet, nVersion);
		}

		public void Add( EbicsSecurityCode nSecurityCode )
		{
			_Add(ref m_nEbicsSecurityCodeSet, nSecurityCode);
		}

		public IEnumerable<EbicsVersion> EbicsVersions
		{
			get
			{
				for(int nBit = 0; nBit != 32; ++nBit)
				{
				EbicsVersion nVersion = (EbicsVersion) nBit;

					if( IsSupported(nVersion) )
						yield return nVersion;
				}
			}
		}

		public IEnumerable<EbicsSecurityCode> SecurityCodes
		{
			get
			{
				return _GetSecurityCodes();
			}
		}

		public IEnumerable<EbicsSecurityCode> SignatureSecurityCodes
		{
			get
			{
				return _GetSecurityCodes(EbicsSecurityCode.SignatureMask);
			}
		}

		public IEnumerable<EbicsSecurityCode> AuthenticationSecurityCodes
		{
			get
			{
				return _GetSecurityCodes(EbicsSecurityCode.AuthenticationMask);
			}
		}

		public IEnumerable<EbicsSecurityCode> EncryptionSecurityCodes
		{
			get
			{
				return _GetSecurityCodes(EbicsSecurityCode.EncryptionMask);
			}
		}

		public void Clear()
		{
			_Clear(out m_nEbicsVersionSet, out m_nEbicsSecurityCodeSet);
		}

	/*
	** Internals
	*/
		internal string EbicsVersionsString
		{
			get
			{
			// Joins the converter text of each version with single spaces, in ascending bit order;
			// an empty set gives an empty string rather than null.
			StringBuilder sb = new StringBuilder();

				foreach( EbicsVersion nVersion in EbicsVersions )
				{
				string sVersion = EbicsVersionConverter.ToString(nVersion);

					if( sb.Length > 0 )
						sb.Append(' ');

					sb.Append(sVersion);
				}

				return sb.ToString();
			}

			private set
			{
			// Builds into a local and assigns once, so the whole version set is replaced; null or
			// empty input leaves the set null, which IsSupported reads as no versions.
			int? nEbicsVersionSet = null;

				if( !string.IsNullOrEmpty(value) )
				{
					foreach( string sVersion in value.Split(' ') )
					{
					EbicsVersion nVersion = EbicsVersionConverter.FromString(sVersion);

						_Add(ref nEbicsVersionSet, nVersion);
					}
				}

				m_nEbicsVersionSet = nEbicsVersionSet;
			}
		}

		internal string SignatureSecurityCodesString
		{
			get
			{
				return _GetSecurityCodesString(EbicsSecurityCode.SignatureMask);
			}

			private set
			{
				_SetSecurityCodes(value, EbicsSecurityCode.SignatureMask);
			}
		}

		internal string AuthenticationSecurityCodesString
		{
			get
			{
				return _GetSecurityCodesString(EbicsSecurityCode.AuthenticationMask);
			}

			private set
			{
				_SetSecurityCodes(value, EbicsSecurityCode.AuthenticationMask);
			}
		}

		internal string EncryptionSecurityCodesString
		{
			get
			{
				return _GetSecurityCodesString(EbicsSecurityCode.EncryptionMask);
			}

			private set
			{
				_SetSecurityCodes(value, EbicsSecurityCode.EncryptionMask);
			}
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
			if( xmlDocument == null )
				throw new ArgumentNullException();

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlElement = xmlDocument.CreateElement(m_sTagName, sEbicsNamespace);

			// Children are written in the order Protocol, Authentication, Encryption, Signature,
			// and ParseXml looks them up by the same names.
			EbicsUtil.AppendElement(xmlElement, "Protocol"      , sEbicsNamespace, this.EbicsVersionsString);
			EbicsUtil.AppendElement(xmlElement, "Authentication", sEbicsNamespace, this.AuthenticationSecurityCodesString);
			EbicsUtil.AppendElement(xmlElement, "Encryption"    , sEbicsNamespace, this.EncryptionSecurityCodesString);
			EbicsUtil.AppendElement(xmlElement, "Signature"     , sEbicsNamespace, this.SignatureSecurityCodesString);

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			if( xmlElement == null )
				throw new ArgumentNullException("xmlElement");

			if( xmlElement.LocalName != this.m_sTagName )
				throw new EbicsException("EbicsHPDVersion: Bad XML");

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		// All four texts are read before Clear, so if reading throws, the previous sets are still
		// intact.
		string s1 = EbicsUtil.GetElement(xmlElement, "Protocol"      , sEbicsNamespace, false);
		string s2 = EbicsUtil.GetElement(xmlElement, "Authentication", sEbicsNamespace, false);
		string s3 = EbicsUtil.GetElement(xmlElement, "Encryption"    , sEbicsNamespace, false);
		string s4 = EbicsUtil.GetElement(xmlElement, "Signature"     , sEbicsNamespace, false);

			// The masked setters below each clear only their own group's bits. Without this reset,
			// a code outside all three masks, or a stale version, would survive the parse.
			this.Clear();

			this.EbicsVersionsString             = s1;
			this.AuthenticationSecurityCodesString = s2;
			this.EncryptionSecurityCodesString     = s3;
			this.SignatureSecurityCodesString      = s4;
		}

	/*
	** Private
	*/
		private IEnumerable<EbicsSecurityCode> _GetSecurityCodes( EbicsSecurityCode? nMask = null )
		{
			// Tests each single bit 1 << n for n from 0 to 31; a null mask accepts every bit,
			// otherwise the bit must lie inside the mask. Example: with a mask covering bits 1 and
			// 2 and a set holding bits 0 and 2, only the bit-2 code is yielded.
			for(int nBit = 0; nBit != 32; ++nBit)
			{
			EbicsSecurityCode nSecurityCode = (EbicsSecurityCode)(1 << nBit);

				if( nMask == null || ((nMask.Value & nSecurityCode) == nSecurityCode) )
				{
					if( IsSupported(nSecurityCode) )
						yield return nSecurityCode;
				}
			}
		}

		private string _GetSecurityCodesString( EbicsSecurityCode? nMask = null )
		{
		StringBuilder sb = new StringBuilder();

			foreach( EbicsSecurityCode nSecurityCode in _GetSecurityCodes(nMask) )
			{
			string sSecurityCode = EbicsSecurity.CodeToString(nSecurityCode);

				if( sb.Length > 0 )
					sb.Append(' ');

				sb.Append(sSecurityCode);
			}

			return sb.ToString();
		}

		private void _SetSecurityCodes( string sSecurityCodes, EbicsSecurityCode? nMask = null )
		{
		// Works on a copy, so the field changes only after every token has passed; a token outside
		// the mask throws and leaves the stored set as it was.
		EbicsSecurityCode nEbicsSecurityCodeSet = m_nEbicsSecurityCodeSet;

			// With a mask, only that group's bits are cleared and the other groups survive, so
			// assigning the signature text never touches encryption codes; with no mask the whole
			// set is emptied first.
			if( nMask != null )
				nEbicsSecurityCodeSet &= ~nMask.Value;
			else
				nEbicsSecurityCodeSet = EbicsSecurityCode.None;

			if( !string.IsNullOrEmpty(sSecurityCodes) )
			{
				foreach( string sSecurityCode in sSecurityCodes.Split(' ') )
				{
				EbicsSecurityCode nSecurityCode = EbicsSecurity.CodeFromString(sSecurityCode);

					if( nMask == null || ((nMask.Value & nSecurityCode) == nSecurityCode) )
						_Add(ref nEbicsSecurityCodeSet, nSecurityCode);
					else
						throw new ArgumentException("invalid security code", "sSecurityCodes");
				}
			}

			m_nEbicsSecurityCodeSet = nEbicsSecurityCodeSet;
		}

		private static void _Clear( out int? nEbicsVersionSet, out EbicsSecurityCode nEbicsSecurityCodeSet )
		{
			nEbicsVersionSet      = null;
			nEbicsSecurityCodeSet = EbicsSecurityCode.None;
		}

		private static void _Add( ref int? nEbicsVersionSet, EbicsVersion nVersion )
		{
		int nBit = 1 << (int)nVersion;

			nEbicsVersionSet = ((nEbicsVersionSet ?? 0) | nBit);
		}

		private static void _Add( ref EbicsSecurityCode m_nEbicsSecurityCodeSet, EbicsSecurityCode nSecurityCode )
		{
			m_nEbicsSecurityCodeSet = (m_nEbicsSecurityCodeSet | nSecurityCode);
		}
	}


	/// <summary>
	/// Extension class to add support methods for each Ebics Version.
	/// </summary>
	public static class EbicsHPDVersionExtensions
	{
		/// <summary>
		/// Adds the version, then the security codes the converter reports as supported for it;
		/// those codes join the single shared set, so they count for every version held here.
		/// </summary>
		public static void AddWithFullSecurity( this EbicsHPDVersion aVersion, EbicsVersion nVersion )
		{
			aVersion.Add(nVersion);

			aVersion.Add(EbicsVersionConverter.GetSupportedSecurityCodes(nVersion));
		}

		public static void AddWithDefaultSecurity( this EbicsHPDVersion aVersion, EbicsVersion nVersion, string sCountryCode )
		{
			aVersion.Add(nVersion);

			aVersion.Add(EbicsVersionConverter.GetDefaultSecurityCodes(nVersion, sCountryCode));
		}
	}
}
