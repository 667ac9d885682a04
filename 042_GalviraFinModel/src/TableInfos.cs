/*
 * Builds a registry of column layouts for the program's tables once, when the class is first used,
 * and hands those layouts out on request. The static constructor creates one TableInfo for each
 * view and adds its columns in order. Each column gets a minimum width, a data type, display-style
 * flags and an AcctTypes value. The constructor stores each layout under the string
 * ViewName.GetViewName returns for that ViewID, and stores two more under the public string
 * constants. Several ModelOEM switches are read during that single run to add, drop or retag
 * columns, so the layouts reflect the switches as they stood at that moment. GetTableInfo, by
 * ViewID or by key, and GetAllTableNames all read the same dictionary, and nothing in this class
 * changes it after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.FinModel
	{
	/// <summary>
	/// Static and never instantiated; every member works on the one dictionary the static
	/// constructor fills. The runtime runs that constructor before the first member access. If it
	/// throws, for example when Dictionary.Add meets a duplicate key, that first access fails with
	/// TypeInitializationException, and so does every later access to the class.
	/// </summary>
	public static class TableInfos
		{
		// PRIVATE DATA

		private static Dictionary<string, TableInfo>	g_vTableInfos;


		// CONSTANTS

		public const string		TABLEINFO_ACCTPAYCHECKSPLIT	= "AcctPayCheckSplit";
		/// <summary>
		/// This string and TABLEINFO_ACCTPAYCHECKSPLIT key the two layouts that have no ViewID, and
		/// callers fetch them through GetTableInfo(string). Each must differ from every name
		/// ViewName.GetViewName produces for the registered views, or the constructor's Add call
		/// throws on the duplicate key.
		/// </summary>
		public const string		TABLEINFO_PAYMTVOPRESULT	= "PaymtVopResult";


		/// <summary>
		/// These widths are passed to TableInfo.Add as a column's minimum, so changing one changes
		/// every column that names it. This one sizes the Payees Picture column, which exists only
		/// when ModelOEM.NoAvatar is false.
		/// </summary>
		private const int		DEFAULTWIDTH_AVATAR					= 48;
		/// <summary>
		/// Sizes every OwnrAcctName column, plus CostBearerAcct, AcctName and MandateLastAcctName.
		/// The neighbouring OwnrAcct columns pass the literal 160, so they stay at 160 if this
		/// value changes.
		/// </summary>
		private const int		DEFAULTWIDTH_ACCTNAME				= 160;
		/// <summary>
		/// Sizes PayeePayerAcctNo in the transaction, payment, standing-order, search, payee and
		/// paycheck tables, and AcctNo in the accounts table. The paycheck-split table sizes its
		/// PayeePayerAcctNo with DEFAULTWIDTH_IBAN instead.
		/// </summary>
		private const int		DEFAULTWIDTH_ACCTNO					= 72;
		/// <summary>
		/// Read only by the AcctTypeText column of the accounts table.
		/// </summary>
		private const int		DEFAULTWIDTH_ACCTTYPETEXT			= 60;
		/// <summary>
		/// Shared by PayeePayerAddress, PayeePayerBankAddress and AcctHolderAddress. With a minimum
		/// this small, a header wider than 40 plus padding sets these columns' width instead.
		/// </summary>
		private const int		DEFAULTWIDTH_ADDRESS				= 40;
		/// <summary>
		/// The most widely shared width. Every Value, CreditAmount, DebitAmount, balance, budget,
		/// totals and invoice amount column uses it, as does both split tables' CurrencyAndAmount.
		/// Raising it by 8 moves all of those minimums from 112 to 120.
		/// </summary>
		private const int		DEFAULTWIDTH_AMOUNT					= 112;
		/// <summary>
		/// Has the same value as DEFAULTWIDTH_AMOUNT but is read only by BookBalanceValue in the
		/// accounts table, so that one column can be resized without touching the other amount
		/// columns.
		/// </summary>
		private const int		DEFAULTWIDTH_AMOUNTTEXT				= 112;
		/// <summary>
		/// Sizes InterestMethod in the assets table.
		/// </summary>
		private const int		DEFAULTWIDTH_ASSET_INTERESTMETHOD	= 36;
		private const int		DEFAULTWIDTH_ASSET_INTERESTRATE		= 40;
		/// <summary>
		/// Sizes the Name column in the portfolio, portfolio-transaction and assets tables. Each of
		/// those columns is added with the Stretch style.
		/// </summary>
		private const int		DEFAULTWIDTH_ASSET_NAME				= 160;
		/// <summary>
		/// Sizes PayeePayerBankCode in several tables, BankCode in the accounts table and
		/// BankingBankCode in the contacts table.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKCODE				= 72;
		/// <summary>
		/// This constant and the other BANKING widths size columns of the contacts table only,
		/// except BANKINGUSERID, which the outbox table also reads.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKINGCUSTOMERID		= 144;
		/// <summary>
		/// BankingHostID is added only when ModelOEM.NoEBICS is false, so with that switch set this
		/// width sizes nothing.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKINGHOSTID			= 96;
		private const int		DEFAULTWIDTH_BANKINGPROTOCOL		= 64;
		private const int		DEFAULTWIDTH_BANKINGPROTOCOLVERSION	= 64;
		/// <summary>
		/// Sizes BankingSecMediaID, one of three contacts columns tagged AcctTypes.None, together
		/// with BankingUrl and BankingTanProcedure.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKINGSECMEDIAID		= 160;
		private const int		DEFAULTWIDTH_BANKINGTANPROCEDURE	= 96;
		private const int		DEFAULTWIDTH_BANKINGURL				= 160;
		/// <summary>
		/// Read by BankingUserID in both the outbox and contacts tables, so changing it changes
		/// both.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKINGUSERID			= 144;
		/// <summary>
		/// Sizes PayeePayerBankName in the payees table only.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKNAME				= 40;
		/// <summary>
		/// Sizes BankRef in the transaction and search-result tables.
		/// </summary>
		private const int		DEFAULTWIDTH_BANKREF				= 72;
		/// <summary>
		/// Read only by BIC in the accounts table. The payee and payer BIC columns pass the literal
		/// 96 and do not follow this constant.
		/// </summary>
		private const int		DEFAULTWIDTH_BIC					= 96;
		/// <summary>
		/// Sizes BookingStatusCode in the transaction table.
		/// </summary>
		private const int		DEFAULTWIDTH_BOOKINGSTATUSCODE		= 48;
		/// <summary>
		/// Sizes every Category column. All of them are added inside blocks guarded by
		/// !ModelOEM.NoCategories.
		/// </summary>
		private const int		DEFAULTWIDTH_CATEGORY				= 90;
		private const int		DEFAULTWIDTH_CATEGORYBUCKET			= 96;
		/// <summary>
		/// Sizes CategoryDescription, the second column of the categories table.
		/// </summary>
		private const int		DEFAULTWIDTH_CATEGORYDESCRIPTION	= 240;
		private const int		DEFAULTWIDTH_CATEGORYICON			= 40;
		/// <summary>
		/// Sizes BudgetPeriod in the categories table.
		/// </summary>
		private const int		DEFAULTWIDTH_CATEGORYPERIOD			= 64;
		/// <summary>
		/// The largest minimum in the file, used by CategoryRules in the categories table; at 480
		/// it sets that column's width unless the header is wider.
		/// </summary>
		private const int		DEFAULTWIDTH_CATEGORYRULES			= 480;
		/// <summary>
		/// Both the categories and totals tables open with a CategoryTree column of this width,
		/// flagged Stretch and InhibitSorting.
		/// </summary>
		private const int		DEFAULTWIDTH_CATEGORYTREE			= 240;
		/// <summary>
		/// Shared by SwiftTranCode in the transaction table and CostBearerCode in the payments
		/// table.
		/// </summary>
		private const int		DEFAULTWIDTH_CODE					= 40;
		/// <summary>
		/// Sizes ContactName in the outbox and contacts tables, and both ContactName and
		/// OrderContactName in the accounts table.
		/// </summary>
		private const int		DEFAULTWIDTH_CONTACTNAME			= 100;
		/// <summary>
		/// Sizes the count-like columns: AccruedInterestDays, MandateTotalCount, TotalsCount,
		/// OrderCount, NumSigRequired and NumSigDone.
		/// </summary>
		private const int		DEFAULTWIDTH_COUNT					= 48;
		/// <summary>
		/// Wherever a CountryCode column appears, it is followed by a CountryIcon with the literal
		/// width 40 and then a CountryName column of DEFAULTWIDTH_COUNTRYNAME.
		/// </summary>
		private const int		DEFAULTWIDTH_COUNTRYCODE			= 32;
		private const int		DEFAULTWIDTH_COUNTRYNAME			= 120;
		/// <summary>
		/// Sizes CreditorId in every table that has one, including the accounts table.
		/// </summary>
		private const int		DEFAULTWIDTH_CREDITORID				= 144;
		/// <summary>
		/// Besides CurrencyCode, this sizes the other currency columns: InstdAmtCcy, ChrgsAmtCcy,
		/// PriceInvestCurrency, PriceCurrentCurrency, TradingCurrency, AccruedInterestCurrency and
		/// SettlementCurrency.
		/// </summary>
		private const int		DEFAULTWIDTH_CURRENCYCODE			= 40;
		/// <summary>
		/// Sizes CurrencyName in the exchange-rate table, where that column stretches.
		/// </summary>
		private const int		DEFAULTWIDTH_CURRENCYNAME			= 120;
		private const int		DEFAULTWIDTH_CURRENCYSYMBOL			= 32;
		/// <summary>
		/// Sizes CustomerNumber in the payees and invoices tables. The payees CustomerID column
		/// passes the literal 100 instead.
		/// </summary>
		private const int		DEFAULTWIDTH_CUSTOMERNUMBER			= 144;
		/// <summary>
		/// Every column typed Date uses this width. That includes FileDateTime, OrderEntryDateTime
		/// and OrderTransmittedDateTime, and the two Timestamp-typed paycheck columns as well.
		/// </summary>
		private const int		DEFAULTWIDTH_DATE					= 78;
		private const int		DEFAULTWIDTH_DATETIME				= 128;
		/// <summary>
		/// Sizes DocumentID, the last column of the files table.
		/// </summary>
		private const int		DEFAULTWIDTH_DOCUMENTID				= 96;
		/// <summary>
		/// Shared by OriginatorUserID and FirstSignerUserID in the paychecks table.
		/// </summary>
		private const int		DEFAULTWIDTH_EBICSUSERID			= 72;
		private const int		DEFAULTWIDTH_EMAIL					= 120;
		/// <summary>
		/// Sizes EndToEndId in the transaction, payment, standing-order and search-result tables.
		/// </summary>
		private const int		DEFAULTWIDTH_ENDTOENDID				= 144;
		/// <summary>
		/// Sizes EntryText in the transaction and search-result tables.
		/// </summary>
		private const int		DEFAULTWIDTH_ENTRYTEXT				= 72;
		/// <summary>
		/// Sizes FileAdditionalInfo in the files table.
		/// </summary>
		private const int		DEFAULTWIDTH_FILEADDITIONALINFO		= 160;
		private const int		DEFAULTWIDTH_FILEFORMAT				= 64;
		/// <summary>
		/// Shared by FileStatusText and FileAckStatusText, so both status columns start at the same
		/// minimum.
		/// </summary>
		private const int		DEFAULTWIDTH_FILESTATUSTEXT			= 80;
		/// <summary>
		/// Shared by FileTitle and FileName, both added with the Stretch style.
		/// </summary>
		private const int		DEFAULTWIDTH_FILETITLE				= 160;
		private const int		DEFAULTWIDTH_FILETYPETEXT			= 64;
		/// <summary>
		/// Sizes FlagIcon, the final column of the transaction table.
		/// </summary>
		private const int		DEFAULTWIDTH_FLAGICON				= 32;
		/// <summary>
		/// Sizes GroupName in the accounts table.
		/// </summary>
		private const int		DEFAULTWIDTH_GROUPNAME				= 160;
		/// <summary>
		/// Sizes BankingContactGuid, the only column typed TableColumnDataType.Guid.
		/// </summary>
		private const int		DEFAULTWIDTH_GUID					= 240;
		/// <summary>
		/// Shared by GVC and GVCExtension in the transaction table.
		/// </summary>
		private const int		DEFAULTWIDTH_GVC					= 36;
		/// <summary>
		/// Sizes HbciAcctSubID and HbciCustID in the accounts table, and OriginatorPartnerID and
		/// FirstSignerPartnerID in the paychecks table.
		/// </summary>
		private const int		DEFAULTWIDTH_HBCIUSERID				= 72;
		/// <summary>
		/// Sizes every OwnrAcctIBAN column, along with IBANBIC, IBAN and RefAcctIBAN. The
		/// paycheck-split table also uses it for PayeePayerAcctNo.
		/// </summary>
		private const int		DEFAULTWIDTH_IBAN					= 176;
		/// <summary>
		/// Equal to the literal 40 that most icon columns pass. Only BudgetRating in the totals
		/// table and Icon in the contacts table read this constant, so changing it resizes just
		/// those two.
		/// </summary>
		private const int		DEFAULTWIDTH_ICON					= 40;
		/// <summary>
		/// Shared by Position in the accounts table and Index in both split tables.
		/// </summary>
		private const int		DEFAULTWIDTH_INDEX					= 36;
		/// <summary>
		/// Sizes IntRemittInstructionText in the payments table. The code column beside it uses the
		/// literal 48.
		/// </summary>
		private const int		DEFAULTWIDTH_INSTRUCTIONTEXT		= 120;
		/// <summary>
		/// Sizes InterestRate in the portfolio and assets tables, DunningInterestPercent, and the
		/// three interest-rate columns of the accounts table.
		/// </summary>
		private const int		DEFAULTWIDTH_INTERESTRATE			= 64;
		/// <summary>
		/// Shared by DunningInfo and DunningLevel in the invoices table.
		/// </summary>
		private const int		DEFAULTWIDTH_INVOICE_DUNNINGLEVEL	= 160;
		/// <summary>
		/// Shared by InvoiceAndCustomerNumber and InvoiceNumber.
		/// </summary>
		private const int		DEFAULTWIDTH_INVOICE_NUMBER			= 120;
		private const int		DEFAULTWIDTH_INVOICE_STATE			= 100;
		private const int		DEFAULTWIDTH_INVOICE_TYPE			= 80;
		/// <summary>
		/// Sizes ISIN in the portfolio and portfolio-transaction tables.
		/// </summary>
		private const int		DEFAULTWIDTH_ISIN					= 144;
		/// <summary>
		/// Sizes FileSize, which is typed Integer.
		/// </summary>
		private const int		DEFAULTWIDTH_KBYTE					= 64;
		/// <summary>
		/// Sizes LclInstrmCd in the payments, standing-order and payers tables.
		/// </summary>
		private const int		DEFAULTWIDTH_LOCALINSTRUMENT			= 40;
		/// <summary>
		/// Sizes MandateId in every table that has one.
		/// </summary>
		private const int		DEFAULTWIDTH_MANDATEID				= 144;
		/// <summary>
		/// Sizes Notes in the transaction, invoice and search-result tables.
		/// </summary>
		private const int		DEFAULTWIDTH_NOTES					= 90;
		/// <summary>
		/// Read by OID in the standing-order, accounts, exchange-rate, paycheck and contacts
		/// tables. The other tables pass the literal 64 for OID, so they stay at 64 if this value
		/// changes.
		/// </summary>
		private const int		DEFAULTWIDTH_OID					= 64;
		/// <summary>
		/// Sizes OrderID in the transaction, payment, standing-order and paycheck tables.
		/// </summary>
		private const int		DEFAULTWIDTH_ORDERID					= 72;
		/// <summary>
		/// Sizes OriginatorId in the transaction, payment, standing-order and search-result tables,
		/// including both branches of the ModelOEM.NoBatch choice.
		/// </summary>
		private const int		DEFAULTWIDTH_ORIGINATORID			= 120;
		/// <summary>
		/// Shared by OrderReference and OrderUsedTan in the outbox table.
		/// </summary>
		private const int		DEFAULTWIDTH_OUTBOX_ORDERREFERENCE	= 36;
		/// <summary>
		/// Sizes OrderState in the outbox table.
		/// </summary>
		private const int		DEFAULTWIDTH_OUTBOX_ORDERSTATE		= 128;
		private const int		DEFAULTWIDTH_OUTBOX_ORDERTAG		= 80;
		private const int		DEFAULTWIDTH_OUTBOX_ORDERTEXT		= 160;
		/// <summary>
		/// Sizes the outbox OrderTypeText. The paychecks table sizes its own OrderTypeText with
		/// DEFAULTWIDTH_PAYCHECKTITLE instead.
		/// </summary>
		private const int		DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT	= 160;
		/// <summary>
		/// Sizes the paycheck OrderText, Originator and FirstSigner columns.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYCHECKTEXT			= 240;
		/// <summary>
		/// Shared by OrderTypeText and OrderBatchReference in the paychecks table.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYCHECKTITLE			= 120;
		private const int		DEFAULTWIDTH_PAYEE_NOTES			= 120;
		private const int		DEFAULTWIDTH_PAYEE_PURPOSE			= 100;
		/// <summary>
		/// Sizes PayPalTxnStatus, which is tagged AcctTypes.PayPal.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYPAL_STATUS			= 72;
		/// <summary>
		/// Sizes PaymtScheme in the payments and standing-order tables.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYMTSCHEME			= 160;
		/// <summary>
		/// Sizes PaymtSchemeAbbr in the payments, standing-order and paycheck tables.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYMTSCHEMEABBR		= 48;
		/// <summary>
		/// Sizes the payee and payer name columns. It also sizes AcctOriginatorName,
		/// AcctHolderName, OriginatorName, FirstSignerName, VopPayeeNameOrReference and
		/// VopCorrectedPayeeName.
		/// </summary>
		private const int		DEFAULTWIDTH_PAYEEPAYERNAME			= 90;
		/// <summary>
		/// Sizes VatPercent in the transaction and category tables, and TotalsPercent and
		/// BudgetPercent in the totals table.
		/// </summary>
		private const int		DEFAULTWIDTH_PERCENT				= 64;
		/// <summary>
		/// Sizes MandateMonthPeriod in the mandates table.
		/// </summary>
		private const int		DEFAULTWIDTH_PERIOD					= 32;
		/// <summary>
		/// Sizes AdditionalInfo in the portfolio table.
		/// </summary>
		private const int		DEFAULTWIDTH_PORTFITEM_ADDINFO		= 160;
		private const int		DEFAULTWIDTH_PORTFITEM_NAME			= 160;
		/// <summary>
		/// Sizes TradingPrice and the portfolio PriceInvest, PriceChange, PriceChangePercent and
		/// PriceCurrent columns.
		/// </summary>
		private const int		DEFAULTWIDTH_PORTFITEM_PRICE		= 80;
		/// <summary>
		/// Sizes Quantity in the portfolio and portfolio-transaction tables.
		/// </summary>
		private const int		DEFAULTWIDTH_PORTFITEM_QUANTITY		= 100;
		private const int		DEFAULTWIDTH_PORTFITEM_YIELD		= 64;
		/// <summary>
		/// Sizes every Purpose column and every ListText column, so changing it moves a column in
		/// most tables.
		/// </summary>
		private const int		DEFAULTWIDTH_PURPOSE				= 320;
		/// <summary>
		/// Sizes PurposeCode in the transaction, payment and standing-order tables.
		/// </summary>
		private const int		DEFAULTWIDTH_PURPOSECODE			= 48;
		/// <summary>
		/// Sizes SeqTp in the payments table.
		/// </summary>
		private const int		DEFAULTWIDTH_SEQUENCETYPE			= 40;
		/// <summary>
		/// The smallest width here, used only by SplitIcon in the transaction table.
		/// </summary>
		private const int		DEFAULTWIDTH_SPLITICON				= 12;
		/// <summary>
		/// Sizes ScheduleDetails in the standing-order table.
		/// </summary>
		private const int		DEFAULTWIDTH_STANDINGORDER_DETAILS	= 72;
		/// <summary>
		/// Sizes Primanota in the transaction table; the Receipt column beside it uses
		/// DEFAULTWIDTH_STMTENTRY_RECEIPT.
		/// </summary>
		private const int		DEFAULTWIDTH_STMTENTRY_PRIMANOTA	= 64;
		private const int		DEFAULTWIDTH_STMTENTRY_RECEIPT		= 72;
		/// <summary>
		/// Sizes StmtNumber. The next constant sizes StmtYear, which is the files table's sort
		/// column.
		/// </summary>
		private const int		DEFAULTWIDTH_STMTNUMBER				= 40;
		private const int		DEFAULTWIDTH_STMTYEAR				= 56;
		/// <summary>
		/// Sizes SvcLvl in the payments and standing-order tables.
		/// </summary>
		private const int		DEFAULTWIDTH_SVCLVL					= 48;
		/// <summary>
		/// Sizes FileTime, which is typed Text rather than Date.
		/// </summary>
		private const int		DEFAULTWIDTH_TIME					= 52;
		/// <summary>
		/// Sizes TransactionCode in the transaction table.
		/// </summary>
		private const int		DEFAULTWIDTH_TRANSACTIONCODE		= 72;


		// CONSTRUCTOR

		static TableInfos()
			{
			// Local method to add a TableInfo under a view name
			void __AddTableInfo(ViewID nViewID, TableInfo ti0)
				{
				// The key comes from ViewName.GetViewName, the same conversion
				// GetTableInfo(ViewID) applies, so a lookup by ViewID finds the layout stored
				// here. The local function only reads the static field, so declaring it above the
				// line that creates the dictionary is harmless. It is first called after that
				// line, and an earlier call would meet a null field. Two ViewIDs yielding the same
				// name would make Add throw ArgumentException.
				g_vTableInfos.Add(ViewName.GetViewName(nViewID), ti0);
				}
		
			// Create the dictionary
			g_vTableInfos = new Dictionary<string, TableInfo>();

			// Table Info format: Padding + MinimumWidth constitute the minimum width of a column. Actual width is the MAX() of this 
			// minimum width and the width of the column header ('contentBounds' setting in the ListView.
			TableInfo a;




			// ACCOUNT TRANSACTIONS ================================

			a = new TableInfo("Date", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor call above makes Date the transaction table's sort column, in
			// descending order. Chevron and SplitIcon carry InhibitSorting, while this table's
			// other icon columns use AlignCenter.
			a.Add("Chevron",					   40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.InhibitSorting,												AcctTypes.All);
			a.Add("SplitIcon",		DEFAULTWIDTH_SPLITICON,	TableColumnDataType.Icon,		TableColumnDisplayStyle.InhibitSorting,												AcctTypes.All);

			// With ModelOEM.NoCategories set, both CategoryIcon and the later Category column are
			// left out of this table. Every column after each of them then sits one place earlier
			// than in a build that includes categories.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
				}

			// OID and the three OwnrAcct columns are tagged AcctTypes.None here, as in most tables
			// below. The search-result table is the one that tags OwnrAcct with AcctTypes.All.
			a.Add("OID",						64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcct",					160,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctName",		DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// This column has the same name as the string given first to this table's TableInfo
			// constructor. Of the five date columns, it is the only one tagged AcctTypes.All.
			a.Add("Date",						DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			a.Add("EntryDate",					DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("ValueDate",					DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("TransactionDate",			DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("AnalysisDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The tables have a ListText column of DEFAULTWIDTH_PURPOSE, Stretch and
			// AcctTypes.None, except Categories, Totals, Contacts and the two split tables.
			a.Add("ListText",			DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			// Of the three payee-name variants, only PayeePayerName is tagged AcctTypes.All; the
			// holder and informational names are tagged AcctTypes.None.
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("PayeePayerAcctHolderName",DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerInformationalName",DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// CountryCode, CountryIcon and CountryName are all tagged AcctTypes.None here; only
			// the exchange-rate table tags the icon and name with AcctTypes.All.
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("CountryIcon",					40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("CountryName",		DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerAcctNo",		DEFAULTWIDTH_ACCTNO,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// One of two columns in this table tagged AcctTypes.PayPal, the other being
			// PayPalTxnStatus. The search-result EntryText column is tagged AcctTypes.None.
			a.Add("EntryText",			DEFAULTWIDTH_ENTRYTEXT,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.PayPal);
			a.Add("EndToEndId",			DEFAULTWIDTH_ENDTOENDID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("BankRef",			DEFAULTWIDTH_BANKREF,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("MandateId",			DEFAULTWIDTH_MANDATEID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("CreditorId",			DEFAULTWIDTH_CREDITORID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The second Stretch column in this table after ListText, and one of the few text
			// columns here tagged AcctTypes.All.
			a.Add("Purpose",			DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.All);
			a.Add("PurposeCode",		DEFAULTWIDTH_PURPOSECODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderID",				DEFAULTWIDTH_ORDERID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("Primanota",	DEFAULTWIDTH_STMTENTRY_PRIMANOTA,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("Receipt",	DEFAULTWIDTH_STMTENTRY_RECEIPT,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The second AcctTypes.PayPal column in this table.
			a.Add("PayPalTxnStatus",		DEFAULTWIDTH_PAYPAL_STATUS,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.PayPal);

			// The second half of the NoCategories switch: Category is tagged AcctTypes.All, while
			// the CategoryIcon added earlier is tagged AcctTypes.All as well.
			if (!ModelOEM.NoCategories)
				{
				a.Add("Category",		DEFAULTWIDTH_CATEGORY,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
				}

			a.Add("Notes",				DEFAULTWIDTH_NOTES,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);

			// With ModelOEM.NoVAT set, all three VAT columns are left out. VatPercent is typed
			// Text yet right-aligned, and it is the only one of the three tagged AcctTypes.All.
			if (!ModelOEM.NoVAT)
				{
				a.Add("VatAmount",				DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,											AcctTypes.None);
				a.Add("VatPercent",			DEFAULTWIDTH_PERCENT,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignRight,													AcctTypes.All);
				a.Add("NetAmount",				DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,											AcctTypes.None);
				}

			// Instructed and charges amounts each appear as a centred currency-code column
			// followed by a right-aligned Currency column.
			a.Add("InstdAmtCcy",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("InstdAmt",					DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,												AcctTypes.None);
			a.Add("ChrgsAmtCcy",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("ChrgsAmt",					DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.None);
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			// CreditAmount and DebitAmount are tagged AcctTypes.None. Value and EntryBalance,
			// which follow, are tagged AcctTypes.All.
			a.Add("CreditAmount",				DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.None);
			a.Add("DebitAmount",				DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.None);
			a.Add("Value",						DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.All);
			a.Add("EntryBalance",				DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.All);
			a.Add("EntryDayBalance",			DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.None);
			// Of the code columns that follow, only GVC and GVCExtension share a width constant.
			a.Add("TransactionCode",		DEFAULTWIDTH_TRANSACTIONCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("GVC",						DEFAULTWIDTH_GVC,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("GVCExtension",				DEFAULTWIDTH_GVC,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("SwiftTranCode",				DEFAULTWIDTH_CODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("BookingStatusCode",		DEFAULTWIDTH_BOOKINGSTATUSCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Last column of the transaction table. It is an icon, but unlike Chevron it is not
			// sort-inhibited.
			a.Add("FlagIcon",		DEFAULTWIDTH_FLAGICON,  TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,														AcctTypes.All);
			
			// Stored under the name for ViewID.Acct, after every conditional column has been
			// added, so the stored layout already reflects the ModelOEM switches.
			__AddTableInfo(ViewID.Acct, a);




			// PAYMENTS ==================================

			a = new TableInfo("Date", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor call above sorts this table by Date ascending, the opposite of the
			// transaction table. Chevron again opens the table with sorting inhibited.
			a.Add("Chevron",					40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.InhibitSorting,													AcctTypes.All);
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// OutboxIcon is tagged AcctTypes.None while VopIcon is tagged AcctTypes.All; both are
			// centred icons of width 40.
			a.Add("OutboxIcon",					40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("VopIcon",					40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// The display styles are flags combined with |, so this column is both horizontally
			// and vertically centred.
			a.Add("PaymtSchemeAbbr",		DEFAULTWIDTH_PAYMTSCHEMEABBR,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter | TableColumnDisplayStyle.VerticalCenter,			AcctTypes.None);
			a.Add("PaymtScheme",			DEFAULTWIDTH_PAYMTSCHEME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);
			a.Add("SvcLvl",						DEFAULTWIDTH_SVCLVL,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("LclInstrmCd",			DEFAULTWIDTH_LOCALINSTRUMENT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// OID here passes the literal 64 rather than DEFAULTWIDTH_OID, although both are
			// currently 64.
			a.Add("OID",						64,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("Date",						DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OwnrAcct",				160,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,	 TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CountryIcon",			40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CountryName",			DEFAULTWIDTH_COUNTRYNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("PayeePayerAcctNo",			DEFAULTWIDTH_ACCTNO,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("EndToEndId",			DEFAULTWIDTH_ENDTOENDID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);

			// Both branches add OriginatorId with the same width, type and style, so the column
			// exists in either build. Only the AcctTypes value differs: AcctTypes.All when
			// ModelOEM.NoBatch is false, AcctTypes.None when it is true.
			if (!ModelOEM.NoBatch)
				{
				a.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);
				}
			else
				{
				a.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
				}

			a.Add("MandateId",			DEFAULTWIDTH_MANDATEID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("CreditorId",				DEFAULTWIDTH_CREDITORID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("Purpose",			DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.All);
			a.Add("PurposeCode",			DEFAULTWIDTH_PURPOSECODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OrderID",					DEFAULTWIDTH_ORDERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);

			// Unlike the transaction table, CategoryIcon is tagged AcctTypes.None here, while
			// Category stays AcctTypes.All.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);
				}

			a.Add("SeqTp",			DEFAULTWIDTH_SEQUENCETYPE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// IntRemittInstructionCode passes the literal width 48 rather than a named constant.
			a.Add("IntRemittInstructionCode",			48,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("IntRemittInstructionText",			DEFAULTWIDTH_INSTRUCTIONTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("CostBearerCode",				DEFAULTWIDTH_CODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("CostBearerAcct",				DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// CurrencyCode is tagged AcctTypes.All here, whereas the transaction table tags it
			// AcctTypes.None.
			a.Add("CurrencyCode",			DEFAULTWIDTH_CURRENCYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// CreditAmount and DebitAmount use the Plain style here, whereas the transaction table
			// right-aligns them.
			a.Add("CreditAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("DebitAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("Value",						DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			// The last column of this table, tagged AcctTypes.None.
			a.Add("FutureBalance",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);

			// Stored under the name for ViewID.Payments.
			__AddTableInfo(ViewID.Payments, a);




			// STANDING ORDERS ==================================

			a = new TableInfo("ScheduledDate", TableSortOrder.Ascending, TableScrollPosition.Top);

			// This table has no Chevron column and opens with Icon. It sorts ascending by
			// ScheduledDate, the string passed to the constructor above.
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("PaymtSchemeAbbr",		DEFAULTWIDTH_PAYMTSCHEMEABBR,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter | TableColumnDisplayStyle.VerticalCenter,			AcctTypes.None);
			a.Add("PaymtScheme",			DEFAULTWIDTH_PAYMTSCHEME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);
			a.Add("SvcLvl",						DEFAULTWIDTH_SVCLVL,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("LclInstrmCd",			DEFAULTWIDTH_LOCALINSTRUMENT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// Unlike the payments table, OID here reads DEFAULTWIDTH_OID.
			a.Add("OID",						DEFAULTWIDTH_OID,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor.
			a.Add("ScheduledDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OwnrAcct",				160,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,	 TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CountryIcon",			40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CountryName",			DEFAULTWIDTH_COUNTRYNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("PayeePayerAcctNo",			DEFAULTWIDTH_ACCTNO,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("EndToEndId",			DEFAULTWIDTH_ENDTOENDID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// OriginatorId is always tagged AcctTypes.None here; this table does not read
			// ModelOEM.NoBatch.
			a.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("MandateId",			DEFAULTWIDTH_MANDATEID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("CreditorId",				DEFAULTWIDTH_CREDITORID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("Purpose",			DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.All);
			a.Add("PurposeCode",			DEFAULTWIDTH_PURPOSECODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OrderID",					DEFAULTWIDTH_ORDERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);

			// CategoryIcon and Category are left out together when ModelOEM.NoCategories is set,
			// with the same tags as in the payments table.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);
				}

			// ScheduleDetails is tagged AcctTypes.None, while the two literal-width schedule
			// columns after it are tagged AcctTypes.All.
			a.Add("ScheduleDetails",	DEFAULTWIDTH_STANDINGORDER_DETAILS,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("ScheduleFreq",		32,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// Right-aligned, while ScheduleFreq above it is centred.
			a.Add("ScheduleExecDay",	32,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			a.Add("LastDate",					DEFAULTWIDTH_DATE,   TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("CurrencyCode",			DEFAULTWIDTH_CURRENCYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CreditAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("DebitAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("Value",						DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			a.Add("FutureBalance",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// A right-aligned Currency column tagged AcctTypes.All, added only in this table.
			a.Add("MonthlyValue",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);

			// Stored under the name for ViewID.StandingOrders.
			__AddTableInfo(ViewID.StandingOrders, a);




			// PORTFOLIO ======================================

			a = new TableInfo("Name", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor above sorts this table by Name ascending, and Name is added further
			// down.
			a.Add("OID",					64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcct",				160,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN, TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Quantity is typed Text but right-aligned. Every numeric-looking column in this table
			// except Value is typed Text rather than Currency.
			a.Add("Quantity",			DEFAULTWIDTH_PORTFITEM_QUANTITY, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,												AcctTypes.None);

			// Matches the sort-column name passed to this table's constructor. It stretches
			// alongside ListText.
			a.Add("Name",				DEFAULTWIDTH_ASSET_NAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,										AcctTypes.All);
			a.Add("ISIN",				DEFAULTWIDTH_ISIN,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("MaturityDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// InterestRate is tagged AcctTypes.None here but AcctTypes.All in the assets table.
			a.Add("InterestRate",				DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,		AcctTypes.None);
			a.Add("BlockedUntilDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.Plain,												AcctTypes.None);

			a.Add("AdditionalInfo",		DEFAULTWIDTH_PORTFITEM_ADDINFO,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,										AcctTypes.None);
			// InvestDate and CurrentDate are both centred and tagged AcctTypes.All.
			a.Add("InvestDate",			DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			a.Add("Invest",				DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("PriceInvest",				DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("PriceInvestCurrency",			DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			a.Add("ValueInvest",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("CurrentDate",		DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			a.Add("Change",				DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("PriceChange",			DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("ValueChange",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			// PriceChangePercent is the only column in the change group tagged AcctTypes.All.
			a.Add("PriceChangePercent",			DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			// Combines Bold with AlignRight and is tagged AcctTypes.All.
			a.Add("Current",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.Bold | TableColumnDisplayStyle.AlignRight,				AcctTypes.All);
			a.Add("PriceCurrent",			DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("PriceCurrentCurrency",			DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			a.Add("ValueCurrent",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("ValueEuroCurrent",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			// The only Currency-typed column in this table, placed last and tagged AcctTypes.None.
			a.Add("Value",				DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);

			// Stored under the name for ViewID.Portfolio.
			__AddTableInfo(ViewID.Portfolio, a);




			// PORTFOLIO TRANSACTIONS =================================

			a = new TableInfo("SettlementDate", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor above sorts this table by SettlementDate descending.
			a.Add("OID",					64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor. TradingDate beside
			// it is tagged AcctTypes.None.
			a.Add("SettlementDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,   TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("TradingDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,   TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("OwnrAcct",				160,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN, TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("Quantity",			DEFAULTWIDTH_PORTFITEM_QUANTITY, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,												AcctTypes.None);

			a.Add("Name",				DEFAULTWIDTH_ASSET_NAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,										AcctTypes.All);
			// ISIN is tagged AcctTypes.All here, unlike in the portfolio table.
			a.Add("ISIN",				DEFAULTWIDTH_ISIN,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.All);
			// Typed Text, while the accrued-interest and settlement amounts below it are typed
			// Currency.
			a.Add("TradingPrice",				DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("TradingCurrency",			DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			// Typed Integer and right-aligned.
			a.Add("AccruedInterestDays",			DEFAULTWIDTH_COUNT,  TableColumnDataType.Integer,     TableColumnDisplayStyle.AlignRight,												AcctTypes.None);
			a.Add("AccruedInterestAmount",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			// AccruedInterestValue and SettlementValue are the amount columns tagged AcctTypes.All
			// in this table.
			a.Add("AccruedInterestValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("AccruedInterestCurrency",			DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			a.Add("SettlementAmount",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,										AcctTypes.None);
			a.Add("SettlementValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,										AcctTypes.All);
			a.Add("SettlementCurrency",			DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);

			// Stored under the name for ViewID.PortfolioTransactions.
			__AddTableInfo(ViewID.PortfolioTransactions, a);




			// ASSETS ===================================

			a = new TableInfo("Name", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor above sorts this table by Name ascending.
			a.Add("OID",					64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcct",				160,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN, TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,														AcctTypes.None);

			// Starts the run of columns tagged AcctTypes.All, which is broken only by
			// InterestMethod.
			a.Add("CurrencyIcon",			40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.All);
			a.Add("Name",				DEFAULTWIDTH_ASSET_NAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,												AcctTypes.All);
			// Tagged AcctTypes.All here, unlike the portfolio table's InterestRate.
			a.Add("InterestRate",				DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignRight,											AcctTypes.All);
			a.Add("InterestMethod",				DEFAULTWIDTH_ASSET_INTERESTMETHOD, TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,										AcctTypes.None);
			// DepositDate and ExpiryDate are both centred and tagged AcctTypes.All.
			a.Add("DepositDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.All);
			a.Add("ExpiryDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.All);
			// Value and CurrencyCode close the table, both tagged AcctTypes.All.
			a.Add("Value",				DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,											AcctTypes.All);
			a.Add("CurrencyCode",				DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,											AcctTypes.All);

			// Stored under the name for ViewID.Assets.
			__AddTableInfo(ViewID.Assets, a);




			// FILES ==============================

			a = new TableInfo("StmtYear", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor above sorts this table by StmtYear descending.
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OID",						64,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcct",				160,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.None);

			// FileTypeText is tagged AcctTypes.All, while FileFormat next to it is tagged
			// AcctTypes.None.
			a.Add("FileTypeText",	DEFAULTWIDTH_FILETYPETEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("FileFormat",			DEFAULTWIDTH_FILEFORMAT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Typed Date and sized with DEFAULTWIDTH_DATE, while FileTime on the next line is
			// typed Text.
			a.Add("FileDateTime",				DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,														AcctTypes.All);
			a.Add("FileTime",					DEFAULTWIDTH_TIME,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,														AcctTypes.None);
			// FileTitle and FileName both stretch; only FileTitle is tagged AcctTypes.All.
			a.Add("FileTitle",			DEFAULTWIDTH_FILETITLE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.All);
			a.Add("FileName",				DEFAULTWIDTH_FILETITLE,	TableColumnDataType.Text,		TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			// StmtNumber is right-aligned, while StmtYear, the sort column, is centred.
			a.Add("StmtNumber",			DEFAULTWIDTH_STMTNUMBER,	TableColumnDataType.Integer,       TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			a.Add("StmtYear",			DEFAULTWIDTH_STMTYEAR,	TableColumnDataType.Integer,       TableColumnDisplayStyle.AlignCenter,														AcctTypes.All);
			a.Add("FileStatusText",		DEFAULTWIDTH_FILESTATUSTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FileAckStatusText",	DEFAULTWIDTH_FILESTATUSTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// FileAckCode passes the literal 96.
			a.Add("FileAckCode",	96,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FileAdditionalInfo",	DEFAULTWIDTH_FILEADDITIONALINFO,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Typed Integer with the Plain style.
			a.Add("FileSize", DEFAULTWIDTH_KBYTE,  TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("DocumentID", DEFAULTWIDTH_DOCUMENTID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);

			// Stored under the name for ViewID.Files.
			__AddTableInfo(ViewID.Files, a);




			// OUTBOX ==========================

			a = new TableInfo("OrderEntryDate", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor above sorts this table by OrderEntryDate descending. That column is
			// tagged AcctTypes.None, while OrderEntryDateTime is tagged AcctTypes.All.
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OID",						64,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The date columns come in pairs, date then date-time; in each pair only the second is
			// tagged AcctTypes.All.
			a.Add("OrderEntryDate",				DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderEntryDateTime",			DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("OrderTransmittedDate",		DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderTransmittedDateTime",	DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("OwnrAcct",				160,	TableColumnDataType.Text,		TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,		TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.None);
			a.Add("OrderTag",					DEFAULTWIDTH_OUTBOX_ORDERTAG,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("OrderTypeText",				DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.All);
			// OrderText is the second Stretch column in this table after ListText.
			a.Add("OrderText",					DEFAULTWIDTH_OUTBOX_ORDERTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			a.Add("OrderState",					DEFAULTWIDTH_OUTBOX_ORDERSTATE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,													AcctTypes.All);
			// OrderReference and OrderUsedTan share one width constant.
			a.Add("OrderReference",				DEFAULTWIDTH_OUTBOX_ORDERREFERENCE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OrderUsedTan",				DEFAULTWIDTH_OUTBOX_ORDERREFERENCE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("ContactName",				DEFAULTWIDTH_CONTACTNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Reads the same width constant as the contacts table's BankingUserID.
			a.Add("BankingUserID",			DEFAULTWIDTH_BANKINGUSERID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("CurrencyCode",				DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			// The only Currency-typed column in this table.
			a.Add("Amount",						DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,     TableColumnDisplayStyle.AlignRight,											AcctTypes.All);

			// Stored under the name for ViewID.Outbox.
			__AddTableInfo(ViewID.Outbox, a);




			// PAYEES =====================

			a = new TableInfo("PayeePayerName", TableSortOrder.Ascending, TableScrollPosition.Top);

			// With avatars off, Icon alone is tagged AcctTypes.All. With avatars on, Icon is kept
			// but tagged AcctTypes.None, and a sort-inhibited Picture column is added and tagged
			// AcctTypes.All. Icon exists in both cases.
			if (ModelOEM.NoAvatar)
				{
				a.Add("Icon",						40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,														AcctTypes.All);
				}
			else
				{
				a.Add("Icon",						40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,														AcctTypes.None);
				// Combines AlignCenter with InhibitSorting.
				a.Add("Picture",					DEFAULTWIDTH_AVATAR,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter | TableColumnDisplayStyle.InhibitSorting,						AcctTypes.All);
				}

			a.Add("OID",						64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,											AcctTypes.None);
			// VopIcon is tagged AcctTypes.All, as in the payments table.
			a.Add("VopIcon",					40,  TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,										AcctTypes.All);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,											AcctTypes.None);
			// PayeeNameAndNotes is tagged AcctTypes.All. PayeePayerName, the sort column passed to
			// the constructor above, is tagged AcctTypes.None, and both stretch.
			a.Add("PayeeNameAndNotes",		DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,												AcctTypes.None);
			// PayeePayerNameSupplemental passes the literal 120.
			a.Add("PayeePayerNameSupplemental",	120,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.None);
			a.Add("CustomerNumber",			DEFAULTWIDTH_CUSTOMERNUMBER,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.All);
			a.Add("PayeePayerAddress",					DEFAULTWIDTH_ADDRESS,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("CountryCode",			DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			a.Add("CountryIcon",					40,  TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			a.Add("CountryName",			DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// PayeeEMail passes the literal 120.
			a.Add("PayeeEMail",				120,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.All);

			// Both category columns are tagged AcctTypes.None in this table.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",					40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,														AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
				}

			// IBANBIC is tagged AcctTypes.All, while IBAN and BIC are tagged AcctTypes.None. BIC
			// passes the literal 96.
			a.Add("IBANBIC",				DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.All);
			a.Add("IBAN",					DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("BIC",					96,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// CustomerID passes the literal 100.
			a.Add("CustomerID",				100,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,										AcctTypes.None);
			// A Currency column with the Plain style.
			a.Add("Amount",						DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerAcctNo",		DEFAULTWIDTH_ACCTNO,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerBankName",	DEFAULTWIDTH_BANKNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.None);
			a.Add("PayeePayerBankAddress",		DEFAULTWIDTH_ADDRESS,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);

			// Stored under the name for ViewID.Payees.
			__AddTableInfo(ViewID.Payees, a);




			// PAYERS ===========================

			a = new TableInfo("PayeePayerName", TableSortOrder.Ascending, TableScrollPosition.Top);

			// Shares its sort column, PayeePayerName ascending, with the payees and mandates
			// tables.
			a.Add("Icon",						40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.All);
			a.Add("OID",						64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,											AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,											AcctTypes.None);
			// As in the payees table, PayeeNameAndNotes is tagged AcctTypes.All and PayeePayerName
			// is tagged AcctTypes.None.
			a.Add("PayeeNameAndNotes",		DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,												AcctTypes.None);
			a.Add("PayeePayerNameSupplemental",	120,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.None);

			// Both category columns are tagged AcctTypes.None here, as in the payees table.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,														AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
				}

			a.Add("LclInstrmCd",			DEFAULTWIDTH_LOCALINSTRUMENT,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,											AcctTypes.None);
			// MandateId is tagged AcctTypes.All, while its signature date is tagged
			// AcctTypes.None.
			a.Add("MandateId",				DEFAULTWIDTH_MANDATEID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.All);
			a.Add("MandateDateOfSignature",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// IBANBIC is tagged AcctTypes.All, and IBAN and BIC are tagged AcctTypes.None, as in
			// the payees table.
			a.Add("IBANBIC",				DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.All);
			a.Add("IBAN",					DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("BIC",					96,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);

			// Stored under the name for ViewID.Payers.
			__AddTableInfo(ViewID.Payers, a);




			// MANDATES ===================

			a = new TableInfo("PayeePayerName", TableSortOrder.Ascending, TableScrollPosition.Top);

			// This table has no icon column before OID.
			a.Add("OID",						64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,											AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,											AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor. It stretches and is
			// tagged AcctTypes.All.
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text,    TableColumnDisplayStyle.Stretch,													AcctTypes.All);

			// CategoryIcon is tagged AcctTypes.None while Category is tagged AcctTypes.All.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,														AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
				}

			a.Add("CreditorId",				DEFAULTWIDTH_CREDITORID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("MandateId",				DEFAULTWIDTH_MANDATEID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Typed Integer, while the total and average amounts after it are typed Currency.
			a.Add("MandateTotalCount",	DEFAULTWIDTH_COUNT,  TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("MandateTotalAmount",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("MandateAverageAmount",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// MandateMonthPeriod and MandateMonthAverage are both tagged AcctTypes.All.
			a.Add("MandateMonthPeriod",				DEFAULTWIDTH_PERIOD,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("MandateMonthAverage",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,													AcctTypes.All);
			a.Add("MandateLastAmount",			DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Centred and tagged AcctTypes.All, unlike MandateNextCollectionDate.
			a.Add("MandateLastCollectionDate",		DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("MandateNextCollectionDate",		DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("MandateLastAcctName",		DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);

			// Stored under the name for ViewID.Mandates.
			__AddTableInfo(ViewID.Mandates, a);




			// INVOICES ======================================

			a = new TableInfo("InvoiceDate", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor above sorts this table by InvoiceDate ascending.
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OID",						64,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("InvoiceType",	DEFAULTWIDTH_INVOICE_TYPE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor.
			a.Add("InvoiceDate",				DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// Stretches alongside ListText.
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,	 TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.None);
			// InvoiceAndCustomerNumber is tagged AcctTypes.All, while CustomerNumber and
			// InvoiceNumber are tagged AcctTypes.None.
			a.Add("InvoiceAndCustomerNumber",	DEFAULTWIDTH_INVOICE_NUMBER,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("CustomerNumber",			DEFAULTWIDTH_CUSTOMERNUMBER,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("InvoiceNumber",		DEFAULTWIDTH_INVOICE_NUMBER,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("Notes",						DEFAULTWIDTH_NOTES,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Tagged AcctTypes.All.
			a.Add("InvoiceState",		DEFAULTWIDTH_INVOICE_STATE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);

			// Both category columns are tagged AcctTypes.None here.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
				}

			a.Add("DueDate",					DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// DunningInfo is tagged AcctTypes.All and shares its width with DunningLevel.
			a.Add("DunningInfo",	DEFAULTWIDTH_INVOICE_DUNNINGLEVEL,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("DunningDate",				DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("DunningLevel",	DEFAULTWIDTH_INVOICE_DUNNINGLEVEL,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("DunningCharge",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// DunningInterestPercent is typed Currency while sized as an interest rate.
			a.Add("DunningInterestPercent",	DEFAULTWIDTH_INTERESTRATE,	TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("DunningInterestAmount",		DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("Amount",						DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("AmountPaid",					DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// The only amount column here that is right-aligned and tagged AcctTypes.All.
			a.Add("AmountOpen",					DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);

			// Stored under the name for ViewID.Invoices.
			__AddTableInfo(ViewID.Invoices, a);




			// SEARCH RESULTS =================================

			a = new TableInfo("Date", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor above sorts this table by Date descending, like the transaction
			// table.
			a.Add("Icon",						40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			a.Add("OID",						64,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("Date",						DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			// OwnrAcct is tagged AcctTypes.All here, unlike every other table.
			a.Add("OwnrAcct",				160,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN, TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.All);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("CountryIcon",					40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("CountryName",			DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("PayeePayerAcctNo",			DEFAULTWIDTH_ACCTNO,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// EntryText is tagged AcctTypes.None here.
			a.Add("EntryText",			DEFAULTWIDTH_ENTRYTEXT,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("EndToEndId",			DEFAULTWIDTH_ENDTOENDID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("BankRef",			DEFAULTWIDTH_BANKREF,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("MandateId",			DEFAULTWIDTH_MANDATEID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("CreditorId",			DEFAULTWIDTH_CREDITORID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			// Purpose stretches and is tagged AcctTypes.All, as in the transaction table.
			a.Add("Purpose",			DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,												AcctTypes.All);

			// Both category columns are tagged AcctTypes.None here.
			if (!ModelOEM.NoCategories)
				{
				a.Add("CategoryIcon",				40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
				a.Add("Category",			DEFAULTWIDTH_CATEGORY,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
				}

			a.Add("Notes",						DEFAULTWIDTH_NOTES,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			// Value is the last column and the only Currency-typed one.
			a.Add("Value",						DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,												AcctTypes.All);

			// Stored under the name for ViewID.SearchResult.
			__AddTableInfo(ViewID.SearchResult, a);




			// ACCOUNTS/BANKING ================================

			a = new TableInfo("Position", TableSortOrder.Ascending, TableScrollPosition.Top);

			// Position is the sort column passed to the constructor above, typed Integer and
			// right-aligned.
			a.Add("Position",					DEFAULTWIDTH_INDEX,  TableColumnDataType.Integer,   TableColumnDisplayStyle.AlignRight,											AcctTypes.All);
			// Reads DEFAULTWIDTH_OID.
			a.Add("OID",				DEFAULTWIDTH_OID,  TableColumnDataType.Integer,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("GroupName",			DEFAULTWIDTH_GROUPNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("AcctTypeText",		DEFAULTWIDTH_ACCTTYPETEXT,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,												AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			// AcctName is tagged AcctTypes.All and stretches.
			a.Add("AcctName",			DEFAULTWIDTH_ACCTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,														AcctTypes.All);
			// IBAN is tagged AcctTypes.All, while BIC is tagged AcctTypes.None.
			a.Add("IBAN",				DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.All);
			a.Add("BIC",				DEFAULTWIDTH_BIC,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,																AcctTypes.None);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CountryIcon",				40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.None);
			a.Add("CountryName",		DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("BankCode",				DEFAULTWIDTH_BANKCODE,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("AcctNo",				DEFAULTWIDTH_ACCTNO,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,																AcctTypes.None);
			a.Add("CreditorId",			DEFAULTWIDTH_CREDITORID,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("AcctOriginatorName",			DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("RefAcctIBAN",			DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("ContactName",		DEFAULTWIDTH_CONTACTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderContactName",	DEFAULTWIDTH_CONTACTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// HbciAcctSubID and HbciCustID share DEFAULTWIDTH_HBCIUSERID.
			a.Add("HbciAcctSubID",			DEFAULTWIDTH_HBCIUSERID,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("HbciCustID",			DEFAULTWIDTH_HBCIUSERID,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("AcctHolderName",			DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("AcctHolderAddress",				DEFAULTWIDTH_ADDRESS,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// CurrencyCode is tagged AcctTypes.All.
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OnlineBalanceDate",			DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OnlineBalanceValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("StmtBalanceDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("StmtBalanceValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,													AcctTypes.None);
			// BookBalanceDate is tagged AcctTypes.All, as is BookBalanceValue on the next line.
			a.Add("BookBalanceDate",			DEFAULTWIDTH_DATE,  TableColumnDataType.Date,     TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// The only reader of DEFAULTWIDTH_AMOUNTTEXT; it combines Bold with AlignRight.
			a.Add("BookBalanceValue",			DEFAULTWIDTH_AMOUNTTEXT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Bold | TableColumnDisplayStyle.AlignRight,			AcctTypes.All);
			a.Add("AvailableValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("AvailableFunds",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("OverdraftLimit",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,													AcctTypes.None);
			// The three interest-rate columns are typed Currency.
			a.Add("CreditInterestRate",			DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,									AcctTypes.None);
			a.Add("DebitInterestRate",			DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,									AcctTypes.None);
			a.Add("OverdraftInterestRate",			DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,								AcctTypes.None);

			// Stored under the name for ViewID.Accts.
			__AddTableInfo(ViewID.Accts, a);




			// ACCOUNTS FX RATE ===============================

			a = new TableInfo("CurrencyCode", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor above sorts this table by CurrencyCode ascending.
			a.Add("OID",						DEFAULTWIDTH_OID,  TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,														AcctTypes.None);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			// CountryIcon and CountryName are tagged AcctTypes.All here, unlike the country
			// columns in other tables.
			a.Add("CountryIcon",				40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.All);
			a.Add("CountryName",		DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Plain,														AcctTypes.All);
			// Matches the sort-column name passed to this table's constructor.
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,  TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// CurrencyName stretches.
			a.Add("CurrencyName",		DEFAULTWIDTH_CURRENCYNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			a.Add("ExchangeQuoteDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			// ExchangeQuoteRate is typed Currency and right-aligned.
			a.Add("ExchangeQuoteRate",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,												AcctTypes.All);
			a.Add("CurrencySymbol",		DEFAULTWIDTH_CURRENCYSYMBOL,  TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);

			// Stored under the name for ViewID.ExchangeRates.
			__AddTableInfo(ViewID.ExchangeRates, a);




			// CATEGORIES ==================================

			a = new TableInfo(null, TableSortOrder.Ascending, TableScrollPosition.Top);
			// This table is given no sort column, and sorting is inhibited at table level as well
			// as on CategoryTree.
			a.InhibitSorting = true;

			// Combines Stretch with InhibitSorting.
			a.Add("CategoryTree",	DEFAULTWIDTH_CATEGORYTREE,	TableColumnDataType.Text,	TableColumnDisplayStyle.Stretch | TableColumnDisplayStyle.InhibitSorting,													AcctTypes.All);
			a.Add("CategoryDescription",	DEFAULTWIDTH_CATEGORYDESCRIPTION,	TableColumnDataType.Text,	TableColumnDisplayStyle.Plain,													AcctTypes.All);
			// CategoryBucket is centred and tagged AcctTypes.All.
			a.Add("CategoryBucket",			DEFAULTWIDTH_CATEGORYBUCKET,	TableColumnDataType.Text,	TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// The only column of this table tagged AcctTypes.None outside the VAT switch.
			a.Add("CategoryRules",		DEFAULTWIDTH_CATEGORYRULES,	TableColumnDataType.Text,		TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("BudgetPeriod",			DEFAULTWIDTH_CATEGORYPERIOD,	TableColumnDataType.Text,	TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// A right-aligned Currency column.
			a.Add("BudgetAmount",			DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,		TableColumnDisplayStyle.AlignRight,													AcctTypes.All);

			// With ModelOEM.NoVAT set, this table ends at BudgetAmount.
			if (!ModelOEM.NoVAT)
				{
				a.Add("VatPercent",			DEFAULTWIDTH_PERCENT,	TableColumnDataType.Text,		TableColumnDisplayStyle.AlignRight,													AcctTypes.None);
				}

			// Stored under the name for ViewID.Categories.
			__AddTableInfo(ViewID.Categories, a);




			// TOTALS ==========================

			a = new TableInfo(null, TableSortOrder.Ascending, TableScrollPosition.Top);
			// Like Categories, this table has no sort column and sorting is inhibited at table
			// level.
			a.InhibitSorting = true;

			// Set up like the categories table's first column.
			a.Add("CategoryTree",	DEFAULTWIDTH_CATEGORYTREE,	TableColumnDataType.Text,	TableColumnDisplayStyle.Stretch | TableColumnDisplayStyle.InhibitSorting,													AcctTypes.All);
			a.Add("TotalsDate",				DEFAULTWIDTH_DATE,	TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// TotalsCount is centred and typed Integer.
			a.Add("TotalsCount",			DEFAULTWIDTH_COUNT,	TableColumnDataType.Integer,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("TotalsAmount",			DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			// TotalsPercent and BudgetPercent are typed Text and right-aligned.
			a.Add("TotalsPercent",			DEFAULTWIDTH_PERCENT,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			a.Add("BudgetAmount",			DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			a.Add("BudgetPercent",			DEFAULTWIDTH_PERCENT,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignRight,														AcctTypes.All);
			// The last column of this table, sort-inhibited and sized with DEFAULTWIDTH_ICON.
			a.Add("BudgetRating",			DEFAULTWIDTH_ICON,	TableColumnDataType.Icon,		TableColumnDisplayStyle.AlignCenter | TableColumnDisplayStyle.InhibitSorting,											AcctTypes.All);

			// Stored under the name for ViewID.Totals.
			__AddTableInfo(ViewID.Totals, a);




			// PAYCHECKS ===========================

			a = new TableInfo("ScheduledDate", TableSortOrder.Descending, TableScrollPosition.Top);

			// The constructor above sorts this table by ScheduledDate descending, while the
			// standing-order table sorts ascending.
			a.Add("Icon",						40,	TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			// Reads DEFAULTWIDTH_OID.
			a.Add("OID",						DEFAULTWIDTH_OID,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor.
			a.Add("ScheduledDate",				DEFAULTWIDTH_DATE,  TableColumnDataType.Date,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("OwnrAcct",				160,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctIBAN",			DEFAULTWIDTH_IBAN,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OwnrAcctName",			DEFAULTWIDTH_ACCTNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("ListText",		DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,													AcctTypes.None);
			// OrderTypeText combines Bold with Stretch and is tagged AcctTypes.All.
			a.Add("OrderTypeText",		DEFAULTWIDTH_PAYCHECKTITLE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Bold | TableColumnDisplayStyle.Stretch,								AcctTypes.All);
			a.Add("PaymtSchemeAbbr",		DEFAULTWIDTH_PAYMTSCHEMEABBR,	TableColumnDataType.Text,     TableColumnDisplayStyle.AlignCenter,											AcctTypes.None);
			a.Add("OrderID",					DEFAULTWIDTH_ORDERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderText",			DEFAULTWIDTH_PAYCHECKTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			// OrderTitle passes the literal 160.
			a.Add("OrderTitle",			160,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// OrderCount is typed Integer.
			a.Add("OrderCount",					DEFAULTWIDTH_COUNT,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OrderBatchReference",	DEFAULTWIDTH_PAYCHECKTITLE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The originator group and the first-signer group below share the same widths: text,
			// partner ID, user ID, name, timestamp.
			a.Add("Originator",				DEFAULTWIDTH_PAYCHECKTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("OriginatorPartnerID",		DEFAULTWIDTH_HBCIUSERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OriginatorUserID",			DEFAULTWIDTH_EBICSUSERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("OriginatorName",				DEFAULTWIDTH_PAYEEPAYERNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// OriginatorTimestamp is typed Timestamp with DEFAULTWIDTH_DATE.
			a.Add("OriginatorTimestamp",				DEFAULTWIDTH_DATE,	TableColumnDataType.Timestamp,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// NumSigRequired and NumSigDone are typed Integer.
			a.Add("NumSigRequired",					DEFAULTWIDTH_COUNT,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("NumSigDone",					DEFAULTWIDTH_COUNT,	TableColumnDataType.Integer,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The first-signer group; its columns are all tagged AcctTypes.None.
			a.Add("FirstSigner",			DEFAULTWIDTH_PAYCHECKTEXT,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FirstSignerPartnerID",		DEFAULTWIDTH_HBCIUSERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FirstSignerUserID",			DEFAULTWIDTH_EBICSUSERID,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FirstSignerName",			DEFAULTWIDTH_PAYEEPAYERNAME,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("FirstSignerTimestamp",				DEFAULTWIDTH_DATE,	TableColumnDataType.Timestamp,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerName",		DEFAULTWIDTH_PAYEEPAYERNAME,	 TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerBankCode",		DEFAULTWIDTH_BANKCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("PayeePayerAcctNo",			DEFAULTWIDTH_ACCTNO,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Purpose is Plain here rather than Stretch.
			a.Add("Purpose",			DEFAULTWIDTH_PURPOSE,	TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE,	TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.None);
			a.Add("CreditAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			a.Add("DebitAmount",				DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.Plain,															AcctTypes.None);
			// Value is tagged AcctTypes.All.
			a.Add("Value",						DEFAULTWIDTH_AMOUNT,	TableColumnDataType.Currency,   TableColumnDisplayStyle.AlignRight,														AcctTypes.All);

			// Stored under the name for ViewID.PayChecks.
			__AddTableInfo(ViewID.PayChecks, a);




			// CONTACTS ==========================

			a = new TableInfo("ContactName", TableSortOrder.Ascending, TableScrollPosition.Top);

			// The constructor above sorts this table by ContactName ascending.
			a.Add("Icon",						DEFAULTWIDTH_ICON, TableColumnDataType.Icon,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			// Reads DEFAULTWIDTH_OID.
			a.Add("OID",						DEFAULTWIDTH_OID, TableColumnDataType.Integer,   	 TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("CountryCode",		DEFAULTWIDTH_COUNTRYCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.None);
			a.Add("CountryIcon",				40,  TableColumnDataType.Icon,     TableColumnDisplayStyle.AlignCenter,															AcctTypes.None);
			a.Add("CountryName",		DEFAULTWIDTH_COUNTRYNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// Matches the sort-column name passed to this table's constructor. It stretches.
			a.Add("ContactName",		DEFAULTWIDTH_CONTACTNAME,  TableColumnDataType.Text,     TableColumnDisplayStyle.Stretch,													AcctTypes.All);
			// BankingBankCode is tagged AcctTypes.All.
			a.Add("BankingBankCode",	DEFAULTWIDTH_BANKCODE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,															AcctTypes.All);

			// With ModelOEM.NoEBICS set, BankingHostID is left out, and the columns after it sit
			// one place earlier.
			if (!ModelOEM.NoEBICS)
				{
				a.Add("BankingHostID",		DEFAULTWIDTH_BANKINGHOSTID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
				}

			// BankingUserID, BankingCustomerID, BankingProtocol and BankingProtocolVersion are
			// tagged AcctTypes.All.
			a.Add("BankingUserID",		DEFAULTWIDTH_BANKINGUSERID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("BankingCustomerID",		DEFAULTWIDTH_BANKINGCUSTOMERID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.All);
			a.Add("BankingProtocol",	DEFAULTWIDTH_BANKINGPROTOCOL,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,													AcctTypes.All);
			a.Add("BankingProtocolVersion",			DEFAULTWIDTH_BANKINGPROTOCOLVERSION,  TableColumnDataType.Text,       TableColumnDisplayStyle.AlignCenter,												AcctTypes.All);
			// BankingUrl, BankingTanProcedure and BankingSecMediaID are tagged AcctTypes.None.
			a.Add("BankingUrl",			DEFAULTWIDTH_BANKINGURL,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			a.Add("BankingTanProcedure",		DEFAULTWIDTH_BANKINGTANPROCEDURE,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,													AcctTypes.None);
			a.Add("BankingSecMediaID",		DEFAULTWIDTH_BANKINGSECMEDIAID,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,														AcctTypes.None);
			// The only column typed TableColumnDataType.Guid.
			a.Add("BankingContactGuid",		DEFAULTWIDTH_GUID,  TableColumnDataType.Guid,       TableColumnDisplayStyle.Plain,														AcctTypes.None);

			// Stored under the name for ViewID.Contacts. The two blocks that follow register
			// layouts without going through __AddTableInfo.
			__AddTableInfo(ViewID.Contacts, a);
			{
			// ACCOUNT PAYCHECK SPLITS ========================

			// Create the TableInfo
			TableInfo t = new TableInfo(null, TableSortOrder.Ascending, TableScrollPosition.Top);

			// Define the table contents
			t.Add("Index",					DEFAULTWIDTH_INDEX,  TableColumnDataType.Integer,       TableColumnDisplayStyle.AlignRight,																			AcctTypes.All);
			// This block and the next each declare a local named t inside braces. The braces give
			// each declaration its own scope, which C# needs for the name to be reused. This
			// layout is stored under TABLEINFO_ACCTPAYCHECKSPLIT with no sort column, and every
			// column is tagged AcctTypes.All.
			t.Add("VopIcon",				40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,																			AcctTypes.All);
			// PayeePayerName and VopCorrectedPayeeName both stretch.
			t.Add("PayeePayerName",		    DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,																		AcctTypes.All);
			t.Add("VopCorrectedPayeeName",	DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,																		AcctTypes.All);
			// PayeePayerAcctNo is sized with DEFAULTWIDTH_IBAN here, unlike elsewhere.
			t.Add("PayeePayerAcctNo",		DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,																				AcctTypes.All);
			// CurrencyAndAmount is typed Currency and right-aligned.
			t.Add("CurrencyAndAmount",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,                   TableColumnDisplayStyle.AlignRight,																	AcctTypes.All);

			// Add to the dictionary
			g_vTableInfos.Add(TABLEINFO_ACCTPAYCHECKSPLIT, t);
			}
			{
			// VOP RESULT ========================================

			// Create the TableInfo
			TableInfo t = new TableInfo(null, TableSortOrder.Ascending, TableScrollPosition.Top);

			// Define the table contents
			t.Add("Index",					DEFAULTWIDTH_INDEX,  TableColumnDataType.Integer,       TableColumnDisplayStyle.AlignRight,																			AcctTypes.All);
			// Built the same way as the split table above and stored under
			// TABLEINFO_PAYMTVOPRESULT.
			t.Add("VopIcon",				40,  TableColumnDataType.Icon,      TableColumnDisplayStyle.AlignCenter,																			AcctTypes.All);
			// VopPayeeNameOrReference takes the place of PayeePayerName from the split table.
			t.Add("VopPayeeNameOrReference",		    DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,																		AcctTypes.All);
			t.Add("VopCorrectedPayeeName",	DEFAULTWIDTH_PAYEEPAYERNAME,  TableColumnDataType.Text,       TableColumnDisplayStyle.Stretch,																		AcctTypes.All);
			// IBAN takes the place of PayeePayerAcctNo from the split table, at the same width.
			t.Add("IBAN",		DEFAULTWIDTH_IBAN,  TableColumnDataType.Text,       TableColumnDisplayStyle.Plain,																				AcctTypes.All);
			// The last column of the last layout; the constructor ends after this registration.
			t.Add("CurrencyAndAmount",		DEFAULTWIDTH_AMOUNT,  TableColumnDataType.Currency,                   TableColumnDisplayStyle.AlignRight,																	AcctTypes.All);

			// Add to the dictionary
			g_vTableInfos.Add(TABLEINFO_PAYMTVOPRESULT, t);
			}


			// ALL DONE ================================
			}




		// STATIC METHODS ==========

		public static string[] GetAllTableNames()
			{
			// Return all the keys
			return g_vTableInfos.Keys.ToArray();
			}

		/// <summary>
		/// Converts the ViewID through ViewName.GetViewName, as __AddTableInfo did, so every ViewID
		/// registered above resolves. A ViewID whose name was never registered falls through to the
		/// string overload's not-found result.
		/// </summary>
		public static TableInfo GetTableInfo(ViewID nViewID)
			{
			// Call the string-keyed accessor
			return GetTableInfo(ViewName.GetViewName(nViewID));
			}

		/// <summary>
		/// Takes either a view name or one of the two public TABLEINFO constants.
		/// </summary>
		public static TableInfo GetTableInfo(string sKey)
			{
			// Look up the key specified
			TableInfo t;
			// A missing key leaves t at its default instead of throwing, so callers must check the
			// result. A null key makes TryGetValue throw ArgumentNullException.
			g_vTableInfos.TryGetValue(sKey, out t);

			// Return it (or NULL)
			return t;
			}

		}
	}
