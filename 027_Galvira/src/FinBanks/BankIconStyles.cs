/*
 * Supplies card colors per icon name from a semicolon-separated CSV file embedded in this
 * assembly. The file is read on the first GetBankCardColors call and cached in a dictionary keyed
 * by icon name. GetBankIconStyle bundles these colors with a localized name through
 * BankIconStyle.Create, which calls back into this instance for both colors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Galvira.Csv;

namespace Galvira.FinBanks
{
    public class BankIconStyles
    {
        // Constants:
        public const string FILENAME_BANKINGCARDCOLORS = "BankingCardColors.csv";

        // Members:
        private Dictionary<string, Tuple<string, string>> m_vBankCardColors;
        #region Public Methods

        public BankIconStyle GetBankIconStyle(string sIconName)
        {
            if (String.IsNullOrEmpty(sIconName)) return null;

            return BankIconStyle.Create(sIconName, this);
        }

        /// <summary>
        /// Returns null for null or empty input, "" for a name absent from the table, and otherwise
        /// the primary color. The dictionary uses the default case-sensitive comparer, so "AmEx"
        /// matches and "AMEX" does not.
        /// </summary>
        public string GetBankCardPrimaryColor(string sIconName)
        {
            if (String.IsNullOrEmpty(sIconName)) return null;

            var dicColors = GetBankCardColors();
            if (dicColors.ContainsKey(sIconName))
            {
                return dicColors[sIconName].Item1;
            }

            return "";
        }

        public string GetBankCardSecondaryColor(string sIconName)
        {
            if (String.IsNullOrEmpty(sIconName)) return null;

            var dicColors = GetBankCardColors();
            if (dicColors.ContainsKey(sIconName))
            {
                return dicColors[sIconName].Item2;
            }

            return "";
        }

        public Dictionary<string, Tuple<string, string>> GetBankCardColors()
        {
            if (m_vBankCardColors == null)
                m_vBankCardColors = _LoadBankCardColors();
            return m_vBankCardColors;
        }

        #endregion

        #region Implementation

        private Stream _OpenAsset(string sFileName)
        {
            Assembly thisExe;
            thisExe = Assembly.GetExecutingAssembly();

            // The resource name must be "Galvira.FinBanks." plus the file name, so the CSV has to
            // be embedded under that namespace.
            return thisExe.GetManifestResourceStream("Galvira.FinBanks." + sFileName);
        }

        private Dictionary<string, Tuple<string, string>> _LoadBankCardColors()
        {
            var assetStream = _OpenAsset(FILENAME_BANKINGCARDCOLORS);
            if (assetStream == null) return null;
            var file = new StreamReader(assetStream, System.Text.Encoding.UTF8);

            // Cells are separated by ';' and quoted with '"'. The header row is read first because
            // each record is then read by column name.
            CsvFile csFile = new CsvFile(';', '"');
            csFile.Open(file);
            csFile.ReadHeader();
            List<string> names = new List<string>(csFile.GetColumnNames());

            Dictionary<string, Tuple<string, string>> colors = new Dictionary<string, Tuple<string, string>>();

            while (true)
            {
                CsvValues line = csFile.ReadLine();
                if (line == null) break;

                // Read the record 
                string sIconName = line["IconName"];
                // "#" is prepended to whatever the cell holds, so "1A2B3C" becomes "#1A2B3C". A
                // cell that reads as null yields just "#", since concatenating null in C# adds
                // nothing.
                string sPrimaryColor = "#" + line["PrimaryColor"];
                string sSecondaryColor = "#" + line["SecondaryColor"];

                // Assigning through the indexer means a repeated IconName replaces the earlier
                // row, so the last row wins.
                colors[sIconName] = new Tuple<string, string>(sPrimaryColor, sSecondaryColor);
            }

            return colors;
        }
        #endregion
    }
}
