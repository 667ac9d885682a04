/*
 * Generates dummy statement records from a JSON template whose entries repeat every month on their
 * _Day. GenerateEntries walks the range month by month. For each month, GenerateEntriesMonth
 * resolves each template day, builds a record for every day that exists and returns them sorted by
 * date. CreateRecord copies the template and applies currency and debtor IBAN. It marks the record
 * booked or pending against the constructor's today value, and derives value and transaction dates
 * through CalcDate and GetDayInMonth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvira.Json;


namespace Galvira.Supa
{
	public sealed class SupaDummyCCDataGenerator
	{
		private readonly SupaDummyCCDataTemplate m_aTemplate;
		/// <summary>
		/// Reference day for the pending/booked split; it is fixed at construction and never read
		/// from the clock.
		/// </summary>
		private readonly DateTime m_tToday;
		private string m_sCurrencyCode;
		private string m_sDebtorIBAN;


		
		internal SupaDummyCCDataGenerator(SupaDummyCCDataTemplate aTemplate, DateTime tToday, string sCurrencyCode, string sDebtorIBAN = null)
		{
			m_aTemplate = aTemplate ?? throw new ArgumentNullException(nameof(aTemplate));
			m_tToday = tToday;
			m_sCurrencyCode = sCurrencyCode;
			m_sDebtorIBAN = sDebtorIBAN;
		}



		public IEnumerable<SupaRecord> GenerateEntries(DateTime tFromDate, DateTime tToDate)
		{
			if (tFromDate > tToDate)
			{
				throw new ArgumentException("FromDate exceeds ToDate");
			}

			while (tFromDate <= tToDate)
			{
				// Each month's results are sorted by date, so the first date past tToDate ends
				// that month's scan.
				foreach ((DateTime tDate, SupaRecord aEntry) in GenerateEntriesMonth(tFromDate.Year, tFromDate.Month))
				{
					if (tDate >= tFromDate && tDate <= tToDate)
					{
						yield return aEntry;
					}
					else if (tDate > tToDate)
					{
						break;
					}
				}

				tFromDate = new DateTime(tFromDate.Year, tFromDate.Month, 1).AddMonths(1);
			}
		}



		private IEnumerable<(DateTime tDate, SupaRecord aEntry)> GenerateEntriesMonth(int nYear, int nMonth)
		{
			int nDays = DateTime.DaysInMonth(nYear, nMonth);

			return GenerateEntriesMonth(nYear, nMonth, 1, nDays);
		}
		
		
		
		private IEnumerable<(DateTime tDate, SupaRecord aEntry)> GenerateEntriesMonth(int nYear, int nMonth, int nDayFrom, int nDayTo)
		{
			IEnumerable<JsonObject> vEntries = m_aTemplate.Entries;

			List<(DateTime tDate, SupaRecord aEntry)> vRecords = new List<(DateTime tDate, SupaRecord aEntry)>(vEntries.Count());

			// note: not sorted
			foreach (JsonObject jsonEntry in vEntries)
			{
				// Days 97 to 99 resolve from the month end and other values are taken as they are.
				// Days outside the month, such as 31 in April, are dropped by the range check.
				int nDay = GetDayInMonth(nYear, nMonth, (int)jsonEntry["_Day"]);
				if (nDay >= nDayFrom && nDay <= nDayTo)
				{
					DateTime tDate = new DateTime(nYear, nMonth, nDay);
					var aEntry = CreateRecord(tDate, jsonEntry);
					
					vRecords.Add((tDate, aEntry));
				}
			}

			// OrderBy is a stable sort, so records on the same day keep their template order.
			return vRecords.OrderBy(entry => entry.tDate);
		}



		private static void RemoveNonStandardProperties(SupaRecordJson aRecord)
		{
			RemoveNonStandardProperties(aRecord.Object);
		}
		
		
		
		private static void RemoveNonStandardProperties(JsonObject jsonEntry)
		{
			jsonEntry["_Day"] = null;
			jsonEntry["_ValDay"] = null;
			jsonEntry["_TxDay"] = null;
		}



		private SupaRecordJson CreateRecord(DateTime tDate, JsonObject jsonTemplate)
		{
			// pending or booked?
			SupaRecordJson aRecord = CreateRecord(jsonTemplate);

			// Today or later becomes PDNG with DateTime.MinValue as booking date; earlier days
			// become BOOK on tDate.
			if (tDate >= m_tToday)
			{
				aRecord.SetValue("BookgSts", "PDNG");
				aRecord.SetDate("BookgDt", DateTime.MinValue);
			}
			else
			{
				aRecord.SetValue("BookgSts", "BOOK");
				aRecord.SetDate("BookgDt", tDate);
			}

			// value date
			int nValDay = aRecord.GetNumber("_ValDay");
			DateTime tValueDate = CalcDate(tDate, nValDay == 0 ? (int?)null : nValDay);
			aRecord.SetDate("ValDt", tValueDate);

			// When entered, the transaction date is counted back from the value date, not from the
			// booking date.
			if (!aRecord.HasValue("_TxDay") || (!String.IsNullOrEmpty(aRecord.GetValue("_TxDay")) && aRecord.GetNumber("_TxDay") != 0)) // "" or 0 means _ValDay
			{
				int nTxDay = aRecord.GetNumber("_TxDay");
				DateTime tTxDate = CalcDate(tValueDate, nTxDay == 0 ? (int?)null : nTxDay);
				aRecord.SetDate("TxDt", tTxDate);
			}

			return aRecord;
		}



		private SupaRecordJson CreateRecord(JsonObject jsonTemplate)
		{
			// user defined properties are accepted unchanged
			
			SupaRecordJson aRecord = new SupaRecordJson((JsonObject)jsonTemplate.Clone());

			if (!String.IsNullOrEmpty(m_sCurrencyCode))
			{
				aRecord.SetValue("AmtCcy", m_sCurrencyCode);
			}

			// Only credit records get the remitted IBAN, which is null when no debtor IBAN was
			// supplied.
			if (aRecord.GetValue("CdtDbtInd") == "CRDT")
			{
				aRecord.SetValue("RmtdAcctIBAN", m_sDebtorIBAN); // may be updated if out of batch
			}

			return aRecord;
		}



		private static DateTime CalcDate(DateTime tRefDate, int? tDay)
		{
			int nRefDay = tRefDate.Day;

			DateTime tPrevMonth = new DateTime(tRefDate.Year, tRefDate.Month, 1).AddMonths(-1);
			int nPrevMonthDays = DateTime.DaysInMonth(tPrevMonth.Year, tPrevMonth.Month);

			if (tDay.HasValue)
			{
				int nDay = tDay.Value;

				int nDayInMonth = GetDayInMonth(tRefDate.Year, tRefDate.Month, nDay);
				// A day past the reference day means the previous month. With reference day 15,
				// day 20 gives day 20 of last month and 99 gives last month's final day.
				if (nDayInMonth > nRefDay)
				{
					nDayInMonth = GetDayInMonth(tPrevMonth.Year, tPrevMonth.Month, nDay);
					return new DateTime(tPrevMonth.Year, tPrevMonth.Month, Math.Min(nDayInMonth, nPrevMonthDays));
				}
				else
				{
					return new DateTime(tRefDate.Year, tRefDate.Month, nDayInMonth);
				}
			}
			else
			{
				if (nRefDay > 1)
				{
					return new DateTime(tRefDate.Year, tRefDate.Month, nRefDay - 1);
				}
				else
				{
					return new DateTime(tPrevMonth.Year, tPrevMonth.Month, nPrevMonthDays);
				}
			}
		}



		private static int GetDayInMonth(int nYear, int nMonth, int nDay)
		{
			int nDays = DateTime.DaysInMonth(nYear, nMonth);

			// 97, 98 and 99 count back from the month end: in a 30-day month they give 28, 29 and
			// 30.
			if (nDay >= 97 && nDay <= 99)
			{
				nDay = nDays - (99 - nDay);
			}

			return nDay;
		}
	}
}
