using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galvira.Json
{

	/// <summary>
	/// A JSON value: null, undefined, boolean, number (double), string, object (JsonObject, a
	/// member dictionary) or array (JsonArray, an element list). ToString gives the JSON text;
	/// members holding undefined are left out of it, as JavaScript's JSON.stringify does.
	/// </summary>
	public class JsonValue
	{
		public static readonly JsonValue Null = new JsonValue(JsonType.Null, null);
		public static readonly JsonValue Undefined = new JsonValue(JsonType.Undefined, null);

		protected internal JsonValue(JsonType nJsonType)
			: this(nJsonType, _DefaultValue(nJsonType))
		{
		}

		protected internal JsonValue(JsonType nJsonType, object aValue)
		{
			m_nJsonType = nJsonType;
			m_aValue = aValue;
		}

		public JsonValue(string sValue)
			: this(sValue != null ? JsonType.String : JsonType.Null, sValue)
		{
		}

		public JsonValue(double nValue)
			: this(JsonType.Number, nValue)
		{
		}

		public JsonValue(int nValue)
			: this(JsonType.Number, (double)nValue)
		{
		}

		public JsonValue(bool fValue)
			: this(JsonType.Boolean, fValue)
		{
		}

		// Properties.

		public JsonType JsonType
		{
			get { return m_nJsonType; }
		}

		public object Value
		{
			get { return m_aValue; }
		}

		public string ValueAsString
		{
			get
			{
				switch (m_nJsonType) {
					case JsonType.String:
						return (string)m_aValue;
					case JsonType.Number:
						return ((double)m_aValue).ToString("R", CultureInfo.InvariantCulture);
					case JsonType.Boolean:
						return (bool)m_aValue ? "true" : "false";
					case JsonType.Object:
					case JsonType.Array:
						return ToString();
				}
				return null;
			}
		}

		/// <summary>
		/// NaN where the value is no number and no string holding one.
		/// </summary>
		public double ValueAsNumber
		{
			get
			{
				switch (m_nJsonType) {
					case JsonType.Number:
						return (double)m_aValue;
					case JsonType.Boolean:
						return (bool)m_aValue ? 1 : 0;
					case JsonType.String:
						double nValue;
						if (double.TryParse((string)m_aValue, NumberStyles.Float, CultureInfo.InvariantCulture, out nValue)) {
							return nValue;
						}
						break;
					case JsonType.Null:
						return 0;
				}
				return double.NaN;
			}
		}

		public bool ValueAsBoolean
		{
			get
			{
				switch (m_nJsonType) {
					case JsonType.Boolean:
						return (bool)m_aValue;
					case JsonType.Number:
						double nValue = (double)m_aValue;
						return nValue != 0 && !double.IsNaN(nValue);
					case JsonType.String:
						string sValue = (string)m_aValue;
						return !string.IsNullOrEmpty(sValue) && !string.Equals(sValue, "false", StringComparison.OrdinalIgnoreCase);
					case JsonType.Object:
					case JsonType.Array:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// A member of an object; null where there is none. A name with dots that is no member
		/// itself is read as a path through nested objects: "data.contracts".
		/// </summary>
		public JsonValue this[string sName]
		{
			get
			{
				JsonValue aValue;
				if (_GetMembers().TryGetValue(sName, out aValue)) {
					return aValue;
				}
				int nDot = sName.IndexOf('.');
				if (nDot > 0 && _GetMembers().TryGetValue(sName.Substring(0, nDot), out aValue)
					&& aValue != null && aValue.m_nJsonType == JsonType.Object) {
					return aValue[sName.Substring(nDot + 1)];
				}
				return null;
			}
			set { _GetMembers()[sName] = value; }
		}

		/// <summary>
		/// An element of an array.
		/// </summary>
		public JsonValue this[int nIndex]
		{
			get { return _GetElements()[nIndex]; }
			set { _GetElements()[nIndex] = value; }
		}

		// Parsing and writing.

		public static JsonValue Parse(string sJson)
		{
			if (sJson == null) {
				throw new ArgumentNullException(nameof(sJson));
			}
			return new JsonParser(sJson).ParseValue();
		}

		public static JsonValue Parse(byte[] vbJson)
		{
			if (vbJson == null) {
				throw new ArgumentNullException(nameof(vbJson));
			}
			return new JsonParser(vbJson).ParseValue();
		}

		public static JsonValue Load(Stream aStream)
		{
			if (aStream == null) {
				throw new ArgumentNullException(nameof(aStream));
			}
			return Load(new StreamReader(aStream, Encoding.UTF8));
		}

		public static JsonValue Load(TextReader aReader)
		{
			if (aReader == null) {
				throw new ArgumentNullException(nameof(aReader));
			}
			return Parse(aReader.ReadToEnd());
		}

		public void Save(Stream aStream)
		{
			if (aStream == null) {
				throw new ArgumentNullException(nameof(aStream));
			}
			byte[] vbJson = ToByteArray();
			aStream.Write(vbJson, 0, vbJson.Length);
		}

		public void Save(TextWriter aWriter)
		{
			if (aWriter == null) {
				throw new ArgumentNullException(nameof(aWriter));
			}
			aWriter.Write(ToString());
		}

		/// <summary>
		/// The JSON text in UTF-8, without byte order mark.
		/// </summary>
		public byte[] ToByteArray()
		{
			return new UTF8Encoding(false).GetBytes(ToString());
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			_Write(sb, this);
			return sb.ToString();
		}

		/// <summary>
		/// A deep copy; objects and arrays come back as plain JsonObject and JsonArray.
		/// </summary>
		public JsonValue Clone()
		{
			switch (m_nJsonType) {
				case JsonType.Object:
					var jsObject = new JsonObject();
					foreach (KeyValuePair<string, JsonValue> aMember in _GetMembers()) {
						jsObject[aMember.Key] = aMember.Value?.Clone();
					}
					return jsObject;
				case JsonType.Array:
					var jsArray = new JsonArray();
					foreach (JsonValue aElement in _GetElements()) {
						jsArray.Add(aElement?.Clone());
					}
					return jsArray;
				case JsonType.Null:
				case JsonType.Undefined:
					return this;
			}
			return new JsonValue(m_nJsonType, m_aValue);
		}

		// Conversions.

		public static implicit operator JsonValue(string sValue)
		{
			return new JsonValue(sValue);
		}

		public static implicit operator JsonValue(double nValue)
		{
			return new JsonValue(nValue);
		}

		public static implicit operator JsonValue(int nValue)
		{
			return new JsonValue(nValue);
		}

		public static implicit operator JsonValue(long nValue)
		{
			return new JsonValue((double)nValue);
		}

		public static implicit operator JsonValue(decimal nValue)
		{
			return new JsonValue((double)nValue);
		}

		public static implicit operator JsonValue(bool fValue)
		{
			return new JsonValue(fValue);
		}

		public static explicit operator string(JsonValue aValue)
		{
			return aValue?.ValueAsString;
		}

		public static explicit operator double(JsonValue aValue)
		{
			return aValue != null ? aValue.ValueAsNumber : double.NaN;
		}

		public static explicit operator decimal(JsonValue aValue)
		{
			return (decimal)(double)aValue;
		}

		public static explicit operator int(JsonValue aValue)
		{
			return (int)(double)aValue;
		}

		public static explicit operator long(JsonValue aValue)
		{
			return (long)(double)aValue;
		}

		public static explicit operator bool(JsonValue aValue)
		{
			return aValue != null && aValue.ValueAsBoolean;
		}

		// Private members.

		private IDictionary<string, JsonValue> _GetMembers()
		{
			if (m_nJsonType != JsonType.Object) {
				throw new JsonTypeException();
			}
			return (IDictionary<string, JsonValue>)m_aValue;
		}

		private IList<JsonValue> _GetElements()
		{
			if (m_nJsonType != JsonType.Array) {
				throw new JsonTypeException();
			}
			return (IList<JsonValue>)m_aValue;
		}

		private static object _DefaultValue(JsonType nJsonType)
		{
			switch (nJsonType) {
				case JsonType.Object:
					return new Dictionary<string, JsonValue>();
				case JsonType.Array:
					return new List<JsonValue>();
			}
			return null;
		}

		private static void _Write(StringBuilder sb, JsonValue aValue)
		{
			if (aValue == null) {
				sb.Append("null");
				return;
			}
			switch (aValue.m_nJsonType) {
				case JsonType.Boolean:
					sb.Append((bool)aValue.m_aValue ? "true" : "false");
					break;
				case JsonType.Number:
					double nValue = (double)aValue.m_aValue;
					// JSON has no NaN or Infinity; JavaScript writes them as null.
					if (double.IsNaN(nValue) || double.IsInfinity(nValue)) {
						sb.Append("null");
					} else {
						sb.Append(nValue.ToString("R", CultureInfo.InvariantCulture));
					}
					break;
				case JsonType.String:
					_WriteString(sb, (string)aValue.m_aValue);
					break;
				case JsonType.Object:
					sb.Append('{');
					bool fFirst = true;
					foreach (KeyValuePair<string, JsonValue> aMember in aValue._GetMembers()) {
						if (aMember.Value != null && aMember.Value.m_nJsonType == JsonType.Undefined) {
							continue;
						}
						if (!fFirst) {
							sb.Append(',');
						}
						fFirst = false;
						_WriteString(sb, aMember.Key);
						sb.Append(':');
						_Write(sb, aMember.Value);
					}
					sb.Append('}');
					break;
				case JsonType.Array:
					sb.Append('[');
					IList<JsonValue> vaElements = aValue._GetElements();
					for (int i = 0; i < vaElements.Count; i++) {
						if (i > 0) {
							sb.Append(',');
						}
						_Write(sb, vaElements[i]);
					}
					sb.Append(']');
					break;
				default:
					sb.Append("null");
					break;
			}
		}

		private static void _WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') {
							sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						} else {
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}

		private JsonType m_nJsonType;
		private object m_aValue;
	}

} // Galvira.Json
