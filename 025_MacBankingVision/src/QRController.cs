/*
 * Tab view controller with a single camera tab. It relays its QRCameraController's QRFound
 * payloads to its own QRFound event and then closes its window, which ends the modal sheet when
 * PhotoGrabberImpl shows it.
 */
using AppKit;
using Foundation;
using System;

namespace MacBanking.Vision
{
    public class QRController : NSTabViewController
    {
        private QRCameraController m_aQRCameraController;

        public event EventHandler<string[]>? QRFound;

        public QRController() { }
        
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Title = "Girocode Capture";

            m_aQRCameraController = new();

            NSTabViewItem aCVViewItem = new();
            aCVViewItem.ViewController = m_aQRCameraController;
            aCVViewItem.Label = Txt.Get("QRController_TabCamera");
            AddTabViewItem(aCVViewItem);

            m_aQRCameraController.QRFound += QRScreenShotController_QRFound;
        }

        private void QRScreenShotController_QRFound(object? sender, string[] e)
        {
            // Subscribers run before the close, so they get the codes while the window still
            // exists.
            QRFound?.Invoke(this, e);
            _Close();
        }

        private void _Close()
        {
            this.View?.Window?.Close();
        }
    }
}
