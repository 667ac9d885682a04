using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Windows.Forms
{
    /// <summary>
    /// The <c>ThemeButton</c> class is used to create buttons that follow application styles.
    /// The button looks like a flat rectangle filled with a background color,
    /// and show text centered in the button. The font, back color, and text color
    /// of the button can be set by changing appropriate values in the <see cref="Theme"/> class.
    /// </summary>
    public class ThemeButton : Button
    {
        /// <summary>
        /// Creates a <c>ThemeButton</c> control.
        /// </summary>
        public ThemeButton()
        {
            // Flat with a zero border, so the button is drawn as a plain BackColor rectangle with
            // no outline.
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;

            // Theme values are read once here; later Theme changes do not restyle existing
            // buttons.
            BackColor = Theme.ButtonBackColor;
            ForeColor = Theme.ButtonForeColor;
            Font = Theme.ControlFont;
        }
    }
}
