using System.Windows.Forms;

namespace Galvira.Util
{
    /// <summary>
    ///   Shows standardized message boxes.
    /// </summary>
    internal sealed class MsgBox
    {
        /// <summary>
        ///   Shows an error message.
        /// </summary>
        public static void ShowError(string sMessage)
        {
            // All boxes share the application caption so the user can tell which program raised
            // them.
            MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        ///   Shows an informational message.
        /// </summary>
        public static void ShowInfo(string sMessage)
        {
            MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        ///   Shows a warning message.
        /// </summary>
        public static bool ShowWarning(string sMessage)
        {
            // OK-Cancel defaults to Cancel, so pressing Enter does not confirm the warning;
            // returns true only for OK.
            DialogResult e = MessageBox.Show(sMessage, Txt.Caption,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button2);
            return (e == DialogResult.OK);
        }

        /// <summary>
        ///   Shows a retry-cancel message.
        /// </summary>
        public static bool ShowRetryCancel(string sMessage)
        {
            // Cancel is the default button; returns true only when the user chose Retry.
            DialogResult e = MessageBox.Show(sMessage, Txt.Caption,
                MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button2);
            return (e == DialogResult.Retry);
        }

        /// <summary>
        ///   Shows a question yes or no message.
        /// </summary>
        public static bool ShowQuestion(string sMessage)
        {
            // No is the default button, so an accidental Enter answers no; returns true only for
            // Yes.
            DialogResult e = MessageBox.Show(sMessage, Txt.Caption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2);
            return (e == DialogResult.Yes);
        }
    }
}
