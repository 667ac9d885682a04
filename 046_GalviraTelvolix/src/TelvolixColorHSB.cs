using System;
using System.Drawing;


namespace Galvira.Telvolix
{
	/// <summary>
	/// <para>
	/// The TelvolixColorHSB represents a color in Hue, Saturation, Brightness (also called
	/// value) color space.  It can convert from RGB colors and back, and offers several
	/// methods to perform color space specific operations that are useful in graphics
	/// editing.</para>
	/// <para>
	/// Hue is specified as 0 - 359.  A saturation of 0 translates to a perfect gray scale
	/// color in RGB colorspace (all components R, G, and B, have the same value).</para>
	/// </summary>
	///
	public struct TelvolixColorHSB
	{
		/// <summary>
		/// Contructor that initializes the structure with a preset H, S, and B values.
		/// No error checking is performed.
		/// </summary>
		///
		public TelvolixColorHSB(short nHue, byte nSaturation, byte nValue)
		{
			m_nHue          = nHue;
			m_nSaturation   = nSaturation;
			m_nValue        = nValue;
		}


		/// <summary>
		/// Get or sets the hue value.  Valid range is 0 - 359.
		/// </summary>
		///
		public short Hue
		{
			get { return m_nHue; }
			set
			{
				if ( value < 0 || value >= 360 )
				{
					throw new ArgumentOutOfRangeException( );
				}
				m_nHue = value;
			}
		}


		/// <summary>
		/// Gets or sets the saturation value.  Valid range is 0 - 100.
		/// </summary>
		///
		public byte Saturation
		{
			get { return m_nSaturation; }
			set
			{
				if (value > 100)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_nSaturation = value;
			}
		}


		/// <summary>
		/// Gets or sets the value (also called brightness).  Valid range is 0 - 100.
		/// </summary>
		///
		public byte Value
		{
			get { return m_nValue; }
			set
			{
				if (value > 100)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_nValue = value;
			}
		}


		/// <summary>
		/// Multiplies the saturation value of this color by the percentage specified as a
		/// factor.  For example if dPercent is 0.2, the saturation value is multiplies by
		/// 20 percent, or full saturation is 20 percent saturated.
		/// </summary>
		///
		public void MultSaturation(double dPercent)
		{
			// The byte cast truncates, e.g. 55 times 0.5 gives 27. A factor above 1 can push the
			// value past 100, or past 255 where the cast wraps.
			m_nSaturation = (byte)(m_nSaturation * dPercent);
		}


		/// <summary>
		/// Multiplies the negative of the saturation value of this color by the percentage
		/// specified as a factor.  For example if dPercent is 0.2, the saturation value is
		/// increased by 20 percent of the negative saturation value.  Therefore a
		/// saturation of 0 becomes 20, a saturation of 50 becomes 60, and a saturation of
		/// 80, becomes 84.  Any saturations of 100 are not changed.
		/// </summary>
		///
		public void NegMultSaturation(double dPercent)
		{
			// Moves saturation toward 100 by a fraction of the gap, e.g. 50 with 0.2 gives 50 + 10
			// = 60.
			m_nSaturation = (byte)((100 - m_nSaturation) * dPercent + m_nSaturation);
		}


		/// <summary>
		/// Multiplies the value value of this color by the percentage specified as a
		/// factor.  For example if dPercent is 0.2, the value is multiplied by 20 percent,
		/// or full value is 20 percent.
		/// </summary>
		///
		public void MultValue(double dPercent)
		{
			// Truncates like MultSaturation, e.g. 75 times 0.3 gives 22.
			m_nValue = (byte)(m_nValue * dPercent);
		}


		/// <summary>
		/// Multiplies the negative of the value value of this color by the percentage
		/// specified as a factor.  For example if dPercent is 0.2, the value value is
		/// increased by 20 percent of the negative value value.  Therefore a value of 0
		/// becomes 20, a value of 50 becomes 60, and a value of 80, becomes 84.  Any values
		/// of 100 are not changed.
		/// </summary>
		///
		public void NegMultValue(double dPercent)
		{
			// Moves value toward 100 by a fraction of the gap, e.g. 80 with 0.2 gives 84.
			m_nValue = (byte)((100 - m_nValue) * dPercent + m_nValue);
		}


		/// <summary>
		/// Returns an HSB color from a RGB color.  Values of rtRgbColor are not checked
		/// for validity. 
		/// </summary>
		///
		public static TelvolixColorHSB FromRgb(Color tRgbColor)
		{
			// Convert RGB to HSB
			//
			float fRed                  = tRgbColor.R / 255F;
			float fGreen                = tRgbColor.G / 255F;
			float fBlue                 = tRgbColor.B / 255F;
			float fHue;
			float fSaturation;
			float fMax                  = Math.Max( Math.Max( fRed, fGreen ), fBlue );
			float fMin                  = Math.Min( Math.Min( fRed, fGreen ), fBlue );

			// Perfect gray scale is no hue
			//
			if ( fMax == 0 )
			{
				fSaturation             = 0;
			}
			else
			{
				fSaturation             = ( fMax - fMin ) / fMax;
			}
			// When saturation is zero all channels are equal, so fMax - fMin would be zero below;
			// hue is set to 0.
			if ( fSaturation == 0 )
			{
				fHue                    = 0;

			}
			else
			{
				float fDeltaRed;
				float fDeltaGreen;
				float fDeltaBlue;
				fDeltaRed               = ( fMax - fRed ) / ( fMax - fMin );
				fDeltaGreen             = ( fMax - fGreen ) / ( fMax - fMin );
				fDeltaBlue              = ( fMax - fBlue ) / ( fMax - fMin );

				// Calculate hue in terms of degrees from 0 - 359
				//
				if ( fRed == fMax )
				{
					fHue                = fDeltaBlue - fDeltaGreen;
				}
				else
				{
					if ( fGreen == fMax )
					{
						fHue            = 2 + fDeltaRed - fDeltaBlue;
					}
					else
					{
						fHue            = 4 + fDeltaGreen - fDeltaRed;
					}
				}
				// Each unit spans 60 degrees. Pure magenta, 255,0,255, gives -1, so -60, then 300.
				fHue                    = 60 * fHue;
				if ( fHue < 0 )
				{
					fHue               += 360;
				}
			}
			// Hue is truncated while saturation and value are rounded, e.g. fMax 0.504 becomes 50.
			return new TelvolixColorHSB(
					(short)fHue,
					(byte)( ( fSaturation * 100 ) + 0.5 ),
					(byte)( ( fMax * 100 ) + 0.5 ) );
		}


		/// <summary>
		/// Converts this color to an RGB color.
		/// </summary>
		///
		public Color ToRgb()
		{
			if (m_nSaturation == 0)
			{
				// Perfect Gray scale, no hue
				//
				int nGray = m_nValue * 255 / 100;
				return Color.FromArgb(nGray, nGray, nGray);
			}

			// Algorithm from freely available internet.
			//
			int nHueBand                = m_nHue / 60;
			float fHueSection           = ( m_nHue % 60 ) / 60.0F;
			float fSaturation           = m_nSaturation / 100.0F;
			float fBrightness           = m_nValue / 100.0F;
			float fBrightSaturation     = fBrightness * ( 1 - fSaturation );
			float fFade                 = fBrightness * ( 1 - fSaturation * fHueSection );
			float fIncrease             = fBrightness * ( 1 - fSaturation * ( 1 - fHueSection ) );
			int nBrightScale            = (int)( fBrightness * 255F );
			int nBrightSaturationScale  = (int)( fBrightSaturation * 255F );
			int nFadeScale              = (int)( fFade * 255F );
			int nIncreaseScale          = (int)( fIncrease * 255F );

			switch ( nHueBand )
			{
				case 0 : return Color.FromArgb(
						nBrightScale, nIncreaseScale, nBrightSaturationScale );
				case 1 : return Color.FromArgb(
						nFadeScale, nBrightScale, nBrightSaturationScale );
				case 2 : return Color.FromArgb(
						nBrightSaturationScale, nBrightScale, nIncreaseScale );
				case 3 : return Color.FromArgb(
						nBrightSaturationScale, nFadeScale, nBrightScale );
				case 4 : return Color.FromArgb(
						nIncreaseScale, nBrightSaturationScale, nBrightScale );
				case 5 : return Color.FromArgb(
						nBrightScale, nBrightSaturationScale, nFadeScale );
				default : throw new InvalidProgramException( );
			}
		}


		private short           m_nHue;             // Hue value 0 - 359
		private byte            m_nSaturation;      // Saturation value 0 to 100
		private byte            m_nValue;           // Value (brightness) value 0 to 100
	}
}
