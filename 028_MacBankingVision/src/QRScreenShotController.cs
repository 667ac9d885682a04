/*
 * Scans the screens for QR codes. While the view is visible, a threading timer fires every 500 ms,
 * captures each attached display through CoreGraphics, shows the capture and hands every non-null
 * image to the base class scanner. When the base reports codes through OnQRFound, or the view
 * disappears, the timer is stopped and disposed. A new timer is created when the view appears
 * again. The layout stacks the toolbar, a help text and the image view from the bottom of the view
 * upward.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using CoreGraphics;
using Foundation;
using AppKit;

using Galvira;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Mac;

namespace MacBanking.Vision
{
    public class QRScreenShotController : QRBaseController
    {
        NSButton m_aCancelButton;

        NSImageView m_aImageView;
        NSTextField m_aTextView;

        private const int HMARGIN = 24;
        private const int VMARGIN = 12;
        private const int PADDING = 8;

        private ShinyToolbar m_aToolBar;
        private Timer m_aTimer;

        /// <summary>
        /// These are native CoreGraphics calls. CGDisplayCreateImage returns a retained image
        /// handle for a display id, which has to be balanced by CGImageRelease.
        /// </summary>
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGDisplayCreateImage")]
        extern static IntPtr CGDisplayCreateImage(UInt32 displayId);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGImageRelease")]
        extern static void CGImageRelease(IntPtr image);

        public QRScreenShotController() : base()
        {
            View = new NSView();

            m_aImageView = new NSImageView();
            View.AddSubview(m_aImageView);

            m_aToolBar = new ShinyToolbar();
            View.AddSubview(m_aToolBar);

            m_aTextView = new NSTextField();
            m_aTextView.Alignment = NSTextAlignment.Center;
            m_aTextView.Bordered = false;
            m_aTextView.Editable = false;
            m_aTextView.BackgroundColor = NSColor.Clear;
            m_aTextView.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
            View.AddSubview(m_aTextView);

            m_aCancelButton = m_aToolBar.AddRightTextToolBarButton(Txt.Get("Close"), Close_Activated);

            // The permissions help is shown from the start, before any capture runs.
            SetText(Txt.Get("QRScreenShotController_PermissionsHelp"));
        }

        public override void ViewWillLayout()
        {
            base.ViewWillLayout();
            _Layout();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            _StartDeferredRefreshTimer();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            Stop();
        }

        public void Stop()
        {
            if (m_aTimer != null)
            {
                // Disarming with -1, -1 (Timeout.Infinite) before Dispose stops further ticks.
                // Setting the field to null lets _StartDeferredRefreshTimer create a fresh timer
                // next time.
                m_aTimer.Change(-1, -1);
                m_aTimer.Dispose();
                m_aTimer = null;
            }
        }

        protected override void OnQRFound(string[] vResults)
        {
            // The timer is disarmed before the base raises the event, so no further ticks are
            // scheduled once codes have been found.
            Stop();
            base.OnQRFound(vResults);
        }

        public void SetText(string sText)
        {
            if (String.IsNullOrEmpty(sText))
            {
                m_aTextView.Hidden = true;
            }
            else
            {
                m_aTextView.Hidden = false;
                m_aTextView.StringValue = sText;
            }
            // Layout must be redone because the label's fitted height decides where the image view
            // starts.
            _Layout();
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer. Each capture is posted to the main thread
        /// for display, because AppKit views are updated there, while scanning proceeds on the
        /// timer thread. With several screens, the image view ends up showing the last one.
        /// </summary>
        private void _TryScreenShot()
        {
            var aScreenNumbers = _GetScreenNumbers();

            for (int i = 0; i < aScreenNumbers.Length; i++)
            {
                var aImage = _TakeScreenShot(aScreenNumbers[i]);
                InvokeOnMainThread(() => {
                    m_aImageView.Image = aImage;
                });

                if (aImage != null)
                {
                    ScanQRCode(aImage);
                }
            }
        }

        private NSNumber[] _GetScreenNumbers()
        {
            var vNumbers = new NSNumber[NSScreen.Screens.Length];

            for (int i = 0; i < vNumbers.Length; i++)
            {
                // The display id comes from the screen's NSScreenNumber device-description entry,
                // which is the id the CoreGraphics display calls take.
                vNumbers[i] = NSScreen.Screens[i].DeviceDescription["NSScreenNumber"] as NSNumber;
            }
            return vNumbers;
        }

        private void _StartDeferredRefreshTimer()
        {
            if (m_aTimer == null)
            {
                m_aTimer = new Timer(Timer_Callback);
            }

            // The first tick comes after 500 ms, then one every 500 ms. Calling this again only
            // rearms the existing timer.
            m_aTimer.Change(500, 500);
        }        

        /// <summary>
        /// Any exception during capture yields null, which _TryScreenShot assigns to the image view
        /// and skips for scanning.
        /// </summary>
        private NSImage _TakeScreenShot(NSNumber aScreenNumber)
        {
            try
            {
                var nId = aScreenNumber.UInt32Value;
                var imageRef = CGDisplayCreateImage(aScreenNumber.UInt32Value);
                var image = new CGImage(imageRef);
                // The NSImage's size is taken from the display's width and height rather than from
                // the captured image.
                var width = CGDisplay.GetWidth((int)nId);
                var height = CGDisplay.GetHeight((int)nId);
                CGImageRelease(imageRef);
                return new NSImage(image, new CGSize(width, height));
            }
            catch (Exception)
            {

            }
            return null;
        }

        private void _Layout()
        {           

            // Worked example: a 600 pt wide view gives the text and image views 600 − 24 − 24 =
            // 552 pt of width. The label's height is measured at that width against an effectively
            // unbounded 999 pt height.
            var nWidth = View.Frame.Width - HMARGIN-HMARGIN;

            var aSize = m_aTextView.SizeThatFits(new CGSize(nWidth, 999));

            // The label sits directly above the toolbar, using the toolbar's current height, with
            // y counted from the bottom of the view.
            m_aTextView.Frame = new CGRect(HMARGIN, m_aToolBar.Frame.Height, nWidth, aSize.Height);

            m_aToolBar.Frame = new CGRect(0, 0, View.Frame.Width, m_aToolBar.Frame.Height);

            // The image view fills what remains above the label. For example, a 600 pt high view
            // with a 44 pt toolbar and a 34 pt label gives it 600 − 44 − 34 = 522 pt.
            m_aImageView.Frame = new CGRect(HMARGIN, m_aToolBar.Frame.Height+m_aTextView.Frame.Height, nWidth, View.Frame.Height-m_aToolBar.Frame.Height-m_aTextView.Frame.Height) ;
        }

        private void Timer_Callback(object state)
        {
            _TryScreenShot();
        }

        private void Close_Activated(object sender, EventArgs e)
        {
            View.Window.Close();
        }
    }
}
