/*
 * Defines a file format that imports model data from a file or exports it to one: statement
 * entries, payments, payees, payers, categories, invoices, portfolio items and transactions, and
 * attached files. Import entry points read the whole file into a byte array, wrap it in a
 * TextReader through _CreateReader and pass it to a protected virtual On... hook, which fills a
 * buffer list. Only when that parse succeeds is the buffer merged into the model, and the merge's
 * new, skipped and failed counts replace the parse result. Export entry points need WriteEncoding,
 * overwrite the target file through a StreamWriter, call the matching On... hook and close the
 * writer in finally. The base hooks all return Failure, so a subclass supports exactly the
 * operations whose hooks it overrides, and exceptions come back as an ImportExportResult instead
 * of being thrown.
 */
using System;
using System.IO;
using Galvira.AppBase;
using Galvira.Json;
using Galvira.Swift;
using Galvira.Sepa;
using System.Text;
using System.Collections.Generic;
using Galvira.Csv;
using Encoding = System.Text.Encoding;

namespace Galvira.FinModel
{
	/// <summary>
	/// Format fuer importierbare/exportierbare Daten.
	/// </summary>
	public abstract class ImportExport {

		/// <summary>
		/// MIME type strings that can be assigned to MimeType; MIMETYPE_ANY is the wildcard that
		/// matches any type.
		/// </summary>
		public const string
			MIMETYPE_CSV = "text/csv",
			MIMETYPE_TSV = "text/tab-separated-values",
			MIMETYPE_TXT = "text/plain",
			MIMETYPE_XML = "application/xml",
			MIMETYPE_BIN = "application/octet-stream",
			MIMETYPE_PDF = "application/pdf",
			MIMETYPE_JSON = "application/json",
			MIMETYPE_ANY = "*/*";

		// ((( Supports )))

		public static string GetTitle(ImportExportSupports nSupports) {
			// Import and export variants of the same kind share one localized title, and
			// ExportAccts and ImportFile have only one side each; any value without a case leaves
			// sTitle null, so callers get null.
			string sTitle = null;
			switch (nSupports) {
				case ImportExportSupports.ImportStmt:
				case ImportExportSupports.ExportStmt:
					sTitle = Txt.Get("ImportExport_Stmt");
					break;

				case ImportExportSupports.ImportPaymts:
				case ImportExportSupports.ExportPaymts:
					sTitle = Txt.Get("ImportExport_Paymts");
					break;

				case ImportExportSupports.ExportAccts:
					sTitle = Txt.Get("ImportExport_Accts");
					break;

				case ImportExportSupports.ImportPayees:
				case ImportExportSupports.ExportPayees:
					sTitle = Txt.Get("ImportExport_Payees");
					break;

				case ImportExportSupports.ImportCategories:
				case ImportExportSupports.ExportCategories:
					sTitle = Txt.Get("ImportExport_Categories");
					break;

				case ImportExportSupports.ImportFile:
					sTitle = Txt.Get("ImportExport_File");
					break;

				case ImportExportSupports.ImportPortfItems:
				case ImportExportSupports.ExportPortfItems:
					sTitle = Txt.Get("ImportExport_PortfItems");
					break;

				case ImportExportSupports.ImportPayers:
				case ImportExportSupports.ExportPayers:
					sTitle = Txt.Get("ImportExport_Payers");
					break;

				case ImportExportSupports.ImportInvoices:
				case ImportExportSupports.ExportInvoices:
					sTitle = Txt.Get("ImportExport_Invoices");
					break;

				case ImportExportSupports.ImportPortfTxns:
				case ImportExportSupports.ExportPortfTxns:
					sTitle = Txt.Get("ImportExport_PortfTxns");
					break;
			}
			return sTitle;
		}

		public static ViewID GetViewID(ImportExportSupports nSupports) {
			// Uses the same pairing as GetTitle, mapping each kind to the view that shows that
			// data; values without a case return ViewID.None.
			ViewID nViewID = ViewID.None;

			switch (nSupports) {
				case ImportExportSupports.ImportStmt:
				case ImportExportSupports.ExportStmt:
					nViewID = ViewID.Acct;
					break;

				case ImportExportSupports.ImportPaymts:
				case ImportExportSupports.ExportPaymts:
					nViewID = ViewID.Payments;
					break;

				case ImportExportSupports.ExportAccts:
					nViewID = ViewID.Accts;
					break;

				case ImportExportSupports.ImportPayees:
				case ImportExportSupports.ExportPayees:
					nViewID = ViewID.Payees;
					break;

				case ImportExportSupports.ImportCategories:
				case ImportExportSupports.ExportCategories:
					nViewID = ViewID.Categories;
					break;

				case ImportExportSupports.ImportFile:
					nViewID = ViewID.Files;
					break;

				case ImportExportSupports.ImportPortfItems:
				case ImportExportSupports.ExportPortfItems:
					nViewID = ViewID.Portfolio;
					break;
				case ImportExportSupports.ImportPayers:
				case ImportExportSupports.ExportPayers:
				nViewID = ViewID.Payers;
					break;

				case ImportExportSupports.ImportInvoices:
				case ImportExportSupports.ExportInvoices:
				nViewID = ViewID.Invoices;
						break;

				case ImportExportSupports.ImportPortfTxns:
				case ImportExportSupports.ExportPortfTxns:
					nViewID = ViewID.PortfolioTransactions;
					break;
			}
			return nViewID;
		}

		/// <summary>
		/// Read and written only through Supports; nothing else in this class consults it, and
		/// Import takes the kind as an argument instead.
		/// </summary>
		ImportExportSupports m_nSupports;
		/// <summary>
		/// These strings feed FileDialogFilter, GetAllowedFileTypes and ToString; FilterWildcards
		/// may stay null when the single suffix is enough.
		/// </summary>
		string m_sFilterIdentifier, m_sFilterName, m_sFilterSuffix, m_sFilterWildcards, m_sMimeType;
		/// <summary>
		/// A null read encoding means detect it from the data in _CreateReader; a null write
		/// encoding makes every export entry point throw InvalidOperationException.
		/// </summary>
		Encoding m_aReadEncoding, m_aWriteEncoding;


		public ImportExportSupports Supports {
			get { return m_nSupports; }
			set { m_nSupports = value; }
		}


		// *** File Dialog ***


		public string FileDialogFilter {
			get {
				// Builds a dialog filter in the display|pattern form. With FilterName "CSV",
				// FilterSuffix "csv" and no wildcards the result is "CSV (*.csv)|*.csv"; with
				// FilterWildcards "*.csv;*.txt" it becomes "CSV (*.csv;*.txt)|*.csv;*.txt", so any
				// non-null wildcards replace the suffix form.
				return m_sFilterWildcards==null ? m_sFilterName + " (*." + m_sFilterSuffix + ")|*." + m_sFilterSuffix : m_sFilterName + " (" + m_sFilterWildcards + ")|" + m_sFilterWildcards;
			}
		}

		/// <summary>
		/// Identifier für import-options. z.B. .json
		/// </summary>
		public string FilterIdentifier
		{
			get { return m_sFilterIdentifier; }
			set { m_sFilterIdentifier = value; }
		}

		/// <summary>
		/// Angezeigter Name der Option unter Dateityp.
		/// </summary>
		public string FilterName {
			get { return m_sFilterName; }
			set { m_sFilterName = value; }
		}

		public string FilterSuffix {
			get { return m_sFilterSuffix; }
			set { m_sFilterSuffix = value; }
		}

		public string FilterWildcards {
			get { return m_sFilterWildcards; }
			set { m_sFilterWildcards = value; }
		}

		public string MimeType {
			get { return m_sMimeType; }
			set { m_sMimeType = value; }
		}

		public string[] GetAllowedFileTypes()
		{
			// Returns bare endings without "*.", the suffix always first. Example: suffix "csv"
			// and wildcards "*.csv;*.txt" turn into "csv;txt" after the replace, split into "csv"
			// and "txt", and the duplicate "csv" is dropped, giving ["csv", "txt"].
			List<string> endings = new List<string>();
			endings.Add(FilterSuffix);
			if (string.IsNullOrEmpty(FilterWildcards))
			{
				return endings.ToArray();
			}
			// RemoveEmptyEntries drops the empty pieces left by a trailing or doubled ';'.
			foreach (var ending in FilterWildcards.Replace("*.", string.Empty).Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!endings.Contains(ending))
				{
					endings.Add(ending);
				}
			}
			return endings.ToArray();
		}

		/// <summary>
		/// Liefert die Dateiencoding (UTF-8, ISO-8859-1, ...) zum <b>Lesen</b> der Daten.
		/// Falls auf <i>null</i> gesetzt, wird die Encoding automatisch ermittelt.
		/// </summary>
		public Encoding ReadEncoding {
			get { return m_aReadEncoding; }
			set { m_aReadEncoding = value; }
		}

		/// <summary>
		/// Liefert die Dateiencoding (UTF-8, ISO-8859-1, ...) zum <b>Schreiben</b> der Daten.
		/// </summary>
		public Encoding WriteEncoding {
			get { return m_aWriteEncoding; }
			set { m_aWriteEncoding = value; }
		}


		/// <summary>
		/// Dispatches one import kind to its entry point. Kinds that need an account check the
		/// relevant sub-collection first and report BadAcct when the account or that part is null;
		/// export kinds and unknown values fall to default and return null, so callers must allow a
		/// null result.
		/// </summary>
		public ImportExportResult Import(ImportExportSupports nWhat, string sFilePath, Model aModel, Acct aAcct) {
			ImportExportResult aResult;
			try {
				switch (nWhat) {
					case ImportExportSupports.ImportStmt:
						aResult = aAcct?.Stmt!=null ? ImportStmt(sFilePath, aAcct) : ImportExportResult.BadAcct;
						break;
					case ImportExportSupports.ImportPayees: {
						// Payees imported through this dispatcher are restricted to
						// PayeeTypes.Payee; other payee types in the file end up counted as
						// skipped.
						var nTypes = PayeeTypes.Payee;
						aResult = ImportPayees(sFilePath, aModel.Payees, nTypes);
						break;
					}
					case ImportExportSupports.ImportPayers: {
						aResult = ImportPayers(sFilePath, aModel);
						break;
					}
					case ImportExportSupports.ImportCategories:
						aResult = ImportCategories(sFilePath, aModel.Categories);
						break;
					case ImportExportSupports.ImportPaymts:
						aResult = aAcct?.Paymts!=null ? ImportPaymts(sFilePath, aAcct) : ImportExportResult.BadAcct;
						break;
					case ImportExportSupports.ImportPortfItems:
						aResult = aAcct?.Portf != null ? ImportPortfItems(sFilePath, aAcct) : ImportExportResult.BadAcct;
						break;
					case ImportExportSupports.ImportFile:
						// Attached files go through ImportPDF, which hands the path itself, not
						// the file bytes, to OnImportPDF.
						aResult = aAcct?.Files != null ? ImportPDF(sFilePath, aAcct) : ImportExportResult.BadAcct;
						break;
					case ImportExportSupports.ImportInvoices:
						aResult = ImportInvoices(sFilePath, aModel.Invoices);
						break;
					case ImportExportSupports.ImportPortfTxns:
						aResult = aAcct?.Portf != null ? ImportPortfTxns(sFilePath, aAcct) : ImportExportResult.BadAcct;
						break;
					default:
						aResult = null;
						break;
				} // switch
			} catch (Exception e) {
				// The entry points below catch their own exceptions, so this mainly catches null
				// access such as a null aModel.
				App.Singleton.Logging.Exception(e, "Import");
				aResult = new ImportExportResult(e);
			}
			return aResult;
		}


		// *** Stmt Entries ***


		public ImportExportResult ImportStmt(string sFilename, Acct aAcct) {
			// Checked again here because ImportStmt is public and can be called without going
			// through Import.
			if (aAcct.Stmt==null) {
				return ImportExportResult.BadAcct;
			}

			ImportExportResult aResult;
			// Parsed entries are buffered here and only handed to the statement after the whole
			// parse has succeeded, so a failing file adds nothing.
			List<AcctStmtEntry> vStmtDownloadedEntries = new List<AcctStmtEntry>();
			SwiftBalance aStmtBalance = null;
			int nNewItems = 0, nSkippedItems = 0, nFailedItems = 0;

			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				aResult = InternalImportStmt(vbData, 0, vbData.Length, aAcct, vStmtDownloadedEntries, out aStmtBalance);
				// Skipped and failed counts from the parser are kept so the merge below can add to
				// them.
				nSkippedItems = aResult.ItemsSkipped;
				nFailedItems = aResult.ItemsFailed;
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportStmt(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			}

			// On a parse failure or exception the result is returned unchanged and the buffer is
			// discarded.
			if (aResult.IsSuccess) {
				var nCount = vStmtDownloadedEntries.Count;
				// ImportDownloadNew returns how many entries were actually added; the rest count
				// as skipped. Example: 10 parsed entries, 2 skipped by the parser and 7 added give
				// 2 + (10 - 7) = 5 skipped.
				nNewItems = aAcct.Stmt.ImportDownloadNew(vStmtDownloadedEntries, aStmtBalance, false);
				nSkippedItems += nCount - nNewItems;
				aResult = new ImportExportResult(null, nNewItems, nSkippedItems, nFailedItems);
			}

			return aResult;
		}

		public ImportExportResult ExportStmt(string sFilename, Acct aAcct, SwiftBalance aOpeningBalance, IList<AcctStmtEntry> vStmtEntries) {
			StreamWriter aWriter = null;

			// Thrown before the try, so this exception reaches the caller instead of being logged
			// and wrapped, and no file is created.
			if (m_aWriteEncoding==null) {
				throw new InvalidOperationException();
			}

			// Checked before the writer is opened so that a bad account leaves any existing file
			// untouched.
			if (aAcct.Stmt==null) {
				return ImportExportResult.BadAcct;
			}

			try {
				// Append is false, so an existing file is overwritten from the start.
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				// The return value leaves only after finally has closed the writer, so the file is
				// flushed by the time the caller sees the result.
				return OnExportStmt(aWriter, aAcct, aOpeningBalance, vStmtEntries);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ExportStmt(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				// The writer is null when the StreamWriter constructor itself threw, for example
				// on a bad path.
				if (aWriter!=null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}


		// *** Paymts ***


		public ImportExportResult ImportPaymts(string sFilename, Acct aAcct) {
			ImportExportResult aResult;
			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				// Duplicates are always skipped when importing from a file; the byte-array
				// overload lets the caller choose.
				aResult = ImportPaymts(vbData, true, aAcct);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportPaymts(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			}
			return aResult;
		}

		/// <summary>
		/// Parses in-memory data and merges it into the account's payments, so it also serves data
		/// that never came from a file.
		/// </summary>
		public ImportExportResult ImportPaymts(byte[] vbData, bool fSkipDuplicates, Acct aAcct) {
			if (aAcct.Paymts==null) {
				return ImportExportResult.BadAcct;
			}

			// Download in vPaymts puffern, um es selektiv einspielen zu können auf Grund von Skip-Duplicates-Flag.
			List<AcctPaymt> vPaymts = new List<AcctPaymt>();
			ImportExportResult aResult = InternalImportPaymts(vbData, 0, vbData.Length, aAcct, vPaymts);

			if (aResult.IsSuccess) {
				// Returns only the payments actually added; with fSkipDuplicates, payments already
				// present are left out of this array.
				AcctPaymt[] avNewPaymts = aAcct.Paymts.ImportPaymts(vPaymts, fSkipDuplicates);
				// With ModelOEM.NoBatch set, each newly added payment has its initiator name,
				// batch booking flag and PmtInfId reset; otherwise the new payments are passed to
				// BatchOrders.MakeBatches. Payments that were skipped are left as they are.
				if (ModelOEM.NoBatch) {
					ModelObjectList.ForEach(avNewPaymts, delegate(ModelObject aModelObject) {
						var aPaymt = (AcctPaymt) aModelObject;
						aPaymt.InitiatorName = null;
						aPaymt.BatchBooking = SepaTriState.Default;
						aPaymt.PmtInfId = null;
					});
				} else {
					// Paymts wurden importiert, sofern sie neu sind.
					// Optional die Sammlaufträge anpassen.
					BatchOrders.MakeBatches(avNewPaymts, true);
				}
				int nNewPaymts = avNewPaymts.Length;
				// Example: 5 parsed payments with 3 added give 2 skipped. The new result replaces
				// the parse result, so the reported failed count is always 0 here.
				int nSkippedPaymts = vPaymts.Count - nNewPaymts;
				aResult = new ImportExportResult(null, nNewPaymts, nSkippedPaymts, 0);
			}

			return aResult;
		}


		public ImportExportResult ExportPaymts(string sFilename, IList<AcctPaymt> vPaymts) {
			StreamWriter aWriter = null;
			
			// Same contract as ExportStmt: a missing write encoding throws before the try, so it
			// is not logged or wrapped.
			if (m_aWriteEncoding==null) {
				throw new InvalidOperationException();
			}
			
			try {
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportPaymts(aWriter, vPaymts);
			} catch( Exception e ) {
				App.Singleton.Logging.Exception(e, "ExportPaymts(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				if (aWriter!=null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}


		// *** Accts ***


		public virtual ImportExportResult ExportAccts(string sFilename, Acct[] vAccts) {
			// Default for formats that cannot export accounts; a subclass overrides this directly
			// because there is no On... hook for accounts.
			return ImportExportResult.Failure;
		}


		// *** Payees ***


		public ImportExportResult ImportPayees(string sFilename, Payees aPayees, PayeeTypes nTypes) {
			// Parsen
			List<Payee> vPayees = new List<Payee>();
			// Parsing fills vPayees against the payees' own model, so parsed payees can refer to
			// that model before any of them is inserted.
			ImportExportResult aResult;
			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				aResult = InternalImportPayees(vbData, 0, vbData.Length, aPayees.Model, vPayees);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportPayees(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			}

			// Einspielen
			if (aResult.IsSuccess) {
				int nNewItems = 0, nSkippedItems = 0;
				// BeginUpdate and EndUpdate bracket the whole batch of inserts on the payee
				// collection.
				aPayees.BeginUpdate();
				foreach (var aPayee in vPayees) {
					// Types are flags; a payee whose type shares no bit with nTypes is counted as
					// skipped, not failed.
					if ((aPayee.PayeeType & nTypes)!=0) {
						// InternalImportPayee returns false when it does not add the payee, which
						// is counted as skipped.
						if (aPayees.InternalImportPayee(aPayee)) {
							nNewItems += 1;
						} else {
							nSkippedItems += 1;
						}
					} else {
						nSkippedItems += 1;
					}
				}
				aPayees.EndUpdate();
				// Failed is always 0 here; parser-level counts are replaced by the merge counts.
				aResult = new ImportExportResult(null, nNewItems, nSkippedItems, 0);
			}

			return aResult;
		}


		public ImportExportResult ExportPayees(string sFilename, IEnumerable<Payee> vPayees) {
			StreamWriter aWriter = null;

			if (m_aWriteEncoding==null) {
				throw new InvalidOperationException();
			}

			try {
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportPayees(aWriter, vPayees);
			} catch( Exception e ) {
				App.Singleton.Logging.Exception(e, "ExportPayees(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				if (aWriter!=null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}

		// *** Payers ***
		public ImportExportResult ImportPayers(string sFilename, Model aModel)
		{
			// The payees are fetched too because both collections are kept in update mode during
			// the merge.
			Payers aModelPayers = aModel.Payers;
			Payees aModelPayees = aModel.Payees;
			// Parsen
			List<Payer> vPayers = new List<Payer>();
			ImportExportResult aResult;
			try
			{
				byte[] vbData = File.ReadAllBytes(sFilename);
				aResult = InternalImportPayers(vbData, 0, vbData.Length, aModelPayers.Model, vPayers);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "ImportPayers(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			}

			// Einspielen
			if (aResult.IsSuccess)
			{
				// Payers are opened inside payees and closed in reverse order, so both collections
				// finish updating only after the whole batch is in.
				aModelPayees.BeginUpdate();
				aModelPayers.BeginUpdate();
				int nNewItems = 0, nSkippedItems = 0;
				foreach (var aPayer in vPayers)
				{
					// Unlike payees, payers get no type filter; each one that InternalImportPayer
					// does not add counts as skipped.
					if (aModelPayers.InternalImportPayer(aPayer))
					{
						nNewItems += 1;
					}
					else
					{
						nSkippedItems += 1;
					}
				}
				aModelPayers.EndUpdate();
				aModelPayees.EndUpdate();
				aResult = new ImportExportResult(null, nNewItems, nSkippedItems, 0);
			}

			return aResult;
		}


		public ImportExportResult ExportPayers(string sFilename, IEnumerable<Payer> vPayers)
		{
			StreamWriter aWriter = null;

			// Same write-encoding contract as the other exports: this throws directly to the
			// caller.
			if (m_aWriteEncoding == null)
			{
				throw new InvalidOperationException();
			}

			try
			{
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportPayers(aWriter, vPayers);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "ExportPayers(" + sFilename + ")");
				return new ImportExportResult(e);
			}
			finally
			{
				if (aWriter != null)
				{
					aWriter.Close();
					aWriter = null;
				}
			}
		}

		// *** Categories ***


		public virtual ImportExportResult ImportCategories(string sFilename, Categories aCategories) {
			// Categories have no On... hooks; a format that supports them overrides these two
			// methods directly.
			return ImportExportResult.Failure;
		}

		public virtual ImportExportResult ExportCategories(string sFilename, Categories aCategories) {
			return ImportExportResult.Failure;
		}


		// *** Files ***


		public ImportExportResult ImportPDF(string sFilename, Acct aAcct) {
			// Only wraps the hook so that an exception becomes a logged failure result; no bytes
			// are read here.
			try {
				return OnImportPDF(sFilename, aAcct);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportPDF(" + sFilename + ")");
				return new ImportExportResult(e);
			}
		}

		/// <summary>
		/// Default for formats that cannot export attached files.
		/// </summary>
		public virtual ImportExportResult ExportFiles(string sFilename, IList<AcctFile> vFiles) {
			return ImportExportResult.Failure;
		}


		// *** Portfolio ***


		public virtual ImportExportResult ImportPortfItems(string sFilename, Acct aAcct) {
			// Virtual, so a format may replace the whole import; the base version reads the file,
			// parses via OnImportPortfItems and merges.
			if (aAcct.Portf==null) {
				return ImportExportResult.BadAcct;
			}

			TextReader aReader = null;
			AcctPortfItem[] vPortfItems = null;
			ImportExportResult aResult;

			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				aReader = _CreateReader(vbData, 0, vbData.Length);
				// The hook returns items through an out array instead of filling a list, and sets
				// it to null on failure.
				aResult = OnImportPortfItems(aReader, aAcct, out vPortfItems);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportPortfItems(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			} finally {
				// The reader is closed before merging; the parsed items are already in memory.
				if (aReader!=null) {
					aReader.Close();
					aReader = null;
				}
			}

			// Merges with state Local. The parse result is returned unchanged, so its counts come
			// from the hook, not from ImportDownload.
			if (aResult.IsSuccess && vPortfItems!=null) {
				aAcct.Portf.ImportDownload(vPortfItems, AcctPortfItemState.Local);
			}
			
			return aResult;
		}


		public virtual ImportExportResult ExportPortfItems(string sFilename, Acct aAcct, IEnumerable<AcctPortfItem> vPortfItems) {
			StreamWriter aWriter = null;

			// Same write-encoding contract as the other exports.
			if (m_aWriteEncoding==null) {
				throw new InvalidOperationException();
			}

			try {
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportPortfItems(aWriter, aAcct, vPortfItems);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ExportPortfItems(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				if (aWriter!=null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}


		// *** Portfolio Txns ***


		public virtual ImportExportResult ImportPortfTxns(string sFilename, Acct aAcct) {
			if (aAcct.Portf==null) {
				return ImportExportResult.BadAcct;
			}

			TextReader aReader = null;
			AcctPortfTxn[] vPortfTxns = null;
			ImportExportResult aResult;

			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				aReader = _CreateReader(vbData, 0, vbData.Length);
				// Same pattern as ImportPortfItems, but the merged transactions also determine the
				// reported counts.
				aResult = OnImportPortfTxns(aReader, aAcct, out vPortfTxns);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportPortfTxns(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			} finally {
				if (aReader != null) {
					aReader.Close();
					aReader = null;
				}
			}

			if (aResult.IsSuccess && vPortfTxns != null) {
				// ImportDownload returns the number of transactions actually added. Example: 12
				// parsed and 9 added give a result of 9 new and 3 skipped.
				int nNewItems = aAcct.PortfTxns.ImportDownload(vPortfTxns, false);
				aResult = new ImportExportResult(null, nNewItems, vPortfTxns.Length - nNewItems, 0);
			}
		
			return aResult;
		}


		/// <summary>
		/// The date range is passed through to the hook unchanged; this method does not filter
		/// vPortfTxns by it.
		/// </summary>
		public virtual ImportExportResult ExportPortfTxns(string sFilename, Acct aAcct, DateTime tFromDate, DateTime tToDate, IEnumerable<AcctPortfTxn> vPortfTxns) {
			StreamWriter aWriter = null;

			if (m_aWriteEncoding==null) {
				throw new InvalidOperationException();
			}

			try {
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportPortfTxns(aWriter, aAcct, tFromDate, tToDate, vPortfTxns);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ExportPortfTxns(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				if (aWriter != null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}

		public ImportExportResult ImportInvoices(string sFilename, Invoices aModelInvoices) {
			// Parsen
			List<Invoice> vInvoices = new List<Invoice>();
			ImportExportResult aResult;
			try {
				byte[] vbData = File.ReadAllBytes(sFilename);
				aResult = InternalImportInvoices(vbData, 0, vbData.Length, aModelInvoices.Model, vInvoices);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ImportInvoices(" + sFilename + ")");
				aResult = new ImportExportResult(e);
			}

			// Einspielen
			if (aResult.IsSuccess) {
				// Invalid invoices count as failed, rejected ones as skipped, and added ones as
				// new.
				int nNewItems = 0, nSkippedItems = 0, nInvalidItems = 0;
				aModelInvoices.BeginUpdate();
				foreach (var aInvoice in vInvoices) {
					// Validity is checked before Import, so invalid invoices never reach the
					// collection. Example: 6 parsed with 1 invalid, 4 added and 1 rejected give 4
					// new, 1 skipped and 1 failed.
					if (!aInvoice.IsValid) {
						nInvalidItems += 1;
					} else if (aModelInvoices.Import(aInvoice)) {
						nNewItems += 1;
					} else {
						nSkippedItems += 1;
					}
				}
				aModelInvoices.EndUpdate();
				aResult = new ImportExportResult(null, nNewItems, nSkippedItems, nInvalidItems);
			}

			return aResult;
		}

		public ImportExportResult ExportInvoices(string sFilename, IEnumerable<Invoice> vInvoices) {
			StreamWriter aWriter = null;

			// Same write-encoding contract as the other exports.
			if (m_aWriteEncoding == null) {
				throw new InvalidOperationException();
			}

			try {
				aWriter = new StreamWriter(sFilename, false, m_aWriteEncoding);
				return OnExportInvoices(aWriter, vInvoices);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "ExportInvoices(" + sFilename + ")");
				return new ImportExportResult(e);
			} finally {
				if (aWriter != null) {
					aWriter.Close();
					aWriter = null;
				}
			}
		}

		// *** Virtual ***


		internal virtual ImportExportResult InternalImportStmt(byte[] vbData, int nOffset, int nLength, Acct aAcct, List<AcctStmtEntry> vStmtEntries, out SwiftBalance aStmtBalance) {
			// nOffset and nLength let the parse run on a slice of a larger buffer. Parse
			// exceptions are caught here, so the outer catch in ImportStmt only sees errors such
			// as a failing file read.
			TextReader aReader = null;
			try {
				aReader = _CreateReader(vbData, nOffset, nLength);
				return OnImportStmt(aReader, aAcct, vStmtEntries, out aStmtBalance);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "InternalImportStmt");
				// An out parameter must be assigned on every path, so the balance is cleared
				// before returning the failure.
				aStmtBalance = null;
				return new ImportExportResult(e);
			} finally {
				if (aReader!=null) {
					aReader.Close();
					aReader = null;
				}
			}
		}

		/// <summary>
		/// The only parse step of the byte-array ImportPaymts; being virtual, a subclass can
		/// replace how the bytes become payments.
		/// </summary>
		internal virtual ImportExportResult InternalImportPaymts(byte[] vbData, int nOffset, int nLength, Acct aAcct, IList<AcctPaymt> vPaymts) {
			TextReader aReader = null;
			try {
				aReader = _CreateReader(vbData, nOffset, nLength);
				return OnImportPaymts(aReader, aAcct, vPaymts);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "InternalImportPaymts");
				return new ImportExportResult(e);
			} finally {
				if (aReader!=null) {
					aReader.Close();
					aReader = null;
				}
			}
		}

		/// <summary>
		/// Not virtual: formats change payee parsing only through OnImportPayees.
		/// </summary>
		internal ImportExportResult InternalImportPayees(byte[] vbData, int nOffset, int nLength, Model aModel, List<Payee> vPayees) {
			TextReader aReader = null;
			try {
				aReader = _CreateReader(vbData, nOffset, nLength);
				return OnImportPayees(aReader, aModel, vPayees);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "InternalImportPayees");
				return new ImportExportResult(e);
			} finally {
				if (aReader != null) {
					aReader.Close();
					aReader = null;
				}
			}
		}

		/// <summary>
		/// Same reader, hook and close pattern as InternalImportPayees, for payers.
		/// </summary>
		internal ImportExportResult InternalImportPayers(byte[] vbData, int nOffset, int nLength, Model aModel, List<Payer> vPayers)
		{
			TextReader aReader = null;
			try
			{
				aReader = _CreateReader(vbData, nOffset, nLength);
				return OnImportPayers(aReader, aModel, vPayers);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "InternalImportPayers");
				return new ImportExportResult(e);
			}
			finally
			{
				if (aReader != null)
				{
					aReader.Close();
					aReader = null;
				}
			}
		}

		/// <summary>
		/// Same pattern for invoices; validity is judged later, in ImportInvoices.
		/// </summary>
		internal ImportExportResult InternalImportInvoices(byte[] vbData, int nOffset, int nLength, Model aModel, List<Invoice> vInvoices) {
			TextReader aReader = null;
			try {
				aReader = _CreateReader(vbData, nOffset, nLength);
				return OnImportInvoices(aReader, aModel, vInvoices);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "InternalImportInvoices");
				return new ImportExportResult(e);
			} finally {
				if (aReader != null) {
					aReader.Close();
					aReader = null;
				}
			}
		}

		/// <summary>
		/// Each base hook reports Failure, and a subclass overrides the pairs its format supports.
		/// Out parameters are set to null so that callers skip merging.
		/// </summary>
		protected virtual ImportExportResult OnImportStmt(TextReader aReader, Acct aAcct, List<AcctStmtEntry> vStmtEntries, out SwiftBalance aStmtBalance) {
			aStmtBalance = null;
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList<AcctStmtEntry> vStmtEntries) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportPaymts(TextReader aReader, Acct aAcct, IList<AcctPaymt> vPaymts) {
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportPaymts(TextWriter aWriter, IList<AcctPaymt> vPaymts) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportPayees(TextReader aReader, Model aModel, ICollection<Payee> vPayees) {
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportPayees(TextWriter aWriter, IEnumerable<Payee> vPayees) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportPayers(TextReader aReader, Model aModel, ICollection<Payer> vPayers)
		{
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportPayers(TextWriter aWriter, IEnumerable<Payer> vPayers)
		{
			return ImportExportResult.Failure;
		}

		/// <summary>
		/// Receives the file path, so an override reads the file itself.
		/// </summary>
		protected virtual ImportExportResult OnImportPDF(string sFilename, Acct aAcct) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportPortfItems(TextReader aReader, Acct aAcct, out AcctPortfItem[] vPortfItems) {
			vPortfItems = null;
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportPortfItems(TextWriter aWriter, Acct aAcct, IEnumerable<AcctPortfItem> vPortfItems) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportPortfTxns(TextReader aReader, Acct aAcct, out AcctPortfTxn[] vPortfTxns) {
			vPortfTxns = null;
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportPortfTxns(TextWriter aWriter, Acct aAcct, DateTime tFromDate, DateTime tToDate, IEnumerable<AcctPortfTxn> vPortfTxns) {
			return ImportExportResult.Failure;
		}

		protected virtual ImportExportResult OnImportInvoices(TextReader aReader, Model aModel, ICollection<Invoice> vInvoices) {
			return ImportExportResult.Failure;
		}
		protected virtual ImportExportResult OnExportInvoices(TextWriter aWriter, IEnumerable<Invoice> vInvoices) {
			return ImportExportResult.Failure;
		}


		// *** Overrides ***


		public override string ToString() {
			// The filter name doubles as the text shown wherever the format object is converted to
			// a string.
			return m_sFilterName;
		}


		// *** Private ***


		private TextReader _CreateReader(byte[] vbData, int nOffset, int nLength) {
			// An explicit ReadEncoding wins; otherwise CsvUtil.DetectEncoding inspects the same
			// slice of bytes.
			Encoding aEncoding = m_aReadEncoding;
			if (aEncoding==null) {
				aEncoding = CsvUtil.DetectEncoding(vbData, nOffset, nLength);
			}
			// The stream is read-only over the given slice. StreamReader(Stream, Encoding) still
			// honours a byte order mark at the start, which then takes precedence over aEncoding,
			// and closing the reader also closes the MemoryStream.
			return new StreamReader(new MemoryStream(vbData, nOffset, nLength, false), aEncoding);
		}

	}

}
