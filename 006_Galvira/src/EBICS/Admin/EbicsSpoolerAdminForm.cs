using System.Windows.Forms;
using Galvira.Win32;

namespace Galvira.EBICS.Admin
{
	// Implements the EBICS Spooler Administration application.
	public class EbicsSpoolerAdminForm : ThemeForm
	{
		// Constructs the form.
		public EbicsSpoolerAdminForm():
			base(new EbicsSpoolerAdminPanel())
		{
			Text = Txt.Get("EbicsSpoolerAdminForm_Caption");
			Icon = Resources.LoadIcon(this, "EbicsAdmin.ico");
		}
	}
}
