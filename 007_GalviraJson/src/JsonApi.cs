/*
 * Gives typed access to JSON:API documents built on JsonObject and JsonArray. Each class overrides
 * the child-creation hooks so that members such as data, included, errors, relationships and links
 * are created as the matching typed class. The typed getters read those members back with
 * as-casts, which yield null when a member is missing or has another shape. The
 * IJsonApiObjectFactory given to the document is passed on to every resource and resource array it
 * creates, so an attributes object can be a subclass chosen by resource type. Relationship
 * identifiers are resolved against the document's included array through FindIncluded.
 */
using System;

namespace Galvira.Json
{
	/* 
     * Spec: http://jsonapi.org/format/
     */

	public class JsonApiDocument : JsonObject
	{
		public JsonApiDocument(IJsonApiObjectFactory aObjectFactory)
		{
			m_aObjectFactory = aObjectFactory;
		}

		public JsonApiVersionObject JsonApi
		{
			get { return this["jsonapi"] as JsonApiVersionObject; }
		}

		public string Version
		{
			// Falls back to "1.0" when there is no jsonapi version object or its version member is
			// missing or null.
			get { return JsonApi?.Version ?? "1.0"; }
		}

		public JsonApiResourceObject[] DataAsArray
		{
			get
			{
				// Normalises data to an array: a missing member gives an empty array, a single
				// resource gives a one-element array and an array has its elements copied; any
				// other type, such as JSON null, also gives an empty array.
				JsonValue aValue = this["data"];
				if (aValue == null) {
					return new JsonApiResourceObject[0];
				}
				switch (aValue.JsonType) {
					case JsonType.Object:
						return new JsonApiResourceObject[] { (JsonApiResourceObject)aValue };
					case JsonType.Array:
						return ((JsonArray)aValue).ToArray<JsonApiResourceObject>();
				}
				return new JsonApiResourceObject[0];
			}
		}

		public JsonApiResourceObject DataAsObject
		{
			get { return this["data"] as JsonApiResourceObject; }
		}

		public int DataCount
		{
			get
			{
				JsonValue aValue = this["data"];
				if (aValue == null) {
					return 0;
				}
				switch (aValue.JsonType) {
					case JsonType.Object:
						return 1;
					case JsonType.Array:
						return ((JsonArray)aValue).Count;
				}
				return 0;
			}
		}

		public JsonApiResourceObjects Included
		{
			get { return this["included"] as JsonApiResourceObjects; }
		}

		public JsonApiErrorObjects Errors
		{
			get { return this["errors"] as JsonApiErrorObjects; }
		}

		public JsonObject Meta
		{
			get { return this["meta"] as JsonObject; }
		}

		public JsonApiResourceObject FindIncluded(string sType, string sId)
		{
			// Returns null when there is no included array; Find throws on a null or empty type or
			// id, so an identifier lacking either value fails here.
			return Included?.Find(sType, sId);
		}

		/// <summary>
		/// A data object becomes a resource carrying the document's factory, and jsonapi becomes a
		/// version object; other names get a plain JsonObject from the base.
		/// </summary>
		protected internal override JsonObject OnCreateChildObject(string sFieldName)
		{
			switch (sFieldName) {
				case "data":
					return new JsonApiResourceObject(m_aObjectFactory);
				case "jsonapi":
					return new JsonApiVersionObject();
			}
			return base.OnCreateChildObject(sFieldName);
		}

		protected internal override JsonArray OnCreateChildArray(string sFieldName)
		{
			// Both data and included arrays hold resources, so they share one array type that
			// creates each element as a JsonApiResourceObject.
			switch (sFieldName) {
				case "data":
				case "included":
					return new JsonApiResourceObjects(m_aObjectFactory);
				case "errors":
					return new JsonApiErrorObjects();
			}
			return base.OnCreateChildArray(sFieldName);
		}

		private IJsonApiObjectFactory m_aObjectFactory;
	}

	//==========================================================================================

	public class JsonApiErrorObject : JsonObject
	{
		public string Code
		{
			get { return GetIfNotEmpty("code"); }
			set { this["code"] = value; }
		}

		public string Title
		{
			get { return GetIfNotEmpty("title"); }
			set { this["title"] = value; }
		}

		public string Detail
		{
			get { return GetIfNotEmpty("detail"); }
			set { this["detail"] = value; }
		}

		public JsonObject Meta
		{
			get { return this["meta"] as JsonObject; }
		}
	}
	
	public class JsonApiErrorObjects : JsonArray
	{
		protected internal override JsonObject OnCreateChildObject(int nIndex)
		{
			return new JsonApiErrorObject();
		}
	}

	//==========================================================================================

	public class JsonApiLinkObject : JsonObject
	{
		public Uri Href
		{
			get
			{
				string sHref = GetIfNotEmpty("href");
				// Uri(string) accepts only absolute URIs, so a relative href throws
				// UriFormatException instead of returning null.
				return sHref != null ? new Uri(sHref) : null;
			}
		}
	}

	public class JsonApiLinksObject : JsonObject
	{
		public Uri Self
		{
			get { return _GetLinkUri("self"); }
		}

		public Uri Related
		{
			get { return _GetLinkUri("related"); }
		}

		protected internal override JsonObject OnCreateChildObject(string sFieldName)
		{
			return new JsonApiLinkObject();
		}

		private Uri _GetLinkUri(string sFieldName)
		{
			// A link may be a plain URL string or an object with href, and both become a Uri; a
			// missing member, JSON null or any other type yields null.
			JsonValue aValue = this[sFieldName];
			if (aValue == null) {
				return null;
			}
			switch (aValue.JsonType) {
				case JsonType.Object:
					return ((JsonApiLinkObject)aValue).Href;
				case JsonType.String:
					return new Uri(aValue.ValueAsString);
				case JsonType.Null:
				case JsonType.Undefined:
					return null;
			}
			return null;
		}
	}

	//==========================================================================================

	public class JsonApiRelationshipObject : JsonObject
	{
		public JsonApiResourceIdentifierObject ResourceIdentifier
		{
			get { return this["data"] as JsonApiResourceIdentifierObject; }
		}

		/// <summary>
		/// Only the object form of data is typed; an array-valued data falls to the base array
		/// hook, so ResourceIdentifier returns null for it.
		/// </summary>
		protected internal override JsonObject OnCreateChildObject(string sFieldName)
		{
			switch (sFieldName) {
				case "data":
					return new JsonApiResourceIdentifierObject();
				case "links":
					return new JsonApiLinksObject();
			}
			return base.OnCreateChildObject(sFieldName);
		}
	}
	
	public class JsonApiRelationshipsObject : JsonObject
	{
		public JsonApiResourceIdentifierObject GetResourceIdentifier(string sFieldName)
		{
			return (this[sFieldName] as JsonApiRelationshipObject)?.ResourceIdentifier;
		}

		protected internal override JsonObject OnCreateChildObject(string sFieldName)
		{
			return new JsonApiRelationshipObject();
		}
	}

	//==========================================================================================

	public class JsonApiResourceIdentifierObject : JsonObject
	{
		public string ID
		{
			get { return GetIfNotEmpty("id"); }
		}

		public string Type
		{
			get { return GetIfNotEmpty("type"); }
		}
	}

	public class JsonApiResourceObject : JsonApiResourceIdentifierObject
	{
		public JsonApiResourceObject(IJsonApiObjectFactory aObjectFactory)
		{
			m_aObjectFactory = aObjectFactory;
		}

		public T GetAttributes<T>()
			where T : JsonObject
		{
			// Hard cast: a missing attributes member gives null, but an attributes object that is
			// not a T, such as a plain JsonObject made because the factory returned null, throws
			// InvalidCastException.
			return (T)this["attributes"];
		}

		public T GetRelationshipAttributes<T>(JsonApiDocument aDocument, string sRelationshipFieldName)
			where T : JsonObject
		{
			// Takes the relationship's identifier and, only when that identifier has no attributes
			// member of its own, looks up the same type and id in the document's included array;
			// otherwise, or when nothing matches, the result is default(T).
			JsonApiResourceIdentifierObject jsResourceIdentifier = Relationships?.GetResourceIdentifier(sRelationshipFieldName);
			if (jsResourceIdentifier != null && !jsResourceIdentifier.HasOwnProperty("attributes")) {
				JsonApiResourceObject jsResource = aDocument.FindIncluded(jsResourceIdentifier.Type, jsResourceIdentifier.ID);
				if (jsResource != null) {
					return jsResource.GetAttributes<T>();
				}
			}
			return default(T);
		}
		
		public JsonApiRelationshipsObject Relationships
		{
			get { return this["relationships"] as JsonApiRelationshipsObject; }
		}

		protected internal override JsonObject OnCreateChildObject(string sFieldName)
		{
			switch (sFieldName) {
				case "attributes":
					// Type is read at the moment the attributes object is created, so the factory
					// sees whatever type value the resource holds then; a null factory or a null
					// result falls back to a plain JsonObject.
					return m_aObjectFactory?.CreateObject(Type) ?? new JsonObject();
				case "relationships":
					return new JsonApiRelationshipsObject();
				case "links":
					return new JsonApiLinksObject();
			}
			return base.OnCreateChildObject(sFieldName);
		}

		private IJsonApiObjectFactory m_aObjectFactory;
	}

	public class JsonApiResourceObjects : JsonArray
	{
		public JsonApiResourceObjects(IJsonApiObjectFactory aObjectFactory)
		{
			m_aObjectFactory = aObjectFactory;
		}

		protected internal override JsonObject OnCreateChildObject(int nIndex)
		{
			return new JsonApiResourceObject(m_aObjectFactory);
		}

		public JsonApiResourceObject Find(string sType, string sId)
		{
			if (string.IsNullOrEmpty(sType)) {
				throw new ArgumentNullException(nameof(sType));
			}
			if (string.IsNullOrEmpty(sId)) {
				throw new ArgumentNullException(nameof(sId));
			}
			// Linear scan that returns the first element whose type and id both match by ordinal
			// string equality. Each element must be a resource object, which holds for elements
			// made by OnCreateChildObject; otherwise the cast throws.
			foreach (JsonValue aJsonValue in this) {
				var aJsonResource = (JsonApiResourceObject)aJsonValue;
				if (sType == aJsonResource.Type && sId == aJsonResource.ID) {
					return aJsonResource;
				}
			}
			return null;
		}

		private IJsonApiObjectFactory m_aObjectFactory;
	}

	//==========================================================================================

	public class JsonApiVersionObject : JsonObject
	{
		public string Version
		{
			get { return GetIfNotEmpty("version"); }
		}

		public JsonObject Meta
		{
			get { return this["meta"] as JsonObject; }
		}
	}

} // Galvira.Json
