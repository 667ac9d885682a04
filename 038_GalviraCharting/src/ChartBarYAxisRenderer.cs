/*
 * Draws only the vertical value scale for a bar chart. OnDrawScales maps the value range onto the
 * rect height, draws the zero line only where zero falls inside the rect, and then calls
 * DrawScales with true where the segment renderer passes false. The footer and the chart area draw
 * nothing.
 */
using SkiaSharp;

namespace Galvira.Charting
{
    public class ChartBarYAxisRenderer : ChartRenderer
    {
        public ChartBarYAxisRenderer(Chart aChart) : base(aChart)
        {}

        protected override void OnDrawFooter(SKCanvas aCanvas, SKRect tRect)
        {}

        protected override void OnDrawScales(SKCanvas aCanvas, SKRect tRect)
        {
            float nMin = (float)MinValue;
            float nMax = (float)MaxValue;
            float nScale = 0;
            float nOrigin = tRect.MidY;
            if (nMax > nMin)
            {
                nScale  = (tRect.Height / (nMax-nMin));
                nOrigin = tRect.Top + nScale * nMax;
            }
            if (nOrigin >= tRect.Top && nOrigin <= tRect.Bottom)
                DrawScaleLine(aCanvas, tRect, nOrigin, null);
            DrawScales(aCanvas, tRect, nOrigin, nScale, true);
        }

        protected override SKPathEffect GetLineEffect()
        {
            return (null); // Draw lines non-dashed
        }

        protected override void OnDrawChart(SKCanvas aCanvas, SKRect tRect)
        {}
    }
}
