using Galvira.Json;

namespace Galvira.TORVETO
{
	/// <summary>
	/// Positions response; the factory makes "position" resources parse as TorvetoBrokerPosition.
	/// </summary>
	public class TorvetoBrokerResponsePositions : JsonApiDocument
	{
		public TorvetoBrokerResponsePositions() : base(new TorvetoApiObjectFactory())
		{
		}
	}	
}
