/*
 * Windows desktop implementation of the App base. At initialization it records the current user's
 * names, widens TLS protocols on systems older than Windows 10, and decides whether the app runs
 * in roaming (portable) mode. That roaming flag then decides where data and documents live, and
 * whether settings go to a file beside the app or to the registry. It also creates the update and
 * clipboard helpers, flushes settings on idle and exit, and offers opening URLs and composing
 * email with attachments through Simple MAPI. InitImpl must run before the path and settings
 * overrides, because they read the flag it sets.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.Threading;
using System.Diagnostics;

using Microsoft.Win32;
using System.Windows.Forms;

using Galvira;
using Galvira.SimpleMAPI;


namespace Galvira.AppBase
{
   public class AppImpl : App
   {
      /// <summary>
      /// Command-line option that turns on roaming mode when the manifest does not.
      /// </summary>
      public const string ARG_PORTABLE = "-Portable";


      //-------------------------------------------------------------------------
      public bool AppRoaming => m_fAppRoaming;
      /// <summary>
      /// Only stored here; nothing in this class reads it.
      /// </summary>
      public bool SuppressTimeout
      {
         get => m_fSuppressTimeout;
         set => m_fSuppressTimeout = value;
      }


      //-------------------------------------------------------------------------
      protected override void InitImpl()
      {
         // Runs first so the user names are set; it also queues a background display-name lookup,
         // so GetUserInfo may be called before that finishes.
         _GetUserInfo();

         // Early versions of .NET 4.6 (Windows 7) don't enable all newer protocols by default.
         if( AppPlatformVersion.WindowsVersion < AppWindowsVersion.Windows10 )
         {
            System.Net.ServicePointManager.SecurityProtocol =
               System.Net.SecurityProtocolType.Tls |
               System.Net.SecurityProtocolType.Tls11 |
               System.Net.SecurityProtocolType.Tls12;
         }

         // Roaming is decided by a cascade: manifest, then the -Portable option, then a removable
         // drive, then a marker file. Each later check runs only while the flag is still false,
         // and nothing clears it once set.
         m_fAppRoaming = Manifest.AppRoaming;

         if( !m_fAppRoaming && Args.GetBoolOption(ARG_PORTABLE) )
         {
            m_fAppRoaming = true;
         }

         if( !m_fAppRoaming )
         {
            // Running on USB?
            try
            {
               var sRoot = Directory.GetDirectoryRoot( AppPath );

               // A root such as "E:\" passes; a UNC root like "\\server\share" has no colon at
               // index 1 and is skipped. Any exception in this probe is swallowed and leaves
               // non-roaming mode.
               if( sRoot.Length >= 2 && sRoot[1] == ':' )  // Ignore network paths.
               {
                  if( new DriveInfo(sRoot).DriveType == DriveType.Removable )
                  {
                     m_fAppRoaming = true;
                  }
               }
            }
            catch
            { }
         }

         if( !m_fAppRoaming )
         {
            try
            {
               // Win32 path normalization drops the trailing dot, so this matches a file named
               // PORTABLE with no extension in the app directory.
               if( File.Exists( Path.Combine( AppPath, "PORTABLE." ) ) )
               {
                  m_fAppRoaming = true;
               }
            }
            catch
            { }
         }

         m_aUpdate = new AppUpdateImpl( this );
         m_aClipboard = new AppClipboardImpl();

         // Both handlers are removed in Application_ApplicationExit, so they fire only until exit.
         Application.ApplicationExit += Application_ApplicationExit;
         Application.Idle += Application_Idle;
      }

      //-------------------------------------------------------------------------
      protected override string GetAppDataPath()
      {
         string sAppDataPath;

         if( m_fAppRoaming )
         {
            // Roaming keeps data in a Data folder under the app directory, so the data moves with
            // the app.
            sAppDataPath = Path.Combine( AppPath, "Data" );
         }
         else
         {
            sAppDataPath = base.GetAppDataPath();
         }

         return sAppDataPath;
      }

      //-------------------------------------------------------------------------
      protected override string GetMyDocumentsPath()
      {
         string sMyDocPath = null;

         if( m_fAppRoaming )
         {
            // The folder is placed at the drive root, not in the app folder: an app in
            // E:\Tools\Galvira gets E:\Documents.
            sMyDocPath = Path.Combine( Directory.GetDirectoryRoot( AppPath ), "Documents" );
         }
         else
         {
            // Fallback chain: the shell special folder, then the registry Shell Folders "Personal"
            // value, then the temp path, and finally an empty string, so the result is never null.
            sMyDocPath = Environment.GetFolderPath( Environment.SpecialFolder.Personal );

            if( String.IsNullOrEmpty(sMyDocPath) )
            {
               try
               {
                  using( RegistryKey k = Registry.CurrentUser.OpenSubKey( "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders" ) )
                  {
                     if( k != null )
                        sMyDocPath = (string)k.GetValue( "Personal" );
                  }
               }
               catch
               { }
            }

            if( String.IsNullOrEmpty(sMyDocPath) )
            {
               try
               {
                  sMyDocPath = Path.GetTempPath();
               }
               catch
               { }
            }

            if( sMyDocPath == null )
               sMyDocPath = String.Empty;
         }

         return sMyDocPath;
      }

      //-------------------------------------------------------------------------
      protected override Guid GetAppInstanceGuid()
      {
         Guid uGuid = Guid.Empty;
         // Reuses the persisted GUID. A missing, unparsable or empty stored value makes a new
         // GUID, which is saved in "D" format (hyphenated hex) for later runs.
         string sGuid = Settings.GetValue( "AppImpl_AppInstanceGuid" );

         if( !String.IsNullOrEmpty(sGuid) )
         {
            // If parsing fails, TryParse sets uGuid to Guid.Empty, which sends it into the
            // regeneration branch below.
            Guid.TryParse( sGuid, out uGuid );
         }

         if( uGuid == Guid.Empty )
         {
            uGuid = Guid.NewGuid();
            sGuid = uGuid.ToString( "D" );
            Settings.SetValue( "AppImpl_AppInstanceGuid", sGuid );
         }

         return uGuid;
      }

      //-------------------------------------------------------------------------
      public override IAppSettings CreateSettings( string sPublisher, string sBaseName, string sFileName )
      {
         IAppSettings aSettings;

         if( m_fAppRoaming )
         {
            // The roaming settings file lives under AppDataPath, which is the Data folder beside
            // the app. Publisher and base name are ignored in this branch.
            sFileName = Path.Combine( AppDataPath, sFileName );

            aSettings = new AppSettingsFile( sFileName, null );
         }
         else
         {
            aSettings = new AppSettingsRegistry( sPublisher, sBaseName );
         }

         return aSettings;
      }

      //-------------------------------------------------------------------------
      public override AppUpdate Update => m_aUpdate;
      public override AppClipboard Clipboard => m_aClipboard;

      //-------------------------------------------------------------------------
      public override bool LaunchWebPage( string sUrl )
      {
         // Any exception from Process.Start is turned into false instead of propagating.
         if( String.IsNullOrEmpty(sUrl) )
            return false;

         try
         {
            Process.Start( sUrl );
         }
         catch
         {
            return false;
         }

         return true;
      }

      //-------------------------------------------------------------------------
      public override bool LaunchEMail( AppEmail aEmail )
      {
         bool fSent = false;

         // Created before the try so the finally block can dispose whatever recipient and file
         // arrays were allocated, even after a failure partway through.
         MapiMessage aMessage = new MapiMessage();

         try
         {
            aMessage.lpszSubject = aEmail.Subject;
            aMessage.lpszNoteText = aEmail.BodyText;

            const UInt32 MAPI_TO = 1;

            // One recipient.
            var aToRecip = new MapiRecipDesc();
            aToRecip.lpszName = aEmail.ReceipientEmail;
            aToRecip.ulRecipClass = MAPI_TO;

            aMessage.nRecipCount = 1U;
            aMessage.lpRecips = MapiRecipDesc.Alloc( new[] {aToRecip} );

            // Multiple Attachments
            if( aEmail.HasAttachments )
            {
               // MAPI takes file paths, so attachment bytes are first written into a temp
               // directory. Nothing here deletes those files after sending.
               string sTempDir = this.CreateTempDirectory( "Attachments", true );

               int nCount = aEmail.Attachments.Count;
               MapiFileDesc[] aMapiAttachments = new MapiFileDesc[nCount];

               for( int u = 0; u < nCount; u++ )
               {
                  var aAttachment = aEmail.Attachments[u];

                  // Two attachments with the same FileName write to the same temp file, and both
                  // descriptors then point at the content written last.
                  string sTempFile = Path.Combine( sTempDir, aAttachment.FileName );

                  File.WriteAllBytes( sTempFile, aAttachment.FileContent );

                  var aMapiAttachment = new MapiFileDesc();
                  aMapiAttachment.lpszPathName = sTempFile;
                  aMapiAttachment.lpszFileName = aAttachment.FileName;

                  aMapiAttachments[u] = aMapiAttachment;
               }

               aMessage.nFileCount = (UInt32)nCount;
               aMessage.lpFiles = MapiFileDesc.Alloc( aMapiAttachments );
            }

            const UInt32 MAPI_LOGON_UI = 0x00000001;
            const UInt32 MAPI_DIALOG = 0x00000008;
            const UInt32 MAPI_DIALOG_MODELESS = 0x00000004 | MAPI_DIALOG;

            // The flags let MAPI show a logon UI if needed and open a modeless compose dialog. A
            // zero return counts as sent, which means the dialog was handed off.
            int nError = Mapi.SendMail( IntPtr.Zero, aMessage, MAPI_LOGON_UI | MAPI_DIALOG_MODELESS );

            fSent = ( nError == 0 );
         }
         catch( Exception x )
         {
            // Errors are logged and the method returns false.
            Logging.Exception( x, nameof(LaunchEMail) );
         }
         finally
         {
            aMessage.Dispose();
         }

         return fSent;
      }

      //-------------------------------------------------------------------------
      protected override AppPlatform GetPlatform()
      {
         return AppPlatform.Windows;
      }

      //-------------------------------------------------------------------------
      protected override AppDeviceType GetDeviceType()
      {
         return AppDeviceType.Desktop;
      }

      //-------------------------------------------------------------------------
      protected override AppUserInfo GetUserInfo()
      {
         // If the background lookup left the display name null, the user name is used instead.
         return new AppUserInfo( m_sUserName, m_sUserDisplayName ?? m_sUserName );
      }

      //-------------------------------------------------------------------------
      private void Application_Idle( object sender, EventArgs e )
      {
         // Flushes settings every time the message loop goes idle.
         FlushSettings();
      }

      //-------------------------------------------------------------------------
      private void Application_ApplicationExit( object sender, EventArgs e )
      {
         FlushSettings();

         Application.ApplicationExit -= Application_ApplicationExit;
         Application.Idle -= Application_Idle;
      }


      //-------------------------------------------------------------------------
      private void _GetUserInfo()
      {
         // Both names start as the plain login name, so callers still get values if either lookup
         // below fails.
         m_sUserName = m_sUserDisplayName = Environment.UserName;

         try
         {
            // Domain user or computer name (if not domain-joined).
            WindowsIdentity aWin32Identity = WindowsIdentity.GetCurrent();
            m_sUserName = aWin32Identity.Name;
         }
         catch
         {}

         // The display-name lookup runs on a thread-pool thread so startup does not wait on it.
         // Its result is written to m_sUserDisplayName whenever it completes.
         System.Threading.ThreadPool.QueueUserWorkItem( _TryGetUserDisplayName );
      }

      //-------------------------------------------------------------------------
      private void _TryGetUserDisplayName( object aState )
      {
         try
         {
            // Display name may block for awhile.
            m_sUserDisplayName = UserPrincipal.Current.DisplayName;
         }
         catch
         {}
      }


      #region Private Fields
      //-------------------------------------------------------------------------
      private AppUpdateImpl m_aUpdate;
      private AppClipboardImpl m_aClipboard;
      private string m_sUserName;
      private string m_sUserDisplayName;
      private bool m_fAppRoaming;
      private bool m_fSuppressTimeout;
      #endregion
   }
}
