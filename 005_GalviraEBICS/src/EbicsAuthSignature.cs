using System;
using System.Xml;
using Galvira.Crypto;

namespace Galvira.EBICS
{
    // https://files.developer-europe.com/dokumente/Standards_EBICS/2019-01-15-EBICS_V3.0_ProtocolSpecification_V23_final.pdf - page 111

    /// <summary>
    /// <p>An XML signature provided by authentication enables clear identification of a <b>transaction</b>'s sender.</p>
    /// </summary>
    public class EbicsAuthSignature : EbicsElement
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nAuthSecurityCode">The authentication security code to use.</param>
        public EbicsAuthSignature(EbicsSecurityCode nAuthSecurityCode)
        {
            // The security code fixes both the digest algorithm and the signature algorithm URI
            // used for building, signing and checking.
            m_aAuthSecurity = new EbicsSecurity(nAuthSecurityCode);
        }

        /// <summary>
        /// Creates XML signature value for given XML authentication signature element and signature operations object.
        /// </summary>
        /// <param name="xmlAuthSignature">XML <code>AuthSignature</code> element provided by authentication.</param>
        /// <param name="aAuthSignOperation">Security operations object for authentication signature.</param>
        public void AddAuthSignatureValue(XmlElement xmlAuthSignature, IEbicsSecurityOperations aAuthSignOperation)
        {
            // Both arguments are required; the exception names neither.
            if (xmlAuthSignature == null || aAuthSignOperation == null)
            {
                throw new ArgumentNullException();
            }

            // Signing needs an already built SignedInfo, so BuildXml must have run first.
            XmlElement xmlSignedInfo = xmlAuthSignature["SignedInfo", DSIGNAMESPACE];
            if (xmlSignedInfo == null)
            {
                throw new InvalidOperationException();
            }
            XmlElement xmlSignatureValue = xmlAuthSignature["SignatureValue", DSIGNAMESPACE];
            // A present SignatureValue means the element is already signed; signing twice would
            // append a second value, so this is refused.
            if (xmlSignatureValue != null)
            {
                throw new InvalidOperationException();
            }

            // Generate XML signature value.
            EbicsDataBuffer dbDigest =
                EbicsCanonicalizer.CanonicalXml(xmlSignedInfo).ComputeDigest(CryDigestFactory.Create(m_aAuthSecurity.GetDigestAlgorithm()));
            // The canonical SignedInfo is hashed here and only the hash is passed on, so the
            // operations object signs a precomputed digest.
            EbicsDataBuffer dbSignature = new EbicsDataBuffer(aAuthSignOperation.SignHash(dbDigest.ToArray()));

            // Append new SignatureValue element to AuthSignature element.
            xmlSignatureValue = xmlAuthSignature.OwnerDocument.CreateElement("ds:SignatureValue", DSIGNAMESPACE);
            // The signature bytes are stored Base64 encoded, the same form
            // VerifyAuthSignatureValue decodes.
            xmlSignatureValue.InnerText = dbSignature.ToBase64();
            xmlAuthSignature.AppendChild(xmlSignatureValue);
        }

        /// <summary>
        /// Verifies XML signature value for given XML authentication signature element and public key.
        /// </summary>
        /// <param name="xmlAuthSignature">XML <code>AuthSignature</code> element provided by authentication.</param>
        /// <param name="aPubKey">Public key to verify signature with.</param>
        /// <returns><code>true</code> if signature is valid, <code>false</code> otherwise.</returns>
        public bool VerifyAuthSignatureValue(XmlElement xmlAuthSignature, EbicsPubKeyInfo aPubKey)
        {
            if (xmlAuthSignature == null)
            {
                throw new ArgumentNullException(nameof(xmlAuthSignature));
            }
            if (aPubKey == null)
            {
                throw new ArgumentNullException(nameof(aPubKey));
            }

            // Only SignedInfo and SignatureValue matter here; the reference digest is checked
            // separately by ParseXml.
            var (_, xmlSignedInfo, xmlSignatureValue) = _ValidateAuthSignatureXml(xmlAuthSignature);

            // Get digest-value to verify.
            EbicsDataBuffer dbDigest =
                EbicsCanonicalizer.CanonicalXml(xmlSignedInfo).ComputeDigest(CryDigestFactory.Create(m_aAuthSecurity.GetDigestAlgorithm()));
            // The text is read as Base64, the inverse of the encoding written in
            // AddAuthSignatureValue.
            EbicsDataBuffer dbSignature = new EbicsDataBuffer(xmlSignatureValue.InnerText);

            // Verify signature value.
            return aPubKey.Verify(dbSignature.ToArray(), dbDigest.ToArray());
        }

        /// <summary>
        /// Creates an authenticate XML element. Overridden in deriving classes.
        /// </summary>
        /// <param name="xmlDocument">XML document to create element for.</param>
        /// <param name="nVersion">EBICS version to use.</param>
        /// <returns>Authenticate XML element.</returns>
        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            // The AuthSignature element itself lives in the EBICS namespace of the version; its
            // children use the XML signature namespace.
            string strNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // Compute digest.
            EbicsDataBuffer digestValue = _ComputeDigestValue(xmlDocument);

            // Create and append child nodes.
            XmlElement xmlAuthSignature = xmlDocument.CreateElement("AuthSignature", strNamespace);
            // Child order follows the XML signature layout: CanonicalizationMethod,
            // SignatureMethod, then Reference.
            XmlElement xmlSignedInfo = xmlDocument.CreateElement("ds:SignedInfo", DSIGNAMESPACE);
            xmlAuthSignature.AppendChild(xmlSignedInfo);
            XmlElement xmlCanonicalizationMethod = xmlDocument.CreateElement("ds:CanonicalizationMethod", DSIGNAMESPACE);
            xmlCanonicalizationMethod.SetAttribute("Algorithm", CANONICALIZATIONMETHOD);
            xmlSignedInfo.AppendChild(xmlCanonicalizationMethod);
            XmlElement xmlSignatureMethod = xmlDocument.CreateElement("ds:SignatureMethod", DSIGNAMESPACE);
            xmlSignatureMethod.SetAttribute("Algorithm", m_aAuthSecurity.GetSignatureAlgorithmUri());
            xmlSignedInfo.AppendChild(xmlSignatureMethod);
            XmlElement xmlReference = xmlDocument.CreateElement("ds:Reference", DSIGNAMESPACE);
            // The reference selects every element marked authenticate="true", the same nodes
            // hashed for the digest value.
            xmlReference.SetAttribute("URI", "#xpointer(" + REFERENCEPATH + ")");
            xmlSignedInfo.AppendChild(xmlReference);
            XmlElement xmlTransforms = xmlDocument.CreateElement("ds:Transforms", DSIGNAMESPACE);
            xmlReference.AppendChild(xmlTransforms);
            XmlElement xmlTransform = xmlDocument.CreateElement("ds:Transform", DSIGNAMESPACE);
            xmlTransform.SetAttribute("Algorithm", CANONICALIZATIONMETHOD);
            xmlTransforms.AppendChild(xmlTransform);
            XmlElement xmlDigestMethod = xmlDocument.CreateElement("ds:DigestMethod", DSIGNAMESPACE);
            xmlDigestMethod.SetAttribute("Algorithm", m_aAuthSecurity.GetDigestAlgorithmUri());
            xmlReference.AppendChild(xmlDigestMethod);
            XmlElement xmlDigestValue = xmlDocument.CreateElement("ds:DigestValue", DSIGNAMESPACE);
            // The digest is taken over the whole document as it stands, so the marked elements
            // must be complete before this is built.
            xmlDigestValue.InnerText = digestValue.ToBase64();
            xmlReference.AppendChild(xmlDigestValue);

            // NOTE: EBICS requires no KeyInfo element.
            // NOTE: EBICS requires no Id attribute on AuthSignature element.

            return xmlAuthSignature;
        }

        /// <summary>
        /// Parses an authenticate XML element. Overridden in deriving classes.
        /// </summary>
        /// <param name="xmlElement">Authenticate XML element.</param>
        /// <param name="nVersion">EBICS version to use.</param>
        /// <exception cref="EbicsException">Invalid XML passed in.</exception>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            // Unlike the other methods, a null element is not checked here and fails on the
            // property access.
            if (xmlElement.LocalName != "AuthSignature")
            {
                throw new EbicsException("EbicsAuthSignature: Bad XML");
            }

            // Verify XML structure and extract elements.
            var (xmlDigestValue, _, _) = _ValidateAuthSignatureXml(xmlElement);

            // Get encoded digest-value element to test for equality.
            EbicsDataBuffer digestValue = new EbicsDataBuffer(xmlDigestValue.InnerText);

            // Test computed digest-value for equality.
            if (!_ComputeDigestValue(xmlElement.OwnerDocument).Compare(digestValue))
            {
                // A mismatch means the marked content changed after the digest was written.
                throw new EbicsTechnicalException("061001", "DigestValue does not match.");
            }
        }

        /// <summary>
        /// All elements with authenticate="true" are canonicalized in document order and hashed as
        /// one concatenated stream.
        /// </summary>
        private EbicsDataBuffer _ComputeDigestValue(XmlDocument xmlDocument)
        {
            return EbicsCanonicalizer.CanonicalXml(xmlDocument.SelectNodes(REFERENCEPATH)).
                ComputeDigest(CryDigestFactory.Create(m_aAuthSecurity.GetDigestAlgorithm()));
        }

        /// <summary>
        /// Returns the three elements the callers need, after checking that the structure and the
        /// expected digest algorithm are present.
        /// </summary>
        private (XmlElement xmlDigestValue, XmlElement xmlSignedInfo, XmlElement xmlSignatureValue)
            _ValidateAuthSignatureXml(XmlElement xmlAuthSignature)
        {
            XmlElement xmlSignedInfo = xmlAuthSignature["SignedInfo", DSIGNAMESPACE];
            if (xmlSignedInfo == null)
            {
                throw new EbicsException("Required <SignedInfo> element missing.");
            }
            XmlElement xmlReference = xmlSignedInfo["Reference", DSIGNAMESPACE];
            if (xmlReference == null)
            {
                throw new EbicsException("Required <Reference> element missing.");
            }
            XmlElement xmlDigestMethod = xmlReference["DigestMethod", DSIGNAMESPACE];
            if (xmlDigestMethod == null)
            {
                throw new EbicsException("Required <DigestMethod> element missing.");
            }
            string strDigestMethodAlgorithm = xmlDigestMethod.GetAttribute("Algorithm");
            if (string.IsNullOrEmpty(strDigestMethodAlgorithm))
            {
                throw new EbicsException("Required <DigestMethod> Algorithm attribute missing.");
            }
            // The algorithm must equal the one of this instance's security code; another algorithm
            // would give a different digest, so it is rejected.
            if (strDigestMethodAlgorithm != m_aAuthSecurity.GetDigestAlgorithmUri())
            {
                throw new EbicsException("Unexpected <DigestMethod> Algorithm attribute value.");
            }
            XmlElement xmlDigestValue = xmlReference["DigestValue", DSIGNAMESPACE];
            if (xmlDigestValue == null)
            {
                throw new EbicsException("Required <DigestValue> element missing.");
            }
            XmlElement xmlSignatureValue = xmlAuthSignature["SignatureValue", DSIGNAMESPACE];
            if (xmlSignatureValue == null)
            {
                throw new EbicsException("Required <SignatureValue> element missing.");
            }

            return (xmlDigestValue, xmlSignedInfo, xmlSignatureValue);
        }

        /// <summary>
        /// Matches the authenticate attribute anywhere in the document, not only below the
        /// AuthSignature element.
        /// </summary>
        private const string REFERENCEPATH = "//*[@authenticate='true']";
        private const string DSIGNAMESPACE = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// Inclusive canonical XML without comments; EbicsCanonicalizer produces a simplified form
        /// of it.
        /// </summary>
        private const string CANONICALIZATIONMETHOD = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

        EbicsSecurity m_aAuthSecurity;
    }
}
