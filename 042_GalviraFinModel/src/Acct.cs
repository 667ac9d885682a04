/*
 * Models a single account of the finance model (bank, cash, card, portfolio, asset and the other
 * AcctTypes). It holds the account's identifying codes, balances, interest and overdraft data,
 * notification thresholds, storage periods and links to online contacts. A new account comes from
 * the type-driven constructor; a stored one is rebuilt by the binary constructor, which must read
 * fields in exactly the order WriteBin writes them and then normalizes type-specific state.
 * Content such as statements, payments, standing orders, portfolio and files is created lazily
 * from per-account relative paths on first property access. Balances derived from statement,
 * online and content data feed the summary, table and report output, and setters call SetDirty
 * only on a real change.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.World;

#endregion

namespace Galvira.FinModel
{

public sealed partial class Acct : AcctChoice, IModelSubject
	{
	#region Construction

	/// <summary>
	/// Builds a fresh account of the given type. The account number starts as the text of the
	/// object's OID, and country and currency start at the world defaults.
	/// </summary>
	public Acct (Model aModel, AcctTypes nAcctType) : base (aModel)
		{
		m_nAcctType = nAcctType;
		m_sAcctNo = OID.ToString();
		m_sCountryCode = WorldInfo.DefaultCountryCode;
		m_sCurrency = WorldInfo.DefaultCurrencyCode;

		// Non-bank types get one of the BANKCODE_ constants as their bank code, while
		// AcctTypes.Bank and any unlisted type keep a null bank code. Asset and Portfolio clear
		// the currency again, so CurrencyCode reports the world default until a currency is set.
		switch (nAcctType)
			{
			case AcctTypes.Cash:
				m_sBankCode = BANKCODE_CASH;
				break;

			case AcctTypes.PayPal:
				m_sBankCode = BANKCODE_PAYPAL;
				break;

			case AcctTypes.Crypto:
				m_sBankCode = BANKCODE_CRYPTOWALLET;
				break;

			case AcctTypes.Asset:
				m_sBankCode = BANKCODE_ASSET;
				m_sCurrency = null;			// must explicitly specify currency code
				break;

			case AcctTypes.CreditCard:
				m_sBankCode = BANKCODE_CREDITCARD;
				break;

			case AcctTypes.Portfolio:
				m_sBankCode = BANKCODE_PORTFOLIO;
				m_sCurrency = null;			// portfolio could have multiple currencies
				break;
			}

		// Storage periods
		m_tStmtStoragePeriod = ModelStoragePeriod.Unlimited;
		// All three storage periods start unlimited with a purge date of DateTime.MinValue. Since
		// no content date sorts before MinValue, NeedsPurge stays false for a new account until a
		// period is set.
		m_tStmtPurgeDate = DateTime.MinValue;
		m_tPaymtsStoragePeriod = ModelStoragePeriod.Unlimited;
		m_tPaymtsPurgeDate = DateTime.MinValue;
		m_tFilesStoragePeriod = ModelStoragePeriod.Unlimited;
		m_tFilesPurgeDate = DateTime.MinValue;

		m_nAcctFlags = AcctFlags.StatementScheduleMonthly | AcctFlags.DoNotAcknowledgeStatements;
		// The send/receive flags start as the OEM defaults, intersected with the OEM-supported set
		// and with what this account type supports. If these share no bit, the result is None, and
		// the fallback below takes the OEM-supported flags intersected with the type's own default
		// flags instead.
		m_nSendRecvFlags = ModelOEM.DefaultSendReceiveFlags;
		m_nSendRecvFlags &= ModelOEM.SupportedSendReceiveFlags;
		m_nSendRecvFlags &= FinModel.AcctType.GetSupportedAcctSendRecvFlags (nAcctType);
		if (m_nSendRecvFlags == OnlineSendReceiveFlags.None)
			{
			m_nSendRecvFlags = ModelOEM.SupportedSendReceiveFlags;
			m_nSendRecvFlags &= FinModel.AcctType.GetDefaultAcctSendRecvFlags (nAcctType);		// default send/recv flags for this acct type
			}
		// MinValue marks an unknown opening date, which GetDownloadStmtFromDate treats as no lower
		// bound for the first download.
		m_tOpeningDate = DateTime.MinValue;
		}



	/// <summary>
	/// Rebuilds an account from a stream positioned after the base object's data. Every read must
	/// match WriteBin in order and width. Obsolete values are still read and discarded only to keep
	/// the later fields aligned.
	/// </summary>
	internal Acct (Model aModel, PersistBinData aBinData) : base (aModel, aBinData)
		{
		byte nVersion;
		Int32 nStmtStoragePeriod;

		m_nAcctType = (AcctTypes) aBinData.ReadInt32();
		m_sCountryCode = aBinData.ReadCode (2);
		m_sBankCode = aBinData.ReadString();
		m_sAcctNo = aBinData.ReadString();
		m_sCurrency = aBinData.ReadCode (3);
		m_sAcctName = aBinData.ReadString();
		m_sContactName = aBinData.ReadString();
		m_sIBAN = aBinData.ReadString();
		m_sBIC = aBinData.ReadString();
		m_sAcctHolderName = aBinData.ReadString();
		m_sAcctDescription = aBinData.ReadString();
		m_tLastDownloadDate = aBinData.ReadSwiftDateAsDateTime();
		// m_fOutboxDataChanged
		aBinData.ReadBool();
		// The statement storage period is stored as a day count. Its purge date is derived
		// immediately, because purge dates are never stored.
		nStmtStoragePeriod = aBinData.ReadInt32();
		m_tStmtStoragePeriod = new ModelStoragePeriod (nStmtStoragePeriod);
		m_tStmtPurgeDate = m_tStmtStoragePeriod.PurgeDate;
		// The format version byte sits in the middle of the record, after the first group of
		// fields, so those fields exist in every stored version. Only versions 2 and 19 are
		// tested, so from version 2 on every later field is read without further checks and the
		// stream must contain all of them.
		nVersion = aBinData.ReadByte();
		m_nSendRecvFlags = (OnlineSendReceiveFlags) aBinData.ReadInt32();
		m_tSendRecvDate = aBinData.ReadSwiftDateAsDateTime();
		m_tStmtBalanceDate = aBinData.ReadSwiftDateAsDateTime();
		m_dStmtBalanceValue = aBinData.ReadDecimal();

		// A version 1 record ends here. Later fields keep their defaults, and the early return
		// also skips all the normalization steps at the end of this constructor.
		if (nVersion < 2)
			return;

		// m_fHaveOverdraftLimit
		aBinData.ReadBool();
		// m_fHaveAvailableFunds
		aBinData.ReadBool();
		// m_fHaveCreditInterestRate
		aBinData.ReadBool();
		// m_fHaveDebitInterestRate
		aBinData.ReadBool();
		// m_nStmtPageCount;
		aBinData.ReadInt32();
		m_tOnlineBalanceDate = aBinData.ReadSwiftDateAsDateTime();
		m_dOnlineBalanceValue = aBinData.ReadDecimal();
		m_sOrderContactName = aBinData.ReadString();
		m_nAcctFlags = (AcctFlags) aBinData.ReadInt32();
		m_tOpeningDate = aBinData.ReadSwiftDateAsDateTime();

		// AcctHolderName version 4 was changed to multiple lines with address
		// With version 5 multiple lines are gone and replaced with StreetName and TownName
		Util.SplitAddress (aBinData.ReadString(), out m_sAcctHolderStreetName, out m_sAcctHolderTownName);

		m_dCreditInterestRate = aBinData.ReadDecimal();
		m_dDebitInterestRate = aBinData.ReadDecimal();
		m_nOverdraftInterestRate = aBinData.ReadDecimal();
		m_nOverdraftLimit = aBinData.ReadDecimal();
		m_sHbciAcctSubID = aBinData.ReadString();

		DateTime tSendRecvTime = aBinData.ReadDateTime();
		// The full DateTime overrides the date-only value read earlier only when it is later than
		// MinValue, so a record holding MinValue here keeps the Swift date.
		if (tSendRecvTime > DateTime.MinValue)
			m_tSendRecvDate = tSendRecvTime;		// version 4 added send/recv time

		m_sCreditorID = aBinData.ReadString();
		m_sRefAcctIBAN = aBinData.ReadString();
		// A boolean marker precedes the optional IBAN list. When the marker is false the field
		// stays null, matching WriteBin, which writes false for a null array. An empty array is
		// written as true with count 0 and comes back as an empty array, not null.
		if (aBinData.ReadBool())
			{
			// version 8 adds reclassification accounts
			Int32 nCount = aBinData.ReadInt32();
			m_vsReclassAcctsIBAN = new string[nCount];
			for (int nIndex = 0; nIndex < nCount; nIndex++)
				m_vsReclassAcctsIBAN[nIndex] = aBinData.ReadString();
			}

		m_sAcctOriginatorName = aBinData.ReadString();
		m_sLastDownloadToken = aBinData.ReadString();
		m_sReserved = aBinData.ReadString();

		m_nPosition = aBinData.ReadInt16();
		m_nGroupOID = aBinData.ReadInt32();

		// version 11 added flag for when to show overdraft limit, available funds (point of sale info)
		m_nBalanceFlags = (AcctBalanceFlags) aBinData.ReadInt16();

		// version 15 added available funds and standing order view
		m_nAvailableFunds = aBinData.ReadDecimal();

		// version 16 added balance dates
		DateTime tStmtBalanceDate = aBinData.ReadDateTime();
		// The same rule as for the send/receive time applies to these three dates: a MinValue in
		// the stream leaves the date-only value read earlier in place.
		if (tStmtBalanceDate > DateTime.MinValue)
			m_tStmtBalanceDate = tStmtBalanceDate;

		DateTime tOnlineBalanceDate = aBinData.ReadDateTime();
		if (tOnlineBalanceDate > DateTime.MinValue)
			m_tOnlineBalanceDate = tOnlineBalanceDate;

		DateTime tLastDownloadDate = aBinData.ReadDateTime();
		if (tLastDownloadDate > DateTime.MinValue)
			m_tLastDownloadDate = tLastDownloadDate;

		// version 18 added notify flags
		m_nNotifyFlags = (AcctNotifyFlags) aBinData.ReadInt16();
		m_nNotifyMinDebit = aBinData.ReadDecimal();
		m_nNotifyMinCredit = aBinData.ReadDecimal();
		m_nNotifyMinBalance = aBinData.ReadDecimal();
		m_nNotifyMaxBalance = aBinData.ReadDecimal();
		m_nNotifySpendingLimit = aBinData.ReadDecimal();

		// version 19: omit m_nOnlineAcctType
		// version 19: omit m_nSendReceiveFlags

		m_sHbciCustID = aBinData.ReadString();

		// version 22 adds signed storage periods
		m_tPaymtsStoragePeriod = new ModelStoragePeriod (aBinData.ReadString());
		m_tPaymtsPurgeDate = m_tPaymtsStoragePeriod.PurgeDate;
		m_tFilesStoragePeriod = new ModelStoragePeriod (aBinData.ReadString());
		m_tFilesPurgeDate = m_tFilesStoragePeriod.PurgeDate;
		aBinData.ReadDateTime();		// obsolete m_tPurgeDate

		m_tContactGuid = aBinData.ReadGuid();
		m_tOrderContactGuid = aBinData.ReadGuid();

		// version 24 added SevDesk settings
		m_tSevDeskLastEntryDate = aBinData.ReadDate();
		m_nSevDeskAcctFlags = (OnlineSevDeskAcctFlags) aBinData.ReadInt32();

		// Version 25 added icon name
		m_sAcctIconName = aBinData.ReadString();

		// After NextChunk a single byte is read and discarded; WriteBin always writes 1 at this
		// position.
		aBinData.NextChunk();
		// m_fWriteContentFiles
		aBinData.ReadByte();

		// Normalization after reading starts here. A type without the Stmt bit never keeps a
		// statement balance, whatever the stream held.
		if ((this.AcctType & AcctTypes.Stmt) == AcctTypes.None)
			{
			// no statement balance
			m_dStmtBalanceValue = 0;
			m_tStmtBalanceDate = DateTime.MinValue;
			}
		// For Cash the online identifiers, balances, download state, contacts and reclassification
		// list are dropped, so any such values in the stream are ignored.
		if (this.AcctType == AcctTypes.Cash)
			{
			// cash booking account has none of this
			m_sHbciAcctSubID = null;
			m_sHbciCustID = null;
			m_dOnlineBalanceValue = 0;
			m_tOnlineBalanceDate = DateTime.MinValue;
			m_tLastDownloadDate = DateTime.MinValue;
			m_nSendRecvFlags = OnlineSendReceiveFlags.None;
			m_tSendRecvDate = DateTime.MinValue;
			m_vsReclassAcctsIBAN = null;
			m_sLastDownloadToken = null;
			m_tContactGuid = Guid.Empty;
			m_tOrderContactGuid = Guid.Empty;
			m_sContactName = null;
			m_sOrderContactName = null;
			}
		// Bank records older than version 19 get the AcctInfo and Payees flags added to whatever
		// send/receive flags were stored.
		if (nVersion < 19 && this.AcctType == AcctTypes.Bank)
			{
			// bank accounts stored before version 19 also download account info and payees
			m_nSendRecvFlags |= OnlineSendReceiveFlags.AcctInfo | OnlineSendReceiveFlags.Payees;
			}

		// This runs after the cash clearing above, so an account reclassified as Crypto here has
		// already lost its online data. If WorldInfo does not know the currency, the account stays
		// Cash.
		if (this.AcctType == AcctTypes.Cash)
			{
			// If currency of "Cash" account is registered as crypto currency, then this is a crypto wallet
			WorldCurrencyInfo aCurrency = WorldInfo.FindCurrency (m_sCurrency);
			if (aCurrency != null && aCurrency.CurrencyType.HasFlag (WorldCurrencyTypes.Crypto))
				m_nAcctType = AcctTypes.Crypto;
			}

		// Clear account sub ID for German bank codes starting with 120300
		if (Model.IsValidGermanBankCode (m_sBankCode) && m_sBankCode.StartsWith ("120300"))
			m_sHbciAcctSubID = null;
		}



	/// <summary>
	/// Writes the account, after the base data, in the layout the binary constructor reads. Any
	/// field added here needs a matching read at the same position there. Obsolete slots are
	/// written with fixed values (false, 0, MinValue) so that their positions stay occupied.
	/// </summary>
	internal override void WriteBin
			(
			PersistBinData aBinData
			)
		{
		base.WriteBin (aBinData);
		aBinData.WriteInt32 ((byte) m_nAcctType);
		aBinData.WriteCode (m_sCountryCode, 2);
		aBinData.WriteString (m_sBankCode);
		aBinData.WriteString (m_sAcctNo);
		aBinData.WriteCode (m_sCurrency, 3);
		aBinData.WriteString (m_sAcctName);
		aBinData.WriteString (m_sContactName);
		aBinData.WriteString (m_sIBAN);
		aBinData.WriteString (m_sBIC);
		aBinData.WriteString (m_sAcctHolderName);
		aBinData.WriteString (m_sAcctDescription);
		aBinData.WriteSwiftDate (m_tLastDownloadDate);
		// m_fOutboxDataChanged
		aBinData.WriteBool (false);
		// The statement period is written as its minimum total days, and the reader turns this
		// back into a period with the Int32 constructor.
		aBinData.WriteInt32 (m_tStmtStoragePeriod.MinTotalDays);
		// The version byte is written where the reader expects it. Records written here always
		// carry the current VERSION, so the reader's legacy branches never apply to them.
		aBinData.WriteByte (VERSION);
		aBinData.WriteInt32 ((Int32) m_nSendRecvFlags);
		aBinData.WriteSwiftDate (m_tSendRecvDate);
		aBinData.WriteSwiftDate (m_tStmtBalanceDate);
		aBinData.WriteDecimal (m_dStmtBalanceValue);
		// version 2 is starting here
		// m_fHaveOverdraftLimit
		aBinData.WriteBool (false);
		// m_fHaveAvailableFunds
		aBinData.WriteBool (false);
		// m_fHaveCreditInterestRate
		aBinData.WriteBool (false);
		// m_fHaveDebitInterestRate
		aBinData.WriteBool (false);
		// m_nStmtPageCount
		aBinData.WriteInt32 (0);
		aBinData.WriteSwiftDate (m_tOnlineBalanceDate);
		aBinData.WriteDecimal (m_dOnlineBalanceValue);
		aBinData.WriteString (m_sOrderContactName);
		aBinData.WriteInt32 ((int) m_nAcctFlags);
		aBinData.WriteSwiftDate (m_tOpeningDate);

		// AcctHolderName version 4 was changed to multiple lines with address
		// With version 5 multiple lines are gone and replaced with StreetName and TownName
		if (m_sAcctHolderStreetName == null && m_sAcctHolderTownName == null)
			aBinData.WriteString (null);
		else
			aBinData.WriteString (m_sAcctHolderStreetName + "\n" + m_sAcctHolderTownName);

		aBinData.WriteDecimal (m_dCreditInterestRate);
		aBinData.WriteDecimal (m_dDebitInterestRate);
		aBinData.WriteDecimal (m_nOverdraftInterestRate);
		aBinData.WriteDecimal (m_nOverdraftLimit);
		aBinData.WriteString (m_sHbciAcctSubID);
		// The full timestamp is written in addition to the date-only value above, so the reader
		// can restore the time of day.
		aBinData.WriteDateTime (m_tSendRecvDate);		// version 4 adds send/recv time
		aBinData.WriteString (m_sCreditorID);
		aBinData.WriteString (m_sRefAcctIBAN);

		// The marker tells the reader whether a count and a list of strings follow; a null array
		// writes only false.
		if (m_vsReclassAcctsIBAN != null)
			{
			// version 8 adds reclassification accounts
			aBinData.WriteBool (true);
			int nCount = m_vsReclassAcctsIBAN.Length;
			aBinData.WriteInt32 (nCount);
			for (int nIndex = 0; nIndex < nCount; nIndex++)
				aBinData.WriteString (m_vsReclassAcctsIBAN [nIndex]);
			}
		else
			aBinData.WriteBool (false);

		aBinData.WriteString (m_sAcctOriginatorName);
		aBinData.WriteString (m_sLastDownloadToken);
		aBinData.WriteString (m_sReserved);

		aBinData.WriteInt16 (m_nPosition);
		aBinData.WriteInt32 (m_nGroupOID);
		aBinData.WriteInt16 ((int) m_nBalanceFlags);		// version 11
		aBinData.WriteDecimal (m_nAvailableFunds);			// version 15
		aBinData.WriteDateTime (m_tStmtBalanceDate);
		aBinData.WriteDateTime (m_tOnlineBalanceDate);
		aBinData.WriteDateTime (m_tLastDownloadDate);
		aBinData.WriteInt16 ((int) m_nNotifyFlags);
		aBinData.WriteDecimal (m_nNotifyMinDebit);
		aBinData.WriteDecimal (m_nNotifyMinCredit);
		aBinData.WriteDecimal (m_nNotifyMinBalance);
		aBinData.WriteDecimal (m_nNotifyMaxBalance);
		aBinData.WriteDecimal (m_nNotifySpendingLimit);
		// version 19: write ContactOnlineType
		// version 19: write SendReceiveFlags
		aBinData.WriteString (m_sHbciCustID);
		aBinData.WriteString (m_tPaymtsStoragePeriod.ToString());		// version 22
		aBinData.WriteString (m_tFilesStoragePeriod.ToString());		// version 22
		aBinData.WriteDateTime (DateTime.MinValue);							// obsolete purge date
		aBinData.WriteGuid (m_tContactGuid);
		aBinData.WriteGuid (m_tOrderContactGuid);
		aBinData.WriteDate (m_tSevDeskLastEntryDate);						// version 24
		aBinData.WriteInt32 ((int) m_nSevDeskAcctFlags);
		aBinData.WriteString (m_sAcctIconName);								// version 25
		aBinData.NextChunk();
		// The byte after NextChunk is always 1, and the reader discards it.
		aBinData.WriteByte (1);		// content files needs to be written

		// m_tStmtPageStoragePeriod (was removed in version 22)
		}
	#endregion

	#region Public functions

	/// <summary>
	/// Creates a new account of the same type through the type-driven constructor and copies
	/// identity, naming, holder, storage, flag, position, group, contact, export and icon fields.
	/// Balances, interest and overdraft data, notification settings, download dates and token, HBCI
	/// IDs, opening date, reference and reclassification IBANs and all loaded content are not
	/// copied, so they keep the constructor defaults. The account number is copied, replacing the
	/// OID-based one set by the constructor.
	/// </summary>
	public Acct Clone()
		{
		return new Acct (this.Model, m_nAcctType)
			{
			m_sCountryCode = m_sCountryCode,
			m_sBankCode = m_sBankCode,
			m_sAcctNo = m_sAcctNo,
			m_sCurrency = m_sCurrency,
			m_sAcctName = m_sAcctName,
			m_sIBAN = m_sIBAN,
			m_sBIC = m_sBIC,
			m_sAcctDescription = m_sAcctDescription,
			m_sAcctHolderName = m_sAcctHolderName,
			m_sAcctHolderStreetName = m_sAcctHolderStreetName,
			m_sAcctHolderTownName = m_sAcctHolderTownName,
			m_tStmtStoragePeriod = m_tStmtStoragePeriod,
			m_tStmtPurgeDate = m_tStmtPurgeDate,
			m_tPaymtsStoragePeriod = m_tPaymtsStoragePeriod,
			m_tPaymtsPurgeDate = m_tPaymtsPurgeDate,
			m_tFilesStoragePeriod = m_tFilesStoragePeriod,
			m_tFilesPurgeDate = m_tFilesPurgeDate,
			m_nSendRecvFlags = m_nSendRecvFlags,
			m_nAcctFlags = m_nAcctFlags,
			m_sCreditorID = m_sCreditorID,
			m_sAcctOriginatorName = m_sAcctOriginatorName,
			m_sReserved = m_sReserved,
			m_nPosition = m_nPosition,
			m_nGroupOID = m_nGroupOID,
			m_tContactGuid = m_tContactGuid,
			m_tOrderContactGuid = m_tOrderContactGuid,
			m_sContactName = m_sContactName,
			m_sOrderContactName = m_sOrderContactName,
			m_tSevDeskLastEntryDate = m_tSevDeskLastEntryDate,
			m_nSevDeskAcctFlags = m_nSevDeskAcctFlags,
			m_sAcctIconName = m_sAcctIconName
			};
		}




	/// <summary>
	/// Forwards to the content objects through their fields rather than their properties. Only
	/// collections already loaded are touched, and none is created or loaded just to detach its
	/// events.
	/// </summary>
	internal override void KillEvents()
		{
		base.KillEvents();
		m_aStmt?.KillEvents();
		m_aPaymts?.KillEvents();
		m_aStos?.KillEvents();
		m_aPortf?.KillEvents();
		m_aPortfTxns?.KillEvents();
		m_aAssets?.KillEvents();
		m_aFiles?.KillEvents();
		m_aPayChecks?.KillEvents();
		m_aPayCheckSplits?.KillEvents();
		m_vTaxExemptions?.KillEvents();
		}
	#endregion

	#region IModelSubject properties

	public override AcctChoiceType ChoiceType => AcctChoiceType.Acct;
	/// <summary>
	/// When treated as an account choice, a single account is its own and only member.
	/// </summary>
	public override Acct[] GetAccts()
		{
		return new Acct[] { this };
		}
	#endregion

	#region Public properties

	/// <summary>
	/// Reads Int32.MaxValue while the account has no Parent, so CompareTo sorts an unattached
	/// account after attached ones with lower positions. The setter passes true to SetDirty, where
	/// most other setters here pass false.
	/// </summary>
	public int Position
		{
		get
			{
			if (this.Parent != null)
				return m_nPosition;
			else
				return Int32.MaxValue;
			}

		set
			{
			if (value != m_nPosition)
				{
				m_nPosition = value;
				SetDirty (true);
				}
			}
		}



	/// <summary>
	/// Changes the position without calling SetDirty, unlike the Position setter.
	/// </summary>
	internal void SetPosition (int nPosition)
		{
		m_nPosition = nPosition;
		}



	/// <summary>
	/// Same rule as Position: without a Parent the getter reads Int32.MaxValue. A stored value of 0
	/// means ungrouped.
	/// </summary>
	public int GroupOID
		{
		get
			{
			if (this.Parent != null)
				return m_nGroupOID;
			else
				return Int32.MaxValue;
			}

		set
			{
			if (value != m_nGroupOID)
				{
				m_nGroupOID = value;
				SetDirty (false);
				}
			}
		}



	public AcctGroup Group
		{
		get
			{
			// Resolves the group by OID on every read. A value of 0, or a missing Groups
			// collection, yields null.
			return m_nGroupOID != 0 ? this.Model.Groups?.FindGroup (m_nGroupOID) : null;
			}
		}



	public AcctTypes AcctType
		{
		get
			{
			return m_nAcctType;
			}
		}



	/// <summary>
	/// A null field reads as the world default country, but WriteBin stores the null itself. The
	/// setter passes the value through Model.Trim and compares the result, so input that Trim maps
	/// to the stored value causes no dirty marking. Most string setters below follow this same
	/// pattern.
	/// </summary>
	public string CountryCode
		{
		get
			{
			return m_sCountryCode ?? WorldInfo.DefaultCountryCode;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sCountryCode)
				{
				m_sCountryCode = sValue;
				SetDirty (false);
				}
			}
		}
	

	public string BankCode
		{
		get
			{
			return m_sBankCode;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sBankCode)
				{
				m_sBankCode = sValue;
				SetDirty (false);
				}
			}
		}
	


	public string AcctNo
		{
		get
			{
			return m_sAcctNo;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctNo)
				{
				m_sAcctNo = sValue;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// A non-empty user description replaces the generated text entirely.
	/// </summary>
	public string AcctInfoDisplayString
		{
		get
			{
			if (!string.IsNullOrEmpty (m_sAcctDescription))
				return m_sAcctDescription;
			else
				return this.DefaultAcctInfoDisplayString;
			}
		}



	/// <summary>
	/// The holder name wins when ShowAcctHolderName is set, the type has an Hbci bit and a name
	/// exists. Otherwise the text depends on the type, and any result left null falls back to the
	/// raw account number. For example, a Cash account matches no case below and shows AcctNo.
	/// </summary>
	public string DefaultAcctInfoDisplayString
		{
		get
			{
			string sInfo = null;

			if ((m_nAcctFlags & AcctFlags.ShowAcctHolderName) != 0 && (m_nAcctType & AcctTypes.Hbci) != AcctTypes.None &&
				!string.IsNullOrEmpty (m_sAcctHolderName))
				{
				return m_sAcctHolderName;
				}

			switch (m_nAcctType)
				{
				case AcctTypes.Bank:
				case AcctTypes.Portfolio:
				case AcctTypes.Asset:
					// Bank accounts are defined by country code, bank code and account number
					// Use IBAN verbatim if available
					if (m_nAcctType == AcctTypes.Bank || !IsOfflineAccount)
						sInfo = FormatAcctNo (CountryCode, BankCode, AcctNo, IBAN);
					break;

				case AcctTypes.CreditCard:
					// Credit card accounts are defined by the credit card number
					sInfo = FormatCreditCardNo (AcctNo);
					// FormatCreditCardNo returns an empty string for null or for 10 or fewer
					// characters, and then the plain bank code and number format is used.
					if (string.IsNullOrEmpty (sInfo))
						sInfo = FormatAcctNo (CountryCode, BankCode, AcctNo, null);
					break;

				case AcctTypes.PayPal:
					// PayPal accounts are defined by the PayPal user ID
					OnlineContact aContact = this.Contact;
					if (aContact != null)
						sInfo = aContact.UserID;
					break;
				}

			return sInfo ?? AcctNo;
			}
		}



	/// <summary>
	/// An IBAN takes precedence over bank code and number. A German IBAN is split after 4 and after
	/// 12 characters, so a 22-character IBAN becomes groups of 4, 8 and 10: country and check
	/// digits, the 8-digit bank code, then the account number. Other IBANs go through
	/// SepaIBAN.Format. Without an IBAN, bank code and number are joined by one space, either
	/// appears alone, and with neither the result is empty.
	/// </summary>
	public static string FormatAcctNo
			(
			string sCountryCode,
			string sBankCode,
			string sAcctNo,
			string sAcctIBAN
			)
		{
		StringBuilder sb = new StringBuilder (32);

		if (sAcctIBAN != null)
			{
			if (SepaIBAN.TryCapture (sAcctIBAN).CountryCode == "DE")
				{
				// Compact IBAN display format for German accounts,
				// grouping check digits, bank code and account number
				sb.Append (sAcctIBAN.Substring (0, 4));
				sb.Append (' ');
				sb.Append (sAcctIBAN.Substring (4, 8));
				sb.Append (' ');
				sb.Append (sAcctIBAN.Substring (12));
				}
			else
				sb.Append (SepaIBAN.Format (sAcctIBAN));
			}
		else
			{
			if (sBankCode != null)
				sb.Append (sBankCode);

			if (sAcctNo != null)
				{
				if (sb.Length > 0)
					sb.Append (' ');

				sb.Append (sAcctNo);
				}
			}

		return sb.ToString();
		}



	/// <summary>
	/// Returns an empty string for null or for 10 or fewer characters. A 15-character number uses
	/// 4-6-5 grouping, with the middle six masked by dots when fMasked is true. Other lengths show
	/// the first four characters and then blocks of up to four. When masked, every block except the
	/// last becomes dots, so 16 digits show four digits, two dot blocks and the last four digits.
	/// </summary>
	public static string FormatCreditCardNo
			(
			string sCreditCardNo,
			bool fMasked = true
			)
		{
		StringBuilder sb = new StringBuilder (32);

		if (sCreditCardNo != null && sCreditCardNo.Length > 10)
			{
			if (sCreditCardNo.Length == 15)
				{
				// American Express: 4-6-5 format
				sb.Append (sCreditCardNo.Substring (0, 4));
				sb.Append (" ");
				if (fMasked)
					sb.Append ('·', 6);
				else
					sb.Append (sCreditCardNo.Substring (4, 6));
				sb.Append (" ");
				sb.Append (sCreditCardNo.Substring (sCreditCardNo.Length - 5));
				}

			else
				{
				// Visa and other brands: 4-4-4-4 format
				int nStart;
				int nChars;
				int nLength = sCreditCardNo.Length;

				sb.Append (sCreditCardNo.Substring (0, 4));

				for (nStart = 4; nStart < nLength; nStart += 4)
					{
					sb.Append (" ");
					nChars = Math.Min (nLength - nStart, 4);
					// A block stays plain only if it starts within the last four characters. With
					// 13 characters, blocks start at 4 and 8 (both before 9, so each becomes four
					// dots) and at 12, which holds the single final character. The result is the
					// first four digits, two dot blocks and one digit.
					if (fMasked && nStart < (nLength - 4))	// all but the last block are masked
						sb.Append ('·', nChars);
					else
						sb.Append (sCreditCardNo.Substring (nStart, nChars));
					}
				}
			}

		return sb.ToString();
		}




	/// <summary>
	/// A user-chosen icon name overrides the automatic one, and null falls through to
	/// GetAutoAcctIconName.
	/// </summary>
	public override string AcctIconName
		{
		get
			{
			return m_sAcctIconName ?? this.GetAutoAcctIconName();
			}
		}



	public string UserAcctIconName
		{
		get
			{
			return m_sAcctIconName;
			}

		set
			{
			if (m_sAcctIconName != value)
				{
				m_sAcctIconName = value;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// Caches the name computed by AcctIcon until OnPropertyChanged clears it. Any exception is
	/// logged and null is returned. Because nothing is cached on failure or on a null result, the
	/// next call computes again.
	/// </summary>
	public string GetAutoAcctIconName()
		{
		try
			{
			if (m_sAutoAcctIcon == null)
				m_sAutoAcctIcon = AcctIcon.GetAcctIconName (this);
			return m_sAutoAcctIcon;
			}
		catch (Exception e)
			{
			App.Singleton.Logging.Exception (e, @"AcctIconName");
			}
		return null;
		}





	/// <summary>
	/// As with the country, a null field reads as the world default currency while WriteBin stores
	/// the null. Asset and Portfolio accounts rely on this until a currency is set.
	/// </summary>
	public override string CurrencyCode
		{
		get
			{
			return m_sCurrency ?? WorldInfo.DefaultCurrencyCode;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sCurrency)
				{
				m_sCurrency = sValue;
				SetDirty (false);
				}
			}
		}




	public override decimal DecValue
		{
		get
			{
			// Return value of the account used as amount of size prefix for sorting by amounts

			return this.BookBalanceValue;
			}
		}



	public string HbciAcctSubID
		{
		get
			{
			return m_sHbciAcctSubID;
			}

		set
			{
			string sValue = Model.Trim (value);

			if (sValue != m_sHbciAcctSubID)
				{
				m_sHbciAcctSubID = sValue;
				SetDirty (false);
				}
			}
		}



	public string HbciCustID
		{
		get
			{
			return m_sHbciCustID;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sHbciCustID)
				{
				m_sHbciCustID = sValue;
				SetDirty (false);
				}
			}
		}



	public string AcctName
		{
		get
			{
			if (!string.IsNullOrEmpty (m_sAcctName))
				return m_sAcctName;

			// An empty or null stored name falls back to the display name of the account type.
			return FinModel.AcctType.GetName(m_nAcctType);
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctName)
				{
				m_sAcctName = sValue;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// Reports only whether a name is stored, independently of the type-name fallback in AcctName.
	/// </summary>
	public bool HasAcctName
		{
		get
			{
			return m_sAcctName != null;
			}
		}



	public string AcctInfoForGrid
		{
		get
			{
			// Two-line text with account name, account info

			string sInfo = this.AcctName;
			string sText = this.AcctInfoDisplayString;

			// The second line is added only when the display string is non-empty, so the result
			// can be the name alone.
			if (!string.IsNullOrEmpty (sText))
				sInfo = sInfo + Environment.NewLine + sText;

			return sInfo;
			}
		}



	/// <summary>
	/// Each line is appended only when its field is non-null. The account-number line needs both
	/// the number and the bank code, so an account with a number but no bank code gets no such line
	/// here.
	/// </summary>
	public string AcctInfoForReport
		{
		get
			{
			// Three-line text with account name, account info and account holder
			// This layout is used for most reports

			string sInfo = this.AcctName;

			if (m_sIBAN != null)
				{
				sInfo = sInfo + Environment.NewLine;
				sInfo = sInfo + m_sIBAN;
				}
			if (m_sAcctNo != null && m_sBankCode != null)
				{
				sInfo = sInfo + Environment.NewLine;
				sInfo = sInfo + Txt.Format ("Acct_AcctNoBankCode", m_sAcctNo, m_sBankCode);
				}
			if (m_sAcctHolderName != null)
				{
				sInfo = sInfo + Environment.NewLine;
				sInfo = sInfo + m_sAcctHolderName;
				}

			return sInfo;
			}
		}



	/// <summary>
	/// Appends the account number in parentheses unless the name already contains it. For example,
	/// name Giro with number 12345 gives Giro (12345), while name Giro 12345 stays unchanged.
	/// </summary>
	public string AcctDisplayName
		{
		get
			{
			// Longer version of name combining account name with account number, for lists
			// and places that don't show any other identifying information for the account

			string sInfo = this.AcctName;

			if (m_sAcctNo == null || sInfo.IndexOf (m_sAcctNo) >= 0)
				return sInfo;

			return sInfo + " (" + m_sAcctNo + ")";
			}
		}



	public OnlineContact Contact
		{
		// A GUID lookup is tried first, and the legacy name is used only when no GUID exists. A
		// name match adopts the contact's GUID in memory without SetDirty, and WriteBin stores it
		// on the next save. A failed lookup leaves the cache null, so every access repeats the
		// search.
		get
			{
			// Ensure valid contact reference on demand and change notifications
			// (in the Model framework "contact" is associated with a financial institute)

			if (m_aContact == null)
				{
				if (m_tContactGuid != Guid.Empty)
					m_aContact = this.Model.Contacts.FindContact (m_tContactGuid);

				else if (!string.IsNullOrEmpty (m_sContactName))
					{
					// Likely the legacy scenario if no GUID exists
					// Attempt to find contact anyhow, by name
					m_aContact = this.Model.Contacts.FindContact (m_sContactName);
					if (m_aContact != null)
						{
						// Update to new contact found by name - this enabled contact renaming in the same installation
						m_tContactGuid = m_aContact.ContactGuid;
						}
					}
				}

			return m_aContact;
			}

		// Keeps the cached object, GUID and name consistent with each other. Clearing the contact
		// also clears the order contact, so an account without a contact carries no separate
		// upload contact.
		set
			{
			void __SetContact (Guid tContactGuid, string sContactName)
				{
				bool fModified = false;
				if (tContactGuid != m_tContactGuid)
					{
					m_tContactGuid = tContactGuid;
					fModified = true;
					}
				if (sContactName != m_sContactName)
					{
					m_sContactName = sContactName;
					fModified = true;
					}
				if (fModified)
					SetDirty (false);
				}

			m_aContact = value;

			if (m_aContact != null)
				__SetContact (m_aContact.ContactGuid, m_aContact.ContactName);
			else
				{
				__SetContact (Guid.Empty, null);
				this.OrderContact = null;
				}
			}
		}



	public bool IsNaggingContact
		{
		get
			{
			return m_nAcctFlags.HasFlag (AcctFlags.NaggingContact);
			}
		}
	

	public OnlineContact OrderContact
		{
		// With ModelOEM.NoOrderContact set, any stored order contact is ignored and the account
		// contact is returned. Otherwise the order contact resolves like Contact and falls back to
		// Contact when nothing is found. A non-null result therefore does not prove that a
		// separate order contact exists.
		get
			{
			// Ensure valid contact reference on demand and change notifications
			// (in the Model framework "contact" is associated with a financial institute)

			if (ModelOEM.NoOrderContact)
				return this.Contact;

			if (m_aOrderContact == null)
				{
				if (m_tOrderContactGuid != Guid.Empty)
					m_aOrderContact = this.Model.Contacts.FindContact (m_tOrderContactGuid);
				else if (!string.IsNullOrEmpty (m_sOrderContactName))
					{
					// Likely the legacy scenario if no GUID exists
					// Attempt to find contact anyhow, by name
					m_aOrderContact = this.Model.Contacts.FindContact (m_sOrderContactName);
					if (m_aOrderContact != null)
						{
						// Update to new contact found by name - this enabled contact renaming in the same installation
						m_tOrderContactGuid = m_aOrderContact.ContactGuid;
						}
					}
				}

			return m_aOrderContact ?? this.Contact;
			}

		// The value is stored even when NoOrderContact is set, although the getter then ignores
		// it.
		set
			{
			void __SetContact (Guid tContactGuid, string sContactName)
				{
				bool fModified = false;
				if (tContactGuid != m_tOrderContactGuid)
					{
					m_tOrderContactGuid = tContactGuid;
					fModified = true;
					}
				if (sContactName != m_sOrderContactName)
					{
					m_sOrderContactName = sContactName;
					fModified = true;
					}
				if (fModified)
					SetDirty (false);
				}

			m_aOrderContact = value;

			if (m_aOrderContact != null)
				__SetContact (m_aOrderContact.ContactGuid, m_aOrderContact.ContactName);
			else
				__SetContact (Guid.Empty, null);
			}
		}



	public bool IsNaggingOrderContact
		{
		get
			{
			if (ModelOEM.NoOrderContact)
				return this.IsNaggingContact;
			return m_nAcctFlags.HasFlag (AcctFlags.NaggingOrderContact);
			}
		}

			

	/// <summary>
	/// Compares the stored IBAN with one fixed literal. Any other value, null included, gives
	/// false.
	/// </summary>
	public bool IsSurrogateAccount
		{
		get
			{
			return m_sIBAN == "DE06202208000000024118";
			}
		}



	/// <summary>
	/// Both the online and the offline test go through the Contact getter, so either may trigger a
	/// contact lookup.
	/// </summary>
	public bool IsOnlineAccount
		{
		get
			{
			return (this.Contact != null);
			}
		}



	public bool IsOfflineAccount
		{
		get
			{
			return (this.Contact == null);
			}
		}



	/// <summary>
	/// True when the account is not excluded from general send/receive and CouldRundrufAcct holds.
	/// </summary>
	public bool IsRundrufAcct
		{
		get
			{
			return (m_nAcctFlags & AcctFlags.ExcludeFromGeneralSendRecv) == 0 && this.CouldRundrufAcct;
			}
		}


	/// <summary>
	/// Requires a resolved contact and at least one send/receive flag. It reads m_nSendRecvFlags
	/// directly, without the OEM mask that the SendRecvFlags property applies.
	/// </summary>
	public bool CouldRundrufAcct
		{
		get
			{
			if (this.Contact == null)
				return false;

			return m_nSendRecvFlags != OnlineSendReceiveFlags.None;
			}
		}



	/// <summary>
	/// Both the flag properties below and this property funnel their changes through this setter,
	/// so only a real flag change marks the account dirty.
	/// </summary>
	public AcctNotifyFlags NotifyFlags
		{
		get
			{
			return m_nNotifyFlags;
			}

		set
			{
			if (value != m_nNotifyFlags)
				{
				m_nNotifyFlags = value;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// Reads true only when the disable flag is clear and both thresholds are zero or positive. The
	/// setter only toggles the flag, so with a negative threshold the getter still reports false
	/// after being set to true.
	/// </summary>
	public bool NotifyDebitCreditEnabled
		{
		get
			{
			return (0 == (m_nNotifyFlags & AcctNotifyFlags.DisableDebitCreditNotify)) && m_nNotifyMinDebit >= 0 && m_nNotifyMinCredit >= 0;
			}

		set
			{
			AcctNotifyFlags nFlags = m_nNotifyFlags;
			if (value)
				{
				nFlags = (nFlags & ~AcctNotifyFlags.DisableDebitCreditNotify);
				}
			else
				{
				nFlags = nFlags | AcctNotifyFlags.DisableDebitCreditNotify;
				}

			this.NotifyFlags = nFlags;
			}
		}



	public decimal NotifyMinDebit
		{
		get
			{
			return m_nNotifyMinDebit;
			}

		set
			{
			if (value != m_nNotifyMinDebit)
				{
				m_nNotifyMinDebit = value;
				SetDirty (false);
				}
			}
		}



	public decimal NotifyMinCredit
		{
		get
			{
			return m_nNotifyMinCredit;
			}

		set
			{
			if (value != m_nNotifyMinCredit)
				{
				m_nNotifyMinCredit = value;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// Balance notification uses the opposite polarity from debit/credit notification: it is off
	/// unless EnableBalanceNotify is set.
	/// </summary>
	public bool NotifyBalanceEnabled
		{
		get
			{
			return 0 != (m_nNotifyFlags & AcctNotifyFlags.EnableBalanceNotify);
			}

		set
			{
			AcctNotifyFlags nFlags = m_nNotifyFlags;
			if (value)
				nFlags = nFlags | AcctNotifyFlags.EnableBalanceNotify;
			else
				nFlags = (nFlags & ~AcctNotifyFlags.EnableBalanceNotify);

			this.NotifyFlags = nFlags;
			}
		}



	public decimal NotifyMinBalance
		{
		get
			{
			return m_nNotifyMinBalance;
			}

		set
			{
			if (value != m_nNotifyMinBalance)
				{
				m_nNotifyMinBalance = value;
				SetDirty (false);
				}
			}
		}



	public decimal NotifyMaxBalance
		{
		get
			{
			return m_nNotifyMaxBalance;
			}

		set
			{
			if (value != m_nNotifyMaxBalance)
				{
				m_nNotifyMaxBalance = value;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// The filter is lowercased once and each field on comparison, so matching ignores case with
	/// invariant rules. Null or empty fields never match, and the first matching field ends the
	/// search.
	/// </summary>
	public override bool MatchSearchText
			(
			string sFilterText
			)
		{
		bool __MatchesField (string sField)
			{
			if (string.IsNullOrEmpty (sField))
				return false;
			return sField.ToLowerInvariant().Contains (sFilterText);
			}

		sFilterText = sFilterText.ToLowerInvariant();
		return __MatchesField (this.AcctName) ||
			__MatchesField (this.AcctInfoDisplayString) ||
			__MatchesField (m_sBankCode) ||
			__MatchesField (m_sAcctNo) ||
			__MatchesField (m_sIBAN) ||
			__MatchesField (m_sBIC) ||
			__MatchesField (m_sAcctHolderName) ||
			__MatchesField (m_sAcctOriginatorName);
		}



	/// <summary>
	/// Checks run in this order: a valid IBAN, Bank type, the OEM-specific shortcut, and finally a
	/// resolved order contact that supports the order for this account. Any failed check returns
	/// false.
	/// </summary>
	public bool SupportsOrder (OutboxOrderType nOrderType)
		{
		if (!SepaIBAN.IsValid (m_sIBAN))
			return false;

		if (m_nAcctType != AcctTypes.Bank)
			return false;

		// SIMBA - no payment order contact so check for contact
		if (ModelOEM.OEMName == "SIMBA" && IsNaggingOrderContact && ((nOrderType == OutboxOrderType.Login) || (nOrderType == OutboxOrderType.AcctStmtRequest)))
			return true;

		OnlineContact aContact = this.OrderContact;
		if (aContact == null)
			return false;

		// Check supported order types of the contact
		if (!aContact.SupportsOrder (this, nOrderType))
			return false;

		return true;
		}



	/// <summary>
	/// Request orders never open, and only Bank accounts can open any order.
	/// </summary>
	public bool OpensOrder (OutboxOrderType nOrderType)
		{
		// Check if can create new order
		// What this means, in distinction to SupportsOrder, is that ModelOEM.Supports* settings for the OEM
		// are taken into account

		if (nOrderType == OutboxOrderType.Request)
			return false;

		// supported only for banking accounts
		if (m_nAcctType != AcctTypes.Bank)
			return false;
		 
		switch (nOrderType)
			{
			case OutboxOrderType.SepaSingRemitt:
			case OutboxOrderType.IntRemitt:
			case OutboxOrderType.SepaSingDirDeb:
			case OutboxOrderType.SepaMultRemitt:
			case OutboxOrderType.SepaMultDirDeb:
			case OutboxOrderType.MultIntRemitt:
			case OutboxOrderType.SepaInstPaymt:
			case OutboxOrderType.SepaUrgntPaymt:
			case OutboxOrderType.SepaSingDirDebB2B:
			case OutboxOrderType.SepaMultDirDebB2B:
			case OutboxOrderType.IntRemittIso20022:
			case OutboxOrderType.MultIntRemittIso20022:
			case OutboxOrderType.SepaMultInstPaymt:
				// Payment orders open whenever the OEM does not disable account payments, even
				// without a contact. Only when the OEM disables them does SupportsOrder decide.
				return !ModelOEM.NoAcctPaymts || this.SupportsOrder (nOrderType);

			case OutboxOrderType.SepaSetupStandingOrder:
			case OutboxOrderType.SepaSetupStandingDirDeb:
			case OutboxOrderType.SepaSetupStandingDirDebB2B:
			case OutboxOrderType.SepaSetupStandingInstPaymt:
				return !ModelOEM.NoAcctStos || this.SupportsOrder (nOrderType);

			case OutboxOrderType.PayCheckSign:
			case OutboxOrderType.PayCheckCancel:
				// Online paychecks only if the OEM does not disable them
				return !ModelOEM.NoAcctPayChecks && this.SupportsOrder (nOrderType);

			default:
				return this.SupportsOrder (nOrderType);
			}
		}
	
	

	/// <summary>
	/// Returns null rather than an empty array when orders are disabled or no order contact
	/// resolves; otherwise the array may still be empty. An order type is included only when both
	/// the OEM and SupportsOrder accept it.
	/// </summary>
	public OutboxOrderType[] GetSupportedOrders()
		{
		if (ModelOEM.NoOrders)
			return null;

		if (this.OrderContact == null)
			return null;

		List<OutboxOrderType> vOrders = new List<OutboxOrderType>();

		IEnumerable<OutboxOrderType> vOrderTypes = OutboxOrderTypeConverter.GetAllOrderTypes();
		foreach (OutboxOrderType nOrderType in vOrderTypes)
			{
			if (ModelOEM.SupportsOrder (nOrderType) && this.SupportsOrder (nOrderType))
				vOrders.Add (nOrderType);
			}
		return vOrders.ToArray();
		}



	/// <summary>
	/// Counts outbox orders in the Active state whose order account OID equals this account's OID.
	/// Without an outbox the count is 0.
	/// </summary>
	public int GetActiveOrderCount()
		{
		int nCount = 0;

		Outbox aOutbox = this.Model.Outbox;
		if (aOutbox != null)
			{
			foreach (OutboxOrder aOrder in aOutbox)
				{
				if ((aOrder.State == OutboxOrderState.Active) && (aOrder.OrderAcctOID == this.OID))
					nCount++;
				}
			}

		return nCount;
		}



	public string IBAN
		{
		get
			{
			return m_sIBAN;
			}

		set
			{
			// The IBAN is normalized by SepaIBAN.Capture rather than Model.Trim before it is
			// compared with the stored value.
			string sValue = SepaIBAN.Capture (value);
			if (sValue != m_sIBAN)
				{
				m_sIBAN = sValue;
				SetDirty (false);
				}
			}
		}

	public string BIC
		{
		get
			{
			return m_sBIC;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sBIC)
				{
				m_sBIC = sValue;
				SetDirty (false);
				}
			}
		}


	// BIC11 is created on the fly from the BIC, padded with 'X' to 11 chars
	public string BIC11
		{
		get
			{
			string sBIC = this.BIC;
			// An 8-character BIC gains three trailing X characters. An 11-character BIC is
			// returned unchanged, and a null BIC stays null.
			return sBIC == null ? null : sBIC.PadRight (11, 'X');
			}
		}



	public string AcctHolderName
		{
		get
			{
			return m_sAcctHolderName;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctHolderName)
				{
				m_sAcctHolderName = sValue;
				SetDirty (false);
				}
			}
		}


	public string AcctHolderStreetName
		{
		get
			{
			return m_sAcctHolderStreetName;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctHolderStreetName)
				{
				m_sAcctHolderStreetName = sValue;
				SetDirty (false);
				}
			}
		}

	public string AcctHolderTownName
		{
		get
			{
			return m_sAcctHolderTownName;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctHolderTownName)
				{
				m_sAcctHolderTownName = sValue;
				SetDirty (false);
				}
			}
		}



	public string AcctDescription
		{
		get
			{
			return m_sAcctDescription;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctDescription)
				{
				m_sAcctDescription = sValue;
				SetDirty (false);
				}
			}
		}

	/// <summary>
	/// Builds one line per available item: the holder, then the IBAN or else the account number,
	/// then the BIC or else the bank code, then the creditor ID. Each item after the holder starts
	/// with a newline, so without a holder name the text begins with a line break. Labels come from
	/// Txt resources.
	/// </summary>
	public string GetClipboardText()
		{
		StringBuilder sb = new StringBuilder();

		if (m_sAcctHolderName != null)
			sb.Append (m_sAcctHolderName);

		if (m_sIBAN != null)
			{
			if (SepaIBAN.IsValid (m_sIBAN))
				{
				// IBAN is one of the few cases when the formatted result is copied to the clipboard
				SepaIBAN aIBAN = new SepaIBAN (m_sIBAN);
				sb.Append (Environment.NewLine);
				sb.Append (SepaIBAN.Format(aIBAN.IBAN));
				}
			else
				{
				// Invalid IBAN
				sb.Append (Environment.NewLine);
				// Display as-is
				sb.Append (m_sIBAN);
				}
			}
		else if (m_sAcctNo != null)
			{
			sb.Append (Environment.NewLine);
			sb.Append (Txt.Get ("Acct_AcctNo"));
			sb.Append (" ");
			sb.Append (m_sAcctNo);
			}

		if (m_sBIC != null)
			{
			sb.Append (Environment.NewLine);
			sb.Append (Txt.Get ("Acct_BIC"));
			sb.Append (" ");
			sb.Append (m_sBIC);
			}

		else if (m_sBankCode != null)
			{
			sb.Append (Environment.NewLine);
			sb.Append (Txt.Get ("Acct_BankCode"));
			sb.Append (" ");
			sb.Append (m_sBankCode);
			}

		if (m_sCreditorID != null)
			{
			// Normally for group sepa debit
			sb.Append (Environment.NewLine);
			sb.Append (Txt.Get ("Acct_CreditorID"));
			sb.Append (" ");
			sb.Append (m_sCreditorID);
			}

		return sb.ToString();
		}




	public bool HasInterestRates
		{
		get
			{
			// Interest rates apply only to types that share a bit with the AcctTypes.InterestRates
			// mask.
			return (m_nAcctType & AcctTypes.InterestRates) != AcctTypes.None;
			}
		}



	public decimal CreditInterestRate
		{
		get
			{
			return m_dCreditInterestRate;
			}

		set
			{
			if (value != m_dCreditInterestRate)
				{
				m_dCreditInterestRate = value;
				SetDirty (false);
				}
			}
		}



	public bool ShowCreditInterestRate
		{
		get
			{
			// The rate is shown only for types with interest rates and only when the user's
			// ShowCreditInterestRate balance flag is set.
			return this.HasInterestRates && m_nBalanceFlags.HasFlag (AcctBalanceFlags.ShowCreditInterestRate);
			}
		}



	public decimal DebitInterestRate
		{
		get
			{
			return m_dDebitInterestRate;
			}

		set
			{
			if (value != m_dDebitInterestRate)
				{
				m_dDebitInterestRate = value;
				SetDirty (false);
				}
			}
		}



	public decimal OverdraftInterestRate
		{
		get
			{
			return m_nOverdraftInterestRate;
			}

		set
			{
			if (value != m_nOverdraftInterestRate)
				{
				m_nOverdraftInterestRate = value;
				SetDirty (false);
				}
			}
		}



	public decimal OverdraftLimit
		{
		get
			{
			return m_nOverdraftLimit;
			}

		set
			{
			if (value != m_nOverdraftLimit)
				{
				m_nOverdraftLimit = value;
				SetDirty (false);
				}
			}
		}



	public bool HasOverdraftLimit
		{
		get
			{
			// Only Bank and CreditCard accounts have an overdraft limit or available funds.
			return m_nAcctType == AcctTypes.Bank || m_nAcctType == AcctTypes.CreditCard;
			}
		}



	public bool ShowOverdraftLimit
		{
		get
			{
			// Needs a nonzero limit on a Bank or CreditCard account, plus either the
			// ShowOverdraftLimit flag or an exceeded limit. An exceeded limit is therefore shown
			// even when the flag is off.
			return this.HasOverdraftLimit && (m_nOverdraftLimit != 0) && (m_nBalanceFlags.HasFlag (AcctBalanceFlags.ShowOverdraftLimit) || this.IsOverOverdraftLimit);
			}
		}



	public bool IsOverOverdraftLimit
		{
		get
			{
			// The limit is stored as a positive amount and compared directly with the statement
			// balance field, not with BookBalanceValue. A limit of 500 with a balance of -600
			// gives -500 > -600, so true; a balance of -400 gives false.
			return this.HasOverdraftLimit && (-m_nOverdraftLimit > m_dStmtBalanceValue);
			}
		}



	public decimal AvailableFunds
		{
		get
			{
			// The bank-reported value is returned as stored only when HasBankAvailableFunds is
			// set. Otherwise the base is the online balance when HaveOnlineBalance holds, else
			// BookBalanceValue, plus the overdraft limit for Bank and CreditCard. A book balance
			// of 200 with a limit of 1000 gives 1200. The setter writes only the bank-reported
			// value.
			if (m_nBalanceFlags.HasFlag (AcctBalanceFlags.HasBankAvailableFunds))
				return m_nAvailableFunds;

			decimal nValue = this.HaveOnlineBalance ? m_dOnlineBalanceValue : this.BookBalanceValue;

			if (this.HasOverdraftLimit)
				nValue += m_nOverdraftLimit;

			return nValue;
			}

		set
			{
			if (value != m_nAvailableFunds)
				{
				m_nAvailableFunds = value;
				SetDirty (false);
				}
			}
		}



	public bool HasAvailableFunds
		{
		get
			{
			return m_nAcctType == AcctTypes.Bank || m_nAcctType == AcctTypes.CreditCard;
			}
		}
	


	public bool ShowAvailableFunds
		{
		get
			{
			// Shown only for Bank and CreditCard accounts and only with the ShowAvailableFunds
			// balance flag.
			return this.HasAvailableFunds && m_nBalanceFlags.HasFlag (AcctBalanceFlags.ShowAvailableFunds);
			}
		}



	public AcctBalanceFlags BalanceFlags
		{
		get
			{
			return m_nBalanceFlags;
			}

		set
			{
			if (value != m_nBalanceFlags)
				{
				m_nBalanceFlags = value;
				SetDirty (false);
				}
			}
		}



	public string CreditorID
		{
		get
			{
			return m_sCreditorID;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sCreditorID)
				{
				m_sCreditorID = sValue;
				SetDirty (false);
				}
			}
		}



	public string AcctOriginatorName
		{
		get
			{
			return m_sAcctOriginatorName;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sAcctOriginatorName)
				{
				m_sAcctOriginatorName = sValue;
				SetDirty (false);
				}
			}
		}



	public string RefAcctIBAN
		{
		get
			{
			return m_sRefAcctIBAN;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sRefAcctIBAN)
				{
				m_sRefAcctIBAN = sValue;
				SetDirty (false);
				}
			}
		}



	public string[] ReclassAcctsIBAN
		{
		get
			{
			return m_vsReclassAcctsIBAN;
			}

		// Marks the account dirty when nullness, length or any element differs. The caller's array
		// is stored by reference, so changing it afterwards bypasses this comparison.
		set
			{
			if (m_vsReclassAcctsIBAN == null && value == null)
				return;
			if (m_vsReclassAcctsIBAN == null || value == null || m_vsReclassAcctsIBAN.Length != value.Length)
				{
				m_vsReclassAcctsIBAN = value;
				SetDirty (false);
				return;
				}
			for (int nIndex = 0; nIndex < m_vsReclassAcctsIBAN.Length; nIndex++)
				{
				if (m_vsReclassAcctsIBAN [nIndex] != value [nIndex])
					{
					m_vsReclassAcctsIBAN = value;
					SetDirty (false);
					return;
					}
				}
			}
		}



	/// <summary>
	/// A MinValue date leaves the stored date unchanged, while the value is compared and stored on
	/// its own. On any change, each content collection is told through its property, which creates
	/// and loads it if it is not loaded yet.
	/// </summary>
	public void SetStmtBalance
			(
			decimal nValue,
			DateTime tDate
			)
		{
		// Update balance if required and notify state listeners whether this leads
		// to changes in Stmt or Paymt

		bool fModified = false;

		if (tDate > DateTime.MinValue && m_tStmtBalanceDate != tDate)
			{
			m_tStmtBalanceDate = tDate;
			fModified = true;
			}

		if (m_dStmtBalanceValue != nValue)
			{
			m_dStmtBalanceValue = nValue;
			fModified = true;
			}

		if (fModified)
			{
			SetDirty (false);

			this.Stmt?.SetBalanceChanged();
			this.Paymts?.SetBalanceChanged();
			this.Stos?.SetBalanceChanged();
			this.PayChecks?.SetBalanceChanged();
			}
		}



	public bool HaveStmtBalance
		{
		// Needs a stored balance date and a statement collection for this type. Online accounts
		// also need a contact that supports statements, while offline accounts qualify on the
		// first two conditions alone.
		get
			{
			if (m_tStmtBalanceDate == DateTime.MinValue)
				return false;

			// No account statement -> do not display statement balance
			if (this.Stmt == null)
				return false;

			// Contact without statement support has no statement balance
			OnlineContact aContact = this.Contact;
			if (aContact != null && !aContact.SupportsStatement (this))
				return false;

			return true;
			}
		}



	public decimal StmtBalanceValue
		{
		get
			{
			return m_dStmtBalanceValue;
			}
		}



	public DateTime StmtBalanceDate
		{
		get
			{
			return m_tStmtBalanceDate;
			}
		}



	public bool HaveOnlineBalance
		{
		// An offline account never has an online balance, even with a stored balance date.
		get
			{
			if (m_tOnlineBalanceDate == DateTime.MinValue)
				return false;

			// only if contact is supporting online-balance
			OnlineContact aContact = this.Contact;
			return aContact != null ? aContact.SupportsBalance (this) : false;
			}
		}



	public decimal OnlineBalanceValue
		{
		get
			{
			return m_dOnlineBalanceValue;
			}

		set
			{
			if (value != m_dOnlineBalanceValue)
				{
				m_dOnlineBalanceValue = value;
				SetDirty (false);
				}
			}
		}



	public DateTime OnlineBalanceDate
		{
		get
			{
			return m_tOnlineBalanceDate;
			}

		set
			{
			if (value != m_tOnlineBalanceDate)
				{
				m_tOnlineBalanceDate = value;
				SetDirty (false);
				}
			}
		}



	public decimal BookBalanceValue
		{
		// The source depends on the type. Portfolio and Asset use the live total of their content
		// in CurrencyCode when any item exists, else the online balance. Every other type uses the
		// statement balance when HaveStmtBalance holds, else the online balance. Reading this may
		// load portfolio, asset or statement content.
		get
			{
			switch (m_nAcctType)
				{
				case AcctTypes.Portfolio:
					if (this.Portf != null && this.Portf.Count > 0)
						{
						// Portfolio: Always use the current portfolio data
						// We don't use m_dStmtBalanceValue for that
						return this.Portf.GetTotalValueCurrent (this.CurrencyCode);
						}
					else
						{
						// Portfolio data unavailable; use online balance
						return m_dOnlineBalanceValue;
						}

				case AcctTypes.Asset:
					if (this.Assets != null && this.Assets.Count > 0)
						return this.Assets.TotalValue (this.CurrencyCode);
					else
						return m_dOnlineBalanceValue;

				default:
					if (this.HaveStmtBalance)
						return m_dStmtBalanceValue;
					else
						return m_dOnlineBalanceValue;
				}
			}
		}



	public decimal BookBalanceValueInCurrency (string sCurrencyCode)
		{
		// Convert booking balance value into price or book-keeping currency
		decimal nValue = this.BookBalanceValue;
		// Conversion is skipped for a zero value or for the same currency; otherwise the model's
		// exchange rates convert the value.
		if (nValue != 0 && this.CurrencyCode != sCurrencyCode)
			{
			nValue = this.Model.ExchangeRates.Convert (this.CurrencyCode, sCurrencyCode, nValue);
			}
		return nValue;
		}



	public DateTime BookBalanceDate
		{
		// Mirrors the choices of BookBalanceValue, so each balance value is paired with the date
		// of the same source.
		get
			{
			switch (m_nAcctType)
				{
				case AcctTypes.Portfolio:
					if (this.Portf != null && this.Portf.Count > 0)
						{
						// Portfolio: Always use the current last download date of the portfolio
						// We don't use m_tStmtBalanceDate for that
						return m_tLastDownloadDate;
						}
					else
						{
						// Portfolio data unavailable; use online balance
						return m_tOnlineBalanceDate;
						}

				case AcctTypes.Asset:
					if (this.Assets != null && this.Assets.Count > 0)
						return m_tLastDownloadDate;
					else
						return m_tOnlineBalanceDate;

				default:
					if (this.HaveStmtBalance)
						return m_tStmtBalanceDate;
					else
						return m_tOnlineBalanceDate;
				}
			}
		}



	/// <summary>
	/// The statement field is used only when no statement collection exists. Otherwise the value is
	/// the statement's entry balance as of today. In both cases the total of scheduled payments is
	/// added.
	/// </summary>
	public decimal AvailableBalance()
		{
		// Available balance as per banking semantics:
		// Account statement balance of today plus amounts of scheduled (future) payments

		decimal nValue = m_dStmtBalanceValue;

		if (this.Stmt != null)
			nValue = this.Stmt.EntryBalance (DateTime.Today, false);

		if (this.Paymts != null)
			nValue += this.Paymts.TotalAmountScheduled();

		return nValue;
		}

	

	public decimal AvailableBalanceInCurrency (string sCurrencyCode)
		{
		// Convert available balance value into price or book-keeping currency
		decimal nValue = this.AvailableBalance();
		if (nValue != 0 && this.CurrencyCode != sCurrencyCode)
			{
			nValue = this.Model.ExchangeRates.Convert (this.CurrencyCode, sCurrencyCode, nValue);
			}
		return nValue;
		}



	/// <summary>
	/// Returns 0 without a statement, for a MinValue date, or without a statement balance, so a
	/// zero result does not tell missing data apart from a real zero balance.
	/// </summary>
	public decimal EntryBalance (DateTime tDate)
		{
		var vStmt = this.Stmt;
		if (vStmt == null || tDate == DateTime.MinValue)
			return 0;

		if (!this.HaveStmtBalance)
			return 0;

		return vStmt.EntryBalance (tDate, false);
		}



	public decimal FutureBalance (DateTime tDate)
		{
		// Future balance includes scheduled and due payments as of specified future date

		var vStmt = this.Stmt;
		if (vStmt == null || tDate == DateTime.MinValue)
			return 0;

		decimal nValue = vStmt.EntryBalance (tDate, false);
		// Only dates from today onward add payments and standing orders due up to that date; past
		// dates return the plain statement balance. Unlike EntryBalance, this method does not
		// check HaveStmtBalance.
		if (tDate >= DateTime.Today)
			{
			if (this.Paymts != null)
				nValue += this.Paymts.TotalAmountDue (tDate);
			if (this.Stos != null)
				nValue += this.Stos.TotalAmountDue (tDate);
			}

		return nValue;
		}



	public DateTime LastDownloadDate
		{
		get
			{
			return m_tLastDownloadDate;
			}

		set
			{
			if (value != m_tLastDownloadDate)
				{
				m_tLastDownloadDate = value;
				SetDirty (false);
				}
			}
		}



	public string LastDownloadToken
		{
		get
			{
			return m_sLastDownloadToken;
			}

		set
			{
			string sValue = Model.Trim (value);
			if (sValue != m_sLastDownloadToken)
				{
				m_sLastDownloadToken = sValue;
				SetDirty (false);
				}
			}
		}



	public ModelStoragePeriod StmtStoragePeriod
		{
		get
			{
			return m_tStmtStoragePeriod;
			}

		// The purge date is recomputed when the period is set, and SetDirty receives the property
		// name. The payments and files periods below work the same way.
		set
			{
			if (!value.Equals (m_tStmtStoragePeriod))
				{
				m_tStmtStoragePeriod = value;
				m_tStmtPurgeDate = value.PurgeDate;

				SetDirty ("StmtStoragePeriod", false);
				}
			}
		}



	public DateTime StmtPurgeDate
		{
		get
			{
			return m_tStmtPurgeDate;
			}
		}



	public ModelStoragePeriod PaymtsStoragePeriod
		{
		get
			{
			return m_tPaymtsStoragePeriod;
			}

		set
			{
			if (!value.Equals (m_tPaymtsStoragePeriod))
				{
				m_tPaymtsStoragePeriod = value;
				m_tPaymtsPurgeDate = value.PurgeDate;

				SetDirty ("PaymtsStoragePeriod", false);
				}
			}
		}



	public DateTime PaymtsPurgeDate
		{
		get
			{
			return m_tPaymtsPurgeDate;
			}
		}



	public ModelStoragePeriod FilesStoragePeriod
		{
		get
			{
			return m_tFilesStoragePeriod;
			}

		set
			{
			if (!value.Equals (m_tFilesStoragePeriod))
				{
				m_tFilesStoragePeriod = value;
				m_tFilesPurgeDate = value.PurgeDate;

				SetDirty ("FilesStoragePeriod", false);
				}
			}
		}



	public DateTime FilesPurgeDate
		{
		get
			{
			return m_tFilesPurgeDate;
			}
		}



	/// <summary>
	/// True when the earliest dated item of the statement, payments or files sorts before its purge
	/// date. Each check reads a content property and so may load that content.
	/// </summary>
	public bool NeedsPurge
		{
		get
			{
			if (this.Stmt != null && this.Stmt.MinSortByDate < this.StmtPurgeDate)
				return true;
			if (this.Paymts != null && this.Paymts.MinSortByDate < this.PaymtsPurgeDate)
				return true;
			if (this.Files != null && this.Files.MinSortByDate < this.FilesPurgeDate)
				return true;

			return false;
			}
		}



	/// <summary>
	/// The getter masks the flags by the OEM-supported set, but the setter stores and compares the
	/// raw value. Bits outside the mask are kept and written to storage but never reported.
	/// </summary>
	public OnlineSendReceiveFlags SendRecvFlags
		{
		get
			{
			return m_nSendRecvFlags & ModelOEM.SupportedSendReceiveFlags;
			}

		set
			{
			if (value != m_nSendRecvFlags)
				{
				m_nSendRecvFlags = value;
				SetDirty (false);
				}
			}
		}



	public DateTime OpeningDate
		{
		get
			{
			return m_tOpeningDate;
			}

		set
			{
			if (value != m_tOpeningDate)
				{
				m_tOpeningDate = value;
				SetDirty (false);
				}
			}
		}



	public DateTime SendRecvDateTime
		{
		get
			{
			return m_tSendRecvDate;
			}

		set
			{
			if (value != m_tSendRecvDate)
				{
				m_tSendRecvDate = value;
				SetDirty (false);
				}
			}
		}



	public AcctFlags Flags
		{
		get
			{
			return m_nAcctFlags;
			}

		set
			{
			if (value != m_nAcctFlags)
				{
				m_nAcctFlags = value;
				SetDirty (false);
				}
			}
		}



	/// <summary>
	/// True when any bit of nFlags is set, not only when all of them are.
	/// </summary>
	public bool HasFlag
			(
			AcctFlags nFlags
			)
		{
		return (m_nAcctFlags & nFlags) != 0;
		}



	/// <summary>
	/// Sets or clears the given bits and routes the result through Flags, so a change marks the
	/// account dirty exactly once.
	/// </summary>
	public void SetFlag
			(
			AcctFlags nFlags,
			bool fSet = true
			)
		{
		if (fSet)
			this.Flags = (m_nAcctFlags | nFlags);

		else
			this.Flags = (AcctFlags) ((int) m_nAcctFlags & ~((int) nFlags));
		}



	public bool IsHidden
		{
		get
			{
			return this.HasFlag (AcctFlags.Hide);
			}

		set
			{
			this.SetFlag (AcctFlags.Hide, value);
			}
		}



	/// <summary>
	/// Sets or clears Hide, ExcludeFromGeneralSendRecv and ExcludeFromCategoryTotals together.
	/// Unhiding clears all three, even a bit that was set on its own earlier.
	/// </summary>
	public void HideAcct
			(
			bool fHide = true
			)
		{
		this.SetFlag (AcctFlags.Hide | AcctFlags.ExcludeFromGeneralSendRecv | AcctFlags.ExcludeFromCategoryTotals, fHide);
		}



	public DateTime SevDeskLastEntryDate
		{
		get
			{
			return m_tSevDeskLastEntryDate;
			}

		set
			{
			if (value != m_tSevDeskLastEntryDate)
				{
				m_tSevDeskLastEntryDate = value;
				SetDirty ("SevDeskLastEntryDate", false);
				}
			}
		}



	public OnlineSevDeskAcctFlags SevDeskAcctFlags
		{
		get
			{
			return m_nSevDeskAcctFlags;
			}

		set
			{
			if (value != m_nSevDeskAcctFlags)
				{
				m_nSevDeskAcctFlags = value;
				SetDirty ("SevDeskAcctFlags", false);
				}
			}
		}



	public override bool ExcludeFromTotals
		{
		get
			{
			// Hidden accounts count as excluded regardless of the ExcludeFromTotals bit. The
			// setter changes only that bit, so a hidden account still reads true after being set
			// to false.
			return (this.Flags & (AcctFlags.Hide | AcctFlags.ExcludeFromTotals)) != 0;
			}

		set
			{
			this.SetFlag (AcctFlags.ExcludeFromTotals, value);
			}
		}



	public override bool IsGhost
		{
		get
			{
			return this.IsHidden;
			}
		}



	public override int UnreadCount
		{
		get
			{
			// Reading the count loads the statement if the type has one.
			return this.Stmt?.UnreadCount ?? 0;			// booking account
			}
		}



	public PaymtsCollection GetPaymtsCollection
			(
			PaymtType nPaymtType
			)
		{
		// Maps each payment type to its collection; types without a case return null.
		switch (nPaymtType)
			{
			case PaymtType.StatementEntry:
				return this.Stmt;

			case PaymtType.Income:
			case PaymtType.Expense:
				return this.Paymts;

			case PaymtType.StandingIncome:
			case PaymtType.StandingExpense:
				return this.Stos;

			case PaymtType.PayCheck:
				return this.PayChecks;
			}

		return null;
		}



	public AcctStmt Stmt
		{
		// Created and loaded on first access when the type has a Stmt bit; other types always get
		// null. The file lives in the account folder from _ContentFilePath. The properties below
		// follow the same lazy pattern with their own type and OEM conditions.
		get
			{
			if (m_aStmt == null && (m_nAcctType & AcctTypes.Stmt) != 0)
				{
				m_aStmt = new AcctStmt (this.Model, this);
				m_aStmt.Load (this._ContentFilePath (@"Stmt"));
				}
			return m_aStmt;
			}
		}



	public AcctPaymts Paymts
		{
		get
			{
			// The OEM switch is checked before the cache, so it hides the collection even if the
			// collection was loaded earlier.
			if (ModelOEM.NoAcctPaymts)
				return null;
			if (m_aPaymts == null && (m_nAcctType & AcctTypes.Paymts) != 0)
				{
				m_aPaymts = new AcctPaymts (this.Model, this);
				m_aPaymts.Load (this._ContentFilePath (@"Paymts"));
				}
			return m_aPaymts;
			}
		}



	public AcctStos Stos
		{
		get
			{
			if (ModelOEM.NoAcctStos)
				return null;
			if (m_aStos == null && (m_nAcctType & AcctTypes.Paymts) != 0)  // Stos is a subset of Paymts type
				{
				m_aStos = new AcctStos (this.Model, this);
				m_aStos.Load (this._ContentFilePath (@"Stos"));
				}
			return m_aStos;
			}
		}



	public AcctPortf Portf
		{
		get
			{
			// Portfolio content exists only when the type equals AcctTypes.Portfolio exactly, not
			// merely when it shares a bit with it.
			if (m_aPortf == null && m_nAcctType == AcctTypes.Portfolio)
				{
				m_aPortf = new AcctPortf (this.Model, this);
				m_aPortf.Load (this._ContentFilePath (@"Portf"));
				}
			return m_aPortf;
			}
		}



	public AcctPortfTxns PortfTxns
		{
		get
			{
			if (ModelOEM.NoAcctPortfTxns)
				return null;
			if (m_aPortfTxns == null && m_nAcctType == AcctTypes.Portfolio)
				{
				m_aPortfTxns = new AcctPortfTxns (this.Model, this);
				m_aPortfTxns.Load (this._ContentFilePath (@"PortfTxns"));
				}
			return m_aPortfTxns;
			}
		}



	public AcctAssets Assets
		{
		get
			{
			if (m_aAssets == null && m_nAcctType == AcctTypes.Asset)
				{
				m_aAssets = new AcctAssets (this.Model, this);
				m_aAssets.Load (this._ContentFilePath (@"Assets"));
				}
			return m_aAssets;
			}
		}



	public AcctFiles Files
		{
		get
			{
			if (ModelOEM.NoAcctFiles)
				return null;
			if (m_aFiles == null && (m_nAcctType & AcctTypes.All) != 0)  // any account type
				{
				m_aFiles = new AcctFiles (this.Model, this);
				m_aFiles.Load (this._ContentFilePath (@"AcctFiles"));
				}
			return m_aFiles;
			}
		}



	public AcctPayChecks PayChecks
		{
		get
			{
			if (ModelOEM.NoAcctPayChecks)
				return null;
			// Pay checks and their splits depend on the Bank bit and on the OEM pay-check switch.
			if (m_aPayChecks == null && (m_nAcctType & AcctTypes.Bank) != 0)
				{
				m_aPayChecks = new AcctPayChecks (this.Model, this);
				m_aPayChecks.Load (this._ContentFilePath (@"AcctPayChecks"));
				}
			return m_aPayChecks;
			}
		}



	public AcctPayCheckSplits PayCheckSplits
		{
		get
			{
			if (ModelOEM.NoAcctPayChecks)
				return null;
			if (m_aPayCheckSplits == null && (m_nAcctType & AcctTypes.Bank) != 0)
				{
				m_aPayCheckSplits = new AcctPayCheckSplits (this.Model, this);
				m_aPayCheckSplits.Load (this._ContentFilePath (@"AcctPayCheckSplits"));
				}
			return m_aPayCheckSplits;
			}
		}



	public AcctTaxExemptions TaxExemptions
		{
		get
			{
			// Tax exemptions have no type or OEM condition and are created for every account on
			// first access.
			if (m_vTaxExemptions == null)
				{
				m_vTaxExemptions = new AcctTaxExemptions (this.Model, this);
				m_vTaxExemptions.Load (this._ContentFilePath (@"AcctTaxExemptions"));
				}
			return m_vTaxExemptions;
			}
		}



	/// <summary>
	/// Each check reads a content property, so computing the views loads every content collection
	/// that applies to the type. Pay checks and portfolio transactions appear either when they
	/// already hold entries or when the contact supports them.
	/// </summary>
	public override ViewID SupportedViews
		{
		get
			{
			ViewID nViews = ViewID.None;

			if (this.Stmt != null)
				nViews |= ViewID.Acct;

			if (this.Paymts != null)
				nViews |= ViewID.Payments;

			if (this.Stos != null)
				nViews |= ViewID.StandingOrders;

			if (this.PayChecks != null)
				{
				if (this.PayChecks.Count > 0)
					nViews |= ViewID.PayChecks;
				else
					{
					OnlineContact aContact = this.Contact;
					if (aContact != null && aContact.SupportsPayChecks (this))
						nViews |= ViewID.PayChecks;
					}
				}

			if (this.Portf != null)
				nViews |= ViewID.Portfolio;

			if (this.PortfTxns != null)
				{
				if (this.PortfTxns.Count > 0)
					nViews |= ViewID.PortfolioTransactions;
				else
					{
					OnlineContact aContact = this.Contact;
					if (aContact != null && aContact.SupportsPortfolioStatement (this))
						nViews |= ViewID.PortfolioTransactions;
					}
				}

			if (this.Assets != null)
				nViews |= ViewID.Assets;

			if (this.Files != null)
				nViews |= ViewID.Files;

			return nViews;
			}
		}



	/// <summary>
	/// Returns MinValue when the type has no statement. fMaySkipData becomes true only when neither
	/// the last booked entry nor the last download date is recent enough, so the start is forced to
	/// the earliest permitted day.
	/// </summary>
	public DateTime GetDownloadStmtFromDate
			(
			int nMaxDays,
			out bool fMaySkipData
			)
		{
		// Return starting date for statement downloads
		// The maximum number of days requested may be restricted to some amount as defined by OEM setup
		DateTime Adjust (DateTime tDate)
			{
			// If a last business day is specified, take the business day before as the actual day for searching
			// (To make sure that banks that accept only business days for statement requests will still work)
			if (tDate == DateTime.MinValue)
				return tDate;

			// Adjust first clamps a future date to today, and leaves MinValue untouched.
			if (tDate > Today)
				tDate = Today;

			// CreditCard and PayPal accounts step back 14 days instead of to the previous bank
			// business day.
			if (this.AcctType == AcctTypes.CreditCard || this.AcctType == AcctTypes.PayPal)
				{
				// Load 2 weeks more to make sure to load all entries always
				return tDate.AddDays (-2 * 7);
				}
			return SepaDateUtil.GetPreviousBankBusinessDay (tDate);
			}

		fMaySkipData = false;

		if (this.Stmt != null)
			{
			DateTime tFromDate, tToday = Today;
			// With nMaxDays 30, tMaxRequestDate is today minus 29 days, a window of 30 days
			// including today. tMinStorageDate is always today minus 89 days, a fixed 90-day
			// window.
			DateTime tMaxRequestDate = tToday.AddDays (1 - nMaxDays);
			DateTime tMinStorageDate = tToday.AddDays (-(90 - 1));

			AcctStmtEntry aLastBookedEntry = this.Stmt.LastBookedEntry;
			if (aLastBookedEntry != null)
				{
				// The most recent booked entry in statement determines the starting date
				DateTime tFromDate1 = Adjust(aLastBookedEntry.EntryDate.ToDateTime());

				// With nMaxDays 30, a last booked entry 10 days ago moves to the previous bank
				// business day, still inside both windows, and becomes the start. An entry 40 days
				// ago fails the 29-day limit, so the last download date is tried instead.
				if (tFromDate1 >= tMinStorageDate && tFromDate1 >= tMaxRequestDate)
					{
					// Most recent booked entry is within maximum storage period, use its date
					tFromDate = tFromDate1;
					}
				else
					{
					// Most recent booked entry is too old, use last download date instead
					DateTime tFromDate2 = Adjust (this.LastDownloadDate.Date);

					if (tFromDate2 >= tMaxRequestDate)
						{
						tFromDate = tFromDate2;
						}
					else
						{
						// All trouble...no proper date apparent. Use latest day that is permissible as determined
						// by bank. Although we don't know what exactly the last received day was, we will use that.
						fMaySkipData = true;
						tFromDate = tMaxRequestDate;
						}
					}
				}
			else
				{
				// Never downloaded statement
				// Use beginning of statement download period
				tFromDate = tToday.AddDays (1 - Math.Min (90, nMaxDays));		// 90 days is FinTS 3 max.

				// Must not stipulate statement entries sooner than opening date of the account
				DateTime tOpeningDate = this.OpeningDate;
				// A MinValue opening date never raises the start date.
				if (tFromDate < tOpeningDate)
					tFromDate = tOpeningDate;
				}

			return tFromDate;
			}

		else
			return DateTime.MinValue;

		// Sources for statement request dates:
		//
		// 1) Existing statement entry most recently booked - safe approach
		// 2) Last download date - will also obtain pending entries that may not be available as statement entries yet, but
		//    may be missing older entries that are not subject to the online banking's pending or notification interval
		// 3) Start of download scope (today minus max n days) - if nothing is found from the above
		// 4) Account opening date - if regular date is too early
		}

		

	/// <summary>
	/// Moves statement entries whose currency differs from the account's into a matching account of
	/// that currency, optionally creating the target account. BeginUpdate and EndUpdate bracket all
	/// changes to the account list.
	/// </summary>
	internal void SeparateCurrencies
			(
			bool fCreateAccts
			)
		{
		AcctStmt aStmt = this.Stmt;
		if (aStmt != null)
			{
			// Buchungen in der falschen Währung vom Konto abspalten
			List<string> vWrongCurrencies = new List<string>();
			Accts aAccts = this.Model.Accts;
			aAccts.BeginUpdate();

			// All foreign currencies are collected first and the entries are moved afterwards, so
			// the statement is not changed while it is being enumerated. The comparison uses the
			// raw currency field, so if that field is null every entry currency counts as foreign.
			foreach (AcctStmtEntry aStmtEntry in aStmt)
				{
				string sCurrency = aStmtEntry.CurrencyCode;
				if (sCurrency != m_sCurrency && !vWrongCurrencies.Contains (sCurrency))
					vWrongCurrencies.Add (sCurrency);
				}

			// Buchungen einschieben
			foreach (string sCurrency in vWrongCurrencies)
				{
				// Eindeutiges Ziel-Konto finden
				Acct aAcct = aAccts.FindCorrespondingCurrencyAcct (this, sCurrency);
				// Without fCreateAccts, entries in a currency that has no matching account stay
				// where they are. A created target is a Clone named after this account plus the
				// currency code, placed at this account's position plus one.
				if (aAcct == null && fCreateAccts)
					{
					// Ziel-Konto anlegen
					aAcct = this.Clone();
					aAcct.AcctName = this.AcctName + " " + sCurrency;
					aAcct.CurrencyCode = sCurrency;
					aAccts.Add (aAcct);
					aAcct.Position = this.Position + 1;
					}

				if (aAcct != null)
					{
					// Buchungen verschieben
					AcctStmt.MoveCurrencyEntries (aStmt, aAcct.Stmt, sCurrency);
					}
				}

			aAccts.EndUpdate ();
			}
		}



	/// <summary>
	/// Standing-order types go to Stos, pay-check orders to PayChecks, acknowledgements to Files,
	/// and every other order type to Paymts. If the target collection is null because the OEM or
	/// the type excludes it, the notification is dropped.
	/// </summary>
	internal void OutboxNotify
			(
			OutboxOrder aOrder
			)
		{
		// Notification from Outbox that the contents of this Acct might have changed
		// (because of order execution import)

		// Hand over to the respective content object
		switch (aOrder.OrderType)
		  {
			case OutboxOrderType.SepaSetupStandingOrder:
			case OutboxOrderType.SepaModifyStandingOrder:
			case OutboxOrderType.SepaCancelStandingOrder:
			case OutboxOrderType.SepaSetupStandingDirDeb:
			case OutboxOrderType.SepaModifyStandingDirDeb:
			case OutboxOrderType.SepaCancelStandingDirDeb:
			case OutboxOrderType.SepaSetupStandingDirDebB2B:
			case OutboxOrderType.SepaModifyStandingDirDebB2B:
			case OutboxOrderType.SepaCancelStandingDirDebB2B:
			case OutboxOrderType.SepaSetupStandingInstPaymt:
			case OutboxOrderType.SepaModifyStandingInstPaymt:
			case OutboxOrderType.SepaCancelStandingInstPaymt:
				this.Stos?.OutboxNotify (aOrder);
				break;

			case OutboxOrderType.PayCheckSign:
			case OutboxOrderType.PayCheckCancel:
				this.PayChecks?.OutboxNotify (aOrder);
				break;

			case OutboxOrderType.Acknowledge:
				this.Files?.OutboxNotify (aOrder);
				break;

			default:
				this.Paymts?.OutboxNotify (aOrder);
				break;
			}
		}



	/// <summary>
	/// Online accounts with a recorded download use that date. Offline accounts, and online ones
	/// never downloaded, use BookBalanceDate.
	/// </summary>
	public DateTime GetSummaryDate()
		{
		// Use latest download date, if any
		if (this.IsOnlineAccount && m_tLastDownloadDate > DateTime.MinValue)
			return m_tLastDownloadDate;

		// Use intrinsic date
		return this.BookBalanceDate;
		}



	public SepaBalance GetSummaryBalance()
		{
		DateTime tDate = this.GetSummaryDate();
		// The summary balance is always typed as closing booked, whichever source BookBalanceValue
		// used.
		return new SepaBalance (this.BookBalanceValue, this.CurrencyCode, tDate, SepaBalanceType.ClosingBooked);
		}



	/// <summary>
	/// Items are added in this order: the last download date (only on desktop, for online accounts,
	/// downloaded before today), then the type-specific balance lines, then the items from the base
	/// class.
	/// </summary>
	public override AcctSummaryItems GetSummaryItems()
		{
		AcctSummaryItems vItems = new AcctSummaryItems();

		// Adds a converted line only when the currency differs from the world default, the value
		// is nonzero and an exchange rate exists; otherwise it adds nothing.
		void __AddConvertedBalance (string sBalanceCurrency, decimal nBalanceValue, DateTime tBalanceDate)
			{
			// Convert the effective book-keeping balance of the account into the default currency (if not there already)
			if (sBalanceCurrency != WorldInfo.DefaultCurrencyCode && nBalanceValue != 0)
				{
				ExchangeRate aExRate = this.Model.ExchangeRates.GetExchangeRate (sBalanceCurrency, WorldInfo.DefaultCurrencyCode);
				if (aExRate != null)
					{
					vItems.Add (new AcctSummaryItem (this,
						AcctSummaryFlags.Balance,
						Txt.Format ("Acct_ConvertedBalance", aExRate.QuoteDisplayString),
						tBalanceDate, aExRate.ConvertToTargetCurrency (nBalanceValue), WorldInfo.DefaultCurrencyCode));
					}
				}
			}

		string sCurrency = this.CurrencyCode;
		decimal nBookBalance = this.BookBalanceValue;
		DateTime tBookBalance = this.BookBalanceDate;

		// Last download date always first
		if (App.Singleton.IsDesktop && this.IsOnlineAccount && m_tLastDownloadDate > DateTime.MinValue && m_tLastDownloadDate < DateTime.Today)
			vItems.Add (new AcctSummaryItem (this,
				AcctSummaryFlags.DateOnly,
				Txt.Get ("Acct_LastDownloadDate"), m_tLastDownloadDate, decimal.MinValue, (string) null));

		if (this.m_nAcctType == AcctTypes.Portfolio)
			{
			__AddConvertedBalance (sCurrency, nBookBalance, tBookBalance);
			if (this.Portf != null && (m_nAcctFlags & AcctFlags.ShowSummaryItems) != 0)
				this.Portf.GetSummaryItems (vItems);
			}

		else if (this.m_nAcctType == AcctTypes.Asset)
			{
			__AddConvertedBalance (sCurrency, nBookBalance, tBookBalance);
			if (this.Assets != null && (m_nAcctFlags & AcctFlags.ShowSummaryItems) != 0)
				this.Assets.GetSummaryItems (vItems);
			}

		else
			{
			__AddConvertedBalance (sCurrency, nBookBalance, tBookBalance);

			// Online balance if it differs from booking balance
			if (this.HaveOnlineBalance && m_tOnlineBalanceDate >= tBookBalance && m_dOnlineBalanceValue != nBookBalance)
				{
				vItems.Add (new AcctSummaryItem (this,
					AcctSummaryFlags.Balance,
					Txt.Get ("Acct_OnlineBalance"), m_tOnlineBalanceDate, m_dOnlineBalanceValue, sCurrency));

				__AddConvertedBalance (sCurrency, m_dOnlineBalanceValue, m_tOnlineBalanceDate);
				}

			if (this.ShowCreditInterestRate)
				vItems.Add (new AcctSummaryItem (this,
					AcctSummaryFlags.None,
					Txt.Get ("Acct_CreditInterestRate"), DateTime.MinValue, this.CreditInterestRate, @"%"));

			if (this.ShowOverdraftLimit)
				{
				AcctSummaryFlags nFlags = AcctSummaryFlags.Balance;
				if (this.IsOverOverdraftLimit)
					nFlags |= AcctSummaryFlags.Warning;

				vItems.Add (new AcctSummaryItem (this, nFlags,
					Txt.Get ("Acct_OverdraftLimit"), DateTime.MinValue, this.OverdraftLimit, m_sCurrency));
				}

			// Available funds take priority over the available-balance line. The available-balance
			// line appears only with a statement balance, and only when it differs from the book
			// balance.
			if (this.ShowAvailableFunds)
				{
				vItems.Add (new AcctSummaryItem (this,
					AcctSummaryFlags.Balance,
					Txt.Get ("Acct_AvailableFunds"), DateTime.MinValue, this.AvailableFunds, m_sCurrency));
				}
			else if (this.HaveStmtBalance)
				{
				// No special available funds -> take available balance of booking account as per banking semantics
				decimal nAvailableBalance = this.AvailableBalance();

				// Add summary line only if the available balance differs from the current account statement balance
				if (nAvailableBalance != nBookBalance)
					{
					vItems.Add (new AcctSummaryItem (this,
						AcctSummaryFlags.Balance,
						Txt.Get ("Acct_AvailableBalance"), DateTime.MinValue, nAvailableBalance, m_sCurrency));
					}
				}
			}

		AcctSummaryItems vContentItems = base.GetSummaryItems();
		if (vContentItems != null)
			vItems.AddRange (vContentItems);

		return vItems;
		}


	/// <summary>
	/// Each payment type bit is tested separately, so one call can search several collections.
	/// Every search appends to the same result list.
	/// </summary>
	internal void Search
			(
			PaymtType nPaymtTypes,
			string sSearchText,
			decimal nSearchAmount,
			ModelObjectList vResult
			)
		{
		// Add all matching list elements from one of the content files
		if ((nPaymtTypes & PaymtType.StatementEntry) != 0)
			{
			AcctStmt aStmt = this.Stmt;
			if (aStmt != null)
				aStmt.Search (sSearchText, nSearchAmount, vResult);
			}

		if ((nPaymtTypes & PaymtType.Payment) != 0)
			{
			AcctPaymts aPaymts = this.Paymts;
			if (aPaymts != null)
				aPaymts.Search (sSearchText, nSearchAmount, vResult);
			}

		if ((nPaymtTypes & PaymtType.StandingOrder) != 0)
			{
			AcctStos aStos = this.Stos;
			if (aStos != null)
				aStos.Search (sSearchText, nSearchAmount, vResult);
			}

		if ((nPaymtTypes & PaymtType.PayCheck) != 0)
			{
			AcctPayChecks aChecks = this.PayChecks;
			if (aChecks != null)
				aChecks.Search (sSearchText, nSearchAmount, vResult);
			}
		}



	public SwiftAcct ToSwiftAcct()
		{
		// Both conversions use the CurrencyCode getter, so a null stored currency is passed on as
		// the world default.
		return new SwiftAcct()
			{
			IBAN = m_sIBAN,
			BIC = m_sBIC,
			AccountNumber = m_sAcctNo,
			BankCode = m_sBankCode,
			Currency = this.CurrencyCode
			};
		}



	public EbicsAccountInfo ToEbicsAccountInfo()
		{
		return new EbicsAccountInfo
			{
			Currency = this.CurrencyCode,
			AcctNo = m_sAcctNo,
			IBAN = m_sIBAN,
			BankCode = m_sBankCode,
			BIC = m_sBIC
			};
		}

	#endregion

	#region Protected functions

	/// <summary>
	/// Any property change clears the cached automatic icon, so the next read recomputes it from
	/// the current state.
	/// </summary>
	protected override void OnPropertyChanged (PropertyChangedEventArgs e)
		{
		// Reset derived icon to force regeneration because it may have changed
		m_sAutoAcctIcon = null;

		// Hand over to base
		base.OnPropertyChanged (e);
		}
	#endregion

	#region ChoiceObject properties

	public override string Caption => this.AcctDisplayName;
	public override string ListPrimaryText => this.AcctName;
	public override string ListSecondaryText => this.AcctInfoDisplayString;
	#endregion

	#region ModelObject functions

	/// <summary>
	/// A MinValue date maps to null, and a balance is null when its own date is MinValue, so cells
	/// stay empty instead of showing zero. Interest rates are null when zero or when the type has
	/// no interest rates. Unknown tags go to the base class.
	/// </summary>
	public override object GetTableValue
			(
			string sColumnTag
			)
		{
		object aValue = null;

		switch (sColumnTag)
			{
		case @"Position": aValue = this.Position; break;
		case @"AcctType": aValue = this.AcctType; break;
		case @"AcctTypeText": aValue = FinModel.AcctType.GetName (this.AcctType); break;
		case @"CountryCode": aValue = this.CountryCode; break;

		case @"CountryName":
			WorldCountryInfo aCCountry = WorldInfo.FindCountry (this.CountryCode);
			aValue = aCCountry?.Name;
			break;

		case @"CountryIcon":
			WorldCountryInfo aICountry = WorldInfo.FindCountry (this.CountryCode);
			aValue = aICountry?.IconName;
			break;

		case @"BankCode": aValue = this.BankCode; break;
		case @"AcctNo": aValue = this.AcctNo; break;
		case @"Acct": aValue = this; break;
		case @"AcctName": aValue = this.AcctName; break;
		case @"ContactName": aValue = this.Contact?.ContactName; break;
		case @"OrderContactName": aValue = this.OrderContact?.ContactName; break;
		case @"IBAN": aValue = this.IBAN; break;
		case @"BIC": aValue = this.BIC; break;
		case @"AcctDescription": aValue = this.AcctDescription; break;
		case @"AcctHolderName": aValue = this.AcctHolderName; break;
		case @"AcctHolderAddress": aValue = this.AcctHolderStreetName + Environment.NewLine + this.AcctHolderTownName; break;
		case @"HbciAcctSubID": aValue = this.HbciAcctSubID; break;
		case @"HbciCustID": aValue = this.HbciCustID; break;

		case @"OnlineBalanceDate":
			DateTime tOnlineBalanceDate = this.OnlineBalanceDate;
			aValue = tOnlineBalanceDate == DateTime.MinValue ? null : (object) tOnlineBalanceDate;
			break;

		case @"OnlineBalanceValue":
			tOnlineBalanceDate = this.OnlineBalanceDate;
			aValue = tOnlineBalanceDate == DateTime.MinValue ? null : (object) this.OnlineBalanceValue;
			break;

		case @"StmtBalanceDate":
			DateTime tBalDate = this.StmtBalanceDate;
			aValue = tBalDate == DateTime.MinValue ? null : (object) tBalDate;
			break;

		case @"StmtBalanceValue":
			tBalDate = this.StmtBalanceDate;
			aValue = tBalDate == DateTime.MinValue ? null : (object) this.StmtBalanceValue;
			break;

		case @"BookBalanceDate":
			tBalDate = this.BookBalanceDate;
			aValue = tBalDate == DateTime.MinValue ? null : (object) tBalDate;
			break;

		case @"BookBalanceValue": aValue = this.BookBalanceValue; break;
		case @"AvailableValue": aValue = this.AvailableBalance(); break;
		case @"OverdraftLimit": aValue = this.HasOverdraftLimit ? (object) this.OverdraftLimit : null; break;
		case @"AvailableFunds": aValue = this.HasAvailableFunds ? (object) this.AvailableFunds : null; break;
		case @"CreditorId": aValue = this.CreditorID; break;
		case @"RefAcctIBAN": aValue = this.RefAcctIBAN; break;
		case @"AcctOriginatorName": aValue = this.AcctOriginatorName; break;
		case @"GroupName": aValue = this.Group?.Name; break;

		case @"CreditInterestRate":
			aValue = this.HasInterestRates && this.CreditInterestRate != 0 ? (object) this.CreditInterestRate : null;
			break;

		case @"DebitInterestRate":
			aValue = this.HasInterestRates && this.DebitInterestRate != 0 ? (object) this.DebitInterestRate : null;
			break;

		case @"OverdraftInterestRate":
			aValue = this.HasInterestRates && this.OverdraftInterestRate != 0 ? (object) this.OverdraftInterestRate : null;
			break;

		default:
			aValue = base.GetTableValue (sColumnTag);
			break;
			}

		return aValue;
		}



	public override string FormatTableValue (TableColumnInfo tci, object aValue)
		{
		string sText;
		string sColumnTag = tci.Tag;
		// Interest-rate columns are formatted as percentages with 3 decimals. A null value gives
		// null text.
		if (sColumnTag == @"CreditInterestRate" || sColumnTag == @"DebitInterestRate" || sColumnTag == @"OverdraftInterestRate")
			{
			sText = aValue != null ? ModelAmount.FormatPercent ((decimal) aValue, 3) : null;
			}
		else
			{
			sText = base.FormatTableValue (tci, aValue);
			}

		return sText;
		}



	public override string FormatReportValue
			(
			string sColumnTag,
			object aValue
			)
		{
		// Format report values
		string sText;
		// Balance and limit columns are formatted in the account's effective currency, and
		// interest rates use the same 3-decimal percent format as the table.
		switch (sColumnTag)
			{
			case @"OnlineBalanceValue":
			case @"StmtBalanceValue":
			case @"BookBalanceValue":
			case @"AvailableValue":
			case @"AvailableFunds":
			case @"OverdraftLimit":
				sText = aValue != null ? ModelAmount.FormatCurrency ((decimal) aValue, this.CurrencyCode) : null;
				break;

			case @"CreditInterestRate":
			case @"DebitInterestRate":
			case @"OverdraftInterestRate":
				sText = aValue != null ? ModelAmount.FormatPercent ((decimal) aValue, 3) : null;
				break;

			default:
				sText = base.FormatReportValue (sColumnTag, aValue);
				break;
			}

		return sText;
		}



	protected override string GetReportCaption
			(
			string sAspectName = null
			)
		{
		if (sAspectName == "Acct_Balance")
			return Txt.Get ("Acct_CaptionBalance");
		return base.GetReportCaption(sAspectName);
		}



	protected override PaymtSchema GetReportSchema
			(
			string sAspectName = null
			)
		{
		// Without an aspect name, the schema named Acct is used.
		return this.Model.PaymtSchemas.GetObjectSchema (sAspectName ?? "Acct");
		}



	/// <summary>
	/// Sorts by Position, then by OID when positions are equal, so accounts sharing a position, as
	/// after SeparateCurrencies, still have a fixed order.
	/// </summary>
	public override int CompareTo (object aObject)
		{
		Acct aOther = (Acct) aObject;
		if (aOther == null)
			return -1;

		int nResult = this.Position - aOther.Position;
		if (nResult == 0)
			nResult = this.OID - aOther.OID;

		return nResult;
		}



	public override string ToString()
		{
		// Format the account object for display
		return this.AcctDisplayName;
		}
	#endregion

	#region Private functions

	/// <summary>
	/// For OID 17 and Stmt the relative path is Acct17, then the platform's directory separator,
	/// then Stmt.
	/// </summary>
	private string _ContentFilePath
			(
			string sContentFileName
			)
		{
		// Return relative path of acct content file
		return @"Acct" + OID + Path.DirectorySeparatorChar + sContentFileName;
		}
	#endregion

	#region Private definitions

	public const int MAXACCTNAMELENGTH = 140;
	public const int MAXACCTHOLDERNAMELENGTH = 70;
	public const int MAXACCTDESCRIPTIONLENGTH = 140;
	public const int MAXADDRESSLINELENGTH = 35;

	/// <summary>
	/// Fixed bank codes that the type-driven constructor gives to non-bank account types.
	/// </summary>
	public const string BANKCODE_CASH = "00001000";
	public const string BANKCODE_PAYPAL = "01005000";
	public const string BANKCODE_CRYPTOWALLET = "02000000";
	public const string BANKCODE_ASSET = "03000000";
	public const string BANKCODE_PORTFOLIO = "04000000";
	public const string BANKCODE_CREDITCARD = "99000000";

	/// <summary>
	/// WriteBin always writes this value, and the binary constructor compares the stored value
	/// against 2 and 19.
	/// </summary>
	private const byte VERSION = 26;		// version of serialization procedure (not of the class itself)

	private AcctTypes m_nAcctType;

	private string m_sCountryCode;
	private string m_sBankCode;
	private string m_sAcctNo;
	private string m_sCurrency;	
	private string m_sAcctName;
	private string m_sIBAN;
	private string m_sBIC;				
	private string m_sAcctDescription;			
	private string m_sAcctHolderName;
	private string m_sAcctHolderStreetName;
	private string m_sAcctHolderTownName;
	private string m_sHbciAcctSubID;		// HBCI Unterkonto
	private string m_sHbciCustID;			// HBCI customer ID

	private DateTime m_tStmtBalanceDate;		// date of balance of account statement
	private decimal m_dStmtBalanceValue;		// amount of balance of account statement

	private DateTime m_tOnlineBalanceDate;		// date of online account balance
	private decimal m_dOnlineBalanceValue;		// amount of online balance
	private decimal m_dCreditInterestRate;		// credit interest rate (Haben-Zinssatz; percent per year)
	private decimal m_dDebitInterestRate;		// debit interest rate (Soll-Zinssatz; percent per year)
	private decimal m_nOverdraftInterestRate;	// overdraft interest rate (percent per year)
	private decimal m_nOverdraftLimit;			// overdraft limit

	// Statement download
	private DateTime m_tLastDownloadDate;		// date of last account statement retrieval
	private OnlineSendReceiveFlags m_nSendRecvFlags;	// what to download in a send/receive operation
	private DateTime m_tSendRecvDate;			// timestamp of last successful download of content

	private DateTime m_tOpeningDate;			// date of the account opening
	private AcctFlags m_nAcctFlags;				// account flags

	// Purging
	private ModelStoragePeriod m_tStmtStoragePeriod;
	private ModelStoragePeriod m_tPaymtsStoragePeriod;
	private ModelStoragePeriod m_tFilesStoragePeriod;

	private string m_sCreditorID;		// creditor ID
	private string m_sRefAcctIBAN;					// reference account IBAN
	private string[] m_vsReclassAcctsIBAN;			// reclassification AcctIBANs associated with summary
	private string m_sAcctOriginatorName;

	private string m_sLastDownloadToken;				// last server period final token
	private string m_sReserved;

	private int m_nPosition;							// position of account in account list(0=top .. n=bottom)
	private int m_nGroupOID;							// group under which to display this account, 0 = ungrouped accounts
	private AcctBalanceFlags m_nBalanceFlags;			// new since version 11; currently used to control whether available funds and overdraft limit are shown
	private decimal m_nAvailableFunds;					// available funds of checking account at bank

	private AcctNotifyFlags m_nNotifyFlags;				// notification flags
	private decimal m_nNotifyMinDebit;					// notify limit statement entry debit (negative value)
	private decimal m_nNotifyMinCredit;					// notify limit statement entry credit (positive value)
	private decimal m_nNotifyMinBalance;				// notify limit account minimum balance (positive value)
	private decimal m_nNotifyMaxBalance;				// notify limit account maximum balance (positive value)
	private decimal m_nNotifySpendingLimit;				// notify spending limit (negative value)

	// Online contact account
	private Guid m_tContactGuid;						// GUID of account contact (finance institute), if any
	private Guid m_tOrderContactGuid;					// GUID of online contact to use for uploading orders (default = Contact)

	private string m_sContactName;						// legacy reference to account contact from before the GUID (when upgrading, GUID is looked up via name)
	private string m_sOrderContactName;					// legacy reference to order contact from before the GUID (when upgrading, GUID is looked up via name)

	private OnlineContact m_aContact;					// local cached reference to account contact 
	private OnlineContact m_aOrderContact;				// local cached reference to order contact

	private DateTime m_tSevDeskLastEntryDate;				// last exported statement entry date
	private OnlineSevDeskAcctFlags m_nSevDeskAcctFlags;		// flags for SevDesk export

	// User-provided account icon name
	private string m_sAcctIconName;						// user-provided icon name to override automatic icon; null to use automatic icon

	/// <summary>
	/// Content collections are created lazily by their properties and stay null until first access,
	/// or always when the type or the OEM excludes them.
	/// </summary>
	private AcctStmt m_aStmt;
	private AcctPaymts m_aPaymts;
	private AcctStos m_aStos;
	private AcctPortf m_aPortf;
	private AcctPortfTxns m_aPortfTxns;
	private AcctAssets m_aAssets;
	private AcctFiles m_aFiles;
	private AcctPayChecks m_aPayChecks;
	private AcctPayCheckSplits m_aPayCheckSplits;
	private AcctTaxExemptions m_vTaxExemptions;

	/// <summary>
	/// Cache for GetAutoAcctIconName, cleared by OnPropertyChanged.
	/// </summary>
	private string m_sAutoAcctIcon;

	// Purge dates; not serialized; calculated from the respective storage periods
	private DateTime m_tStmtPurgeDate;
	private DateTime m_tPaymtsPurgeDate;
	private DateTime m_tFilesPurgeDate;
	#endregion
	}

}
