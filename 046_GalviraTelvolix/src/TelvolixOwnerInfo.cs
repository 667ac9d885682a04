/*
 * Reads the device owner record from ControlPanel\Owner under HKEY_CURRENT_USER and splits it into
 * five public string fields. Read opens the key, hands it to _ReadOwnerInfo and disposes it even
 * if reading throws. The record is decoded as UTF-16, and each field is cut from a fixed character
 * offset, ending at its first NUL as found by _GetRealLength. When Read returns false, every field
 * keeps its previous value.
 */
using System;
using System.Text;

namespace Galvira.Telvolix
{
	public sealed class TelvolixOwnerInfo
	{
		/// <summary>
		/// Character offsets and lengths of the fixed-width fields; each offset is the previous
		/// offset plus its length, and the lengths sum to TOTALCHARLENGTH (36+36+186+25+37 = 320).
		/// </summary>
		const int NAMECHAROFFSET    = 0;
		const int NAMECHARLENGTH    = 36;
		const int COMPANYCHAROFFSET = 36;
		const int COMPANYCHARLENGTH = 36;
		const int ADDRESSCHAROFFSET =  72;
		const int ADDRESSCHARLENGTH = 186;
		const int PHONECHAROFFSET   = 258;
		const int PHONECHARLENGTH   =  25;
		const int EMAILCHAROFFSET   = 283;
		const int EMAILCHARLENGTH   =  37;
		const int TOTALCHARLENGTH   = 320;

		public string  Name;
		public string  Company;
		public string  Address;
		public string  Phone;
		public string  Email;

		public bool Read()
		{
			using ( TelvolixRegistryKey aOwnerKey
				= new TelvolixRegistryKey( TelvolixRegistryKey.HKEY_CURRENT_USER, "ControlPanel\\Owner" )
				)
			{
				return _ReadOwnerInfo( aOwnerKey );
			}
		}

		private bool _ReadOwnerInfo( TelvolixRegistryKey aOwnerKey )
		{
			TelvolixRegistryKey.Type nValueType;

			// The Owner value is a 640-byte binary value -- 320 Unicode characters.
			byte[] pbOwnerValue = aOwnerKey.QueryValue( "Owner", out nValueType );
			// A missing value, a value shorter than the full record or a non-binary type fails
			// before any field is assigned.
			if ( pbOwnerValue == null || pbOwnerValue.Length < (2 * TOTALCHARLENGTH)
				|| nValueType != TelvolixRegistryKey.Type.Binary
				)
			{
				return false;
			}

			// Bytes past the full record length are ignored.
			string sOwnerInfo = System.Text.Encoding.Unicode.GetString(pbOwnerValue, 0, 2 * TOTALCHARLENGTH);

			int nNameLen    = _GetRealLength( sOwnerInfo, NAMECHAROFFSET, NAMECHARLENGTH );
			Name = sOwnerInfo.Substring( NAMECHAROFFSET, nNameLen );

			int nCompanyLen = _GetRealLength( sOwnerInfo, COMPANYCHAROFFSET, COMPANYCHARLENGTH );
			Company = sOwnerInfo.Substring( COMPANYCHAROFFSET, nCompanyLen );

			int nAddressLen = _GetRealLength( sOwnerInfo, ADDRESSCHAROFFSET, ADDRESSCHARLENGTH );
			Address = sOwnerInfo.Substring( ADDRESSCHAROFFSET, nAddressLen );

			int nPhoneLen = _GetRealLength( sOwnerInfo, PHONECHAROFFSET, PHONECHARLENGTH );
			Phone = sOwnerInfo.Substring( PHONECHAROFFSET, nPhoneLen );

			int nEmailLen = _GetRealLength( sOwnerInfo, EMAILCHAROFFSET, EMAILCHARLENGTH );
			Email = sOwnerInfo.Substring( EMAILCHAROFFSET, nEmailLen );
			
			return true;
		}

		/// <summary>
		/// Counts characters from nCharOffset up to the first NUL, capped at nMaxChars and at the
		/// end of the string. For example, a field holding "abc" followed by NULs yields 3, and a
		/// field with no NUL yields its full width.
		/// </summary>
		static int _GetRealLength( string sOwnerInfo, int nCharOffset, int nMaxChars )
		{
			int nLen = 0;

			// Capping at the remaining length keeps the index inside the string even when offset
			// plus length would pass its end.
			int nAvailChars = System.Math.Min( nMaxChars, sOwnerInfo.Length - nCharOffset );
			while( nLen < nAvailChars && sOwnerInfo[nCharOffset] != '\0' )
			{
				nCharOffset++;
				nLen++;
			}

			return nLen;
		}
	}
}
