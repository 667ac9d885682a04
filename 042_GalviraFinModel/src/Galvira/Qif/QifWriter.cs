/*
 * Emits QIF text. The caller writes a "!Type:" header with WriteType and then each record with
 * WriteDataItem, which lets the item write its field lines and closes it with "^". Lines always
 * end in CRLF, whatever the platform default. The type header must come before records of that
 * kind, since the writer does not check the order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galvira.Qif
{
   public sealed class QifWriter : IDisposable
   {
      /// <summary>
      /// The file is overwritten, not appended to, encoded as code page 1252, and owned so that
      /// Dispose closes it.
      /// </summary>
      public QifWriter(string sFilename)
      {
         StreamWriter aTextWriter = new StreamWriter(sFilename, false, Encoding.GetEncoding(1252));

         m_aTextWriter = aTextWriter;
         m_aTextWriter.NewLine = "\r\n";
         m_fOwnTextWriter = true;
      }

      /// <summary>
      /// NewLine is changed on the caller's writer as well, and that writer is left open by
      /// Dispose.
      /// </summary>
      public QifWriter(TextWriter aTextWriter)
      {
         if (aTextWriter == null)
            throw new ArgumentNullException();
         m_aTextWriter = aTextWriter;
         m_aTextWriter.NewLine = "\r\n";
         m_fOwnTextWriter = false;
      }

      public void Dispose()
      {
         if (m_aTextWriter != null && m_fOwnTextWriter)
         {
            m_aTextWriter.Close();
            m_fOwnTextWriter = false;
         }
      }

      public void Close()
      {
         Dispose();
      }

      public void WriteType(QifDataType aDataType)
      {
         m_aTextWriter.WriteLine("!Type:" + _GetDataTypeString(aDataType));
      }

      /// <summary>
      /// Null or empty values write nothing, so optional fields vanish instead of appearing as bare
      /// letters.
      /// </summary>
      internal void WriteField(char chFieldLetter, string sFieldValue)
      {
         if (sFieldValue != null && sFieldValue.Length > 0)
         {
            m_aTextWriter.WriteLine(chFieldLetter.ToString() + sFieldValue);
         }
      }

      internal void WriteField(char chFieldLetter)
      {
         m_aTextWriter.WriteLine(chFieldLetter.ToString());
      }

      public void WriteDataItem(QifDataItem aDataItem)
      {
         aDataItem.WriteFields(this);
         m_aTextWriter.WriteLine("^");
      }

      internal string FormatDate(QifDate tDate)
      {
         return tDate.ToString();
      }

      internal string FormatAmount(decimal dAmount)
      {
         // Invariant "N2" gives two decimals, a '.' point and ',' grouping, e.g. -1234.5 becomes
         // "-1,234.50", which ParseAmount reads back as -1234.50.
         return dAmount.ToString("N2", NumberFormatInfo.InvariantInfo);
      }

      /// <summary>
      /// Values without a case here, including Unknown, throw ArgumentOutOfRangeException.
      /// </summary>
      private static string _GetDataTypeString(QifDataType aDataType)
      {
         switch (aDataType)
         {
         case QifDataType.Bank:
            return "Bank";
         case QifDataType.Cash:
            return "Cash";
         case QifDataType.CCard:
            return "CCard";
         case QifDataType.Invst:
            return "Invst";
         case QifDataType.OthA:
            return "Oth A";
         case QifDataType.OthD:
            return "Oth D";
         case QifDataType.OthL:
            return "Oth L";
         case QifDataType.Cat:
            return "Cat";
         case QifDataType.Class:
            return "Class";
         case QifDataType.Memorized:
            return "Memorized";
         default:
            throw new ArgumentOutOfRangeException();
         }
      }

      private TextWriter m_aTextWriter;
      private bool m_fOwnTextWriter;
   }
}
