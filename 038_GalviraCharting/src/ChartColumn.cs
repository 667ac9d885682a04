#if DEBUG
#endif

namespace Galvira.Charting
{
	public sealed class ChartColumn
	{
		private Chart m_aChart;
		private string m_sLabel;
		private ChartColor m_tLabelColor;
		private ChartColor m_tLabelBackgroundColor;
		
		internal ChartColumn(Chart aChart)
		{
			m_aChart = aChart;
		}
		
		public string Label
		{
			get
			{
				return m_sLabel;
			}
			set
			{
				m_sLabel = value;
			}
		}

		public ChartColor LabelColor
		{
			get
			{
				if (m_tLabelColor.IsEmpty)
				{
					return m_aChart.LabelColor;
				}
				return m_tLabelColor;
			}
			set
			{
				m_tLabelColor = value;
			}
		}

		public ChartColor LabelBackgroundColor
		{
			get
			{
				return m_tLabelBackgroundColor;
			}
			set
			{
				m_tLabelBackgroundColor = value;
			}
		}
	}
}
