/*
 * Builds a SepaBankInfos set for country "CH" from a fixed-width text table with one record per
 * line. The file and stream overloads open the data, decode it as ISO-8859-1, and pass it to the
 * TextReader overload, which does the parsing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvira.Sepa
{
  public static class SepaSwissBankInfos
  {
    /// <summary>
    /// Schweizer Bankenstamm als Tabelle im ISO-8859-1 Format laden.
    /// </summary>
    public static SepaBankInfos LoadBankenstammTableFile(string sFileName)
    {
      using (Stream aStream = File.OpenRead(sFileName))
      {
        return LoadBankenstammTable(aStream);
      }
    }

    /// <summary>
    /// Schweizer Bankenstamm als Tabelle im ISO-8859-1 Format laden.
    /// </summary>
    public static SepaBankInfos LoadBankenstammTable(Stream aStream)
    {
      using (StreamReader aReader = new StreamReader(aStream, Encoding.GetEncoding("iso-8859-1")))
        return LoadBankenstammTable(aReader);
    }

    /// <summary>
    /// Schweizer Bankenstamm als Tabelle im ISO-8859-1 Format laden.
    /// </summary>
    public static SepaBankInfos LoadBankenstammTable(TextReader aReader)
    {
      List<SepaBankInfo> vBankInfos = new List<SepaBankInfo>();

      while (true)
      {
        string sRecord = aReader.ReadLine();
        if (sRecord == null)
          break;

        // Fields are cut at fixed offsets, so a line shorter than 11 characters throws here, and a
        // kept record needs at least 298 characters because the BIC slice ends there. Only lines
        // with "0000" at offset 7 and a blank two-character field at offset 270 become entries.
        if (sRecord.Substring(7, 4) == "0000")
        {
          if (string.IsNullOrEmpty(sRecord.Substring(270, 2).Trim()))
          {
            string sBankNo = sRecord.Substring(2, 5).Trim();
            string sBIC = sRecord.Substring(284, 14).Trim();
            string sBankName = sRecord.Substring(54, 60).Trim();

            SepaBankInfo aBankInfo = new SepaBankInfo("CH", sBankNo, new SepaBIC(sBIC), sBankName);
            // The first two characters are stored under ATTRNAME_BANKGROUP, so callers can read
            // them back by that name.
            aBankInfo.SetAttribute(ATTRNAME_BANKGROUP, sRecord.Substring(0, 2));
            vBankInfos.Add(aBankInfo);
          }
        }
      }
      return new SepaBankInfos("CH", vBankInfos);
    }

    public const string ATTRNAME_BANKGROUP = "BankGroup";
  }
}
