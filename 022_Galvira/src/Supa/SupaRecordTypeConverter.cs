using System;

namespace Galvira.Supa
{
   /// <summary>
   /// Supa Record Type Converter.
   /// </summary>
   /// 
   public static class SupaRecordTypeConverter
   {
      const string TYPE_ACCT     = "Acct";
      const string TYPE_BAL      = "Bal";
      const string TYPE_PAYMT    = "Paymt";
      const string TYPE_NTRY     = "Ntry";
      const string TYPE_PAYEE    = "Payee";
      const string TYPE_PAYER    = "Payer";
      const string TYPE_INVC     = "Invc";
      const string TYPE_PORTFITEM= "PortfItem";

      /// <summary>
      /// Convert a Supa record type to a string.
      /// </summary>
      /// <param name="nType">A Supa record type.</param>
      /// <returns>A Supa record type string.</returns>
      ///
      public static string ToString(SupaRecordType nType)
      {
         // Values with no case return null, and SupaRecordType.Null is one of them.
         switch (nType) {
            case SupaRecordType.Acct:
               return TYPE_ACCT;

            case SupaRecordType.Bal:
               return TYPE_BAL;

            case SupaRecordType.Paymt:
               return TYPE_PAYMT;

            case SupaRecordType.Ntry:
               return TYPE_NTRY;

            case SupaRecordType.Payee:
               return TYPE_PAYEE;

            case SupaRecordType.Payer:
               return TYPE_PAYER;

            case SupaRecordType.Invc:
               return TYPE_INVC;

            case SupaRecordType.PortfItem:
               return TYPE_PORTFITEM;

            default:
               return null;
         }
      }

      /// <summary>
      /// Convert a Supa record type string to a type.
      /// </summary>
      /// <param name="sType">Supa record type string.</param>
      /// <returns>A Supa record type.</returns>
      ///
      public static SupaRecordType FromString(string sType)
      {
         // Matching is exact and case-sensitive. Any unknown string, including null, gives
         // SupaRecordType.Null and does not throw.
         switch (sType) {
            case TYPE_ACCT:
               return SupaRecordType.Acct;

            case TYPE_BAL:
               return SupaRecordType.Bal;

            case TYPE_PAYMT:
               return SupaRecordType.Paymt;

            case TYPE_NTRY:
               return SupaRecordType.Ntry;

            case TYPE_PAYEE:
               return SupaRecordType.Payee;

            case TYPE_PAYER:
               return SupaRecordType.Payer;

            case TYPE_INVC:
               return SupaRecordType.Invc;

            case TYPE_PORTFITEM:
               return SupaRecordType.PortfItem;

            default:
               return SupaRecordType.Null;
         }
      }
   }
}
