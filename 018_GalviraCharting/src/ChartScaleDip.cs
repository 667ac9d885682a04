using AppKit;

namespace Galvira.Charting
{
	/// <summary>
	/// Impl of IChartScaleDip for AppKit / Mac.
	/// </summary>
	public class ChartScaleDip : IChartScaleDip
	{
		/// <summary>
		/// Read once at construction from the main screen, so moving the window to a screen with
		/// another scale does not change it.
		/// </summary>
		private float m_nScale;

		/// <summary>
		/// Ctor.
		/// </summary>
		public ChartScaleDip()
		{
			// Scale for desktop is typically 1.0, so DIP to pixels transformation would be 1:1 without this.
			// However, newer Apple devices support HiDPI mode. Use the backing scale factor to get the screen scale.
			// NOTE: This does not currently support per-view scaling, but it is more efficient this way.
			m_nScale = (float)NSScreen.MainScreen.BackingScaleFactor;
		}

		public float ScaleFromDip(float nDip)
		{
			// Example: at a backing scale of 2.0, 10 DIP becomes 20 pixels.
			return nDip * m_nScale;
		}

		public float ScaleToDip(float nPixels)
		{
			// Inverse of ScaleFromDip; divides by the scale read at construction.
			return nPixels / m_nScale;
		}
	}
}
