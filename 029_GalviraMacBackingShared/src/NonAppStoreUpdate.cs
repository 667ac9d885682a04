/*
 * Downloads an installer package from a given location, runs it with the macOS Installer, then
 * launches a fresh instance of the app and quits the running one. DoUpdate shows a sheet with no
 * visible button while a background thread fetches the package. The result is passed back through
 * the SynchronizationContext captured on the calling thread. On success the completion handler
 * installs the package, closes the sheet, deletes the temporary files and restarts, in that order.
 * The sheet in g_aBusyWindow is shared state: InstallPackage rewrites its text while it is still
 * showing.
 */
using System;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Interweb;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
    public static class NonAppStoreUpdate
    {
        /// <summary>
        /// Busy sheet shared by DoUpdate, its completion handler and InstallPackage; each DoUpdate
        /// call replaces it.
        /// </summary>
        static NSAlert? g_aBusyWindow;

        public static void DoUpdate(NSWindow aWindow, string sUpdateLocation)
        {
            g_aBusyWindow = new NSAlert();

            // Mojave and later set the window's Appearance to match the app theme either way;
            // older systems switch only to the dark appearance, and only when the theme is not
            // light.
            if (MacVersion.IsMojaveOrHigher())
            {
                g_aBusyWindow.Window.Appearance = AppTheme.Singleton.IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
                g_aBusyWindow.Window.InvalidateShadow();
            }
            else if (!AppTheme.Singleton.IsLightTheme)
            {
                g_aBusyWindow.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));
            }

            g_aBusyWindow.MessageText = Txt.Get("NonAppStoreUpdate_DownloadingPackage");
            // The alert gets one button, which is then hidden, so the sheet offers nothing to
            // dismiss it with; it closes only through EndSheet in the completion handler.
            g_aBusyWindow.AddButton("nobutton");
            g_aBusyWindow.Buttons[0].Hidden = true;
            g_aBusyWindow.InformativeText = String.Empty;
            g_aBusyWindow.AlertStyle = NSAlertStyle.Warning;
            g_aBusyWindow.BeginSheet(aWindow);

            try
            {
                // delete existing file and create temporary install folder if needed
                if (System.IO.File.Exists(PATHPACKAGE))
                {
                    System.IO.File.Delete(PATHPACKAGE);
                }
                if (!System.IO.Directory.Exists(PATHDIR))
                {
                    System.IO.Directory.CreateDirectory(PATHDIR);
                }

                // Captured here on the calling thread so the download thread can hand its result
                // back to it.
                System.Threading.SynchronizationContext aContext = System.Threading.SynchronizationContext.Current;


                // Runs on the captured context. On failure the sheet is ended before the error box
                // shows. On success the install blocks until the installer exits, and only then is
                // the sheet ended, the package deleted and the app restarted.
                Action<Boolean> OnCompletion = delegate (Boolean fSuccess)
                {
                    if (!fSuccess)
                    {
                        NSApplication.SharedApplication.EndSheet(g_aBusyWindow.Window);
                        MsgBox.ShowError(Txt.Get("NonAppStoreUpdate_FailedDownload"));
                        return;
                    }

                    InstallPackage();
                    NSApplication.SharedApplication.EndSheet(g_aBusyWindow.Window);

                    CleanUp();
                    RestartApp();
                };

                System.Threading.Thread t = new System.Threading.Thread(delegate ()
                {
                    Boolean fSuccess = DownloadPackage(sUpdateLocation);
                    // Send blocks the download thread until the completion handler has finished on
                    // the captured context.
                    aContext.Send(delegate
                    {
                        OnCompletion?.Invoke(fSuccess);
                    }, null);
                });
                t.Start();
            }
            catch (Exception ex)
            {
                // Catches failures while preparing the folder or starting the thread; the
                // completion handler runs later, outside this try.
                MsgBox.ShowError(Txt.Get("NonAppStoreUpdate_Error"), ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the request answers HTTP 200 with a non-null body and that body
        /// ends up on disk at PATHPACKAGE; any exception is logged and gives false.
        /// </summary>
        static Boolean DownloadPackage(string sPath)
        {
            try
            {
                // download package
                Galvira.Interweb.HttpRequest aReq = new HttpRequest(sPath);
                HttpClient aClient = new HttpClient();
                aClient.HttpSendRequest(aReq);
                if (aReq.HttpStatus != 200)
                    return false;
                byte[]? vPackage = aReq.ResponseData;
                if (vPackage == null)
                    return false;

                System.IO.File.WriteAllBytes(PATHPACKAGE, vPackage);
            }
            catch (Exception ex)
            {
                App.Singleton.Logging.Exception(ex, nameof(DownloadPackage));
                return false;
            }

            if (!System.IO.File.Exists(PATHPACKAGE))
                return false;

            return true;
        }

        /// <summary>
        /// Evaluated once when the class is initialised, so every update in this process uses the
        /// same randomly named temp folder; the trailing slash lets PATHPACKAGE append the file
        /// name directly.
        /// </summary>
        static string PATHDIR = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "B4XUpdate-" + System.IO.Path.GetRandomFileName()) + "/";
        static string PATHPACKAGE = PATHDIR + "MacBanking.pkg";

        static String OPEN = "/usr/bin/open";

        static void InstallPackage()
        {
            // Rewrites the text of the sheet, which is still showing.
            g_aBusyWindow.MessageText = Txt.Get("NonAppStoreUpdate_Installing");
            g_aBusyWindow.InformativeText = String.Empty;

            // install
            string[] args = new String[]
            {
                "-W",
                "-n",
                "-b", "com.apple.installer",
                PATHPACKAGE
            };

            // open -W waits until the opened application quits, -n starts a new Installer
            // instance, and -b selects it by bundle identifier; WaitUntilExit then holds the
            // calling thread until the install is done.
            NSTask.LaunchFromPath(OPEN, args).WaitUntilExit();
        }

        static void CleanUp()
        {
            // delete package
            try
            {
                // Exceptions here are swallowed, so the restart still follows. Directory.Delete
                // without recursion removes only an empty folder, which this one is once the
                // package has gone.
                if (System.IO.File.Exists(PATHPACKAGE))
                {
                    System.IO.File.Delete(PATHPACKAGE);
                }

                if (System.IO.Directory.Exists(PATHDIR))
                {
                    System.IO.Directory.Delete(PATHDIR);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static void RestartApp()
        {
            // open -n starts another instance of this app by its bundle identifier even though
            // this one is still running.
            NSTask aTaskOpen = NSTask.LaunchFromPath("/usr/bin/open", new string[] { "-n", "-b", NSBundle.MainBundle.BundleIdentifier });
            aTaskOpen.WaitUntilExit();

            NSRunningApplication nsApp = null;

            NSRunningApplication[] aApps = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
            // Keeps the running instance with the latest launch date: Ascending means the kept one
            // started earlier, so the later one replaces it. With the old and the new instance
            // both running, the new one is activated before this process terminates.
            foreach (NSRunningApplication aApp in aApps)
            {
                if (nsApp == null)
                {
                    nsApp = aApp;
                }
                else
                {
                    if (nsApp.LaunchDate.Compare(aApp.LaunchDate) == NSComparisonResult.Ascending)
                    {
                        nsApp = aApp;
                    }
                }
            }
            if (nsApp != null)
            {
                nsApp.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
            }

            //Now quit current App
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }
    }
}
