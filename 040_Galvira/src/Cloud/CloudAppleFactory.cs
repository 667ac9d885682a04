/*
 * Supplies the iCloud cloud service. IsSupported is true only when the app manifest does not set
 * the no-iCloud flag and the app runs sandboxed. Each CreateService call builds a new CloudApple,
 * and CreatePanel offers no settings panel.
 */
using Galvira.AppBase;
using Galvira.Forms;


// ==========================================================================
//	Interface
// ==========================================================================
namespace Galvira.Cloud
{
	// ==========================================================================
	//	Implementation
	// ==========================================================================
	internal class CloudAppleFactory : ICloudFactory
	{
		/// <summary>
		/// Manifest key read as a boolean; when true, IsSupported reports false whatever the
		/// sandbox state.
		/// </summary>
		private const string MANIFEST_NOICLOUD = "WalletManager_NoICloud";


		// --------------------------------------------------------------------------
		//	Interface
		// --------------------------------------------------------------------------
		public string Name
		{
			get { return "iCloud"; }
		}

		// --------------------------------------------------------------------------
		public bool IsSupported
		{
			// iCloud is not supported for direct distribution for security reasons
			get { return !App.Singleton.Manifest.GetBoolValue(MANIFEST_NOICLOUD) && App.Singleton.AppSandboxed; }
		}

		// --------------------------------------------------------------------------
		public ICloudService CreateService()
		{
			// No instance is cached, so every caller gets its own service object.
			CloudApple aCloud = new CloudApple();
			return aCloud;
		}

		// --------------------------------------------------------------------------
		public FormPanel CreatePanel(ICloudPanelCallback aCallback)
		{
			// The callback is ignored and null is returned, so there is no configuration panel for
			// this service.
			FormPanel aPanel = null;
			return aPanel;
		}
	}
}
