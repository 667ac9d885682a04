/*
 * Holds the name and description of a QIF account block; the reader fills it through SetField and
 * the writer emits it as N and D lines.
 */
namespace Galvira.Qif
{
   public class QifAccount : QifDataItem
   {
      public string Name
      {
         set
         {
            m_sName = value;
         }

         get
         {
            return m_sName;
         }
      }


      public string Description
      {
         set
         {
            m_sDescription = value;
         }

         get
         {
            return m_sDescription;
         }
      }


      /// <summary>
      /// Letters other than N and D return false and change nothing; the reader discards that
      /// result, so such lines are dropped.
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
         default:
            fOK = false;
            break;
         }
         return fOK;
      }


      /// <summary>
      /// Empty or null values produce no line, so an unnamed account writes only the terminator
      /// added by WriteDataItem.
      /// </summary>
      internal override void WriteFields(QifWriter aWriter)
      {
         aWriter.WriteField('N', m_sName);
         aWriter.WriteField('D', m_sDescription);
      }

      private string m_sName;
      private string m_sDescription;
   }
}
