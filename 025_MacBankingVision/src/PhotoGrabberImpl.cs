/*
 * Shows Vision capture screens as sheets over the application's main window and passes their
 * results to caller callbacks. GrabPhotoRemitt shows a VisionController and forwards each
 * PaymtGrab from its Grabbed event. GrabQR shows a QRController and forwards the first string of
 * each QRFound array. Both go through _ShowController, which blocks in a modal loop until the
 * panel closes, so each grab method returns only after its screen is gone.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.BankingForms;
using Galvira.Forms.Mac;
using Galvira.Mac;
using Galvira.VisionML;
using System;

namespace MacBanking.Vision
{
    public class PhotoGrabberImpl : IPhotoGrabber
    {
        public PhotoGrabberImpl() { }

        public bool CanGrabPhoto() => false;
        public bool CanGrabQR() => true;

        public void GrabPhotoRemitt(Action<Galvira.FinModel.PaymtGrab> aOnGrab)
        {
            VisionController aController = new();
            // The handler is attached before the sheet is shown because _ShowController does not
            // return until the window has closed.
            aController.Grabbed += (sender, e) => aOnGrab?.Invoke(e);
            aController.PreferredContentSize = new CGSize(800, 500);
            _ShowController(aController);
        }

        private void _ShowController(NSViewController aViewController)
        {
            CGSize aContentSize = new(600, 600);

            NSWindowController aWindowController = new();
            aWindowController.ContentViewController = aViewController;
            NSPanel aWindow = new Panel();
            aWindow.AutorecalculatesKeyViewLoop = false;
            aWindow.Title = string.Empty;
            aWindow.MinSize = aContentSize;
            aWindow.StyleMask |= NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable;
            aWindow.SetContentSize(aContentSize);
            aWindow.ContentViewController = aViewController;
            // Closing the panel, by its close button or by the hosted controller calling
            // Window.Close, stops the modal session, and that is what lets RunModalForWindow below
            // return.
            aWindow.WillClose += delegate
            {
                NSApplication.SharedApplication.StopModalWithCode(0);
            };
            NSWindow aWindowParent = NSApplication.SharedApplication.MainWindow;
            NSApplication aApplication = NSApplication.SharedApplication;
            aApplication.BeginSheet(aWindow, aWindowParent);
            // Blocks here while the sheet handles events; EndSheet and OrderOut then detach the
            // sheet and hide it.
            aApplication.RunModalForWindow(aWindow);
            aApplication.EndSheet(aWindow);
            aWindow.OrderOut(aWindow);
        }

        public void GrabPhoto(Action<Galvira.FinModel.PaymtGrab> aOnGrab)
        {
        }

        public void GrabQR(Action<string> aOnGrab)
        {
            QRController aController = new();
            aController.QRFound += (sender, vQRCode) =>
            {
                // Null or empty arrays are ignored, and when there are several codes only the
                // first is passed on.
                if (vQRCode != null && vQRCode.Length > 0)
                {
                    string aQRcode = vQRCode[0];
                    aOnGrab?.Invoke(aQRcode);
                }
            };
            _ShowController(aController);
        }
    }
}
