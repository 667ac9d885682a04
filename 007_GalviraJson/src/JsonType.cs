namespace Galvira.Json
{

	/// <summary>
	/// The kind of a JsonValue, as JavaScript knows them (Undefined for a missing value).
	/// </summary>
	public enum JsonType
	{
		Undefined,
		Null,
		Boolean,
		Number,
		String,
		Object,
		Array,
	}

} // Galvira.Json
