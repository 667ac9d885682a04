/*
 * Decides how an update link is handled on macOS. A link whose path ends exactly in ".pkg" goes to
 * MacUpdate for download and install. Any other nonblank link is opened by the workspace, and
 * blank input is ignored.
 */
using System.IO;
using AppKit;
using Foundation;

namespace Galvira.AppBase
    {
    public class AppUpdateImpl : AppUpdate
        {
        public AppUpdateImpl(App aApp)
            : base(aApp)
            {
            }
        
        
        public void Update(NSWindow aParentWindow, string sUrl)
            {
            if (string.IsNullOrWhiteSpace(sUrl))
                {
                return;
                }

            // The comparison is case-sensitive, so a link ending in ".PKG" is opened by the
            // workspace instead of being installed.
            if (Path.GetExtension(sUrl) == ".pkg")
                {
                MacUpdate.DoUpdate(aParentWindow, sUrl);
                return;
                }
            
            var aUrl = new NSUrl(sUrl);
            NSWorkspace.SharedWorkspace.OpenUrl(aUrl);
            }
        }
    }
