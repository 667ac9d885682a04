/*
 * Holds the vendor name FinHHD parses from a Secoder info response.
 */
namespace Galvira.FinTS.HHD
{
	public class FinHHDSecoderInfo
	{
		private string m_sVendorName;

		public FinHHDSecoderInfo( string sVendorName )
		{
			m_sVendorName = sVendorName;
		}

		public string VendorName
		{
			get
			{
				return m_sVendorName;
			}
		}
	}
}
