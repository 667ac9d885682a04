namespace Galvira.Charting {
    /// <summary>
    /// A set of related values that are displayed together in a chart.
    /// </summary>
    public sealed class ChartRow {
        private Chart m_aChart;
        private ChartColor m_tValueColor;

        /// <summary>
        /// Initializes a new ChartRow object.
        /// </summary>
        /// <param name="aChart">The Chart to which the row belongs.</param>
        internal ChartRow(Chart aChart) {
            m_aChart = aChart;
        }

        /// <summary>
        /// The value color.
        /// </summary>
        public ChartColor ValueColor {
            get {
                // A row colour that is not set (empty) falls back to the colour of the owning
                // chart.
                if (!m_tValueColor.IsEmpty) {
                    return m_tValueColor;
                }
                // This needs the chart passed in by the internal constructor; it must not be null.
                return m_aChart.ValueColor;
            }
            set {
                m_tValueColor = value;
            }
        }
    }
}
