using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
    /// <summary>
    /// Header view with an optional image, a title, a description and a badge.
    /// </summary>
    public class MainViewHeader : NSView
    {
        private NSText m_aText;
        private NSImageView m_aImageView;
        private BadgeView m_aBadgeView;
        private string m_sTitle;
        private string m_sDescription;

        public MainViewHeader(NSImage aImage, string sTitle, string sDescription, nfloat fWidth, nfloat fHeight)
            : base(new CGRect(0, 0, fWidth, fHeight))
        {
            m_sTitle = sTitle;
            var aFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.SectionHeader); 
            m_sDescription = sDescription;

            if (aImage != null)
            {
                // Centers the image vertically. For example, a 16-point image in a 40-point header
                // gets y = 12.
                int y = (int)((fHeight / 2) - (aImage.Size.Height / 2));
                m_aImageView = new NSImageView(new CGRect(0, y, aImage.Size.Width, aImage.Size.Height));
                m_aImageView.Image = aImage;
                m_aImageView.ImageAlignment = NSImageAlignment.Center;
                m_aImageView.ImageScaling = NSImageScale.None;
                AddSubview(m_aImageView);
            }

			// The badge is added before the text, which is sized using the badge's width.
			m_aBadgeView = _CreateCircleView();
			m_aBadgeView.AutoresizingMask = NSViewResizingMask.MaxYMargin;
			m_aBadgeView.AutoresizesSubviews = true;
            AddSubview(m_aBadgeView);

            float fHeightText = 21;
            var fImageWidth = (aImage == null) ? 0 : aImage.Size.Width;
            // The text starts right after the image, or at x = 0 without one, and sits 2 points
            // below the vertical center. Its initial width leaves room for the badge plus an
            // 8-point gap. SizeToFit later resizes it.
            m_aText = new NSText(
                new CGRect(fImageWidth, (fHeight / 2) - ((float)fHeightText / 2) - 2, fWidth - m_aBadgeView.Frame.Width - 8, fHeightText));

			m_aText.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			m_aText.Font = aFont;
			m_aText.Editable = false;
			m_aText.Selectable = false;
			m_aText.BackgroundColor = NSColor.Clear;
			AddSubview(m_aText);

			// Hides the badge until text is set, then lays out the title and description.
			SetBadgeText(null);
			_SetTitleAndDescription();
		}

        /// <summary>
        /// Text view with title and description
        /// </summary>
        public NSText Text
        {
            get { return m_aText; }
        }

        /// <summary>
        /// Color of title and description
        /// </summary>
        public NSColor TextColor
        {
            get { return m_aText.TextColor; }
            set { m_aText.TextColor = value; }
        }


        /// <summary>
        /// The description is displayed to the right of the title.
        /// </summary>
        public string Description
        {
            get { return m_sDescription; }
            set
            {
                m_sDescription = value;
                _SetTitleAndDescription();
            }
        }


		/// <summary>
		/// The badge is displayed at the right end of the header.
		/// </summary>
		public void SetBadgeText(string sValue)
		{
			// Null, empty or whitespace-only text hides the badge instead of showing an empty
			// circle.
			if (string.IsNullOrWhiteSpace(sValue))
			{
				m_aBadgeView.Hidden = true;
			}
			else
			{
				m_aBadgeView.Hidden = false;
				m_aBadgeView.StringValue = sValue;
				m_aBadgeView.SizeToFit();
			}
			_LayoutBadge();
		}

        /// <summary>
        /// The title is displayed at the left end of the header.
        /// </summary>
        public string Title
        {
            get { return m_sTitle; }
            set
            {
                m_sTitle = value;
                _SetTitleAndDescription();
            }
        }

		private BadgeView _CreateCircleView()
		{
			return new BadgeView
						{
							 BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBranding,
							 TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingText,
						};
			}

		/// <summary>
		/// Sets the title and the description and uses a differnt color for the two.
		/// Title has primary color, description secondary color
		/// </summary>
		private void _SetTitleAndDescription()
		{
			// first set everything to secondary color
			m_aText.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			// Title and description form one string joined by a space. The title's length is then
			// used to recolor only the leading range. A null title would throw on Length.
			m_aText.Value = m_sTitle + " " + m_sDescription;
			// then change title to primary color
			m_aText.SetTextColor(AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new Foundation.NSRange(0, m_sTitle.Length));

			m_aText.SizeToFit();
			_LayoutBadge();
		}

		/// <summary>
		/// Position the badge at the right of the description text
		/// </summary>
		private void _LayoutBadge()
		{
			var fWidthText = _WidthOfText(m_aText.Value, m_aText.Font);
			// Places the badge 8 points after the measured end of the text and centers it
			// vertically in the header.
			m_aBadgeView.SetFrameOrigin(new CGPoint(m_aText.Frame.X + fWidthText + 8, (Frame.Height - m_aBadgeView.Frame.Height) / 2));
		}

		/// <summary>
		/// Measures text size and gives back the width
		/// </summary>
		private static nfloat _WidthOfText(string sText, NSFont aFont = null)
		{
			// An effectively unbounded box, so the measured width is that of a single unwrapped
			// line.
			var aRectSize = new CGSize(99999, 99999);
			if (aFont == null)
			{
				// Size 0 requests the system font at its default size.
				aFont = NSFont.SystemFontOfSize(0);
			}

			return new NSString(sText ?? String.Empty)
					.BoundingRectWithSize(aRectSize, NSStringDrawingOptions.UsesLineFragmentOrigin, NSDictionary.FromObjectsAndKeys(new NSObject[] { aFont }, new NSObject[] { NSStringAttributeKey.Font })).Width;
			}
		}
}
