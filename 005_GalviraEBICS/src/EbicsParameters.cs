using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// A collection of EbicsParameter objects.
    /// </summary>
    public class EbicsParameters : IList
    {
        private List<EbicsParameter> m_vParameters = new List<EbicsParameter>();

        internal event EventHandler Changed;

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        public EbicsParameter this[int nIndex]
        {
            get
            {
                // Explicit range checks give ArgumentOutOfRangeException before the list is
                // touched.
                if (nIndex < 0 || nIndex >= m_vParameters.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return m_vParameters[nIndex];
            }
            set
            {
                if (nIndex < 0 || nIndex >= m_vParameters.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // A parameter may belong to only one collection, so one that already has a parent
                // is refused.
                if (value.Parent != null)
                {
                    throw new ArgumentException();
                }
                // The parameter being replaced is detached first, so it can be added to another
                // collection again.
                m_vParameters[nIndex].SetParent(null);
                value.SetParent(this);
                m_vParameters[nIndex] = value;

                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets an EbicsParameter by Name.
        /// </summary>
        public object this[string sName]
        {
            get
            {
                EbicsParameter aParam = Find(sName);
                if (aParam == null)
                {
                    return null;
                }
                return aParam.Value;
            }
            set
            {
                EbicsParameter aParam = Find(sName);
                if (aParam == null)
                {
                    // Setting a missing name to null does nothing; assigning a value creates and
                    // appends a new parameter.
                    if (value != null)
                    {
                        aParam = new EbicsParameter();
                        aParam.Name = sName;
                        aParam.Value = value;
                        aParam.SetParent(this);
                        m_vParameters.Add(aParam);

                        OnChanged(EventArgs.Empty);
                    }
                }
                else
                {
                    if (value != null)
                    {
                        aParam.Value = value;
                    }
                    else
                    {
                        // Assigning null to an existing name removes that parameter.
                        Remove(aParam);
                    }
                }
            }
        }

        /// <summary>
        /// Finds and returns an EbicsParameter by name.
        /// </summary>
        /// <param name="sName">A parameter name. Must not be null.</param>
        /// <returns>An EbicsParameter or null.</returns>
        public EbicsParameter Find(string sName)
        {
            foreach (EbicsParameter aParam in m_vParameters)
            {
                // The first match wins; names are compared exactly, case included.
                if (aParam.Name == sName)
                {
                    return aParam;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an EbicsParameter to the collection.
        /// </summary>
        /// <param name="aParameter">The EbicsParameter instance to add.</param>
        /// <returns>The index of the added EbicsParameter.</returns>
        public int Add(EbicsParameter aParameter)
        {
            if (aParameter == null)
            {
                throw new ArgumentNullException();
            }
            if (aParameter.Parent != null)
            {
                throw new ArgumentException();
            }

            int nIndex = m_vParameters.Count;

            m_vParameters.Add(aParameter);
            // The parent is set after adding, so the collection already holds the item when
            // Changed fires.
            aParameter.SetParent(this);

            OnChanged(EventArgs.Empty);

            return nIndex;
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            // One Changed event is raised for the whole clear, and none at all if the collection
            // was already empty.
            if (m_vParameters.Count > 0)
            {
                while (m_vParameters.Count > 0)
                {
                    int nIndex = m_vParameters.Count - 1;
                    m_vParameters[nIndex].SetParent(null);
                    m_vParameters.RemoveAt(nIndex);
                }

                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes an EbicsParameter identified by name from the collection.
        /// </summary>
        /// <param name="sName">Name of parameter to remove.</param>
        public void Remove(string sName)
        {
            EbicsParameter aParam = Find(sName);
            if (aParam != null)
            {
                Remove(aParam);
            }
        }

        /// <summary>
        /// Removes the specified EbicsParameter from this collection.
        /// </summary>
        /// <param name="aParameter">The EbicsParameter to remove.</param>
        public void Remove(EbicsParameter aParameter)
        {
            // A parameter that is not in the list is still detached from its parent and still
            // raises Changed.
            m_vParameters.Remove(aParameter);
            aParameter.SetParent(null);

            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Removes the EbicsParameter at the specified index.
        /// </summary>
        /// <param name="nIndex">A valid index.</param>
        public void RemoveAt(int nIndex)
        {
            m_vParameters[nIndex].SetParent(null);
            m_vParameters.RemoveAt(nIndex);

            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The number of parameters in this collection.
        /// </summary>
        public int Count
        {
            get { return m_vParameters.Count; }
        }

        /// <summary>
        /// Returns an IEnumerator of <cref>EbicsParameter</cref>.
        /// </summary>
        /// <returns>An IEnumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return m_vParameters.GetEnumerator();
        }

        /// <summary>
        /// Populates XmlElements named "Parameter" and appends them to the specified parent.
        /// </summary>
        /// <param name="xmlParentNode">A parent XmlNode to append new XmlElement instances to.</param>
        /// <param name="nVersion">The EBICS version of the XML schema to apply.</param>
        public void AppendXml(XmlNode xmlParentNode, EbicsVersion nVersion)
        {
            if (xmlParentNode == null)
            {
                throw new ArgumentNullException();
            }
            foreach (EbicsParameter aParam in m_vParameters)
            {
                XmlElement xmlValue = aParam.BuildXml(xmlParentNode.OwnerDocument, nVersion);
                xmlParentNode.AppendChild(xmlValue);
            }
        }

        /// <summary>
        /// Extracts data from XmlElements of type "Parameter" that are children of the specified parent.
        /// </summary>
        /// <param name="xmlParentNode">A parent XmlNode to extract data from.</param>
        /// <param name="nVersion">The EBICS version of the XML schema to apply.</param>
        public void ExtractXml(XmlNode xmlParentNode, EbicsVersion nVersion)
        {
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            if (xmlParentNode == null)
            {
                throw new ArgumentNullException();
            }
            // The old items are dropped without clearing their parent, and no Changed event is
            // raised during the rebuild from XML.
            m_vParameters.Clear();
            // EbicsUtil.NextSibling walks the following siblings; each is handed to ParseXml,
            // which throws on any element not named Parameter.
            for (XmlElement xmlParameter = xmlParentNode["Parameter", sEbicsNamespace];
                xmlParameter != null;
                xmlParameter = EbicsUtil.NextSibling(xmlParameter))
            {
                EbicsParameter aParam = new EbicsParameter();
                aParam.ParseXml(xmlParameter, nVersion);
                aParam.SetParent(this);
                m_vParameters.Add(aParam);
            }
        }

        internal virtual void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        int IList.Add(object aObject)
        {
            // Casts throw InvalidCastException for objects that are not EbicsParameter.
            return Add((EbicsParameter)aObject);
        }

        bool IList.Contains(object aObject)
        {
            return m_vParameters.Contains((EbicsParameter)aObject);
        }

        int IList.IndexOf(object aObject)
        {
            return m_vParameters.IndexOf((EbicsParameter)aObject);
        }

        /// <summary>
        /// Unlike Add, inserting raises no Changed event.
        /// </summary>
        void IList.Insert(int nIndex, object aObject)
        {
            if (aObject == null)
            {
                throw new ArgumentNullException();
            }
            EbicsParameter aParam = (EbicsParameter)aObject;
            if (aParam.Parent != null)
            {
                throw new ArgumentException();
            }
            aParam.SetParent(this);
            m_vParameters.Insert(nIndex, aParam);
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Remove(object aObject)
        {
            Remove((EbicsParameter)aObject);
        }

        object IList.this[int nIndex]
        {
            get
            {
                return m_vParameters[nIndex];
            }
            set
            {
                this[nIndex] = (EbicsParameter)value;
            }
        }

        void ICollection.CopyTo(Array vArray, int nIndex)
        {
            // The target array must have room from nIndex for Count items, or SetValue throws.
            for (int i = 0; i < m_vParameters.Count; i++)
            {
                vArray.SetValue(m_vParameters[i], nIndex + i);
            }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Creates a JsonArray from the current instance.
        /// </summary>
        /// <returns>JsonArray instance.</returns>
        public JsonArray ToJson()
        {
            return ToJson(m_vParameters);
        }

        /// <summary>
        /// Creates a JsonArray from the specified parameters.
        /// </summary>
        /// <param name="vParameters">The parameters to populate a JsonArray with.</param>
        /// <returns>JsonArray instance.</returns>
        public static JsonArray ToJson(IEnumerable<EbicsParameter> vParameters)
        {
            if (vParameters == null)
            {
                throw new ArgumentNullException(nameof(vParameters));
            }
            JsonArray jsonArray = new JsonArray();
            foreach (var vParameter in vParameters)
            {
                // Each parameter becomes its own single-property object in the array.
                jsonArray.Add(vParameter.ToJson());
            }
            return jsonArray;
        }

        /// <summary>
        /// Creates an EbicsParameters instance from the specified JsonArray.
        /// </summary>
        /// <param name="jsonArray">The JsonArray to read from.</param>
        /// <returns>An EbicsParameters instance.</returns>
        public static EbicsParameters FromJson(JsonArray jsonArray)
        {
            if (jsonArray == null)
            {
                // A null array gives null rather than an empty collection.
                return null;
            }
            EbicsParameters aParameters = new EbicsParameters();
            foreach (var xParamJson in jsonArray)
            {
                // Every array item must be a JSON object, or the cast throws.
                var vParam = EbicsParameter.CreateParameter((JsonObject)xParamJson);
                aParameters.Add(vParam);
            }
            return aParameters;
        }
    }
}
