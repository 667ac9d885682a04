using System;
using System.Diagnostics;
using System.Xml;

using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// A single parameter in a collection of EbicsParameters.
    /// </summary>
    [DebuggerDisplay("{Name}={Value}")]
    public class EbicsParameter : EbicsElement, IEbicsJsonConverter
    {
        private string m_sName;
        private object m_aValue;
        private EbicsParameters m_vParameters;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public EbicsParameter()
        {
        }

        /// <summary>
        /// Creates an instance with the specified Name and Value.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <param name="aValue">Value of parameter.</param>
        public EbicsParameter(string sName, object aValue)
        {
            if (sName == null)
            {
                throw new ArgumentNullException(nameof(sName));
            }
            if (sName.Length == 0)
            {
                // An empty name is rejected because BuildXml would later refuse a parameter
                // without a name.
                throw new ArgumentException();
            }
            m_sName = sName;
            // The value is stored without the type check in the Value setter.
            m_aValue = aValue;
        }

        /// <summary>
        /// The parent collection of this instance, or null.
        /// </summary>
        public EbicsParameters Parent
        {
            get
            {
                return m_vParameters;
            }
        }

        /// <summary>
        /// The name of the parameter.
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                // The name is trimmed, and no change event is raised when the trimmed name equals
                // the current one.
                string sTrimmed = EbicsUtil.Trim(value);
                if (sTrimmed != m_sName)
                {
                    m_sName = sTrimmed;
                    _OnChanged();
                }
            }
        }

        /// <summary>
        /// The value of the parameter.
        /// Allowed types are String, Int32, Boolean, and DateTime.
        /// </summary>
        public object Value
        {
            get
            {
                return m_aValue;
            }
            set
            {
                if (value != null
                && !(value is string)
                && !(value is int)
                && !(value is bool)
                && !(value is DateTime))
                {
                    throw new ArgumentException("EbicsParameter: Unsupported value type.");
                }
                if (m_aValue != null)
                {
                    // Equals on the boxed value means that assigning an equal value, such as the
                    // same int again, raises no change event.
                    if (!m_aValue.Equals(value))
                    {
                        m_aValue = value;
                        _OnChanged();
                    }
                }
                else if (value != null)
                {
                    m_aValue = value;
                    _OnChanged();
                }
            }
        }

        /// <summary>
        /// Returns the value of the parameter as a string.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                if (m_aValue == null)
                {
                    return string.Empty;
                }
                if (m_aValue is string)
                {
                    return (string)m_aValue;
                }
                if (m_aValue is int)
                {
                    return XmlConvert.ToString((int)m_aValue);
                }
                if (m_aValue is bool)
                {
                    return XmlConvert.ToString((bool)m_aValue);
                }
                if (m_aValue is DateTime)
                {
                    // Dates are always written in UTC round-trip form, so a local DateTime is
                    // converted before it is written.
                    return XmlConvert.ToString((DateTime)m_aValue, XmlDateTimeSerializationMode.Utc);
                }
                // Null is reached only for a value type the Value setter rejects, for example one
                // set through the constructor.
                return null;
            }
        }

        /// <summary>
        /// Returns the value of the parameter as a DateTime.
        /// </summary>
        public DateTime ValueAsDate
        {
            get
            {
                if (m_aValue == null || !(m_aValue is DateTime))
                {
                    return DateTime.MinValue;
                }
                return (DateTime)m_aValue;
            }
        }

        /// <summary>
        /// Returns the type name of the parameter value.
        /// </summary>
        public string ValueType
        {
            get
            {
                // A null value counts as "string", so BuildXml writes an empty Value element
                // without a Type attribute.
                if (m_aValue == null || m_aValue is string)
                {
                    return "string";
                }
                if (m_aValue is int)
                {
                    return "int";
                }
                if (m_aValue is bool)
                {
                    return "boolean";
                }
                if (m_aValue is DateTime)
                {
                    return "dateTime";
                }
                return null;
            }
        }

        /// <summary>
        /// Produces an XmlElement of type "Parameter" that represents the data in this instance.
        /// </summary>
        /// <param name="xmlDocument">The XmlDocument instance used to create the XmlElement.</param>
        /// <param name="nVersion">The EBICS version of the schema to apply.</param>
        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            if (!_Validate())
            {
                throw new InvalidOperationException($"{nameof(EbicsParameter)}.{nameof(BuildXml)}");
            }
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            XmlElement xmlParameter = xmlDocument.CreateElement("Parameter", sEbicsNamespace);

            XmlElement xmlName = xmlDocument.CreateElement("Name", sEbicsNamespace);
            xmlName.InnerText = m_sName;
            xmlParameter.AppendChild(xmlName);

            XmlElement xmlValue = xmlDocument.CreateElement("Value", sEbicsNamespace);
            xmlValue.InnerText = ValueAsString;
            string sValueType = ValueType;
            // The Type attribute is left out for strings, matching ParseXml, which reads a missing
            // Type as string.
            if (sValueType != "string")
            {
                xmlValue.SetAttribute("Type", sValueType);
            }
            xmlParameter.AppendChild(xmlValue);

            return xmlParameter;
        }

        /// <summary>
        /// Updates this instance from the data in the specified XmlElement.
        /// </summary>
        /// <param name="xmlElement">The XmlElement to parse.</param>
        /// <param name="nVersion">The EBICS version of the schema to apply.</param>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            if (xmlElement.LocalName != "Parameter")
            {
                throw new EbicsException($"{nameof(EbicsParameter)}: Bad XML");
            }

            // The fields are cleared first, so a parse that throws leaves the instance empty
            // rather than half old, half new.
            m_sName = null;
            m_aValue = null;

            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            XmlElement xmlName = xmlElement["Name", sEbicsNamespace];
            XmlElement xmlValue = xmlElement["Value", sEbicsNamespace];

            if (xmlName == null || xmlValue == null)
            {
                throw new EbicsException($"{nameof(EbicsParameter)}: Bad XML");
            }

            string sName = xmlName.InnerText.Trim();
            string sValue = xmlValue.InnerText.Trim();

            string sType = xmlValue.GetAttribute("Type");

            if (sName == null || sName == "")
            {
                throw new EbicsException($"{nameof(EbicsParameter)}: Bad XML");
            }

            m_sName = sName;

            switch (sType)
            {
                // GetAttribute returns an empty string when Type is missing, which is read as a
                // string value.
                case "":
                case "string":
                    m_aValue = sValue;
                    break;
                case "int":
                    // Conversion errors from XmlConvert, such as a FormatException for bad text,
                    // are not caught here.
                    m_aValue = XmlConvert.ToInt32(sValue);
                    break;
                case "boolean":
                    m_aValue = XmlConvert.ToBoolean(sValue);
                    break;
                case "dateTime":
                    m_aValue = XmlConvert.ToDateTime(sValue, XmlDateTimeSerializationMode.Utc);
                    break;
                default:
                    throw new NotSupportedException($"{nameof(EbicsParameter)}: Unsupported type!");
            }
        }

        /// <summary>
        /// Only the collection calls this, so that each parameter has at most one parent.
        /// </summary>
        internal void SetParent(EbicsParameters vParameters)
        {
            m_vParameters = vParameters;
        }

        private void _OnChanged()
        {
            if (m_vParameters != null)
            {
                m_vParameters.OnChanged(EventArgs.Empty);
            }
        }

        private bool _Validate()
        {
            return !string.IsNullOrEmpty(m_sName);
        }

        /// <summary>
        /// Populates the JsonObject with the data of the current instance.
        /// </summary>
        /// <param name="jsonObject">JsonObject instance to populate. Can be null.</param>
        /// <returns>The populated JsonObject instance.</returns>
        public JsonObject ToJson(JsonObject jsonObject)
        {
            jsonObject = jsonObject ?? new JsonObject();
            // Parameters with no name or a null value add no property, so the object stays empty.
            if (!string.IsNullOrEmpty(m_sName))
            {
                JsonValue vValue = _ToJsonValue(m_aValue);
                if (vValue != null)
                {
                    jsonObject[m_sName] = vValue;
                }
            }

            return jsonObject;
        }

        /// <summary>
        /// Updates the properties of the instance from the data in the specified JsonObject.
        /// </summary>
        /// <param name="jsonObject">A JsonObject instance.</param>
        public void FromJson(JsonObject jsonObject)
        {
            if (jsonObject == null)
            {
                throw new ArgumentNullException(nameof(jsonObject), $"{nameof(EbicsParameter)}::{nameof(FromJson)}: {nameof(jsonObject)} is null.");
            }
            // A parameter is stored as an object with a single property, for example {"Limit": 5};
            // an empty object clears the instance.
            var vNames = jsonObject.GetOwnPropertyNames();
            int nNamesCount = vNames?.Count ?? 0;
            if (nNamesCount == 0)
            {
                m_sName = null;
                m_aValue = null;
                return;
            }
            else if (nNamesCount == 1)
            {
                m_sName = System.Linq.Enumerable.First(vNames);
                // The JSON value is stored as is, without the type check in the Value setter.
                m_aValue = _FromJsonValue(jsonObject[m_sName]);
                return;
            }
            throw new ArgumentException($"{nameof(EbicsParameter)}::{nameof(FromJson)}: {nameof(jsonObject)} holding more than one value", nameof(jsonObject));
        }

        /// <summary>
        /// Creates a new instance from a JsonObject.
        /// </summary>
        /// <param name="jsonObject">A JsonObject to populate this instance from.</param>
        /// <returns>A new instance.</returns>
        public static EbicsParameter CreateParameter(JsonObject jsonObject)
        {
            EbicsParameter xParameter = new EbicsParameter();
            xParameter.FromJson(jsonObject);
            return xParameter;
        }

        private static JsonValue _ToJsonValue(object aValue)
        {
            if (aValue == null)
            {
                return null;
            }

            JsonValue retval;
            switch (aValue)
            {
                case string sValue:
                    retval = new JsonValue(sValue);
                    break;
                case int iValue:
                    retval = new JsonValue(iValue);
                    break;
                case bool bValue:
                    retval = new JsonValue(bValue);
                    break;
                case DateTime tValue:
                    // Dates are stored as ISO strings, so FromJson reads them back as strings, not
                    // as DateTime.
                    retval = new JsonValue(JsonDate.ToISOString(tValue));
                    break;
                default:
                    throw new ArgumentException("Unsupported value type.", nameof(aValue));
            }

            return retval;
        }
        private static object _FromJsonValue(JsonValue jsonValue)
        {
            return jsonValue.Value;
        }
    }
}
