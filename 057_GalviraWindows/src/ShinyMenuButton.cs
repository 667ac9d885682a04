/*
 * A toggle button that opens its ContextMenu as a drop-down menu. The constructor binds IsChecked
 * two-way to its own ContextMenu.IsOpen, so the button shows as checked while the menu is open.
 * OnClick positions the menu against the button and raises MenuOpening before opening it, so
 * handlers can still change the items. Placement is a dependency property, and a change to it is
 * pushed both to the menu and to the chevron image in the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Galvira.Windows
{
	public class ShinyMenuButton : System.Windows.Controls.Primitives.ToggleButton
	{
		public static readonly DependencyProperty PlacementProperty =
			DependencyProperty.Register(
				"Placement",
				typeof(PlacementMode),
				typeof(ShinyMenuButton),
				new UIPropertyMetadata(PlacementMode.Bottom, _OnPlacementChanged));

		public ShinyMenuButton()
		{
			// The binding source is the button itself, and the path runs through ContextMenu.
			// Setting IsOpen on click therefore checks the button, and closing the menu unchecks
			// it.
			Binding aBinding = new Binding("ContextMenu.IsOpen");
			aBinding.Source = this;
			aBinding.Mode = BindingMode.TwoWay;
			this.SetBinding(IsCheckedProperty, aBinding);
		}

		public System.Windows.Controls.Primitives.PlacementMode Placement
		{
			get { return (System.Windows.Controls.Primitives.PlacementMode)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}

		/// <summary>
		/// base.OnClick is not called, so a click does not toggle IsChecked directly. The check
		/// state follows only from the binding to IsOpen. With no ContextMenu, a click does
		/// nothing.
		/// </summary>
		protected override void OnClick()
		{
			ContextMenu aContextMenu = this.ContextMenu;
			if (aContextMenu != null)
			{
				PlacementMode aPlacementMode = this.Placement;
				aContextMenu.PlacementTarget = this;
				aContextMenu.Placement = aPlacementMode;

				// When the menu opens above the button it is shifted 16 units down. Any other
				// placement resets the offset to 0, so an earlier Top setting does not carry over.
				if (aPlacementMode == PlacementMode.Top)
				{
					aContextMenu.VerticalOffset = 16;
				}
				else
				{
					aContextMenu.VerticalOffset = 0;
				}

				OnMenuOpening(EventArgs.Empty);
				aContextMenu.IsOpen = true;
			}
		}

		protected override void OnAccessKey(AccessKeyEventArgs e)
		{
			// Moves keyboard focus to the button before the base access-key handling runs.
			if (!this.IsKeyboardFocused)
			{
				this.Focus();
			}
			base.OnAccessKey(e);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_UpdateChevronImage();
		}

		public event EventHandler MenuOpening;
		protected virtual void OnMenuOpening(EventArgs e)
		{
			if (MenuOpening != null)
			{
				MenuOpening(this, e);
			}
		}

		static void _OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ShinyMenuButton aButton = (ShinyMenuButton)d;
			PlacementMode aPlacementMode = (PlacementMode)e.NewValue;
			if (aButton.ContextMenu != null)
			{
				aButton.ContextMenu.Placement = aPlacementMode;
			}
			aButton._UpdateChevronImage();
		}

		void _UpdateChevronImage()
		{
			// Template may be null before the template is applied; the null-conditional then
			// yields null and nothing is set. FindResource throws if the key is missing.
			Image aChevronIamge = (Image)Template?.FindName("ChevronPart", this);
			if (aChevronIamge != null)
			{
				if (this.Placement == PlacementMode.Top)
				{
					aChevronIamge.Source = (System.Windows.Media.ImageSource)this.FindResource("ShinyChevronUpIcon");
				}
				else
				{
					aChevronIamge.Source = (System.Windows.Media.ImageSource)this.FindResource("ShinyChevronIcon");
				}
			}
		}

	}
}
