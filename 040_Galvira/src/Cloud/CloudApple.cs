/*
 * Connects the cloud service interface to the iCloud ubiquity container. A metadata query watches
 * the container's Documents folder and supplies the file list, and files move in and out through
 * file coordinators. FindAllFiles must succeed first: it resolves the container URL that PushFile,
 * PullFile and DeleteFile build their targets from, and it registers the two notification
 * handlers. Each operation sets m_nState and remembers its local path. Work that cannot finish at
 * once (the first gathering, downloads, uploads, deletions) is completed later in the notification
 * handlers, which read that state to decide which completion event to raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.ComponentModel;

using Foundation;
using CoreFoundation;
using CoreGraphics;

namespace Galvira.Cloud
{
	/// <summary>
	/// One instance tracks a single operation at a time through m_nState and m_sLocalFilePath, so
	/// starting a second operation before the first completes overwrites what the handlers will
	/// match against.
	/// </summary>
	public sealed class CloudApple : ICloudService, IDisposable
	{
		/// <summary>
		/// Returned by Name and used as the prefix of the status text built by CloudFactory.
		/// </summary>
		public const string SERVICENAME = "iCloud";

		NSFileManager	m_aFileManager;
		/// <summary>
		/// Scoped to the ubiquitous Documents folder and filtered by the constructor's predicate;
		/// _GetMetadataCloudFiles reads its current results.
		/// </summary>
		NSMetadataQuery	m_aMetadataQuery;
		/// <summary>
		/// Observer tokens returned by AddObserver, kept so that _Dispose can unregister them.
		/// </summary>
		NSObject		m_aDidFinishGatheringObserver;
		NSObject		m_aDidUpdateObserver;
		/// <summary>
		/// The container's Documents folder. It stays null until FindAllFiles resolves it and is
		/// reset to null if the query fails to start, so FindAllFiles uses null to mean "not
		/// started yet".
		/// </summary>
		NSUrl			m_aUbiquitousURL;
		/// <summary>
		/// The current operation; _DidUpdateNotification decides from it whether an update finishes
		/// a pull, a push or a delete, or reports outside changes.
		/// </summary>
		CloudState		m_nState;
		string			m_sErrorText;
		/// <summary>
		/// Path from the last push, pull or delete; later only its file name is used to match query
		/// results.
		/// </summary>
		string			m_sLocalFilePath;

		// Ubiquity container detection
		static bool		g_fHasUbiquityContainerUrl;
		/// <summary>
		/// Set once the container check below has run, so the lookup happens once per process and
		/// is shared by all instances.
		/// </summary>
		static bool		g_fSetHasUbiquityContainerUrl;
		
		public event		EventHandler StateChanged;
		public event		EventHandler< CloudFindAllFilesAsyncCompletedEventArgs >	FindAllFilesCompleted;
		public event		AsyncCompletedEventHandler	PullFileCompleted;
		public event		EventHandler< CloudPushFileAsyncCompletedEventArgs >		PushFileCompleted;
		public event		AsyncCompletedEventHandler	DeleteFileCompleted;
		public event		EventHandler< CloudFilesChangedEventArgs >	CloudFilesChanged;
		
		/// <summary>
		/// The default predicate matches file-system names ending in ".sub" (LIKE with a leading
		/// wildcard).
		/// </summary>
		public CloudApple() : this( NSPredicate.FromFormat( "%K LIKE '*.sub'", NSMetadataQuery.ItemFSNameKey ) )
		{
		}


		/// <summary>
		/// The initial state is Authorized only when IsEnabled holds, otherwise Null; no query is
		/// started here.
		/// </summary>
		public CloudApple( NSPredicate aMetadataQueryPredicate )
		{
			// Init Apple
			m_aFileManager = NSFileManager.DefaultManager;
			m_aMetadataQuery = new NSMetadataQuery();
			m_aMetadataQuery.SearchScopes = new NSObject[] { NSMetadataQuery.UbiquitousDocumentsScope };
			m_aMetadataQuery.Predicate = aMetadataQueryPredicate;

			// Status
			m_nState = IsEnabled ? CloudState.Authorized : CloudState.Null;
		}


		/// <summary>
		/// The state check makes a second Dispose a no-op, which keeps _Dispose from running twice.
		/// </summary>
		public void Dispose()
		{
			if( m_nState != CloudState.Disposed )
			{
				_Dispose();
				_SetState( CloudState.Disposed );
			}
		}
		
		
		// ICloudService
		public string Name
		{
			get { return SERVICENAME; }
		}
		
		public CloudState State
		{
			get { return m_nState; }
		}

		public bool SupportsDeleteFile
		{
			get { return true; }
		}

		public string ErrorText
		{
			get { return m_sErrorText; }
		}


		/// <summary>
		/// Returns true when the result arrives later through FindAllFilesCompleted, and false when
		/// the URL is already known and the event has already been raised synchronously from the
		/// current query results. On the first call, observers are registered and the container URL
		/// is looked up on a thread-pool thread, and the query is then started on the main queue;
		/// gathering completion arrives in _DidFinishGatheringNotification.
		/// </summary>
		public bool FindAllFiles()
		{
			_SetState( CloudState.FindingAllFiles );
			if( m_aUbiquitousURL == null )
			{
				ThreadPool.QueueUserWorkItem( delegate (object e)
				{
					NSNotificationCenter aNotificationCenter = NSNotificationCenter.DefaultCenter;
					m_aDidFinishGatheringObserver = aNotificationCenter.AddObserver( NSMetadataQuery.DidFinishGatheringNotification, _DidFinishGatheringNotification, m_aMetadataQuery );
					m_aDidUpdateObserver = aNotificationCenter.AddObserver( NSMetadataQuery.DidUpdateNotification, _DidUpdateNotification, m_aMetadataQuery );
				
					// The container lookup runs on the pool thread, not on the caller's thread.
					NSUrl aUbiquitousContainerUrlFirstTry = m_aFileManager.GetUrlForUbiquityContainer( null );
					if( aUbiquitousContainerUrlFirstTry == null )
					{
						m_sErrorText = Txt.Get( "CloudApple_ErrorGetUbiquityContainer" );
						_SetState( CloudState.FindAllFilesFailed );
						OnFindAllFilesCompleted( new CloudFindAllFilesAsyncCompletedEventArgs( new Exception( m_sErrorText ) ) );
						return;
					}
					else
					{
						// The directory flag is true; this folder matches the query's
						// UbiquitousDocumentsScope, and every file URL is built under it.
						m_aUbiquitousURL = aUbiquitousContainerUrlFirstTry.Append( "Documents", true );
					}
				
					// The query is started on the main dispatch queue.
					DispatchQueue.MainQueue.DispatchAsync( () =>
					{
						// StartQuery() will start from the beginning
						// However, if query is already started, we don't have to do anything and get DidFinishGatheringNotification or DidUpdateNotification
						if( !m_aMetadataQuery.IsStarted && !m_aMetadataQuery.StartQuery() )
						{
							// Clearing the URL makes the next FindAllFiles go through the full
							// start-up path again.
							m_aUbiquitousURL = null;
							m_sErrorText = Txt.Get( "CloudApple_ErrorStartMetadataQuery" );
							_SetState( CloudState.FindAllFilesFailed );
							OnFindAllFilesCompleted( new CloudFindAllFilesAsyncCompletedEventArgs( new Exception( m_sErrorText ) ) );
						}
					} );
				} );
				return true;
			}
			else
			{
				// The container is already known, so the snapshot of the running query is reported
				// at once.
				_SetState( CloudState.Authorized );
				CloudFile[] aCloudFiles = _GetMetadataCloudFiles();
				OnFindAllFilesCompleted( new CloudFindAllFilesAsyncCompletedEventArgs( aCloudFiles ) );
				return false;
			}
		}
		
		/// <summary>
		/// Acts only while a find is in progress. It reports completion with Cancelled set to true
		/// and a null result.
		/// </summary>
		public void FindAllFilesCancel()
		{
			if( m_nState == CloudState.FindingAllFiles )
			{
				if( m_aMetadataQuery != null )
				{
					if( m_aMetadataQuery.IsStarted )
						m_aMetadataQuery.StopQuery();
				}
				// Assigned directly rather than through _SetState, so StateChanged is not raised
				// for this transition.
				m_nState = CloudState.FindAllFilesFailed;
				OnFindAllFilesCompleted( new CloudFindAllFilesAsyncCompletedEventArgs( null, new AsyncCompletedEventArgs( null, true, null ) ) );
			}
		}

		/// <summary>
		/// Takes one of two paths. If the target is not yet an iCloud item, a temp copy is moved
		/// into the container, and completion comes from _DidUpdateNotification once the query
		/// shows the file as Uploaded. If it already exists there, the content is overwritten by a
		/// coordinated write, and completion is raised before returning, carrying the refreshed
		/// date and size.
		/// </summary>
		public void PushFile( CloudFile aLocalCloudFile, string sLocalFilePath )
		{
			_SetState( CloudState.PushingFile );
			m_sLocalFilePath = sLocalFilePath;

			NSUrl aLocalUrl = NSUrl.FromFilename( sLocalFilePath );
			NSUrl aUbiquitousUrl = _MakeUbiquitousFileUrl( sLocalFilePath );

			// Resolve any conflict
			_ResolveConflict( aUbiquitousUrl, NSFileVersion.GetCurrentVersion( aUbiquitousUrl ) );

			if( !m_aFileManager.IsUbiquitous( aUbiquitousUrl ) )
			{
				// Copy the file from local documents save path to the Temp folder
				string sLocalTempPath = Path.Combine( Path.GetTempPath(), Path.GetFileName( sLocalFilePath ) );
				try
				{
					File.Copy( sLocalFilePath, sLocalTempPath, true /* overwrite */ );
				}
				catch( Exception aException )
				{
					_SetState( CloudState.Authorized );
					OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( aException ) );
					return;
				}
				
				// Make the temp copy ubiquitous
				// Replace the URL with the file we just copied
				aLocalUrl = NSUrl.FromFilename( sLocalTempPath );
				NSError	aError2;
				// On success no event is raised here; the state stays PushingFile until an update
				// shows the upload finished.
				if( !m_aFileManager.SetUbiquitous( true, aLocalUrl, aUbiquitousUrl, out aError2 ) )
				{
					_SetState( CloudState.Authorized );
					OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( _Exception( aError2 ) ) );
					return;
				}
			}
			else
			{
				// Find the cloud file
				CloudFile aCloudFile = _Find( _GetMetadataCloudFiles(), sLocalFilePath );
				if( aCloudFile == null )
					aCloudFile = new CloudFile() { FileName = Path.GetFileName( sLocalFilePath ) };

				// Copy the file into the ubiquitious documents directory
				NSError aError2 = _CopyFileCoordinatedWrite( aLocalUrl, aUbiquitousUrl );

				// Refresh the modified time and length of the cloud file from the file attributes
				NSFileAttributes aFileAttributes = m_aFileManager.GetAttributes( aUbiquitousUrl.Path );
				if( aFileAttributes != null )
				{
					if( aFileAttributes.ModificationDate != null )
						aCloudFile.Modified = ( ( DateTime ) aFileAttributes.ModificationDate).ToUniversalTime();
					if( aFileAttributes.Size != null )
						aCloudFile.FileSize = ( int ) aFileAttributes.Size.Value;
				}

				if( aError2 != null )
				{
					_SetState( CloudState.Authorized );
					OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( _Exception( aError2 ) ) );
					return;
				}

				_SetState( CloudState.Authorized );
				OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( aCloudFile ) );
			}
		}
		
		/// <summary>
		/// Looks the file up in the current query results by name. If it is not downloaded, a
		/// download is started and completion comes later from _DidUpdateNotification. Otherwise
		/// the file is copied out under a coordinated read and completion is raised at once.
		/// </summary>
		public void PullFile( CloudFile aCloudFile, string sLocalFilePath )
		{
			_SetState( CloudState.PullingFile );
			m_sLocalFilePath = sLocalFilePath;

			NSUrl aLocalUrl = NSUrl.FromFilename( sLocalFilePath );
			NSUrl aUbiquitousUrl = _MakeUbiquitousFileUrl( sLocalFilePath );

			CloudFile aLocalCloudFile = _Find( _GetMetadataCloudFiles(), sLocalFilePath );
			if( aLocalCloudFile == null )
			{
				_SetState( CloudState.Authorized );
				// The file is not among the query results; a null NSError yields the generic
				// internal error text.
				OnPullFileCompleted( new AsyncCompletedEventArgs( _Exception( null ), false, null ) );
				return;
			}

			// Status is the flag set built by _Create from the metadata attributes.
			if( ( aLocalCloudFile.Status & CloudFileStatus.Downloaded ) == 0 )
			{
				NSError aError2;
				if( !m_aFileManager.StartDownloadingUbiquitous( aUbiquitousUrl, out aError2 ) )
				{
					_SetState( CloudState.Authorized );
					OnPullFileCompleted( new AsyncCompletedEventArgs( _Exception( aError2 ), false, null ) );
					return;
				}
			}
			else
			{
				NSError aError2 = _CopyFileCoordinatedRead( aUbiquitousUrl, aLocalUrl );
				if( aError2 != null )
				{
					_SetState( CloudState.Authorized );
					OnPullFileCompleted( new AsyncCompletedEventArgs( _Exception( aError2 ), false, null ) );
					return;
				}

				NSFileVersion aFileVersion = NSFileVersion.GetCurrentVersion( aUbiquitousUrl );
				// A conflicting current version is resolved in the container after the copy, so
				// the local copy holds the content from before the resolution.
				if( aFileVersion != null && aFileVersion.IsConflict )
					_ResolveConflict( aUbiquitousUrl, aFileVersion );
				
				_SetState( CloudState.Authorized );
				OnPullFileCompleted( new AsyncCompletedEventArgs( null, false, null ) );
			}
		}

		/// <summary>
		/// Raises DeleteFileCompleted here only on failure; on success the state stays DeletingFile
		/// and the next query update reports completion.
		/// </summary>
		public void DeleteFile( CloudFile aCloudFile, string sLocalFilePath )
		{
			_SetState( CloudState.DeletingFile );
			m_sLocalFilePath = sLocalFilePath;
			NSUrl aUbiquitousUrl = _MakeUbiquitousFileUrl( sLocalFilePath );
			NSError aError = _CoordinatedFileDelete( aUbiquitousUrl );
			if( aError != null )
			{
				_SetState( CloudState.Authorized );
				OnDeleteFileCompleted( new AsyncCompletedEventArgs( _Exception( aError ), false, null ) );
			}
		}


		public void Cancel()
		{
		}
		

		/// <summary>
		/// Requires both an identity token, read on every call, and a container URL, checked only
		/// on the first call and then cached. For example, with no container at the first check,
		/// the result stays false for the rest of the process even after a token appears.
		/// </summary>
		public static bool IsEnabled
		{
			get
			{
				NSObject aToken = NSFileManager.DefaultManager.UbiquityIdentityToken;
				if( !g_fSetHasUbiquityContainerUrl )
				{
					g_fHasUbiquityContainerUrl = NSFileManager.DefaultManager.GetUrlForUbiquityContainer( null ) != null;
					g_fSetHasUbiquityContainerUrl = true;
				}
				return aToken != null && g_fHasUbiquityContainerUrl;
			}
		}

		
		/// <summary>
		/// Like the other On* raisers below, this invokes handlers on the calling thread, which for
		/// the notification paths is the thread that delivers the notification.
		/// </summary>
		private void OnStateChanged( EventArgs e )
		{
			if( StateChanged != null )
				StateChanged( this, e );
		}
		
		private void OnFindAllFilesCompleted( CloudFindAllFilesAsyncCompletedEventArgs e )
		{
			if( FindAllFilesCompleted != null )
				FindAllFilesCompleted( this, e );
		}
		
		private void OnPullFileCompleted( AsyncCompletedEventArgs e )
		{
			if( PullFileCompleted != null )
				PullFileCompleted( this, e );
		}
		
		private void OnPushFileCompleted( CloudPushFileAsyncCompletedEventArgs e )
		{
			if( PushFileCompleted != null )
				PushFileCompleted( this, e );
		}
		
		private void OnDeleteFileCompleted( AsyncCompletedEventArgs e )
		{
			if( DeleteFileCompleted != null )
				DeleteFileCompleted( this, e );
		}

		private void OnCloudFilesChanged( CloudFilesChangedEventArgs e )
		{
			if( CloudFilesChanged != null )
				CloudFilesChanged( this, e );
		}


		// Called by Dispose()
		//	It is an error to call this function twice
		//	All later functions of this object will raise an exception
		private void _Dispose()
		{
			NSNotificationCenter aNotificationCenter = NSNotificationCenter.DefaultCenter;
			// Observers are removed before the query is stopped so that no notification reaches
			// the handlers while the fields are being cleared.
			if( m_aDidFinishGatheringObserver != null )
			{
				aNotificationCenter.RemoveObserver( m_aDidFinishGatheringObserver );
				m_aDidFinishGatheringObserver.Dispose();
				m_aDidFinishGatheringObserver = null;
			}
			if( m_aDidUpdateObserver != null )
			{
				aNotificationCenter.RemoveObserver( m_aDidUpdateObserver );
				m_aDidUpdateObserver.Dispose();
				m_aDidUpdateObserver = null;
			}
			
			if( m_aMetadataQuery != null )
			{
				m_aMetadataQuery.StopQuery();
				m_aMetadataQuery.Dispose();
				m_aMetadataQuery = null;
			}
			m_aUbiquitousURL = null;
			m_aFileManager = null;
		}
		
		/// <summary>
		/// Finishes a FindAllFiles that was started in the background: it reports the full list and
		/// returns to Authorized.
		/// </summary>
		private void _DidFinishGatheringNotification( NSNotification aNotification )
		{
			CloudFile[] aCloudFiles = _GetMetadataCloudFiles();
			
			_SetState( CloudState.Authorized );
			OnFindAllFilesCompleted( new CloudFindAllFilesAsyncCompletedEventArgs( aCloudFiles ) );
		}

		/// <summary>
		/// Reads m_nState to decide what an update means. A pull waits until the file shows
		/// Downloaded and then copies it out. A push waits until it shows Uploaded. A delete
		/// completes on the first update. In Authorized the list is forwarded as outside changes,
		/// and other states ignore the update.
		/// </summary>
		private void _DidUpdateNotification( NSNotification aNotification )
		{
			CloudFile[] aCloudFiles = _GetMetadataCloudFiles();
			System.Exception aErrorException = null;

			switch( m_nState )
			{
				case CloudState.PullingFile:
					// The file dropped out of the results, which ends the pull with the generic
					// error.
					CloudFile aCloudFile1 = _Find( aCloudFiles, m_sLocalFilePath );
					if( aCloudFile1 == null )
					{
						aErrorException = _Exception( null );
						_SetState( CloudState.Authorized );
						OnPullFileCompleted( new AsyncCompletedEventArgs( aErrorException, false, null ) );
						return;
					}
					// The handler stays in PullingFile and the next update checks again.
					if( ( aCloudFile1.Status & CloudFileStatus.Downloaded ) == 0 )
						break;	// not done yet.. keep waiting..

					NSUrl aLocalUrl = NSUrl.FromFilename( m_sLocalFilePath );
					NSUrl aUbiquitousUrl = _MakeUbiquitousFileUrl( m_sLocalFilePath );

					// StartDownloadingUbiquitousItemAtURL() should have placed local file at final URL
					NSError aError2 = _CopyFileCoordinatedRead( aUbiquitousUrl, aLocalUrl );
					if( aError2 != null )
						aErrorException = _Exception( aError2 );
					_SetState( CloudState.Authorized );
					OnPullFileCompleted( new AsyncCompletedEventArgs( aErrorException, false, null ) );
					break;

				case CloudState.PushingFile:
					CloudFile aCloudFile2 = _Find( aCloudFiles, m_sLocalFilePath );
					if( aCloudFile2 == null )
					{
						_SetState( CloudState.Authorized );
						OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( _Exception( null ) ) );
						return;
					}
					// The handler stays in PushingFile until an update reports the file as
					// uploaded.
					if( ( aCloudFile2.Status & CloudFileStatus.Uploaded ) == 0  )
						break;	// not done yet.. keep waiting..

					_SetState( CloudState.Authorized );
					OnPushFileCompleted( new CloudPushFileAsyncCompletedEventArgs( aCloudFile2 ) );
					break;

				// The changed file is not checked; any update that arrives while deleting counts
				// as success.
				case CloudState.DeletingFile:
					_SetState( CloudState.Authorized );
					OnDeleteFileCompleted( new AsyncCompletedEventArgs( null, false, null ) );
					break;

				case CloudState.Authorized:		// Files changed changes from other sources!
					OnCloudFilesChanged( new CloudFilesChangedEventArgs( aCloudFiles ) );
					break;
			}
		}

		// Mac: Read data for item
		// 	NSMetadataQuery will always include results in the current directory and subdirectories of the search scope directory.
		//	You cannot limit to a single directory.
		//	NSMetadataQueryResultGroup objects (section headers) will appear in the results if the groupingAttributes property is set.
		//	Result objects are NSMetadataItem objects describing the file that was found.
		//	Directories are also considered results and have a KMDItemContentType attribute set to "public.folder" or "public.symlink"

		private CloudFile[] _GetMetadataCloudFiles()
		{ 
			// Updates are paused so that ResultCount and the indexes stay consistent while the
			// loop reads them, then resumed after the loop.
			m_aMetadataQuery.DisableUpdates();

			nint aCount = m_aMetadataQuery.ResultCount;
			List< CloudFile > aList = new List<CloudFile>();
			
			for( int i = 0; i < aCount; i++ )
			{
				// NSMetadataQueryResultGroup or NSMetadataItem?
				NSMetadataItem aItem = m_aMetadataQuery.ResultAtIndex( i ) as NSMetadataItem;
				// Group header objects fail the cast and are skipped.
				if( aItem != null )
				{
					// We take no interest in folders
					if( _IsFolder( aItem ) )
						continue;
					
					// Direct Map
					CloudFile aCloudFile = _Create( aItem );
					aList.Add( aCloudFile );
				}
			}
			m_aMetadataQuery.EnableUpdates();
			
			// Done!
			return aList.ToArray();
		}
		
		// Ignore folders
		private bool _IsFolder( NSMetadataItem aMetadataItem )
		{
			// If the content-type-tree key is unavailable, no item is treated as a folder.
			if( NSMetadataQuery.ContentTypeTreeKey == null )
				return false;
			
			// The tree lists the item's type and its parent types, so a match on any entry marks
			// the item as a directory.
			NSArray aTreeArray = aMetadataItem.ValueForAttribute( NSMetadataQuery.ContentTypeTreeKey ) as NSArray;
			if( aTreeArray != null )
			{
				for( nuint j = 0; j < aTreeArray.Count; j++ )
				{
					NSString sContentType = aTreeArray.GetItem< NSString >( j );
					if( sContentType == null )
						continue;
					if( sContentType.ToString() == "public.directory" || sContentType.ToString() == "public.folder" || sContentType.ToString() == "public.symlink" )
						return true;
				}
			}
			return false;
		}
		
		
		// Get file info
		private CloudFile _Create( NSMetadataItem aItem )
		{
			// Builds a CloudFile from metadata: the name, status flags combined with OR, the
			// content change date and the size. For example, an item that is downloaded and
			// uploaded gets Downloaded|Uploaded. When any flag is set, the on-disk attributes,
			// where available, replace the metadata date and size.
			CloudFile aCloudFile = new CloudFile();
			string sFileName = ( string ) ( NSString ) aItem.ValueForAttribute( NSMetadataQuery.ItemFSNameKey );
			aCloudFile.FileName = sFileName;
			
			CloudFileStatus nStatus = 0;
			if( NSMetadataQuery.UbiquitousItemDownloadingStatusKey != null )
			{
				NSString sStatusKey = ( NSString ) aItem.ValueForAttribute( NSMetadataQuery.UbiquitousItemDownloadingStatusKey );
				if( sStatusKey != null )
				{
					// Either this download-status value or the older downloaded flag below sets
					// Downloaded.
					if( sStatusKey == "NSMetadataUbiquitousItemDownloadingStatusCurrent" )
						nStatus |= CloudFileStatus.Downloaded;
				}
			}
			if( _GetAttributeValue( aItem, NSMetadataQuery.UbiquitousItemIsDownloadingKey ) )
				nStatus |= CloudFileStatus.Downloading;
			if( _GetAttributeValue( aItem, NSMetadataQuery.UbiquitousItemIsDownloadedKey ) )
				nStatus |= CloudFileStatus.Downloaded;
			if( _GetAttributeValue( aItem, NSMetadataQuery.UbiquitousItemIsUploadingKey ) )
				nStatus |= CloudFileStatus.Uploading;
			if( _GetAttributeValue( aItem, NSMetadataQuery.UbiquitousItemIsUploadedKey ) )
				nStatus |= CloudFileStatus.Uploaded;
			aCloudFile.Status = nStatus;
			
			DateTime aContentModifiedDate = ( DateTime ) ( NSDate ) aItem.ValueForAttribute( NSMetadataQuery.ItemFSContentChangeDateKey );
			NSObject aValue = aItem.ValueForAttribute( NSMetadataQuery.ItemFSSizeKey );
			// A missing or non-numeric size gives 0, and Int32Value truncates sizes beyond the int
			// range.
			int nFileSize = 0;
			NSNumber aFileSizeNSObject = aValue as NSNumber;
			if( aFileSizeNSObject != null )
				nFileSize = aFileSizeNSObject.Int32Value;
			else
				nFileSize = 0;
			aCloudFile.Modified = aContentModifiedDate.ToUniversalTime();
			aCloudFile.FileSize = nFileSize;
			
			// Only items with some status flag are looked up on disk under the container folder.
			if( nStatus != 0 )
			{
				NSUrl aUbiquitousUrl = _MakeUbiquitousFileUrl( sFileName );
				NSFileAttributes aFileAttributes = m_aFileManager.GetAttributes( aUbiquitousUrl.Path );
				if( aFileAttributes != null )
				{
					ulong? nFileSizeRefreshed = aFileAttributes.Size;
					if( nFileSizeRefreshed != null )
					{
						aCloudFile.Modified = ( ( DateTime ) aFileAttributes.ModificationDate).ToUniversalTime();
						aCloudFile.FileSize = ( int ) nFileSizeRefreshed.Value;
					}
				}
			}

			return aCloudFile;
		}
		
		
		// Helper
		private static bool _GetAttributeValue( NSMetadataItem aItem, string sKey )
		{
			// A missing attribute reads as false.
			bool fValue = false;
			NSNumber aValue = ( NSNumber ) aItem.ValueForAttribute( sKey );
			if( aValue != null )
				fValue = aValue.BoolValue;
			return fValue;
		}
		
		// Files
		private static CloudFile _Find( CloudFile[] vCloudFiles, string sFileName )
		{
			// Compares only the file-name part, with an ordinal, case-sensitive match, and returns
			// the first hit. For example, "/a/b/x.sub" matches an entry named "x.sub". A null
			// array or no match gives null.
			CloudFile aFile = null;
			sFileName = Path.GetFileName( sFileName );
			if( vCloudFiles != null )
			{
				foreach( CloudFile aCloudFile in vCloudFiles )
				{
					if( aCloudFile.FileName == sFileName )
					{
						aFile = aCloudFile;
						break;
					}
				}
			}
			return aFile;
		}
		
		// Delete file
		private NSError _CoordinatedFileDelete( NSUrl aUrl )
		{
			// The removal error from the accessor takes precedence; the coordinator's own error is
			// returned only when the accessor reported none.
			NSError aError = null;
			NSError aErrorResult = null;
			using( NSFileCoordinator aCoordinator = new NSFileCoordinator() )
			{
				aCoordinator.CoordinateWrite( aUrl, NSFileCoordinatorWritingOptions.ForDeleting, out aError, delegate( NSUrl aDelegateUrl )
				{
					m_aFileManager.Remove( aDelegateUrl, out aErrorResult );
				} );
			}
			return aErrorResult ?? aError;
		}
		
		
		// Copy file
		private NSError _CopyFileCoordinatedWrite( NSUrl aSourceUrl, NSUrl aDestinationUrl )
		{
			// Overwrites the destination with streams under a replacing write. OpenWrite does not
			// truncate, so when a 500-byte file is replaced by 300 bytes, SetLength cuts off the
			// 200 stale bytes. Any exception is turned into an NSError, and a conflicting version
			// that appears is resolved afterwards.
			NSError aError = null;
			NSError aErrorResult = null;
			using( NSFileCoordinator aCoordinator = new NSFileCoordinator() )
			{
				aCoordinator.CoordinateWrite( aDestinationUrl, NSFileCoordinatorWritingOptions.ForReplacing, out aError, delegate( NSUrl aDelegateDestinationUrl )
				{
					aErrorResult = null;
					try
					{
						using( System.IO.Stream aSourceStream = File.OpenRead( aSourceUrl.Path ) )
						{
							using( System.IO.Stream aDestinationStream = File.OpenWrite( aDestinationUrl.Path ) )
							{
								_Copy( aSourceStream, aDestinationStream );
								// Use only the actual size
								aDestinationStream.Flush();
								aDestinationStream.SetLength( aDestinationStream.Position );
							}
						}
						NSFileVersion aFileVersion = NSFileVersion.GetCurrentVersion( aDestinationUrl );
						if( aFileVersion != null && aFileVersion.IsConflict )
							_ResolveConflict( aDestinationUrl, aFileVersion );
					}
					catch( Exception aException )
					{
						aErrorResult = new NSError( new NSString( "Galvira.Cloud.Push FileWrite Error " + aException.ToString() ), 999 );
					}
				} );
			}
			return aErrorResult ?? aError;
		}
		
		// Resolve any conflicts for the document.
		private void _ResolveConflict( NSUrl aDestinationUrl, NSFileVersion aVersion )
		{
			if( aDestinationUrl == null )
				return;

			// If this version isn't already the 'desired' contents (e.g., it wasn't
			// the latest thing that was saved on a connected device), replace the
			// doc contents with this revision.
			if( aVersion != null && aDestinationUrl != aVersion.Url )
			{
				NSError anError = null;
				aVersion.ReplaceItem( aDestinationUrl, NSFileVersionReplacingOptions.ByMoving, out anError );
			}
			
			// Clear out any unresolved conflicts for this document
			NSError aMoveAside = null;
			// Errors from ReplaceItem and RemoveOtherVersions are not examined; the method always
			// goes on to mark the conflicts.
			NSFileVersion.RemoveOtherVersions( aDestinationUrl, out aMoveAside );
			
			// Mark anything marked as conflict as resolved. We know what the do is now
			NSFileVersion[] vConflicts = NSFileVersion.GetUnresolvedConflictVersions( aDestinationUrl );
			if( vConflicts != null )
			{
				foreach( NSFileVersion aFileVersion in vConflicts )
				{
					aFileVersion.Resolved = true;
				}
			}
		}
		
		// Copy file
		private NSError _CopyFileCoordinatedRead( NSUrl aSourceUrl, NSUrl aDestinationUrl )
		{
			// The destination is removed first because the file-manager copy fails when the
			// destination exists. The removal error is then discarded, so a missing destination is
			// not treated as a failure.
			NSError aError = null;
			NSError aErrorResult = null;
			using( NSFileCoordinator aCoordinator = new NSFileCoordinator() )
			{
				aCoordinator.CoordinateRead( aSourceUrl, NSFileCoordinatorReadingOptions.WithoutChanges, out aError, delegate( NSUrl aDelegateSourceUrl )
				{
					m_aFileManager.Remove( aDestinationUrl, out aErrorResult );
					aErrorResult = null;
					m_aFileManager.Copy( aDelegateSourceUrl, aDestinationUrl, out aErrorResult );
				} );
			}
			return aErrorResult ?? aError;
		}
		
		// Append filename onto base ubiquity container URL
		private NSUrl _MakeUbiquitousFileUrl( string sFileName )
		{
			// Only the file name is kept, so "/docs/x.sub" becomes "<container>/Documents/x.sub".
			// This needs m_aUbiquitousURL, which is set only after a successful FindAllFiles.
			return m_aUbiquitousURL.Append( Path.GetFileName( sFileName ), false );
		}

		
		
		// Exception handling
		private static Exception _Exception( NSError aError )
		{
			// Uses the NSError's localized description when it is present, and otherwise the
			// generic internal error text.
			string sText = Txt.Get( "CloudApple_ErrorInternal" );
			if( aError != null && !string.IsNullOrEmpty( aError.LocalizedDescription ) )
				sText = aError.LocalizedDescription;
			return new Exception( sText );
		}


		private void _SetState( CloudState nNewState )
		{
			// StateChanged fires only on a real change, so repeated Authorized transitions raise
			// nothing.
			if( m_nState != nNewState )
			{
				m_nState = nNewState;
				OnStateChanged( EventArgs.Empty );
			}
		}

		private static void _Copy( Stream aSourceStream, Stream aDestinationStream )
		{
			// Copies in 100000-byte chunks until Read returns 0.
			byte[] vBuffer = new byte[ 100000 ];
			int nBytesRead;
			while( true )
			{
				nBytesRead = aSourceStream.Read( vBuffer, 0, vBuffer.Length );
				if( nBytesRead <= 0 )
					break;
				aDestinationStream.Write( vBuffer, 0, nBytesRead );
			}
		}
	}
}
