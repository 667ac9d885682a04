/*
 * Represents one time segment of a segmented totals chart as a chart with one column and one row
 * per bar, covering Months months from StartDate. Bars are written by AddBar into consecutive
 * rows, and the segment's position (Index) and length drive the primary and secondary labels. When
 * no tooltip is assigned, one is computed from the stored bar values.
 */
using System;
using System.Text;
using System.Globalization;

using Galvira.Charting;
using Galvira.FinModel;
using Galvira.World;

namespace Galvira.BankingForms
{
	public class BankingChartsBarChart : Chart
	{
		#region Public methods

		public BankingChartsBarChart(DateTime tStartDate, int nMonths, int nIndex, int nBarCount) : base(1, nBarCount, zeroBased: true)
		{
			m_tStartDate = tStartDate;
			m_nMonths = nMonths;
			m_nIndex = nIndex;
		}

		public DateTime StartDate
		{
			get	{ return m_tStartDate; }
		}

		public DateTime EndDate
		{
			get	{ return m_tStartDate.AddMonths(m_nMonths); }
		}

		public int Months
		{
			get	{ return m_nMonths; }
		}

		public string LabelPrimary
		{
			get
			{
				// One-month segments show the month abbreviation, three-month segments "Q1" to
				// "Q4", twelve-month segments the year; any other length gives null.
				if (m_nMonths == 1)
					return m_tStartDate.ToString("MMM", CultureInfo.CurrentUICulture);
				else if (m_nMonths == 3)
				{
					int nQuarter = ((m_tStartDate.Month - 1) / 3) + 1;
					return string.Format("Q{0:D}", nQuarter);
				}
				else if (m_nMonths == 12)
					return m_tStartDate.Year.ToString();
				else
					return null;
			}
		}

		public string LabelSecondary
		{
			get
			{
				// The year appears only on the first chart (index 0) or on a segment starting in
				// January, so it shows once at each year boundary.
				if ((m_nMonths == 1) || (m_nMonths == 3))
				{
					if ((m_tStartDate.Month != 1) && (m_nIndex != 0))
						return null;
					return m_tStartDate.Year.ToString();
				}
				else
					return null;
			}
		}

		public int Index
		{
			get { return m_nIndex; }
		}

		/// <summary>
		/// m_nNextBarIndex starts at zero, so the first call fills row 0 and each later call the
		/// next row.
		/// </summary>
		public void AddBar(decimal nBarValue, ChartColor nColor)
		{
			this.SetValue(m_nNextBarIndex++, 0, nBarValue, nColor);
		}

		public string ToolTip
		{
			get { return m_sToolTip ?? _GetDefaultToolTip(); }
			set { m_sToolTip = value; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Lists each row's value on its own line and, when there is more than one row, adds their
		/// sum as a final line.
		/// </summary>
		private string _GetDefaultToolTip()
		{
			StringBuilder sb = new StringBuilder();
			decimal nNetSituation = decimal.Zero;
			for (int i = 0; i < this.RowCount; i++)
			{
				if (i > 0)
					sb.AppendLine();
				decimal nValue = this.GetValue(i, 0).Value;
				sb.Append(_FormatValue(nValue));
				nNetSituation += nValue;
			}

			if (this.RowCount > 1)
			{
				sb.AppendLine();
				sb.Append(_FormatValue(nNetSituation));
			}

			return sb.ToString();
		}

		private static string _FormatValue(decimal nValue)
		{
			return ModelAmount.FormatBalance(nValue, WorldInfo.DefaultCurrencyCode);
		}

		private string		m_sToolTip				= null;
		private DateTime	m_tStartDate;
		private int			m_nMonths;
		private int			m_nIndex;
		private int			m_nNextBarIndex;
		#endregion
	}
}
