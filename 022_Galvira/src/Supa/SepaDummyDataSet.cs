/*
 * Turns monthly dummy records into SEPA statement entries for a date range and can expand batches.
 * ProduceEntries walks the range month by month and places each record on its _Day.
 * _CreateSepaEntry builds a batch entry when fResolveBatch is set and the data set returns batch
 * records, and a plain entry otherwise. It then sets value date and booking status, and gives
 * unresolved batches a per-date message identification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galvira.Sepa;


namespace Galvira.Supa
{
	public class SepaDummyDataSet
	{
		private readonly SupaDummyDataSetBase m_aDummyData;

		public System.DateTime MinDate { get; set; } = new DateTime(2002, 1, 1);
		public System.DateTime MaxDate { get; set; } = new DateTime(2039, 12, 31);
		public string AdditionalStmtInformation { get; set; } = "Dummy Statement created by Galvira SEPA Dummy. Contact Galvira GmbH for more information about our products.";
		/// <summary>
		/// Written into each unresolved batch entry next to its generated identification.
		/// </summary>
		public string AdditionalInformationMessageNameIdentification { get; set; } = "camt.054.001.02";

		
		
		public SepaDummyDataSet(SupaDummyDataSetBase aDummyData)
		{
			m_aDummyData = aDummyData ?? throw new ArgumentNullException(nameof(aDummyData));
		}


		public SepaStatementEntry[] GetEntries(DateTime tFromDate, DateTime tToDate,
			bool fResolveBatch = false)
		{
			var vEntries = new List<SepaStatementEntry>(
				ProduceEntries(tFromDate, tToDate, fResolveBatch));

			return vEntries.ToArray();
		}
		

		
		public IEnumerable<SepaStatementEntry> ProduceEntries(DateTime tFromDate, DateTime tToDate,
			bool fResolveBatch = false)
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

					if (nDay > nDaysInMonth)
					{
						// Assumes records ascend by _Day, so stopping here only skips days that
						// don't exist in this month.
						break;
					}

					DateTime tDate = new DateTime(tFromDate.Year, tFromDate.Month, nDay);

					// The range check drops days before the from-date in the first month and after
					// the to-date in the last month.
					if (tDate >= tFromDate && tDate <= tToDate)
					{
						SepaStatementEntry aSepaEntry = _CreateSepaEntry(aEntry, tDate, fResolveBatch);

						yield return aSepaEntry;
					}
				}

				// Jumps to the first of the next month, so later months are scanned from day 1.
				tFromDate = new DateTime(tFromDate.Year, tFromDate.Month, 1).AddMonths(1);
			}
		}
		

		
		private SepaStatementEntry _CreateSepaEntry(SupaRecord aSupaEntry, DateTime tDate, bool fResolveBatch)
		{
			var aSepaEntry = _CreateSepaEntry(aSupaEntry, fResolveBatch);

			aSepaEntry.ValueDate = tDate; // on dummy data (!) booking dates == value dates

			_SetBookingDate(aSepaEntry, tDate);

			// Only entries built without batch resolution get a batch-derived identification.
			if (!fResolveBatch)
			{
				if (_IsBatch(aSupaEntry, out string sBatchID))
				{
					// implemented batch id only for dummy data. for undummied data ids are completely arbitrary
					string sEntryID = _CreateEntryID(sBatchID, tDate);
					aSepaEntry.AdditionalInformationMessageIdentification = sEntryID;

					aSepaEntry.AdditionalInformationMessageNameIdentification = AdditionalInformationMessageNameIdentification;
				}
			}

			return aSepaEntry;
		}
		
		
		
		private static void _SetBookingDate(SepaStatementEntry aSepaEntry, DateTime tEntryDate)
		{
			_SetBookingDate(DateTime.Today, aSepaEntry, tEntryDate);
		}



		private static void _SetBookingDate(DateTime tToday, SepaStatementEntry aSepaEntry, DateTime tEntryDate)
		{
			// Today or later is pending with DateTime.MinValue; earlier days are booked on
			// tEntryDate.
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
		
		
		
		private SepaStatementEntry _CreateSepaEntry(SupaRecord aSupaEntry,
			bool fResolveBatch)
		{
			// With fResolveBatch false no lookup happens. A null result from GetBatchEntries also
			// falls back to a plain entry.
			SupaRecord[] vBatchEntries = fResolveBatch ? m_aDummyData.GetBatchEntries(aSupaEntry) : null;

			return (vBatchEntries != null) ?
				SupaConverter.ProduceBatchEntry(aSupaEntry, vBatchEntries) : SupaConverter.ProduceEntry(aSupaEntry);
		}



		private static string _CreateEntryID(string sBatchID, DateTime tDate)
		{
			// The invariant eight-digit date keeps the ID independent of the current culture. A
			// batch recurring every month therefore gets a distinct, repeatable ID per date.
			string sDate = tDate.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);

			return sBatchID + "-" + sDate;
		}



		private static bool _IsBatch(SupaRecord aSupaEntry, out string sBatchID)
		{
			sBatchID = aSupaEntry.GetValue("_BatchID");

			// An empty or missing _BatchID value counts as no batch.
			return !String.IsNullOrEmpty(sBatchID);
		}
	}
}
