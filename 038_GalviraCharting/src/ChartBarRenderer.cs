using System;
using System.Collections.Generic;
#if DEBUG
#endif

using SkiaSharp;

namespace Galvira.Charting
{
	public class ChartBarRenderer : ChartRenderer
	{
		private const float DEFAULT_LINETHICKNESS_DIP	= 1.0f;
		private const float DEFAULT_BARWIDTH_DIP		= 16.0f;
		private const float DEFAULT_BARSPACING_DIP		= 0.0f;
		private const float DEFAULT_COLUMNSPACING_DIP	= 12.0f;
		private const float DEFAULT_FILLOPACITY			= 0.1f;

		private float m_nBarSpacingDip;
		private float m_nLineThicknessDip = DEFAULT_LINETHICKNESS_DIP;
		private float m_nBarWidthDip = DEFAULT_BARWIDTH_DIP;
		private float m_nColSpacingDip = DEFAULT_COLUMNSPACING_DIP;
		private float m_nFillOpacity = DEFAULT_FILLOPACITY;

		public ChartBarRenderer(Chart aChart) : base(aChart)
		{
			FooterHeightDip = 24;
		}

		public float LineThickness
		{
			get
			{
				return m_nLineThicknessDip;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException();
				}
				m_nLineThicknessDip = value;
			}
		}

		public float BarWidth
		{
			get
			{
				return m_nBarWidthDip;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException();
				}
				m_nBarWidthDip = value;
			}
		}
		
		public float BarSpacing
		{
			get
			{
				return m_nBarSpacingDip;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException();
				}
				m_nBarSpacingDip = value;
			}
		}
		
		public float ColumnSpacing
		{
			get
			{
				return m_nColSpacingDip;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException();
				}
				m_nColSpacingDip = value;
			}
		}
		
		public float FillOpacity
		{
			get
			{
				return m_nFillOpacity;
			}
			set
			{
				if (value < 0 || value > 1)
				{
					throw new ArgumentException();
				}
				m_nFillOpacity = value;
			}
		}

		public override float ComputeChartWidth()
		{
			int nColumns = Chart.ColumnCount;
			if (nColumns == 0)
			{
				return 0;
			}
			
			float nBarColWidth = ComputeColumnWidth();
			float nColumnSpacing = ScaleFromDip(m_nColSpacingDip);

			return nBarColWidth * nColumns + nColumnSpacing * (nColumns - 1);
		}

		public float ComputeColumnWidth()
		{
			int nRows = Chart.RowCount;
			if (nRows == 0)
			{
				return 0;
			}
			
			float nBarWidth = ScaleFromDip(m_nBarWidthDip);
			float nBarSpacing = ScaleFromDip(m_nBarSpacingDip);
			return nBarWidth * nRows + nBarSpacing * (nRows - 1);
		}
		
		public SKRect ComputeColumnRect(SKRect tChartRect, int nColIndex)
		{
			float nBarColWidth = ComputeColumnWidth();
			float nColumnSpacing = ScaleFromDip(m_nColSpacingDip);
			float nBarColIncr = nBarColWidth + nColumnSpacing;

			float x1 = tChartRect.Left + (nBarColIncr * nColIndex);
			float x2 = x1 + nBarColWidth;

			return new SKRect(x1, tChartRect.Top, x2, tChartRect.Bottom);
		}
		
		public int ComputeColumnIndex(SKRect tChartRect, float x)
		{
			float nBarColWidth = ComputeColumnWidth();
			float nColumnSpacing = ScaleFromDip(m_nColSpacingDip);
			
			float nBarColIncr = nBarColWidth + nColumnSpacing;
			float fxBase = tChartRect.Left;

			x = x - fxBase;
			return (int)(x / nBarColIncr);
		}
		
		protected override void OnDrawFooter(SKCanvas aCanvas, SKRect tRect)
		{
			// Column width and horizontal origin

			float nBarColWidth = ComputeColumnWidth();
			float nColumnSpacing = ScaleFromDip(m_nColSpacingDip);
			float nBarColIncr = nBarColWidth + nColumnSpacing;
			
			float x = tRect.Left + (nBarColWidth / 2);
			
			
            IList<ChartColumn> vColumns = Chart.Columns;
            int nColumns = vColumns.Count;

			// Prepare paint

			using (SKPaint aPaint = new SKPaint())
			{
				aPaint.TextAlign = SKTextAlign.Center;
				aPaint.TextSize = ScaleFromDip(LabelTextSizeDip);
				aPaint.IsAntialias = true;
				aPaint.IsStroke = false;

				// Determine text position and background size

				SKRect tLabelBounds = new SKRect();
				aPaint.MeasureText("XXX", ref tLabelBounds);
				
				float yLabel = tRect.Top + (tRect.Height - tLabelBounds.Height) / 2 - tLabelBounds.Top;
				float dyBack = ScaleFromDip(8) + tLabelBounds.Height;

				
				// Draw
				
				for (int nCol = 0; nCol < nColumns; nCol++)
				{
					float xPos = x + (nBarColIncr * nCol);
					ChartColumn aColumn = vColumns[nCol];
					
					string sLabel = aColumn.Label;
					if (!aColumn.LabelBackgroundColor.IsEmpty)
					{
						float nRadius = dyBack / 2;
						
						SKRect tBackRect = new SKRect(xPos - nBarColWidth / 2, tRect.MidY - nRadius, 
							xPos + nBarColWidth / 2, tRect.MidY + nRadius);
						
						SKPaint aBackPaint = new SKPaint();
						aBackPaint.Style = SKPaintStyle.Fill;
						aBackPaint.Color = aColumn.LabelBackgroundColor.ToSKColor();
						aBackPaint.IsAntialias = true;

						aCanvas.DrawRoundRect(tBackRect, nRadius, nRadius, aBackPaint);
						aBackPaint.Dispose();
					}
					
					if (!string.IsNullOrEmpty(sLabel))
					{
						aColumn.LabelColor.ToSKColor();
						aPaint.Color = aColumn.LabelColor.ToSKColor();
						aCanvas.DrawText(sLabel, xPos, yLabel, aPaint);
					}
				}
			}
		}
		
		protected override void OnDrawScales(SKCanvas aCanvas, SKRect tRect)
		{
		}
		
		protected override void OnDrawChart(SKCanvas aCanvas, SKRect tRect)
		{
			// Bar geometry
			
			int nRows = Chart.RowCount;
			float nValueMin = (float)MinValue;
			float nValueMax = (float)MaxValue;
			float nBarWidth = ScaleFromDip(m_nBarWidthDip);
			float nBarSpacing = ScaleFromDip(m_nBarSpacingDip);
			float nBarColWidth = ComputeColumnWidth();
			float nColumnSpacing = ScaleFromDip(m_nColSpacingDip);
			float nBarColIncr = nBarColWidth + nColumnSpacing;

			float x0 = tRect.Left;
			// Without a usable range the zero line sits mid-height with a zero scale.
			float nValFactor = 0;
			float nValOrigin = tRect.MidY;
			if (nValueMax > nValueMin)
			{
				nValFactor = tRect.Height / (nValueMax - nValueMin);
				nValOrigin = tRect.Top + (nValFactor * nValueMax);
			}

			
			// Draw bars

			for (int nRow = 0; nRow < nRows; nRow++)
			{
				ChartValue[] vRowValues = Chart.GetRowValues(nRow);
                int nColumns = vRowValues.Length;
				for (int nCol = 0; nCol < nColumns; nCol++)
				{
					ChartValue tValue = vRowValues[nCol];
					
					float nColOffset = x0 + (nBarColIncr * nCol);
					float xPos = nColOffset + (nBarWidth + nBarSpacing) * nRow;

					float yVal = nValOrigin - nValFactor * (float)tValue.Value;
					SKRect rect = yVal <= nValOrigin ? 
						new SKRect(xPos, yVal, xPos + nBarWidth, nValOrigin) :
						new SKRect(xPos, nValOrigin, xPos + nBarWidth, yVal);

					// Fill
					
					using (SKPaint aPaint = new SKPaint())
					{
						ChartColor tColor = tValue.Color;
						ChartColor tFillColor = tColor.WithAlpha((byte)(tValue.Color.Alpha * m_nFillOpacity));

						aPaint.Style = SKPaintStyle.Fill;
						aPaint.Color = tFillColor.ToSKColor();
						aCanvas.DrawRect(rect, aPaint);
					}

					// Stroke

					using (SKPaint aPaint = new SKPaint())
					{
						aPaint.Style = SKPaintStyle.Stroke;
						aPaint.StrokeWidth = ScaleFromDip(m_nLineThicknessDip);
						aPaint.StrokeJoin = SKStrokeJoin.Round;
						aPaint.Color = tValue.Color.ToSKColor();
						aCanvas.DrawRect(rect, aPaint);
					}
				}
			}
		}
	}
}
