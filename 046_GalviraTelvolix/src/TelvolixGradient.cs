using System;
using System.Drawing;


namespace Galvira.Telvolix
{
	/// <summary>
	/// Caches a dithered gradient strip and stretches it in pieces over Width by Height. Any
	/// property change discards the cache.
	/// </summary>
	public class TelvolixGradient : IDisposable
	{
		public TelvolixGradient()
		{
		}
		
		
		public void Dispose() {
			_DisposeGradientBitmap();
		}
		
		public Color FirstColor {
			get { return m_tFirstColor; }
			set {
				if (value != m_tFirstColor) {
					m_tFirstColor = value;
					_DisposeGradientBitmap();
				}
			}
		}
		
		public Color SecondColor {
			get { return m_tSecondColor; }
			set {
				if (value != m_tSecondColor) {
					m_tSecondColor = value;
					_DisposeGradientBitmap();
				}
			}
		}
		
		public TelvolixGradientMode Mode {
			get { return m_nMode; }
			set {
				if (value != m_nMode) {
					m_nMode = value;
					_DisposeGradientBitmap();
				}
			}
		}
		
		public int Width {
			get { return m_nWidth; }
			set {
				if (value != m_nWidth) {
					m_nWidth = value;
					_DisposeGradientBitmap();
				}
			}
		}
		
		public int Height {
			get { return m_nHeight; }
			set {
				if (value != m_nHeight) {
					m_nHeight = value;
					_DisposeGradientBitmap();
				}
			}
		}
		
		public void Paint(Graphics g, int x, int y) {
		
			// Nothing is drawn for a zero or negative size, so no bitmap is built with a zero
			// divisor.
			if (m_nWidth <= 0 || m_nHeight <= 0)
				return;
			if (m_aGradientBitmap == null)
				_CreateGradientBitmap();
			
			if (m_nMode == TelvolixGradientMode.Vertical) {
				Rectangle tSource = new Rectangle(0, 0, m_aGradientBitmap.Width, TelvolixGradient.STRIPTHICKNESS);
				for (int yOffset = 0; yOffset < m_nHeight; yOffset += TelvolixGradient.STRIPTHICKNESS) {
					int nStripHeight = Math.Min(TelvolixGradient.STRIPTHICKNESS, m_nHeight - yOffset);
					// Scales the source to the bitmap height, so the doubled emulation bitmap (32
					// rows for STRIPTHICKNESS 16) is read in full per strip.
					tSource.Height = nStripHeight * m_aGradientBitmap.Height / TelvolixGradient.STRIPTHICKNESS;
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(x, y + yOffset, m_nWidth, nStripHeight), tSource, GraphicsUnit.Pixel);
				}
			}
			else {
				Rectangle tSource = new Rectangle(0, 0, TelvolixGradient.STRIPTHICKNESS, m_aGradientBitmap.Height);
				for (int xOffset = 0; xOffset < m_nWidth; xOffset += TelvolixGradient.STRIPTHICKNESS) {
					int nStripWidth = Math.Min (TelvolixGradient.STRIPTHICKNESS, m_nWidth - xOffset);
					tSource.Width = nStripWidth * m_aGradientBitmap.Width / TelvolixGradient.STRIPTHICKNESS;
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(x + xOffset, y, nStripWidth, m_nHeight), tSource, GraphicsUnit.Pixel);
				}
			}
		}
		
		private void _CreateGradientBitmap() {
			
			// Create a bitmap in the format of the screen.
			TelvolixDC aScreenDC = TelvolixDC.GetScreenDC();
			bool fEmul = aScreenDC.IsEmulationLayer;
			aScreenDC.Release(IntPtr.Zero);
			
			int nPixels = 0;
			if (m_nMode == TelvolixGradientMode.Vertical) {
				// This mode is just for buttons and headers.

				// Compensate for narrow screens:
				// The windows embedded compact emulation layer corrupts narrow vertical gradients.
				// Use a wider gradient that effectively displays only half
				// when painting it (because we stretch it over twice the width).
				if (fEmul) {
					m_aGradientBitmap = new Bitmap (m_nWidth * 2, 32);
					nPixels = m_nWidth * 2;
				}
				else {
					m_aGradientBitmap = new Bitmap (m_nWidth, STRIPTHICKNESS);
					nPixels = m_nWidth;
				}
			} else {
				// This mode is used for form item values.
				
				// Compensate for small heights:
				// The windows embedded compact emulation layer corrupts short horizontal gradients.
				// Use a taller gradient that effectively displays only half
				// when painting it (because we stretch it over twice the height).
				if (fEmul) {
					m_aGradientBitmap = new Bitmap (32, m_nHeight * 2);
					nPixels = m_nHeight * 2;
				}
				else {
					m_aGradientBitmap = new Bitmap (STRIPTHICKNESS, m_nHeight);
					nPixels = m_nHeight;
				}
			}
			
			// Determine how many color bits the bitmap has.
			m_aGradientBitmap.SetPixel(0, 0, Color.FromArgb(255, 255, 255));
			Color tMaxCol = m_aGradientBitmap.GetPixel(0, 0);
			int nRightShiftR = _BitShift(tMaxCol.R);
			int nRightShiftG = _BitShift(tMaxCol.G);
			int nRightShiftB = _BitShift(tMaxCol.B);
			
			// By how much shall we add for every next pixel?
			// Use shifting to add to 16 bit fixed point values without rounding errors.
			int nAddR = ((m_tSecondColor.R << 16) - (m_tFirstColor.R << 16)) / nPixels;
			int nAddG = ((m_tSecondColor.G << 16) - (m_tFirstColor.G << 16)) / nPixels;
			int nAddB = ((m_tSecondColor.B << 16) - (m_tFirstColor.B << 16)) / nPixels;
			
			// Plot four lines painting the gradient.
			// They all have slight offsets in color values to
			// create a mosaic that produces a dithering effect.
			int[,] tOffset = {{0x0, 0x8000, 0x2000, 0xA000}, {0xC000, 0x4000, 0xE000, 0x6000}, {0x3000, 0xB000, 0x1000, 0x9000}, {0xF000, 0x7000, 0xD000, 0x5000}};
			for (int k = 0; k < 4; k++) {
				int nR = m_tFirstColor.R << 16;
				int nG = m_tFirstColor.G << 16;
				int nB = m_tFirstColor.B << 16;
				for (int i = 0; i < nPixels; i++) {
					// Row k and column i pick the threshold, so neighbouring pixels round
					// differently.
					int nOffsetR = tOffset[k & 3, i & 3] << nRightShiftR;
					int nOffsetG = tOffset[k & 3, i & 3] << nRightShiftG;
					int nOffsetB = tOffset[k & 3, i & 3] << nRightShiftB;
			
					// Determine the current color, including the offset and using 16 bit fixed point values.
					// Limit it to 24 bits so we don't overflow.
					int nCurR = Math.Min(0x00FFFFFF, nR + nOffsetR);
					int nCurG = Math.Min(0x00FFFFFF, nG + nOffsetG);
					int nCurB = Math.Min(0x00FFFFFF, nB + nOffsetB);
			
					byte nByteR = (byte)(nCurR >> 16);
					byte nByteG = (byte)(nCurG >> 16);
					byte nByteB = (byte)(nCurB >> 16);
			
					if (m_nMode == TelvolixGradientMode.Vertical)
						m_aGradientBitmap.SetPixel(i, k, Color.FromArgb(nByteR, nByteG, nByteB));
					else
						m_aGradientBitmap.SetPixel(k, i, Color.FromArgb(nByteR, nByteG, nByteB));
			
					// Increase the current color by the increment for next iteration.
					nR += nAddR;
					nG += nAddG;
					nB += nAddB;
				}
			}
			
			// Replicate the rows or columns.
			using (Graphics g = Graphics.FromImage(m_aGradientBitmap)) {
				// Only the first four rows or columns were plotted; each copy doubles them, 4 to 8
				// to 16, and to 32 in emulation.
				if (m_nMode == TelvolixGradientMode.Vertical) {
					// Replicate the row four times.
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(0, TelvolixGradient.STRIPTHICKNESS / 4, nPixels, TelvolixGradient.STRIPTHICKNESS / 4),
						new Rectangle(0, 0, nPixels, TelvolixGradient.STRIPTHICKNESS / 4), GraphicsUnit.Pixel);
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(0, TelvolixGradient.STRIPTHICKNESS / 2, nPixels, TelvolixGradient.STRIPTHICKNESS / 2),
						new Rectangle(0, 0, nPixels, TelvolixGradient.STRIPTHICKNESS / 2), GraphicsUnit.Pixel);
					
					// Compensate for a wide emulation display.
					if (fEmul) {
						g.DrawImage(m_aGradientBitmap,
							new Rectangle(0, TelvolixGradient.STRIPTHICKNESS, nPixels, TelvolixGradient.STRIPTHICKNESS),
							new Rectangle(0, 0, nPixels, TelvolixGradient.STRIPTHICKNESS), GraphicsUnit.Pixel);
					}
				} else {
					// Replicate the column four times.
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(TelvolixGradient.STRIPTHICKNESS / 4, 0, TelvolixGradient.STRIPTHICKNESS / 4, nPixels),
						new Rectangle(0, 0, TelvolixGradient.STRIPTHICKNESS / 4, nPixels), GraphicsUnit.Pixel);
					g.DrawImage(m_aGradientBitmap,
						new Rectangle(TelvolixGradient.STRIPTHICKNESS / 2, 0, TelvolixGradient.STRIPTHICKNESS / 2, nPixels),
						new Rectangle(0, 0, TelvolixGradient.STRIPTHICKNESS / 2, nPixels), GraphicsUnit.Pixel);
					
					// Compensate for a high emulation display.
					if (fEmul) {
						g.DrawImage(m_aGradientBitmap,
							new Rectangle(TelvolixGradient.STRIPTHICKNESS, 0, TelvolixGradient.STRIPTHICKNESS, nPixels),
							new Rectangle(0, 0, TelvolixGradient.STRIPTHICKNESS, nPixels), GraphicsUnit.Pixel);
					}
				}
			}
		}
		
		private void _DisposeGradientBitmap() {
			if (m_aGradientBitmap != null) {
				m_aGradientBitmap.Dispose();
				m_aGradientBitmap = null;
			}
		}
		
		/// <summary>
		/// Counts trailing zero bits of the channel mask; 0xF8 (5-bit channel) gives 3. A zero mask
		/// gives 8.
		/// </summary>
		private static int _BitShift(byte nByteMask) {
			int nBitShift = 0;
			for (int nMask = 1 ; nMask < 0x100 ; nMask <<= 1) {
				if ((nMask & nByteMask) != 0)
					break;
				nBitShift++;
			}
			return nBitShift;
		}
		
		
		private const int STRIPTHICKNESS = 16;
		
		private Color m_tFirstColor;
		private Color m_tSecondColor;
		private TelvolixGradientMode m_nMode;
		private int m_nWidth;
		private int m_nHeight;
		private Bitmap m_aGradientBitmap;
	}
}
