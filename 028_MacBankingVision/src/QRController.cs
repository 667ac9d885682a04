/*
 * Hosts QR capture as a tab view with a screen-shot tab and a camera tab. Whichever tab reports
 * codes has its result re-raised as this controller's QRFound, and then the window holding the
 * tabs is closed.
 */
using System;

using AppKit;
using Foundation;

using Galvira.Mac;

namespace MacBanking.Vision
{
    public class QRController : NSTabViewController
    {
        public event EventHandler<string[]> QRFound;

        private QRScreenShotController m_aQRScreenShotController;

        private QRCameraController m_aQRCameraController;

        public QRController() : base()
                                   {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Title = "Girocode Capture";

            AddTabViewItem(new NSTabViewItem
            {
                ViewController = m_aQRScreenShotController = new QRScreenShotController(),
                Label = Txt.Get("QRController_TabScreenShot")
            });

            AddTabViewItem(new NSTabViewItem
            {
                ViewController = m_aQRCameraController = new QRCameraController(),
                Label = Txt.Get("QRController_TabCamera")
            });


            // Both sources share one handler, so the outer QRFound carries the same string array
            // whichever tab found the codes.
            m_aQRScreenShotController.QRFound += QRScreenShotController_QRFound;
            m_aQRCameraController.QRFound += QRScreenShotController_QRFound;
        }

        private void QRScreenShotController_QRFound(object sender, string[] e)
        {
            QRFound?.Invoke(this, e);
            // Listeners run before the window closes.
            _Close();
        }

        private void _Close()
        {
            View?.Window?.Close();
        }
    }
}
