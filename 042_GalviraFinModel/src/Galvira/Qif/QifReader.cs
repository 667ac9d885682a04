/*
 * Pull-style parser for QIF text. Each Read skips blank lines, peeks at the next character, and
 * then parses either one "!" header line or one record terminated by "^". It returns a state that
 * tells the caller which property now holds the result. A "!Type:" header sets the data type kept
 * for all following records, which decides whether they become transactions or categories or are
 * skipped; a record before any usable Type header throws QifException. An "!Account" header reads
 * its following block at once. After EndOfText is returned, another Read throws.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Qif
{
   public sealed class QifReader : IDisposable
   {
      public QifReader(string sFilename)
      {
         // Opening by file name makes the reader own the stream, decoded as code page 1252, and
         // close it on Dispose.
         StreamReader aTextReader = new StreamReader(sFilename, Encoding.GetEncoding(1252));

         m_aTextReader = aTextReader;
         m_fOwnTextReader = true;
         m_nState = QifReaderState.Start;
         m_nDataType = QifDataType.Unknown;
         m_nFlags = QifReaderFlags.None;
      }

      /// <summary>
      /// A caller-supplied reader is not owned and stays open after Dispose.
      /// </summary>
      public QifReader(TextReader aTextReader)
      {
         if (aTextReader == null)
            throw new ArgumentNullException();
         m_aTextReader = aTextReader;
         m_fOwnTextReader = false;
         m_nState = QifReaderState.Start;
         m_nDataType = QifDataType.Unknown;
      }

      /// <summary>
      /// Only an owned reader is closed, and clearing the ownership flag makes repeated calls do
      /// nothing.
      /// </summary>
      public void Dispose()
      {
         if (m_aTextReader != null && m_fOwnTextReader)
         {
            m_aTextReader.Close();
            m_fOwnTextReader = false;
         }
      }

      public void Close()
      {
         Dispose();
      }

      public QifReaderState State
      {
         get { return m_nState; }
      }

      public QifDataType DataType
      {
         get { return m_nDataType; }
      }

      public QifReaderFlags Flags
      {
         set { m_nFlags = value; }
         get { return m_nFlags; }
      }

      public QifAccount Account
      {
         get { return m_aAccount; }
      }

      public string HeaderType
      {
         get { return m_sHeaderType; }
      }

      public string HeaderValue
      {
         get { return m_sHeaderValue; }
      }

      public QifDataItem DataItem
      {
         get { return m_aDataItem; }
      }

      /// <summary>
      /// For "!Type:Bank", then "T-1.00", then "^", the first call returns Type and the second
      /// returns TransactionItem with DataItem filled; the result is also kept in State.
      /// </summary>
      public QifReaderState Read()
      {
         if (m_nState == QifReaderState.EndOfText)
            throw new InvalidOperationException();

         // Peek decides between header and record without consuming; empty lines are skipped
         // first so a header after them is still seen.
         int nNextChar = m_aTextReader.Peek();
         // Only lines that start with a line break are skipped here; lines of spaces are dropped
         // later by _ReadLine.
         while (nNextChar == '\r' || nNextChar == '\n')
         {
            m_aTextReader.ReadLine();
            m_nLine++;
            nNextChar = m_aTextReader.Peek();
         }

         // Peek returns a negative value at end of stream.
         if (nNextChar < 0)
            m_nState = QifReaderState.EndOfText;
         else if (nNextChar == '!')
            _ReadHeader();
         else
            _ReadDataItem();

         return m_nState;
      }

      /// <summary>
      /// Records call back here from SetField; empty text is rejected before QifDate sees it.
      /// </summary>
      internal QifDate ParseDate(string sDate)
      {
         if (sDate == null)
            throw new ArgumentNullException();
         if (sDate.Length == 0)
            throw new ArgumentOutOfRangeException();

         return new QifDate(sDate);
      }

      /// <summary>
      /// Collects every digit and ignores all other characters, then applies a leading minus. A ','
      /// or '.' two or three places from the end sets the decimal point. "-1,234.56" gives -123456,
      /// then -1234.56; "1.234,56" gives 1234.56; "12.5" gives 12.5; "100" stays 100.
      /// </summary>
      internal decimal ParseAmount(string sAmount)
      {
         if (sAmount == null)
            throw new ArgumentNullException();
         if (sAmount.Length == 0)
            throw new ArgumentOutOfRangeException();

         decimal dAmount = 0;
         int nLength = sAmount.Length;

         for (int ix = 0; ix < nLength; ix++)
         {
            Char chChar = sAmount[ix];

            if (chChar >= '0' && chChar <= '9')
            {
               dAmount *= 10;
               dAmount += chChar - '0';
            }
         }

         // A minus sign counts only as the first character.
         if (sAmount[0] == '-')
            dAmount = -dAmount;

         if (nLength >= 2)
         {
            Char chSep = sAmount[nLength - 2];

            if (chSep == ',' || chSep == '.')
               dAmount /= 10;
            else if (nLength >= 3)
            {
               chSep = sAmount[nLength - 3];
               if (chSep == ',' || chSep == '.')
                  dAmount /= 100;
            }
         }

         return dAmount;
      }


      private string _ReadLine()
      {
         /* Returns a line, excluding the LF, CR, or LFCR terminator.
         If at end of stream, returns NULL. */
         string sLine;
         do
         {
            sLine = m_aTextReader.ReadLine();
            if (sLine == null)
               return null;
            // Counts each physical line consumed, including blank ones skipped inside this loop.
            m_nLine++;

            /* Apparently, the original Intuit code sometimes puts trailing spaces,
            that may not be trimmed by the MS code in TextReader.ReadLine.
            So trim them, together with empty lines. */
            sLine = sLine.TrimEnd(' ');
         }
         while (sLine.Length == 0);

         return sLine;
      }

      /* Parses a header and leaves the reader positioned in the next line. */
      private void _ReadHeader()
      {
         // Read only calls this after peeking '!', so the line is non-null and Substring(1) drops
         // that '!'.
         string sHeader = _ReadLine();

         m_sHeaderType = null;
         m_sHeaderValue = null;

         // The header type is the text before the first ':' and the rest is the value.
         // "!Type:Bank" gives "Type" and "Bank"; "!Account" gives a null value.
         int nIndex = sHeader.IndexOf(':');
         if (nIndex < 0)
            m_sHeaderType = sHeader.Substring(1);
         else
         {
            m_sHeaderType = sHeader.Substring(1, nIndex - 1);
            m_sHeaderValue = sHeader.Substring(nIndex + 1);
         }

         switch (m_sHeaderType)
         {
         case "Type":
            m_nState = QifReaderState.Type;
            // An unrecognised or missing value yields Unknown, so the next record throws.
            m_nDataType = _GetDataType(m_sHeaderValue);
            break;
         case "Account":
            m_nState = QifReaderState.Account;
            m_aAccount = new QifAccount();
            // The account block follows the header directly, so it is parsed now and a new
            // QifAccount replaces the previous one.
            _ReadDataItem(m_aAccount);
            break;
         // Option and Clear only report a state; their text remains available through HeaderValue.
         case "Option":
            m_nState = QifReaderState.Option;
            break;
         case "Clear":
            m_nState = QifReaderState.Clear;
            break;
         default:
            m_nState = QifReaderState.UnknownHeader;
            break;
         }
      }

      /// <summary>
      /// Invst, Class, Memorized and any other unhandled type fall to default: the record is
      /// skipped through its "^" and reported as UnknownItem with a null DataItem.
      /// </summary>
      private void _ReadDataItem()
      {
         switch (m_nDataType)
         {
         case QifDataType.Bank:
         case QifDataType.Cash:
         case QifDataType.CCard:
         case QifDataType.OthA:
         case QifDataType.OthD:
         case QifDataType.OthL:
         case QifDataType.OthT:
            m_aDataItem = new QifTransaction();
            m_nState = QifReaderState.TransactionItem;
            break;

         case QifDataType.Cat:
            m_aDataItem = new QifCategory();
            m_nState = QifReaderState.CategoryItem;
            break;

         // State is set to Error before throwing so State reflects the failure.
         case QifDataType.Unknown:
            m_aDataItem = null;
            m_nState = QifReaderState.Error;
            throw new QifException();

         default:
            m_aDataItem = null;
            m_nState = QifReaderState.UnknownItem;
            _SkipDataItem();
            break;
         }

         // A new object is created for each record, so an item the caller kept from an earlier
         // Read is not overwritten.
         if (m_aDataItem != null)
            _ReadDataItem(m_aDataItem);
      }

      /// <summary>
      /// Each line's first character is the field letter and the trimmed rest is the value; a line
      /// holding only the letter passes null. Text after '^' on the terminator line is ignored.
      /// </summary>
      private void _ReadDataItem(QifDataItem aDataItem)
      {
         while (true)
         {
            string sLine = _ReadLine();
            // End of text before '^' reports EndOfText while the partly filled item stays in
            // DataItem or Account.
            if (sLine == null)
            {
               m_nState = QifReaderState.EndOfText;
               return;
            }

            if (sLine[0] == '^')
               break;

            string sFieldValue = null;
            if (sLine.Length > 1)
            {
               sFieldValue = sLine.Substring(1);
               sFieldValue = sFieldValue.Trim();
            }

            // With the WisoMeinGeld flag, the placeholders "Keine" and "Keine Angabe" become null,
            // which transactions then skip.
            if ((m_nFlags & QifReaderFlags.WisoMeinGeld) != 0)
            {
               if (sFieldValue == "Keine" || sFieldValue == "Keine Angabe")
               {
                  sFieldValue = null;
               }
            }

            // The return value is discarded, so unknown field letters are silently dropped.
            aDataItem.SetField(this, sLine[0], sFieldValue);
         }
      }

      private void _SkipDataItem()
      {
         string sLine;
         do
         {
            sLine = _ReadLine();
            if (sLine == null)
            {
               m_nState = QifReaderState.EndOfText;
               return;
            }
         }
         while (sLine[0] != '^');
      }

      /// <summary>
      /// The match is exact and case-sensitive, including the space in "Oth A" and the similar
      /// names.
      /// </summary>
      private static QifDataType _GetDataType(string sHeaderValue)
      {
         switch (sHeaderValue)
         {
         case "Bank":
            return QifDataType.Bank;
         case "Cash":
            return QifDataType.Cash;
         case "CCard":
            return QifDataType.CCard;
         case "Invst":
            return QifDataType.Invst;
         case "Oth A":
            return QifDataType.OthA;
         case "Oth D":
            return QifDataType.OthD;
         case "Oth L":
            return QifDataType.OthL;
         case "Oth T":
            return QifDataType.OthT;
         case "Cat":
            return QifDataType.Cat;
         case "Class":
            return QifDataType.Class;
         case "Memorized":
            return QifDataType.Memorized;
         default:
            return QifDataType.Unknown;
         }
      }

      private TextReader m_aTextReader;
      private bool m_fOwnTextReader;
      private QifReaderState m_nState;
      private QifDataType m_nDataType;
      private QifReaderFlags m_nFlags;
      private QifAccount m_aAccount;
      private string m_sHeaderType, m_sHeaderValue;
      private QifDataItem m_aDataItem;
      private int m_nLine;
   }
}
