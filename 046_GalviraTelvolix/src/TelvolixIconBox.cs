/*
 * Draws one icon centred in a control that cannot be selected, with an optional one-pixel
 * rectangle in ForeColor around it. Setting Icon or BorderStyle invalidates the control so that
 * OnPaint redraws with the new value.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    public class TelvolixIconBox : System.Windows.Forms.Control {
        // fields
        private System.Drawing.Icon m_aIcon = null;
        private System.Windows.Forms.BorderStyle m_nBorderStyle = BorderStyle.None;

        public TelvolixIconBox() {
            // Make it unselectable
            this.Enabled = false;
        }

        public Icon Icon {
            get { return m_aIcon; }
            set {
                m_aIcon = value;
                this.Invalidate();
            }
        }

        public BorderStyle BorderStyle {
            get { return m_nBorderStyle; }
            set {
                m_nBorderStyle = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics aGr = e.Graphics;
            int nWid = this.Width;
            int nHt = this.Height;

            // Draw icon in center of control rectangle
            if (m_aIcon != null) {
                // Centring uses integer division, so an odd leftover pixel goes to the right or
                // bottom. A 40-pixel-wide control with a 32-pixel icon draws it at x = 4. An icon
                // larger than the control gets a negative offset and is clipped on both sides.
                aGr.DrawIcon(m_aIcon,
                    (nWid - m_aIcon.Width) / 2, (nHt - m_aIcon.Height) / 2);
            }

            // Draw border
            if (m_nBorderStyle != BorderStyle.None) {
                System.Drawing.Pen aPen = new Pen(this.ForeColor);
                // Every style other than None draws this same rectangle. Width and height are
                // reduced by one because DrawRectangle's outline reaches one pixel past the given
                // size.
                aGr.DrawRectangle(aPen, 0, 0, nWid - 1, nHt - 1);
            }

            base.OnPaint(e);
        }
    }
}
