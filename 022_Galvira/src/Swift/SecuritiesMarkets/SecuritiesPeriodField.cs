/*
 * Holds a from/to period. When both ends fall at midnight it is written under 69A as two dates
 * joined by '/', otherwise under 69B as two date-times, and either form parses back.
 * DateTime.MinValue marks an unset end: the field is empty only when both ends are unset.
 * Validation needs both ends set, with from not after to, and Clear returns both to MinValue.
 */
using System;
using System.Globalization;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPeriodField : SecuritiesGenericField
	{
		public SecuritiesPeriodField(string sTag, string sQualifier) : base(sTag ?? "69a", sQualifier) { }
		public DateTime FromDate
		{
			get { return m_tFromDate; }
			set { m_tFromDate = value; }
		}

		public DateTime ToDate
		{
			get { return m_tToDate; }
			set { m_tToDate = value; }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// With one end set and the other at MinValue the field is not empty, but it fails
			// OnValidate.
			get {return (m_tFromDate == DateTime.MinValue && m_tToDate == DateTime.MinValue);}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (m_tFromDate == DateTime.MinValue) return "SecuritiesPeriodField.FromDate not set.";
			if (m_tToDate == DateTime.MinValue) return "SecuritiesPeriodField.ToDate not set.";
			// Equal ends pass, so a single-instant or single-day period is valid.
			if (m_tFromDate > m_tToDate) return "SecuritiesPeriodField invalid date range.";

			return null;
		}

		protected override string OnChooseFieldTag()
		{
			// Use date-only if time is midnight
			//
			if (m_tFromDate.TimeOfDay == TimeSpan.Zero && m_tToDate.TimeOfDay == TimeSpan.Zero)
			{
				// For example, both ends at 00:00:00 give 69A, but a time of 09:30 on either end
				// gives 69B.
				return "69A";
			}
			return "69B";
		}

		protected override void OnClear()
		{
			m_tFromDate = DateTime.MinValue;
			m_tToDate = DateTime.MinValue;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			string sContent;
			switch (sTag)
			{
				case "69A":
					// Yields 17 characters: two eight-digit dates and a slash. Time of day is
					// dropped, which is why this form is chosen only at midnight.
					sContent = m_tFromDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "/" + m_tToDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
					break;
				case "69B":
					// Yields 29 characters: two 14-digit date-times and a slash. Anything finer
					// than whole seconds is not written.
					sContent = m_tFromDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "/" + m_tToDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
					break;
				default:
					// Any tag other than the two OnChooseFieldTag returns throws CannotGenerate.
					throw new SwiftException(SwiftExceptionCode.CannotGenerate);
			}

			return sContent;
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			string sFromDate;
			SwiftDate aFromSwiftDate = SwiftDate.NullDate;
			// The times stay NullTime for 69A and are parsed only for 69B.
			SwiftTime aFromSwiftTime = SwiftTime.NullTime;
			string sToDate;
			SwiftDate aToSwiftDate = SwiftDate.NullDate;
			SwiftTime aToSwiftTime = SwiftTime.NullTime;
			switch (aField.Tag)
			{
				case "69A":
					// The two successive ExtractSubfield calls return the from value and then the
					// to value.
					sFromDate = aField.ExtractSubfield(8, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
					sToDate = aField.ExtractSubfield(8, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
					aFromSwiftDate = SwiftDate.Parse(sFromDate, SwiftDateFormat.SwiftDateYYYYMMDD);
					aToSwiftDate = SwiftDate.Parse(sToDate, SwiftDateFormat.SwiftDateYYYYMMDD);
					break;
				case "69B":
					sFromDate = aField.ExtractSubfield(14, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
					sToDate = aField.ExtractSubfield(14, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
					// Each 14-digit value is split into its first eight digits for the date and
					// its last six for the time.
					aFromSwiftDate = SwiftDate.Parse(sFromDate.Substring(0, 8), SwiftDateFormat.SwiftDateYYYYMMDD);
					aFromSwiftTime = SwiftTime.Parse(sFromDate.Substring(8));
					aToSwiftDate = SwiftDate.Parse(sToDate.Substring(0, 8), SwiftDateFormat.SwiftDateYYYYMMDD);
					aToSwiftTime = SwiftTime.Parse(sToDate.Substring(8));
					break;
				default:
					// Tags other than 69A and 69B throw UnexpectedField.
					throw new SwiftException(SwiftExceptionCode.UnexpectedField);
			}

			m_tFromDate = aFromSwiftDate.ToDateTime(aFromSwiftTime);
			m_tToDate = aToSwiftDate.ToDateTime(aToSwiftTime);
		}

		#endregion
		#region Private Variables
		private DateTime m_tFromDate;
		private DateTime m_tToDate;
		#endregion
	}
}
