/*
 * Holds a fixed list of four cloud factories and looks them up by display name. Callers use it to
 * list available services, to create a service or its setup panel from a stored name, and to turn
 * a service's state into a status line. Lookups of unknown names return null rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.Cloud
{
    //-------------------------------------------------------------------------
    public static class CloudFactory
    {
        public const string SERVICENAME_NONE = "NONE";

        private static ICloudFactory[] g_vCloudFactories;

        static CloudFactory()
        {
            // The array order is the order GetSupportedCloudServiceNames reports, and FindFactory
            // returns the first match, so an earlier factory wins if two share a name.
            g_vCloudFactories = new ICloudFactory[]
            {
                new CloudDropboxFactory(),
                new CloudGoogleDriveFactory(),
                new CloudWebDAVFactory(),
                new CloudOneDriveFactory()
            };
        }

        public static string GetCloudStatusText(ICloudService aCloud)
        {
            if (aCloud == null)
                return Txt.Get("CloudFactory_NoCloudConnection");
            // With a service, the text is its name and a colon followed by the state text, for
            // example "Dropbox: " plus the authorized text.
            string sText = aCloud.Name + ": ";
            switch (aCloud.State)
            {
                case CloudState.Authorized:
                    sText += Txt.Get("CloudFactory_CloudStateAuthorized");
                    break;
                case CloudState.Authorizing:
                    sText += Txt.Get("CloudFactory_CloudStateAuthorizing");
                    break;
                case CloudState.FindingAllFiles:
                    sText += Txt.Get("CloudFactory_CloudStateFindingAllFiles");
                    break;
                case CloudState.PushingFile:
                    sText += Txt.Get("CloudFactory_CloudStatePushingFile");
                    break;
                case CloudState.PullingFile:
                    sText += Txt.Get("CloudFactory_CloudStatePullingFile");
                    break;
                case CloudState.DeletingFile:
                    sText += Txt.Get("CloudFactory_CloudStateDeletingFile");
                    break;
                case CloudState.FindAllFilesFailed:
                    // Only a listing failure shows the service's own ErrorText, so a Dropbox
                    // listing that failed with a timeout message reads "Dropbox: " plus that
                    // message; without ErrorText the generic failed text is used.
                    sText += (aCloud.ErrorText ?? Txt.Get("CloudFactory_CloudStateFailed"));
                    break;
                case CloudState.Null:
                    sText += Txt.Get("CloudFactory_CloudStateNull");
                    break;
                default:
                    // Every state not named above falls back to the generic failed text.
                    sText += Txt.Get("CloudFactory_CloudStateFailed");
                    break;
            }
            return sText;
        }
        
        public static string[] GetSupportedCloudServiceNames()
        {
            var vSupportedCloudFactoryNames = new List<string>();
            foreach (var aCloudFactory in g_vCloudFactories)
            {
                // IsSupported is queried on every call rather than cached here.
                if (aCloudFactory.IsSupported)
                    vSupportedCloudFactoryNames.Add(aCloudFactory.Name);
            }
            return vSupportedCloudFactoryNames.ToArray();
        }

        public static ICloudFactory FindFactory(string sCloudServiceName)
        {
            foreach (ICloudFactory aCloudFactory in g_vCloudFactories)
            {
                // The comparison is exact and case-sensitive.
                if (aCloudFactory.Name == sCloudServiceName)
                    return aCloudFactory;
            }
            return null;
        }

        public static ICloudService CreateService(string sCloudServiceName)
        {
            ICloudService oService = null;
            ICloudFactory oFactory = FindFactory(sCloudServiceName);
            if (oFactory != null)
                oService = oFactory.CreateService();
            return oService;
        }

        public static FormPanel CreatePanel(string sCloudServiceName, ICloudPanelCallback aCallback)
        {
            FormPanel oPanel = null;
            ICloudFactory oFactory = FindFactory(sCloudServiceName);
            if (oFactory != null)
                oPanel = oFactory.CreatePanel(aCallback);
            return oPanel;
        }
    }
}
