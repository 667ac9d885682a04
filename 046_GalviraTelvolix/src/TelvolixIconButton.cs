/*
 * Implements a push button drawn entirely as an icon: the mouse handlers track a pressed state,
 * and the two paint overrides pick the background, icon and border from that state and from
 * Enabled. Pressing on an enabled control captures the mouse. While captured, leaving or
 * re-entering the bounds toggles the pressed look, and releasing ends capture and clears it.
 * Color.Empty in DownBackColor or DownBorderColor means no special pressed background or border.
 * Setters invalidate only when the new value changes what is currently visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    public class TelvolixIconButton : System.Windows.Forms.Control {
        // fields
        private System.Drawing.Icon m_aIcon = null;
        private System.Drawing.Icon m_aDownIcon = null;
        private System.Drawing.Icon m_aDisabledIcon = null;
        /// <summary>
        /// True while the mouse is held after a press on this control and the pointer is inside its
        /// bounds; it drives the pressed look in both paint methods.
        /// </summary>
        private bool m_fDown = false;
        /// <summary>
        /// Stays true from the press until the release, even while the pointer is outside, so moves
        /// keep being tracked and the release is recognised.
        /// </summary>
        private bool m_fCaptured = false;
        private System.Drawing.Color m_tDownBorderColor = System.Drawing.Color.Empty;
        private System.Drawing.Color m_tDownBackColor = System.Drawing.Color.Empty;
        /// <summary>
        /// Position of the icon's top-left corner relative to the control's top-left, used for
        /// every icon state.
        /// </summary>
        private System.Drawing.Size m_tIconOffset = new System.Drawing.Size(0,0);

        public Icon Icon {
            get { return m_aIcon; }
            set {
                if (value != m_aIcon) {
                    m_aIcon = value;
                    this.Invalidate();
                }
            }
        }

        public Size IconOffset {
            get { return m_tIconOffset; }
            set {
                if (value != m_tIconOffset) {
                    m_tIconOffset = value;
                    this.Invalidate();
                }
            }
        }

        public Icon DownIcon {
            get { return m_aDownIcon; }
            set {
                if (value != m_aDownIcon) {
                    m_aDownIcon = value;
                    // DownIcon is only drawn while pressed, so otherwise there is nothing to
                    // repaint.
                    if (m_fDown) {
                        this.Invalidate();
                    }
                }
            }
        }

        public Icon DisabledIcon {
            get { return m_aDisabledIcon; }
            set {
                if (value != m_aDisabledIcon) {
                    m_aDisabledIcon = value;
                    // DisabledIcon is only shown while the control is disabled.
                    if (!this.Enabled) {
                        this.Invalidate();
                    }
                }
            }
        }

        public Color DownBorderColor {
            get { return m_tDownBorderColor; }
            set {
                if (value != m_tDownBorderColor) {
                    m_tDownBorderColor = value;
                    if (m_fDown) {
                        this.Invalidate();
                    }
                }
            }
        }

        public Color DownBackColor {
            get { return m_tDownBackColor; }
            set {
                if (value != m_tDownBackColor) {
                    m_tDownBackColor = value;
                    if (m_fDown) {
                        this.Invalidate();
                    }
                }
            }
        }

        protected override void OnEnabledChanged(EventArgs e) {
            // The icon chosen in OnPaint depends on Enabled, so a change must trigger a repaint.
            this.Invalidate();
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Replaces the base background painting. It fills the whole client area with DownBackColor
        /// while pressed, if that is set, and otherwise with BackColor.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
            // Paint background
            System.Drawing.Graphics aGr = e.Graphics;
            System.Drawing.Color tBackColor;
            if (m_fDown && m_tDownBackColor != System.Drawing.Color.Empty) {
                tBackColor = m_tDownBackColor;
            }
            else {
                tBackColor = this.BackColor;
            }
            System.Drawing.Brush aBrush = new SolidBrush(tBackColor);
            aGr.FillRectangle(aBrush, 0, 0, this.Width, this.Height);
            aBrush.Dispose();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            System.Drawing.Graphics aGr = e.Graphics;
            int nLeft = m_tIconOffset.Width;
            int nTop = m_tIconOffset.Height;

            // Draw icon inside control with proper offset
            if (!this.Enabled) {
                // A disabled button falls back to the normal icon when no DisabledIcon is set;
                // with neither set, no icon is drawn.
                if (m_aDisabledIcon != null) {
                    aGr.DrawIcon(m_aDisabledIcon, nLeft, nTop);
                }
                else if (m_aIcon != null) {
                    aGr.DrawIcon(m_aIcon, nLeft, nTop);
                }
            }
            else {
                System.Drawing.Icon aIconToDraw = m_aIcon;
                // While enabled, the pressed state only changes the icon when a DownIcon exists.
                if (m_fDown && m_aDownIcon != null) {
                    aIconToDraw = m_aDownIcon;
                }
                if (aIconToDraw != null) {
                    aGr.DrawIcon(aIconToDraw, nLeft, nTop);
                }
            }

            // Draw border around button
            if (m_fDown && m_tDownBorderColor != System.Drawing.Color.Empty) {
                System.Drawing.Pen aPen =
                    new System.Drawing.Pen(m_tDownBorderColor);
                aGr.DrawRectangle(aPen, 0, 0, this.Width - 1, this.Height - 1);
                aPen.Dispose();
            }

            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            // Presses on a disabled control are ignored, so it never enters the pressed or
            // captured state.
            if (this.Enabled) {
                m_fDown = true;
                m_fCaptured = true;
                this.Invalidate();
                // Capturing keeps mouse moves and the release coming to this control after the
                // pointer leaves it.
                this.Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            // Redraw when control button up/down state changes
            if (m_fCaptured) {
                // Coordinates are client-relative, so a captured pointer outside can be negative
                // or beyond the size; for example, x = -3 or x = Width both count as outside.
                bool fIsInside = _IsInside(e.X, e.Y);
                if (m_fDown != fIsInside) {
                    m_fDown = fIsInside;
                    this.Invalidate();
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // A release with no earlier press on this control does nothing.
            if (m_fCaptured) {
                this.Capture = false;
                m_fCaptured = false;
                m_fDown = false;
                this.Invalidate();
            }
        }

        private bool _IsInside(int x, int y) {
            // Right and bottom bounds are exclusive: with Width 24, x = 23 is inside and x = 24 is
            // not.
            return (x >= 0 && x < this.Width && y >= 0 && y < this.Height);
        }
    }
}
