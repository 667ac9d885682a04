/*
 * Wraps a JSON object whose members live in the IDictionary<string, JsonValue> held as the base
 * value. It parses through JsonParser and has overridable hooks that let subclasses choose the
 * type of each nested object or array by field name. Its typed getters treat a missing member,
 * JSON null and undefined alike as empty and return null, a default, MinValue or Guid.Empty. The
 * setters skip empty values instead of storing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galvira.Json
{
	public class JsonObject : JsonValue
	{
		public JsonObject()
			: base(JsonType.Object)
		{
		}

		public JsonObject(IDictionary<string, JsonValue> aValue)
			: base(JsonType.Object, aValue)
		{
		}

		// Instance parsing.

		public void ParseJson(string sJson)
		{
			if (!string.IsNullOrEmpty(sJson)) {
				var aParser = new JsonParser(sJson);
				aParser.ParseObject(this);
			}
		}

		public void ParseJson(byte[] vbJson)
		{
			if (vbJson != null) {
				var aParser = new JsonParser(vbJson);
				aParser.ParseObject(this);
			}
		}

		// Static parsing.

		public static JsonObject Parse(string sJson)
		{
			if (string.IsNullOrEmpty(sJson)) {
				return null;
			}
			var aJson = new JsonObject();
			aJson.ParseJson(sJson);
			return aJson;
		}

		public static JsonObject Parse(byte[] vbJson)
		{
			if (vbJson == null) {
				return null;
			}
			var aParser = new JsonParser(vbJson);
			var aJson = new JsonObject();
			aParser.ParseObject(aJson);
			return aJson;
		}

		// Properties parsing methods:

		public bool HasOwnProperty(string sName)
		{
			// Checks the key itself, so a member present with a JSON null value still counts,
			// unlike with GetIfNotEmpty.
			return GetOwnPropertyNames().Contains(sName);
		}

		public ICollection<string> GetOwnPropertyNames()
		{
			return ((IDictionary<string, JsonValue>)Value).Keys;
		}

		public void SetIfNotEmpty(string sName, JsonValue aValue)
		{
			if (sName == null) {
				throw new ArgumentNullException(nameof(sName));
			}
			if (aValue != null) {
				switch (aValue.JsonType) {
					case JsonType.Null:
					case JsonType.Undefined:
						return;
					case JsonType.String:
						// An empty string counts as empty and is not stored; numbers, booleans,
						// objects and arrays always are.
						if (string.IsNullOrEmpty(aValue.ValueAsString)) {
							return;
						}
						break;
				}
				this[sName] = aValue;
			}
		}
		
		public string GetIfNotEmpty(string sName)
		{
			JsonValue aValue = this[sName];
			if (aValue == null || aValue.JsonType == JsonType.Null || aValue.JsonType == JsonType.Undefined) {
				return null;
			}
			return aValue.ValueAsString;
		}

		public T GetIfNotNaN<T>(string sName, T nDefaultValue = default(T))
		{
			JsonValue aValue = this[sName];
			if (aValue == null || aValue.JsonType == JsonType.Null || aValue.JsonType == JsonType.Undefined) {
				return nDefaultValue;
			}
			try {
				double nValue = aValue.ValueAsNumber;
				if (double.IsNaN(nValue)) {
					return nDefaultValue;
				}
				// Enums go through int: 2.0 converts to a boxed int 2, which then unboxes to the
				// int-based enum value 2. Any conversion failure, such as overflow, returns the
				// default.
				if (typeof(T).IsEnum) { // Handle enums.
					return (T)Convert.ChangeType(nValue, typeof(int), CultureInfo.InvariantCulture);
				}
				return (T)Convert.ChangeType(nValue, typeof(T), CultureInfo.InvariantCulture);
			} catch (Exception) {
				return nDefaultValue;
			}
		}

		public bool GetBool(string sName)
		{
			JsonValue aValue = this[sName];
			if (aValue == null) {
				return false;
			}
			return aValue.ValueAsBoolean;
		}
			
		public DateTime GetDateIfNotEmpty(string sName)
		{
			JsonValue aValue = this[sName];
			if (aValue == null) {
				return DateTime.MinValue;
			}
			switch (aValue.JsonType) {
				case JsonType.Null:
				case JsonType.Undefined:
					return DateTime.MinValue;
				case JsonType.Number:
					// A number is read as milliseconds since the epoch and given in local time; a
					// string that does not parse yields MinValue; booleans, objects and arrays
					// throw JsonTypeException.
					return JsonDate.SetTime(aValue.ValueAsNumber);
				case JsonType.String:
					return JsonDate.Parse(aValue.ValueAsString);
			}
			throw new JsonTypeException();
		}

		public Guid GetUuidIfNotEmpty(string sName)
		{
			JsonValue aValue = this[sName];
			if (aValue == null) {
				return Guid.Empty;
			}
			switch (aValue.JsonType) {
				case JsonType.Null:
				case JsonType.Undefined:
					return Guid.Empty;
				case JsonType.String:
					// Guid.Parse is not caught here, so a malformed string throws FormatException.
					return Guid.Parse(aValue.ValueAsString);
			}
			throw new JsonTypeException();
		}

		public void SetUuidIfNotEmpty(string sName, Guid tGuid)
		{
			if (sName == null) {
				throw new ArgumentNullException(nameof(sName));
			}
			if (tGuid != Guid.Empty) {
				// Stored in the hyphenated D form; Guid.Empty is skipped like other empty values.
				this[sName] = tGuid.ToString("D");
			}
		}
		
		// Deserialization callbacks:

		protected internal virtual JsonObject OnCreateChildObject(string sFieldName)
		{
			return new JsonObject();
		}

		protected internal virtual JsonArray OnCreateChildArray(string sFieldName)
		{
			return new JsonArray();
		}

		protected internal virtual void OnAfterParseObject()
		{
		}
	}

} // Galvira.Json
