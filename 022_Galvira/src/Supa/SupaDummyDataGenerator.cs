/*
 * Produces dated booking records from a template, month by month, over a requested date range.
 * GenerateEntries walks each calendar month the range touches. For each month,
 * GenerateEntriesMonth places every template entry on its day, stamps dates, booking status and
 * batch fields on a cloned record, and returns the month sorted by date. When batches are
 * resolved, each batched record comes with records for its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.Json;

namespace Galvira.Supa
{
	public sealed class SupaDummyDataGenerator
	{
		private readonly SupaDummyDataTemplate	m_aTemplate;
		private readonly DateTime				m_tToday;
		private readonly bool					m_fResolveBatches;

		internal SupaDummyDataGenerator(SupaDummyDataTemplate aTemplate, DateTime tToday, bool fResolveBatches)
		{
			m_aTemplate = aTemplate ?? throw new ArgumentNullException(nameof(aTemplate));
			m_tToday = tToday;
			m_fResolveBatches = fResolveBatches;
		}

		public IEnumerable<(SupaRecord aRecord, SupaRecord[] vBatchEntries)> GenerateEntries(DateTime tFromDate, DateTime tToDate)
		{
			if (tFromDate > tToDate) throw new ArgumentException("FromDate exceeds ToDate");

			// After the first month tFromDate moves to the 1st of the next month. Entries fall at
			// midnight, so a from-date with a time of day drops entries of that same day.
			while (tFromDate <= tToDate)
			{
				foreach (var entry in GenerateEntriesMonth(tFromDate.Year, tFromDate.Month))
				{
					var (tEntryDate, aEntryRecord, vBatchEntryRecords) = entry;

					if (tEntryDate >= tFromDate && tEntryDate <= tToDate)
					{
						yield return (aEntryRecord, vBatchEntryRecords);
					}
					else if (tEntryDate > tToDate)
					{
						// The month is sorted by date, so once one entry is past the range all
						// later ones are too.
						break;
					}
				}

				tFromDate = new DateTime(tFromDate.Year, tFromDate.Month, 1).AddMonths(1);
			}
		}

		private IEnumerable<(DateTime tDate, SupaRecord aEntry, SupaRecord[] vBatchEntries)> GenerateEntriesMonth(int nYear, int nMonth)
		{
			int nDaysInMonth = DateTime.DaysInMonth(nYear, nMonth);
			return GenerateEntriesMonth(nYear, nMonth, 1, nDaysInMonth);
		}

		private IEnumerable<(DateTime tDate, SupaRecord aEntry, SupaRecord[] vBatchEntries)> GenerateEntriesMonth(int nYear, int nMonth, int nDayFrom, int nDayTo)
		{
			var vSchemaEntries = m_aTemplate.Entries;
			var vResults = new List<(DateTime tDate, SupaRecord aEntry, SupaRecord[] vBatchEntries)>(vSchemaEntries.Count());
			foreach (var jsonSchemaEntry in vSchemaEntries)
			{
				var vJsonBatch = m_aTemplate.TryGetBatches(jsonSchemaEntry);
				bool fHasBatch = vJsonBatch != null;

				// Days 97, 98 and 99 mean third-to-last, second-to-last and last: 98 in a 28-day
				// month gives 27. Other days stay as written, so 31 in a 30-day month fails the
				// range check and is skipped.
				int nDayInMonth = GetDayInMonth(nYear, nMonth, (int)jsonSchemaEntry["_Day"]);
				if (nDayInMonth >= nDayFrom && nDayInMonth <= nDayTo)
				{
					var tDate = new DateTime(nYear, nMonth, nDayInMonth);

					var aSchemaEntry = CreateRecord(tDate, jsonSchemaEntry);
					if (fHasBatch)
					{
						aSchemaEntry.SetBool(SupaRecord.BtchBookg, true);
						// The invariant yyyyMMdd suffix keeps ids of one template entry distinct
						// across months.
						var sEntryID = aSchemaEntry.GetValue("_BatchID") + "-" + tDate.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
						aSchemaEntry.Object["_EntryID"] = sEntryID;
					}
					else
					{
						aSchemaEntry.SetValue(SupaRecord.BtchBookg, null);
					}

					if (m_fResolveBatches)
					{
						if (fHasBatch)
						{
							// Item records get BtchBookg false but none of the value-date or
							// booking fields set on the master.
							var vBatchEntries = CreateBatchRecords(aSchemaEntry, vJsonBatch).ToArray();
							vResults.Add((tDate, aSchemaEntry, vBatchEntries));
						}
						else
						{
							vResults.Add((tDate, aSchemaEntry, null));
						}
					}
					else
					{
						vResults.Add((tDate, aSchemaEntry, null));
					}
				}
			}
			return vResults.OrderBy(entry => entry.tDate);
		}

		private IEnumerable<SupaRecord> CreateBatchRecords(SupaRecord aRecord, IEnumerable<JsonObject> vJsonBatches)
		{
			foreach (var jsonBatchEntry in vJsonBatches)
			{
				var aBatchEntry = CreateRecord(jsonBatchEntry);
				aBatchEntry.SetBool(SupaRecord.BtchBookg, false);

				yield return aBatchEntry;
			}
		}

		private SupaRecordJson CreateRecord(DateTime tDate, JsonObject jsonEntry)
		{
			var aEntry = CreateRecord(jsonEntry);

			aEntry.SetDate(SupaRecord.ValDt, tDate);
			// A date on or after today is pending with BookgDt at DateTime.MinValue. An earlier
			// date is booked on that date.
			if (tDate >= m_tToday)
			{
				aEntry.SetValue(SupaRecord.BookgSts, SupaRecord.PDNG);
				aEntry.SetDate(SupaRecord.BookgDt, DateTime.MinValue);
			}
			else
			{
				aEntry.SetValue(SupaRecord.BookgSts, SupaRecord.BOOK);
				aEntry.SetDate(SupaRecord.BookgDt, tDate);
			}
			return aEntry;
		}

		/// <summary>
		/// Works on a clone because the same template object is stamped again for every month.
		/// </summary>
		private static SupaRecordJson CreateRecord(JsonObject jsonTemplate) => new SupaRecordJson((JsonObject)jsonTemplate.Clone());

		private static int GetDayInMonth(int nYear, int nMonth, int nDay)
		{
			int nDaysInMonth = DateTime.DaysInMonth(nYear, nMonth);
			if (nDay >= 97 && nDay <= 99)
			{
				nDay = nDaysInMonth - (99 - nDay);
			}
			return nDay;
		}
	}
}
