/*
 * Looks up localized text by key from a resource set embedded in this assembly and shows it in
 * message boxes. One ResourceManager, built once in the static constructor, serves Get, TryGet and
 * Format. The three Show methods use Format when extra arguments are passed and Get otherwise,
 * then display the text with OK or OK/Cancel buttons.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;


namespace Galvira.EBICS {
	//--------------------
	//   class: Txt
	//--------------------

	internal sealed class Txt {
	
		// [fields]
		private static ResourceManager g_aTextResource;
		
		


		//===============================
		//   static constructor: Txt()
		//===============================
		
		static Txt() {
		
			// *** Text Resource ***
			TypeInfo aTypeInfo		= typeof(Txt).GetTypeInfo();
			Assembly aCurrentAssembly = aTypeInfo.Assembly;
			// The base name must match an embedded resource in this assembly, or GetString throws
			// MissingManifestResourceException on the first lookup.
			g_aTextResource			= new ResourceManager("Galvira.EBICS.Win32.Text",  aCurrentAssembly);
	
		
		} // static constructor





		//=======================
		//   method: Get()
		//=======================
		
		public static string Get(string sResName) {
			
			// Null or empty keys return null before GetString, which throws on a null name.
			if(sResName == null || sResName == string.Empty) {
				return null;
			}
		
			string sResValue		= g_aTextResource.GetString(sResName);
			// A missing key falls back to the key itself, so "ErrNoFile" with no entry displays
			// "ErrNoFile".
			if(sResValue == null) {
				// resource not found
				return sResName;
			}

			return sResValue;
	
		} // Get()
		
		
		public static string TryGet(string sResName) {
			
			if(sResName == null || sResName == string.Empty) {
				return null;
			}
		
			string sResValue		= g_aTextResource.GetString(sResName);
			// Unlike Get, a missing key gives null, so callers can tell absence from a value.
			return sResValue;
			
		} // TryGet()
		
		
		public static string Format(string sResName, params object[] vaParams) {
			// An empty key makes Get return null, and string.Format then throws
			// ArgumentNullException.
			return string.Format(CultureInfo.CurrentCulture, Get(sResName), vaParams);
		}
		
		
		
		//=========================
		//   method: ShowError()
		//=========================
		
		public static void ShowError(string sResName, params object[] vaParams) {
			string sText = null;
			// Without arguments, Get is used so that braces in the text are not parsed as format
			// items.
			if(vaParams.Length != 0) {
				sText = Format(sResName, vaParams);
			}
			else {
				sText = Get(sResName);
			}
			
			MessageBox.Show(sText, null, MessageBoxButtons.OK, MessageBoxIcon.Warning,  MessageBoxDefaultButton.Button1);
		} // ShowError()
		
		
		

		//=========================
		//   method: ShowInfo()
		//=========================
		
		public static void ShowInfo(string sResName, params object[] vaParams) {

			string sText = null;
			if(vaParams.Length != 0) {
				sText = Format(sResName, vaParams);
			}
			else {
				sText = Get(sResName);
			}
			
			MessageBox.Show(sText, null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		} // ShowInfo()
		
		
		
		
		//=========================
		//   method: ShowWarning()
		//=========================
		
		
		public static bool ShowWarning(string sResName, params object[] vaParams) {

			string sText = null;
			if(vaParams.Length != 0) {
				sText = Format(sResName, vaParams);
			}
			else {
				sText = Get(sResName);
			}

			// Cancel is the default button, so pressing Enter does not confirm; only OK returns
			// true.
			DialogResult eDialogResult = MessageBox.Show(sText, null, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			if(eDialogResult == DialogResult.OK) {
				return true;
			}

		
			return false;
		} // ShowWarning()
		
	
	
	
	} // class Txt

		
	
} // NS: Galvira.EBICS
