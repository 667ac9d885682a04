using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.TORVETO
{
	public class TorvetoBrokerCustody : JsonObject
	{
		public string CustodyTypeId
		{
			get
			{
				return GetIfNotEmpty("custodyTypeId");
			}
		}

		public string CustodyType
		{
			get
			{
				return GetIfNotEmpty("custodyType");
			}
		}

		public TorvetoBrokerBlock Block
		{
			get
			{
				return this["block"] as TorvetoBrokerBlock;
			}
		}


		/// <summary>
		/// Makes "block" parse as TorvetoBrokerBlock; without it the Block property would always be
		/// null.
		/// </summary>
		protected override JsonObject OnCreateChildObject(string sFieldName)
		{
			switch (sFieldName)
			{
				case "block":
					return new TorvetoBrokerBlock();

				default:
					return base.OnCreateChildObject(sFieldName);
			}
		}
	}
}
