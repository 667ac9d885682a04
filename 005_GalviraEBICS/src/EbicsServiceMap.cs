/*
 * Keeps tables of service records for several countries and serves them through maps keyed by each
 * record's OrderType. The type initializer builds two shared maps. Default merges the DE, CH and
 * AT tables in that order, and Generic holds a six-record table. CreateServiceMap builds a fresh
 * map from one country's table and then tops it up with the DE table. AddRecord never overwrites
 * unless asked, so the table loaded first wins whenever two tables share an OrderType. Lookups run
 * either by OrderType, as a dictionary hit, or by service, as a scan that asks each record's
 * MatchService; CreateService and GetOrderType wrap these two directions.
 */
using System;
using System.IO.Compression;
using System.Diagnostics.Contracts;
using System.Collections.Generic;

using Galvira.Sepa;

namespace Galvira.EBICS
{
    //#########################################################################
    //### EbicsServiceMap Class                                             ###
    //#########################################################################
    //###                                                                   ###
    //#########################################################################

    public class EbicsServiceMap
    {
        //################################
        //### Static Constructor
        //################################

        static EbicsServiceMap()
        {
            // Static field initializers run before this body, so all the record tables below
            // already exist when these builders read them. Building the maps in the declarations
            // of these two fields instead would run before the later table initializers and read
            // null arrays.
            g_aDefaultServiceMap = _CreateDefaultServiceMap();
            // Generic is built from its own table only and shares no records with Default.
            g_aGenericServiceMap = _CreateGenericServiceMap();
        }

        //################################
        //### Static
        //################################

        public static EbicsServiceMap Default { get { return g_aDefaultServiceMap; } }

        /// <summary>
        /// Both shared maps are exposed as the same instances to every caller, so an AddRecord call
        /// on either one changes what every other user of Default or Generic sees from then on.
        /// </summary>
        public static EbicsServiceMap Generic { get { return g_aGenericServiceMap; } }

        /// <summary>
        /// Assigned once in the type initializer; there is no setter, but the map it points to
        /// stays mutable through AddRecord.
        /// </summary>
        private static EbicsServiceMap                  g_aDefaultServiceMap;
        private static EbicsServiceMap                  g_aGenericServiceMap;

        /// <summary>
        /// Read by CreateServiceMap for "AT", where it is loaded before the DE table so its records
        /// take precedence for a shared OrderType. It is also the last table merged into Default,
        /// so there it only contributes OrderTypes that neither DE nor CH already supplied. Because
        /// it goes through the array constructor, two records with the same OrderType in it make
        /// CreateServiceMap("AT") throw.
        /// </summary>
        private static EbicsServiceMapRecord[] g_vKnownEbicsServicesAT = new EbicsServiceMapRecord[]
        {
            new EbicsServiceMapRecord( "CCT", "BTU", "SCT", "AT", "|VOO", "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "CTV", "BTU", "SCT", "AT", "VOI",  "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "CCU", "BTU", "SCT", "AT", "URG",  "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "CIP", "BTU", "SCI", "AT", "|VOO", "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "CIV", "BTU", "SCI", "AT", "VOI",  "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "CDD", "BTU", "SDD", "AT", "COR",  "pain.008", null,  null, null  ),
            new EbicsServiceMapRecord( "CDB", "BTU", "SDD", "AT", "B2B",  "pain.008", null,  null, null  ),
            new EbicsServiceMapRecord( "AXZ", "BTU", "XCT", "AT", null,   "pain.001", null,  null, null  ),
            new EbicsServiceMapRecord( "RFT", "BTU", "RFT", "AT", null,   "mt101",    null,  null, null  ),
            new EbicsServiceMapRecord( "STA", "BTD", "EOP", "AT", null,   "mt940",    null,  null, null  ),
            new EbicsServiceMapRecord( "VMK", "BTD", "STM", "AT", null,   "mt942",    null,  null, null  ),
            new EbicsServiceMapRecord( "C53", "BTD", "EOP", "AT", null,   "camt.053", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "C54", "BTD", "STM", "AT", null,   "camt.054", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "C52", "BTD", "STM", "AT", null,   "camt.052", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "BKA", "BTD", "EOP", "AT", null,   "pdf",      "ZIP", null, null  ),
            new EbicsServiceMapRecord( "C86", "BTD", "REP", "BIL", null,  "camt.086", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "CRZ", "BTD", "REP", "AT", "SCT",  "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "CDZ", "BTD", "REP", "AT", "SDD",  "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "DKI", "BTD", "OTH", "BIL", "DKI", "misc",     null,  null, null  ),
            new EbicsServiceMapRecord( "VPZ", "BTD", "REP", "AT", "VOP",  "pain.002", "ZIP", null, null  ),
        };


        /// <summary>
        /// Serves both "CH" and "LI" through CreateServiceMap and is the second table merged into
        /// Default, after DE and before AT. Records whose OrderType DE already holds are skipped in
        /// Default but win in a CH or LI map, where this table is loaded first. Within this table
        /// each OrderType must be unique, or the array constructor throws.
        /// </summary>
        private static EbicsServiceMapRecord[] g_vKnownEbicsServicesCH = new EbicsServiceMapRecord[]
        {
            new EbicsServiceMapRecord( "C52", "BTD", "STM", "DE",  null, "camt.052", "ZIP", "02",  null  ),
            new EbicsServiceMapRecord( "C53", "BTD", "EOP", "DE",  null, "camt.053", "ZIP", "02",  null  ),
            new EbicsServiceMapRecord( "C54", "BTD", "STM", "DE",  null, "camt.054", "ZIP", "02",  null  ),
            new EbicsServiceMapRecord( "CDD", "BTU", "SDD", "GLB", "COR", "pain.008", null,  "02",  null  ),
            new EbicsServiceMapRecord( "CDZ", "BTD", "PSR", "GLB", "SDD", "pain.002", "ZIP", "03",  null  ),
            new EbicsServiceMapRecord( "RFT", "BTU", "RFT", "GLB", null,  "mt101",    null,   null, null  ),
            new EbicsServiceMapRecord( "SDD", "BTU", "SDD", "GLB", "B2B", "pain.008", null, "02", null        ),
            new EbicsServiceMapRecord( "STA", "BTD", "EOP", "DE",  null,  "mt940",    null,  null, null  ),
            new EbicsServiceMapRecord( "VMK", "BTD", "STM", "DE",  null,  "mt942",    null, null,  null  ),
            new EbicsServiceMapRecord( "XE2", "BTU", "MCT", "CH", null, "pain.001",  null, "03", null       ),
            new EbicsServiceMapRecord( "XE3", "BTU", "SDD", "CH", null, "pain.008",  null, "02", null       ),
            new EbicsServiceMapRecord( "XE4", "BTU", "SDD", "CH", "XB2B", "pain.008",  null, "02", null       ),
            new EbicsServiceMapRecord( "XET", "BTU", "SCT", "GLB", null,  "pain.001", null, "03", null        ),
            new EbicsServiceMapRecord( "XG1", "BTU", "MCT", "CGI", "XCH",  "pain.001", null, "03", null        ),
            new EbicsServiceMapRecord( "XG2", "BTD", "PSR", "CGI", "XCH", "pain.002", null, "03", null       ),
            new EbicsServiceMapRecord( "XL1", "BTU", "DDD", "CH", null, "ta875",  null, null, null       ),
            new EbicsServiceMapRecord( "XL2", "BTU", "DDD", "CH", "XB2B", "ta875",  null, null, null       ),
            new EbicsServiceMapRecord( "XL3", "BTU", "DDD", "CH", null, "pain.008",  null,  "02",  null       ),
            new EbicsServiceMapRecord( "XL4", "BTU", "DDD", "CH", "XB2B", "pain.008",  null, "02", null       ),
            new EbicsServiceMapRecord( "XL5", "BTU", "DDD", "BIL", "CH001COR", "pain.008",  null, "02", null       ),
            new EbicsServiceMapRecord( "XL6", "BTU", "DDD", "BIL", "CH001B2B", "pain.008",  null, "02", null       ),
            new EbicsServiceMapRecord( "YE1", "BTU", "MCT", "BIL", "CH000ZA1", "pain.001", null , "03", null       ),
            new EbicsServiceMapRecord( "YE4", "BTU", "MCT", "BIL", "CH000ZA4", "pain.001", null , "03", null       ),
            new EbicsServiceMapRecord( "YE5", "BTU", "MCT", "BIL", "CH000ZA5", "pain.001",  null, "03", null       ),
            new EbicsServiceMapRecord( "YE6", "BTU", "MCT", "BIL", "CH000ZA6", "pain.001", null, "03", null        ),
            new EbicsServiceMapRecord( "Z01", "BTD", "PSR", "CH", null,   "pain.002", "ZIP", "03", null       ),
            new EbicsServiceMapRecord( "Z02", "BTD", "PSR", "BIL", "CH003Z02",   "pain.002", null,  "03", null       ),
            new EbicsServiceMapRecord( "Z03", "BTD", "PSR", "BIL", "CH003Z03",   "pain.002", null,  "03", null       ),
            new EbicsServiceMapRecord( "Z04", "BTD", "PSR", "BIL", "CH003Z04",   "pain.002", null,  "03", null       ),
            new EbicsServiceMapRecord( "Z52", "BTD", "STM", "CH", null,  "camt.052", "ZIP", "04",  null       ),
            new EbicsServiceMapRecord( "Z53", "BTD", "EOP", "CH", null,  "camt.053", "ZIP", "04", null        ),
            new EbicsServiceMapRecord( "Z54", "BTD", "REP", "CH", null, "camt.054", "ZIP", "04",  null       ),
            new EbicsServiceMapRecord( "Z92", "BTU", "RFT", "GLB", null, "mt192",    null,  null, null        ),
            new EbicsServiceMapRecord( "Z96", "BTD", "PSR", "GLB", null, "mt196",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAA", "BTD", "FXC", "GLB", null, "mt300",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAB", "BTD", "FXC", "GLB", null, "mt305",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAD", "BTD", "FXC", "GLB", null, "mt330",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAE", "BTD", "FXC", "GLB", null, "mt350",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAG", "BTD", "STR", "GLB", null, "mt515",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAH", "BTD", "SSM", "GLB", null, "mt535",    "ZIP",   null, null      ),
            new EbicsServiceMapRecord( "ZAI", "BTD", "SES", "GLB", null, "mt544",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAJ", "BTD", "SES", "GLB", null, "mt545",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAK", "BTD", "SES", "GLB", null, "mt546",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAL", "BTD", "SES", "GLB", null, "mt547",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAM", "BTD", "SES", "GLB", null, "mt548",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAN", "BTD", "SEV", "GLB", null, "mt566",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZAU", "BTD", "FXC", "GLB", null,  "mt320",   null,  null, null        ),
            new EbicsServiceMapRecord( "ZAV", "BTD", "SSM", "GLB", null,  "mt536",   "ZIP",   null, null      ),
            new EbicsServiceMapRecord( "ZAW", "BTD", "SES", "GLB", null,  "mt599",   null,  null, null        ),
            new EbicsServiceMapRecord( "ZAX", "BTD", "PMC", "GLB", null,  "mt600",   null,  null, null        ),
            new EbicsServiceMapRecord( "ZAY", "BTD", "EOP", "GLB", null,  "mt950",   null,  null, null        ),
            new EbicsServiceMapRecord( "ZDF", "BTD", "DAR", "CH", null,  "documents", "ZIP",  null, null        ),
            new EbicsServiceMapRecord( "ZE1", "BTD", "EOP", "CH", "XISR",  "camt.054", "ZIP", "04", null      ),
            new EbicsServiceMapRecord( "ZE2", "BTD", "STM", "CH", "XISR",  "camt.054", "ZIP", "04", null      ),
            new EbicsServiceMapRecord( "ZK1", "BTD", "STM", "GLB", null,   "mt900",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZK2", "BTD", "STM", "GLB", null,   "mt910",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZK3", "BTD", "EOP", "CH", null,   "mt940",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZK4", "BTD", "STM", "CH", null,   "mt942",    null,  null, null        ),
            new EbicsServiceMapRecord( "ZM1", "BTD", "STR", "GLB", null,   "mt506",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM2", "BTD", "STR", "GLB", null,   "mt509",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM3", "BTD", "STR", "GLB", null,   "mt513",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM4", "BTD", "SES", "GLB", null,   "mt516",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM5", "BTD", "SSM", "GLB", null,   "mt537",    "ZIP",   null, null     ),
            new EbicsServiceMapRecord( "ZM6", "BTD", "SEV", "GLB", null,   "mt564",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM7", "BTD", "SEV", "GLB", null,   "mt568",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZM8", "BTD", "SES", "GLB", null,   "mt590",    "ZIP",   null, null     ),
            new EbicsServiceMapRecord( "ZM9", "BTD", "PMC", "GLB", null,   "mt601",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZMA", "BTD", "PMC", "GLB", null,   "mt608",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZMB", "BTD", "REP", "GLB", null,   "mt941",    "ZIP",   null, null     ),
            new EbicsServiceMapRecord( "ZMC", "BTD", "REP", "GLB", null,   "mt990",    null,  null, null       ),
            new EbicsServiceMapRecord( "ZQ2", "BTD", "STM", "CH", "XQRR", "camt.054", "ZIP", "04", null       ),
            new EbicsServiceMapRecord( "ZQR", "BTD", "EOP", "CH", "XQRR", "camt.054", "ZIP", "04", null       ),
            new EbicsServiceMapRecord( "ZR2", "BTD", "STM", "CH", "XSCR", "camt.054", "ZIP", "04", null       ),
            new EbicsServiceMapRecord( "ZRF", "BTD", "EOP", "CH", "XSCR", "camt.054", "ZIP", "04", null       ),
            new EbicsServiceMapRecord( "ZS2", "BTD", "REP", "CH", "XDCI", "camt.054", "ZIP", "04",  null      ),
            new EbicsServiceMapRecord( "ZS3", "BTD", "EOP", "CH", "XDDD", "camt.054", "ZIP", "04",  null      ),
            new EbicsServiceMapRecord( "ZS4", "BTD", "EOP", "CH", null, "camt.054", "ZIP", "04",  null          ),
            new EbicsServiceMapRecord( "ZS6", "BTD", "STM", "CH", "XDDD", "camt.054", "ZIP", "04",  null      ),
            new EbicsServiceMapRecord( "ZS7", "BTD", "STM", "CH", null, "camt.054", "ZIP", "04",  null          ),
            new EbicsServiceMapRecord( "ZZ3", "BTD", "EOP", "BIL", "CH001IMG", "camt.053", "ZIP", "04", null      ),
            new EbicsServiceMapRecord( "ZZ4", "BTD", "REP", "BIL", "CH001IMG", "camt.054", "ZIP", "04", null      ),
            new EbicsServiceMapRecord( "ZZ9", "BTD", "EOP", "BIL", "CH001IMG", "mt940", "ZIP", null, null      ),
        };

        /// <summary>
        /// Read only by CreateServiceMap for "FR"; it is not merged into Default, so these records
        /// are reachable only through a map built for FR, where they take precedence over DE
        /// records with the same OrderType.
        /// </summary>
        private static EbicsServiceMapRecord[] g_vKnownEbicsServicesFR = new EbicsServiceMapRecord[]
        {
            new EbicsServiceMapRecord( "CCT", "BTU", "SCT", "GLB", null, "pain.001", "XML", null, null ),
            new EbicsServiceMapRecord( "AXZ", "BTU", "XCT", "GLB", null, "pain.001", "XML", null, null ),

            new EbicsServiceMapRecord( "CDB", "BTU", "SDD", "GLB", "B2B", "pain.008", "XML", null, null ),
            new EbicsServiceMapRecord( "CDD", "BTU", "SDD", "GLB", "COR", "pain.008", "XML", null, null ),

            new EbicsServiceMapRecord( "C53", "BTD", "EOP", "GLB", null, "camt.053", "XML", "02", "001"  ),
            new EbicsServiceMapRecord( "C52", "BTD", "STM", "GLB", null, "camt.052", "XML", "02", "001"  ),
			new EbicsServiceMapRecord( "STA", "BTD", "EOP", "GLB", null, "mt940", null, null, null        ),
			new EbicsServiceMapRecord( "VMK", "BTD", "STM", "GLB", null, "mt942", null, null, null        ),
        };


        /// <summary>
        /// Base table for every country map. It is the whole map for "DE", the fallback merged
        /// after the country table for AT, CH, LI and FR, and the first table in Default, so its
        /// records win there over CH and AT for any shared OrderType. Since CreateServiceMap("DE")
        /// passes it to the array constructor, a repeated OrderType in this table makes that call
        /// throw.
        /// </summary>
        private static EbicsServiceMapRecord[] g_vKnownEbicsServicesDE = new EbicsServiceMapRecord[]
        {
            new EbicsServiceMapRecord( "CDB", "BTU", "SDD", null, "B2B", "pain.008", null, null, null  ),
            new EbicsServiceMapRecord( "CDD", "BTU", "SDD", null, "COR", "pain.008", null, null, null  ),
            new EbicsServiceMapRecord( "CIT", "BTU", "SCT", null, "0CIT", "pain.001", null, null, null  ),
            new EbicsServiceMapRecord( "CIB", "BTU", "SDD", null, "0CIB", "pain.008", null, null, null  ),
            new EbicsServiceMapRecord( "CID", "BTU", "SDD", null, "0CID", "pain.008", null, null, null  ),
            new EbicsServiceMapRecord( "CCT", "BTU", "SCT", null, "|VOO", "pain.001", null, null, null  ),
            new EbicsServiceMapRecord( "CIP", "BTU", "SCI", "|DE", "|VOO", "pain.001", null, null, null ),
            new EbicsServiceMapRecord( "CCC", "BTU", "SCT", "DE", "|VOO", "pain.001", "XML", null, null),
            new EbicsServiceMapRecord( "CCS", "BTU", "SCT", "DE", "|VOO", "pain.001", "SVC", null, null),
            new EbicsServiceMapRecord( "CTV", "BTU", "SCT", null, "VOI", "pain.001", null, null, null  ),
            new EbicsServiceMapRecord( "CIV", "BTU", "SCI", null, "VOI", "pain.001", null, null, null  ),
            new EbicsServiceMapRecord( "VCS", "BTU", "SCT", "DE", "VOI", "pain.001", "SVC", null, null),
            new EbicsServiceMapRecord( "CIS", "BTU", "SCI", "DE", "|VOO", "pain.001", "SVC", null, null),
            new EbicsServiceMapRecord( "VIS", "BTU", "SCI", "DE", "VOI", "pain.001", "SVC", null, null),
            new EbicsServiceMapRecord( "VPZ", "BTD", "REP", "DE", "VOP", "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "CU3", "BTU", "RTP", "DE", null, "pain.013", null, null, null    ),
            new EbicsServiceMapRecord( "CD3", "BTD", "RTP", "DE", null, "pain.013", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "CD4", "BTD", "RTP", "DE", null, "pain.014", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "CU4", "BTU", "RTP", "DE", null, "pain.014", "XML", null, null   ),
            new EbicsServiceMapRecord( "C2C", "BTU", "SDD", "DE", "B2B", "pain.008", "XML", null, null  ),
            new EbicsServiceMapRecord( "CDC", "BTU", "SDD", "DE", "COR", "pain.008", "XML", null, null  ),
            new EbicsServiceMapRecord( "CBC", "BTD", "REP", "DE", "SDD", "pain.002", "XML", null, null  ),
            new EbicsServiceMapRecord( "CDZ", "BTD", "REP", "DE", "SDD", "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "CIZ", "BTD", "REP", "DE", "SCI", "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "CRC", "BTD", "REP", "DE", "SCT", "pain.002", "XML", null, null  ),
            new EbicsServiceMapRecord( "CRZ", "BTD", "REP", "DE", "SCT", "pain.002", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "C5N", "BTD", "STM", "DE", "SCI", "camt.054", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "AZV", "BTU", "XCT", "DE", null, "dtazv", null, null, null       ),
            new EbicsServiceMapRecord( "AXZ", "BTU", "XCT", "DE", null, "pain.001", null, null, null    ),
            new EbicsServiceMapRecord( "AXS", "BTD", "REP", "DE", "XCT", "pain.002", null, null, null  ),
            new EbicsServiceMapRecord( "T04", "BTD", "REP", "SWF", "XCT", "trck.004", null, null, null  ),
            new EbicsServiceMapRecord( "EAB", "BTD", "EDC", "DE", null, "dtaea", null, null, null       ),
            new EbicsServiceMapRecord( "EAD", "BTD", "EDC", "DE", null, "dtaead", null, null, null      ),
            new EbicsServiceMapRecord( "EAR", "BTU", "EDC", "DE", null, "dtaear", null, null, null      ),
            new EbicsServiceMapRecord( "AIA", "BTU", "IDC", "DE", null, "dtalc", null, null, null       ),
            new EbicsServiceMapRecord( "AID", "BTU", "IDC", "DE", null, "dtalca", null, null, null      ),
            new EbicsServiceMapRecord( "AKA", "BTD", "IDC", "DE", null, "dtalcr", null, null, null      ),
            new EbicsServiceMapRecord( "AKD", "BTD", "IDC", "DE", null, "dtalcd", null, null, null      ),
            new EbicsServiceMapRecord( "GFB", "BTD", "GUA", "DE", null, "gfb", null, null, null         ),
            new EbicsServiceMapRecord( "GFK", "BTU", "GUA", "DE", null, "gfk", null, null, null         ),
            new EbicsServiceMapRecord( "GUB", "BTD", "GUA", "DE", null, "gub", null, null, null         ),
            new EbicsServiceMapRecord( "GUK", "BTU", "GUA", "DE", null, "guk", null, null, null         ),
            new EbicsServiceMapRecord( "C53", "BTD", "EOP", "DE", null, "camt.053", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "STA", "BTD", "EOP", "DE", null, "mt940", null, null, null       ),
            new EbicsServiceMapRecord( "C52", "BTD", "STM", "DE", null, "camt.052", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "C54", "BTD", "STM", "DE", null, "camt.054", "ZIP", null, null  ),
            new EbicsServiceMapRecord( "VMK", "BTD", "STM", "DE", null, "mt942", null, null, null       ),
            new EbicsServiceMapRecord( "BKA", "BTD", "EOP", "DE", null, "pdf", "ZIP", null, null        ),
            new EbicsServiceMapRecord( "BKI", "BTD", "DAR", "DE", null, "pdf", "ZIP", null, null        ),
            new EbicsServiceMapRecord( "CCU", "BTU", "XCT", "DE", "URG", "pain.001", null, null, null   ),
            new EbicsServiceMapRecord( "C29", "BTD", "REP", "DE", null, "camt.029", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "C55", "BTU", "SCT", "DE", null, "camt.055", null, null, null    ),
            new EbicsServiceMapRecord( "C07", "BTU", "SDD", null, null, "pain.007", null, null, null    ),
            new EbicsServiceMapRecord( "CC7", "BTU", "SDD", "DE", null, "pain.007", "XML", null, null   ),
            new EbicsServiceMapRecord( "C86", "BTD", "REP", "DE", null, "camt.086", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "CK7", "BTU", "SCC", "BGR", null, "pain.007", "SVC", null, null  ),
            new EbicsServiceMapRecord( "CK8", "BTU", "SCC", "BGR", null, "pain.008", "SVC", null, null  ),
            new EbicsServiceMapRecord( "CX7", "BTU", "SCC", "BGR", null, "pain.007", null, null, null   ),
            new EbicsServiceMapRecord( "CX8", "BTU", "SCC", "BGR", null, "pain.008", null, null, null   ),
            new EbicsServiceMapRecord( "C2S", "BTU", "SDD", "DE", "B2B", "pain.008", "SVC", null, null  ),
            new EbicsServiceMapRecord( "CDS", "BTU", "SDD", "DE", "COR", "pain.008", "SVC", null, null  ),
            new EbicsServiceMapRecord( "C7S", "BTU", "SDD", "DE", null, "pain.007", "SVC", null, null   ),
            new EbicsServiceMapRecord( "DDG", "BTD", "OTH", null, null, "mt300", null, null, null       ),
            new EbicsServiceMapRecord( "DHB", "BTU", "OTH", null, null, "mt300", null, null, null       ),
            new EbicsServiceMapRecord( "RFT", "BTU", "RFT", null, null, "mt101", null, null, null       ),
            new EbicsServiceMapRecord( "INT", "BTU", "XCT", null, null, "mt100", null, null, null       ),
            new EbicsServiceMapRecord( "IDD", "BTU", "XDD", null, null, "mt104", null, null, null       ),
            new EbicsServiceMapRecord( "AEA", "BTU", "EDC", null, null, "mt799", null, null, null       ),
            new EbicsServiceMapRecord( "B07", "BTU", "BAM", null, null, "acmt.007", null, null, null    ),
            new EbicsServiceMapRecord( "B10", "BTD", "BAM", "DE", null, "acmt.010", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "B11", "BTD", "BAM", "DE", null, "acmt.011", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "B13", "BTU", "BAM", null, null, "acmt.013", null, null, null    ),
            new EbicsServiceMapRecord( "B14", "BTD", "BAM", "DE", null, "acmt.014", "ZIP", null, null   ),
            new EbicsServiceMapRecord( "B15", "BTU", "BAM", null, null, "acmt.015", null, null, null    ),
            new EbicsServiceMapRecord( "B17", "BTU", "BAM", null, null, "acmt.017", null, null, null    ),
            new EbicsServiceMapRecord( "B19", "BTU", "BAM", null, null, "acmt.019", null, null, null    ),
            new EbicsServiceMapRecord( "B22", "BTU", "BAM", null, null, "acmt.022", null, null, null    ),
            new EbicsServiceMapRecord( "B99", "BTU", "BAM", "DE", null, "misc", "ZIP", null, null       ),
            new EbicsServiceMapRecord( "WPA", "BTD", "OTH", "DE", "0WPA", "mt5xx", null, null, null     ),
            new EbicsServiceMapRecord( "WPC", "BTD", "OTH", "DE", "0WPC", "mt5xx", null, null, null     ),
            new EbicsServiceMapRecord( "CD1", "BTU", "SDD", "BIL", "0CD1", "pain.008", null, null, null ),
            new EbicsServiceMapRecord( "C1C", "BTU", "SDD", "BIL", "0C1C", "pain.008", "XML", null, null),
            new EbicsServiceMapRecord( "C1S", "BTU", "SDD", "BIL", "0C1S", "pain.008", "SVC", null, null),
            new EbicsServiceMapRecord( "WSS", "BTD", "OTH", "DE", null, "wssparam", null, null, null    ),
            new EbicsServiceMapRecord( "XIP", "BTU", "SCI", "BIL", "0XIP", "pain.001", null, null, null ),

        };

        /// <summary>
        /// Source of the Generic map only; it is loaded through _AddServiceMapRecords, so a
        /// repeated OrderType here would be skipped silently instead of throwing.
        /// </summary>
        private static EbicsServiceMapRecord[] g_vGenericEbicsServices = new EbicsServiceMapRecord[]
        {
            new EbicsServiceMapRecord( "C53", "BTD", "EOP", "*", null, "camt.053", "ZIP",  null, null  ),
            new EbicsServiceMapRecord( "C52", "BTD", "STM", "*", null, "camt.052", "ZIP",  null, null  ),
            new EbicsServiceMapRecord( "BKA", "BTD", "EOP", "*", null, "pdf", "ZIP",       null, null  ),
            new EbicsServiceMapRecord( "CCT", "BTU", "SCT", "*", "|VOO", "pain.001", null, null, null  ),
            new EbicsServiceMapRecord( "CDD", "BTU", "SDD", "*", "COR", "pain.008", null,  null, null  ),
            new EbicsServiceMapRecord( "CDB", "BTU", "SDD", "*", "B2B", "pain.008", null,  null, null  ),
        };

        //################################
        //### Private
        //################################

        private Dictionary<string, EbicsServiceMapRecord>   m_vServiceMap;

        //################################
        //### Constructors
        //################################

        public EbicsServiceMap()
        {
            // The dictionary uses the default string comparer, so OrderType keys are matched
            // ordinally and case-sensitively: "cct" would not find a record stored under "CCT".
            m_vServiceMap = new Dictionary<string, EbicsServiceMapRecord>();
        }

        /// <summary>
        /// Chaining to this() creates the dictionary before AddRecord is called below.
        /// </summary>
        public EbicsServiceMap( EbicsServiceMapRecord[] vRecords ) : this()
        {
            if( vRecords == null )
            {
                throw new ArgumentNullException( "vRecords" );
            }

            foreach( EbicsServiceMapRecord aRecord in vRecords )
            {
                // Unlike _AddServiceMapRecords, this constructor treats a repeated OrderType as an
                // error. Records added before the repeat are lost with the half-built map when the
                // exception propagates, so the caller never gets a partial map.
                if( !AddRecord( aRecord ) )
                {
                    throw new ArgumentException( "Duplicate OrderType", "vRecords" );
                }
            }
        }

        /// <summary>
        /// Returns a new, independent map on each call, so changes to one result do not reach other
        /// results or the shared Default map. The record objects themselves are the instances held
        /// in the static tables.
        /// </summary>
        public static EbicsServiceMap CreateServiceMap( string sCountryCode )
        {
            if( sCountryCode == null )
            {
                throw new ArgumentNullException( "sCountryCode" );
            }

            // Any code this check rejects fails with an ArgumentException before the switch is
            // reached. A code it accepts but the switch does not list ends up returning null.
            if( !SepaUtil.IsValidCountryCode( sCountryCode ) )
            {
                throw new ArgumentException();
            }

            // Stays null for any accepted country code other than DE, AT, CH, LI or FR, so callers
            // must handle a null map.
            EbicsServiceMap aServiceMap = null;

            // The switch compares strings exactly, so only these upper-case spellings select a
            // table; any other spelling that passes validation falls through and returns null.
            switch( sCountryCode )
            {
                case "DE":
                    // DE has no second table, so this map holds exactly the DE records, and a
                    // duplicate OrderType in that table surfaces here as an ArgumentException.
                    aServiceMap = new EbicsServiceMap( g_vKnownEbicsServicesDE );
                    break;

                case "AT":
                    aServiceMap = new EbicsServiceMap( g_vKnownEbicsServicesAT );
                    // DE records are added after the country table and without replacement, so
                    // they fill in only OrderTypes that the AT table lacks. For an OrderType
                    // present in both tables, the AT record stays.
                    _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesDE );
                    break;

                case "CH":
                // LI shares the CH case and gets the same table and the same DE fallback.
                case "LI":
                    aServiceMap = new EbicsServiceMap( g_vKnownEbicsServicesCH );
                    _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesDE );
                    break;

                case "FR":
                    aServiceMap = new EbicsServiceMap( g_vKnownEbicsServicesFR );
                    // Same layering as AT: FR records first, then any DE record whose OrderType FR
                    // does not define.
                    _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesDE );
                    break;
            }

            return aServiceMap;
        }

        /// <summary>
        /// Adds a service map record.
        /// </summary>
        /// <param name="aRecord">The record to add.</param>
        /// <param name="fReplace">Whether an existing record with the same OrderType is replaced.</param>
        /// <returns>
        /// Returns <b>true</b> if the record has been added.
        /// Returns <b>false</b> the record has not been added and either the
        /// record has been replaced (if fReplace == true), or a record with 
        /// the same OrderType value already exists in the map (if fReplace == false).
        /// </returns>
        public bool AddRecord( EbicsServiceMapRecord aRecord, bool fReplace = false )
        {
            if( aRecord == null )
            {
                throw new ArgumentNullException( "aRecord" );
            }

            // The OrderType is the only key; records that differ in every other property still
            // collide when their OrderType matches.
            string sOrderType = aRecord.OrderType;

            if( String.IsNullOrEmpty( sOrderType ) )
            {
                throw new ArgumentException();
            }

            // A new OrderType is inserted and reported as added; every later path returns false.
            if( !m_vServiceMap.ContainsKey( sOrderType ) )
            {
                m_vServiceMap.Add( sOrderType, aRecord );
                return true;
            }

            // With fReplace the stored record is overwritten, yet the method still returns false.
            // For example, adding a record with OrderType "CCT" to a map that already has one
            // returns false whether fReplace is true, and the map then holds the new record, or
            // false, and the old record is kept.
            if( fReplace )
            {
                m_vServiceMap[ sOrderType ] = aRecord;
            }

            return false;
        }

        /// <summary>
        /// Validates the code before looking it up, so a malformed order type throws instead of
        /// simply returning null.
        /// </summary>
        public EbicsServiceMapRecord FindByOrderType( string sOrderType )
        {
            if( sOrderType == null )
            {
                throw new ArgumentNullException( "sOrderType" );
            }

            if( !EbicsUtil.IsValidOrderType( sOrderType ) )
            {
                throw new ArgumentException( "Invalid OrderType specification.", "sOrderType" );
            }

            EbicsServiceMapRecord aRecord;
            // On a miss TryGetValue leaves aRecord at null, which is what the caller receives for
            // an OrderType the map does not hold.
            m_vServiceMap.TryGetValue( sOrderType, out aRecord );

            return aRecord;
        }

        public EbicsServiceMapRecord FindByService( EbicsService aService )
        {
            // Passes a null admin order type through to MatchService, so the match here depends
            // only on the service.
            return FindByService( null, aService );
        }

        /// <summary>
        /// Unlike the OrderType lookup, this scans every record and stops at the first one whose
        /// MatchService accepts the pair, so the cost grows with the size of the map.
        /// sAdminOrderType is not validated here and may be null.
        /// </summary>
        public EbicsServiceMapRecord FindByService( string sAdminOrderType, EbicsService aService )
        {
            if( aService == null )
            {
                throw new ArgumentNullException( "aService" );
            }

            EbicsServiceMapRecord aFoundRecord = null;

            // The result is the first match in the dictionary's enumeration order. The Dictionary
            // contract does not specify that order, so when several records accept the same
            // service, which one is returned is not tied to the order of the source tables.
            foreach( var aRecord in m_vServiceMap.Values )
            {
                if( aRecord.MatchService( sAdminOrderType, aService ) )
                {
                    aFoundRecord = aRecord;
                    break;
                }
            }

            return aFoundRecord;
        }

        /// <summary>
        /// Returns null both for a null service and for a service that no record matches; it never
        /// throws on its own.
        /// </summary>
        public string GetOrderType( EbicsService aService )
        {
            string sOrderType = null;

            if( aService != null )
            {   EbicsServiceMapRecord aRecord = FindByService( aService );
                // The null-conditional yields null when FindByService found no record.
                sOrderType = aRecord?.OrderType;
            }

            return sOrderType;
        }

        /// <summary>
        /// Unlike the overload above, the admin order type is required and validated, while the
        /// service may be null.
        /// </summary>
        public string GetOrderType( string sAdminOrderType, EbicsService aService )
        {
            if( sAdminOrderType== null )
            {
                throw new ArgumentNullException( "sAdminOrderType" );
            }

            if( !EbicsUtil.IsValidOrderType( sAdminOrderType ) )
            {
                throw new ArgumentException( sAdminOrderType, "sAdminOrderType" );
            }

            string sOrderType = null;

            if( aService != null )
            {
                // With a service, the admin order type takes part in the match, and the result is
                // the matching record's OrderType or null.
                EbicsServiceMapRecord aRecord = FindByService( sAdminOrderType, aService);
                sOrderType = aRecord?.OrderType;
            }
            else if( sAdminOrderType != "BTU" && sAdminOrderType != "BTD" )
            {
                // Without a service, any admin order type other than "BTU" or "BTD" is treated as
                // the order type itself and returned unchanged, for example "STA" comes back as
                // "STA". "BTU" or "BTD" with no service gives null.
                sOrderType = sAdminOrderType;
            }
            
            return sOrderType;
        }

        public EbicsService CreateService( string sOrderType )
        {
            EbicsService aService = null;

            // A null order type returns null without an exception, while a non-null but malformed
            // one throws.
            if( sOrderType != null )
            {   if( !EbicsUtil.IsValidOrderType( sOrderType ) )
                {
                    throw new ArgumentException( "Invalid OrderType specification.", "sOrderType" );
                }

                // Only OrderTypes present in this map produce a service; an unknown but
                // well-formed code returns null.
                EbicsServiceMapRecord aRecord = FindByOrderType( sOrderType );

                if( aRecord != null )
                {
                    // A new EbicsService object is created on each call, around the record found
                    // in this map.
                    aService = new EbicsService( aRecord, "Service" );
                }
            }

            return aService;
        }

        //################################
        //### Private Methods
        //################################

        private static void _AddServiceMapRecords( EbicsServiceMap aServiceMap, EbicsServiceMapRecord[] vRecords )
        {
            // Each caller here passes one of the static tables. The boolean from AddRecord is
            // ignored, so a record whose OrderType is already in the map is skipped without an
            // error and the earlier record is kept.
            foreach( var aRecord in vRecords )
            {
                aServiceMap.AddRecord( aRecord );
            }
        }

        private static EbicsServiceMap _CreateDefaultServiceMap()
        {
            // Starts from an empty map so that the merge order below alone decides which table
            // wins for a shared OrderType.
            EbicsServiceMap aServiceMap = new EbicsServiceMap();

            // DE is loaded first, so for any OrderType that DE shares with CH or AT, Default holds
            // the DE record; CH then fills the remaining gaps before AT does.
            _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesDE );
            _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesCH );
            _AddServiceMapRecords( aServiceMap, g_vKnownEbicsServicesAT );

            return aServiceMap;
        }

        private static EbicsServiceMap _CreateGenericServiceMap()
        {
            // Uses the same skip-on-duplicate loading as Default, drawing only on the generic
            // table.
            EbicsServiceMap aServiceMap = new EbicsServiceMap();

            _AddServiceMapRecords( aServiceMap, g_vGenericEbicsServices );

            return aServiceMap;
        }
}
}
