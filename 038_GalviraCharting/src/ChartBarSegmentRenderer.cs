/*
 * Draws a bar chart where each row's first value becomes one vertical bar, and the bars sit side
 * by side in a group centred horizontally in the drawing rectangle. Sizes are kept in dip and
 * converted with ScaleFromDip at each use. The column width is the row count times the bar width
 * plus the gaps between bars, and the chart width repeats that per column with column gaps.
 * OnDrawScales and OnDrawChart map values to y in the same way, so bars line up with the scale,
 * and GetValue reverses the horizontal layout to find the row under a point.
 */
using System;
using SkiaSharp;

namespace Galvira.Charting
{
    public class ChartBarSegmentRenderer : ChartRenderer
    {
        private const float DEFAULT_LINETHICKNESS_DIP    = 1f;
        private const float DEFAULT_BARWIDTH_DIP         = 16f;
        private const float DEFAULT_BARSPACING_DIP       = 0f;
        private const float DEFAULT_COLUMNSPACING_DIP    = 12f;
        private const float DEFAULT_FILLOPACITY          = 0.1f;
        private float       m_nLineThicknessDip          = DEFAULT_LINETHICKNESS_DIP;
        private float       m_nBarWidthDip               = DEFAULT_BARWIDTH_DIP;
        /// <summary>
        /// Bar spacing has no initializer, so it starts at 0, matching DEFAULT_BARSPACING_DIP.
        /// </summary>
        private float       m_nBarSpacingDip;
        private float       m_nColSpacingDip             = DEFAULT_COLUMNSPACING_DIP;
        private float       m_nFillOpacity               = DEFAULT_FILLOPACITY;

        public ChartBarSegmentRenderer(Chart aChart) : base(aChart)
        {
        }

        public float LineThickness
        {
            get
            {
                return m_nLineThicknessDip;
            }
            set
            {
                // Negative sizes are rejected but zero is allowed; a zero bar width together with
                // zero bar spacing makes GetValue return null.
                if (value < 0)
                    throw new ArgumentException();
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
                    throw new ArgumentException();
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
                    throw new ArgumentException();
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
                    throw new ArgumentException();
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
                // The opacity multiplies each value colour's alpha when bars are filled, so it is
                // limited to the range 0 to 1.
                if (value < 0 || value > 1)
                    throw new ArgumentException();
                m_nFillOpacity = value;
            }
        }

        public override float ComputeChartWidth()
        {
            int nColCount = Chart.ColumnCount;
            // With no columns this returns 0, which also keeps the count-minus-one spacing term
            // from going negative.
            if (nColCount == 0)
                return 0;
            float nColWidth = ComputeColumnWidth();
            float nColSpace = ScaleFromDip(m_nColSpacingDip);
            // Columns are separated only by the gaps between them; for example, 2 columns of width
            // 52 with spacing 12 give 52*2+12*1=116.
            return (nColWidth * nColCount + nColSpace * (nColCount - 1));
        }

        public float ComputeColumnWidth()
        {
            int nRowCount = Chart.RowCount;
            if (nRowCount == 0)
                return 0;
            float nBarWidth = ScaleFromDip(m_nBarWidthDip);
            float nBarSpace = ScaleFromDip(m_nBarSpacingDip);
            // For example, 3 rows with bar width 16 and spacing 2 give 16*3+2*2=52.
            return (nBarWidth * nRowCount + nBarSpace * (nRowCount - 1));
        }

        protected override SKPathEffect GetLineEffect()
        {
            // Returning null supplies no path effect for this renderer's lines.
            return (null);
        }

        public SKRect ComputeColumnRect(SKRect tChartRect, int nColIndex)
        {
            float nColWidth = ComputeColumnWidth();
            float nColSpace = ScaleFromDip(m_nColSpacingDip);
            float nColSlot  = nColWidth + nColSpace;
            // Columns repeat at a pitch of width plus spacing from the rect's left edge; index 2
            // with width 52 and spacing 12 starts 128 past Left, and the rect spans the full
            // height.
            float nColLeft  = tChartRect.Left + nColSlot * nColIndex;
            return new SKRect(nColLeft, tChartRect.Top, nColLeft + nColWidth, tChartRect.Bottom);
        }

        public int ComputeColumnIndex(SKRect tChartRect, float x)
        {
            float nColWidth = ComputeColumnWidth();
            float nSpacing  = ScaleFromDip(m_nColSpacingDip);
            float nSlotW    = nColWidth + nSpacing;
            float left      = tChartRect.Left;
            x -= left;
            // This is the inverse of ComputeColumnRect, and truncation maps a point in the gap
            // after a column to that column; an offset of 60 with pitch 64 gives 0.
            return ((int)(x / nSlotW));
        }

        protected override void OnDrawFooter(SKCanvas aCanvas, SKRect tRect)
        {}

        protected override void OnDrawScales(SKCanvas aCanvas, SKRect tRect)
        {
            float nMin = (float)MinValue;
            float nMax = (float)MaxValue;
            float nScale = 0;
            // Without a positive range the scale stays 0 and the zero line sits at mid-height.
            float nOrigin = tRect.MidY;
            if (nMax > nMin)
            {
                nScale  = (tRect.Height / (nMax-nMin));
                // The origin is the y of value zero; min -10 and max 30 over height 200 give scale
                // 5 and put it 150 below Top.
                nOrigin = tRect.Top + nScale * nMax;
            }
            // The zero line is drawn only when zero falls inside the rect, which is not the case,
            // for example, when the minimum is above zero.
            if (nOrigin >= tRect.Top && nOrigin <= tRect.Bottom)
                DrawScaleLine(aCanvas, tRect, nOrigin, null);
            DrawScales(aCanvas, tRect, nOrigin, nScale, false);
        }

        public override ChartValue GetValue(float x, float y)
        {
            int nColCount = Chart.ColumnCount;
            if (nColCount == 0)
                return (null);
            float nColWidth = ComputeColumnWidth();
            // The hit range is the bar group centred in ChartRect, the same way OnDrawChart
            // centres it.
            float nLeft = ChartRect.Left + ChartRect.Width / 2 - nColWidth / 2;
            if (x < nLeft || x > nLeft + nColWidth)
                return (null);
            float nBarPitch = ScaleFromDip(m_nBarWidthDip) + ScaleFromDip(m_nBarSpacingDip);
            // A zero pitch would make the row division below divide by zero.
            if (nBarPitch <= 0)
                return (null);
            // Bars are laid out per row from the centred start; a point in the spacing gap is
            // reported as the bar on its left.
            int nRow = (int)((x - nLeft) / nBarPitch);
            // Only the right edge with zero bar spacing can give RowCount, and that case is
            // rejected here.
            if (nRow > (Chart.RowCount-1))
                return (null);
            ChartValue[] aValues = Chart.GetRowValues(nRow);
            // As in drawing, only the row's first value is reported, and an empty row gives null.
            return (aValues.Length > 0 ? aValues[0] : null);
        }

        protected override void OnDrawChart(SKCanvas aCanvas, SKRect tRect)
        {
            int nRowCount = Chart.RowCount;
            float nColWidth      = ComputeColumnWidth();
            float nMinValue      = (float)MinValue;
            float nMaxValue      = (float)MaxValue;
            float nBarWidth      = ScaleFromDip(m_nBarWidthDip);
            float nBarSpacing    = ScaleFromDip(m_nBarSpacingDip);
            float nColSpacing    = ScaleFromDip(m_nColSpacingDip);
            float nColPitch      = nColWidth + nColSpacing;
            // This offset is measured from tRect.Left, so the group is centred in the rect.
            float nCenterLeft    = tRect.Left + tRect.Width / 2 - nColWidth / 2;
            // As in the scale code, without a usable range the zero line sits mid-height with a
            // zero scale.
            float nScale         = 0;
            float nOrigin        = tRect.MidY;
            if (nMaxValue > nMinValue)
            {
                nScale  = tRect.Height / (nMaxValue - nMinValue);
                nOrigin = tRect.Top + nScale*nMaxValue;
            }
            for (int nRow = 0; nRow < nRowCount; nRow ++)
            {
                ChartValue[] aValues = Chart.GetRowValues(nRow);
                int nValueIndex = 0; // Each bar visualizes only the first of the multiple data values
                if (aValues.Length > 0)
                {
                    ChartValue oValue = aValues[nValueIndex];
                    // Bars step right by width plus spacing per row; row 2 with width 16 and
                    // spacing 2 starts 36 past the group's left edge, and with nValueIndex at 0
                    // the column term adds nothing.
                    float nLeft   = nCenterLeft + nColPitch*nValueIndex + (nBarWidth+nBarSpacing)*nRow;
                    float vValue  = (float)oValue.Value;
                    // Screen y grows downward, so positive values land above the origin when the
                    // scale is positive.
                    float nValueY = nOrigin - nScale*vValue;
                    SKRect tBarRect;
                    // SKRect expects top above bottom, so bars above and below the zero line take
                    // their edges in swapped order.
                    if (nValueY <= nOrigin)
                        tBarRect = new SKRect(nLeft, nValueY, nLeft + nBarWidth, nOrigin);
                    else
                        tBarRect = new SKRect(nLeft, nOrigin, nLeft + nBarWidth, nValueY);
                    using (var paint = new SKPaint())
                    {
                        // The fill alpha is the colour's alpha scaled by FillOpacity and truncated
                        // by the byte cast; 200 times 0.1 gives 20.
                        ChartColor fillColor = oValue.Color.WithAlpha((byte)(oValue.Color.Alpha * m_nFillOpacity));
                        paint.Style       = SKPaintStyle.Fill;
                        paint.Color       = fillColor.ToSKColor();
                        aCanvas.DrawRect(tBarRect, paint);
                    }
                    // The outline is drawn after the fill so it sits on top at the colour's own
                    // alpha.
                    using (var paint = new SKPaint())
                    {
                        paint.Style       = SKPaintStyle.Stroke;
                        paint.StrokeWidth = ScaleFromDip(m_nLineThicknessDip);
                        paint.StrokeJoin  = SKStrokeJoin.Round;
                        paint.Color       = oValue.Color.ToSKColor();
                        aCanvas.DrawRect(tBarRect, paint);
                    }
                }
            }
        }
    }
}
