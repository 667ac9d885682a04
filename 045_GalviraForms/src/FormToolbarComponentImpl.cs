/*
 * Binds a toolbar component to an NSButton supplied by the caller. The button's click is forwarded
 * to OnClick, and the enabled and visible states are mirrored onto the button. Changes to kind,
 * image name or caption go through _UpdateButton, which shows either an 18-point image or the
 * caption text.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Galvira.Mac;

namespace Galvira.Forms
{
	public class FormToolbarComponentImpl : FormToolbarComponent
	{
		NSButton m_aButton;

		public FormToolbarComponentImpl (FormPanelImpl aFormPanelImpl, NSButton aButton, FormButtonKind nKind) : base (aFormPanelImpl, nKind)
		{
			m_aButton = aButton;
			m_aButton.Activated += Button_Click;

			_UpdateButton ();
		}

		/// <summary>
		/// Removes the click handler added in the constructor, so the caller's button stops
		/// reaching this component.
		/// </summary>
		protected override void Dispose (bool fDisposing)
		{
			if (m_aButton != null) 
			{
				m_aButton.Activated -= Button_Click;
			}

			base.Dispose (fDisposing);
		}

		protected override void OnEnabledChanged (EventArgs e)
		{
			base.OnEnabledChanged (e);

			m_aButton.Enabled = Enabled;
		}

		protected override void OnVisibleChanged (EventArgs e)
		{
			base.OnVisibleChanged (e);

			m_aButton.Hidden = !Visible;
			// Showing or hiding the button changes the toolbar contents, so the form lays out
			// again.
			Form.Layout ();
		}

		void Button_Click (object sender, EventArgs e)
		{
			OnClick (System.EventArgs.Empty);
		}

		protected override void OnImageNameChanged (EventArgs e)
		{
			_UpdateButton ();
			base.OnImageNameChanged (e);
		}

		protected override void OnCaptionChanged (EventArgs e)
		{
			_UpdateButton ();
			base.OnCaptionChanged (e);
		}

		protected override void OnHelpTextChanged (EventArgs e)
		{
			m_aButton.AccessibilityTitle = HelpText;

			base.OnHelpTextChanged (e);
		}

		protected override void OnKindChanged (EventArgs e)
		{
			_UpdateButton ();
			base.OnKindChanged (e);
		}

		void _UpdateButton()
		{
			switch (Kind) {
			case FormButtonKind.ImageButton:
				NSImage aImage = null;

				// 18x18
				if (!string.IsNullOrEmpty (ImageName)) 
				{
					aImage = Form.GetImage (ImageName + "-18"); // On Mac, the 18x18 images have a '-18' suffix and are not resizable.
					// A missing or zero-size suffixed image falls back to the plain name, which is
					// scaled to 18 by 18 with its aspect ratio kept, unless it is already exactly
					// that size.
					if (aImage == null || aImage.Size == CGSize.Empty)
					{
						aImage = Form.GetImage (ImageName);
						if (aImage != null && aImage.Size != new CGSize(18, 18))
						{
							aImage = aImage.ResizeMaintainingAspectRatio (new CGSize (18, 18));
						}
					}
				}

				m_aButton.Image = aImage;
				// Image buttons show no title.
				m_aButton.Title = string.Empty;
				break;

			case FormButtonKind.TextButton:
				m_aButton.Title = Caption ?? string.Empty;
				break;

			case FormButtonKind.AccentedTextButton:
				m_aButton.Title = Caption ?? string.Empty;
				break;
			}
		}
	}
}
