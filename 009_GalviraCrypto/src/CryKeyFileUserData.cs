namespace Galvira.Crypto
{
	/// <summary>
	/// Defines a bank-assigned user together with its keys.
	/// </summary>
	/// <remarks>
	/// CryKeyFileUserData defines a user's identity with the bank to which it is communicating.
	/// It also contains the user's keys.
	/// </remarks>
	public class CryKeyFileUserData
	{
		/// <summary>
		/// User's country code given by the bank.
		/// </summary>
		public string CountryCode { get; set; }

		/// <summary>
		/// Bank's code given by the bank.
		/// </summary>
		public string BankCode { get; set; }

		/// <summary>
		/// Bank's name given by the bank.
		/// </summary>
		public string BankName { get; set; }

		/// <summary>
		/// User's identifier given by the bank.
		/// </summary>
		public string UserID { get; set; }

		/// <summary>
		/// Customer's identifier given by the bank.
		/// </summary>
		public string CustID { get; set; }

		/// <summary>
		/// User's system identifier given by the bank.
		/// </summary>
		public string SystemID { get; set; }

		/// <summary>
		/// Communication service in use for the user.
		/// </summary>
		public byte CommService { get; set; }

		/// <summary>
		/// Host's URL when the key file format is EBICS; otherwise user's host address definition.
		/// </summary>
		public string CommAddress { get; set; }

		/// <summary>
		/// Signature identification number for the user.
		/// </summary>
		public int SigID { get; set; }

		/// <summary>
		/// Current key status of the user.
		/// </summary>
		public byte KeyStatus { get; set; }

		/// <summary>
		/// Initializes this object.
		/// </summary>
		public CryKeyFileUserData()
		{
			m_vUserKeys = new CryKeyFileKeyInfos();
		}

		#region Keys
		/// <summary>
		/// The keys belonging to the user.
		/// </summary>
		public CryKeyFileKeyInfos UserKeys
		{
			get { return m_vUserKeys; }
		}
		#endregion	// Keys

		#region Private methods
		internal static CryKeyFileUserData ParseTLV( CryKeyFileTLV aTLV, CryKeyFileFormat nFormat )
		{
			CryKeyFileUserData aUserData = new CryKeyFileUserData();

			// The fields must be read in the same order and widths as CreateTLV writes them. Any
			// change in one method has to be mirrored in the other.
			aUserData.CountryCode = aTLV.ExtractString( USER_COUNTRYCODE_LENGTH );
			aUserData.BankCode = aTLV.ExtractString( USER_BANKCODE_LENGTH );
			aUserData.BankName = aTLV.ExtractString( USER_BANKNAME_LENGTH );
			aUserData.UserID = aTLV.ExtractString( USER_USERID_LENGTH );
			aUserData.CustID = aTLV.ExtractString( USER_CUSTID_LENGTH );
			aUserData.SystemID = aTLV.ExtractString( USER_CUSTSYSID_LENGTH );
			aUserData.CommService = aTLV.ExtractByte();

			// EBICS records carry a 250-byte host URL in place of the 50-byte address, so the
			// format decides where SigID and KeyStatus fall.
			if ( nFormat == CryKeyFileFormat.EBICS )
				aUserData.CommAddress = aTLV.ExtractString( USER_HOSTURL_LENGTH );
			else
				aUserData.CommAddress = aTLV.ExtractString( USER_COMMADDRESS_LENGTH );

			aUserData.SigID = aTLV.ExtractInt();
			aUserData.KeyStatus = aTLV.ExtractByte();

			return aUserData;
		}

		internal CryKeyFileTLV CreateTLV( CryKeyFileFormat nFormat )
		{
			// The initial capacity assumes the 50-byte address. For EBICS, AppendString grows the
			// buffer to fit the wider URL field.
			const int nLength = USER_COUNTRYCODE_LENGTH
							  + USER_BANKCODE_LENGTH
							  + USER_BANKNAME_LENGTH
							  + USER_USERID_LENGTH
							  + USER_CUSTID_LENGTH
							  + USER_CUSTSYSID_LENGTH
							  + USER_COMMSERVICE_LENGTH
							  + USER_COMMADDRESS_LENGTH
							  + USER_SIGID_LENGTH
							  + USER_KEYSTATUS_LENGTH;

			// Example: 3+30+60+30+30+30+1+50+2+1 = 237 bytes for a non-EBICS record.
			CryKeyFileTLV aTLV = new CryKeyFileTLV( "KD", nLength );

			aTLV.AppendString( this.CountryCode, USER_COUNTRYCODE_LENGTH );
			aTLV.AppendString( this.BankCode, USER_BANKCODE_LENGTH );
			aTLV.AppendString( this.BankName, USER_BANKNAME_LENGTH );
			aTLV.AppendString( this.UserID, USER_USERID_LENGTH );
			aTLV.AppendString( this.CustID, USER_CUSTID_LENGTH );
			aTLV.AppendString( this.SystemID, USER_CUSTSYSID_LENGTH );
			aTLV.AppendByte( this.CommService );
			if ( nFormat == CryKeyFileFormat.EBICS )
				aTLV.AppendString( this.CommAddress, USER_HOSTURL_LENGTH );
			else
				aTLV.AppendString( this.CommAddress, USER_COMMADDRESS_LENGTH );
			// SigID is stored in two bytes, so only the values 0 to 65535 survive a round trip.
			aTLV.AppendInt( this.SigID );
			aTLV.AppendByte( this.KeyStatus );

			return aTLV;
		}

		/// <summary>
		/// The offsets follow the non-EBICS layout and are not used by the parse or create methods.
		/// </summary>
		private const int USER_COUNTRYCODE_OFFSET = 0;
		private const int USER_COUNTRYCODE_LENGTH = 3;
		private const int USER_BANKCODE_OFFSET = USER_COUNTRYCODE_OFFSET + USER_COUNTRYCODE_LENGTH;
		private const int USER_BANKCODE_LENGTH = 30;
		private const int USER_BANKNAME_OFFSET = USER_BANKCODE_OFFSET + USER_BANKCODE_LENGTH;
		private const int USER_BANKNAME_LENGTH = 60;
		private const int USER_USERID_OFFSET = USER_BANKNAME_OFFSET + USER_BANKNAME_LENGTH;
		private const int USER_USERID_LENGTH = 30;
		private const int USER_CUSTID_OFFSET = USER_USERID_OFFSET + USER_USERID_LENGTH;
		private const int USER_CUSTID_LENGTH = 30;
		private const int USER_CUSTSYSID_OFFSET = USER_CUSTID_OFFSET + USER_CUSTID_LENGTH;
		private const int USER_CUSTSYSID_LENGTH = 30;
		private const int USER_COMMSERVICE_OFFSET = USER_CUSTSYSID_OFFSET + USER_CUSTSYSID_LENGTH;
		private const int USER_COMMSERVICE_LENGTH = 1;
		private const int USER_COMMADDRESS_OFFSET = USER_COMMSERVICE_OFFSET + USER_COMMSERVICE_LENGTH;
		private const int USER_COMMADDRESS_LENGTH = 50;
		private const int USER_HOSTURL_LENGTH = 250;
		private const int USER_SIGID_LENGTH = 2;
		private const int USER_KEYSTATUS_LENGTH = 1;

		private CryKeyFileKeyInfos m_vUserKeys;
		#endregion	// Private methods
	}
}
