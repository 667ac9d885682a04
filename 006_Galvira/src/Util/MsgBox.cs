using System.Windows.Forms;


namespace Galvira.Util
{
	/// <summary>
	/// This class contains helper methods to show a message box with a standardized 
	/// caption and button layout.
	/// </summary>
	internal sealed class MsgBox
	{
		/// <summary>
		/// Shows a message box with the specified message text and OK button.
		/// </summary>
		/// <param name="sMessage">Message to display in the message box.</param>
		public static void ShowError(string sMessage)
		{
			// Every box shares the caption held by Txt.Caption, so changing that property retitles
			// all later boxes.
			MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}


		/// <summary>
		/// Shows a message box with the specified message text.
		/// </summary>
		/// <param name="sMessage">Message to display in the message box.</param>
		public static void ShowInfo(string sMessage)
		{
			MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.OK,
				MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}


		/// <summary>
		/// Shows a message box with the specified warning message text, OK and Cancel buttons.
		/// </summary>
		/// <param name="sMessage">A warning message to display in the message box.</param>
		public static bool ShowWarning(string sMessage)
		{
			// The default button is Cancel, so pressing Enter declines the warning; only an
			// explicit OK returns true.
			return (MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.OKCancel,
				MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.OK);
		}


		/// <summary>
		/// Shows a message box with the specified error or warning text, Retry and Cancel buttons.
		/// </summary>
		/// <param name="sMessage">An error or warning message to display in the message box.</param>
		public static bool ShowRetryCancel(string sMessage)
		{
			// Cancel is the default button; closing the box or pressing Enter returns false, so
			// callers stop retrying.
			return (MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.RetryCancel,
				MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Retry);
		}


		/// <summary>
		/// Shows a message box with the specified question text and with Yes and No buttons.
		/// </summary>
		/// <param name="sMessage">Question text to display in the message box.</param>
		/// <returns>True if Yes is clicked, false otherwise.</returns>
		public static bool ShowQuestion(string sMessage)
		{
			// No is the default button, so a hasty Enter answers the question with false.
			return (MessageBox.Show(sMessage, Txt.Caption, MessageBoxButtons.YesNo,
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes);
		}
	}
}
