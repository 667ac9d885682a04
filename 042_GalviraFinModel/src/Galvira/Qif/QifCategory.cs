namespace Galvira.Qif
{
   public class QifCategory : QifDataItem
   {
      public string Name
      {
         get
         {
            return m_sName;
         }

         set
         {
            m_sName = value;
         }
      }


      public string Description
      {
         get
         {
            return m_sDescription;
         }

         set
         {
            m_sDescription = value;
         }
      }


      /// <summary>
      /// Indicates if this is an income category or expense category.
      /// Default is expense category.
      /// </summary>
      public bool Income
      {
         get
         {
            return m_fIncome;
         }

         set
         {
            m_fIncome = value;
         }
      }


      /// <summary>
      /// 'E' and 'I' carry no value; the letter alone sets the flag, and the last one seen wins.
      /// </summary>
      internal override bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue)
      {
         bool fOK = true;
         switch (chFieldLetter)
         {
         case 'N':
            m_sName = sFieldValue;
            break;
         case 'D':
            m_sDescription = sFieldValue;
            break;
         case 'E':
            m_fIncome = false;
            break;
         case 'I':
            m_fIncome = true;
            break;
         default:
            fOK = false;
            break;
         }
         return fOK;
      }


      internal override void WriteFields(QifWriter aWriter)
      {
         aWriter.WriteField('N', m_sName);
         aWriter.WriteField('D', m_sDescription);

         // Always writes exactly one of the two marker lines, so an unset flag is written as an
         // expense.
         aWriter.WriteField(m_fIncome ? 'I' : 'E');
      }

      private string m_sName;
      private string m_sDescription;
      private bool m_fIncome;
   }
}
