/*
 * Holds a banking-style transaction: date, amount, payee, memo, and the L field split into
 * account, category and class parts. The reader passes each field line to SetField, which parses
 * dates and amounts through the reader. WriteFields formats the values back through the writer and
 * rebuilds the L value from the three parts.
 */
using System;
using System.Text;

namespace Galvira.Qif
{
   public class QifTransaction : QifDataItem
   {
      public QifDate Date
      {
         get
         {
            return m_tDate;
         }

         set
         {
            m_tDate = value;
         }
      }


      public decimal Amount
      {
         get
         {
            return m_dAmount;
         }

         set
         {
            m_dAmount = value;
         }
      }


      public string Payee
      {
         get
         {
            return m_sPayee;
         }

         set
         {
            m_sPayee = value;
         }
      }
      public string Memo
      {
         get
         {
            return m_sMemo;
         }

         set
         {
            m_sMemo = value;
         }
      }
      public string Category
      {
         get
         {
            return m_sCategory;
         }

         set
         {
            m_sCategory = value;
         }
      }
      public string CategoryAccount
      {
         get
         {
            return m_sCategoryAccount;
         }

         set
         {
            m_sCategoryAccount = value;
         }
      }
      public string CategoryClass
      {
         get
         {
            return m_sCategoryClass;
         }
         set
         {
            m_sCategoryClass = value;
         }
      }


      /// <summary>
      /// Null values are ignored yet reported as accepted, so an empty field line leaves the
      /// earlier value; N, O and unknown letters return false and are not stored.
      /// </summary>
      internal override bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue)
      {
         bool fOK = true;

         if (sFieldValue != null)
         {
            switch (chFieldLetter)
            {
            case 'D':
               // An ambiguous date keeps format Unknown here; the caller must set DateFormat
               // before calling ToDateTime.
               m_tDate = aReader.ParseDate(sFieldValue);
               break;
            case 'T':
               m_dAmount = aReader.ParseAmount(sFieldValue);
               break;
            case 'P':
               m_sPayee = sFieldValue;
               break;
            case 'M':
               m_sMemo = sFieldValue;
               break;
            case 'L':
               _SetCategory(sFieldValue);
               break;
            case 'N':
            case 'O':
            default:
               fOK = false;
               break;
            }
         }
         return fOK;
      }


      /// <summary>
      /// Empty values write no line, so a transaction without category parts has no L line; the
      /// amount is always written, e.g. 0 as "0.00".
      /// </summary>
      internal override void WriteFields(QifWriter aWriter)
      {
         aWriter.WriteField('D', aWriter.FormatDate(m_tDate));
         aWriter.WriteField('T', aWriter.FormatAmount(m_dAmount));
         aWriter.WriteField('P', m_sPayee);
         aWriter.WriteField('M', m_sMemo);
         aWriter.WriteField('L', _GetCategory());
      }

      /// <summary>
      /// Parses "[Account]Category/Class": "[Checking]Groceries/Vac" yields account Checking,
      /// category Groceries and class Vac. All three are cleared first, so a second L line replaces
      /// rather than merges.
      /// </summary>
      private void _SetCategory(string sFieldValue)
      {
         m_sCategory = null;
         m_sCategoryAccount = null;
         m_sCategoryClass = null;

         if (sFieldValue == null || sFieldValue.Length == 0)
            return;

         if (sFieldValue[0] == '[')
         {
            int nIndex = sFieldValue.IndexOf(']');
            // An opening '[' without a closing ']' is rejected.
            if (nIndex < 0)
               throw new QifException();
            m_sCategoryAccount = sFieldValue.Substring(1, nIndex - 1);
            // "[Checking]" alone sets only the account and leaves the category null.
            if (sFieldValue.Length == nIndex + 1)
               return;
            sFieldValue = sFieldValue.Substring(nIndex + 1);
         }

         int nIndexSlash = sFieldValue.IndexOf('/');
         // A slash with nothing after it is kept, so "Food/" becomes category "Food/" with no
         // class.
         if (nIndexSlash >= 0 && sFieldValue.Length > nIndexSlash + 1)
         {
            m_sCategoryClass = sFieldValue.Substring(nIndexSlash + 1);
            sFieldValue = sFieldValue.Substring(0, nIndexSlash);
         }

         m_sCategory = sFieldValue;
      }

      /// <summary>
      /// Joins only the non-empty parts in L order. Account Checking with class Vac and no category
      /// gives "[Checking]/Vac"; with all parts empty the result is "".
      /// </summary>
      private string _GetCategory()
      {
         StringBuilder aOutput = new StringBuilder(80);

         if (m_sCategoryAccount != null &&
             m_sCategoryAccount.Length > 0)
         {
            aOutput.Append('[');
            aOutput.Append(m_sCategoryAccount);
            aOutput.Append(']');
         }

         if (m_sCategory != null &&
             m_sCategory.Length > 0)
            aOutput.Append(m_sCategory);

         if (m_sCategoryClass != null &&
             m_sCategoryClass.Length > 0)
         {
            aOutput.Append('/');
            aOutput.Append(m_sCategoryClass);
         }

         return aOutput.ToString();
      }

      private QifDate m_tDate;

      /// <summary>
      /// Amount expressed in the currency defined for the account where this transaction is held.
      /// </summary>
      private decimal m_dAmount;

      private string m_sPayee, m_sMemo;
      private string m_sCategory, m_sCategoryAccount, m_sCategoryClass;
   }
}
