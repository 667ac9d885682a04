/*
 * Keeps sorted in-memory lists of countries and currencies. The static constructor loads them from
 * embedded tables, renames entries from CSV files for the UI language, and picks default entries.
 * Lookups are binary searches, so the lists have to be filled in order through the _Add helpers
 * before any _Find call. Pick-list methods put the most-recently-used codes, which are stored as
 * comma-joined app settings, ahead of name-sorted sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Galvira.AppBase;
using Galvira.Csv;

namespace Galvira.World
{
   /// <summary>
   /// Geography assets and tools.
   /// </summary>
   public static class WorldInfo
   {
      /// <summary>
      /// Runs once, before the first member access. It reads App.Singleton's manifest and settings,
      /// so those must already exist; a failure here surfaces as a TypeInitializationException.
      /// </summary>
      static WorldInfo()
      {
         g_vCountryInfos = new List<WorldCountryInfo>(220);
         g_vCurrencyInfos = new List<WorldCurrencyInfo>(200);

         // Get default for local region

         // Default to any Euro globally if no settings found
         string sDefaultCurrency = App.Singleton.Manifest.GetAppParameter(OEMKEY_DEFAULTCURRENCYCODE);
         string sDefaultCountry = App.Singleton.Manifest.GetAppParameter(OEMKEY_DEFAULTCOUNTRYCODE);
         
         // A saved currency setting takes priority over the manifest value. The country has no
         // setting of its own and uses only the manifest value.
         string sLocalCurrency = CurrencyCodeSetting ?? sDefaultCurrency;
         string sLocalCountry = sDefaultCountry;

         {
            // The current region is used only when no configured value exists, and only for a few
            // codes; anything else falls back to EUR or DE.
            RegionInfo aRegionInfo = RegionInfo.CurrentRegion;
            string s;

            // Set to current region settings
            if (sLocalCurrency == null)
            {
               s = aRegionInfo.ISOCurrencySymbol;
               // Example: a region reporting USD matches neither EUR nor CHF, so the local
               // currency becomes EUR.
               if (s == EURO_CURRENCYCODE || s == "CHF")
               {
                  sLocalCurrency = aRegionInfo.ISOCurrencySymbol;
               }
               else
               {
                  // Default to any Euro if not defined
                  sLocalCurrency = EURO_CURRENCYCODE;
               }
            }

            if (sLocalCountry == null)
            {
               s = aRegionInfo.TwoLetterISORegionName;
               // Example: a US region gives "US", which is none of DE, AT or CH, so the local
               // country becomes DE.
               if (s == GERMANY_COUNTRYCODE || s == "AT" || s == "CH")
               {
                  sLocalCountry = aRegionInfo.TwoLetterISORegionName;
               }
               else
               {
                  // Default to Germany if not defined
                  sLocalCountry = GERMANY_COUNTRYCODE;
               }
            }
         }

         // Set currency

         // Load currency table and look up default currency
         bool bHasLoaded = _LoadCurrencyTable();
         // Without the table resource no lookup is tried, and the fallback below creates and
         // inserts a Euro entry.
         if (bHasLoaded)
         {
            g_aDefaultCurrency = _FindCurrency(sLocalCurrency);
         }

         // Fall back to EUR if default not found
         if (g_aDefaultCurrency == null)
         {
            // Fall back to the Euro if no default currency can be identified
            g_aDefaultCurrency = new WorldCurrencyInfo(EURO_CURRENCYCODE, EURO_CURRENCYSYMBOL, EURO_CURRENCYNAME, EURO_CURRENCYDECIMALS, WorldCurrencyTypes.Active, null);
            // Inserting the entry keeps the default findable through lookups and listed in pick
            // lists.
            _AddCurrency(g_aDefaultCurrency);
         }

         // Set country

         // Load country table and look up default country
         bHasLoaded = _LoadCountryTable();
         if (bHasLoaded)
         {
            // This returns the list's own instance, so the name files loaded below also rename the
            // default country.
            g_aDefaultCountry = _FindCountry(sLocalCountry);
         }

         // Fall back to Germany if default not found
         if (g_aDefaultCountry == null)
         {
            g_aDefaultCountry = new WorldCountryInfo(GERMANY_COUNTRYCODE, GERMANY_COUNTRYNAME, EURO_CURRENCYCODE);
            _AddCountry(g_aDefaultCountry);
         }

         // Only the two-letter language code selects the name files; for example, de-CH uses "de".
         // A missing file keeps the names from the tables.
         string sLanguageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

         // Load country names for current language
         _LoadCountryNames(sLanguageCode);

         // Load currency names for current language
         _LoadCurrencyNames(sLanguageCode);
      }

      #region Country Code & Name

      public static WorldCountryInfo DefaultCountry
      {
         get { return g_aDefaultCountry; }
      }

      public static string DefaultCountryCode
      {
         // g_aDefaultCountry is never null once the constructor completes, because a fallback is
         // created whenever lookup fails.
         get { return g_aDefaultCountry.Code; }
      }
      
      /// <summary>
      /// Example: with MRU "DE,AT,CH", the result is DE, AT, CH, a "--" heading, and then every
      /// country sorted by name, with DE, AT and CH appearing again there.
      /// </summary>
      public static WorldCountryInfo[] GetCountries()
      {
         List<WorldCountryInfo> vCountryInfos = new List<WorldCountryInfo>();

         // Add MRU countries first
         string[] vsMRUCountryCodes = MRUCountryCodes;
         // Codes that are unknown or empty are skipped silently.
         foreach (string sMRUCountryCode in vsMRUCountryCodes)
         {
            WorldCountryInfo aCountryInfo = FindCountry(sMRUCountryCode);
            if (aCountryInfo != null)
            {
               vCountryInfos.Add(aCountryInfo);
            }
         }

         // If there are MRU countries, add an "All Countries" entry
         if (vCountryInfos.Count > 0)
         {
            // The "--" entry, which has no currency, acts as a separator. It is added only when at
            // least one MRU code resolved.
            vCountryInfos.Add(new WorldCountryInfo("--", Txt.Get("WorldInfo_AllCountries"), null));
         }

         // i marks where the full list begins, so the sort below leaves the MRU order untouched.
         int i = vCountryInfos.Count;

         // g_vCountryInfos is ordered by the entries' default comparison for binary search, not by
         // name, so this copy is re-sorted by name.
         vCountryInfos.AddRange(g_vCountryInfos);

         // Ensure that the remaining list of country codes is sorted correctly
         vCountryInfos.Sort(i, vCountryInfos.Count - i, new WorldCountryComparer());

         return vCountryInfos.ToArray();
      }

      /// <summary>
      /// Keeps the argument order and any duplicates, and drops unknown or empty codes. Passing no
      /// codes gives an empty array.
      /// </summary>
      public static WorldCountryInfo[] GetCountries(params string[] vsCountryCodes)
      {
         List<WorldCountryInfo> vCountryInfos = new List<WorldCountryInfo>();

         foreach (string sCountryCode in vsCountryCodes)
         {
            WorldCountryInfo aCountryInfo = FindCountry(sCountryCode);
            if (aCountryInfo != null)
            {
               vCountryInfos.Add(aCountryInfo);
            }
         }

         return vCountryInfos.ToArray();
      }

      /// <summary>
      /// Null or empty codes return null.
      /// </summary>
      public static WorldCountryInfo FindCountry(string sCountryCode)
      {
         return _FindCountry(sCountryCode);
      }

      public static string MRUCountryCodesSetting
      {
         get { return App.Singleton.Settings.GetValue(SETTING_MRU_COUNTRYCODES); }
         set { App.Singleton.Settings.SetValue(SETTING_MRU_COUNTRYCODES, value); }
      }

      public static string[] MRUCountryCodes
      {
         // Example: with no stored value this gives DE, AT, CH. A stored empty string gives one
         // empty code, which the lookups turn into null.
         get { return (MRUCountryCodesSetting ?? SETTING_MRU_COUNTRYCODES_DEFAULT).Split(','); }
      }

      /// <summary>
      /// Example: with MRU "DE,AT,CH", UseCountry("CH") saves "CH,DE,AT". The code comparison is
      /// ordinal and case-sensitive.
      /// </summary>
      public static void UseCountry(string sCountryCode)
      {
         if (string.IsNullOrEmpty(sCountryCode)) return;

         // Add country to front of MRU list
         List<string> vCountryCodes = new List<string>();
         vCountryCodes.Add(sCountryCode);

         // Add up to MAXMRU existing countries
         string[] vsMRUCountryCodes = MRUCountryCodes;
         foreach (string sMRUCountryCode in vsMRUCountryCodes)
         {
            if (sCountryCode != sMRUCountryCode)
            {
               vCountryCodes.Add(sMRUCountryCode);
               // The count includes the new code, so at most MAXMRUENTRIES codes (10) are saved.
               if (vCountryCodes.Count >= MAXMRUENTRIES) break;
            }
         }

         // Save to setting
         MRUCountryCodesSetting = string.Join(",", vCountryCodes);
      }

      #endregion

      #region Currency

      public static WorldCurrencyInfo DefaultCurrency
      {
         get { return g_aDefaultCurrency; }
      }

      public static string DefaultCurrencyCode
      {
         // Never null after initialization. It always falls back to a Euro entry.
         get { return g_aDefaultCurrency.Code; }
      }

      /// <summary>
      /// Returns MRU currencies of any requested kind first, then one section per requested group.
      /// A group gets a "---" heading only when something precedes it.
      /// </summary>
      public static WorldCurrencyInfo[] GetCurrencies(WorldCurrencyTypes nTypes)
      {
         List<WorldCurrencyInfo> vCurrencyInfos = new List<WorldCurrencyInfo>();

         // Add MRU currencies first
         string[] vsMRUCurrencyCodes = MRUCurrencyCodes;
         foreach (string sMRUCurrencyCode in vsMRUCurrencyCodes)
         {
            WorldCurrencyInfo aCurrencyInfo = FindCurrency(sMRUCurrencyCode);
            // Any overlap of bits qualifies; for example, an Active|ECB entry (257) passes a
            // request for Active (1).
            if (aCurrencyInfo != null && (aCurrencyInfo.CurrencyType & nTypes) != 0)
            {
               vCurrencyInfos.Add(aCurrencyInfo);
            }
         }

         // Masking keeps Crypto or ECB bits out of this section; for example, All (255) & 3 = 3. A
         // request for ECB alone adds no section and returns only the matching MRU entries.
         if ((nTypes & WorldCurrencyTypes.ActiveOrHistoric) != 0)
         {
            // ... followed by all active and historic currencies
            _AddCurrencies(vCurrencyInfos, Txt.Get("WorldInfo_AllCurrencies"), nTypes & WorldCurrencyTypes.ActiveOrHistoric);
         }
         if (nTypes.HasFlag(WorldCurrencyTypes.Crypto))
         {
            // ... followed by all crypto currencies
            _AddCurrencies(vCurrencyInfos, Txt.Get("WorldInfo_AllCrypto"), WorldCurrencyTypes.Crypto);
         }
         if (nTypes.HasFlag(WorldCurrencyTypes.PreciousMetal))
         {
            // ... followed by all precious metals
            _AddCurrencies(vCurrencyInfos, Txt.Get("WorldInfo_AllPreciousMetal"), WorldCurrencyTypes.PreciousMetal);
         }

         return vCurrencyInfos.ToArray();
      }

      public static WorldCurrencyInfo FindCurrency(string sCurrencyCode)
      {
         return _FindCurrency(sCurrencyCode);
      }

      /// <summary>
      /// Unlike GetCurrencies, this has no MRU entries or headings. The default string sort is
      /// culture-sensitive, and None gives an empty array.
      /// </summary>
      public static string[] GetCurrencyCodes(WorldCurrencyTypes nTypes)
      {
         List<string> vCurrencyCodes = new List<string>();
         foreach (WorldCurrencyInfo aCurrencyInfo in g_vCurrencyInfos)
         {
            if ((aCurrencyInfo.CurrencyType & nTypes) != 0)
            {
               vCurrencyCodes.Add(aCurrencyInfo.Code);
            }
         }

         // Make sure the codes are sorted for presentation
         vCurrencyCodes.Sort();
         return vCurrencyCodes.ToArray();
      }

      public static string GetCurrencySymbol(string sCurrencyCode)
      {
         WorldCurrencyInfo aCurrencyInfo = _FindCurrency(sCurrencyCode);
         if (aCurrencyInfo != null)
         {
            return aCurrencyInfo.SymbolOrCode;
         }

         // Unknown codes come back unchanged, and a null code gives null.
         return sCurrencyCode;
      }

      public static string GetCurrencyName(string sCurrencyCode)
      {
         WorldCurrencyInfo aCurrencyInfo = _FindCurrency(sCurrencyCode);
         if (aCurrencyInfo != null)
         {
            return aCurrencyInfo.Name;
         }

         return sCurrencyCode;
      }

      public static int GetCurrencyDecimals(string sCurrencyCode)
      {
         // Null, empty and "XXX" codes skip the lookup. These codes, and unknown codes, give
         // DEFAULT_CURRENCYDECIMALS (2).
         if (!string.IsNullOrEmpty(sCurrencyCode) && sCurrencyCode != "XXX")
         {
            WorldCurrencyInfo aCurrencyInfo = _FindCurrency(sCurrencyCode);
            if (aCurrencyInfo != null)
            {
               return aCurrencyInfo.Decimals;
            }
         }

         // Default to two decimal places
         return DEFAULT_CURRENCYDECIMALS;
      }

      /// <summary>
      /// This is read only by the static constructor, so setting it later does not change
      /// DefaultCurrency during this run.
      /// </summary>
      public static string CurrencyCodeSetting
      {
         get { return App.Singleton.Settings.GetValue(SETTING_CURRENCYCODE); }
         set
         {
            App.Singleton.Settings.SetValue(SETTING_CURRENCYCODE, value);
         }
      }

      public static string MRUCurrencyCodesSetting
      {
         get { return App.Singleton.Settings.GetValue(SETTING_MRU_CURRENCYCODES); }
         set { App.Singleton.Settings.SetValue(SETTING_MRU_CURRENCYCODES, value); }
      }

      public static string[] MRUCurrencyCodes
      {
         get { return (MRUCurrencyCodesSetting ?? SETTING_MRU_CURRENCYCODES_DEFAULT).Split(','); }
      }

      /// <summary>
      /// Works the same way as UseCountry. Example: MRU "EUR,CHF,USD,GBP,JPY" and
      /// UseCurrency("USD") saves "USD,EUR,CHF,GBP,JPY".
      /// </summary>
      public static void UseCurrency(string sCurrencyCode)
      {
         if (string.IsNullOrEmpty(sCurrencyCode)) return;

         // Add currency to front of MRU list
         List<string> vCurrencyCodes = new List<string>();
         vCurrencyCodes.Add(sCurrencyCode);

         // Add up to MAXMRU existing currencies
         string[] vsMRUCurrencyCodes = MRUCurrencyCodes;
         foreach (string sMRUCurrencyCode in vsMRUCurrencyCodes)
         {
            if (sCurrencyCode != sMRUCurrencyCode)
            {
               vCurrencyCodes.Add(sMRUCurrencyCode);
               if (vCurrencyCodes.Count >= MAXMRUENTRIES) break;
            }
         }

         // Save to setting
         MRUCurrencyCodesSetting = string.Join(",", vCurrencyCodes);
      }

      #endregion

      #region Country & Currency Support

      /// <summary>
      /// Reads tab-separated UTF-16 big-endian lines. Returns false only when the resource is
      /// missing, and true even for zero rows.
      /// </summary>
      static bool _LoadCountryTable()
      {
         Stream aStream = _OpenAsset("CountryTable.txt");
         if (aStream == null) return false;

         try
         {
            StreamReader aReader = new StreamReader(aStream, Encoding.BigEndianUnicode);

            for (; ; )
            {
               string sLine = aReader.ReadLine();
               if (sLine == null) break;

               string[] vsColumns = sLine.Split('\t');
               // Loading ends at the first row with fewer than three cells, so a blank line stops
               // it early.
               if (vsColumns.Length < 3) break;

               // NullTrim turns blank cells into null.
               string sCode = Txt.NullTrim(vsColumns[0]);
               string sName = Txt.NullTrim(vsColumns[1]);
               string sCurrencyCode = Txt.NullTrim(vsColumns[2]);

               WorldCountryInfo aCountryInfo = new WorldCountryInfo(sCode, sName, sCurrencyCode);
               _AddCountry(aCountryInfo);
            }

            aReader.Close();
         }
         finally
         {
            // The stream is closed even when a row throws, but the exception still leaves the
            // loader.
            aStream.Close();
         }

         return true;
      }

      /// <summary>
      /// Renames already loaded countries from a UTF-8 CSV with the code in the first column and
      /// the name in the second. Returns true whenever the resource exists, even if parsing fails
      /// partway.
      /// </summary>
      static bool _LoadCountryNames(string sLanguage)
      {
         Stream aStream = _OpenAsset("CountryNames." + sLanguage + ".csv");
         if (aStream == null) return false;

         CsvFile aCsvFile = new CsvFile(',', '\"');

         try
         {
            aCsvFile.Open(aStream, Encoding.UTF8);

            for (; ; )
            {
               CsvValues vRowFields = aCsvFile.ReadLine();
               if (vRowFields == null) break;

               string sCode = vRowFields[0];
               string sName = vRowFields[1];

               // Set the country name for the loaded country info
               WorldCountryInfo aCountryInfo = _FindCountry(sCode);
               // Codes that are not in the country table are ignored, so the name file cannot add
               // countries.
               if (aCountryInfo != null)
               {
                  aCountryInfo.Name = sName;
               }
            }
         }
         catch
         {
            // Ignore failure to load resource
         }
         // The file and stream are closed after the catch, not in a finally, so an exception from
         // the close calls themselves is not caught.
         aCsvFile.Close();
         aStream.Close();

         return true;
      }

      /// <summary>
      /// Columns are code, symbol, name, then optional decimals and alternate symbol. Rows are read
      /// and ended in the same way as in the country table.
      /// </summary>
      static bool _LoadCurrencyTable()
      {
         Stream aStream = _OpenAsset("CurrencyTable.txt");
         if (aStream == null) return false;

         try
         {
            StreamReader aReader = new StreamReader(aStream, Encoding.BigEndianUnicode);

            for (; ; )
            {
               string sLine = aReader.ReadLine();
               if (sLine == null) break;

               string[] vsColumns = sLine.Split('\t');
               if (vsColumns.Length < 3) break;

               string sCode = Txt.NullTrim(vsColumns[0]);
               string sSymbol = Txt.NullTrim(vsColumns[1]);
               string sName = Txt.NullTrim(vsColumns[2]);

               // Without a decimals column, or with a blank one, the entry keeps 2 decimal places
               // and the Active kind.
               int nDecimals = 2;
               WorldCurrencyTypes nCurrencyType = WorldCurrencyTypes.Active;
               string sAlternateSymbol = null;

               // Each row needs a non-blank code. A fourth character sets the kind; for example,
               // "ABC°" becomes "ABC" with Historic, "⁴" keeps Active and adds ECB (257), and "±"
               // or an unlisted character keeps Active.
               if (sCode.Length == 4)
               {
                  switch (sCode[3])
                  {
                     case '°':
                        nCurrencyType = WorldCurrencyTypes.Historic;
                        break;
                     case '²':
                        nCurrencyType = WorldCurrencyTypes.PreciousMetal;
                        break;
                     case '³':
                        nCurrencyType = WorldCurrencyTypes.Crypto;
                        break;
                     case '⁴':
                        nCurrencyType |= WorldCurrencyTypes.ECB;
                        break;
                     case '±':
                        break;
                  }

                  // Convert code back to original 3-character code
                  sCode = sCode.Substring(0, 3);
               }

               if (vsColumns.Length >= 4)
               {
                  string sDecimals = Txt.NullTrim(vsColumns[3]);
                  if (sDecimals != null)
                  {
                     // A non-numeric value leaves nDecimals at 0, not 2, because TryParse writes 0
                     // on failure.
                     int.TryParse(sDecimals, out nDecimals);
                  }
               }
               if (vsColumns.Length >= 5)
               {
                  sAlternateSymbol = Txt.NullTrim(vsColumns[4]);
               }

               WorldCurrencyInfo aCurrencyInfo = new WorldCurrencyInfo(sCode, sSymbol, sName, nDecimals, nCurrencyType, sAlternateSymbol);
               _AddCurrency(aCurrencyInfo);
            }

            aReader.Close();
         }
         finally
         {
            aStream.Close();
         }

         return true;
      }

      /// <summary>
      /// Works the same way as _LoadCountryNames, for currencies.
      /// </summary>
      static bool _LoadCurrencyNames(string sLanguage)
      {
         Stream aStream = _OpenAsset("CurrencyNames." + sLanguage + ".csv");
         if (aStream == null) return false;

         CsvFile aCsvFile = new CsvFile(',', '\"');

         try
         {
            aCsvFile.Open(aStream, Encoding.UTF8);

            for (; ; )
            {
               CsvValues vRowFields = aCsvFile.ReadLine();
               if (vRowFields == null) break;

               string sCode = vRowFields[0];
               string sName = vRowFields[1];

               // Set the currency name for the loaded currency info
               WorldCurrencyInfo aCurrencyInfo = _FindCurrency(sCode);
               if (aCurrencyInfo != null)
               {
                  aCurrencyInfo.Name = sName;
               }
            }
         }
         catch
         {
            // Ignore failure to load resource
         }
         aCsvFile.Close();
         aStream.Close();

         return true;
      }

      static void _AddCountry(WorldCountryInfo aCountryInfo)
      {
         // A negative result is the complement of the insertion point; for example, ~(-3) = 2. A
         // match inserts the new entry beside the existing one, so duplicates are kept and nothing
         // is replaced.
         int nIndex = g_vCountryInfos.BinarySearch(aCountryInfo);
         if (nIndex < 0) nIndex = ~nIndex;
         g_vCountryInfos.Insert(nIndex, aCountryInfo);
      }

      static void _AddCurrency(WorldCurrencyInfo aCurrencyInfo)
      {
         int nIndex = g_vCurrencyInfos.BinarySearch(aCurrencyInfo);
         if (nIndex < 0) nIndex = ~nIndex;
         g_vCurrencyInfos.Insert(nIndex, aCurrencyInfo);
      }

      static WorldCountryInfo _FindCountry(string sCountryCode)
      {
         if (string.IsNullOrEmpty(sCountryCode)) return null;

         // The probe carries only the code, so a hit depends on the type's default comparison
         // matching it with the stored entry. With duplicates, the entry returned is not
         // determined.
         WorldCountryInfo aCountryInfo = new WorldCountryInfo(sCountryCode);

         int nIndex = g_vCountryInfos.BinarySearch(aCountryInfo);
         if (nIndex >= 0)
         {
            return g_vCountryInfos[nIndex];
         }

         return null;
      }

      static WorldCurrencyInfo _FindCurrency(string sCurrencyCode)
      {
         // Null or empty codes return null without searching.
         if (string.IsNullOrEmpty(sCurrencyCode)) return null;

         WorldCurrencyInfo aCurrencyInfo = new WorldCurrencyInfo(sCurrencyCode);

         int nIndex = g_vCurrencyInfos.BinarySearch(aCurrencyInfo);
         if (nIndex >= 0)
         {
            return g_vCurrencyInfos[nIndex];
         }

         return null;
      }

      static void _AddCurrencies(List<WorldCurrencyInfo> vCurrencies, string sHeading, WorldCurrencyTypes nTypes)
      {
         // Txt.Get returns the key when no text is found, so headings are rarely empty. The main
         // effect is that no heading precedes a section when nothing comes before it.
         if (!string.IsNullOrEmpty(sHeading) && vCurrencies.Count > 0)
         {
            vCurrencies.Add(new WorldCurrencyInfo("---", null, sHeading, 0, WorldCurrencyTypes.None, null));
         }

         // nOfs is taken after the heading, so the sort leaves the heading and earlier entries in
         // place.
         int nOfs = vCurrencies.Count;

         // Add all matching currency types
         foreach (WorldCurrencyInfo aCurrencyInfo in g_vCurrencyInfos)
         {
            if ((aCurrencyInfo.CurrencyType & nTypes) != 0)
            {
               vCurrencies.Add(aCurrencyInfo);
            }
         }

         // Ensure that the remaining list of currency codes is sorted correctly
         vCurrencies.Sort(nOfs, vCurrencies.Count - nOfs, new WorldCurrencyComparer());
      }

      static Stream _OpenAsset(string sFileName)
      {
         try
         {
            // Resource names are the namespace prefix plus the file name, for example
            // "Galvira.World.CurrencyTable.txt". A missing resource gives null.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Galvira.World." + sFileName);
         }
         catch
         {
         }

         // Any exception also gives null, which callers treat like a missing resource.
         return null;
      }

      #endregion

      private const string OEMKEY_DEFAULTCOUNTRYCODE = "OEM_DefaultCountryCode";
      private const string OEMKEY_DEFAULTCURRENCYCODE = "OEM_DefaultCurrencyCode";

      /// <summary>
      /// Never null after the constructor, and it is the same instance held in g_vCountryInfos.
      /// </summary>
      private static WorldCountryInfo g_aDefaultCountry;

      private static WorldCurrencyInfo g_aDefaultCurrency;

      /// <summary>
      /// Sorted by the entries' default comparison; only _AddCountry may insert into it.
      /// </summary>
      private static List<WorldCountryInfo> g_vCountryInfos;

      private static List<WorldCurrencyInfo> g_vCurrencyInfos;

      public const int DEFAULT_CURRENCYDECIMALS = 2;

      public const string EURO_CURRENCYCODE = "EUR";
      public const string EURO_CURRENCYSYMBOL = "€";
      public const string EURO_CURRENCYNAME = "Euro";
      public const int EURO_CURRENCYDECIMALS = 2;

      public const string GERMANY_COUNTRYCODE = "DE";
      public const string GERMANY_COUNTRYNAME = "Deutschland";

      private const string SETTING_CURRENCYCODE = "ModelRegionInfo_CurrencyCode";

      private const string SETTING_MRU_COUNTRYCODES = "WorldInfo_MRU_CountryCodes";
      /// <summary>
      /// Used when nothing is stored. These defaults are also the order shown first in pick lists.
      /// </summary>
      private const string SETTING_MRU_COUNTRYCODES_DEFAULT = "DE,AT,CH";
      private const string SETTING_MRU_CURRENCYCODES = "WorldInfo_MRU_CurrencyCodes";
      private const string SETTING_MRU_CURRENCYCODES_DEFAULT = "EUR,CHF,USD,GBP,JPY";
      /// <summary>
      /// This cap includes the newly used code.
      /// </summary>
      private const int MAXMRUENTRIES = 10;
   }
}
