/*
 * Draws a level indicator as a staircase of filled steps rising from the bottom. Step colours
 * blend from MinForeColor at the first step towards MaxForeColor. Level is kept within
 * MinLevel..MaxLevel: moving a bound past it drags Level along, and setting Level outside the
 * range throws. OnPaint turns the level into a count of steps in proportion to the control height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    public class TelvolixLevel : System.Windows.Forms.Control {
        // fields
        private int m_nMinLevel = 0;
        private int m_nMaxLevel;
        private int m_nLevel;
        private Color m_tMinForeColor;
        private Color m_tMaxForeColor;

        public TelvolixLevel() {
            // Default is full bar graph
            m_nMinLevel = 0;
            m_nLevel = m_nMaxLevel = 10;
            m_tMinForeColor = m_tMaxForeColor = this.ForeColor;

            // Make it unselectable
            this.Enabled = false;
        }

        public Color MinForeColor {
            get { return m_tMinForeColor; }
            set {
                if (value != m_tMinForeColor) {
                    m_tMinForeColor = value;
                    this.Invalidate();
                }
            }
        }

        public Color MaxForeColor {
            get { return m_tMaxForeColor; }
            set {
                if (value != m_tMaxForeColor) {
                    m_tMaxForeColor = value;
                    this.Invalidate();
                }
            }
        }

        // Just set both forecolors
        new public Color ForeColor {
            set {
                // Counts as a change if either colour differs, then sets both to the same value.
                if (value != m_tMaxForeColor || value != m_tMinForeColor) {
                    m_tMaxForeColor = m_tMinForeColor = value;
                    this.Invalidate();
                }
            }

            // MaxForeColor is used when both are equal.
            get { return m_tMaxForeColor; }
        }

        public int MinLevel {
            get { return m_nMinLevel; }
            set {
                if (value != m_nMinLevel) {
                    m_nMinLevel = value;
                    // Raising the minimum above the current level pulls Level up to the new
                    // minimum.
                    if (m_nLevel < m_nMinLevel) {
                        m_nLevel = m_nMinLevel;
                    }
                    this.Invalidate();
                }
            }
        }

        public int MaxLevel {
            get { return m_nMaxLevel; }
            set {
                if (value != m_nMaxLevel) {
                    m_nMaxLevel = value;
                    // Lowering the maximum below the current level clamps Level down to it.
                    if (m_nLevel > m_nMaxLevel) {
                        m_nLevel = m_nMaxLevel;
                    }
                    this.Invalidate();
                }
            }
        }

        public int Level {
            get { return m_nLevel; }
            set {
                if (value != m_nLevel) {
                    // The range is checked only when the value differs, so re-assigning the
                    // current value never throws.
                    if (value < m_nMinLevel || value > m_nMaxLevel) {
                        throw new System.ArgumentOutOfRangeException();
                    }
                    m_nLevel = value;
                    this.Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            int nHt = this.Height;

            // MinLevel equal to MaxLevel makes the span zero; the bar is then drawn full.
            int nLevel = m_nLevel - m_nMinLevel;
            int nLevelSpan = m_nMaxLevel - m_nMinLevel;
            // Rounds to the nearest step. With MinLevel 0, MaxLevel 10, Level 3 and height 50:
            // (3*50 + 10/2)/10 = 155/10 = 15 steps.
            int nHiBar = nLevelSpan == 0 ? nHt : (nLevel * nHt + nLevelSpan/2) / nLevelSpan;

            // Colour channels are held in 16.16 fixed point so that the per-step increment keeps
            // its fraction. Shifting right by 16 truncates back to a whole channel value.
            int nMinRed = m_tMinForeColor.R << 16;
            int nMinGreen = m_tMinForeColor.G << 16;
            int nMinBlue = m_tMinForeColor.B << 16;
            // Spreads the full colour difference over the control height, not over the steps
            // drawn. Red from 0 to 255 over 50 rows gives (255<<16)/50 = 334233 per step, so step
            // 49 has red (49*334233)>>16 = 249.
            int nRedStep =
                ((m_tMaxForeColor.R - m_tMinForeColor.R) << 16) / nHt;
            int nGreenStep =
                ((m_tMaxForeColor.G - m_tMinForeColor.G) << 16) / nHt;
            int nBlueStep =
                ((m_tMaxForeColor.B - m_tMinForeColor.B) << 16) / nHt;

            for (int i = 0; i < nHiBar; i++) {
                byte nRed = (byte)(nMinRed >> 16);
                byte nGreen = (byte)(nMinGreen >> 16);
                byte nBlue = (byte)(nMinBlue >> 16);
                Brush aBrush = new
                    SolidBrush(Color.FromArgb(nRed, nGreen, nBlue));
                // Step i starts i*(Width/nHt) pixels from the left, is Width/nHt - 1 wide and
                // reaches up i + 1 pixels from the bottom edge. With Width 100 and Height 50, each
                // step starts 2 pixels after the previous one and is 1 pixel wide.
                e.Graphics.FillRectangle(aBrush, i * (this.Width/nHt), this.Height - i - 1,
                    this.Width/nHt - 1, i + 1);
                aBrush.Dispose();
                nMinRed += nRedStep;
                nMinGreen += nGreenStep;
                nMinBlue += nBlueStep;
            }
        }
    }
}
