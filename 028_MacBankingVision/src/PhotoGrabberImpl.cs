/*
 * Supplies the banking forms' photo grabber for the Mac. Still-photo grabbing reports itself
 * unavailable and does nothing. QR capture and PDF remittance scanning each build a view
 * controller, hook its result event to the caller's callback and show it through one shared modal
 * sheet. Because the sheet runs a modal loop, the callback fires while GrabQR or GrabPhotoRemitt
 * is still on the stack. Those methods return only after the window has closed.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.FinModel;
using Galvira.Swift;
using Galvira.Mac;

namespace MacBanking.Vision
{
    public class PhotoGrabberImpl:Galvira.BankingForms.IPhotoGrabber
    {
        public PhotoGrabberImpl()
        {
        }

        
		public bool CanGrabPhoto()
		{
            return false;
		}

		public bool CanGrabQR()
		{
			return true;
		}

        public void GrabPhotoRemitt(Action<PaymtGrab> aOnGrab)
        {
            var aController = new VisionController();
            aController.Grabbed += (object sender, PaymtGrab e) => {

                aOnGrab?.Invoke(e);
            };

            aController.PreferredContentSize = new CGSize(800, 500);
            _ShowController(aController);
        }

        /// <summary>
        /// Blocks until aViewController's window closes. The panel is attached as a sheet to the
        /// main window and a modal session runs for it. Closing the window fires WillClose, which
        /// stops the modal loop; only then is the sheet ended and the panel hidden.
        /// </summary>
        private void _ShowController(NSViewController aViewController)
        {
            var aWindowController = new NSWindowController();

            var aSize = new CGSize(600, 600);

            aWindowController.ContentViewController = aViewController;
            var aWindow = new Panel();
            aWindow.AutorecalculatesKeyViewLoop = false;
            aWindow.Title = String.Empty;
            // The minimum and the initial content size are both 600 by 600, so the window starts
            // at its smallest allowed size.
            aWindow.MinSize = aSize;
            aWindow.StyleMask |= AppKit.NSWindowStyle.Titled | AppKit.NSWindowStyle.Closable | AppKit.NSWindowStyle.Resizable;
            aWindow.SetContentSize(aSize);
            aWindow.ContentViewController = aViewController;
            aWindow.WillClose += (e, o) =>
            {
                NSApplication.SharedApplication.StopModalWithCode(0);
            };
            var aMainWindow = NSApplication.SharedApplication.MainWindow;
            var aApp = NSApplication.SharedApplication;
            aApp.BeginSheet(aWindow, aMainWindow);

            aApp.RunModalForWindow(aWindow);
            aApp.EndSheet(aWindow);
            aWindow.OrderOut(aWindow);
        }

        public void GrabPhoto(Action<PaymtGrab> aOnGrab)
        {
        }

        public void GrabQR(Action<string> aOnGrab)
        {

            var aController = new QRController();

            aController.QRFound += (sender, vQRCode) => {

                // Only the first decoded string is passed on, and a null or empty result array is
                // dropped without calling aOnGrab.
                if (vQRCode != null && vQRCode.Length > 0)
                {
                    var aQRCode = vQRCode[0];
                    aOnGrab?.Invoke(aQRCode);
                }
            };

            _ShowController(aController);
        }
    }
}
