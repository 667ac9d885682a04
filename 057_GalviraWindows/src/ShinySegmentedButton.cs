/*
 * A toggle button meant to sit in a row of buttons that look joined. Segment chooses which outer
 * corners of the template's BorderPart are rounded. The value is applied when the template arrives
 * and again whenever Segment changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Galvira.Windows
{
	public class ShinySegmentedButton : System.Windows.Controls.Primitives.ToggleButton
	{
		public static readonly DependencyProperty SegmentProperty =
			DependencyProperty.Register("Segment", typeof(ShinySegmentedButtonSegment), typeof(ShinySegmentedButton),
			new UIPropertyMetadata(ShinySegmentedButtonSegment.SingleSegment, _OnSegmentChanged));


		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);

			// Replaces any style with the resource keyed by the ToggleButton type, so this control
			// draws with the standard toggle-button template. FindResource throws if no such
			// resource exists.
			this.Style = (Style) this.FindResource(typeof(ToggleButton));
		}

		public ShinySegmentedButtonSegment Segment
		{
			get { return (ShinySegmentedButtonSegment)GetValue(SegmentProperty); }
			set { SetValue(SegmentProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_UpdateSegmentCorners();
		}

		private static void _OnSegmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ShinySegmentedButton aButton = (ShinySegmentedButton)d;
			ShinySegmentedButtonSegment aSegment = (ShinySegmentedButtonSegment)e.NewValue;
			aButton._UpdateSegmentCorners();
		}

		private void _UpdateSegmentCorners()
		{
			// Before a template exists this yields null and nothing changes.
			Border aBorder = (Border)Template?.FindName("BorderPart", this);
			if (aBorder != null)
			{
				// CornerRadius takes its values in the order top-left, top-right, bottom-right,
				// bottom-left. A first segment rounds only its left corners and a last segment
				// only its right corners, each by 4. An unmatched value keeps all four corners at
				// 4.
				int nRadiusDepth = 4;
				CornerRadius nCornerRadius = new CornerRadius(nRadiusDepth);
				switch (Segment)
				{
					case ShinySegmentedButtonSegment.SingleSegment:
						nCornerRadius = new CornerRadius(nRadiusDepth);
						break;
					case ShinySegmentedButtonSegment.FirstSegment:
						nCornerRadius = new CornerRadius(nRadiusDepth, 0, 0, nRadiusDepth);
						break;
					case ShinySegmentedButtonSegment.MiddleSegment:
						nCornerRadius = new CornerRadius(0, 0, 0, 0);
						break;
					case ShinySegmentedButtonSegment.LastSegment:
						nCornerRadius = new CornerRadius(0, nRadiusDepth, nRadiusDepth, 0);
						break;
				}

				aBorder.CornerRadius = nCornerRadius;
			}
		}
	}
}
