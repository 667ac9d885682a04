/*
 * Hands an AppEmail to the macOS compose-email sharing service, passing the body text and any
 * attachments as sharing items.
 */
using System.IO;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Galvira.AppBase.Apple
    {
    public static class MacHelper
        {
        public static bool SendEmail(AppEmail aMail)
            {
            if (aMail == null)
                {
                return false;
                }
            var aSharing = NSSharingService.GetSharingService(NSSharingServiceName.ComposeEmail);
            aSharing.Recipients = new[] { new NSString(aMail.ReceipientEmail) };
            aSharing.Subject = aMail.Subject ?? string.Empty;
            var aBodyText = new List<NSObject>();
            aBodyText.Add(new NSString(aMail.BodyText));
            
            if (aMail.HasAttachments)
                {
                foreach (var aAtt in aMail.Attachments)
                    {
                    var data = NSData.FromArray(aAtt.FileContent);
                    // Each attachment is saved under its own file name in the temporary folder,
                    // replacing any file already there. Its file link is then added after the body
                    // text, so the composer attaches it.
                    var url = NSUrl.FromFilename(Path.Combine(Path.GetTempPath(), aAtt.FileName));
                    data.Save(url, true);
                    aBodyText.Add(url);
                    }
                }
            aSharing.PerformWithItems(aBodyText.ToArray());
            
            // True means the items were handed to the sharing service, not that a mail was sent.
            return true;
            }
        }
    }
