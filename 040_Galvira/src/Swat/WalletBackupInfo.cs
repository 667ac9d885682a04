using System;
using System.IO;
using Galvira.AppBase;
using Galvira.Biometric;

namespace Galvira.Swat
{
    /// <summary>
    /// Describes one dated backup copy of a wallet file. The wallet name and date are derived from
    /// the backup path once, at construction, and sorting compares dates only.
    /// </summary>
    public class WalletBackupInfo : IComparable
    {
        private string m_sWalletFileName;
        private string m_sBackupFilePath;
        private DateTime m_tDate;

        public WalletBackupInfo(string sBackupFilePath)
        {
            m_sBackupFilePath = sBackupFilePath;
            // A name of 15 chars or fewer, e.g. "a.bak", yields "Unknown" rather than throwing.
            m_sWalletFileName = _GetWalletFileName(sBackupFilePath);
            m_tDate = _GetBackupFileDate(sBackupFilePath);
        }

        public string WalletFileName
        { get { return m_sWalletFileName; } }

        public string BackupFilePath
        { get { return m_sBackupFilePath; } }

        public DateTime Date
        { get { return m_tDate; } }

        public bool MoveBackup(string sBackupPath, string sWalletFileName)
        {
            // The new name keeps the original backup date, so moving a backup never changes which
            // day it claims to be from.
            string sFileName = MakeBackupFileName(sWalletFileName, m_tDate);
            string sFilePath = Path.Combine(sBackupPath, sFileName);

            try
            {
                // The fields are updated only after the move succeeds, so on failure this object
                // still describes the file where it was. Any exception, including an existing
                // target file, returns false.
                File.Move(m_sBackupFilePath, sFilePath);

                m_sWalletFileName = sWalletFileName;
                m_sBackupFilePath = sFilePath;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return m_tDate.ToString(); 
        }

        // IComparable implementation, sorting is by Date

        public Int32 CompareTo(Object aObject)
        {
            // Throws if the object is null or is not a WalletBackupInfo.
            WalletBackupInfo aWalletBackupInfo = (WalletBackupInfo)aObject;
            return this.m_tDate.CompareTo(aWalletBackupInfo.Date);
        }

        // Naming convention for backup files:
        // If wallet file name is "wallet.swt", backup file will be "wallet.swt.YYYY-MM-DD.bak":
        //   Wallet file name extracted from backup file name is thus:
        //     sBackupFileName.Length - 15 // 15 chars for ".YYYY-MM-DD.bak"

        public static string MakeBackupFileName(string sWalletFileName, DateTime tDate)
        {
            sWalletFileName = Path.GetFileName(sWalletFileName);
            return sWalletFileName + "." + tDate.ToString("yyyy-MM-dd") + ".bak";
        }

        private static string _GetWalletFileName(string sFilePath)
        {
            string sFileName = Path.GetFileName(sFilePath);
            string sWalletFileName = "Unknown";
            // If it's ever the case that the file name doesn't match our convention,
            // we still want to display it, but change it into something that looks at least sensible:
            if (sFileName.Length > 15)
            {
                sWalletFileName = sFileName.Substring(0, sFileName.Length - 15); // Strip 15 chars off end
            }
            return sWalletFileName;
        }

        private static DateTime _GetBackupFileDate(string sFilePath)
        {
            // A missing file gets DateTime.MinValue, which sorts it before every real backup.
            if (!File.Exists(sFilePath))
            {
                return DateTime.MinValue;
            }

            // The only reliable way to get the backup date is to look at the file mod date.
            DateTime tFileTime = File.GetLastWriteTime(sFilePath);

            // If the date in the backup file name is on the same day as the last write
            // time of the file, the last write time is used, so that the time of day is
            // known too; otherwise the date in the file name is taken.
            DateTime tNameTime = tFileTime;
            // For "wallet.swt.2020-03-04.bak", the name is 25 chars long. Substring(25-14, 10)
            // skips the leading dot and takes "2020-03-04".
            DateTime tParsedTime;
            string sWalletFileName = Path.GetFileName(sFilePath);
            // The timestamp component is 15 chars, format is ".YYYY-MM-DD.bak".
            if (  (sWalletFileName.Length > 15)
               && (DateTime.TryParseExact(sWalletFileName.Substring((sWalletFileName.Length-14), 10),
                                                                  "yyyy-MM-dd", null,
                                                                  System.Globalization.DateTimeStyles.AssumeLocal,
                                                                  out tParsedTime)))
            {
                tNameTime = tParsedTime;
                // When the days differ, the name date is kept at midnight, because the file was
                // touched later than the day it was made.
                if (tNameTime.Date == tFileTime.Date)
                {
                    tNameTime = tFileTime; // Use the Time component from the file, not the Date component from the name.
                }
            }

            return tNameTime;
        }
    };
}
