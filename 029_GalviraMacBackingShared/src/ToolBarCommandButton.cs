/*
 * Wraps a ShinyButton as the view of a toolbar item, set up from a name, a description, an
 * optional template icon and an optional key equivalent. The item's enabled state is copied to the
 * button. When a highlight colour is given, that state also drives the colouring: the highlight
 * fill with branding text when enabled, and a clear fill with secondary text when not.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Galvira.Forms;
using Galvira.AppBase;

namespace Galvira.MacBackingShared
{
	public class ToolBarCommandButton : NSToolbarItem
	{
		private readonly nfloat TOOLBARBUTTONWIDTH = 40;
		private readonly nfloat TOOLBARBUTTONHEIGHT = 40;

		private NSColor m_aEnabledHighlightColor;
		private ShinyButton m_aButton;

		public ToolBarCommandButton(string sIdentifier, string sName, string sDescription, string sIconName, string sKey = null, NSColor aEnabledHighlightColor = null) : base(sIdentifier)
		{
			m_aEnabledHighlightColor = aEnabledHighlightColor;
			// Null name and description become empty strings, so the title, tooltip and labels are
			// never null.
			sName = sName ?? string.Empty;
			sDescription = sDescription ?? string.Empty;

			m_aButton = new ShinyButton(new CGRect(0, 0, TOOLBARBUTTONWIDTH, TOOLBARBUTTONHEIGHT));
			m_aButton.Title = sName;
			m_aButton.Tint = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			m_aButton.OnTint = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			m_aButton.ToolTip = sDescription;
			m_aButton.BorderColor = NSColor.Clear;

			if (!string.IsNullOrEmpty(sIconName))
			{
				// With an icon the button shows only the image, while the name is still used for
				// Label and PaletteLabel.
				m_aButton.ImagePosition = NSCellImagePosition.ImageOnly;
				NSImage aImage = FormIconsSourceCollection.Singleton.GetTemplate(sIconName);
				m_aButton.Image = aImage;
			}

			if (!string.IsNullOrEmpty(sKey))
			{
				m_aButton.KeyEquivalent = sKey;
			}

			View = m_aButton;

			Label = sName ?? string.Empty;
			PaletteLabel = sName;
			MinSize = new CGSize(TOOLBARBUTTONWIDTH, TOOLBARBUTTONHEIGHT);
		}

		public override void Validate()
		{
			// Syncing after base validation keeps the button matched to the item's enabled state
			// each time the item is validated.
			base.Validate();
			_UpdateButton();
		}

		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				_UpdateButton();
			}
		}

		private void _UpdateButton()
		{
			m_aButton.Enabled = Enabled;

			// Without a highlight colour, only Enabled is copied and the colours set in the
			// constructor stay as they are.
			if (m_aEnabledHighlightColor != null)
			{
				if (m_aButton.Enabled)
				{
					m_aButton.BackgroundColor = m_aEnabledHighlightColor;
					m_aButton.Tint = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingText;
					m_aButton.OnTint = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingText;
				}
				else
				{
					m_aButton.BackgroundColor = NSColor.Clear;
					m_aButton.Tint = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
					m_aButton.OnTint = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
				}

				View.SetFrameSize(new CGSize(TOOLBARBUTTONWIDTH, TOOLBARBUTTONHEIGHT));
				m_aButton.NeedsToDraw(m_aButton.Frame);
				m_aButton.SetNeedsDisplay();
			}
		}
	}
}
