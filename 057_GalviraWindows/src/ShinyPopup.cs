/*
 * Builds the popup style used across the app. The child is wrapped in a themed, rounded Border
 * with a soft drop shadow, and the Popup is set to slide open below its target and close when the
 * user clicks elsewhere. SetupPopup can also style an existing Popup; the CreatePopup overloads
 * are conveniences around it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Galvira.Windows
{
	public static class ShinyPopup
	{
		public static Popup CreatePopup(UIElement aPlacementTarget, UIElement aChild)
		{
			Popup aPopup = CreatePopup(aChild);
			aPopup.PlacementTarget = aPlacementTarget;

			return aPopup;
		}

		public static Popup CreatePopup(UIElement aChild)
		{
			Popup aPopup = new Popup();

			SetupPopup(aPopup, aChild);

			return aPopup;
		}

		public static void SetupPopup(Popup aPopup, UIElement aChild)
		{
			DropShadowEffect aDropShadowEffect = new DropShadowEffect();
			aDropShadowEffect.ShadowDepth = 4;
			aDropShadowEffect.BlurRadius = 12;
			aDropShadowEffect.Direction = -30;
			aDropShadowEffect.Opacity = 0.1;

			Border aBorder = new Border();
			aBorder.BorderThickness = (Thickness)ShinyResource.GetResource(@"ShinyPopupBorderThickness");
			aBorder.BorderBrush = (System.Windows.Media.Brush)ShinyResource.GetResource(@"ShinyPopupBorderBrush");
			aBorder.CornerRadius = (CornerRadius)ShinyResource.GetResource(@"ShinyPopupCornerRadius");
			aBorder.Background = (System.Windows.Media.Brush)ShinyResource.GetResource(@"ShinyPopupBackground");
			// The 16-unit margin leaves room inside the popup for the shadow, which would
			// otherwise be clipped at the popup edge.
			aBorder.Padding = new Thickness(0, 8, 0, 8);
			aBorder.Margin = new Thickness(16);
			aBorder.SnapsToDevicePixels = true;
			aBorder.Effect = aDropShadowEffect;
			aBorder.Child = aChild;

			aPopup.Placement = PlacementMode.Bottom;
			aPopup.Focusable = false;
			aPopup.PopupAnimation = PopupAnimation.Slide;
			// With StaysOpen false, the popup closes on any click outside it.
			aPopup.StaysOpen = false;
			aPopup.SnapsToDevicePixels = true;
			// Needed so the transparent margin and shadow render as see-through rather than on an
			// opaque popup background.
			aPopup.AllowsTransparency = true;
			aPopup.Child = aBorder;
		}

	}
}
