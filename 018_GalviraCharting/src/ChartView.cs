using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Mac;
using SkiaSharp;
using SkiaSharp.Views.Mac;
using System;
using System.Runtime.InteropServices;

namespace Galvira.Charting
{
	/// <summary>
	/// Chart view.
	/// </summary>
	public class ChartView : SKCanvasView
	{
		/// <summary>
		/// Event args.
		/// </summary>
		public class ChartViewContainerTouchEventArgs : EventArgs
		{
			public CGPoint TouchPoint;

			internal ChartViewContainerTouchEventArgs(CGPoint aTouchPoint)
			{
				TouchPoint = aTouchPoint;
			}
		}
		public event EventHandler<ChartViewContainerTouchEventArgs> Clicked;
		public event EventHandler MouseIn;
		public event EventHandler MouseOut;

		private NFloat m_nHPADDING = 0;
		private NFloat m_nVPADDING = 0;
		private ChartRenderer m_aRenderer;
		private ChartScaleDip m_aChartScaleDip;
		private BadgeView m_aBadgeView;
		private NSTrackingArea m_aFocusTrackingArea;
		private bool m_fNoBadge;

		#region Ctor

		public ChartView()
		{
			_Init();
		}

		public ChartView(CGRect aFrame) : base(aFrame)
		{
			_Init();
		}

		private void _Init()
		{
			m_aChartScaleDip = new ChartScaleDip();

			// Track mouse position
			_UpdateTrackingArea();

			// Badge
			m_aBadgeView = new BadgeView();
			m_aBadgeView.Padding = new CGSize(4, 2);
			m_aBadgeView.BackgroundColor = AppTheme.Mac.AppTheme.Singleton.ShinyColorBranding.ColorWithAlphaComponent(0.6f);
			m_aBadgeView.TextColor = AppTheme.Mac.AppTheme.Singleton.ShinyColorBrandingText;
			m_aBadgeView.Hidden = true;
			AddSubview(m_aBadgeView);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Renderer.
		/// </summary>
		public ChartRenderer Renderer
		{
			get { return m_aRenderer; }
			set
			{
				if (value != m_aRenderer)
				{
					m_aRenderer = value;
					if (m_aRenderer != null)
					{
						// The renderer receives this view's scale so chart drawing and hit testing
						// use the same pixel ratio.
						m_aRenderer.ScaleDip = m_aChartScaleDip;
					}
					// Marks the view for repaint only when the renderer actually changes.
					NeedsDisplay = true;
				}
			}
		}

		public NFloat HPADDING
		{
			// horizontal padding for the chart layout
			get { return m_nHPADDING; }
			set
			{
				m_nHPADDING = value;
				// Calls Layout directly instead of asking for a new layout pass, and does not
				// request a redraw.
				Layout();
			}
		}

		public NFloat VPADDING
		{
			// vertical padding for the chart layout
			get { return m_nVPADDING; }
			set
			{
				m_nVPADDING = value;
				Layout();
			}
		}

		/// <summary>
		/// Indicates whether a badge be shown at the lower left when hovering. Default is true.
		/// </summary>
		public bool HasBadge
		{
			get { return !m_fNoBadge; }
			// Stored inverted so the default false field means a badge is shown.
			set { m_fNoBadge = !value; }
		}

		#endregion

		#region Layout

		public SKRect GetChartRect()
		{
			// SKRect takes left, top, right, bottom. Width and height minus the padding land
			// in the right and bottom slots. Example: width 300, padding 10 at scale 2 gives left
			// 20 and right 580.
			SKRect aChartRect = new SKRect(
				m_aChartScaleDip.ScaleFromDip((float)m_nHPADDING),
				m_aChartScaleDip.ScaleFromDip((float)m_nVPADDING),
				m_aChartScaleDip.ScaleFromDip((float)Bounds.Width - (float)m_nHPADDING),
				m_aChartScaleDip.ScaleFromDip((float)Bounds.Height - (float)m_nVPADDING)
			);
			return aChartRect;
		}

		#endregion

		#region Drawing

		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
		{
			base.OnPaintSurface(e);

			SKSurface aSurface = e.Surface; // the SkiaSharp surface
			if (m_aRenderer != null)
			{
				// Render a chart.
				SKCanvas aSkCanvas = aSurface.Canvas;
				SKRect aChartRect = GetChartRect();
				m_aRenderer.DrawChart(aSkCanvas, aChartRect);
				aSkCanvas.Flush();
			}
		}

		#endregion

		#region Input

		// Hover
		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			MouseIn?.Invoke(this, EventArgs.Empty);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			MouseOut?.Invoke(this, EventArgs.Empty);
			// Hiding here matters because moves only update the badge and never hide it when no
			// value is found.
			m_aBadgeView.Hidden = true;
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);

			// Show badge on hover
			if (!m_fNoBadge)
			{
				_ShowBadge(theEvent);
			}
		}

		/// <summary>
		/// Show badge text
		/// </summary>
		private void _ShowBadge(NSEvent theEvent)
		{
			CGPoint aPoint = _GetPoint(theEvent);
			int nIndex = GetIndexFromPoint(aPoint);
			ChartValue aChartValue = _GetChartValue(nIndex);
			if (aChartValue != null)
			{
				if (m_aBadgeView.Hidden)
				{
					m_aBadgeView.Hidden = false;
				}
				// A null caption shows as an empty badge instead of keeping the previous text.
				m_aBadgeView.StringValue = aChartValue.Caption ?? string.Empty;
				m_aBadgeView.SizeToFit();
				// Size must be fitted before placing, so the location uses the badge's new frame.
				m_aBadgeView.SetLocation(aPoint, Frame);
			}
		}

		// Clicks

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			// The point is computed only when someone listens. It is given in this view's
			// coordinates in DIP, not in pixels.
			if (Clicked != null)
			{
				// Here we give them the X, Y in the coordinate space of this view
				CGPoint aPoint = _GetPoint(theEvent);
				Clicked(this, new ChartViewContainerTouchEventArgs(aPoint));
			}
		}

		#endregion

		#region Layout

		public override void Layout()
		{
			base.Layout();
			_UpdateTrackingArea();
		}

		private CGPoint _GetPoint(NSEvent theEvent)
		{
			// Reads the current mouse location rather than the event's own position. It converts
			// screen to window coordinates, then content view to this view's coordinates.
			return ConvertPointFromView(
				Window.ConvertRectFromScreen(new CGRect(NSEvent.CurrentMouseLocation, CGSize.Empty)).Location,
				Window.ContentView);
		}

		#endregion

		#region Data

		/// <summary>
		/// Index of the chart values for a given point (X, Y).
		/// </summary>
		/// <param name="nPoint">X, Y position.</param>
		/// <returns>Array index of selected chart value, or -1 if nothing selected.</returns>
		public int GetIndexFromPoint(CGPoint nPoint)
		{
			if (Renderer == null) return -1;

			// Line chart?
			var aLineRenderer = Renderer as ChartLineRenderer;
			if (aLineRenderer != null)
			{
				// ComputeColumnIndex receives pixel units, so the view X in DIP is scaled first.
				// Only the X coordinate picks the column.
				return aLineRenderer.ComputeColumnIndex(Renderer.ScaleFromDip((float)nPoint.X));
			}

			// Non-line renderers have no column lookup, so hovering never shows a badge for them.
			return -1;
		}

		/// <summary>
		/// Get chart value in current chart at given index.
		/// </summary>
		/// <param name="nIndex">Array index.</param>
		/// <returns>The value, or null if parameter is invalid.</returns>
		private ChartValue _GetChartValue(int nIndex)
		{
			// Valid index?
			if (nIndex < 0 || Renderer == null)
			{
				return null;
			}
			// Single series?
			var aValues = Renderer.Chart.GetRowValues(0);
			// Guards against a column index past the data, e.g. a pointer over the right padding.
			if (nIndex >= aValues.Length)
			{
				return null;
			}
			return aValues[nIndex];
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Remove old tracking area and add new one.
		/// </summary>
		private void _UpdateTrackingArea()
		{
			// The tracking area is built from the current Bounds. Layout replaces it so a resized
			// view still reports enter, exit and moves over its whole area.
			if (m_aFocusTrackingArea != null)
			{
				RemoveTrackingArea(m_aFocusTrackingArea);
			}
			var aOptions =
					NSTrackingAreaOptions.ActiveInActiveApp |
					NSTrackingAreaOptions.MouseEnteredAndExited |
					NSTrackingAreaOptions.MouseMoved;
			// Requires MouseMoved in the options, or MouseMoved and the hover badge never fire.
			m_aFocusTrackingArea = new NSTrackingArea(Bounds, aOptions, this, null);
			AddTrackingArea(m_aFocusTrackingArea);
		}

		#endregion

		#region Selection

		/// <summary>
		/// Create view for selected bar.
		/// </summary>
		private BadgeView _CreateSelectionView()
		{
			BadgeView aBadgeView = new BadgeView(18)
			{
				Padding = new CGSize(4, 2),
				BackgroundColor = AppTheme.Mac.AppTheme.Singleton.ShinyColorBranding.ColorWithAlphaComponent(0.8f),
				TextColor = AppTheme.Mac.AppTheme.Singleton.ShinyColorBrandingText
			};
			return aBadgeView;
		}


		#endregion
	}
}
