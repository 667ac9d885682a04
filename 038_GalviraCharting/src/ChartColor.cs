#if DEBUG
#endif

using SkiaSharp;

namespace Galvira.Charting
{
    public struct ChartColor
    {
		public static readonly ChartColor Empty = new ChartColor(0);
		public static readonly ChartColor Black = new ChartColor(0, 0, 0);
		public static readonly ChartColor White = new ChartColor(255, 255, 255);

		private uint m_argb;
	
		public ChartColor(uint argb)
		{
			m_argb = argb;
		}
		
		public ChartColor(byte r, byte g, byte b)
		{
			m_argb = 0xFF000000 | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
		}
		
		public ChartColor(byte r, byte g, byte b, byte a)
		{
			m_argb = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
		}
		
		public bool IsEmpty
		{
			get
			{
				return m_argb == 0;
			}
		}
		
		public uint ARGB
		{
			get
			{
				return m_argb;
			}
		}
    
		public byte Red
		{
			get
			{
				return (byte)((m_argb >> 16) & 0xFF);
			}
		}

		public byte Green
		{
			get
			{
				return (byte)((m_argb >> 8) & 0xFF);
			}
		}

		public byte Blue
		{
			get
			{
				return (byte)(m_argb & 0xFF);
			}
		}

		public byte Alpha
		{
			get
			{
				return (byte)((m_argb >> 24) & 0xFF);
			}
		}

		public ChartColor WithAlpha(byte a)
		{
			return new ChartColor((m_argb & 0x00FFFFFF) | ((uint)a << 24));
		}
		
		public SKColor ToSKColor()
		{
			return new SKColor(m_argb);
		}
    }
}
