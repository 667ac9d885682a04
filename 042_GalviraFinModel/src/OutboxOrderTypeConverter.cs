/*
 * Maps outbox order types to and from their string tags, and to icon names, display texts,
 * three-letter abbreviations, batch flags and payment scheme families. GetAllOrderTypes builds the
 * list of types that can be offered, gated by ModelOEM feature flags and ProductGeneration. The
 * other methods are stateless switch lookups that turn one enum value into one derived value.
 * GetOrderType and GetOrderTag are inverse tables: every type GetAllOrderTypes can return has a
 * tag that parses back to the same value. A lookup that finds no match returns None, null or
 * PaymtSchemeType.Null instead of throwing, so callers must handle those fallbacks.
 */
using System.Collections.Generic;
using System.Linq;

using Galvira.Crypto;

namespace Galvira.FinModel
{
    /// <summary>
    /// A static class of extension methods on OutboxOrderType. Adding a new enum value usually
    /// means adding a case to each switch below; otherwise the new value silently falls into that
    /// switch's default result.
    /// </summary>
    public static class OutboxOrderTypeConverter
    {
        /// <summary>
        /// Returns the order types that may be offered under the current ModelOEM settings. The
        /// nine types added first are always included, and each later block is added only when its
        /// flags allow it. At most 36 types come back. No _UNSUPPORTED_ value and never None is in
        /// the result. Each call builds a new array in this fixed order, so the caller may change
        /// it without affecting later calls.
        /// </summary>
        public static OutboxOrderType[] GetAllOrderTypes()
        {
            // Types are appended in a fixed order, and the returned array keeps that order.
            List<OutboxOrderType> lsTypes = new List<OutboxOrderType>();
            lsTypes.Add(OutboxOrderType.SepaSingRemitt);
            lsTypes.Add(OutboxOrderType.SepaInstPaymt);
            lsTypes.Add(OutboxOrderType.IntRemitt);
            lsTypes.Add(OutboxOrderType.IntRemittIso20022);
            lsTypes.Add(OutboxOrderType.SepaInstPaymtReclassification);
            lsTypes.Add(OutboxOrderType.SepaReclassification);
            lsTypes.Add(OutboxOrderType.SepaCancelPostdatedSingRemitt);
            lsTypes.Add(OutboxOrderType.PrepaidLoad);
            lsTypes.Add(OutboxOrderType.CustMsg);
            // Standing order setup, modify and cancel, for both ordinary and instant payment
            // variants, depend only on the standing order flag.
            if(!ModelOEM.NoAcctStos)
            {
                lsTypes.Add(OutboxOrderType.SepaSetupStandingOrder);
                lsTypes.Add(OutboxOrderType.SepaModifyStandingOrder);
                lsTypes.Add(OutboxOrderType.SepaCancelStandingOrder);

                lsTypes.Add(OutboxOrderType.SepaSetupStandingInstPaymt);
                lsTypes.Add(OutboxOrderType.SepaModifyStandingInstPaymt);
                lsTypes.Add(OutboxOrderType.SepaCancelStandingInstPaymt);
            } // if

            // Single direct debits and their postdated cancellations, core and B2B, depend only on
            // the direct debit flag.
            if(!ModelOEM.NoDirDeb)
            {
                lsTypes.Add(OutboxOrderType.SepaSingDirDeb);
                lsTypes.Add(OutboxOrderType.SepaSingDirDebB2B);
                lsTypes.Add(OutboxOrderType.SepaCancelPostdatedSingDirDeb);
                lsTypes.Add(OutboxOrderType.SepaCancelPostdatedSingDirDebB2B);
            } // if

            // Standing direct debits need both features enabled. If either NoAcctStos or NoDirDeb
            // is set, all six types in this block are left out.
            if(!ModelOEM.NoAcctStos && !ModelOEM.NoDirDeb)
            {
                lsTypes.Add(OutboxOrderType.SepaSetupStandingDirDeb);
                lsTypes.Add(OutboxOrderType.SepaModifyStandingDirDeb);
                lsTypes.Add(OutboxOrderType.SepaCancelStandingDirDeb);
                lsTypes.Add(OutboxOrderType.SepaSetupStandingDirDebB2B);
                lsTypes.Add(OutboxOrderType.SepaModifyStandingDirDebB2B);
                lsTypes.Add(OutboxOrderType.SepaCancelStandingDirDebB2B);
            } // if

            // Batch credit transfers need only the batch flag. Batch direct debits are handled in
            // the next block.
            if(!ModelOEM.NoBatch)
            {
                lsTypes.Add(OutboxOrderType.SepaMultRemitt);
                lsTypes.Add(OutboxOrderType.SepaMultInstPaymt);
                lsTypes.Add(OutboxOrderType.MultIntRemitt);
                lsTypes.Add(OutboxOrderType.MultIntRemittIso20022);
            } // if
    
            // Batch direct debits, like standing direct debits, require two features: batch and
            // direct debit.
            if(!ModelOEM.NoBatch && !ModelOEM.NoDirDeb)
            {
                lsTypes.Add(OutboxOrderType.SepaMultDirDeb);
                lsTypes.Add(OutboxOrderType.SepaMultDirDebB2B);
            } // if

            // The pay check sign and cancel pair is added only when pay checks are not disabled.
            if(!ModelOEM.NoAcctPayChecks)
            {
                lsTypes.Add(OutboxOrderType.PayCheckSign);
                lsTypes.Add(OutboxOrderType.PayCheckCancel);
            } // if
            // Acknowledge depends on the account files flag.
            if(!ModelOEM.NoAcctFiles)
            {
                lsTypes.Add(OutboxOrderType.Acknowledge);
            } // if
            // Unlike the other blocks, this one is opt-in. SepaUrgntPaymt appears only when
            // Business is true, not when a "No" flag is false.
            if(ModelOEM.Business)
            {
                lsTypes.Add(OutboxOrderType.SepaUrgntPaymt);
            } // if

            // The threshold is inclusive. For example, a ProductGeneration of 9 or higher adds
            // SepaRejectDebit, and 8 leaves it out.
            if(ModelOEM.ProductGeneration >= 9)
            {
                lsTypes.Add(OutboxOrderType.SepaRejectDebit);
            } // if

            // ToArray copies the list, so the returned array is independent of lsTypes.
            return lsTypes.ToArray();
        } // GetAllOrderTypes


        /// <summary>
        /// Parses a stored order tag back into its enum value. Matching on a string switch is exact
        /// and case-sensitive, so "sepasingremitt" or a tag with surrounding spaces yields None. A
        /// null tag matches no case and also reaches the default.
        /// </summary>
        public static OutboxOrderType GetOrderType(string sOrderTag)
        {
            // Legacy tags still parse, to their _UNSUPPORTED_ values, so stored orders of old
            // kinds can be recognised rather than lost as None.
            switch(sOrderTag)
            {
                // Each tag here must agree with the tag GetOrderTag returns for the same value.
                // Otherwise an order saved under one tag would reload as a different type or as
                // None.
                case "SingRemitt":                      return OutboxOrderType._UNSUPPORTED_SingRemitt;
                case "SingDirDeb":                      return OutboxOrderType._UNSUPPORTED_SingDirDeb;
                case "Reclassification":                return OutboxOrderType._UNSUPPORTED_Reclassification;
                case "EuroPaymt":                       return OutboxOrderType._UNSUPPORTED_EuroPaymt;
                case "SubmitPostdatedSingRemitt":       return OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt;
                case "CancelPostdatedSingRemitt":       return OutboxOrderType._UNSUPPORTED_CancelPostdatedSingRemitt;
                case "SetupStandingOrder":              return OutboxOrderType._UNSUPPORTED_SetupStandingOrder;
                case "ModifyStandingOrder":             return OutboxOrderType._UNSUPPORTED_ModifyStandingOrder;
                case "CancelStandingOrder":             return OutboxOrderType._UNSUPPORTED_CancelStandingOrder;
                case "SepaSingRemitt":                  return OutboxOrderType.SepaSingRemitt;
                case "MultRemitt":                      return OutboxOrderType._UNSUPPORTED_MultRemitt;
                case "MultDirDeb":                      return OutboxOrderType._UNSUPPORTED_MultDirDeb;
                // This tag does not equal the enum name. "InternationalRemitt" maps to IntRemitt,
                // and GetOrderTag writes IntRemitt back as "InternationalRemitt".
                case "InternationalRemitt":             return OutboxOrderType.IntRemitt;
                case "PrepaidLoad":                     return OutboxOrderType.PrepaidLoad;
                case "CustMsg":                         return OutboxOrderType.CustMsg;
                case "SepaSingDirDeb":                  return OutboxOrderType.SepaSingDirDeb;
                case "SepaMultRemitt":                  return OutboxOrderType.SepaMultRemitt;
                case "SepaMultDirDeb":                  return OutboxOrderType.SepaMultDirDeb;
                // The legacy postdated SEPA remittance still parses, but only to its _UNSUPPORTED_
                // value. Its cancellation, SepaCancelPostdatedSingRemitt, is a supported type.
                case "SepaPostdatedSingRemitt":         return OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt;
                case "SepaSetupStandingOrder":          return OutboxOrderType.SepaSetupStandingOrder;
                case "SepaModifyStandingOrder":         return OutboxOrderType.SepaModifyStandingOrder;
                case "SepaCancelStandingOrder":         return OutboxOrderType.SepaCancelStandingOrder;
                case "SepaCancelPostdatedSingRemitt":   return OutboxOrderType.SepaCancelPostdatedSingRemitt;
                case "SepaCancelPostdatedSingDirDeb":   return OutboxOrderType.SepaCancelPostdatedSingDirDeb;
                case "MultIntRemitt":                   return OutboxOrderType.MultIntRemitt;
                case "SepaReclassification":            return OutboxOrderType.SepaReclassification;
                case "SepaSetupStandingDirDeb":         return OutboxOrderType.SepaSetupStandingDirDeb;
                case "SepaModifyStandingDirDeb":        return OutboxOrderType.SepaModifyStandingDirDeb;
                case "SepaCancelStandingDirDeb":        return OutboxOrderType.SepaCancelStandingDirDeb;
                case "PayCheckSign":                    return OutboxOrderType.PayCheckSign;
                case "PayCheckCancel":                  return OutboxOrderType.PayCheckCancel;
                case "SepaInstPaymt":                   return OutboxOrderType.SepaInstPaymt;
                case "SwissRemittCH01":                 return OutboxOrderType._UNSUPPORTED_SwissRemittCH01;
                case "SwissRemittCH02":                 return OutboxOrderType._UNSUPPORTED_SwissRemittCH02;
                case "SwissRemittCH03":                 return OutboxOrderType._UNSUPPORTED_SwissRemittCH03;
                case "SepaUrgntPaymt":                  return OutboxOrderType.SepaUrgntPaymt;
                case "SepaSingDirDebB2B":               return OutboxOrderType.SepaSingDirDebB2B;
                case "SepaMultDirDebB2B":               return OutboxOrderType.SepaMultDirDebB2B;
                case "IntRemittIso20022":               return OutboxOrderType.IntRemittIso20022;
                case "MultIntRemittIso20022":           return OutboxOrderType.MultIntRemittIso20022;
                case "SepaSetupStandingDirDebB2B":      return OutboxOrderType.SepaSetupStandingDirDebB2B;
                case "SepaModifyStandingDirDebB2B":     return OutboxOrderType.SepaModifyStandingDirDebB2B;
                case "SepaCancelStandingDirDebB2B":     return OutboxOrderType.SepaCancelStandingDirDebB2B;
                case "SepaCancelPostdatedSingDirDebB2B":     return OutboxOrderType.SepaCancelPostdatedSingDirDebB2B;
                case "SepaRejectDebit":                 return OutboxOrderType.SepaRejectDebit;
                case "Acknowledge":                     return OutboxOrderType.Acknowledge;

                // These instant payment tags pair with the instant payment types that
                // GetAllOrderTypes offers.
                case "SepaMultInstPaymt":   	     return OutboxOrderType.SepaMultInstPaymt;   	
                case "SepaInstPaymtReclassification":return OutboxOrderType.SepaInstPaymtReclassification;
                case "SepaSetupStandingInstPaymt":   return OutboxOrderType.SepaSetupStandingInstPaymt;   
                case "SepaModifyStandingInstPaymt":   return OutboxOrderType.SepaModifyStandingInstPaymt;   
                case "SepaCancelStandingInstPaymt":  return OutboxOrderType.SepaCancelStandingInstPaymt;

                // Any tag not listed, including null and the empty string, becomes None. Callers
                // cannot tell an unknown tag apart from a missing one.
                default:                                return OutboxOrderType.None;
            } // switch
        } // GetOrderType


        /// <summary>
        /// Produces the string tag used to store an order type and, through GetOrderTypeText, to
        /// look up its display text. For every case, feeding the tag to GetOrderType returns the
        /// same value, with one exception: _UNSUPPORTED_SingDirDeb04. Unknown values, including
        /// None, return null.
        /// </summary>
        public static string GetOrderTag(this OutboxOrderType nOrderType)
        {
            switch(nOrderType)
            {
                case OutboxOrderType._UNSUPPORTED_SingRemitt:                       return "SingRemitt";
                // Two enum values share the tag "SingDirDeb". GetOrderType turns that tag back
                // into _UNSUPPORTED_SingDirDeb, so a _UNSUPPORTED_SingDirDeb04 order reloads as
                // _UNSUPPORTED_SingDirDeb.
                case OutboxOrderType._UNSUPPORTED_SingDirDeb:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb04:                     return "SingDirDeb";
                case OutboxOrderType._UNSUPPORTED_Reclassification:                 return "Reclassification";
                case OutboxOrderType._UNSUPPORTED_EuroPaymt:                        return "EuroPaymt";
                case OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt:        return "SubmitPostdatedSingRemitt";
                case OutboxOrderType._UNSUPPORTED_CancelPostdatedSingRemitt:        return "CancelPostdatedSingRemitt";
                case OutboxOrderType._UNSUPPORTED_SetupStandingOrder:               return "SetupStandingOrder";
                case OutboxOrderType._UNSUPPORTED_ModifyStandingOrder:              return "ModifyStandingOrder";
                case OutboxOrderType._UNSUPPORTED_CancelStandingOrder:              return "CancelStandingOrder";
                case OutboxOrderType.SepaSingRemitt:                                return "SepaSingRemitt";
                case OutboxOrderType._UNSUPPORTED_MultRemitt:                       return "MultRemitt";
                case OutboxOrderType._UNSUPPORTED_MultDirDeb:                       return "MultDirDeb";
                // The stored tag is "InternationalRemitt", not the enum name; see the matching
                // case in GetOrderType.
                case OutboxOrderType.IntRemitt:                                     return "InternationalRemitt";
                case OutboxOrderType.PrepaidLoad:                                   return "PrepaidLoad";
                case OutboxOrderType.CustMsg:                                       return "CustMsg";
                case OutboxOrderType.SepaSingDirDeb:                                return "SepaSingDirDeb";
                case OutboxOrderType.SepaSingDirDebB2B:                             return "SepaSingDirDebB2B";
                case OutboxOrderType.SepaMultRemitt:                                return "SepaMultRemitt";
                case OutboxOrderType.SepaMultDirDeb:                                return "SepaMultDirDeb";
                case OutboxOrderType.SepaMultDirDebB2B:                             return "SepaMultDirDebB2B";
                case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:          return "SepaPostdatedSingRemitt";
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:                 return "SepaCancelPostdatedSingRemitt";
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:                 return "SepaCancelPostdatedSingDirDeb";
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:              return "SepaCancelPostdatedSingDirDebB2B";
                case OutboxOrderType.SepaSetupStandingOrder:                        return "SepaSetupStandingOrder";
                case OutboxOrderType.SepaModifyStandingOrder:                       return "SepaModifyStandingOrder";
                case OutboxOrderType.SepaCancelStandingOrder:                       return "SepaCancelStandingOrder";
                case OutboxOrderType.MultIntRemitt:                                 return "MultIntRemitt";
                case OutboxOrderType.SepaReclassification:                          return "SepaReclassification";
                case OutboxOrderType.SepaSetupStandingDirDeb:                       return "SepaSetupStandingDirDeb";
                case OutboxOrderType.SepaModifyStandingDirDeb:                      return "SepaModifyStandingDirDeb";
                case OutboxOrderType.SepaCancelStandingDirDeb:                      return "SepaCancelStandingDirDeb";
                case OutboxOrderType.PayCheckSign:                                  return "PayCheckSign";
                case OutboxOrderType.PayCheckCancel:                                return "PayCheckCancel";
                case OutboxOrderType.SepaInstPaymt:                                 return "SepaInstPaymt";
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH01:                  return "SwissRemittCH01";
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH02:                  return "SwissRemittCH02";
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH03:                  return "SwissRemittCH03";
                case OutboxOrderType.SepaUrgntPaymt:                                return "SepaUrgntPaymt";
                case OutboxOrderType.IntRemittIso20022:                             return "IntRemittIso20022";
                case OutboxOrderType.MultIntRemittIso20022:                         return "MultIntRemittIso20022";
                case OutboxOrderType.SepaSetupStandingDirDebB2B:                    return "SepaSetupStandingDirDebB2B";
                case OutboxOrderType.SepaModifyStandingDirDebB2B:                   return "SepaModifyStandingDirDebB2B";
                case OutboxOrderType.SepaCancelStandingDirDebB2B:                   return "SepaCancelStandingDirDebB2B";
                case OutboxOrderType.SepaRejectDebit:                               return "SepaRejectDebit";
                case OutboxOrderType.Acknowledge:                                   return "Acknowledge";
                case OutboxOrderType.SepaMultInstPaymt:     	                        return "SepaMultInstPaymt";     
                case OutboxOrderType.SepaInstPaymtReclassification:                 return "SepaInstPaymtReclassification";
                case OutboxOrderType.SepaSetupStandingInstPaymt:  return "SepaSetupStandingInstPaymt";     
                case OutboxOrderType.SepaModifyStandingInstPaymt: return "SepaModifyStandingInstPaymt"; 
                case OutboxOrderType.SepaCancelStandingInstPaymt: return "SepaCancelStandingInstPaymt";

                // None and any value missing above return null. GetOrderTypeText then passes that
                // null on as its lookup key.
                default:                                                            return null;
            } // switch
        } // GetOrderTag


        /// <summary>
        /// Chooses an icon name for an order type by grouping related types under one shared name.
        /// For example, all single remittance variants map to "Remitt", and every cancellation maps
        /// to "CancelOrder". Several types return null on purpose, and so does the default, so
        /// callers must handle a missing icon.
        /// </summary>
        public static string GetIconName(this OutboxOrderType nOrderType)
        {
            switch(nOrderType)
            {
                // The old single, Euro and postdated remittances share the icon of the current
                // SEPA single remittance.
                case OutboxOrderType._UNSUPPORTED_SingRemitt:
                case OutboxOrderType._UNSUPPORTED_EuroPaymt:
                case OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt:
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:      return "Remitt";

                case OutboxOrderType._UNSUPPORTED_SingDirDeb:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb04:
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaSingDirDebB2B:                         return "DirDeb";

                // Every cancel variant shares one icon: postdated or standing, remittance or
                // direct debit, core or B2B, and instant. Which order is being cancelled cannot be
                // told from the icon alone.
                case OutboxOrderType._UNSUPPORTED_CancelPostdatedSingRemitt:
                case OutboxOrderType._UNSUPPORTED_CancelStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                case OutboxOrderType.SepaCancelStandingDirDeb:
                case OutboxOrderType.SepaCancelStandingDirDebB2B:
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                case OutboxOrderType.SepaCancelStandingInstPaymt:      return "CancelOrder";

                // Setting up an ordinary standing order and a standing instant payment uses the
                // same standing order icon.
                case OutboxOrderType._UNSUPPORTED_SetupStandingOrder:
                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaSetupStandingInstPaymt:          return "RemittSto";

                // Modify operations return null, not the icon of their setup counterpart, so these
                // types show no icon. This holds for standing orders, standing direct debits (core
                // and B2B) and standing instant payments.
                case OutboxOrderType._UNSUPPORTED_ModifyStandingOrder:
                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaModifyStandingDirDeb:
                case OutboxOrderType.SepaModifyStandingDirDebB2B:
                case OutboxOrderType.SepaModifyStandingInstPaymt:             return null;

                case OutboxOrderType._UNSUPPORTED_MultRemitt:
                case OutboxOrderType.SepaMultRemitt:                            return "MultRemitt";

                case OutboxOrderType._UNSUPPORTED_MultDirDeb:
                case OutboxOrderType.SepaMultDirDeb:
                // Core and B2B batch direct debits share one icon. The same applies to single
                // direct debits above.
                case OutboxOrderType.SepaMultDirDebB2B:                         return "MultDirDeb";

                // The older and the ISO 20022 international remittance share one icon.
                case OutboxOrderType.IntRemitt:
                case OutboxOrderType.IntRemittIso20022:                         return "IntRemitt";

                // Batch international remittances reuse the SEPA batch remittance icon, not a
                // batch version of "IntRemitt".
                case OutboxOrderType.MultIntRemitt:
                case OutboxOrderType.MultIntRemittIso20022:                     return "MultRemitt";

                // Reclassification of ordinary and instant payments shares one icon.
                case OutboxOrderType._UNSUPPORTED_Reclassification:
                case OutboxOrderType.SepaReclassification:
                case OutboxOrderType.SepaInstPaymtReclassification:             return "RemittReclass";

                case OutboxOrderType.SepaSetupStandingDirDeb:
                case OutboxOrderType.SepaSetupStandingDirDebB2B:                return "DirDebSto";

                // Pay check types have no icon. They are among the types GetAllOrderTypes can
                // offer that still return null here.
                case OutboxOrderType.PayCheckSign:
                case OutboxOrderType.PayCheckCancel:                            return null;

                case OutboxOrderType.SepaInstPaymt:                         return "InstPaymt";

                // The three Swiss legacy types have no icon.
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH01:      
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH02:
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH03:              return null;

                case OutboxOrderType.SepaUrgntPaymt:                            return "UrgntPaymt";

                case OutboxOrderType.SepaRejectDebit:                           return "ToolReject";

                case OutboxOrderType.Acknowledge:                               return "ToolDocAck";

                case OutboxOrderType.SepaMultInstPaymt:                     return "MultInstPaymt";

                // PrepaidLoad and CustMsg have their own names with a "Remitt" prefix, not the
                // plain "Remitt" icon.
                case OutboxOrderType.PrepaidLoad:                                    return "RemittPrepaidLoad";
                case OutboxOrderType.CustMsg:                                        return "RemittCustMsg";
                // None and any value without a case return null, the same as the explicit null
                // groups.
                default:                                                            return null;
            } // switch
        } // GetIconName


        /// <summary>
        /// Display text comes from Txt.Get, keyed by the stored order tag. A type therefore needs a
        /// GetOrderTag case before it can have its own text, and a renamed tag changes the text key
        /// as well.
        /// </summary>
        public static string GetOrderTypeText(this OutboxOrderType nOrderType)
        {
            return Txt.Get(GetOrderTag(nOrderType));
        } // GetOrderTypeText


        /// <summary>
        /// Maps each order type to a fixed three-character code. Almost every code is distinct; the
        /// two legacy single direct debit values share one. Unknown values, including None, return
        /// null.
        /// </summary>
        public static string GetOrderTypeAbbr(this OutboxOrderType nOrderType)
        {
            switch(nOrderType)
            {
                case OutboxOrderType._UNSUPPORTED_SingRemitt:                   return "UEB";
                // Both legacy single direct debit values share one abbreviation, matching their
                // shared tag in GetOrderTag.
                case OutboxOrderType._UNSUPPORTED_SingDirDeb:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb04:                 return "LAS";
                case OutboxOrderType._UNSUPPORTED_Reclassification:             return "UMB";
                case OutboxOrderType._UNSUPPORTED_EuroPaymt:                    return "ESU";
                case OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt:    return "TUE";
                case OutboxOrderType._UNSUPPORTED_CancelPostdatedSingRemitt:    return "TUL";
                case OutboxOrderType._UNSUPPORTED_SetupStandingOrder:           return "DAE";
                case OutboxOrderType._UNSUPPORTED_ModifyStandingOrder:          return "DAN";
                case OutboxOrderType._UNSUPPORTED_CancelStandingOrder:          return "DAL";
                case OutboxOrderType.SepaSingRemitt:                            return "CCS";
                case OutboxOrderType._UNSUPPORTED_MultRemitt:                   return "SUB";
                case OutboxOrderType._UNSUPPORTED_MultDirDeb:                   return "SLA";
                case OutboxOrderType.IntRemitt:                                 return "AUB";
                case OutboxOrderType.PrepaidLoad:                                return "PPD";
                case OutboxOrderType.CustMsg:                                    return "KDM";
                case OutboxOrderType.SepaSingDirDeb:                            return "DSE";
                case OutboxOrderType.SepaSingDirDebB2B:                         return "BSE";
                case OutboxOrderType.SepaMultRemitt:                            return "CCM";
                case OutboxOrderType.SepaMultDirDeb:                            return "DME";
                case OutboxOrderType.SepaMultDirDebB2B:                         return "BME";
                case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:      return "CSE";
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:             return "CSL";
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:             return "DSL";
                case OutboxOrderType.SepaSetupStandingOrder:                    return "CDE";
                case OutboxOrderType.SepaModifyStandingOrder:                   return "CDN";
                case OutboxOrderType.SepaCancelStandingOrder:                   return "CDL";
                case OutboxOrderType.MultIntRemitt:                             return "AZV";
                case OutboxOrderType.SepaReclassification:                      return "CUM";
                case OutboxOrderType.SepaSetupStandingDirDeb:                   return "DDE";
                case OutboxOrderType.SepaModifyStandingDirDeb:                  return "DDN";
                case OutboxOrderType.SepaCancelStandingDirDeb:                  return "DDL";
                case OutboxOrderType.PayCheckSign:                              return "ZDF";
                case OutboxOrderType.PayCheckCancel:                            return "ZDL";
                case OutboxOrderType.SepaInstPaymt:                             return "IPZ"; 

                // The Swiss legacy types use CH plus their digit, unlike the other codes.
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH01:              return "CH1";
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH02:              return "CH2";
                case OutboxOrderType._UNSUPPORTED_SwissRemittCH03:              return "CH3";

                case OutboxOrderType.SepaUrgntPaymt:                            return "URG";
                case OutboxOrderType.IntRemittIso20022:                         return "AUP";
                case OutboxOrderType.MultIntRemittIso20022:                     return "AXC";

                case OutboxOrderType.SepaSetupStandingDirDebB2B:                return "BDE";
                case OutboxOrderType.SepaModifyStandingDirDebB2B:               return "BDN";
                case OutboxOrderType.SepaCancelStandingDirDebB2B:               return "BDL";
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:          return "BSL";

                case OutboxOrderType.SepaRejectDebit:                           return "DSW";

                case OutboxOrderType.Acknowledge:                               return "QTG";

                // Batch and single instant payments have separate codes, following the pattern of
                // the single and batch SEPA remittance codes above.
                case OutboxOrderType.SepaMultInstPaymt:     	                return "IPM";   	

                case OutboxOrderType.SepaInstPaymtReclassification:             return "CUI";
                case OutboxOrderType.SepaSetupStandingInstPaymt:  return "IPD";     
                case OutboxOrderType.SepaModifyStandingInstPaymt: return "IDA"; 
                case OutboxOrderType.SepaCancelStandingInstPaymt: return "IDL";
                // Any value not listed, including None, has no abbreviation and yields null.
                default:                                                        return null;
            } // switch
        } // GetOrderTypeAbbr


        /// <summary>
        /// Reports whether an order type is a batch order holding several transactions. Exactly
        /// eight values return true: the two legacy batch types and the six batch types that
        /// GetAllOrderTypes offers when NoBatch is off. Single, standing, cancel and all other
        /// types return false, as does None.
        /// </summary>
        public static bool IsMultOrderType(this OutboxOrderType nOrderType)
        {
            switch(nOrderType)
            {
                case OutboxOrderType._UNSUPPORTED_MultRemitt:
                case OutboxOrderType._UNSUPPORTED_MultDirDeb:
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.MultIntRemitt:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.MultIntRemittIso20022:
                case OutboxOrderType.SepaMultInstPaymt:
                    // Legacy batch types count as batch here too, so code that reads old stored
                    // orders treats them the same way as current ones.
                    return true;
                default:
                    return false;
            } // switch
        } // IsMultOrderType


        /// <summary>
        /// Groups order types by payment scheme. The same scheme is returned for the single, batch,
        /// standing, cancel and reclassification forms of one payment kind. Types that carry no
        /// payment of their own fall to PaymtSchemeType.Null, such as PrepaidLoad, CustMsg, pay
        /// checks, Acknowledge and SepaRejectDebit, as do most legacy values.
        /// </summary>
        public static PaymtSchemeType GetPaymtSchemeType(this OutboxOrderType nOutboxOrderType)
        {
            switch(nOutboxOrderType)
            {
                // SEPA credit transfer covers single and batch remittances, standing orders,
                // postdated cancellations and reclassification. Instant variants are handled in
                // their own group below.
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                case OutboxOrderType.SepaReclassification:
                    return PaymtSchemeType.SepaCreditTransfer;

                // Core SEPA direct debits, single, batch, standing and postdated cancel, are kept
                // apart from the B2B variants in the next group.
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                case OutboxOrderType.SepaSetupStandingDirDeb:
                case OutboxOrderType.SepaModifyStandingDirDeb:
                case OutboxOrderType.SepaCancelStandingDirDeb:
                    return PaymtSchemeType.SepaDirectDebitCore;

                case OutboxOrderType.SepaSingDirDebB2B:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.SepaSetupStandingDirDebB2B:
                case OutboxOrderType.SepaModifyStandingDirDebB2B:
                case OutboxOrderType.SepaCancelStandingDirDebB2B:
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                    return PaymtSchemeType.SepaDirectDebitB2B;

                // Instant payments, including their reclassification and standing forms, have
                // their own scheme, separate from ordinary SEPA credit transfer.
                case OutboxOrderType.SepaInstPaymt:
                case OutboxOrderType.SepaMultInstPaymt:
                case OutboxOrderType.SepaInstPaymtReclassification:
                case OutboxOrderType.SepaSetupStandingInstPaymt:
                case OutboxOrderType.SepaModifyStandingInstPaymt:
                case OutboxOrderType.SepaCancelStandingInstPaymt:
                    return PaymtSchemeType.SepaInstantCreditTransfer;

                case OutboxOrderType.SepaUrgntPaymt:
                    return PaymtSchemeType.GbicUrgentCreditTransfer;
                
                // The two international remittance families map to different schemes. The older
                // types map here, and the ISO 20022 types map to the next case.
                case OutboxOrderType.IntRemitt:
                case OutboxOrderType.MultIntRemitt:
                    return PaymtSchemeType.DtazvCreditTransfer;

                case OutboxOrderType.IntRemittIso20022:
                case OutboxOrderType.MultIntRemittIso20022:
                    return PaymtSchemeType.GbicForeignCreditTransfer;

                // Only these two legacy values carry a scheme. Every other _UNSUPPORTED_ value
                // falls to the default.
                case OutboxOrderType._UNSUPPORTED_SingRemitt:
                case OutboxOrderType._UNSUPPORTED_Reclassification:
                    return PaymtSchemeType.DtausCreditTransfer;

                // None, non-payment types and unlisted values all give PaymtSchemeType.Null, so a
                // Null result alone does not show which of these cases applied.
                default: 
                    return PaymtSchemeType.Null;
            } // switch
        } // GetPaymtSchemeType

    } // class OutboxOrderTypeConverter
} // namespace Galvira.FinModel
