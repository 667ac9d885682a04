using System;
using Galvira.Json;

namespace Galvira.Supa
{
   /// <summary>
   /// The Supa Record class for JSON data.
   /// </summary>
   /// 
   public class SupaRecordJson : SupaRecord
   {
      #region Constructors

      /// <summary>
      /// Constructor.
      /// </summary>
      /// 
      public SupaRecordJson()
      {
         // This starts an empty JSON object, so later Set calls build the record from scratch.
         m_js = new JsonObject();
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="js">The JSON object.</param>
      /// 
      public SupaRecordJson(JsonObject js)
      {
         // The given object is wrapped and mutated in place by the Set methods.
         m_js = js;
      }

      #endregion

      #region Data Fields

      private JsonObject m_js;

      public JsonObject Object { get { return m_js; } }

      #endregion

      #region Methods

      /// <summary>
      /// Does the specified JSON property exist?
      /// </summary>
      /// <param name="sName">The name of the property.</param>
      /// <returns>true if it exists, false otherwise.</returns>
      ///
      public override bool HasValue(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         return m_js.HasOwnProperty(sName);
      }

      /// <summary>
      /// Get a value from a JSON Object.
      /// </summary>
      /// <param name="sName">The name of the value (an JSON property name).</param>
      /// <returns>The value of the property; if the property does not exist, returns null (or zero if numeric, or DateTime.MinValue if date).</returns>
      ///
      public override string GetValue(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         return m_js.GetIfNotEmpty(sName);
      }

      /// <summary>
      /// Set a value in a JSON Object.
      /// </summary>
      /// <param name="sName">The name of the value (a JSON element name or JSON attribute name, or URI parameter name).</param>
      /// <param name="sValue">The replacement value.</param>
      ///
      public override void SetValue(string sName, string sValue)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Names starting with "_" are never written, although Get calls can still read them.
         if (!sName.StartsWith("_")) {
            var value = new JsonValue(sValue);
            m_js.SetIfNotEmpty(sName, value);
         }
      }


      /// <summary>
      /// Get a Boolean from a JSON Object which may be Null.
      /// </summary>
      /// <param name="sName">The name of the value (a JSON element name or JSON attribute name, or URI parameter name).</param>
      /// <returns>null if the element does not exist (or its a Null value), otherwise its its value as a Boolean.</returns>
      ///
      public override bool? GetOptionalBool(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         var value = m_js[sName];
         // A missing property, an undefined value and a JSON null all read as null. Any other
         // value is converted by ValueAsBoolean.
         if (value == null || value.JsonType == JsonType.Undefined || value.JsonType == JsonType.Null)
            return null;

         return value.ValueAsBoolean;
      }

      /// <summary>
      /// Set a Boolean in a JSON Object.
      /// </summary>
      /// <param name="sName">The name of the value (an JSON element name or JSON attribute name, or URI parameter name).</param>
      /// <param name="fValue">The replacement value as a Boolean.</param>
      ///
      public override void SetBool(string sName, bool fValue)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         if (!sName.StartsWith("_")) {
            m_js[sName] = fValue;
         }
      }

      /// <summary>
      /// Get a number from a JSON Object.
      /// </summary>
      /// <param name="sName">The name of the value (an JSON element name or JSON attribute name, or URI parameter name).</param>
      /// <returns>The value of the element as a number; if the element does not exist, returns zero.</returns>
      ///
      public override int GetNumber(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         var value = m_js[sName];
         // Only a missing property gives zero here. An undefined or null JSON value still goes
         // through the conversion.
         if (value == null)
            return 0;

         // Assume Int32 for the time being; if JsonType is Float/Double this will be truncated.
         return (int) value.ValueAsNumber;
      }

      /// <summary>
      /// Set a number in a JSON Object.
      /// </summary>
      /// <param name="sName">The name of the value (an JSON element name or JSON attribute name, or URI parameter name).</param>
      /// <param name="nValue">The replacement value as a number.</param>
      ///
      public override void SetNumber(string sName, int nValue)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Names starting with "_" are skipped, as in SetValue.
         if (!sName.StartsWith("_")) {
            m_js[sName] = nValue;
         }
      }
      #endregion
   }
}
