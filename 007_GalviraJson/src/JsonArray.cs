/*
 * Wraps a JSON array whose elements live in the IList<JsonValue> held as the base value. Arrays
 * are filled from text or bytes through JsonParser. The overridable child-creation hooks let a
 * subclass such as JsonApiResourceObjects choose the type of each nested object or array. The
 * explicit collection interfaces expose the same list for foreach and copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Json
{

	public class JsonArray : JsonValue, IEnumerable, IEnumerable<JsonValue>, ICollection
	{
		public JsonArray()
			: base(JsonType.Array)
		{
		}

		public JsonArray(IList<JsonValue> aValue)
			: base(JsonType.Array, aValue)
		{
		}

		/// <summary>
		/// A null sequence leaves the array empty; each string is added as its own element.
		/// </summary>
		public JsonArray(IEnumerable<string> vsValues)
			: this()
		{
			if (vsValues != null) {
				foreach (string sValue in vsValues) {
					Add(sValue);
				}
			}
		}

		// Instance parsing.

		public void ParseJson(string sJson)
		{
			if (!string.IsNullOrEmpty(sJson)) {
				var aParser = new JsonParser(sJson);
				aParser.ParseArray(this);
			}
		}

		public void ParseJson(byte[] vbJson)
		{
			if (vbJson != null) {
				var aParser = new JsonParser(vbJson);
				aParser.ParseArray(this);
			}
		}

		// Static parsing.

		public static JsonArray Parse(string sJson)
		{
			// Unlike the instance ParseJson, which leaves the array untouched on empty input, the
			// static forms return null for null or empty input.
			if (string.IsNullOrEmpty(sJson)) {
				return null;
			}
			var aJson = new JsonArray();
			aJson.ParseJson(sJson);
			return aJson;
		}

		public static JsonArray Parse(byte[] vbJson)
		{
			if (vbJson == null) {
				return null;
			}
			var aJson = new JsonArray();
			aJson.ParseJson(vbJson);
			return aJson;
		}

		// Members.

		public new IList<JsonValue> Value
		{
			get { return (IList<JsonValue>)base.Value; }
		}

		public int Count
		{
			get
			{
				IList<JsonValue> vaValue = Value;
				return vaValue != null ? vaValue.Count : 0;
			}
		}

		public void Add(JsonValue aValue)
		{
			IList<JsonValue> vaValue = Value;
			// A missing backing list makes Add throw JsonException instead of failing with a null
			// reference.
			if (vaValue == null) {
				throw new JsonException();
			}
			vaValue.Add(aValue);
		}

		public void AddRange(IEnumerable<JsonValue> vJsonValues)
		{
			IList<JsonValue> vaValue = Value;
			if (vaValue == null) {
				throw new JsonException();
			}
			foreach (JsonValue aValue in vJsonValues) {
				vaValue.Add(aValue);
			}
		}

		public T[] ToArray<T>()
			where T : JsonValue
		{
			IList<JsonValue> vaValue = Value;
			if (vaValue == null) {
				return null;
			}
			// Copies into a T[] through array covariance, so every element must be a T or CopyTo
			// throws; DataAsArray relies on this for resource arrays.
			var vtValue = new T[vaValue.Count];
			vaValue.CopyTo(vtValue, 0);
			return vtValue;
		}
		
		public string[] ToStringArray()
		{
			IList<JsonValue> vaValue = Value;
			if (vaValue == null) {
				return null;
			}
			var vsArrayValue = new string[vaValue.Count];
			for (int i = 0; i < vsArrayValue.Length; i++) {
				vsArrayValue[i] = vaValue[i].ValueAsString;
			}
			return vsArrayValue;
		}

		// Deserialization callbacks:

		protected internal virtual JsonObject OnCreateChildObject(int nIndex)
		{
			return new JsonObject();
		}

		protected internal virtual JsonArray OnCreateChildArray(int nIndex)
		{
			return new JsonArray();
		}

		protected internal virtual void OnAfterParseArray()
		{
		}

		// Explicit interface implementations:

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Value.GetEnumerator();
		}

		void ICollection.CopyTo(Array v, int i)
		{
			// Writes element j to position i + j of the target array, reading each element through
			// the indexer.
			for (int n = Count, j = 0; j < n; j++) {
				v.SetValue(this[j], i + j);
			}
		}

		IEnumerator<JsonValue> IEnumerable<JsonValue>.GetEnumerator()
		{
			return Value.GetEnumerator();
		}
		
		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}
	}

} // Galvira.Json
