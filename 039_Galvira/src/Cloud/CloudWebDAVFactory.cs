/*
 * Registers WebDAV with the cloud framework: it reports the service name, always claims support,
 * and creates the configuration panel and the service, which it always constructs with the same
 * fixed settings password.
 */
using Galvira.Forms;

namespace Galvira.Cloud
{

//---------------------------------------------------------------------------

class CloudWebDAVFactory : ICloudFactory
    {
    public string Name { get { return CloudWebDAV.SERVICENAME; } }

    public bool IsSupported { get { return true; } }

    public ICloudService CreateService()
    {
        return new CloudWebDAV("***CloudFactory***");
    }

    public FormPanel CreatePanel(ICloudPanelCallback aCallback)
    {
        return new CloudWebDAVPanel(aCallback);
    }
    }

//---------------------------------------------------------------------------

}
