/*
 * Cycles through an array of NSImages, one per timer tick, drawing the current image stretched to
 * the view's bounds. Start schedules the timer only when at least two images are set; SetImages
 * and Interval stop the timer and restart it only if it was running before. The step index wraps
 * to 0 after the last image.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace Galvira.BankingForms {

    // Animate an array of NSImages
    public class MultipleImageView : NSView {
        // private fields
        private NSTimer m_aTimer;
        private int m_nInterval;
        private NSImage[] m_vImages;
        private int m_nStep;

        // methods
        public MultipleImageView() {
            // Default period of 500 ms between frames.
            m_nInterval = 500;
        }

        protected override void Dispose(bool fDisposing) {
            Stop();
            base.Dispose(fDisposing);
        }

        public void Start() {
            Stop();
            if (!_HasImages()) {
                return;
            }
            // A single image needs no animation; it is still drawn at step 0.
            if (m_vImages.Length < 2) {
                return;
            }
            m_aTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, m_nInterval), Timer_Tick);
            // Registering for the modal panel run-loop mode keeps the animation running during
            // modal panels.
            NSRunLoop.Current.AddTimer(m_aTimer, NSRunLoopMode.ModalPanel);
            m_aTimer.Fire();
        }

        public void Stop() {
            if (m_aTimer != null) {
                m_aTimer.Invalidate();
                m_aTimer.Dispose();
                m_aTimer = null;
            }
        }
        public bool IsRunning {
            get { return m_aTimer != null; }
        }

        public int Interval {
            get { return m_nInterval; }
            set {
                if (value != m_nInterval) {
                    bool fRunning = IsRunning;
                    Stop();
                    m_nInterval = value;
                    if (fRunning) {
                        Start();
                    }
                }
            }
        }

        public void SetImages(NSImage[] vImages) {
            bool fRunning = IsRunning;
            Stop();
            m_vImages = vImages;
            // Resets to the first frame so the index lies inside the new array.
            m_nStep = 0;
            if (_HasImages() && fRunning) {
                Start();
            }
        }

        private bool _HasImages() {
            return m_vImages != null && m_vImages.Length != 0;
        }

        public override void DrawRect(CGRect dirtyRect) {
            if (_HasImages() && (m_nStep - 1) <= m_vImages.Length) {
                using (CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort) {
                    context.DrawImage(Bounds, m_vImages[m_nStep].CGImage);
                }
            }
            base.DrawRect(dirtyRect);
        }

        private void Timer_Tick(NSTimer aTimer) {
            m_nStep++;
            // Wraps after the last index; e.g. with 3 images the steps run 0, 1, 2, 0.
            if ((m_nStep + 1) > m_vImages.Length) {
                m_nStep = 0;
            }
            SetNeedsDisplayInRect(Bounds);
        }
    }
}
