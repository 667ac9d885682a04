/*
 * Builds, once per process in the static constructor, sorted in-memory tables of countries and
 * currencies from app assets, picks a default country and currency, and then overlays localized
 * names for the current UI language. Lookups by code run a binary search over those tables with a
 * key-only info object, so every insert goes through _AddCountry or _AddCurrency to keep the order
 * that search relies on. The default currency and country end up non-null, because a built-in Euro
 * or Germany entry is added when the tables or codes yield nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galvira.AppBase;
using Galvira.Csv;

namespace Galvira.FinModel
{
    /// <summary>
    /// The country and currency info that ought to used for this model.
    /// </summary>
    public static class ModelRegionInfo
    {
        /// <summary>
        /// Used by GetCurrencyDecimals when the code is null or unknown.
        /// </summary>
        public const int DEFAULT_CURRENCYDECIMALS = 2;
        public const string EURO_CURRENCYCODE = "EUR";
        public const string EURO_CURRENCYSYMBOL = "€";
        public const string EURO_CURRENCYNAME = "Euro";
        public const int EURO_CURRENCYDECIMALS = 2;
        public const string GERMANY_COUNTRYCODE = "DE";
        public const string GERMANY_COUNTRYNAME = "Deutschland";
        /// <summary>
        /// Settings key under which the chosen currency code is stored.
        /// </summary>
        private const string SETTING_CURRENCYCODE = "ModelRegionInfo_CurrencyCode";

        private static AcctCountryInfo g_aDefaultCountry;
        private static AcctCurrencyInfo g_aDefaultCurrency;
        /// <summary>
        /// Both lists stay sorted by the element type's default ordering after every insert.
        /// </summary>
        private static List<AcctCountryInfo> g_vCountryInfos;
        private static List<AcctCurrencyInfo> g_vCurrencyInfos;

        /// <summary>
        /// The currency code setting.
        /// </summary>
        public static string CurrencyCodeSetting
        {
            get
            {
                // Read once during static construction, so changing the setting later does not
                // move DefaultCurrency within this process.
                return App.Singleton.Settings.GetValue(SETTING_CURRENCYCODE);
            }
            set
            {
                App.Singleton.Settings.SetValue(SETTING_CURRENCYCODE, value);
            }
        }

        public static string DefaultCountryCode
        {
            get
            {
                // Never null here, because static construction always assigns a country, falling
                // back to Germany.
                return g_aDefaultCountry.Code;
            }
        }

        public static string DefaultCurrencyCode
        {
            get
            {
                // Never null, for the same reason as DefaultCountryCode; the fallback here is EUR.
                return g_aDefaultCurrency.Code;
            }
        }

        /* INIT */

        static ModelRegionInfo()
        {
            // The capacities only presize the lists; they do not limit the number of entries.
            g_vCountryInfos = new List<AcctCountryInfo>(220);
            g_vCurrencyInfos = new List<AcctCurrencyInfo>(200);
            //
            string sCurrencyCode = CurrencyCodeSetting ?? ModelOEM.DefaultCurrencyCode;
            string sDefaultCountryCode = ModelOEM.DefaultCountryCode;
            RegionInfo aRegionInfo = RegionInfo.CurrentRegion;
            // Pick default currency
            if (sCurrencyCode == null)
            {
                string sIsoCurrencySymbol = aRegionInfo.ISOCurrencySymbol;
                // The region's currency is used only when it is EUR or CHF, e.g. a USD region
                // still gets EUR.
                if ((sIsoCurrencySymbol == EURO_CURRENCYCODE) || (sIsoCurrencySymbol == "CHF"))
                {
                    sCurrencyCode = aRegionInfo.ISOCurrencySymbol;
                }
                else
                {
                    sCurrencyCode = EURO_CURRENCYCODE;
                }
            }
            // Pick default country
            if (sDefaultCountryCode == null)
            {
                string sISORegionInfo = aRegionInfo.TwoLetterISORegionName;
                // Same rule for the country: DE, AT or CH is taken from the region, and anything
                // else becomes DE.
                if ((sISORegionInfo == GERMANY_COUNTRYCODE) || (sISORegionInfo == "AT") || (sISORegionInfo == "CH"))
                {
                    sDefaultCountryCode = aRegionInfo.TwoLetterISORegionName;
                }
                else
                {
                    sDefaultCountryCode = GERMANY_COUNTRYCODE;
                }
            }
            // Load default currency
            if (_LoadCurrencyTable())
            {
                // A code missing from the table yields null here and falls through to the fallback
                // below.
                g_aDefaultCurrency = _FindCurrency(sCurrencyCode);
            }
            if (g_aDefaultCurrency == null)
            {
                // The fallback is also inserted into the table so that FindCurrency and
                // GetCurrencies can return it.
                g_aDefaultCurrency = new AcctCurrencyInfo(EURO_CURRENCYCODE, EURO_CURRENCYNAME, EURO_CURRENCYSYMBOL, EURO_CURRENCYDECIMALS, AcctCurrencyTypes.Active, null); // Fallback
                _AddCurrency(g_aDefaultCurrency);
            }
            // Load default country
            if (_LoadCountryTable())
            {
                g_aDefaultCountry = _FindCountry(sDefaultCountryCode);
            }
            if (g_aDefaultCountry == null)
            {
                // The country fallback ties Germany to the Euro code.
                g_aDefaultCountry = new AcctCountryInfo(GERMANY_COUNTRYCODE, GERMANY_COUNTRYNAME, EURO_CURRENCYCODE); // Fallback
                _AddCountry(g_aDefaultCountry);
            }
            // Localize
            string sLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            _LoadCountryNames(sLanguage);
            _LoadCurrencyNames(sLanguage);
        }

        public static AcctCountryInfo DefaultCountry
        {
            get
            {
                return g_aDefaultCountry;
            }
        }

        public static AcctCurrencyInfo DefaultCurrency
        {
            get
            {
                return g_aDefaultCurrency;
            }
        }

        /// <summary>
        /// Returns a country info
        /// </summary>
        public static AcctCountryInfo FindCountry(string sCountryCode)
        {
            // Returns null for a null, empty or unknown code.
            return _FindCountry(sCountryCode);
        }

        /// <summary>
        /// Returns a currency info
        /// </summary>
        public static AcctCurrencyInfo FindCurrency(string sCurrencyCode)
        {
            return _FindCurrency(sCurrencyCode);
        }

        /// <summary>
        /// Returns all country infos, sorted by name.
        /// </summary>
        public static AcctCountryInfo[] GetCountries()
        {
            var vCountryInfo = g_vCountryInfos.ToArray();
            // Sorts a copy by each entry's ToString text, case-insensitively, so the code-ordered
            // table stays untouched.
            Array.Sort(vCountryInfo, 0, vCountryInfo.Length, new DisplayNameComparer());
            return vCountryInfo;
        }

        /// <summary>
        /// Returns the currency infos
        /// </summary>
        public static AcctCurrencyInfo[] GetCurrencies(AcctCurrencyTypes nTypes)
        {
            AcctCurrencyInfo[] vCurrencyInfo = null;
            // All takes every entry without testing flags; otherwise an entry qualifies if it
            // shares any flag with nTypes, e.g. Active|ECB matches a request for Active.
            if (nTypes == AcctCurrencyTypes.All)
            {
                vCurrencyInfo = g_vCurrencyInfos.ToArray();
            }
            else
            {
                // Presized to the full table, which is the largest possible result.
                var vCurrencyInfoList = new List<AcctCurrencyInfo>(g_vCurrencyInfos.Count);
                foreach (var aCurrencyInfo in g_vCurrencyInfos)
                {
                    if ((aCurrencyInfo.CurrencyType & nTypes) != 0)
                    {
                        vCurrencyInfoList.Add(aCurrencyInfo);
                    }
                }
                vCurrencyInfo = vCurrencyInfoList.ToArray();
            }
            //
            Array.Sort(vCurrencyInfo, 0, vCurrencyInfo.Length, new AcctCurrencyComparer());
            //
            return vCurrencyInfo;
        }

        /// <summary>
        /// Return an alphabetically ordered array of the currency codes of the given type.
        /// </summary>
        public static string[] GetCurrencyCodes(AcctCurrencyTypes nTypes)
        {
            var vCodes = new List<string>();
            foreach (var aCurrencyInfo in g_vCurrencyInfos)
            {
                // Unlike GetCurrencies, All gets no special case here, so each entry is tested by
                // flag overlap.
                if ((aCurrencyInfo.CurrencyType & nTypes) != 0)
                {
                    vCodes.Add(aCurrencyInfo.Code);
                }
            }
            // Uses the default string comparison, on codes rather than names.
            vCodes.Sort();
            return vCodes.ToArray();
        }

        /// <summary>
        /// Returns the currency symbol for the given currency code.
        /// Returns code if currency not found.
        /// </summary>
        public static string GetCurrencySymbol(string sCurrencyCode)
        {
            AcctCurrencyInfo aCurrencyInfo = _FindCurrency(sCurrencyCode);
            if (aCurrencyInfo != null)
            {
                return aCurrencyInfo.SymbolOrCode;
            }
            else
            {
                // An unknown code returns the code itself, so callers get displayable text for any
                // non-null code.
                return sCurrencyCode;
            }
        }

        public static string GetCurrencyName(string sCurrencyCode)
        {
            AcctCurrencyInfo aCurrencyInfo = _FindCurrency(sCurrencyCode);
            if (aCurrencyInfo != null)
            {
                // This is the localized name when a names file matched the code, otherwise the
                // table name; an unknown code returns the code.
                return aCurrencyInfo.Name;
            }
            else
            {
                return sCurrencyCode;
            }
        }

        /// <summary>
        /// Returns the decimals displayed by convention for amounts of the given currency.
        /// </summary>
        public static int GetCurrencyDecimals(string sCurrencyCode)
        {
            // A null or unknown code falls back to DEFAULT_CURRENCYDECIMALS, which is 2.
            if (sCurrencyCode != null)
            {
                var aCurrencyInfo = _FindCurrency(sCurrencyCode);
                if (aCurrencyInfo != null)
                {
                    return aCurrencyInfo.Decimals;
                }
            }
            return DEFAULT_CURRENCYDECIMALS;
        }

        /* PRIVATE */

        private static bool _LoadCountryTable()
        {
            // A missing asset returns false and leaves the table empty, so the constructor's
            // fallback applies.
            Stream aStream = App.Singleton.OpenAsset("CountryTable.txt");
            if (aStream == null)
            {
                return false;
            }
            try
            {
                // Each line holds tab-separated code, name and currency code, read as big-endian
                // UTF-16.
                var aReader = new StreamReader(aStream, System.Text.Encoding.BigEndianUnicode);
                for (; ; )
                {
                    string sLine = aReader.ReadLine();
                    if (sLine == null)
                    {
                        break;
                    }
                    var vParts = sLine.Split('\t');
                    // Do not try to read partial lines
                    if (vParts.Length < 3)
                    {
                        // This is break, not continue: the first line with fewer than three
                        // columns ends reading, and all later lines are dropped.
                        break;
                    }
                    string sCode = Model.Trim(vParts[0]);
                    string sName = Model.Trim(vParts[1]);
                    string sCurrencyCode = Model.Trim(vParts[2]);
                    var aCountryInfo = new AcctCountryInfo(sCode, sName, sCurrencyCode);
                    _AddCountry(aCountryInfo);
                }
                aReader.Close();
            }
            finally
            {
                // finally closes the asset stream even when parsing throws. The exception still
                // propagates and would surface from the static constructor as
                // TypeInitializationException.
                aStream.Close();
            }
            return true;
        }

        private static bool _LoadCountryNames(string sLanguage)
        {
            // The asset name is built from the two-letter language, e.g. "de" gives
            // CountryNames.de.csv; a missing file keeps the table names.
            string sLocaleTablePath = "CountryNames." + sLanguage + ".csv";
            System.IO.Stream aLocaleTableBytes = App.Singleton.OpenAsset(sLocaleTablePath);
            if (aLocaleTableBytes == null)
            {
                return false;
            }
            var aCsvFile = new CsvFile(',', '"');
            try
            {
                aCsvFile.Open(aLocaleTableBytes, System.Text.Encoding.UTF8);
                for (; ; )
                {
                    var aLine = aCsvFile.ReadLine();
                    if (aLine == null)
                    {
                        break;
                    }
                    // Column 0 is the country code and column 1 the new name; codes not in the
                    // table are ignored.
                    string sCode = aLine[0];
                    string sName = aLine[1];
                    var aInfo = _FindCountry(sCode);
                    if (aInfo != null)
                    {
                        aInfo.Name = sName;
                    }
                }
            }
            catch
            {
            }
            // Reached after the loop ends or after an exception is swallowed above. Names applied
            // so far stay, and true is returned even for a partial read.
            aCsvFile.Close();
            aLocaleTableBytes.Close();
            return true;
        }

        private static bool _LoadCurrencyTable()
        {
            Stream aStream = App.Singleton.OpenAsset("CurrencyTable.txt");
            if (aStream == null)
            {
                return false;
            }
            try
            {
                // Currency rows are code, name and symbol, optionally followed by decimals and a
                // location URL.
                var aReader = new StreamReader(aStream, System.Text.Encoding.BigEndianUnicode);
                for (; ; )
                {
                    string sLine = aReader.ReadLine();
                    if (sLine == null)
                    {
                        break;
                    }
                    var vParts = sLine.Split('\t');
                    // Do not try to read partial lines
                    if (vParts.Length < 3)
                    {
                        break;
                    }
                    string sCode = Model.Trim(vParts[0]);
                    string sName = Model.Trim(vParts[1]);
                    string sSymbol = Model.Trim(vParts[2]);
                    // Two decimals unless the fourth column says otherwise.
                    int nDecimals = 2;
                    AcctCurrencyTypes nCurrencyType = AcctCurrencyTypes.Active;
                    string sLocationUrl = null;
                    // A four-character code carries a type marker in its last character, which is
                    // stripped to leave the three-letter code; codes of any other length are kept
                    // whole.
                    if (sCode.Length == 4)
                    {
                        switch (sCode[3])
                        {
                            // '°', '²' and '³' replace Active with Historic, PreciousMetal or
                            // Crypto, '⁴' adds ECB to Active, and '±' or any other marker keeps
                            // Active.
                            case '°':
                                nCurrencyType = AcctCurrencyTypes.Historic;
                                break;
                            case '²':
                                nCurrencyType = AcctCurrencyTypes.PreciousMetal;
                                break;
                            case '³':
                                nCurrencyType = AcctCurrencyTypes.Crypto;
                                break;
                            case '⁴':
                                nCurrencyType |= AcctCurrencyTypes.ECB;
                                break;
                            case '±':
                                break;
                        }
                        sCode = sCode.Substring(0, 3);
                    }
                    // optional parts
                    if (vParts.Length >= 4)
                    {
                        string sDecimals = Model.Trim(vParts[3]);
                        if (sDecimals != null)
                        {
                            // A failed parse sets nDecimals to 0, not 2, because TryParse always
                            // writes its out value.
                            int.TryParse(sDecimals, out nDecimals);
                        }
                    }
                    if (vParts.Length >= 5)
                    {
                        sLocationUrl = Model.Trim(vParts[4]);
                    }
                    //
                    var aCurrencyInfo = new AcctCurrencyInfo(sCode, sName, sSymbol, nDecimals, nCurrencyType, sLocationUrl);
                    _AddCurrency(aCurrencyInfo);
                }
                // Reader and stream are closed on success; on an exception only the finally below
                // runs.
                aReader.Close();
            }
            finally
            {
                aStream.Close();
            }
            return true;
        }

        private static bool _LoadCurrencyNames(string sLanguage)
        {
            // Same overlay as _LoadCountryNames, but the asset name is CurrencyNames, then the
            // language, then .csv.
            string sLocaleTablePath = "CurrencyNames." + sLanguage + ".csv";
            System.IO.Stream aLocaleTableBytes = App.Singleton.OpenAsset(sLocaleTablePath);
            if (aLocaleTableBytes == null)
            {
                return false;
            }
            var aCsvFile = new CsvFile(',', '"');
            try
            {
                aCsvFile.Open(aLocaleTableBytes, System.Text.Encoding.UTF8);
                for (; ; )
                {
                    var aLine = aCsvFile.ReadLine();
                    if (aLine == null)
                    {
                        break;
                    }
                    string sCode = aLine[0];
                    string sName = aLine[1];
                    // The lookup uses the code as written in the file, so codes must match the
                    // table's spelling.
                    var aInfo = _FindCurrency(sCode);
                    if (aInfo != null)
                    {
                        aInfo.Name = sName;
                    }
                }
            }
            catch
            {
            }
            aCsvFile.Close();
            aLocaleTableBytes.Close();
            return true;
        }

        /// <summary>
        /// Thread safety: ONLY call from MAIN!
        /// </summary>
        private static void _AddCountry(AcctCountryInfo aCountryInfo)
        {
            // BinarySearch uses the element type's default ordering, the same one the Find methods
            // search by.
            int nIndex = g_vCountryInfos.BinarySearch(aCountryInfo);
            if (nIndex < 0)
            {
                // The complement turns a miss into the insertion point, e.g. inserting B into [A,
                // C] returns -2, which becomes 1.
                nIndex = ~nIndex;
            }
            // An equal entry found by the search is not replaced; the new one is inserted at that
            // index, beside it.
            g_vCountryInfos.Insert(nIndex, aCountryInfo);
        }

        /// <summary>
        /// Thread safety: ONLY call from MAIN!
        /// </summary>
        private static void _AddCurrency(AcctCurrencyInfo aCurrencyInfo)
        {
            int nIndex = g_vCurrencyInfos.BinarySearch(aCurrencyInfo);
            if (nIndex < 0)
            {
                nIndex = ~nIndex;
            }
            g_vCurrencyInfos.Insert(nIndex, aCurrencyInfo);
        }

        private static AcctCountryInfo _FindCountry(string sCountryCode)
        {
            if (String.IsNullOrEmpty(sCountryCode))
            {
                return null;
            }
            // Key-only instance, built just for comparison during the search.
            var aKeyCountryInfo = new AcctCountryInfo(sCountryCode);
            int nIndex = g_vCountryInfos.BinarySearch(aKeyCountryInfo);
            if (nIndex >= 0)
            {
                return g_vCountryInfos[nIndex];
            }
            else
            {
                return null;
            }
        }

        private static AcctCurrencyInfo _FindCurrency(string sCurrencyCode)
        {
            // Null or empty codes return null without searching.
            if (String.IsNullOrEmpty(sCurrencyCode))
            {
                return null;
            }
            // Same key-only search as _FindCountry.
            var aFakeCurrencyInfo = new AcctCurrencyInfo(sCurrencyCode);
            int nIndex = g_vCurrencyInfos.BinarySearch(aFakeCurrencyInfo);
            if (nIndex >= 0)
            {
                return g_vCurrencyInfos[nIndex];
            }
            else
            {
                return null;
            }
        }

        /* CLASS DisplayNameComparer */

        private class DisplayNameComparer : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                if (x == null)
                {
                    if (y != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                if (y == null)
                {
                    return 1;
                }
                // Compares the ToString output case-insensitively, after nulls have been ordered
                // first.
                return String.Compare(x.ToString(), y.ToString(), true);
            }
        }
    }
}
