using System;

using Galvira.Crypto;

namespace Galvira.Scraper
{
  /// <summary>
  /// valnoRia document data
  /// </summary>
  /// <remarks>
  /// Classes of this kind are used to store results from ScraperValnoRia operations
  /// </remarks>
  class ScraperValnoRiaDocument
  {
    #region Properties

    public DateTime CreateDate { get; set; }

    public String Subject { get; set; }

    public String AdditionalText { get; set; }

    public String FileName { get; set; }

    public String DownloadLink { get; set; }

    /// <summary>
    /// The ID is the creation time to the minute followed by the SHA-1 hex of the file name;
    /// without a file name it is only the timestamp.
    /// </summary>
    public String FileID
    {
      get
      {
        String sFileName = null;
        if (FileName != null)
        {
          CrySHA1 sha1 = new CrySHA1();
          sFileName = CryUtil.HexFromByteArray(sha1.Hash(System.Text.Encoding.UTF8.GetBytes(FileName)));
        }

        // The format sorts by time, for example 202401311530 for 15:30 on 31 January 2024.
        return CreateDate.ToString("yyyyMMddHHmm") + sFileName;
      }
    }

    #endregion
  }
}
