namespace Galvira.Json
{

	/// <summary>
	/// Creates the "attributes" object of a JSON:API resource by its "type".
	/// </summary>
	public interface IJsonApiObjectFactory
	{
		JsonObject CreateObject(string sTypeName);
	}

} // Galvira.Json
