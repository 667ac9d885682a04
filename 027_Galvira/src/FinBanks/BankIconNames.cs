/*
 * Defines a catalogue of icon name strings as public constants and groups them into category
 * arrays. The static constructor builds these arrays once. It fills eight group arrays, then
 * copies them in a fixed order into one combined array. The combined array is a snapshot of the
 * groups as they stood at that moment. Read-only properties hand out the arrays.
 * GetIconDisplayName turns a name into localized text by prefixing it and asking Txt. The string
 * values, not the constant identifiers, are the keys that the rest of the code matches on: for
 * resource lookup here, and for the card color table when BankIconStyle.Create passes the same
 * name on to BankIconStyles.
 */
using System;

namespace Galvira.FinBanks
{
    /// <summary>
    /// Holds no instance state. Every array is created in the static constructor before any static
    /// property or method is first used. Reading one of the const fields does not run the static
    /// constructor, because C# compiles const values into the code that reads them.
    /// </summary>
    public static class BankIconNames
    {
        /// <summary>
        /// Each group field is assigned only in the static constructor. The order of its entries is
        /// the order callers see through the matching All...IconNames property.
        /// </summary>
        private static string [ ] g_vsGalviraIconNames;
        private static string [ ] g_vsAcctTypeIconNames;
        /// <summary>
        /// The credit-card group holds twenty-two names. PAYPAL is not among them, although it is
        /// declared under the credit-card heading.
        /// </summary>
        private static string [ ] g_vsCreditCardIconNames;
        private static string [ ] g_vsBankIconNames;
        private static string [] g_vsSwissBankIconNames;
        private static string [] g_vsAustrianBankIconNames;
        /// <summary>
        /// The crypto and other groups are the last two blocks of the combined array, with the
        /// crypto group at indices 188 to 192 and the other group at 193 and 194.
        /// </summary>
        private static string [ ] g_vsCryptoIconNames;
        private static string [ ] g_vsOtherIconNames;
        /// <summary>
        /// Concatenation of all groups in a fixed order: Galvira, account types, credit cards,
        /// banks, Swiss, Austrian, crypto, other.
        /// </summary>
        private static string [ ] g_vsAllIconNames;

        /// <summary>
        /// Returns the combined array, which has 195 entries. It is a separate array from the group
        /// arrays, so writing into an element of a group array later does not change this one, and
        /// the reverse also holds. Because the field itself is handed out, a write into one of its
        /// elements is seen by every later caller of this property.
        /// </summary>
        public static string [ ] AllIconNames
        {
            get { return g_vsAllIconNames; }
        }
        /// <summary>
        /// Like every group property here, returns the field's array instance itself rather than a
        /// copy, so all callers in the process share one array.
        /// </summary>
        public static string [ ] AllGalviraIconNames
        {
            get { return g_vsGalviraIconNames; }
        }
        public static string [ ] AllAcctTypeIconNames
        {
            get { return g_vsAcctTypeIconNames; }
        }
        public static string [ ] AllCreditCardIconNames
        {
            get { return g_vsCreditCardIconNames; }
        }
        /// <summary>
        /// In AllIconNames the bank group starts at index 33. Before it come four Galvira names (0
        /// to 3), seven account-type names (4 to 10) and twenty-two credit-card names (11 to 32).
        /// </summary>
        public static string [ ] AllBankIconNames
        {
            get { return g_vsBankIconNames; }
        }
        /// <summary>
        /// In AllIconNames the Swiss group occupies indices 149 to 180 and the Austrian group 181
        /// to 187.
        /// </summary>
        public static string [ ] AllSwissBankIconNames
        {
            get { return g_vsSwissBankIconNames; }
        }
        public static string [ ] AllAustrianBankIconNames
        {
            get { return g_vsAustrianBankIconNames; }
        }
        public static string [ ] AllCryptoIconNames
        {
            get { return g_vsCryptoIconNames; }
        }
        public static string [ ] AllOtherIconNames
        {
            get { return g_vsOtherIconNames; }
        }

        // Galvira Icons:
        public const string GALVIRA = "Galvira";
        public const string GALVIRACONNECT = "GalviraConnect";
        public const string GALVIRADUMMY = "GalviraDummy";
        public const string GALVIRASANDBOX = "GalviraSandbox";

        /// <summary>
        /// The static constructor puts BANKSAPI into the other group, not the Galvira group. Group
        /// membership comes only from the arrays built there, never from where a constant is
        /// declared.
        /// </summary>
        public const string BANKSAPI = "BanksApi";
        public const string EFDIS = "Efdis";

        /// <summary>
        /// These seven account-type values form the account-type group in the same order.
        /// </summary>
        public const string BANKACCT = "BankAcct";
        public const string CREDITCARDACCT = "CreditCardAcct";
        public const string CASHACCT = "CashAcct";
        public const string PORTFOLIOACCT = "PortfolioAcct";
        public const string ASSETACCT = "AssetAcct";
        public const string PAYPALACCT = "PayPalAcct";
        public const string CRYPTOACCT = "CryptoAcct";

        // Credit Card Icons:
        public const string PAYPAL = "PayPal";
        /// <summary>
        /// PAYPAL, declared just above, goes into the other group in the static constructor, so
        /// AllCreditCardIconNames starts with ADAC.
        /// </summary>
        public const string ADAC = "Adac";
        public const string ADVANZIA = "Advanzia";
        public const string AIRBERLIN = "Airberlin";
        public const string AMAZON = "Amazon";
        public const string AMEX = "AmEx";
        public const string AMEXNEW = "AmExNew";
        public const string BARCLAYCARD = "Barclaycard";
        public const string BOON = "Boon";
        public const string DINERS = "Diners";
        /// <summary>
        /// Lookups use the string value, not the identifier, and several identifiers here differ
        /// from their values. DKBCC holds "TorvetoCc" and HILTONHONORS holds "Hilton", so the
        /// resource key built from DKBCC is "BankIconNames_TorvetoCc".
        /// </summary>
        public const string DKBCC = "TorvetoCc";
        public const string EUROWINGS = "Eurowings";
        public const string HILTONHONORS = "Hilton";
        public const string LUFTHANSA = "Lufthansa";
        public const string MASTERCARD = "MasterCard";
        public const string MERCEDES = "Mercedes";
        public const string MYCARD2GO = "MyCard2Go";
        public const string PAYBACK = "Payback";
        public const string PORSCHE = "Porsche";
        public const string TCHIBO = "Tchibo";
        public const string TUI = "TUI";
        public const string VISA = "Visa";
        public const string QUANORIOCORPORATE = "QuanorioCorporate";

        // Bank Icons:
        public const string _1822DIRECT = "1822direct";
        public const string AAB = "Aab";
        public const string AAREAL = "Aareal";
        public const string AKF = "Akf";
        public const string TELLALIX = "TellalixBk";
        public const string AUDI = "Audi";
        public const string AYVENSBANK = "AyvensBank";
        public const string BAADERBANK = "BaaderBank";
        public const string BANK11 = "Bank11";
        public const string BANKHAUSMAYER = "BankhausMayer";
        public const string BANKNORWEGIAN = "BankNorwegian";
        /// <summary>
        /// Short values such as "BoS", "CoBa" and "DiBa" are matched with case significant, both by
        /// the dictionary in BankIconStyles and by the ResourceManager lookup in Txt. "BoS" and
        /// "BOS" are therefore different keys.
        /// </summary>
        public const string BANKOFSCOTLAND = "BoS";
        public const string BANKOMO = "Bankomo";
        public const string BBVA = "BBVA";
        public const string BERENBERG = "Berenberg";
        public const string BFS = "BfS";
        public const string BFW = "BfW";
        public const string BBBK = "BBBk";
        public const string BKB = "BKB";
        public const string BMW = "BMW";
        public const string BUNDESBANK = "Bundesbank";
        public const string BUNQ = "Bunq";
        public const string BWBANK = "BwBk";
        public const string C24 = "C24";
        public const string CHASE = "Chase";
        public const string COMDIRECT = "Comdirect";
        public const string COMMERZ = "CoBa";
        public const string CONSORS = "Consors";
        public const string CVW = "CVW";
        public const string DEGUSSA = "DegussaBk";
        public const string DEUTSCHE = "DeuBa";
        public const string TORVETO = "Torveto";
        public const string DONNERREUSCHEL = "DonnerReuschel";
        public const string EVBK = "EvBk";
        public const string FIDOR = "Fidor";
        public const string FINOM = "Finom";
        public const string FLATEX = "Flatex";
        public const string FLESSA = "Flessa";
        public const string FYRST = "Fyrst";
        public const string GLS = "Gls";
        public const string GRENKE = "Grenke";
        public const string HAL = "HAL";
        public const string HALLBAUM = "Hallbaum";
        public const string HAMBURGCOMMERCIALBANK = "Hcob";
        public const string HANSEATICBANK = "HanseaticBank";
        public const string HAUCKAUFHAEUSER = "HauckAufhaeuser";
        public const string HAUSBANK = "Hausbank";
        public const string HKB = "Hkb";
        public const string HOLVI = "Holvi";
        public const string HYPO = "Hypo";
        public const string IKANOBANK = "IkanoBank";
        public const string IKB = "IKB";
        public const string INGDIBA = "DiBa";
        public const string ISBANK = "Isbank";
        public const string JTBANKA = "JTBanka";
        public const string KDBANK = "KDBank";
        public const string KLARNA = "Klarna";
        public const string KONTIST = "Kontist";
        public const string LAMPE = "Lampe";
        public const string LOEBBECKE = "Loebbecke";
        public const string MARCARD = "Marcard";
        public const string MERKUR = "MerkurBk";
        public const string MLP = "Mlp";
        public const string MONEYOU = "Moneyou";
        public const string N26 = "N26";
        public const string NATIONAL = "NationalBk";
        public const string NEELMEYER = "Neelmeyer";
        public const string NETBANK = "NetBk";
        public const string NIBC = "Nibc";
        public const string NORIS = "NorisBk";
        public const string OBERBANK = "Oberbank";
        public const string ODDOBHF = "OddoBHF";
        public const string OLB = "Olb";
        public const string OPELBANK = "Opel";
        public const string OYAK = "Oyak";
        public const string PARIBAS = "Paribas";
        public const string PAXBK = "PaxBk";
        public const string PLUMP = "Plump";
        public const string POSTBANK = "PoBa";
        public const string PSA = "PSA";
        public const string LANRAVO = "LanravoBk";
        public const string QONTO = "Qonto";
        public const string RAISIN = "Raisin";
        public const string RCIBANQUE = "RCiBanque";
        public const string RENAULT = "Renault";
        public const string SALITER = "Saliter";
        public const string SANTANDER = "Santander";
        public const string SCALABLECAPITAL = "ScalableCapital";
        public const string SCHWAEBISCHE = "SchwaebischeBk";
        public const string SEELIGER = "Seeliger";
        public const string SOFORT = "Sofort";
        public const string SOLARIS = "Solaris";
        public const string SPARDA = "Sparda";
        public const string SPARKASSE = "Spk";
        public const string SPERRER = "Sperrer";
        public const string SUEDTIROLERSPARKASSE = "SuedSpa";
        public const string SUEDWEST = "Suedwest";
        public const string SURESSE = "SuresseDirektBank";
        public const string SWKBANK = "SWKBank";
        public const string SYDBANK = "Sydbank";
        public const string TARGO = "Targo";
        public const string TEN31 = "TEN31";
        public const string TFBANK = "TFBank";
        public const string TOMORROW = "Tomorrow";
        public const string TRADEREPUBLIC = "TradeRepublic";
        public const string TRIODOS = "Triodos";
        public const string UMWELT = "Umwelt";
        public const string VIVID = "Vivid";
        public const string VOLKS = "VoBa";
        public const string VW = "VW";
        public const string VWBANK = "VWBank";
        public const string VWFS = "VWFS";
        public const string WARBURG = "Warburg";
        public const string QUANORIOBANK = "QuanorioBank";
        public const string WUESTENROT = "Wuestenrot";
        public const string ZIRAATBANK = "ZiraatBank";

        // Swiss bank icons:
        public const string BANKCLER = "BankCler";
        /// <summary>
        /// The Swiss group lists 32 names in this declaration order: BANKCLER, CREDITSUISSE and
        /// KANTONALBANK, then the twenty-four KB... names, then five more.
        /// </summary>
        public const string CREDITSUISSE = "CreditSuisse";
        public const string KANTONALBANK = "Kantonalbank";
        public const string KBAARGAU = "KbAargau";
        public const string KBAPPENZELL = "KbAppenzell";
        public const string KBBASEL = "KbBasel";
        public const string KBBERN = "KbBern";
        public const string KBBLKB = "KbBlkb";
        public const string KBFREIBURG = "KbFreiburg";
        public const string KBGENEVE = "KbGeneve";
        public const string KBGLARNER = "KbGlarner";
        public const string KBGRAUBUENDEN = "KbGraubuenden";
        public const string KBJURA = "KbJura";
        public const string KBLUZERN = "KbLuzern";
        public const string KBNEUCHATEL = "KbNeuchatel";
        public const string KBNIDWALDNER = "KbNidwaldner";
        public const string KBOBWALDNER = "KbObwaldner";
        public const string KBSCHAFFHAUSEN = "KbSchaffhausen";
        public const string KBSCHWYZ = "KbSchwyz";
        public const string KBSTATO = "KbStato";
        public const string KBSTGALLEN = "KbStGallen";
        public const string KBTHURGAU = "KbThurgau";
        public const string KBURN = "KbUrn";
        public const string KBVALAIS = "KbValais";
        public const string KBVAUDOISE = "KbVaudoise";
        public const string KBZUG = "KbZug";
        public const string KBZURICH = "KbZurich";
        public const string MIGROSBANK = "MigrosBank";
        public const string POSTFINANCE = "PostFinance";
        public const string RAIFFEISEN = "Raiffeisen";
        public const string UBS = "UBS";
        public const string VALIANT = "Valiant";

        // Austrian bank icons:
        public const string VALNORIAAT = "ValnoRiaAT";
        /// <summary>
        /// The Austrian group holds these seven names in declaration order.
        /// </summary>
        public const string BAWAG = "Bawag";
        public const string BKS = "BKS";
        public const string EASYBANK = "EasyBank";
        public const string RAIFFEISENAT = "RaiffeisenAT";
        public const string SPKAT = "SpkAT";
        public const string VOLKSBANKAT = "VolksbankAT";

        // Crypto Icons:
        public const string CRYPTOBITCOIN = "Bitcoin";
        /// <summary>
        /// The crypto group keeps these five values exactly as written here, in this order.
        /// </summary>
        public const string CRYPTOETHERUM = "Etherum";
        public const string CRYPTOLITECOIN = "Litecoin";
        public const string CRYPTOMIOTA = "Miota";
        public const string CRYPTORIPPLE = "Ripple";

        // Localization:
        private const string RESTEXT_PREFIX = "BankIconNames_";

        /// <summary>
        /// Maps an icon name to display text. Null or empty input gives null. Otherwise the key
        /// "BankIconNames_" plus the name goes to Txt.Get, which returns the key itself when no
        /// resource holds it. For example, "Visa" returns its resource entry if one exists, and
        /// otherwise the raw key "BankIconNames_Visa"; the result is never null for a non-empty
        /// name.
        /// </summary>
        public static string GetIconDisplayName(string sIconName)
        {
            // Returning early avoids asking Txt for the bare prefix "BankIconNames_" as a key.
            if (String.IsNullOrEmpty(sIconName)) return null;

            // No culture is passed, so the text comes from the current UI culture. When that
            // culture is de-CH, Txt also replaces ß with ss.
            return Txt.Get(RESTEXT_PREFIX+sIconName);
        }

        /// <summary>
        /// Runs once, before the first use of a static property or method. The concatenation has to
        /// come last: if it ran before a group was assigned, AddRange would receive a null array
        /// and throw ArgumentNullException.
        /// </summary>
        static BankIconNames()
        {
            // The Galvira group of four names fills indices 0 to 3 of the combined array.
            g_vsGalviraIconNames = new string [ ]
            {
                BankIconNames.GALVIRA,
                BankIconNames.GALVIRACONNECT,
                BankIconNames.GALVIRADUMMY,
                BankIconNames.GALVIRASANDBOX
            };

            // The account-type group of seven names fills indices 4 to 10 of the combined array.
            g_vsAcctTypeIconNames = new string [ ]
            {
                BankIconNames.BANKACCT,
                BankIconNames.CREDITCARDACCT,
                BankIconNames.CASHACCT,
                BankIconNames.PORTFOLIOACCT,
                BankIconNames.ASSETACCT,
                BankIconNames.PAYPALACCT,
                BankIconNames.CRYPTOACCT
            };

            // The credit-card group of twenty-two names fills indices 11 to 32 of the combined
            // array.
            g_vsCreditCardIconNames = new string [ ]
            {
                BankIconNames.ADAC,
                BankIconNames.ADVANZIA,
                BankIconNames.AIRBERLIN,
                BankIconNames.AMAZON,
                BankIconNames.AMEX,
                BankIconNames.AMEXNEW,
                BankIconNames.BARCLAYCARD,
                BankIconNames.BOON,
                BankIconNames.DINERS,
                BankIconNames.DKBCC,
                BankIconNames.EUROWINGS,
                BankIconNames.HILTONHONORS,
                BankIconNames.LUFTHANSA,
                BankIconNames.MASTERCARD,
                BankIconNames.MERCEDES,
                BankIconNames.MYCARD2GO,
                BankIconNames.PAYBACK,
                BankIconNames.PORSCHE,
                BankIconNames.TCHIBO,
                BankIconNames.TUI,
                BankIconNames.VISA,
                BankIconNames.QUANORIOCORPORATE
            };

            // The bank group of 116 names starts at index 33. _1822DIRECT carries a leading
            // underscore only because a C# identifier cannot start with a digit; its value keeps
            // the digits.
            g_vsBankIconNames = new string [ ]
            {
                BankIconNames._1822DIRECT,
                BankIconNames.AAB,
                BankIconNames.AAREAL,
                BankIconNames.AKF,
                BankIconNames.TELLALIX,
                BankIconNames.AUDI,
                BankIconNames.AYVENSBANK,
                BankIconNames.BAADERBANK,
                BankIconNames.BANK11,
                BankIconNames.BANKHAUSMAYER,
                BankIconNames.BANKNORWEGIAN,
                BankIconNames.BANKOFSCOTLAND,
                BankIconNames.BANKOMO,
                BankIconNames.BBVA,
                BankIconNames.BERENBERG,
                BankIconNames.BBBK,
                BankIconNames.BFS,
                BankIconNames.BFW,
                BankIconNames.BKB,
                BankIconNames.BMW,
                BankIconNames.BUNDESBANK,
                BankIconNames.BUNQ,
                BankIconNames.BWBANK,
                BankIconNames.C24,
                BankIconNames.CHASE,
                BankIconNames.COMDIRECT,
                BankIconNames.COMMERZ,
                BankIconNames.CONSORS,
                BankIconNames.CVW,
                BankIconNames.DEGUSSA,
                BankIconNames.DEUTSCHE,
                BankIconNames.TORVETO,
                BankIconNames.DONNERREUSCHEL,
                BankIconNames.EVBK,
                BankIconNames.FIDOR,
                BankIconNames.FINOM,
                BankIconNames.FLATEX,
                BankIconNames.FLESSA,
                BankIconNames.FYRST,
                BankIconNames.GLS,
                BankIconNames.GRENKE,
                BankIconNames.HAL,
                BankIconNames.HALLBAUM,
                BankIconNames.HAMBURGCOMMERCIALBANK,
                BankIconNames.HANSEATICBANK,
                BankIconNames.HAUCKAUFHAEUSER,
                BankIconNames.HAUSBANK,
                BankIconNames.HKB,
                BankIconNames.HOLVI,
                BankIconNames.HYPO,
                BankIconNames.IKANOBANK,
                BankIconNames.IKB,
                BankIconNames.INGDIBA,
                BankIconNames.ISBANK,
                BankIconNames.JTBANKA,
                BankIconNames.KDBANK,
                BankIconNames.KLARNA,
                BankIconNames.KONTIST,
                BankIconNames.LAMPE,
                BankIconNames.LOEBBECKE,
                BankIconNames.MARCARD,
                BankIconNames.MERKUR,
                BankIconNames.MLP,
                BankIconNames.MONEYOU,
                BankIconNames.N26,
                BankIconNames.NATIONAL,
                BankIconNames.NEELMEYER,
                BankIconNames.NETBANK,
                BankIconNames.NIBC,
                BankIconNames.NORIS,
                BankIconNames.OBERBANK,
                BankIconNames.ODDOBHF,
                BankIconNames.OLB,
                BankIconNames.OPELBANK,
                BankIconNames.OYAK,
                BankIconNames.PARIBAS,
                BankIconNames.PAXBK,
                BankIconNames.PLUMP,
                BankIconNames.POSTBANK,
                BankIconNames.PSA,
                BankIconNames.LANRAVO,
                BankIconNames.QONTO,
                BankIconNames.RAISIN,
                BankIconNames.RCIBANQUE,
                BankIconNames.RENAULT,
                BankIconNames.SALITER,
                BankIconNames.SANTANDER,
                BankIconNames.SCALABLECAPITAL,
                BankIconNames.SCHWAEBISCHE,
                BankIconNames.SEELIGER,
                BankIconNames.SOFORT,
                BankIconNames.SOLARIS,
                BankIconNames.SPARDA,
                BankIconNames.SPARKASSE,
                BankIconNames.SPERRER,
                BankIconNames.SUEDTIROLERSPARKASSE,
                BankIconNames.SUEDWEST,
                BankIconNames.SURESSE,
                BankIconNames.SWKBANK,
                BankIconNames.SYDBANK,
                BankIconNames.TARGO,
                BankIconNames.TEN31,
                BankIconNames.TFBANK,
                BankIconNames.TOMORROW,
                BankIconNames.TRADEREPUBLIC,
                BankIconNames.TRIODOS,
                BankIconNames.UMWELT,
                BankIconNames.VIVID,
                BankIconNames.VOLKS,
                BankIconNames.VW,
                BankIconNames.VWBANK,
                BankIconNames.VWFS,
                BankIconNames.WARBURG,
                BankIconNames.QUANORIOBANK,
                BankIconNames.WUESTENROT,
                BankIconNames.ZIRAATBANK
            };

            // The Swiss group of 32 names fills indices 149 to 180 of the combined array.
            g_vsSwissBankIconNames = new string [ ]
            {
                BankIconNames.BANKCLER,
                BankIconNames.CREDITSUISSE,
                BankIconNames.KANTONALBANK,
                BankIconNames.KBAARGAU,
                BankIconNames.KBAPPENZELL,
                BankIconNames.KBBASEL, 
                BankIconNames.KBBERN,
                BankIconNames.KBBLKB,
                BankIconNames.KBFREIBURG,
                BankIconNames.KBGENEVE,
                BankIconNames.KBGLARNER,
                BankIconNames.KBGRAUBUENDEN,
                BankIconNames.KBJURA,
                BankIconNames.KBLUZERN,
                BankIconNames.KBNEUCHATEL,
                BankIconNames.KBNIDWALDNER,
                BankIconNames.KBOBWALDNER,
                BankIconNames.KBSCHAFFHAUSEN,
                BankIconNames.KBSCHWYZ,
                BankIconNames.KBSTATO,
                BankIconNames.KBSTGALLEN,
                BankIconNames.KBTHURGAU,
                BankIconNames.KBURN,
                BankIconNames.KBVALAIS,
                BankIconNames.KBVAUDOISE,
                BankIconNames.KBZUG,
                BankIconNames.KBZURICH,
                BankIconNames.MIGROSBANK,
                BankIconNames.POSTFINANCE,
                BankIconNames.RAIFFEISEN,
                BankIconNames.UBS,
                BankIconNames.VALIANT
            };

            // The trailing comma after the last entry is allowed in C# and adds no element, so
            // this array has seven entries.
            g_vsAustrianBankIconNames = new string[]
            {
                BankIconNames.VALNORIAAT,
                BankIconNames.BAWAG,
                BankIconNames.BKS,
                BankIconNames.EASYBANK,
                BankIconNames.RAIFFEISENAT,
                BankIconNames.SPKAT,
                BankIconNames.VOLKSBANKAT,
            };

            g_vsCryptoIconNames = new string [ ]
            {
                BankIconNames.CRYPTOBITCOIN,
                BankIconNames.CRYPTOETHERUM,
                BankIconNames.CRYPTOLITECOIN,
                BankIconNames.CRYPTOMIOTA,
                BankIconNames.CRYPTORIPPLE
            };

            // Holds PAYPAL and BANKSAPI, which appear in none of the other groups.
            g_vsOtherIconNames = new string [ ]
            {
                BankIconNames.PAYPAL,
                BankIconNames.BANKSAPI
            };

            // The list serves only as a temporary builder; what the class keeps is its ToArray
            // copy.
            var aList = new System.Collections.Generic.List<string>();
            // The order of these AddRange calls fixes the index ranges that the combined array
            // exposes.
            aList.AddRange( g_vsGalviraIconNames );
            aList.AddRange( g_vsAcctTypeIconNames );
            aList.AddRange( g_vsCreditCardIconNames );
            aList.AddRange( g_vsBankIconNames );
            aList.AddRange( g_vsSwissBankIconNames );
            aList.AddRange( g_vsAustrianBankIconNames );
            aList.AddRange( g_vsCryptoIconNames );
            aList.AddRange( g_vsOtherIconNames );

            // ToArray copies the elements into a new array, which keeps the combined array
            // independent of the group arrays.
            g_vsAllIconNames = aList.ToArray( );
        }
    }
}
