/*
 * Looks up display text by key in two resource tables embedded in this assembly: a
 * platform-specific table and a shared one. The static constructor builds both managers once,
 * before any lookup runs. TryGet checks the platform table first, then the shared table. Get and
 * Format build on TryGet and fall back to the key itself. NullTrim normalizes user or resource
 * text. The nested constants give callers compile-time checked key names.
 */
using System;
using System.Resources;
using System.Reflection;

namespace Galvira.BankingForms
{
    internal sealed class Txt
    {
        private const string  PLATFORM    = "Win32";
        private const string  BASENAME    = "Galvira.BankingForms";
        private const string  RESOURCE    = "Text";

        /// <summary>
        /// Holds the base-name table "Galvira.BankingForms.Text", the fallback when the platform
        /// table lacks a key.
        /// </summary>
        private static ResourceManager  g_aSharedTextResource;
        /// <summary>
        /// Checked before the shared table, so an entry here overrides a shared entry with the same
        /// key.
        /// </summary>
        private static ResourceManager  g_aPlatformTextResource;

        static Txt()
        {
            Assembly  aAssembly;

            aAssembly = Assembly.GetExecutingAssembly();

            // Both managers read from the executing assembly, so the resources must be embedded in
            // this assembly under these base names.
            g_aSharedTextResource = new ResourceManager(BASENAME + "." + RESOURCE, aAssembly);
            // Base name becomes "Galvira.BankingForms.Win32.Text".
            g_aPlatformTextResource = new ResourceManager(BASENAME + "." + PLATFORM + "." + RESOURCE, aAssembly);
        }

        public static string Get(string sResName)
        {
            // An empty or null key yields null rather than the key, unlike a missing key.
            if (String.IsNullOrEmpty(sResName)) return null;

            // For any non-empty key the result is never null; a key found in neither table, such
            // as "Banking_InProgress", comes back as the text "Banking_InProgress".
            return TryGet(sResName) ?? sResName;        //! Fallback just returns key
        }

        public static string TryGet(string sResName)
        {
            if (String.IsNullOrEmpty(sResName)) return null;

            // Each GetString call resolves against the current UI culture and yields null when the
            // key is absent, so the shared lookup runs only after a platform miss.
            return g_aPlatformTextResource.GetString(sResName) ??
                    g_aSharedTextResource.GetString(sResName);
        }

        /// <summary>
        /// Trimmed text, or null for null or blank text (as the other libraries' Txt have it).
        /// </summary>
        public static string NullTrim(string s)
        {
            // For example, "  Acct 1 " becomes "Acct 1", while "   " becomes null.
            if (s != null)
            {
                s = s.Trim();

                // Ensure empty strings become null
                if (s.Length == 0) s = null;
            }

            return s;
        }

        public static string Format(string sResName, params object[] vaParams)
        {
            // The resolved text is the format pattern, so {0}, {1} are filled from vaParams in
            // order; a missing key makes the key string itself the pattern. A null or empty key
            // gives String.Format a null pattern, which it rejects with an ArgumentNullException,
            // so callers must pass a real key.
            return String.Format(Txt.Get(sResName), vaParams);
        }

        /// <summary>
        /// Text keys as constants (Txt.R.Key is the key "Key"), as the panels name them.
        /// </summary>
        internal static class R
        {
            /// <summary>
            /// Each value equals its own name, so a typo in a key fails at compile time instead of
            /// silently showing the key.
            /// </summary>
            public const string Banking_InProgress                            = "Banking_InProgress";
            public const string Banking_CannotCreateCreateIniLetter           = "Banking_CannotCreateCreateIniLetter";
            public const string Banking_FailedToCreateIniLetter               = "Banking_FailedToCreateIniLetter";
            public const string Banking_IniLetterFileName                     = "Banking_IniLetterFileName";
            public const string Payments_KeyManagement_ConfirmKeyBlockFinTS   = "Payments_KeyManagement_ConfirmKeyBlockFinTS";
            public const string Payments_KeyManagement_ConfirmKeyBlockEBICS   = "Payments_KeyManagement_ConfirmKeyBlockEBICS";
            public const string Payments_KeyManagement_ConfirmKeyBlock        = "Payments_KeyManagement_ConfirmKeyBlock";
            public const string Payments_KeyManagement_ConfirmKeyChangeFinTS  = "Payments_KeyManagement_ConfirmKeyChangeFinTS";
            public const string Payments_KeyManagement_ConfirmKeyChangeEBICS  = "Payments_KeyManagement_ConfirmKeyChangeEBICS";
            public const string Payments_KeyManagement_ConfirmKeyChange       = "Payments_KeyManagement_ConfirmKeyChange";
            public const string Payments_KeyManagement_ConfirmKeyUpgradeFinTS = "Payments_KeyManagement_ConfirmKeyUpgradeFinTS";
            public const string Payments_KeyManagement_ConfirmKeyUpgradeEBICS = "Payments_KeyManagement_ConfirmKeyUpgradeEBICS";
            public const string Payments_KeyManagement_ConfirmKeyUpgrade      = "Payments_KeyManagement_ConfirmKeyUpgrade";
            public const string CommandAcctAddGroup_Name                      = "CommandAcctAddGroup_Name";
            public const string CommandAcctNew_Name                           = "CommandAcctNew_Name";
            public const string NewEbicsStartPanel_Heading                    = "NewEbicsStartPanel_Heading";
            public const string NewEbicsStartPanel_NewKeysPrimaryText         = "NewEbicsStartPanel_NewKeysPrimaryText";
            public const string NewEbicsStartPanel_NewKeysSecondaryText       = "NewEbicsStartPanel_NewKeysSecondaryText";
            public const string NewEbicsStartPanel_ImportKeysPrimaryText      = "NewEbicsStartPanel_ImportKeysPrimaryText";
            public const string NewEbicsStartPanel_ImportKeysSecondaryText    = "NewEbicsStartPanel_ImportKeysSecondaryText";
            public const string NewEbicsStartPanel_SmartCardPrimaryText       = "NewEbicsStartPanel_SmartCardPrimaryText";
            public const string NewEbicsStartPanel_SmartCardSecondaryText     = "NewEbicsStartPanel_SmartCardSecondaryText";
        }
    }
}
