/*
 * Describes one wallet backup file named as wallet name plus date plus ".bak", as
 * MakeBackupFileName builds it. The constructor recovers the wallet name and the backup date from
 * that name and from the file's timestamp. CompareTo orders instances by that date, and MoveBackup
 * renames the file for a new wallet name while keeping the date.
 */
using System;
using System.IO;

namespace Galvira.Cloud
{
    public class WalletBackupInfo : IComparable
    {
        public WalletBackupInfo(string sBackupFilePath)
        {
            m_sBackupFilePath = sBackupFilePath;
            m_sWalletFileName = _GetWalletFileName(sBackupFilePath);
            m_tDate = _GetBackupFileDate(sBackupFilePath);
        }


        public string WalletFileName
        {
            get { return m_sWalletFileName; }
        }


        public string BackupFilePath
        {
            get { return m_sBackupFilePath; }
        }


        public DateTime Date
        {
            get { return m_tDate; }
        }


        public bool MoveBackup(string sBackupPath, string sWalletFileName)
        {
            // Rename backup file to using the new wallet file name
            string sBackupFile = MakeBackupFileName(sWalletFileName, m_tDate);

            string sBackupFilePath = Path.Combine(sBackupPath, sBackupFile);
            try
            {
                // The fields change only after the move succeeds; any exception leaves them
                // untouched and returns false.
                File.Move(m_sBackupFilePath, sBackupFilePath);
                m_sWalletFileName  = sWalletFileName;
                m_sBackupFilePath = sBackupFilePath;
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


        public int CompareTo(object aObject)
        {
            // An argument that is not a WalletBackupInfo makes this cast throw.
            WalletBackupInfo aInfo = (WalletBackupInfo)aObject;

            return m_tDate.CompareTo(aInfo.Date);
        }


        public static string MakeBackupFileName(string sWalletFileName, DateTime tDate)
        {
            return sWalletFileName + "." + tDate.ToString("yyyy-MM-dd") + ".bak";
        }


        /// <summary>
        /// The suffix from MakeBackupFileName is 15 characters: a dot, ten date characters and
        /// ".bak". A 20-character name therefore yields its first 5 characters, and a name of 15 or
        /// fewer yields "Unknown".
        /// </summary>
        private static string _GetWalletFileName(string sFilePath)
        {
            string sFile  = Path.GetFileName(sFilePath);
            string sWallet = "Unknown";

            if (sFile.Length > 15)
            {
                sWallet = sFile.Substring(0, sFile.Length-15);
            }
            return sWallet;
        }


        private static DateTime _GetBackupFileDate(string sFilePath)
        {
            if (!File.Exists(sFilePath))
            {
                // A missing file gets DateTime.MinValue, which sorts before every real date in
                // CompareTo.
                return DateTime.MinValue;
            }

            DateTime tFileDate = File.GetLastWriteTime(sFilePath);

            DateTime tDate = tFileDate;

            string sFile = Path.GetFileName(sFilePath);
            // The ten date characters start 14 from the end, just past the dot. The parsed date,
            // at midnight, replaces the file time only when it parses and falls on a different
            // day; otherwise the last-write time is kept, including its time of day.
            if (sFile.Length > 15)
            {
                string  sDate = sFile.Substring(sFile.Length-14, 10);
                DateTime tParsedDate;
                if (DateTime.TryParseExact(sDate, "yyyy-MM-dd", 
                        null, System.Globalization.DateTimeStyles.AssumeLocal, out tParsedDate) &&
                        tParsedDate.Date != tFileDate.Date)
                {
                    tDate = tParsedDate;
                }
            }
            return tDate;
        }


        private string  m_sWalletFileName;
        private string  m_sBackupFilePath;
        private DateTime m_tDate;
    }
}
