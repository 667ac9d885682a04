/*
 * Keeps a 512-byte SubFS header image in memory, filled field by field at fixed byte offsets,
 * which WriteHeader hands whole to a SubFile. InitHeader wipes the image and the cached values,
 * then writes the magic number, a creation time stamp and a new file GUID; every other value stays
 * zero until it is set. Security flags, cipher and pass iterations are held both in fields and in
 * the buffer, while the other values live only in the buffer.
 */
using System;
using System.IO;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// Provides state information for a SubFS file.
	/// </summary>
	
	internal partial class SubFileHeader 
	{
        /// Constants.

		private const int SubFileMagicNo = 21124435;

		/// <summary>
		/// Layout as written here: 0 magic, 4 cluster size, 8 time stamp, 12 directory cluster, 16
		/// flags, 20 cipher, 24 iterations, 28 salt, 60 salt crypt, 92 device hash, 112 file GUID,
		/// 128 type GUID, 256 crypt block; bytes 144 to 255 are never written.
		/// </summary>
		private byte[] m_vbHeader;
		private SubFileSecurityFlags m_nSecFlags;
		private SubFileCipher m_nCipher;
		private int m_nPassIterations;
        private int m_nFalsePasswordAttempts;
        
        /// Constructors.

		/// <summary>
		/// Creates and instance of this class.
		/// </summary>

		public SubFileHeader()
		{
            m_vbHeader = new byte[512];
		}

        /// Public methods.

		/// <summary>
		/// Initialize the SubFile Header with default values and a new GUID.
		/// </summary>
        
        public void InitHeader()
        {
        	// Clean up all data and start with a fresh header.
            _Clean();

            int nTimeStamp = SubUtil.GetTimeStamp();
            Guid tFileGuid = SubUtil.GenerateGUID();

            // Set other values only after InitHeader, since _Clean zeroes the whole buffer and
            // would erase them.
            SubUtil.ConvertToBytes(m_vbHeader,  0, SubFileMagicNo);
            SubUtil.ConvertToBytes(m_vbHeader,  8, nTimeStamp);
            SubUtil.InsertGUID(tFileGuid, m_vbHeader, 112);
        }
        public void WriteHeader(SubFile aSubFile)
        {
            aSubFile.WriteBlock(0, m_vbHeader, 0, 512);
        }
		public int ClusterSize
		{
			get {return _GetInt(4);}
			set {SubUtil.ConvertToBytes(m_vbHeader, 4, value);}
        }
		public int DirCluster
		{
			get {return _GetInt(12);}
			set {SubUtil.ConvertToBytes(m_vbHeader, 12, value);}
		}
		public SubFileSecurityFlags SecurityFlags
		{		
			// Returns the cached field, not the value stored at offset 16 of the buffer.
			get {return m_nSecFlags;}
			set
	        {
	            m_nSecFlags = value;
	            SubUtil.ConvertToBytes(m_vbHeader, 16, (int) m_nSecFlags);
	        }
	    }
	    public SubFileCipher Cipher
		{
			get {return m_nCipher;}
			set
			{	
				m_nCipher = value;
	            SubUtil.ConvertToBytes(m_vbHeader, 20, (int) m_nCipher);
	        }
	    }
	    public int PassIterations
		{
			get {return m_nPassIterations;}
			set
			{
				m_nPassIterations = value;
	            SubUtil.ConvertToBytes(m_vbHeader, 24, m_nPassIterations);
	        }
	    }
		public Guid FileGuid
		{
			get {return SubUtil.ExtractGUID(m_vbHeader, 112);}
		}
		public Guid TypeGuid
		{
			get {return SubUtil.ExtractGUID(m_vbHeader, 128);}
			set {SubUtil.InsertGUID(value, m_vbHeader, 128);}
        }
		public void SetSalt(byte[] vbBuffer, int nOffset)
		{
			// Copies exactly 32 bytes, so vbBuffer needs at least nOffset + 32 bytes or
			// Buffer.BlockCopy throws.
			Buffer.BlockCopy(vbBuffer, nOffset, m_vbHeader, 28, 32);
		}
        public void SetSaltCrypt(byte[] vbBuffer, int nOffset)
		{
			Buffer.BlockCopy(vbBuffer, nOffset, m_vbHeader, 60, 32);
		}
		public void SetDeviceHash(byte[] vbBuffer, int nOffset)
		{
            // A null buffer zeroes the 20-byte device hash area instead of copying.
            if (vbBuffer == null)
            {
                Array.Clear(m_vbHeader, 92, 20);
            }
            else
            {
                Buffer.BlockCopy(vbBuffer, nOffset, m_vbHeader, 92, 20);
            }
		}
		public void SetCrypt(byte[] vbBuffer, int nOffset)
		{
			Buffer.BlockCopy(vbBuffer, nOffset, m_vbHeader, 256, 256);
		}
        private void _Clean()
        {
            Array.Clear(m_vbHeader, 0, 512);
            m_nSecFlags = SubFileSecurityFlags.None;
            m_nCipher = SubFileCipher.None;
            m_nPassIterations = 0;
            m_nFalsePasswordAttempts = 0;
        }
	}
}
