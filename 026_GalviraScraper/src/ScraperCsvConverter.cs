using System;
using System.IO;
using System.Text;
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Sepa;
namespace Galvira.Scraper {
	/// <summary>
	/// ScraperCsvConverter
	/// </summary>
	public abstract class ScraperCsvConverter
		: IScraperCsvConverter
	{

		/// <summary>
		/// Initializes the `ScraperCsvConverter`.
		/// </summary>
		static ScraperCsvConverter() {
			// Code pages such as 1252 are not available on .NET Standard until this provider is
			// registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// Creates a new instance of a ScraperCsvConverter.
		/// </summary>
		/// <param name="sName">Name of the CSV converter.</param>
		/// <param name="sFileNameSuffix">Suffix for the input file of the CSV converter.</param>
		/// <param name="aEncoding">
		/// Encoding to use for the input file of the converter. If left `null`,
		/// the CSV converter will attempt to autodetect the encoding.
		/// </param>
		protected ScraperCsvConverter(
			string				sName,
			string				sFileNameSuffix,
			Encoding			aEncoding = null)
		{
			m_sName = sName;
			m_sFileNameSuffix = sFileNameSuffix;
			m_aEncoding = aEncoding;
		}

		/// <summary>
		/// Gets the display name of the document format of this CSV converter.
		/// </summary>
		public string Name
		{
			get { return m_sName; }
		}

		/// <summary>
		/// Gets the suffix that should be appended to the base file name for the given input format.
		/// </summary>
		public string FileNameSuffix
		{
			get { return m_sFileNameSuffix; }
		}

		/// <summary>
		/// Gets the Encoding of the CSV data.
		/// </summary>
		/// <param name="vbCsvData">Bytes containing the CSV.</param>
		public Encoding GetEncoding(
			byte[]		vbCsvData
		)
		{
			if (vbCsvData == null) {
				throw new ArgumentNullException();
			}
			return GetEncoding(vbCsvData, 0, vbCsvData.Length);
		}

		/// <summary>
		/// Gets the Encoding of the CSV data.
		/// </summary>
		/// <param name="vbCsvData">Bytes containing the CSV.</param>
		/// <param name="nOffset">Offset into the byte array where the CSV is located.</param>
		/// <param name="nLength">Length in bytes of the CSV data to be parsed.</param>
		public Encoding GetEncoding(
			byte[]		vbCsvData,
			Int32		nOffset,
			Int32		nLength
		)
		{
			if (m_aEncoding != null) {
				return m_aEncoding;
			}
			return DetectEncoding(vbCsvData, nOffset, nLength);
		}

		/// <summary>
		/// Converts CSV data into Sepa.
		/// </summary>
		/// <param name="aStmt">Newly created `SepaStatement` converted from CSV data.</param>
		/// <param name="vbCsvData">Bytes containing the CSV.</param>
		/// <param name="nOffset">Offset into the byte array where the CSV is located.</param>
		/// <param name="nLength">Length in bytes of the CSV data to be parsed.</param>
		/// <returns>`ScraperResult` with success, or an error code if failed.</returns>
		public ScraperResult Convert(
			out SepaStatement	aStmt,
			byte[]				vbCsvData,
			Int32				nOffset,
			Int32				nLength
		)
		{
			if (vbCsvData == null) {
				throw new ArgumentNullException();
			}
			// Offset and length must lie inside the array; the sum is checked against the array's
			// length.
			if (nOffset < 0 || nLength < 0 || (nOffset+nLength) > vbCsvData.Length) {
				throw new ArgumentException();
			}
			// Clears state from an earlier conversion, as one instance may convert several
			// statements.
			ResetCsv();

			ScraperResult aResult = ScraperResult.Failure;

			aStmt = new SepaStatement("Rpt");

			try {
				CsvFile aCsvFile = CreateCsv();

				// determine the encoding before converting the array of bytes into a memorystream

				Encoding aEncoding = GetEncoding(vbCsvData, nOffset, nLength);

				MemoryStream oStm = new MemoryStream(vbCsvData, nOffset, nLength, false);
				aCsvFile.Open(oStm, aEncoding);

				aResult = ReadCsvHeader(aStmt, aCsvFile);
				// Any failing row stops the loop and its result becomes the overall result, so the
				// finish step is skipped.
				while (aResult.IsSuccess) {
					CsvValues aCsv = aCsvFile.ReadLine();
					if (aCsv == null) {
						break;
					}
					// Blank rows are skipped before the converter sees them.
					if (aCsv.IsEmpty) {
						continue;
					}
					aResult = ReadCsvValues(aStmt, aCsv);
				}

				aCsvFile.Close();

				if (aResult.IsSuccess) {
					aResult = ReadCsvFinish(aStmt);
				}
			} catch (Exception ex) {
				// Any exception leaves the statement null and is returned as the result rather
				// than thrown.
				aStmt = null;
				aResult = new ScraperResult(ex);
			}
			return aResult;
		}

		/// <summary>
		/// Resets CSV data so that this converter may be used to convert an additional statement.
		/// </summary>
		protected virtual void ResetCsv()
		{
		}

		/// <summary>
		/// Detect the encoding of the given bytes of data.
		/// </summary>
		/// <param name="vbCsvData">Bytes containing the CSV.</param>
		/// <param name="nOffset">Offset into the byte array where the CSV is located.</param>
		/// <param name="nLength">Length in bytes of the CSV data to be parsed.</param>
		protected virtual Encoding DetectEncoding(
			byte[]		vbCsvData,
			Int32		nOffset,
			Int32		nLength)
		{
			// Data that is not valid UTF-8 is read as Windows-1252, which can decode any byte.
			if (!ScraperUtil.IsValidUTF8(vbCsvData, nOffset, nLength)) {
				// default to the older windows codepage
				return Encoding.GetEncoding(1252);
			} else {
				return Encoding.UTF8;
			}
		}

		/// <summary>
		/// Creates a new instance of a csv file
		/// </summary>
		protected virtual CsvFile CreateCsv()
		{
			return new CsvFile();
		}

		/// <summary>
		/// Reads the header from the csv file.
		/// </summary>
		/// <param name="aStmt">Statement being created.</param>
		/// <param name="aCsvFile">csv file to be read in.</param>
		/// <returns>`ScraperResult` with success, or an error code if failed.</returns>
		protected virtual ScraperResult ReadCsvHeader(
			SepaStatement		aStmt,
			CsvFile				aCsvFile
		)
		{
			// Without an override the first line is taken as the column header row.
			aCsvFile.ReadHeader();
			return ScraperResult.Success;
		}

		/// <summary>
		/// Reads the Csv values from the file.
		/// </summary>
		/// <param name="aStmt">Statement to be used when creating new entries.</param>
		/// <param name="aCsv">Csv data</param>
		/// <returns>`ScraperResult` with success, or an error code if failed.</returns>
		protected abstract ScraperResult ReadCsvValues(
			SepaStatement		aStmt,
			CsvValues			aCsv
		);

		/// <summary>
		/// Finish up reading the Csv file.
		/// </summary>
		/// <param name="aStmt">Statement</param>
		/// <returns>`ScraperResult` with success, or an error code if failed.</returns>
		protected virtual ScraperResult ReadCsvFinish(
			SepaStatement		aStmt
		)
		{
			return ScraperResult.Success;
		}

		private string			m_sName;
		private string			m_sFileNameSuffix;
		private Encoding		m_aEncoding;
	}
}
