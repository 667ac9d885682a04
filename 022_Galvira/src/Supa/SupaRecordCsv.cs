using System;
using Galvira.Csv;

namespace Galvira.Supa
{
   /// <summary>
   /// The Supa Record class for Comma Separated Value (CSV) data files.
   /// </summary>
   /// 
   public class SupaRecordCsv : SupaRecord
   {
      #region Constructors

      /// <summary>
      /// Constructor.
      /// </summary>
      /// 
      public SupaRecordCsv(CsvValues csv)
      {
         // The record wraps the passed row and does not copy it, so every Set call writes straight
         // into the caller's CsvValues.
         m_csv = csv;
      }

      #endregion

      #region Data Fields

      private CsvValues m_csv;

      public CsvValues Values { get { return m_csv; } }

      #endregion

      #region Methods

      /// <summary>
      /// Write the header for the account CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WriteAcctHeader(CsvFile aCsvFile)
      {
         // The row is sized from the _NumValues sentinel and filled by enum index, so column order
         // is the order of CsvAcctIndex and not the order of these lines. Adding a column means
         // adding an enum member before _NumValues and a name here; a member with no name here
         // gives a blank heading.
         CsvValues aValues = aCsvFile.CreateValues((int)CsvAcctIndex._NumValues);

         aValues[(int)CsvAcctIndex.Id]             = "Id";
         aValues[(int)CsvAcctIndex.AcctCtry]       = "AcctCtry";
         aValues[(int)CsvAcctIndex.AcctIBAN]       = "AcctIBAN";
         aValues[(int)CsvAcctIndex.AcctNo]         = "AcctNo";
         aValues[(int)CsvAcctIndex.AcctBIC]        = "AcctBIC";
         aValues[(int)CsvAcctIndex.AcctBankCode]   = "AcctBankCode";
         aValues[(int)CsvAcctIndex.AcctCcy]        = "AcctCcy";
         aValues[(int)CsvAcctIndex.AcctNm]         = "AcctNm";
         aValues[(int)CsvAcctIndex.AcctTpCd]       = "AcctTpCd";
         aValues[(int)CsvAcctIndex.OwnrNm]         = "OwnrNm";
         aValues[(int)CsvAcctIndex.LastBookgId]    = "LastBookgId";
         aValues[(int)CsvAcctIndex.LastBookgDt]    = "LastBookgDt";
         aValues[(int)CsvAcctIndex.LastDwnldDt]    = "LastDwnldDt";
         aValues[(int)CsvAcctIndex.BalAmt]         = "BalAmt";
         aValues[(int)CsvAcctIndex.BalCdtDbtInd]   = "BalCdtDbtInd";
         aValues[(int)CsvAcctIndex.BalDt]          = "BalDt";
         aValues[(int)CsvAcctIndex.CurBalAmt]      = "CurBalAmt";
         aValues[(int)CsvAcctIndex.CurBalCdtDbtInd]= "CurBalCdtDbtInd";
         aValues[(int)CsvAcctIndex.CurBalDt]       = "CurBalDt";
         aValues[(int)CsvAcctIndex.AvlAmt]         = "AvlAmt";
         aValues[(int)CsvAcctIndex.CdtLineAmt]     = "CdtLineAmt";

         // The heading names must match the names that GetValue and SetValue look up on data rows,
         // because cells are addressed by name.
         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the statement CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WriteStmtHeader(CsvFile aCsvFile)
      {
         // The statement and invoice headers are built by appending, so the column order is
         // exactly the order of the AddValue calls below. Reordering them changes the file layout.
         CsvValues aValues = aCsvFile.CreateValues();

         aValues.AddValue("Id");
         aValues.AddValue("AcctId");
         aValues.AddValue("OwnrAcctCcy");
         aValues.AddValue("OwnrAcctIBAN");
         aValues.AddValue("OwnrAcctNo");
         aValues.AddValue("OwnrAcctBIC");
         aValues.AddValue("OwnrAcctBankCode");
         aValues.AddValue("BookgDt");
         aValues.AddValue("ValDt");
         aValues.AddValue("TxDt");
         aValues.AddValue("Amt");
         aValues.AddValue("AmtCcy");
         aValues.AddValue("CdtDbtInd");
         aValues.AddValue("OwnrVrtlAcctIBAN");
         aValues.AddValue("EndToEndId");
         aValues.AddValue("PmtInfId");
         aValues.AddValue("MndtId");
         aValues.AddValue("CdtrId");
         aValues.AddValue("RmtInf");
         aValues.AddValue("PurpCd");
         aValues.AddValue("BookgTxt");
         aValues.AddValue("PrimaNotaNo");
         aValues.AddValue("BankRef");
         aValues.AddValue("BkTxCd");
         aValues.AddValue("RmtdNm");
         aValues.AddValue("RmtdUltmtNm");
         aValues.AddValue("RmtdAcctCtry");
         aValues.AddValue("RmtdAcctIBAN");
         aValues.AddValue("RmtdAcctNo");
         aValues.AddValue("RmtdAcctBIC");
         aValues.AddValue("RmtdAcctBankCode");
         aValues.AddValue("BookgSts");
         aValues.AddValue("BtchBookg");
         aValues.AddValue("BtchId");
         aValues.AddValue("BtchTp");
         aValues.AddValue("GVC");
         aValues.AddValue("GVCExtension");
         aValues.AddValue("Category");
         aValues.AddValue("CategoryDt");
         aValues.AddValue("Notes");
         aValues.AddValue("ReadStatus");
         aValues.AddValue("Flag");
         aValues.AddValue("VatAmt");
         aValues.AddValue("InstdAmt");
         aValues.AddValue("InstdAmtCcy");
         aValues.AddValue("TtlChrgsAndTaxAmt");
         aValues.AddValue("TtlChrgsAndTaxAmtCcy");

         // Trim is called only after every heading has been appended.
         aValues.Trim();

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the payment CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WritePaymtHeader(CsvFile aCsvFile)
      {
         // Payment files use the shared payment heading set, sized exactly to the payment layout.
         CsvValues aValues = _CreatePaymtHeader(aCsvFile, (int)CsvPaymtIndex._NumValues);

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the standing order CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WriteStoHeader(CsvFile aCsvFile)
      {
         // The row is sized for the standing order layout, which is the payment layout plus the
         // schedule columns. The shared helper fills the payment part, and the two lines below
         // fill the extra tail.
         CsvValues aValues = _CreatePaymtHeader(aCsvFile, (int)CsvStoIndex._NumValues);

         // These indexes start right after the last payment index, so they never overwrite a
         // payment heading.
         aValues[(int)CsvStoIndex.ScheduleDt]       = "ScheduleDt";
         aValues[(int)CsvStoIndex.ScheduleMonths]   = "ScheduleMonths";

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the payee CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WritePayeeHeader(CsvFile aCsvFile)
      {
         // Column order follows CsvPayeeIndex, and the row width comes from its _NumValues
         // sentinel.
         CsvValues aValues = aCsvFile.CreateValues((int)CsvPayeeIndex._NumValues);

         aValues[(int)CsvPayeeIndex.Id]                  = "Id";
         aValues[(int)CsvPayeeIndex.RmtdNm]              = "RmtdNm";
         aValues[(int)CsvPayeeIndex.RmtdNmMemo]          = "RmtdNmMemo";
         aValues[(int)CsvPayeeIndex.RmtdAdrLine1]        = "RmtdAdrLine1";
         aValues[(int)CsvPayeeIndex.RmtdAdrLine2]        = "RmtdAdrLine2";
         aValues[(int)CsvPayeeIndex.RmtdAcctCtry]        = "RmtdAcctCtry";
         aValues[(int)CsvPayeeIndex.RmtdAcctIBAN]        = "RmtdAcctIBAN";
         aValues[(int)CsvPayeeIndex.RmtdAcctNo]          = "RmtdAcctNo";
         aValues[(int)CsvPayeeIndex.RmtdAcctBIC]         = "RmtdAcctBIC";
         aValues[(int)CsvPayeeIndex.RmtdAcctBankCode]    = "RmtdAcctBankCode";
         aValues[(int)CsvPayeeIndex.RmtdAcctBankName]    = "RmtdAcctBankName";
         aValues[(int)CsvPayeeIndex.RmtdAcctBankAdrLine1]= "RmtdAcctBankAdrLine1";
         aValues[(int)CsvPayeeIndex.RmtdAcctBankAdrLine2]= "RmtdAcctBankAdrLine2";
         aValues[(int)CsvPayeeIndex.RmtInf]              = "RmtInf";
         aValues[(int)CsvPayeeIndex.Category]            = "Category";

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the payer CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WritePayerHeader(CsvFile aCsvFile)
      {
         // Column order follows CsvPayerIndex. This layout has no RmtdAcctNo or RmtdAcctBankCode
         // columns, unlike the payee layout.
         CsvValues aValues = aCsvFile.CreateValues((int)CsvPayerIndex._NumValues);

         aValues[(int)CsvPayerIndex.Id]            = "Id";
         aValues[(int)CsvPayerIndex.RmtdNm]        = "RmtdNm";
         aValues[(int)CsvPayerIndex.RmtdAdrLine1]  = "RmtdAdrLine1";
         aValues[(int)CsvPayerIndex.RmtdAdrLine2]  = "RmtdAdrLine2";
         aValues[(int)CsvPayerIndex.RmtdAcctCtry]  = "RmtdAcctCtry";
         aValues[(int)CsvPayerIndex.RmtdAcctIBAN]  = "RmtdAcctIBAN";
         aValues[(int)CsvPayerIndex.RmtdAcctBIC]   = "RmtdAcctBIC";
         aValues[(int)CsvPayerIndex.MndtId]        = "MndtId";
         aValues[(int)CsvPayerIndex.MndtDtOfSgntr] = "MndtDtOfSgntr";
         aValues[(int)CsvPayerIndex.MndtLclInstrm] = "MndtLclInstrm";
         aValues[(int)CsvPayerIndex.Category]      = "Category";
         aValues[(int)CsvPayerIndex.Notes]         = "Notes";

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the electronic statement file CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WriteFilesHeader(CsvFile aCsvFile)
      {
         // Column order follows CsvFileIndex, and the row width comes from its _NumValues
         // sentinel.
         CsvValues aValues = aCsvFile.CreateValues((int)CsvFileIndex._NumValues);

         aValues[(int)CsvFileIndex.Id]                = "Id";
         aValues[(int)CsvFileIndex.AcctId]            = "AcctId";
         aValues[(int)CsvFileIndex.OwnrAcctCcy]       = "OwnrAcctCcy";
         aValues[(int)CsvFileIndex.OwnrAcctIBAN]      = "OwnrAcctIBAN";
         aValues[(int)CsvFileIndex.OwnrAcctNo]        = "OwnrAcctNo";
         aValues[(int)CsvFileIndex.OwnrAcctBIC]       = "OwnrAcctBIC";
         aValues[(int)CsvFileIndex.OwnrAcctBankCode]  = "OwnrAcctBankCode";
         aValues[(int)CsvFileIndex.CreDt]             = "CreDt";
         aValues[(int)CsvFileIndex.FrDt]              = "FrDt";
         aValues[(int)CsvFileIndex.ToDt]              = "ToDt";
         aValues[(int)CsvFileIndex.ElctrncStmtYr]     = "ElctrncStmtYr";
         aValues[(int)CsvFileIndex.ElctrncSeqNb]      = "ElctrncSeqNb";
         aValues[(int)CsvFileIndex.ElctrncStmtId]     = "ElctrncStmtId";
         aValues[(int)CsvFileIndex.AddtlInf]          = "AddtlInf";
         aValues[(int)CsvFileIndex.Ackd]              = "Ackd";
         aValues[(int)CsvFileIndex.FileTp]            = "FileTp";
         aValues[(int)CsvFileIndex.FileTtl]           = "FileTtl";
         aValues[(int)CsvFileIndex.FileNm]            = "FileNm";

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the portfolio items CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WritePortfItemsHeader(CsvFile aCsvFile)
      {
         // Column order follows CsvPortfItemIndex, and the row width comes from its _NumValues
         // sentinel.
         CsvValues aValues = aCsvFile.CreateValues((int)CsvPortfItemIndex._NumValues);

         aValues[(int)CsvPortfItemIndex.Id]              = "Id";
         aValues[(int)CsvPortfItemIndex.AcctId]          = "AcctId";
         aValues[(int)CsvPortfItemIndex.OwnrAcctNo]      = "OwnrAcctNo";
         aValues[(int)CsvPortfItemIndex.OwnrAcctBIC]     = "OwnrAcctBIC";
         aValues[(int)CsvPortfItemIndex.OwnrAcctBankCode]= "OwnrAcctBankCode";
         aValues[(int)CsvPortfItemIndex.OwnrAcctCtry]    = "OwnrAcctCtry";
         aValues[(int)CsvPortfItemIndex.ISIN]            = "ISIN";
         aValues[(int)CsvPortfItemIndex.Desc]            = "Desc";
         aValues[(int)CsvPortfItemIndex.DnmtnCcy]        = "DnmtnCcy";
         aValues[(int)CsvPortfItemIndex.MtrtyDt]         = "MtrtyDt";
         aValues[(int)CsvPortfItemIndex.IntrstRate]      = "IntrstRate";
         aValues[(int)CsvPortfItemIndex.Qty]             = "Qty";
         aValues[(int)CsvPortfItemIndex.PricTp]          = "PricTp";
         aValues[(int)CsvPortfItemIndex.PricInvst]       = "PricInvst";
         aValues[(int)CsvPortfItemIndex.PricInvstCcy]    = "PricInvstCcy";
         aValues[(int)CsvPortfItemIndex.PricInvstDt]     = "PricInvstDt";
         aValues[(int)CsvPortfItemIndex.PricCur]         = "PricCur";
         aValues[(int)CsvPortfItemIndex.PricCurCcy]      = "PricCurCcy";
         aValues[(int)CsvPortfItemIndex.PricCurDt]       = "PricCurDt";

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Write the header for the invoice CSV file.
      /// </summary>
      /// <param name="aCsvFile">An open CSV file for writing.</param>
      /// 
      // Columns with no value will be left blank.
      // Column headings follow Galvira spec names.
      //
      public static void WriteInvoiceHeader(CsvFile aCsvFile)
      {
         CsvValues aValues = aCsvFile.CreateValues();

         aValues.AddValue("Id");
         aValues.AddValue("InvcTp");
         aValues.AddValue("InvcSts");
         aValues.AddValue("InvcNm");
         aValues.AddValue("CustNb");
         aValues.AddValue("InvcNb");
         aValues.AddValue("InvcDt");
         aValues.AddValue("Amt");
         aValues.AddValue("AmtCcy");
         aValues.AddValue("DueDt");
         aValues.AddValue("AmtPd");
         aValues.AddValue("DunningDt");
         aValues.AddValue("DunningLvl");
         aValues.AddValue("DunningChrg");
         aValues.AddValue("DunningIntrst");
         aValues.AddValue("Category");
         aValues.AddValue("Notes");

         aValues.Trim();

         aCsvFile.WriteHeader(aValues);
      }

      /// <summary>
      /// Get a value from a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <returns>The value of the element; if the element does not exist, returns null (or zero if numeric, or DateTime.MinValue if date).</returns>
      ///
      public override string GetValue(string sName)
      {
         // A null name throws, but a name with no matching column is passed on to the CsvValues
         // lookup.
         if (sName == null) { throw new ArgumentNullException(); }

         string sValue = m_csv[sName];
         // Surrounding white space is removed, so a cell holding only blanks reads back as null,
         // the same as an empty cell.
         sValue = sValue?.Trim();
         if (!string.IsNullOrEmpty(sValue)) {
            return sValue;
         }
         return null;
      }

      /// <summary>
      /// Set a value in a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <param name="sValue">The replacement value.</param>
      ///
      public override void SetValue(string sName, string sValue)
      {
         // The value is normalised the same way GetValue normalises it, so writing "  " and
         // reading it back gives null.
         if (sName == null) { throw new ArgumentNullException(); }

         sValue = sValue?.Trim();
         if (string.IsNullOrEmpty(sValue)) {
            sValue = null;
         }
         // An empty or blank value is stored as null rather than as an empty string.
         m_csv[sName] = sValue;
      }


      /// <summary>
      /// Get a decimal number from a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <returns>The value of the element as a decimal number; if the element does not exist, returns zero.</returns>
      ///
      public override decimal GetDecimal(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Parsing, and what happens on an empty or malformed cell, are left to
         // CsvValues.GetDecimalValue.
         return m_csv.GetDecimalValue(sName);
      }

      /// <summary>
      /// Set a decimal number in a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <param name="nValue">The replacement value as a decimal number.</param>
      ///
      public override void SetDecimal(string sName, decimal nValue)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Formatting of the number is left to CsvValues.SetDecimalValue.
         m_csv.SetDecimalValue(sName, nValue);
      }

      /// <summary>
      /// Get a date from a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <returns>The value of the element as a DateTime; if the element does not exist, returns DateTime.MinValue.</returns>
      ///
      public override DateTime GetDate(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Parsing, and what happens on an empty or malformed cell, are left to
         // CsvValues.GetDateValue.
         return m_csv.GetDateValue(sName);
      }

      /// <summary>
      /// Set a date in a CSV file.
      /// </summary>
      /// <param name="sName">The name of the value (an XML element name or XML attribute name, or URI parameter name).</param>
      /// <param name="tDate">The replacement value as a DateTime.</param>
      ///
      public override void SetDate(string sName, DateTime tDate)
      {
         if (sName == null) { throw new ArgumentNullException(); }

         // Formatting of the date is left to CsvValues.SetDateValue.
         m_csv.SetDateValue(sName, tDate);
      }

      //
      // Helper methods.
      // 

      private static CsvValues _CreatePaymtHeader(CsvFile aCsvFile, int nNumValues)
      {
         // The row is sized by the caller, so the standing order layout can reuse these payment
         // headings and still have room for its extra columns. nNumValues must be at least
         // CsvPaymtIndex._NumValues.
         CsvValues aValues = aCsvFile.CreateValues(nNumValues);

         aValues[(int)CsvPaymtIndex.Id]               = "Id";
         aValues[(int)CsvPaymtIndex.AcctId]           = "AcctId";
         aValues[(int)CsvPaymtIndex.SvcLvl]           = "SvcLvl";
         aValues[(int)CsvPaymtIndex.PmtMtd]           = "PmtMtd";
         aValues[(int)CsvPaymtIndex.ReqdExctnDt]      = "ReqdExctnDt";
         aValues[(int)CsvPaymtIndex.Amt]              = "Amt";
         aValues[(int)CsvPaymtIndex.AmtCcy]           = "AmtCcy";
         aValues[(int)CsvPaymtIndex.EndToEndId]       = "EndToEndId";
         aValues[(int)CsvPaymtIndex.PmtInfId]         = "PmtInfId";
         aValues[(int)CsvPaymtIndex.MndtId]           = "MndtId";
         aValues[(int)CsvPaymtIndex.MndtDtOfSgntr]    = "MndtDtOfSgntr";
         aValues[(int)CsvPaymtIndex.MndtLclInstrm]    = "MndtLclInstrm";
         aValues[(int)CsvPaymtIndex.CdtrId]           = "CdtrId";
         aValues[(int)CsvPaymtIndex.SeqTp]            = "SeqTp";
         aValues[(int)CsvPaymtIndex.LclInstrm]        = "LclInstrm";
         aValues[(int)CsvPaymtIndex.BtchBookg]        = "BtchBookg";
         aValues[(int)CsvPaymtIndex.RmtInf]           = "RmtInf";
         aValues[(int)CsvPaymtIndex.PurpCd]           = "PurpCd";
         aValues[(int)CsvPaymtIndex.CostBearer]       = "CostBearer";
         aValues[(int)CsvPaymtIndex.ChrgsAcctIBAN]    = "ChrgsAcctIBAN";
         aValues[(int)CsvPaymtIndex.ChrgsAcctCcy]     = "ChrgsAcctCcy";
         aValues[(int)CsvPaymtIndex.OwnrNm]           = "OwnrNm";
         aValues[(int)CsvPaymtIndex.OwnrAcctCtry]     = "OwnrAcctCtry";
         aValues[(int)CsvPaymtIndex.OwnrAcctIBAN]     = "OwnrAcctIBAN";
         aValues[(int)CsvPaymtIndex.OwnrAcctNo]       = "OwnrAcctNo";
         aValues[(int)CsvPaymtIndex.OwnrAcctBIC]      = "OwnrAcctBIC";
         aValues[(int)CsvPaymtIndex.OwnrAcctBankCode] = "OwnrAcctBankCode";
         aValues[(int)CsvPaymtIndex.RmtdNm]           = "RmtdNm";
         aValues[(int)CsvPaymtIndex.RmtdAdrLine1]     = "RmtdAdrLine1";
         aValues[(int)CsvPaymtIndex.RmtdAdrLine2]     = "RmtdAdrLine2";
         aValues[(int)CsvPaymtIndex.RmtdAcctCtry]     = "RmtdAcctCtry";
         aValues[(int)CsvPaymtIndex.RmtdAcctIBAN]     = "RmtdAcctIBAN";
         aValues[(int)CsvPaymtIndex.RmtdAcctNo]       = "RmtdAcctNo";
         aValues[(int)CsvPaymtIndex.RmtdAcctBIC]      = "RmtdAcctBIC";
         aValues[(int)CsvPaymtIndex.RmtdAcctBankCode] = "RmtdAcctBankCode";
         aValues[(int)CsvPaymtIndex.RmtdAcctBankName] = "RmtdAcctBankName";
         aValues[(int)CsvPaymtIndex.RmtdAcctBankAdrLine1] = "RmtdAcctBankAdrLine1";
         aValues[(int)CsvPaymtIndex.RmtdAcctBankAdrLine2] = "RmtdAcctBankAdrLine2";

         return aValues;
      }

      /// <summary>
      /// Member order is the column order. _NumValues must stay last, because it is the column
      /// count.
      /// </summary>
      private enum CsvAcctIndex : int   // Galvira CSV account detail file layout
      {
         Id = 0,
         AcctCtry,
         AcctIBAN,
         AcctNo,
         AcctBIC,
         AcctBankCode,
         AcctCcy,
         AcctNm,
         AcctTpCd,
         OwnrNm,
         LastBookgId,
         LastBookgDt,
         LastDwnldDt,
         BalAmt,
         BalCdtDbtInd,
         BalDt,
         CurBalAmt,
         CurBalCdtDbtInd,
         CurBalDt,
         AvlAmt,
         CdtLineAmt,

         /// <summary>
         /// This sentinel is the column count, and it is not itself a column.
         /// </summary>
         _NumValues,
      }

      private enum CsvFileIndex : int  // Galvira CSV electronic Statement detail file layout
      {
         Id = 0,
         AcctId,
         OwnrAcctCcy,
         OwnrAcctIBAN,
         OwnrAcctNo,
         OwnrAcctBIC,
         OwnrAcctBankCode,
         CreDt,
         FrDt,
         ToDt,
         ElctrncStmtYr,
         ElctrncSeqNb,
         ElctrncStmtId,
         AddtlInf,
         Ackd,
         FileTp,
         FileTtl,
         FileNm,

         _NumValues,
      }

      private enum CsvPayeeIndex : int  // Galvira CSV payee file layout
      {
         Id = 0,
         RmtdNm,
         RmtdNmMemo,
         RmtdAdrLine1,
         RmtdAdrLine2,
         RmtdAcctCtry,
         RmtdAcctIBAN,
         RmtdAcctNo,
         RmtdAcctBIC,
         RmtdAcctBankCode,
         RmtdAcctBankName,
         RmtdAcctBankAdrLine1,
         RmtdAcctBankAdrLine2,
         RmtInf,
         Category,

         _NumValues,
      }

      private enum CsvPayerIndex : int  // Galvira CSV payer file layout
      {
         Id = 0,
         RmtdNm,
         RmtdAdrLine1,
         RmtdAdrLine2,
         RmtdAcctCtry,
         RmtdAcctIBAN,
         RmtdAcctBIC,
         MndtId,
         MndtDtOfSgntr,
         MndtLclInstrm,
         Category,
         Notes,

         _NumValues,
      }

      /// <summary>
      /// CsvStoIndex continues from this enum's _NumValues, so adding or moving a member here also
      /// shifts the standing order schedule columns.
      /// </summary>
      private enum CsvPaymtIndex : int  // Galvira CSV payment detail file layout
      {
         Id = 0,
         AcctId,
         SvcLvl,
         PmtMtd,
         ReqdExctnDt,
         Amt,
         AmtCcy,
         EndToEndId,
         PmtInfId,
         MndtId,
         MndtDtOfSgntr,
         MndtLclInstrm,
         CdtrId,
         SeqTp,
         LclInstrm,
         BtchBookg,
         RmtInf,
         PurpCd,
         CostBearer,  // CRED, DEBT, SHAR, SLEV
         ChrgsAcctIBAN,
         ChrgsAcctCcy,

         OwnrNm,
         OwnrAcctCtry,
         OwnrAcctIBAN,
         OwnrAcctNo,
         OwnrAcctBIC,
         OwnrAcctBankCode,

         RmtdNm,
         RmtdAdrLine1,
         RmtdAdrLine2,
         RmtdAcctCtry,
         RmtdAcctIBAN,
         RmtdAcctNo,
         RmtdAcctBIC,
         RmtdAcctBankCode,
         RmtdAcctBankName,
         RmtdAcctBankAdrLine1,
         RmtdAcctBankAdrLine2,

         /// <summary>
         /// This sentinel is also the first standing order column index.
         /// </summary>
         _NumValues,
      }

      private enum CsvPortfItemIndex : int  // Galvira CSV portfolio item file layout
      {
         Id = 0,
         AcctId,
         OwnrAcctNo,
         OwnrAcctBIC,
         OwnrAcctBankCode,
         OwnrAcctCtry,     // ISO Country code

         ISIN,
         Desc,
         DnmtnCcy,
         MtrtyDt,
         IntrstRate,       // Percentage as decimal number

         Qty,              // Quantity or nominal (bonds, certs, deps) as decimal number; may be null
         PricTp,           // INVST, UNIT, CERTS, DEPOS, POINT, VALUE
         PricInvst,        // Invest price as decimal number; may be null
         PricInvstCcy,     // ISO currency code; if invest price is null, then this is null
         PricInvstDt,      // ISO date; if invest price is null, then this is null
         PricCur,          // Current price as decimal number; may be null
         PricCurCcy,       // ISO currency code; if current price is null, then this is null
         PricCurDt,        // ISO date; if current price is null, then this is null

         _NumValues,
      }

      private enum CsvStoIndex : int    // Galvira CSV standing order file layout
      {
         /// <summary>
         /// Numbering starts at the payment column count. With 39 payment columns (0 to 38),
         /// ScheduleDt is column 39 and ScheduleMonths is column 40.
         /// </summary>
         ScheduleDt = (int)CsvPaymtIndex._NumValues,   // Continue on from the payment fields
         ScheduleMonths,

         _NumValues,
      }

      #endregion
   }
}
