namespace Galvira.EBICS
{
	/// <summary>
	/// HTDResponse OrderData Element.
	///
	///  <!ELEMENT HTDResponseOrderData (
	///     PartnerInfo
	///    ,UserInfo
	///  )>
	/// </summary>
	public sealed class EbicsHTDResponseOrderData : EbicsHxDResponseOrderData
	{
		/// <summary>
		/// Only the element name differs; the content layout comes from the base class.
		/// </summary>
		public EbicsHTDResponseOrderData() : base("HTDResponseOrderData")
		{
		}
	}
}
