/*
 * A side panel that folds between a thin strip and a wide panel. Folded, the strip shows an icon,
 * the title rendered as a rotated image and a chevron. Unfolded, it adds a container for
 * ExpandedView and a header toolbar with the title and any added buttons. Expanded is worked out
 * from the frame width, not stored: _SetExpansion changes the width, and the Frame setter then
 * runs _RefreshExpansion and Layout. Layout places the header, icon and title parts only when
 * RightAligned is set.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;
using AppKit;
using CoreGraphics;
using Galvira.Mac;
using Galvira.Forms;
namespace Galvira.MacBackingShared
{
	public class SideExpander : NSView
		{
		/// <summary>
		/// These are public static fields, so any change affects every instance. ThinWidth is also
		/// the width threshold that makes Expanded true.
		/// </summary>
		public static nfloat ThinWidth = 32;
		public static nfloat ExpandedWidth = 270;
		/// <summary>
		/// Edge length of every button made by _CreateButton, including the close button.
		/// </summary>
		public static nfloat BUTTONSIZE = 36;
		bool m_fRightAligned;
		NSView m_aExpandedContainerView;
		NSView m_aExpandedView;
		NSButton m_aCloseButton;
		NSButton m_aExpandCollapseButton;
		NSImageView m_aExpandCollapseImageView;
		NSImage m_aRightImage, m_aLeftImage;
    NSColor m_aIconColor;
	  NSColor m_aTextColor;
	  NSColor m_aBackgroundColor;
		string m_sText = "";
		NSImageView m_aIconView, m_aVerticalText;
		NSView m_aToolBar;
		NSTextField m_aHorizontalText;
		/// <summary>
		/// Height of the top band. ExpandedViewHeight is the frame height minus this value.
		/// </summary>
		public int HeaderHeight = 64;
    public int LeftTitleMargin = 24;
		/// <summary>
		/// Inset used only by the right-aligned layout.
		/// </summary>
		int m_nBorder = 4;
    /// <summary>
    /// Buttons added through AddButton, in the order they were added. Layout places them right to
    /// left, and ClearButtons removes them.
    /// </summary>
    List<NSButton> m_vTopButtonRow = new List<NSButton>();
    public event EventHandler ExpandChange;
		public event EventHandler ClosedClicked;
        public SideExpander ()
			{
      // Icon and text share the same theme color name. The background takes its own color.
      m_aIconColor = AppThemeImplBase<NSColor>.Singleton.GetColorByName("ShinyColorTextPanelFrame");
      m_aTextColor = AppThemeImplBase<NSColor>.Singleton.GetColorByName("ShinyColorTextPanelFrame");
      m_aBackgroundColor = AppThemeImplBase<NSColor>.Singleton.GetColorByName("ShinyColorBackgroundPanelFrame");
		m_aExpandedContainerView = new NSView ();
			m_aExpandedContainerView.WantsLayer = true;
			m_aExpandedContainerView.Layer.CornerRadius = 2;
			// Hidden at the start because a new expander is folded. _RefreshExpansion switches it
			// afterwards.
			m_aExpandedContainerView.Hidden = true;
			AddSubview(m_aExpandedContainerView);
			m_aIconView = new NSImageView ();
			AddSubview (m_aIconView);
			m_aVerticalText = new NSImageView ();
			// Rotated by -90 degrees so the horizontal text image runs along the thin strip.
			// Layout swaps its width and height to match.
			m_aVerticalText.RotateByAngle (-90);
		m_aVerticalText.WantsLayer = true;
			AddSubview (m_aVerticalText);
			m_aExpandCollapseImageView = new NSImageView();
			m_aExpandCollapseImageView.Image = FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "ChevronLeft", m_aIconColor);
			AddSubview(m_aExpandCollapseImageView);
			// Full-height clickable strip with no title. Only the chevron image view shows; this
			// button is added after it, so it lies above it in the view order.
			m_aExpandCollapseButton = new NSButton (new CGRect (0, 0, ThinWidth, 0));
			m_aExpandCollapseButton.SetButtonType (NSButtonType.MomentaryChange);
			m_aExpandCollapseButton.BezelStyle = NSBezelStyle.RoundRect;
			m_aExpandCollapseButton.Bordered = false;
			m_aExpandCollapseButton.Title = string.Empty;
			AddSubview(m_aExpandCollapseButton);
			// The close button is added straight to this view, not to the toolbar or
			// m_vTopButtonRow, so ClearButtons leaves it in place.
			m_aCloseButton = _CreateButton (FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "FormCancel", m_aIconColor), Txt.Get ("Close"), Close_Clicked);
			AddSubview (m_aCloseButton);
			m_aToolBar = new NSView ();
			AddSubview (m_aToolBar);
			// Lives inside the toolbar, so it hides with the toolbar when the panel is folded.
			m_aHorizontalText = new NSTextField ();
			m_aHorizontalText.Font = NSFont.SystemFontOfSize (14, NSFontWeight.Light);
			m_aHorizontalText.Selectable = false;
			m_aHorizontalText.Editable = false;
			m_aHorizontalText.Bordered = false;
			m_aHorizontalText.BackgroundColor = NSColor.Clear;
			m_aHorizontalText.TextColor = m_aTextColor;
			m_aHorizontalText.LineBreakMode = NSLineBreakMode.CharWrapping;
			m_aToolBar.AddSubview (m_aHorizontalText);
			WantsLayer = true;
      Layer.BackgroundColor = m_aBackgroundColor.CGColor;
			m_aRightImage = FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "ChevronRight", m_aIconColor);
			m_aLeftImage = FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "ChevronLeft", m_aIconColor);
			m_aExpandCollapseButton.Activated += ExpandCollapseButton_Activated;
			}

		void Close_Clicked (object sender, EventArgs e)
			{
			if (ClosedClicked != null)
				ClosedClicked (this, EventArgs.Empty);
			}

		public string Text
			{
		  get
        {
        return m_sText;
        }
		  set
			{
			m_sText = value;
      // Renders the text into an image for the vertical strip and also sets the horizontal title.
      // Null becomes an empty string for the text field only.
      m_aVerticalText.Image = Image.TextToImage (value, NSFont.SystemFontOfSize (14, NSFontWeight.Light), m_aTextColor);
			m_aHorizontalText.StringValue = value ?? string.Empty;
			NeedsLayout = true;
			UpdateLayer ();
			}
			}

		public NSImage Image
		  {
		  get
			{
			return m_aIconView.Image;
			}
		  set
			{
			// The icon is positioned only by the right-aligned, folded layout.
			m_aIconView.Image = value;
			NeedsLayout = true;
			}
		  }

		/// <summary>
		/// The button joins the end of the row. It is positioned at the next Layout and returned so
		/// the caller can adjust it.
		/// </summary>
		public ShinyButton AddButton (NSImage aImage, string sTooltip, EventHandler aOnClick)
			{
			var aButton = _CreateButton (aImage, sTooltip, aOnClick);
			m_aToolBar.AddSubview (aButton);
			m_vTopButtonRow.Add (aButton);
			return aButton;
			}
    public ShinyButton AddButton()
      {
      var aButton = _CreateButton();
      m_aToolBar.AddSubview(aButton);
      m_vTopButtonRow.Add(aButton);
      return aButton;
      }

    /// <summary>
    /// All arguments are optional. The parameterless AddButton gets a blank button with no image,
    /// tooltip or handler.
    /// </summary>
    ShinyButton _CreateButton (NSImage aImage = null, string sTooltip = null, EventHandler aOnClick = null)
			{
			var aButton = new ShinyButton (new CGRect (0, 0, BUTTONSIZE, BUTTONSIZE));
      aButton.Bordered = false;
      aButton.OnTint = m_aIconColor;
      aButton.Tint = m_aIconColor;
      aButton.SetButtonType (NSButtonType.MomentaryChange);
			aButton.Layer.BorderWidth = 0;
			if (aImage != null)
			  aButton.Image = aImage;
			if (!string.IsNullOrEmpty(sTooltip))
				aButton.ToolTip = sTooltip;
			if (aOnClick != null)
			     aButton.Activated += aOnClick;
			return aButton;
			}

		public override CGRect Frame
			{
			get
				{
				return base.Frame;
				}
			set
				{
				// Every width change, including one made from outside, reruns _RefreshExpansion.
				// For example, setting the width to 304 shows the container and the right chevron.
				base.Frame = value;
				_RefreshExpansion ();
				NeedsToDraw (Bounds);
				}
			}

		public static SideExpander Create (nfloat nHeight)
			{
			// Creates the panel folded, ThinWidth wide at the given height.
			return new SideExpander {Frame = new CGRect (0, 0, ThinWidth, nHeight)};
			}

		public NSView ExpandedView
			{
			get
				{
				return m_aExpandedView;
				}
			set
				{
				// Assigning the same view again does nothing. A replaced view is removed from its
				// superview. The new view is pinned to the container's origin, but its size is
				// left as given.
				if (m_aExpandedView != value)
					{
					if (m_aExpandedView != null)
						m_aExpandedView.RemoveFromSuperview ();

					m_aExpandedView = value;

					if (value != null)
					  {
						m_aExpandedContainerView.AddSubview (m_aExpandedView);
            m_aExpandedView.SetFrameOrigin(new CGPoint(0,0));
            }
        }
			}
			}
		public nfloat ExpandedViewHeight
			{
			get
				{
				// With a 600-point frame and HeaderHeight 64, this gives 536.
				return Frame.Height - HeaderHeight;
				}
			}

		public override bool Hidden
			{
			get
				{
				return base.Hidden;
				}
			set
				{
				base.Hidden = value;
				// Hiding or showing the panel runs Layout right away.
				this.Layout ();
				}
			}

		public bool Expanded
			{
			get
				{
				// Any width above ThinWidth counts as expanded, even one short of the full
				// expanded width.
				return Frame.Width > ThinWidth;
				}
			set
				{
				_SetExpansion (value);
				}
			}

		public bool RightAligned
			{
			get
				{
				return m_fRightAligned;
				}
			// Only Layout reads this value, and setting it does not run a layout by itself.
			set
				{
				m_fRightAligned = value;
				}
			}

		public NSButton CloseButton
			{
			get
				{
				return m_aCloseButton;
				}
			// Replaces only the field; the new button is not added to the view, and the old one is
			// not removed.
			set
				{
				m_aCloseButton = value;
				}
			}

		public override void Layout ()
			{
			nfloat y;
			nfloat header;
			base.Layout ();
			// The toolbar and its title and buttons are shown only while expanded.
			m_aToolBar.Hidden = !Expanded;
			if (m_fRightAligned)
			{
			// AppKit's unflipped coordinates put y = Height - HeaderHeight at the top, so the
			// toolbar fills the top band left of the thin strip.
			m_aToolBar.Frame = new CGRect (0, Frame.Height - HeaderHeight, Frame.Width - ThinWidth, HeaderHeight);
			// Centres the close button in the top cell of the strip. At width 304 its x is 272 +
			// 16 - half its width.
			m_aCloseButton.SetFrameOrigin (new CGPoint (Frame.Width - ThinWidth + ((ThinWidth / 2) - (m_aCloseButton.Frame.Width / 2)), Frame.Height - HeaderHeight + ((HeaderHeight / 2) - (m_aCloseButton.Frame.Height / 2))));
			// The strip sits at the right edge, moved left by m_nBorder.
			m_aExpandCollapseButton.Frame = new CGRect (Frame.Width - ThinWidth - m_nBorder, 0, ThinWidth, Frame.Height);
			m_aExpandedContainerView.Frame = new CGRect (m_nBorder, m_nBorder, ExpandedWidth, ExpandedViewHeight);
			if (m_aIconView.Image != null)
			  {
				if (Expanded)
				  m_aIconView.Hidden = true;
			  else
				  {
					// A 24-point icon centred in the strip's header cell: x = 16 - 12 = 4.
					m_aIconView.Frame = new CGRect (ThinWidth / 2 - 12, Frame.Height - HeaderHeight + (HeaderHeight / 2 - 12), 24, 24);
					m_aIconView.Hidden = false;
					}
				}
			m_aVerticalText.Hidden = Expanded && m_aVerticalText.Image != null;
			m_aExpandCollapseImageView.SetFrameSize (m_aExpandCollapseImageView.Image.Size);
			if (!Expanded)
			  {
				if(m_aVerticalText.Image != null)
        m_aVerticalText.SetFrameSize (m_aVerticalText.Image.Size);
				else
          m_aVerticalText.SetFrameSize (new CGSize (0, 0));
        // Distance from the top down to the chevron's centre, below the title. For a
        // 100-point-wide title and a 16-point chevron, y = 64 + 100 + 8 + 8 = 180.
        y = HeaderHeight + m_aVerticalText.Frame.Width + 8 + m_aExpandCollapseImageView.Frame.Height / 2;
				// Width and height are swapped, plus 3 points each, because the image is rotated.
				// The title hangs just below the header band.
				m_aVerticalText.Frame = new CGRect (ThinWidth / 2 - m_aVerticalText.Frame.Height / 2, Frame.Height - m_aVerticalText.Frame.Width - HeaderHeight, m_aVerticalText.Frame.Height + 3, m_aVerticalText.Frame.Width + 3);
			  // A long title pushes the chevron below it. With a 300-point frame, 180 > 150, so
			  // its origin is 300 - 180 = 120; otherwise it is centred vertically.
			  if (y > Frame.Height / 2)
          m_aExpandCollapseImageView.SetFrameOrigin (new CGPoint (Frame.Width / 2 - m_aExpandCollapseImageView.Frame.Width / 2, Frame.Height - y));
					else
          m_aExpandCollapseImageView.SetFrameOrigin (new CGPoint (Frame.Width / 2 - m_aExpandCollapseImageView.Frame.Width / 2, Frame.Height / 2 - m_aExpandCollapseImageView.Frame.Height / 2));
					}
		  else
			  {
				// While expanded, the chevron is centred in the thin strip on the right.
				m_aExpandCollapseImageView.SetFrameOrigin (new CGPoint (Frame.Width - ThinWidth + (ThinWidth / 2 - m_aExpandCollapseImageView.Frame.Width / 2), Frame.Height / 2 - m_aExpandCollapseImageView.Frame.Height / 2));
        header = m_aToolBar.Frame.Width;
				// Walks the buttons from last to first, placing each further left from the
				// toolbar's right edge and skipping hidden ones. Each step is width minus 8, so
				// 36-point buttons in a 272-point toolbar land at 244, then 216.
				for (int iRow = m_vTopButtonRow.Count; iRow > 0; iRow--)
					{
					var aTopButton = m_vTopButtonRow[iRow - 1];
					if (!aTopButton.Hidden)
						{
            header -= aTopButton.Frame.Width - 8;
						aTopButton.SetNeedsDisplay ();
            aTopButton.Frame = new CGRect (header, HeaderHeight / 2 - aTopButton.Frame.Height / 2, aTopButton.Frame.Width, aTopButton.Frame.Height);
						}
					}
				m_aHorizontalText.SizeToFit ();
        // The title starts at LeftTitleMargin and stops 12 points before the leftmost visible
        // button.
        m_aHorizontalText.Frame = new CGRect (LeftTitleMargin, HeaderHeight / 2 - m_aHorizontalText.Frame.Height / 2, header - 12, m_aHorizontalText.Frame.Height);
        }
		  }
		else
			{
			// Without right alignment, only the strip and the container are placed. The toolbar,
			// icon, title and close button keep their old frames.
			m_aExpandCollapseButton.Frame = new CGRect (0, 0, ThinWidth, Frame.Height);
			m_aExpandedContainerView.Frame = new CGRect (ThinWidth, 4, ExpandedWidth, ExpandedViewHeight);
			}
		m_aVerticalText.UpdateLayer ();
		}

    public void ClearButtons ()
			{
			// Removes only the buttons added through AddButton; the close button stays.
			foreach (var aOldTopButton in m_vTopButtonRow)
				aOldTopButton.RemoveFromSuperview ();
			m_vTopButtonRow.Clear ();
			}

		protected void OnExpandChange (EventArgs arg)
			{
			if (ExpandChange != null)
				ExpandChange (this, arg);
			}

		void _SetExpansion (bool fExpanded)
			{
			// Expanded width is 270 + 32 + 2 = 304 with the default values.
			nfloat w = fExpanded
			? ExpandedWidth + ThinWidth + 2
			: ThinWidth;
			// Assigning Frame already runs _RefreshExpansion through the override, so the next
			// line runs it a second time.
			Frame = new CGRect (Frame.X, Frame.Y, w, Frame.Height);
			_RefreshExpansion ();
			// Raised on every call, even if the panel was already in the requested state.
			OnExpandChange (new EventArgs ());
			}

		void _RefreshExpansion ()
			{
			// Reads the state from the current width, so it has to run after the frame is resized.
			bool fExpanded = Expanded;
			m_aExpandedContainerView.Hidden = !fExpanded;
			m_aExpandCollapseButton.Title = string.Empty;
			m_aExpandCollapseImageView.Image = fExpanded ? m_aRightImage : m_aLeftImage;
			m_aExpandCollapseImageView.ToolTip = fExpanded ? Txt.Get ("SideExpander_Collapse") : Txt.Get ("SideExpander_Expand");
			m_aVerticalText.Hidden = fExpanded;
			Layout ();
			NeedsToDraw (Bounds);
			UpdateLayer ();
			}

		void ExpandCollapseButton_Activated (object sender, EventArgs e)
			{
			// Toggles based on the current width, so an outside width change also decides which
			// way the next click goes.
			_SetExpansion(!Expanded);
			}

    }
}
