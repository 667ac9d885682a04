/*
 * Keeps one registry of every cloud factory, built once in the static constructor, and looks
 * factories up by their Name. CreateService and CreatePanel pass a name through that lookup and
 * return null for unknown names. GetCloudStatusText turns a service's state into display text.
 */
using System.Collections.Generic;
using Galvira.Forms;

namespace Galvira.Cloud
{
	public static class CloudFactory
	{
		public const string SERVICENAME_NONE = "NONE";
		private static ICloudFactory[] g_vCloudFactories;
		
		static CloudFactory()
		{
			g_vCloudFactories =
				new ICloudFactory[]
				{
					new CloudDropboxFactory(),
					new CloudGoogleDriveFactory(),
					new CloudWebDAVFactory(),
					new CloudOneDriveFactory(),
					new CloudAppleFactory(),
				};
		}

		/// <summary>
		/// Only FindAllFilesFailed shows the service's own ErrorText; any state without a case gets
		/// the generic failure text.
		/// </summary>
		public static string GetCloudStatusText( ICloudService aCloud )
		{
			if( aCloud == null )
				return Txt.Get( "CloudFactory_NoCloudConnection" );
			
			// Status
			string sStatusText = aCloud.Name + ": ";
			switch( aCloud.State )
			{
				case CloudState.Authorized:
					sStatusText += Txt.Get( "CloudFactory_CloudStateAuthorized" );
					break;
				case CloudState.Authorizing:
					sStatusText += Txt.Get( "CloudFactory_CloudStateAuthorizing" );
					break;
				case CloudState.FindingAllFiles:
					sStatusText += Txt.Get( "CloudFactory_CloudStateFindingAllFiles" );
					break;
				case CloudState.PushingFile:
					sStatusText += Txt.Get( "CloudFactory_CloudStatePushingFile" );
					break;
				case CloudState.PullingFile:
					sStatusText += Txt.Get( "CloudFactory_CloudStatePullingFile" );
					break;
				case CloudState.DeletingFile:
					sStatusText += Txt.Get( "CloudFactory_CloudStateDeletingFile" );
					break;
				case CloudState.FindAllFilesFailed:
					sStatusText += ( aCloud.ErrorText ?? Txt.Get( "CloudFactory_CloudStateFailed" ) );
					break;
				case CloudState.Null:
					sStatusText += Txt.Get( "CloudFactory_CloudStateNull" );
					break;
				default:
					sStatusText += Txt.Get( "CloudFactory_CloudStateFailed" );
					break;
			}
			return sStatusText;
		}

		/// <summary>
		/// Keeps the registry's order and lists only the factories that report IsSupported.
		/// </summary>
		public static string[] GetSupportedCloudServiceNames()
		{
			List< string > aCloudStorageNames = new List< string >();
			foreach( ICloudFactory aCloudFactory in g_vCloudFactories )
			{
				if( aCloudFactory.IsSupported )
					aCloudStorageNames.Add( aCloudFactory.Name );
			}
			return aCloudStorageNames.ToArray();
		}

		/// <summary>
		/// Uses an exact, case-sensitive match, returns the first factory with that name, and
		/// returns null when none matches.
		/// </summary>
		public static ICloudFactory FindFactory( string sCloudServiceName )
		{
			foreach( ICloudFactory aCloudFactory in g_vCloudFactories )
			{
				if( aCloudFactory.Name == sCloudServiceName )
					return aCloudFactory;
			}
			return null;
		}

		public static ICloudService CreateService( string sCloudServiceName )
		{
			ICloudService aCloudService = null;
			ICloudFactory aCloudFactory = FindFactory( sCloudServiceName );
			if( aCloudFactory != null )
			{
				aCloudService = aCloudFactory.CreateService();
			}
			return aCloudService;
		}

		public static FormPanel CreatePanel( string sCloudServiceName, ICloudPanelCallback aCallback )
		{
			FormPanel aCloudPanel = null;
			ICloudFactory aCloudFactory = FindFactory( sCloudServiceName );
			if( aCloudFactory != null )
			{
				aCloudPanel = aCloudFactory.CreatePanel( aCallback );
			}
			return aCloudPanel;
		}
	}
}
