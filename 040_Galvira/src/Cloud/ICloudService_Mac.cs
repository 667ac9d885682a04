using System;
using System.ComponentModel;

namespace Galvira.Cloud
{
    /// <summary>
    /// Information about a file stored in a cloud service.
    /// </summary>
    public class CloudFile
    {
        /// <summary>Name of the file.</summary>
        public string FileName;

        /// <summary>Size of the file in bytes.</summary>
        public int FileSize;

        /// <summary>Modification date.</summary>
        public DateTime Modified;

        /// <summary>Revision ID of the file.</summary>
        public string RevisionID;

        /// <summary>Current status of the file comparing local and remote copy.</summary>
        public CloudFileStatus Status;
    }

    /// <summary>
    /// Event arguments for FindAllFilesCompleted event.
    /// </summary>
    public class CloudFindAllFilesAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        // Cloud file array in response to asynchronous file scan request
        private CloudFile[] m_vFiles;


        /// <summary>
        /// Constructor.
        /// </summary>
        internal CloudFindAllFilesAsyncCompletedEventArgs(CloudFile[] vFiles, AsyncCompletedEventArgs aArgs)
            : base(aArgs.Error, aArgs.Cancelled, aArgs.UserState)
        {
            m_vFiles = vFiles;
        }

        /// <summary>
        /// With this constructor, the result counts as successful and not cancelled, and it carries
        /// no UserState.
        /// </summary>
        internal CloudFindAllFilesAsyncCompletedEventArgs(CloudFile[] vFiles)
            : base(null, false, null)
        {
            m_vFiles = vFiles;
        }

        /// <summary>
        /// With this constructor, Files stays null.
        /// </summary>
        internal CloudFindAllFilesAsyncCompletedEventArgs(Exception x)
            :base(x, false, null)
        {
        }


        /// <summary>
        /// Gets the files found in response to the asynchronous scan for all files.
        /// </summary>
        public CloudFile[] Files => m_vFiles;
    }


    /// <summary>
    /// Event arguments for CloudFilesChanged event.
    /// </summary>
    public class CloudFilesChangedEventArgs : EventArgs
    {
        // Cloud file array
        private CloudFile[] m_vFiles;


        /// <summary>
        /// Constructor.
        /// </summary>
        internal CloudFilesChangedEventArgs(CloudFile[] vFiles)
        {
            m_vFiles = vFiles;
        }


        /// <summary>
        /// Gets the files that have changed.
        /// </summary>
        public CloudFile[] Files => m_vFiles;
    }


    /// <summary>
    /// Event arguments for PushFileCompleted event.
    /// </summary>
    public class CloudPushFileAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        // Cloud file that has been pushed
        private CloudFile m_aCloudFile;


        /// <summary>
        /// Constructor.
        /// </summary>
        internal CloudPushFileAsyncCompletedEventArgs(CloudFile aCloudFile, AsyncCompletedEventArgs aArgs)
            : base(aArgs.Error, aArgs.Cancelled, aArgs.UserState)
        {
            m_aCloudFile = aCloudFile;
        }

        internal CloudPushFileAsyncCompletedEventArgs(CloudFile aCloudFile)
            : base(null, false, null)
        {
            m_aCloudFile = aCloudFile;
        }

        /// <summary>
        /// With this constructor, CloudFile stays null.
        /// </summary>
        internal CloudPushFileAsyncCompletedEventArgs(Exception x)
            : base(x, false, null)
        {
        }


        /// <summary>
        /// Gets the file that has been pushed.
        /// </summary>
        public CloudFile CloudFile => m_aCloudFile;
    }
}
