/*
 * Draws a flickering five-bar pattern built from the transmission block of a FinChallengeHHDUC.
 * Setting ChallengeHHDUC prefixes the challenge's block with two start bytes; Start runs a
 * repeating timer whose ticks advance a step counter, render an offscreen bitmap for that step's
 * pattern and request a redraw. Each step shows one clock bar plus one nibble of the block, so
 * four steps cover one byte. DrawRect only copies the last rendered bitmap to the view; Stop and
 * Dispose end the timer, and Dispose also frees the bitmap.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Galvira.FinTS;
using System;
using System.Collections;

namespace Galvira.BankingForms {

    public class FinTanBeamerControl : NSView {
        // private fields
        private FinChallengeHHDUC m_aChallengeHHDUC;
        /// <summary>
        /// Challenge block with the start bytes 0x00 and 0xFF in front; null when there is no
        /// challenge or it yields no block.
        /// </summary>
        private byte[] m_vbTransmissionBlock;
        /// <summary>
        /// Advances by one per tick; bit 0 selects the clock bar state and the remaining bits
        /// select the nibble, so the byte index is step / 4.
        /// </summary>
        private int m_nTransmissionStep;
        private NSTimer m_aTimer;
        /// <summary>
        /// Bitmap for the current step; replaced on every tick and released by _DisposePaintBuffer.
        /// </summary>
        private CGImage m_aImage;

        // properties
        private int m_nInterval;

        // methods
        public FinTanBeamerControl() {
            // Default tick period of 50 ms, i.e. 20 pattern changes per second.
            m_nInterval = 50;
        }

        protected override void Dispose(bool fDisposing) {
            Stop();
            _DisposePaintBuffer();
            base.Dispose(fDisposing);
        }

        public void Start() {
            Stop();
            m_aTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, m_nInterval), Timer_Tick);
            // Registering the timer for the modal panel run-loop mode as well keeps the pattern
            // moving while a modal panel is running.
            NSRunLoop.Current.AddTimer(m_aTimer, NSRunLoopMode.ModalPanel);
            // Firing once right away renders and shows the first pattern without waiting a full
            // interval.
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
                // A running timer is stopped and started again so the new period takes effect; a
                // stopped one stays stopped.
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

        public FinChallengeHHDUC ChallengeHHDUC {
            get { return m_aChallengeHHDUC; }
            set {
                // Stops the timer and clears block and step first; the timer restarts only if it
                // was running and the new challenge yields a block.
                bool fRunning = IsRunning;
                Stop();
                m_vbTransmissionBlock = null;
                m_nTransmissionStep = 0;
                m_aChallengeHHDUC = value;
                if (m_aChallengeHHDUC != null) {
                    byte[] vbBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
                    if (vbBlock != null) {
                        int nLen = 2 + vbBlock.Length;
                        m_vbTransmissionBlock = new byte[nLen];
                                // Start bits
                        m_vbTransmissionBlock[0] = 0;
                        m_vbTransmissionBlock[1] = 0xff;
                                // Copy bits
                        Buffer.BlockCopy(vbBlock, 0, m_vbTransmissionBlock, 2, vbBlock.Length);
                        // Steps 0 and 1 would show the low nibble of the 0x00 byte; step 2 begins
                        // with its high nibble, and steps 4 to 7 show 0xFF, lighting all data
                        // bars.
                        m_nTransmissionStep = 2; // skip start bits
                        if (fRunning) {
                            Start();
                        }
                    }
                }
                // Drops the old bitmap so a stale pattern is not drawn; until the next tick
                // renders a new one, only the base view is drawn.
                _DisposePaintBuffer();
                SetNeedsDisplayInRect(Bounds);
            }
        }

        public override void DrawRect(CGRect dirtyRect) {
            base.DrawRect(dirtyRect);

            // Only draw image
            // to avoid bleeding of adjacent pixels
            // that causes flicker!
            if (m_aImage != null) {
                using (CGContext aContext = NSGraphicsContext.CurrentContext.GraphicsPort) {
                    aContext.DrawImage(Bounds, m_aImage);
                }
            }
        }

        private void Timer_Tick(NSTimer aTimer) {
            m_nTransmissionStep++;
            // Wraps back to step 2 once the byte index passes the end; e.g. with a 4-byte block
            // (two data bytes) steps 2 to 15 are shown and step 16 becomes 2 again.
            if (m_vbTransmissionBlock != null && (m_nTransmissionStep / 4) >= m_vbTransmissionBlock.Length) {
                m_nTransmissionStep = 2; // skip start bits
            }
            _UpdatePaintBuffer();
            SetNeedsDisplayInRect(Bounds);
        }

        // Figure out which of the 5 rectangles are painted white
        private BitArray _GetCurrentPattern() {
            BitArray vResult = new BitArray(5);
            if (m_vbTransmissionBlock != null) {
                // Example: step 9 is odd, so bar 0 stays dark; 9 >> 1 = 4 selects byte 2, the
                // first data byte, and since 4 is even its low nibble bits 0 to 3 drive bars 1 to
                // 4. With no block all five bars stay dark.
                int nIndex = m_nTransmissionStep;
                        // White left or right border of block
                vResult.Set(0, (nIndex & 1) == 0);
                        // Now process block itself
                nIndex >>= 1;
                        // Select byte from transmission block
                byte nByte = m_vbTransmissionBlock[nIndex / 2];
                        // Use high or low nibble depending on odd or even value
                if ((nIndex & 1) != 0)
                    nByte >>= 4;
                        // Fill rects according to nibble
                vResult.Set(1, (nByte & 1) != 0);
                vResult.Set(2, (nByte & 2) != 0);
                vResult.Set(3, (nByte & 4) != 0);
                vResult.Set(4, (nByte & 8) != 0);
            }
            return vResult;
        }

        private void _UpdatePaintBuffer() {
            _DisposePaintBuffer();
            CGRect aBounds = this.Bounds;
            // Bounds are truncated to whole pixels; with NoneSkipLast each pixel takes four bytes
            // (RGB plus an unused byte), hence 4 * width per row.
            int nWidth = (int)aBounds.Width;
            int nHeight = (int)aBounds.Height;
            int nBitsPerComponent = 8;
            int nBytesPerRow = 4 * nWidth;

            using (CGBitmapContext aContext = new CGBitmapContext(
                    null,
                    nWidth, nHeight,
                    nBitsPerComponent, nBytesPerRow,
                    CGColorSpace.CreateDeviceRGB(),
                    CGImageAlphaInfo.NoneSkipLast)) {
                // Renders the pattern for the current step and keeps it as an image for DrawRect.
                _PaintFlickerImage(aContext, _GetCurrentPattern());
                m_aImage = aContext.ToImage();
            }
        }

        private void _DisposePaintBuffer() {
            if (m_aImage != null) {
                m_aImage.Dispose();
                m_aImage = null;
            }
        }

        public override bool IsFlipped {
            // Flipped coordinates put y = 0 at the top of the view.
            get { return true; }
        }

        private static readonly nfloat[] g_vBlackBackground = new nfloat[] { 0, 0, 0, 255 };
        private static readonly nfloat[] g_vWhiteBackground = new nfloat[] { 255, 255, 255, 255 };
        private static readonly nfloat[] g_vMarkerColor = new nfloat[] { 64, 96, 128, 255 };

        private void _PaintFlickerImage(CGContext aContext, BitArray vPattern) {
            CGRect rcBounds = this.Bounds;
            int nWidth = (int)rcBounds.Width;
            int nHeight = (int)rcBounds.Height;
            aContext.SetFillColor(g_vBlackBackground);
            aContext.FillRect(rcBounds);

            int nMargin = 8;
            int nUsableWidth = nWidth - 2 * nMargin;
            int nHeight2 = nHeight - 2 * nMargin;
            // 10.5 / 52.5 is one fifth, so the five bar slots share the width between the margins
            // equally.
            float nBarWidth = nUsableWidth * 10.5f / 52.5f;
            float nBarHeight = nHeight2;
            float nLastUsed = nMargin;
            aContext.SetFillColor(g_vWhiteBackground);
            for (int nIndex = 0; nIndex < vPattern.Length; nIndex++) {
                if (vPattern[nIndex]) {
                    CGRect aRect = CGRect.Empty;
                    // Each white bar starts 1/8 of a slot in and is 3/4 of a slot wide; e.g. width
                    // 216 gives usable 200, slot 40, and the first bar at x 13 with width 30.
                    aRect = new CGRect(
                            Math.Ceiling(nLastUsed + 0.125f * nBarWidth),
                            nMargin,
                            Math.Ceiling(nBarWidth * 0.75f),
                            nBarHeight);
                    _FillRoundedRect(aContext, aRect, 4);
                }
                nLastUsed += nBarWidth;
            }

            // Paint markers at bottom of barcode display
            int nLeft1 = nMargin + (int)Math.Round(nBarWidth / 2 - 1.5 * 4f);
            // Markers sit under the first and last slot: with slot 40 and margin 8, nLeft1 = 8 +
            // round(20 - 6) = 22 and nLeft2 = 8 + round(180 - 6) = 182; each triangle is 11 wide
            // and 6 tall with its tip at +5, near the slot centre.
            int nLeft2 = nMargin + (int)Math.Round(4 * nBarWidth + nBarWidth / 2 - 1.5 * 4);
            CGPoint[] vPoints1 = new CGPoint[] {
                _Transform(nLeft1, 0),
                _Transform(nLeft1 + 11, 0),
                _Transform(nLeft1 + 5, 6),
            };
            CGPoint[] vPoints2 = new CGPoint[] {
                _Transform(nLeft2, 0),
                _Transform(nLeft2 + 11, 0),
                _Transform(nLeft2 + 5, 6),
            };
            aContext.SetFillColor(g_vMarkerColor);
            _FillPolygon(aContext, vPoints1);
            _FillPolygon(aContext, vPoints2);
        }

        private CGPoint _Transform(int x, int y) {
            return new CGPoint(x, y);
        }

        /// <summary>
        /// Connects the points in order and closes the path back to the first point before filling
        /// it.
        /// </summary>
        private static void _FillPolygon(CGContext aContext, CGPoint[] vPoints) {
            aContext.BeginPath();
            int nCount = vPoints.Length;
            for (int nIndex = 0; nIndex != nCount; nIndex++) {
                CGPoint aPoint = vPoints[nIndex];
                if (nIndex == 0) {
                    aContext.MoveTo(aPoint.X, aPoint.Y);
                }
                else {
                    aContext.AddLineToPoint(aPoint.X, aPoint.Y);
                }
            }
            aContext.ClosePath();
            aContext.FillPath();
        }

        private static void _FillRoundedRect(CGContext aContext, CGRect tRect, int nRadius) {
            aContext.FillRect(tRect);
        }
    }
}
