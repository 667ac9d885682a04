/*
 * Builds the welcome screen: a branded band at the top holding a title header and, when a caption
 * image exists, an icon. Below it are a toolbar of new-account and new-contact buttons and a
 * read-only block with the app's welcome and about text. The constructor creates every subview
 * once. _Layout runs from both Layout and ViewDidEndLiveResize, sizes the band to its content and
 * hangs the text just below it. The toolbar buttons hand their clicks to the shared main window
 * controller.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.Forms.Mac;
using Galvira.Forms.Elements;
using Galvira.FinModel;
using Galvira.SuperWallet;

namespace Galvira.MacBackingShared
{
    public class ViewWelcome : NSView, IDisposable
    {
        private const float HEIGHTHEADER = 24;
        private const float MARGIN = 24;
        private const float HMARGIN = 24;
        private const float VMARGIN = 16;
        private const float ICONSIZE = 24;
        /// <summary>
        /// Side inset for the text and the icon's x position, and also the cap on the icon's
        /// height.
        /// </summary>
        private const float CONTENTMARGIN = 48f;

        // Sub Views
        private View m_aBackgroundView;
        private NSTextView m_aWelcomeTextView;
        private ShinyToolbar m_aButtonToolBar;

        private NSView m_aTitleHeader;
        private NSImageView m_aAppIconImageView;

		#region INIT
		/// <summary>
		/// Builds none of the subviews that _Layout uses; only the CGRect constructor creates them.
		/// </summary>
		public ViewWelcome (IntPtr ptr) : base(ptr)  {}

        public ViewWelcome (CGRect aFrame) : base(aFrame)
		{
            WantsLayer = true;
            Layer.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground.CGColor;

            AutoresizesSubviews = true;
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;


            // Background view
            m_aBackgroundView = new View();
            m_aBackgroundView.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBranding;
            AddSubview(m_aBackgroundView);


            // Header
            m_aTitleHeader = CreateHeader();
            m_aBackgroundView.AddSubview(m_aTitleHeader);


            // Icon
            NSImage aIcon = SwatImages.CaptionImage;
            // The icon view exists only when a caption image is present, and _Layout checks it for
            // null to choose the band height.
            if (aIcon != null)
            {
                m_aAppIconImageView = new NSImageView();
                m_aAppIconImageView.Image = aIcon;
                m_aAppIconImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
                m_aAppIconImageView.ImageAlignment = NSImageAlignment.Left;
                m_aBackgroundView.AddSubview(m_aAppIconImageView);
            }


            // Add toolbar
            AddToolBar();


            // Width - Content Width Margin
            nfloat fWidth = Frame.Width - CONTENTMARGIN * 2;

            string sTextContent = String.Empty;
            
            // Without an OEM name, the formatted body text with the app's full name comes first,
            // followed by a blank line, before the about text.
            if( ModelOEM.OEMName == null )
            {
                sTextContent += Txt.Format("ViewWelcome_BodyText", App.Singleton.Manifest.AppFullName) + "\r\n\r\n";
            }
            
            sTextContent += App.Singleton.Manifest.AppAbout;

            m_aWelcomeTextView = CreateTextView(sTextContent, AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.Regular), AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary, fWidth);
            AddSubview(m_aWelcomeTextView);
        }
		#endregion


        #region ON FRAME EVENT
        // When the frame changes layout the inner items
        public override void Layout()
        {
            base.Layout();  
            _Layout();
        }


        // When a user resizes the window the layout is not called
        public override void ViewDidEndLiveResize()
		{
            // Runs the layout again once a live resize ends.
            base.ViewDidEndLiveResize();
            _Layout();
		}
        #endregion


        #region LAYOUT
        /// <summary>
        /// Works out the band height fHeader first. The branded background then sits with its
        /// bottom fHeader below the top and extends upward past the view (non-flipped). The title
        /// goes 16 below the band's top, and the text view is measured and hung just under the
        /// band.
        /// </summary>
        void _Layout()
        {
            nfloat fHeader = 0;

            // Width - Content Width Margin
            nfloat fWidth = Frame.Width - CONTENTMARGIN * 2;


            // Without an icon the band is 16 above and below the title, e.g. 16 + 24 + 16 = 56.
            if (m_aAppIconImageView == null)
            {
                // Header
                fHeader = VMARGIN + m_aTitleHeader.Frame.Height + VMARGIN;
            }
            else
            {
                // Icon height is capped at 48. A 64-high image is drawn 48 high, giving 16 + 24 +
                // 16 + 16 + 48 + 16 = 136 for a 24-high title; the icon sits at x 48, y 16 in the
                // band.
                var fIconHeight = (nfloat)Math.Min(CONTENTMARGIN, (double)m_aAppIconImageView.Image.Size.Height);

                // Header (Icon) 
                fHeader = VMARGIN + m_aTitleHeader.Frame.Height + VMARGIN + VMARGIN + fIconHeight + VMARGIN;

                // Icon
                m_aAppIconImageView.Frame = new CGRect(CONTENTMARGIN, VMARGIN, m_aAppIconImageView.Image.Size.Width, fIconHeight);
            }


            // Background
            m_aBackgroundView.Frame = new CGRect(0, Frame.Height - fHeader, Frame.Width, Frame.Height);

            // Header Text
            m_aTitleHeader.Frame = new CGRect(
                x: HMARGIN,
                y: fHeader - m_aTitleHeader.Frame.Height - VMARGIN,
                width: Frame.Width,
                height: m_aTitleHeader.Frame.Height
            );

            // This first frame only fixes the width (Frame.Width - 96) that SizeToFit wraps the
            // text to; the measured height then replaces this one.
            m_aWelcomeTextView.Frame = new CGRect(
                x: CONTENTMARGIN,
                y: m_aButtonToolBar.Frame.Height,
                width: fWidth,
                height: Frame.Height - fHeader - m_aButtonToolBar.Frame.Height - VMARGIN
            );
            
            m_aWelcomeTextView.SizeToFit();
            
            // The toolbar terms cancel, so y = Frame.Height - fHeader - 16 - text height, putting
            // the text's top 16 below the band: 600 - 136 - 16 - 100 = 348.
            m_aWelcomeTextView.Frame = new CGRect(
                x: CONTENTMARGIN,
                y: m_aButtonToolBar.Frame.Height + Frame.Height - fHeader - m_aButtonToolBar.Frame.Height - VMARGIN - m_aWelcomeTextView.Frame.Height,
                width: m_aWelcomeTextView.Frame.Width,
                height: m_aWelcomeTextView.Frame.Height
            );
        }
        #endregion


        #region TOOLBAR
        protected void AddToolBar()
        {
            m_aButtonToolBar = new ShinyToolbar();
            // Spans the full view width and widens with it.
            m_aButtonToolBar.Width = Frame.Width;
            m_aButtonToolBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;

            AddSubview(m_aButtonToolBar);
            OnAddToolBar(m_aButtonToolBar);
        }


        void OnAddToolBar(ShinyToolbar aButtonToolBar)
        {
            // Left
            aButtonToolBar.AddLeftTextToolBarButton(Txt.Get("ViewWelcome_NewAcctButton"), ButtonNewAcct_Clicked);
            aButtonToolBar.AddLeftTextToolBarButton(Txt.Get("ViewWelcome_NewFinContactButton"), ButtonNewFinContact_Clicked);
            // The EBICS contact button is added only when the OEM settings allow EBICS.
            if (!ModelOEM.NoEBICS)
            {
                aButtonToolBar.AddLeftTextToolBarButton(Txt.Get("ViewWelcome_NewEbicsContactButton"), ButtonNewEBICSContact_Clicked);
            }
        }
        #endregion


        #region CREATE ELEMENTS
        NSTextView CreateTextView(string sValue, NSFont aFont, NSColor aColor, nfloat fWidth)
        {
            NSTextView aTextView = new NSTextView()
            {
                Value = sValue,
                Editable = false,
                Font = aFont,
                TextColor = aColor
            };

            // The initial 24-high size is replaced when _Layout calls SizeToFit.
            aTextView.SetFrameSize(new CGSize(
                width: fWidth,
                height: HEIGHTHEADER
            ));

            aTextView.BackgroundColor = NSColor.Clear;
            return aTextView;
        }
        #endregion


        private void ButtonNewAcct_Clicked(object sender, EventArgs args)
        {
            BankingMainWindowController.Shared.NewAccount();
        }


        private void ButtonNewFinContact_Clicked(object sender, EventArgs args)
        {
            BankingMainWindowController.Shared.NewFinContact(false);
        }


        private void ButtonNewEBICSContact_Clicked(object sender, EventArgs args)
        {
            BankingMainWindowController.Shared.NewEBICSContact();
        }


        #region HEADER
        NSView CreateHeader()
        {
            MainViewHeader aHeader = new MainViewHeader(
                aFinImage: BankingForms.FinModelImages.GetViewImage(FormIconsSourceCollection.Singleton, ViewID.About, AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingText),
                sTitle: Txt.Get("WelcomeView_Header"),
                sSubTitle: String.Empty,
                nfViewWidth: Frame.Width,
                nfHeight: HEIGHTHEADER);

            // Both this origin and the AddSubview below are superseded: the constructor moves the
            // header into the background band, and _Layout resets its frame.
            aHeader.SetFrameOrigin(new CGPoint(HMARGIN, Frame.Height - HEIGHTHEADER - aHeader.Frame.Height));
            aHeader.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingText;
            AddSubview(aHeader);

            return aHeader;
        }
        #endregion
    }
}
