/*
 * Expands a set of monthly dummy records into SEPA statement entries for a date range.
 * ProduceEntries walks the range month by month and places each record on its _Day.
 * _CreateSepaEntry converts each placed record and applies the currency and debtor IBAN. It then
 * sets booking status with _SetBookingDate and value and transaction dates with _CalcDate.
 */
using System;
using System.Collections.Generic;
using Galvira.Sepa;


namespace Galvira.Supa
{
	public class SepaDummyCCDataSet
	{
		private readonly SupaDummyDataSetBase m_aDummyData;

		public System.DateTime MinDate { get; set; } = new DateTime(2002, 1, 1);
		public System.DateTime MaxDate { get; set; } = new DateTime(2039, 12, 31);


		
		public SepaDummyCCDataSet(SupaDummyDataSetBase aDummyData)
		{
			m_aDummyData = aDummyData ?? throw new ArgumentNullException(nameof(aDummyData));
		}



		public SepaStatementEntry[] GetEntries(DateTime tFromDate, DateTime tToDate,
			String sCurrencyCode, string sDebtorIBAN = null)
		{
			// ProduceEntries is an iterator, so its argument checks only run once enumeration
			// starts; filling the list here raises them at once.
			List<SepaStatementEntry> vEntries = new List<SepaStatementEntry>(
				ProduceEntries(tFromDate, tToDate, sCurrencyCode, sDebtorIBAN));

			return vEntries.ToArray();
		}


		
		public IEnumerable<SepaStatementEntry> ProduceEntries(DateTime tFromDate, DateTime tToDate,
			String sCurrencyCode, string sDebtorIBAN = null)
		{
			if (tFromDate > tToDate)
			{
				throw new ArgumentException("FromData exceeds ToDate");
			}

			if (tFromDate < MinDate)
			{
				throw new ArgumentOutOfRangeException(nameof(tFromDate));
			}

			if (tToDate > MaxDate)
			{
				throw new ArgumentOutOfRangeException(nameof(tToDate));
			}


			while (tFromDate <= tToDate)
			{
				int nDaysInMonth = DateTime.DaysInMonth(tFromDate.Year, tFromDate.Month);

				foreach (SupaRecord aEntry in m_aDummyData.Entries)
				{
					int nDay = aEntry.GetNumber("_Day");

					// Relies on Entries ascending by _Day: once one day is past the month's end,
					// such as 31 in April, every later one is too.
					if (nDay > nDaysInMonth)
					{
						break;
					}

					DateTime tDate = new DateTime(tFromDate.Year, tFromDate.Month, nDay);

					if (tDate >= tFromDate && tDate <= tToDate)
					{
						SepaStatementEntry aSepaEntry = _CreateSepaEntry(aEntry, tDate, sCurrencyCode, sDebtorIBAN);

						yield return aSepaEntry;
					}
				}

				// Moves to day 1 of the next month, so only the first month is cut at the
				// from-day: 20 Jan to 5 Mar yields January days 20 onward, all of February and
				// March days 1 to 5.
				tFromDate = new DateTime(tFromDate.Year, tFromDate.Month, 1).AddMonths(1);
			}
		}



		private SepaStatementEntry _CreateSepaEntry(SupaRecord aSupaEntry, DateTime tBookDate,
			string sCurrencyCode, string sDebtorIBAN)
		{
			SepaStatementEntry aSepaEntry = SupaConverter.ProduceEntry(aSupaEntry);

			SepaTransactionDetails aTxDetail = aSepaEntry.TransactionDetails[0];

			if (!String.IsNullOrEmpty(sCurrencyCode))
			{
				aSepaEntry.Amount.Currency = sCurrencyCode;
			}

			if (aSepaEntry.Amount.Value > 0)
			{
				aTxDetail.DebtorAccount.IBAN = new SepaIBAN(sDebtorIBAN);
			}

			_SetBookingDate(aSepaEntry, tBookDate);


			int nValDay = aSupaEntry.GetNumber("_ValDay");
			// A _ValDay of 0 becomes null, which makes _CalcDate pick the day before the booking
			// date.
			DateTime tValueDate = _CalcDate(tBookDate, nValDay == 0 ? (int?)null : nValDay);
			aSepaEntry.ValueDate = tValueDate;

			// Skipped only when _TxDay is present with an empty or zero value; an absent _TxDay
			// still enters the block.
			if (!aSupaEntry.HasValue("_TxDay") || (!String.IsNullOrEmpty(aSupaEntry.GetValue("_TxDay")) && aSupaEntry.GetNumber("_TxDay") != 0)) // "" or 0 means _ValDay
			{
				int nTxDay = aSupaEntry.GetNumber("_TxDay");
				DateTime tTxDate = _CalcDate(tValueDate, nTxDay == 0 ? (int?)null : nTxDay);
				aTxDetail.TransactionDateTime = tTxDate;
			}

			return aSepaEntry;
		}



		private DateTime _CalcDate(DateTime tRefDate, int? tDay)
		{
			DateTime tPrevMonth = new DateTime(tRefDate.Year, tRefDate.Month, 1).AddMonths(-1);
			int nPrevMonthDays = DateTime.DaysInMonth(tPrevMonth.Year, tPrevMonth.Month);

			int nRefDay = tRefDate.Day;

			// Without a day the result is the previous calendar day. A day after the reference day
			// falls into the previous month, clamped to its length: a reference of 15 March with
			// day 31 gives the last day of February, and day 10 gives 10 March.
			int nDay = tDay ?? (nRefDay == 1 ? nPrevMonthDays : nRefDay - 1);

			if (nDay <= nRefDay)
			{
				return new DateTime(tRefDate.Year, tRefDate.Month, nDay);
			}
			else
			{
				return new DateTime(tPrevMonth.Year, tPrevMonth.Month, Math.Min(nDay, nPrevMonthDays));
			}
		}



		private static void _SetBookingDate(SepaStatementEntry aSepaEntry, DateTime tEntryDate)
		{
			_SetBookingDate(DateTime.Today, aSepaEntry, tEntryDate);
		}

		
		
		private static void _SetBookingDate(DateTime tToday, SepaStatementEntry aSepaEntry, DateTime tEntryDate)
		{
			// The reference day itself counts as pending, with BookingDate set to
			// DateTime.MinValue; only earlier days are booked on their own date.
			if (tEntryDate >= tToday)
			{
				aSepaEntry.StatusCode = SepaStatementEntryStatus.Pending;
				aSepaEntry.BookingDate = DateTime.MinValue;
			}
			else
			{
				aSepaEntry.StatusCode = SepaStatementEntryStatus.Booked;
				aSepaEntry.BookingDate = tEntryDate;
			}
		}
	}
}
