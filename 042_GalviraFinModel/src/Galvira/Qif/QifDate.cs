/*
 * Keeps a QIF date as two unresolved day/month parts plus a full year, together with a format that
 * says which part is the month. It is built either from a DateTime and a chosen format, or by
 * parsing text, where the format is only guessed: it stays Unknown unless one part exceeds 12. An
 * Unknown date must be resolved through the DateFormat setter before ToDateTime works. ToString
 * falls back to the slash, two-digit-year layout.
 */
using System;

namespace Galvira.Qif
{
   public class QifDate
   {
      /// <summary>
      /// The format decides the part order; WisoMeinGeld stores day first like EuropeanQuicken, and
      /// Unknown or any other value throws ArgumentException.
      /// </summary>
      public QifDate(DateTime tDate, QifDateFormat nDateFormat)
      {
         int nMonth = tDate.Month;
         int nDay = tDate.Day;

         switch (nDateFormat)
         {
         case QifDateFormat.OriginalQuicken:
            m_nFirstDatePart = nMonth;
            m_nSecondDatePart = nDay;
            break;

         case QifDateFormat.EuropeanQuicken:
         case QifDateFormat.WisoMeinGeld:
            m_nFirstDatePart = nDay;
            m_nSecondDatePart = nMonth;
            break;

         default:
            throw new ArgumentException();
         }

         m_nDateFormat = nDateFormat;
         m_nYear = tDate.Year;
      }


      /// <summary>
      /// Digits accumulate into the current part, spaces are skipped, and any other character ends
      /// the part. For example "12/31/99" gives parts 12, 31 and 99. Consecutive separators leave a
      /// zero part that then fails the range check.
      /// </summary>
      public QifDate(String sDate)
      {
         if (sDate == null)
            throw new ArgumentNullException();
         if (sDate == "")
            throw new ArgumentException();

         int[] vnFragments = new int[3];

         int nFragmentIndex = 0;

         for (int ix = 0; ix < sDate.Length; ix++)
         {
            Char chChar = sDate[ix];

            if (chChar != ' ')
            {
               if (chChar >= '0' && chChar <= '9')
               {
                  // A digit after the third part has ended throws, so "1/2/3/4" is rejected, while
                  // a single trailing separator is accepted.
                  if (nFragmentIndex >= 3)
                        throw new QifException();
                  vnFragments[nFragmentIndex] *= 10;
                  vnFragments[nFragmentIndex] += chChar - '0';
               }
               else
                  nFragmentIndex++;
            }
         }

         // Fewer than two separators means there is no year part, e.g. "1/2".
         if (nFragmentIndex < 2)
            throw new QifException();

         m_nDateFormat = QifDateFormat.Unknown;
         m_nFirstDatePart = vnFragments[0];
         m_nSecondDatePart = vnFragments[1];
         m_nYear = vnFragments[2];

         // Only ranges are checked here; impossible combinations such as day 31 in month 4 surface
         // later in ToDateTime.
         if (m_nFirstDatePart < 1 || m_nFirstDatePart > 31
             || m_nSecondDatePart < 1 || m_nSecondDatePart > 31
             || m_nYear < 0 || m_nYear > 9999)
            throw new QifException();

         // Two-digit years pivot: 00–69 become 20xx and 70–99 become 19xx, so 05 gives 2005 and 99
         // gives 1999; years of three or four digits stay as written.
         if (m_nYear < 100)
         {
            if (m_nYear < 70)
               m_nYear += 2000;
            else
               m_nYear += 1900;
         }

         // "12/31/99" ends as OriginalQuicken because 31 > 12. If both parts exceed 12, the second
         // test wins and ToDateTime later fails; "01/02/03" stays Unknown.
         if (m_nFirstDatePart > 12)
            m_nDateFormat = QifDateFormat.EuropeanQuicken;
         if (m_nSecondDatePart > 12)
            m_nDateFormat = QifDateFormat.OriginalQuicken;
      }


      public QifDateFormat DateFormat
      {
         get { return m_nDateFormat; }
         // Unknown cannot be assigned back, so once resolved a date stays resolved.
         set
         {
            if (value == QifDateFormat.Unknown)
               throw new ArgumentException();
            m_nDateFormat = value;
         }
      }


      /// <summary>
      /// Throws InvalidOperationException while the format is Unknown; calendar-invalid parts are
      /// rethrown as QifException.
      /// </summary>
      public DateTime ToDateTime()
      {
         int nMonth, nDay;

         switch (m_nDateFormat)
         {
         case QifDateFormat.OriginalQuicken:
            nMonth = m_nFirstDatePart;
            nDay = m_nSecondDatePart;
            break;

         case QifDateFormat.EuropeanQuicken:
         case QifDateFormat.WisoMeinGeld:
            nDay = m_nFirstDatePart;
            nMonth = m_nSecondDatePart;
            break;

         case QifDateFormat.Unknown:
         default:
            throw new InvalidOperationException();
         }

         try
         {
            return new DateTime(m_nYear, nMonth, nDay);
         }
         catch (ArgumentException)
         {
            throw new QifException();
         }
      }


      /// <summary>
      /// The two-digit layouts drop the century (2005 prints "05") and rely on the parsing pivot to
      /// come back; WisoMeinGeld prints four digits, e.g. "31.12.2024".
      /// </summary>
      public override string ToString()
      {
         string sFormat;
         int nYear;
         switch (m_nDateFormat)
         {
         case QifDateFormat.OriginalQuicken:
            sFormat = "{0:D2}/{1:D2}/{2:D2}";
            nYear = m_nYear % 100;
            break;
         case QifDateFormat.EuropeanQuicken:
            sFormat = "{0:D2}.{1:D2}.{2:D2}";
            nYear = m_nYear % 100;
            break;
         case QifDateFormat.WisoMeinGeld:
            sFormat = "{0:D2}.{1:D2}.{2:D4}";
            nYear = m_nYear;
            break;
         default:
            sFormat = "{0:D2}/{1:D2}/{2:D2}";
            nYear = m_nYear % 100;
            break;
         }

         return String.Format(sFormat, m_nFirstDatePart, m_nSecondDatePart, nYear);
      }

      private QifDateFormat m_nDateFormat;
      private int m_nFirstDatePart;
      private int m_nSecondDatePart;
      private int m_nYear;
   }
}
