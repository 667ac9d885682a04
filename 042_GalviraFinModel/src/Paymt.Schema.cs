/*
 * Loads from XML a named list of field specifications that describes a payment or statement
 * layout, and offers those fields by enumeration or by tag lookup. PaymtSchema.ReadXml reads the
 * schema type and name, then hands each Field element to PaymtSchemaField.ReadXml. That method
 * fills the public fields from the element's attributes and child elements. Names and labels
 * written as "@key" are resolved through Txt by ResolveText, and PaymtSchemaField.Trim normalizes
 * entered data according to the field's trim mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Galvira.Sepa;

namespace Galvira.FinModel {
	/// <summary>
	/// Data structure describing payment and statement formats.
	/// </summary>
	public class PaymtSchema : IEnumerable<PaymtSchemaField> {
		private string m_sSchemaName;
		private PaymtSchemaType m_nSchemaType;
		/// <summary>
		/// Assigned only when the schema type is PaymtScheme, derived from the schema name;
		/// otherwise it keeps the enum default.
		/// </summary>
		private PaymtSchemeType m_nSchemeType;

		private List<PaymtSchemaField> m_vFields;

		/// <summary>
		/// Internal, so only this assembly can create instances, and they are filled only by
		/// ReadXml.
		/// </summary>
		internal PaymtSchema () {
			m_vFields = new List<PaymtSchemaField> ();
		}

		public string SchemaName { get { return m_sSchemaName; } }

		public PaymtSchemaType SchemaType { get { return m_nSchemaType; } }

		public PaymtSchemeType SchemeType { get { return m_nSchemeType; } }

		/// <summary>
		/// Linear, case-sensitive search by Tag; with duplicate tags the first wins, and null means
		/// no field has the tag.
		/// </summary>
		public PaymtSchemaField GetField (string sTag) {
			foreach (PaymtSchemaField aField in m_vFields) {
				if (aField.Tag == sTag) {
					return aField; 
				}
			}
			return null;
		}

		/// <summary>
		/// The Type attribute is read before ReadStartElement, while the reader still stands on the
		/// PaymtSchema element.
		/// </summary>
		internal void ReadXml (XmlReader aXmlReader) {
			string sType = aXmlReader.GetAttribute ("Type");
			aXmlReader.ReadStartElement ("PaymtSchema");
			// SchemaName must be the first child, since the scheme type is derived from it below.
			m_sSchemaName = aXmlReader.ReadElementString ("SchemaName");
			// A missing Type attribute counts as PaymtScheme; any other unknown value throws.
			switch (sType) {
				case "StmtEntry":
					m_nSchemaType = PaymtSchemaType.StmtEntry;
					break;
				case "Object":
					m_nSchemaType = PaymtSchemaType.Object;
					break;
				case "PaymtScheme":
				case null:
					m_nSchemaType = PaymtSchemaType.PaymtScheme;
					m_nSchemeType = PaymtSchemeTypeExtensions.FromSchemeName (m_sSchemaName);
					break;
				default:
					throw new ApplicationException ("Unknown schema type " + sType + " in XML.");
			}
			aXmlReader.ReadStartElement ("Fields");
			// Each PaymtSchemaField.ReadXml consumes its whole element, which moves the reader on
			// to the next sibling for this test.
			while (aXmlReader.IsStartElement ("Field")) {
				PaymtSchemaField aField = new PaymtSchemaField ();
				aField.ReadXml (aXmlReader);
				m_vFields.Add (aField);
			}
			// The first call closes Fields, the second PaymtSchema.
			aXmlReader.ReadEndElement ();
			aXmlReader.ReadEndElement ();
		}

		/// <summary>
		/// Text beginning with "@" is a Txt key, and the looked-up text is cut at its first '|', so
		/// a resource reading "A|B" yields "A". Other text, null and empty pass through unchanged.
		/// </summary>
		internal static string ResolveText (string sText) {
			if (!string.IsNullOrEmpty (sText) && sText.StartsWith ("@")) {
				sText = Txt.Get (sText.Substring (1));
				int nTerminator = sText.IndexOf ('|');
				if (nTerminator >= 0) {
					sText = sText.Substring (0, nTerminator);
				}
			}
			return sText;
		}

		IEnumerator<PaymtSchemaField> IEnumerable<PaymtSchemaField>.GetEnumerator () {
			return m_vFields.GetEnumerator ();
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator () {
			return m_vFields.GetEnumerator ();
		}
	} // PaymtSchema
	
	/// <summary>
	/// The specification for one viewable or editable field on Paymt Entry screen.
	/// </summary>
	public class PaymtSchemaField {
		/// <summary>
		/// Public fields keep their type defaults for anything the XML leaves out; FieldType only
		/// changes when a Type attribute is present.
		/// </summary>
		public PaymtSchemaFieldType FieldType;
		public bool NextColumn;

		public string Tag;
		public string Name;
		public string Label;
		public bool Mandatory;
		public int MinLength;
		public int MaxLength;
		public string Charset;
		public PaymtSchemaFieldCase Case;
		public int MultilineHeight;
		public PaymtSchemaFieldTrim FieldTrim;

		public bool ReadOnly;
		public bool Advanced;		// field is only shown in advanced mode

		public bool IsSubHeader { get { return FieldType == PaymtSchemaFieldType.SubHeader; } }

		public bool IsText { get { return FieldType == PaymtSchemaFieldType.Text; } }

		/// <summary>
		/// Read-only fields return the data untouched. Otherwise the trim mode picks IBAN capture,
		/// BIC capture, squeezing or Model.Trim; Model.Trim also covers NonZero, since that mode
		/// has no case of its own.
		/// </summary>
		public string Trim (string sData) {
			if (ReadOnly) {
				return sData;
			} else {
				switch (FieldTrim) {
					case PaymtSchemaFieldTrim.IBAN:
						return SepaIBAN.Capture (sData);
					case PaymtSchemaFieldTrim.BIC:
						return SepaBIC.Capture (sData);
					case PaymtSchemaFieldTrim.Squeeze:
						return Model.Squeeze (sData);
					default:
						return Model.Trim (sData);
				}
			}
		}

		/// <summary>
		/// Type and NextColumn are attributes and must be read before ReadStartElement moves past
		/// the start tag; a missing or empty attribute keeps the current value. Each child element
		/// is then read as text by local name, with booleans and numbers parsed through XmlConvert,
		/// and an unknown child name throws.
		/// </summary>
		public void ReadXml (XmlReader aXmlReader) {
			string sType = aXmlReader.GetAttribute ("Type");
			if (!string.IsNullOrEmpty (sType)) {
				FieldType = _ParseType (sType);
			}
			string sNextColumn = aXmlReader.GetAttribute ("NextColumn");
			if (!string.IsNullOrEmpty (sNextColumn)) {
				NextColumn = XmlConvert.ToBoolean (sNextColumn);
			}

			aXmlReader.ReadStartElement ("Field");
			while (aXmlReader.IsStartElement ()) {
				string sElementName = aXmlReader.LocalName;
				string sElementValue = aXmlReader.ReadElementString ();
				switch (sElementName) {
					case "Tag":
						Tag = sElementValue;
						break;
					case "Name":
						Name = PaymtSchema.ResolveText (sElementValue);
						break;
					case "Label":
						Label = PaymtSchema.ResolveText (sElementValue);
						break;
					case "Mandatory":
						Mandatory = XmlConvert.ToBoolean (sElementValue);
						break;
					case "MinLength":
						MinLength = XmlConvert.ToInt32 (sElementValue);
						break;
					case "MaxLength":
						MaxLength = XmlConvert.ToInt32 (sElementValue);
						break;
					case "Charset":
						Charset = sElementValue;
						break;
					case "Case":
						Case = _ParseCase (sElementValue);
						break;
					case "MultilineHeight":
						MultilineHeight = XmlConvert.ToInt32 (sElementValue);
						break;
					case "Trim":
						FieldTrim = _ParseTrim (sElementValue);
						break;
					case "ReadOnly":
						ReadOnly = XmlConvert.ToBoolean (sElementValue);
						break;
					case "Advanced":
						Advanced = XmlConvert.ToBoolean (sElementValue);
						break;
					default:
						throw new Exception ("Unknown attribute " + sElementName);
				}
			}

			aXmlReader.ReadEndElement ();
		}

		/// <summary>
		/// An unknown type falls back to Component, the same result as an explicit "Component".
		/// </summary>
		private static PaymtSchemaFieldType _ParseType (string sType) {
			PaymtSchemaFieldType nType;
			switch (sType) {
				case "Component":
					nType = PaymtSchemaFieldType.Component;
					break;
				case "SubHeader":
					nType = PaymtSchemaFieldType.SubHeader;
					break;
				case "Text":
					nType = PaymtSchemaFieldType.Text;
					break;
				default:
					nType = PaymtSchemaFieldType.Component;
					break;
			}
			return nType;
		}

		/// <summary>
		/// Unrecognized values fall back to Normal.
		/// </summary>
		private static PaymtSchemaFieldCase _ParseCase (string sCase) {
			switch (sCase) {
				case "Normal":
					return PaymtSchemaFieldCase.Normal;
				case "UpperCase":
					return PaymtSchemaFieldCase.UpperCase;
				case "LowerCase":
					return PaymtSchemaFieldCase.LowerCase;
				case "TitleCase":
					return PaymtSchemaFieldCase.TitleCase;
				case "SentenceCase":
					return PaymtSchemaFieldCase.SentenceCase;
				case "Monospace":
					return PaymtSchemaFieldCase.Monospace;
				default:
					return PaymtSchemaFieldCase.Normal;
			}
		}

		/// <summary>
		/// Unrecognized values, like "Normal" itself, give Normal trimming.
		/// </summary>
		private static PaymtSchemaFieldTrim _ParseTrim (string sTrim) {
			switch (sTrim) {
				case "Normal":
					return PaymtSchemaFieldTrim.Normal;
				case "Squeeze":
					return PaymtSchemaFieldTrim.Squeeze;
				case "IBAN":
					return PaymtSchemaFieldTrim.IBAN;
				case "BIC":
					return PaymtSchemaFieldTrim.BIC;
				case "NonZero":
					return PaymtSchemaFieldTrim.NonZero;
				default:
					return PaymtSchemaFieldTrim.Normal;
			}
		}
	} // PaymtSchemaField

} // Galvira.FinModel
