/*
 * Downloads a macOS installer package, runs it and relaunches the application, while a button-less
 * alert sheet keeps the user informed. DoUpdate shows the sheet, creates a fresh temporary folder
 * and starts a worker thread for the download. The outcome is sent back to the captured
 * synchronization context, where the package is installed, the sheet dismissed, the files removed
 * and the app restarted. The temporary paths and the sheet live in static fields shared by these
 * steps, so only one update should be in progress at a time.
 */
using System;
using System.IO;
using System.Threading;
using AppKit;
using Foundation;
using Galvira.Interweb;

namespace Galvira.AppBase
    {
    public static class MacUpdate
        {
        private const string PACKAGEDIRPREFIX = "B4XUpdate";

        private const string PACKAGEFILENAME = "MacBanking.pkg";

        /// <summary>
        /// Set by DoUpdate and read later by DownloadPackage, InstallPackage and CleanUp.
        /// </summary>
        private static string PATHDIR;

        private static string PATHPACKAGE;

        private static string OPEN = "/usr/bin/open";

        /// <summary>
        /// The busy sheet is kept here so that the completion step and InstallPackage can change
        /// its text and dismiss it.
        /// </summary>
        private static NSAlert g_aBusyWindow;
        
        
        public static void DoUpdate(NSWindow aWindow, string sUpdateLocation)
            {
            g_aBusyWindow = new NSAlert();

            // Both branches copy the parent window's appearance. From macOS 14 on, the shadow is
            // also invalidated so it is redrawn to match.
            if (MacInfo.IsVersion(14, 0, 0))
                {
                ((NSWindow)g_aBusyWindow.Window).Appearance = aWindow.Appearance;
                ((NSWindow)g_aBusyWindow.Window).InvalidateShadow();
                }
            else
                {
                ((NSWindow)g_aBusyWindow.Window).Appearance = aWindow.Appearance;
                }
            
            
            g_aBusyWindow.MessageText = Txt.Get("MacUpdate_DownloadingPackage");
            // NSAlert supplies a default button when none was added. Adding one and hiding it
            // gives a sheet the user cannot dismiss.
            g_aBusyWindow.AddButton("nobutton");
            g_aBusyWindow.Buttons[0].Hidden = true;
            g_aBusyWindow.InformativeText = string.Empty;
            g_aBusyWindow.AlertStyle = NSAlertStyle.Warning;
            g_aBusyWindow.BeginSheet(aWindow);
            
            try
                {
                // CreateTempSubdirectory makes a new uniquely named folder starting with the
                // prefix, so separate runs do not collide.
                var aPackageDir = Directory.CreateTempSubdirectory(PACKAGEDIRPREFIX);
                PATHDIR = aPackageDir.FullName;
                PATHPACKAGE = Path.Combine(PATHDIR, PACKAGEFILENAME);
                
                var aContext = SynchronizationContext.Current;
                Action<bool> OnCompletion = fSuccess =>
                    {
                    // On a failed download, the sheet is closed before the error alert runs, so
                    // the two do not overlap.
                    if (!fSuccess)
                        {
                        NSApplication.SharedApplication.EndSheet((NSWindow)g_aBusyWindow.Window);
                        _ShowError(string.Empty, Txt.Get("MacUpdate_FailedDownload"), aWindow);
                        return;
                        }
                    // The order matters. InstallPackage blocks until the installer exits, so the
                    // sheet is closed and the package deleted only after installation, and the
                    // restart comes last because it terminates this process.
                    InstallPackage();
                    NSApplication.SharedApplication.EndSheet((NSWindow)g_aBusyWindow.Window);
                    CleanUp();
                    RestartApp();
                    };
                var aThread = new Thread(() =>
                    {
                    // The download runs on this thread to keep the UI responsive. Send then runs
                    // the completion on the UI context and blocks this thread until that finishes.
                    bool fSuccess = DownloadPackage(sUpdateLocation);
                    // Now we post the completion event to the captured SynchronizationContext
                    aContext.Send(l =>
                        {
                        OnCompletion?.Invoke(fSuccess);
                        }, null);
                    });
                aThread.Start();
                }
            catch (Exception x)
                {
                // Exceptions thrown while setting up the update are shown with their full text.
                _ShowError(Txt.Get("MacUpdate_Error"), x.ToString(), aWindow);
                }
            }
        
        
        private static void _ShowError(string sTitle, string sMessage, NSWindow aParentWindow)
            {
            var aAlert = new NSAlert();
            aAlert.AddButton(Txt.Get("OK"));
            aAlert.MessageText = sTitle;
            aAlert.InformativeText = sMessage;
            aAlert.AlertStyle = NSAlertStyle.Critical;
            
            if (MacInfo.IsVersion(14, 0, 0))
                {
                ((NSWindow)aAlert.Window).Appearance = aParentWindow.Appearance;
                ((NSWindow)aAlert.Window).InvalidateShadow();
                }
            else
                {
                ((NSWindow)aAlert.Window).Appearance = aParentWindow.Appearance;
                }
            
            
            // RunModal blocks until the user presses OK.
            aAlert.RunModal();
            }
        
        
        /// <summary>
        /// Success needs all three conditions: status 200, a non-null body and the package file
        /// present afterwards. Exceptions are logged and reported as false.
        /// </summary>
        private static bool DownloadPackage(string sPath)
            {
            try
                {
                var aHttpRequest = new HttpRequest(sPath, "GET", null);
                var aHttpClient = new HttpClient();
                aHttpClient.HttpSendRequest(aHttpRequest, false);
                if (aHttpRequest.HttpStatus != 200)
                    {
                    return false;
                    }
                var asData = aHttpRequest.ResponseData;
                if (asData == null)
                    {
                    return false;
                    }
                System.IO.File.WriteAllBytes(PATHPACKAGE, asData);
                }
            catch (Exception x)
                {
                App.Singleton.Logging.Exception(x, nameof(DownloadPackage));
                return false;
                }
            if (!System.IO.File.Exists(PATHPACKAGE))
                {
                return false;
                }
            return true;
            }

        
        private static void InstallPackage()
            {
            g_aBusyWindow.MessageText = Txt.Get("MacUpdate_Installing");
            g_aBusyWindow.InformativeText = string.Empty;
            // -W makes open wait until the Installer app quits, -n forces a new Installer
            // instance, and -b selects it by bundle identifier. WaitUntilExit therefore holds the
            // calling thread for the whole installation.
            string[] asArgs =
                {
                "-W",
                "-n",
                "-b",
                "com.apple.installer",
                PATHPACKAGE
                };
            NSTask.LaunchFromUrl(NSUrl.FromFilename(OPEN), asArgs, out NSError _, null).WaitUntilExit();
            }
        
        
        /// <summary>
        /// Directory.Delete is not recursive, so the folder is removed only when the package was
        /// the last file in it. Failures are ignored.
        /// </summary>
        private static void CleanUp()
            {
            try
                {
                if (System.IO.File.Exists(PATHPACKAGE))
                    {
                    System.IO.File.Delete(PATHPACKAGE);
                    }
                if (Directory.Exists(PATHDIR))
                    {
                    Directory.Delete(PATHDIR);
                    }
                }
            catch (Exception)
                {
                }
            }
        
        
        /// <summary>
        /// A new instance is launched through open -n before this one quits.
        /// </summary>
        public static void RestartApp()
            {
            NSTask.LaunchFromUrl(NSUrl.FromFilename("/usr/bin/open"), 
                new[] { "-n", "-b", NSBundle.MainBundle.BundleIdentifier }, out NSError err, null).WaitUntilExit();

            NSRunningApplication aNsApp = null;
            var aNsAppList = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
            // The loop keeps the instance with the latest launch time. If the current pick started
            // earlier than the next entry, the next entry replaces it. With launch times t1 < t2,
            // the instance from t2, the one just opened, gets activated.
            foreach (var aApp in aNsAppList)
                {
                if (aNsApp == null)
                    {
                    aNsApp = aApp;
                    }
                else if ((aNsApp.LaunchDate != null) && ((long)aNsApp.LaunchDate.Compare(aApp.LaunchDate) == -1)) // -1 indicates earlier date
                    {
                    aNsApp = aApp;
                    }
                }
            aNsApp?.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);

            // Terminating last hands control to the newly activated instance.
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
            }
        }
    }
