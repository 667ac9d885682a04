using System.Drawing;

namespace Galvira.Windows.Forms
{
    /// <summary>
    /// The <c>Theme</c> class provides various shared styles, fonts, and colors
    /// that can be used by dialog boxes and controls to ensure a consistent look
    /// across an application. The visual style of an application can be changed
    /// in the future by changing the values in one place.
    /// </summary>
    internal static class Theme
    {
        /// <summary>
        /// The default font that all controls are created with. The default font
        /// uses the font family of the system dialog font.
        /// </summary>
        public static Font DefaultFont;

        /// <summary>
        /// The font that should be used for Form controls that do not use one of the
        /// predefined fonts.
        /// </summary>
        public static Font FormFont;

        /// <summary>
        /// The color that should be used to fill the Form background.
        /// </summary>
        public static Color FormFillColor;

        /// <summary>
        /// The color that should be used for drawing text on the Form fill color.
        /// </summary>
        public static Color FormTextColor;

        /// <summary>
        /// The font that should be used for body text.
        /// </summary>
        public static Font BodyTextFont;

        /// <summary>
        /// The color that should be used to draw body text.
        /// </summary>
        public static Color BodyTextColor;

        /// <summary>
        /// The font that should be used for labels.
        /// </summary>
        public static Font LabelFont;

        /// <summary>
        /// The color that should be used to draw labels.
        /// </summary>
        public static Color LabelColor;

        /// <summary>
        /// The font that should be used by all other editing controls, such as text boxes
        /// and combo boxes.
        /// </summary>
        public static Font ControlFont;

        /// <summary>
        /// The color that should be used for drawing text in editing controls, such as text boxes
        /// and combo boxes.
        /// </summary>
        public static Color ControlForeColor;

        /// <summary>
        /// The font that should be used for headings, such as the <see cref="WizardPanel"/>
        /// main instruction heading.
        /// </summary>
        public static Font HeadingTextFont;

        /// <summary>
        /// The color that should be used for drawing text on a heading.
        /// </summary>
        public static Color HeadingTextColor;

        /// <summary>
        /// The font that should be used for sub-headings, such as group headings
        /// on a <see cref="WizardPanel"/>.
        /// </summary>
        public static Font SubHeadingTextFont;

        /// <summary>
        /// The color that should be used for drawing text on a sub-heading.
        /// </summary>
        public static Color SubHeadingTextColor;

        /// <summary>
        /// The color that should be used to draw the background of the command area
        /// of a wizard. The command area is the area where the Back, Next, and Cancel
        /// buttons are typically displayed, and is along the bottom of the dialog box.
        /// </summary>
        public static Color CommandAreaFillColor;

        /// <summary>
        /// The color that should be used for drawing text in the command area of a wizard.
        /// </summary>
        public static Color CommandAreaTextColor;

        /// <summary>
        /// The background color that should be used by <see cref="ThemeButton"/> controls.
        /// </summary>
        public static Color ButtonBackColor;

        /// <summary>
        /// The text color that should be used by <see cref="ThemeButton"/> controls.
        /// </summary>
        public static Color ButtonForeColor;

        /// <summary>
        /// Runs once, before the first use of any field. Controls copy these values in their
        /// constructors, so later changes affect only controls created afterwards.
        /// </summary>
        static Theme()
        {
            float fDefaultFontSizeInPoints = 9.0f;

            // The system dialog font family at a fixed 9 points; the size does not follow the
            // system setting.
            DefaultFont = new Font(SystemFonts.DialogFont.FontFamily, fDefaultFontSizeInPoints);

            // FormFont, BodyTextFont, LabelFont and ControlFont are all the same Font instance, so
            // disposing one disposes them all.
            FormFont       = DefaultFont;
            FormFillColor  = Color.White;
            FormTextColor  = Color.FromArgb(85, 87, 89);

            BodyTextFont  = DefaultFont;
            BodyTextColor = Color.FromArgb(121, 124, 128);

            // Labels look exactly like body text.
            LabelFont  = BodyTextFont;
            LabelColor = BodyTextColor;

            ControlFont      = DefaultFont;
            ControlForeColor = FormTextColor;

            // Derived from the base size: 9 + 4 gives a 13 pt bold heading, and 9 + 2 gives an 11
            // pt bold sub-heading.
            HeadingTextFont  = new Font(DefaultFont.FontFamily, fDefaultFontSizeInPoints + 4, FontStyle.Bold);
            HeadingTextColor = Color.FromArgb(47, 102, 158);

            SubHeadingTextFont  = new Font(DefaultFont.FontFamily, fDefaultFontSizeInPoints + 2, FontStyle.Bold);
            SubHeadingTextColor = FormTextColor;

            // Also used as the editable background and border of ThemeTextBox.
            CommandAreaFillColor = Color.FromArgb(240, 242, 245);
            CommandAreaTextColor = FormTextColor;

            // Buttons share the heading colour.
            ButtonBackColor = Color.FromArgb(47, 102, 158);
            ButtonForeColor = Color.White;
        }
    }
}
