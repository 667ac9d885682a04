using System.IO;
using System.Text;
using System.Collections.Generic;

using Galvira.Csv;

namespace Galvira.Sepa;

/// <summary>
/// Minimal SEPA bank information database.
/// </summary>
public class SepaBankInfos : IEnumerable<SepaBankInfo>
{
    public const string CSVHEADER_COUNTRYCODE = "CountryCode";
    public const string CSVHEADER_BANKCODE = "BankCode";
    public const string CSVHEADER_BIC = "BIC";
    public const string CSVHEADER_BANKNAME = "BankName";

    #region Data

    private string m_sCountryCode;

    private SepaIBANSpec? m_aIBANSpec;

    //NOTE:
    // A lot of the CSV input files are unsorted. Hence we always sort on
    // construction.

    private List<SepaBankInfo> m_vBankInfos;

    #endregion

    #region Construction

    /// <summary>
    /// The list of bank infos will be sorted.
    /// </summary>
    public SepaBankInfos(string sCountryCode, List<SepaBankInfo> vBankInfos)
    {
        if (sCountryCode == null || vBankInfos == null) {
            throw new System.ArgumentNullException();
        }

        m_sCountryCode = sCountryCode;
        // Kept nullable: there may be no IBAN spec for the country.
        m_aIBANSpec = SepaIBANSpec.Find(sCountryCode);

        m_vBankInfos = vBankInfos;
        // The caller's list is kept and sorted in place, not copied. Later changes made to it by
        // the caller can break the order that FindBankInfo relies on.
        m_vBankInfos.Sort();
    } // SepaBankInfos

    #endregion

    #region Properties

    public int Count {
        get {
            return m_vBankInfos.Count;
        }
    } // Count

    public string CountryCode {
        get {
            return m_sCountryCode;
        }
    } // CountryCode

    public SepaIBANSpec? IBANSpec {
        get {
            return m_aIBANSpec;
        }
    } // IBANSpec

    #endregion

    #region Methods

    /// <summary>
    /// Find bank info ("BankCode" = "CC + BankCode").
    /// Returns null if not found.
    /// </summary>
    public SepaBankInfo? FindBankInfo(string sBankCode)
    {
        if (sBankCode == null) {
            throw new System.ArgumentNullException();
        }
        if (sBankCode.Length == 0) {
            throw new System.ArgumentException();
        }

        // The key carries this database's country code. An entry whose country was taken from a
        // BIC of a different country sorts elsewhere and is not found.
        var tKeyBankInfo =
            new SepaBankInfo(m_sCountryCode, sBankCode, SepaBIC.NullBIC, null);

        // This relies on the list being sorted by CompareTo. With duplicate country and bank
        // codes, any one of the matches may be returned.
        int i = m_vBankInfos.BinarySearch(tKeyBankInfo);
        if (i < 0) {
            return null;
        }

        return m_vBankInfos[i];
    } // FindBankInfo

    /// <summary>
    /// Find BIC by bank code.
    /// </summary>
    public SepaBIC DetermineBIC(string sBankCode)
    {
        var aBankInfo = FindBankInfo(sBankCode);
        if (aBankInfo == null) {
            // An unknown bank code yields NullBIC rather than null. A null or empty code throws
            // from FindBankInfo.
            return SepaBIC.NullBIC;
        }
        return aBankInfo.BIC;
    } // DetermineBIC

    /// <summary>
    /// Find bank name by bank code.
    /// </summary>
    public string? DetermineBankName(string sBankCode)
    {
        var aBankInfo = FindBankInfo(sBankCode);
        return aBankInfo?.BankName;
    } // DetermineBankName

    #endregion

    #region Static Methods

    /// <summary>
    /// Load bank info database from BLZ-compatible CSV format file.
    /// </summary>
    public static SepaBankInfos LoadBankInfosCsvFile(string sCountryCode, string sFileName)
    {
        using var aStream = File.OpenRead(sFileName);
        return LoadBankInfosCsv(sCountryCode, aStream);
    } // LoadBankInfosCsvFile

    /// <summary>
    /// Load bank info database from CSV-formatted data on a stream.
    /// </summary>
    public static SepaBankInfos LoadBankInfosCsv(string sCountryCode, Stream aStream)
    {
        // Disposing the StreamReader also closes the caller's stream.
        using var aReader = new StreamReader(aStream, Encoding.UTF8);
        return LoadBankInfosCsv(sCountryCode, aReader);
    } // LoadBankInfosCsv

    /// <summary>
    /// Load bank info database from CSV-formatted data from a reader.
    /// </summary>
    /// <param name="sCountryCode">Must be a 2-letter country code (ISO 3166).</param>
    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="System.IO.InvalidDataException"></exception>
    public static SepaBankInfos LoadBankInfosCsv(string sCountryCode, TextReader aReader)
    {
        if (sCountryCode == null) {
            throw new System.ArgumentNullException();
        }

        // The CSV file should have the first row(!) = the header row with these names:
        //  CSVHEADER_BANKCODE, CSVHEADER_BIC, CSVHEADER_BANKNAME,
        // Any other columns are stored as bank info attributes.
        var aCSVFile = new CsvFile(';', '"');
        aCSVFile.Open(aReader);
        aCSVFile.ReadHeader();

        var sAttributes = new List<string>(aCSVFile.GetColumnNames());
        // Removing the three required columns leaves only attribute columns, and a missing one
        // rejects the file. A CountryCode column is not removed, so it is kept as an attribute.
        if (sAttributes.Remove(CSVHEADER_BANKCODE) == false ||
            sAttributes.Remove(CSVHEADER_BIC) == false ||
            sAttributes.Remove(CSVHEADER_BANKNAME) == false) {

            throw new System.IO.InvalidDataException("Bad CSV file!");
        }

        var vBankInfos = new List<SepaBankInfo>();
        while (true) {
            var aValues = aCSVFile.ReadLine();
            if (aValues == null) {
                break;
            }

            string sBankCode = aValues[CSVHEADER_BANKCODE];
            string? sBankName = aValues[CSVHEADER_BANKNAME];
            var tBIC = new SepaBIC(aValues[CSVHEADER_BIC]);

            // Rows without a bank code or a bank name are skipped silently rather than rejected.
            if (string.IsNullOrEmpty(sBankCode)) {
                continue;
            }
            if (string.IsNullOrEmpty(sBankName)) {
                continue;
            }

            // Leading '!' marks are stripped, for example "!!Bank" becomes "Bank".
            sBankName = sBankName.TrimStart('!');

            var aBankInfo = new SepaBankInfo(
                tBIC.CountryCode ?? sCountryCode, sBankCode, tBIC, sBankName);

            foreach (string sAttrName in sAttributes) {
                string? sAttrValue = aValues[sAttrName];
                // Empty cells are not stored, so GetAttribute returns null for them.
                if (string.IsNullOrEmpty(sAttrValue) == false) {
                    aBankInfo.SetAttribute(sAttrName, sAttrValue);
                }
            }
            vBankInfos.Add(aBankInfo);
        }

        return new SepaBankInfos(sCountryCode, vBankInfos);
    } // LoadBankInfosCsv

    #endregion

    #region IEnumerable

    IEnumerator<SepaBankInfo> IEnumerable<SepaBankInfo>.GetEnumerator()
    {
        return m_vBankInfos.GetEnumerator();
    } // IEnumerable<SepaBankInfo>.GetEnumerator

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return m_vBankInfos.GetEnumerator();
    } // IEnumerable.GetEnumerator

    #endregion
} // class SepaBankInfos
