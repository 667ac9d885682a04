/*
 * Holds shared layout constants for the drop-down glyph and loads two icons once from the
 * assembly's embedded resources. The icons are exposed through read-only static properties.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    internal class TelvolixIcons {
        // constants
        internal const int DROPDOWNICONWIDTH = 7;
        internal const int DROPDOWNICONLEFTMARGIN = 3;
        internal const int DROPDOWNICONRIGHTMARGIN = 3;
        /// <summary>
        /// Margin plus glyph plus margin: 3 + 7 + 3 = 13 in all. Callers pass this through
        /// TelvolixDC.ScaleX.
        /// </summary>
        internal const int DROPDOWNICONTOTALWIDTH =
            DROPDOWNICONLEFTMARGIN + DROPDOWNICONWIDTH + DROPDOWNICONRIGHTMARGIN;

        // fields
        static private System.Drawing.Icon g_aDropDownIcon = null;
        static private System.Drawing.Icon g_aHelpIcon = null;

        static TelvolixIcons() {
            // Load icons from embedded resources
            System.Reflection.Assembly aAssembly =
                System.Reflection.Assembly.GetExecutingAssembly();
            // Runs once, on the first use of the class. Each resource name must match its embedded
            // manifest name exactly.
            g_aDropDownIcon = new Icon(
                aAssembly.GetManifestResourceStream("DropDown.ico"));
            g_aHelpIcon = new Icon(
                aAssembly.GetManifestResourceStream("Help.ico"));
        }

        internal static Icon DropDownIcon { get { return g_aDropDownIcon; } }
        internal static Icon HelpIcon { get { return g_aHelpIcon; } }
    }
}
