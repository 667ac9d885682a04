using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Galvira.Charting;
using SkiaSharp;
using Xunit;

namespace Galvira.Tests
{
	public class ChartingTests
	{
		//------------------------------------------------------------------------------------

		/// <summary>
		/// Draws the chart as the views do (DrawChart on the whole canvas) onto Skia's SVG canvas,
		/// so the computed shapes and labels can be read back.
		/// </summary>
		static XElement _Draw(ChartRenderer aRenderer, float nWidth, float nHeight)
		{
			using (var aStream = new MemoryStream())
			{
				using (var aWStream = new SKManagedWStream(aStream))
				using (SKCanvas aCanvas = SKSvgCanvas.Create(new SKRect(0, 0, nWidth, nHeight), aWStream))
				{
					aRenderer.DrawChart(aCanvas, new SKRect(0, 0, nWidth, nHeight));
				}
				aStream.Position = 0;
				return XElement.Load(aStream);
			}
		}

		static IEnumerable<XElement> _All(XElement aSvg, string sName)
		{
			return aSvg.Descendants().Where(e => e.Name.LocalName == sName);
		}

		static string[] _Labels(XElement aSvg)
		{
			return _All(aSvg, "text").Select(e => e.Value.Trim()).ToArray();
		}

		static float _F(XElement e, string sAttribute)
		{
			string s = (string)e.Attribute(sAttribute);
			return s == null ? 0 : float.Parse(s, CultureInfo.InvariantCulture);
		}

		static float[] _Numbers(string s)
		{
			return Regex.Matches(s, @"-?[0-9.]+").Cast<Match>().Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// The y of each solid horizontal scale line "M x y L x2 y".
		/// </summary>
		static float[] _ScaleLines(XElement aSvg)
		{
			return _All(aSvg, "path")
				.Select(e => (string)e.Attribute("d"))
				.Where(d => Regex.IsMatch(d, @"^M[-0-9.]+ [-0-9.]+L[-0-9.]+ [-0-9.]+$"))
				.Select(d => _Numbers(d)).Where(v => v[1] == v[3]).Select(v => v[1]).ToArray();
		}

		//------------------------------------------------------------------------------------

		[Fact]
		public void LineAndBarChartsAreComputedFromTheirValues()
		{
			// Line chart of a balance, not zero based: 5 days, a label under each.
			decimal[] vBalance = { 0, 100, 50, -50, 200 };
			var aLineChart = new Chart(5, 1, false);
			aLineChart.ValueColor = new ChartColor(0, 0, 255);
			for (int i = 0; i < vBalance.Length; i++)
			{
				aLineChart.SetValue(i, vBalance[i], ChartColor.Empty);
				aLineChart.Columns[i].Label = "D" + i.ToString();
			}
			XElement aLineSvg = _Draw(new ChartLineRenderer(aLineChart), 400, 200);

			// Values area: 20 footer at the bottom, 4 at the top; the range gets 5% headroom.
			float nTop = 4, nBottom = 180;
			float nMin = -50, nMax = 200 + 250 * 0.05f;
			float nScale = (nBottom - nTop) / (nMax - nMin);
			float nOrigin = nTop + nScale * nMax;
			XElement aLine = _All(aLineSvg, "path").Single(e => ((string)e.Attribute("stroke") ?? "").StartsWith("url("));
			float[] vPath = _Numbers((string)aLine.Attribute("d"));
			for (int i = 0; i < vBalance.Length; i++)
			{
				// "M x0 y0" then per segment "C c1 c2 x y": the points are every 6th pair.
				int nIndex = i == 0 ? 0 : 2 + 6 * (i - 1) + 4;
				Assert.Equal(100f * i, vPath[nIndex], 2);
				Assert.Equal(nOrigin - nScale * (float)vBalance[i], vPath[nIndex + 1], 2);
			}
			// A range of 262.5 over 176 pixels gives 5 lines at most, a step of 50.
			Assert.Equal(new[] { "D0", "D1", "D2", "D3", "+50", "+100", "+150", "+200" }, _Labels(aLineSvg));

			// Bar chart of income and expense: rows take their colours, bars grow from zero.
			var aBarChart = new Chart(3, 2);
			aBarChart.Rows[0].ValueColor = new ChartColor(0, 0, 255);
			aBarChart.Rows[1].ValueColor = new ChartColor(255, 0, 0);
			decimal[] vIncome = { 3000, 100, -400 };
			decimal[] vExpense = { -1500, -50, 200 };
			for (int i = 0; i < 3; i++)
			{
				aBarChart.SetValue(0, i, vIncome[i], ChartColor.Empty);
				aBarChart.SetValue(1, i, vExpense[i], ChartColor.Empty);
				aBarChart.Columns[i].Label = "M" + i.ToString();
			}
			XElement aBarSvg = _Draw(new ChartBarRenderer(aBarChart), 400, 200);

			nBottom = 200 - 24;
			nMin = -1500; nMax = 3000 + 4500 * 0.05f;
			nScale = (nBottom - nTop) / (nMax - nMin);
			nOrigin = nTop + nScale * nMax;
			XElement[] vOutlines = _All(aBarSvg, "rect").Where(e => (string)e.Attribute("fill") == "none").ToArray();
			Assert.Equal(6, vOutlines.Length);
			for (int nRow = 0; nRow < 2; nRow++)
			{
				decimal[] vValues = nRow == 0 ? vIncome : vExpense;
				for (int nCol = 0; nCol < 3; nCol++)
				{
					XElement aRect = vOutlines[nRow * 3 + nCol];
					float nValueY = nOrigin - nScale * (float)vValues[nCol];
					// Columns of 2 bars of 16 with 12 between columns.
					Assert.Equal(44f * nCol + 16f * nRow, _F(aRect, "x"), 2);
					Assert.Equal(16f, _F(aRect, "width"), 2);
					Assert.Equal(Math.Min(nValueY, nOrigin), _F(aRect, "y"), 2);
					Assert.Equal(Math.Abs(nOrigin - nValueY), _F(aRect, "height"), 2);
					Assert.Equal(nRow == 0 ? "blue" : "red", (string)aRect.Attribute("stroke"));
				}
			}
			Assert.Equal(new[] { "M0", "M1", "M2" }, _Labels(aBarSvg));
		}

		[Fact]
		public void SegmentBarsShareTheScaleThatTheirYAxisLabels()
		{
			// As the totals view builds them: one chart per month with an income and an expense bar,
			// and a chart without columns for the scale, all with the same scale values.
			var aScaleChart = new Chart(0, 1, zeroBased: true);
			aScaleChart.SetScaleValues(-20000, 60000);
			var aMonth = new Chart(1, 2, zeroBased: true);
			aMonth.SetValue(0, 0, 45000, new ChartColor(0, 0, 255));
			aMonth.SetValue(1, 0, -12000, new ChartColor(255, 0, 0));
			aMonth.SetScaleValues(-20000, 60000);

			XElement aAxisSvg = _Draw(new ChartBarYAxisRenderer(aScaleChart), 48, 200);
			XElement aBarSvg = _Draw(new ChartBarSegmentRenderer(aMonth), 48, 200);

			// 84000 over 196 pixels: 6 lines at most, a step of 10000, thousands as "T"; -20000 is
			// the bottom edge and gets no line.
			Assert.Equal(new[] { "-10T", "+10T", "+20T", "+30T", "+40T", "+50T", "+60T" }, _Labels(aAxisSvg));
			Assert.Empty(_Labels(aBarSvg));
			float[] vAxisLines = _ScaleLines(aAxisSvg);
			float[] vBarLines = _ScaleLines(aBarSvg);
			Assert.Equal(8, vAxisLines.Length);		// zero line and 7 labelled lines
			Assert.Equal(vAxisLines.Length, vBarLines.Length);
			for (int i = 0; i < vAxisLines.Length; i++)
			{
				Assert.Equal(vAxisLines[i], vBarLines[i], 2);
			}

			// The bars sit side by side in the middle of the segment, on the same scale.
			float nTop = 4, nMax = 60000 + 80000 * 0.05f;
			float nScale = (200 - nTop) / (nMax + 20000);
			float nOrigin = nTop + nScale * nMax;
			Assert.Equal(nOrigin, vAxisLines[0], 2);
			XElement[] vOutlines = _All(aBarSvg, "rect").Where(e => (string)e.Attribute("fill") == "none").ToArray();
			Assert.Equal(2, vOutlines.Length);
			Assert.Equal(24f - 16f, _F(vOutlines[0], "x"), 2);
			Assert.Equal(nOrigin - nScale * 45000, _F(vOutlines[0], "y"), 2);
			Assert.Equal(24f, _F(vOutlines[1], "x"), 2);
			Assert.Equal(nOrigin, _F(vOutlines[1], "y"), 2);
			Assert.Equal(nScale * 12000, _F(vOutlines[1], "height"), 2);
		}

		[Fact]
		public void SegmentBarUnderThePointerGivesItsValue()
		{
			// Two bars of 16 centred in a 200 wide segment: income at 84..100, expense at 100..116.
			var aMonth = new Chart(1, 2, zeroBased: true);
			aMonth.SetValue(0, 0, 45000, new ChartColor(0, 0, 255));
			aMonth.SetValue(1, 0, -12000, new ChartColor(255, 0, 0));
			var aRenderer = new ChartBarSegmentRenderer(aMonth);
			_Draw(aRenderer, 200, 200);

			Assert.Same(aMonth.GetValue(0, 0), aRenderer.GetValue(90, 50));
			Assert.Same(aMonth.GetValue(1, 0), aRenderer.GetValue(105, 150));
			Assert.Null(aRenderer.GetValue(20, 50));
		}
	}
}
