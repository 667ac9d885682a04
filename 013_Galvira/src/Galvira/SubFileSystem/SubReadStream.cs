/*
 * Presents one stored file as a forward-only, read-only stream by walking its cluster chain
 * through the FAT while holding one cluster in a buffer. Read copies out of that buffer and calls
 * _FillBuffer whenever it is empty; _FillBuffer loads the next cluster, advances the chain and,
 * when a cipher was given, deciphers the loaded bytes in place. Reading ends when the chain
 * reaches -1 or when the directory entry's size has been loaded. Close reports the end of reading
 * to the directory entry once.
 */
using System;
using System.IO;
using Galvira.Crypto;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// Provides a Stream read access to a file contained in a SubFile file.
	/// </summary>
	
	internal class SubReadStream: Stream
	{
        // Members.
        
		private SubDirEntry m_aDirEntry;
		private SubFat m_aFat;
		private CryBlockCipher m_aCipher;
        
		private byte[] m_vbBuffer;
		/// <summary>
		/// m_nOffset is the next unread byte in m_vbBuffer and m_nGauge the count of valid bytes;
		/// both start at 0, so the first Read triggers a fill.
		/// </summary>
		private int m_nOffset;
		private int m_nGauge;

		private int m_nNextCluster;
		/// <summary>
		/// Counts file bytes not yet loaded; reaching 0 ends reading even if the chain has more
		/// clusters.
		/// </summary>
		private int m_nBytesRemaining;
		private int m_nBytesRead;

		private bool m_fClosed;

        // Constructors.

		internal SubReadStream(SubDirEntry aDirEntry, SubFat aFat, CryBlockCipher aCipher)
		{
			m_aDirEntry = aDirEntry;
			m_aFat = aFat;
			m_aCipher = aCipher;

			m_vbBuffer = new byte[m_aFat.ClusterSize];
			m_nNextCluster = m_aDirEntry.Cluster;
			m_nBytesRemaining = m_aDirEntry.Size;
		}

        // Public methods (from Stream).

		public override void Close()
		{
			if (!m_fClosed)
			{
				m_aDirEntry.CloseRead();
				m_fClosed = true;
			}
			base.Close ();
		}
		public override bool CanRead
		{
			get {return true;}
		}
		public override bool CanSeek
		{
			get {return false;}
		}
		public override bool CanWrite
		{
			get {return false;}
		}
		public override long Length
		{
			get {return m_aDirEntry.Size;}
		}
		public override long Position
		{
			get {return m_nBytesRead;}
			set {throw new NotSupportedException();}
		}
		public override long Seek(long nOffset, SeekOrigin nOrigin)
		{
			throw new NotSupportedException();
		}
		public override void SetLength(long nValue)
		{
			throw new NotSupportedException();
		}
		public override void Flush()
		{
			throw new NotSupportedException();
		}
		public override int Read(byte[] vbBuffer, int nOffset, int nCount)
		{
            if (vbBuffer == null)
                throw new ArgumentNullException();
            if (nOffset < 0 || nCount < 0 || nOffset + nCount > vbBuffer.Length)
                throw new ArgumentOutOfRangeException();
			if (m_fClosed)
                throw new InvalidOperationException();
            
			int nTotalCount = 0;

			while (nCount > 0)
			{
				// Example with 4096-byte clusters and a 5000-byte file: a Read of 8192 copies
				// 4096, refills with 904 and copies them, then the next fill fails and 5000 is
				// returned.
				if (m_nOffset == m_nGauge && !_FillBuffer())
					break;

				int nPartial = Math.Min(nCount, m_nGauge - m_nOffset);
				Buffer.BlockCopy(m_vbBuffer, m_nOffset, vbBuffer, nOffset, nPartial);

				nOffset += nPartial;
				nCount -= nPartial;
				nTotalCount += nPartial;
				m_nOffset += nPartial;
			}
			m_nBytesRead += nTotalCount;
			return nTotalCount;
		}
		public override void Write(byte[] vbBuffer, int nOffset, int nCount)
		{
			throw new NotSupportedException();
		}

        // Private methods.

		/// <summary>
		/// Fill cluster buffer with further data.
		/// </summary>
		/// <returns>
		/// 'true' when there is further data in the buffer, 'false' when the SubFS file section has been fully read.
		/// </returns>
		
		private bool _FillBuffer()
		{
			if (m_nNextCluster == -1 || m_nBytesRemaining == 0)
				return false;

			// Read and decipher next cluster.
			m_aFat.ReadCluster(m_nNextCluster, m_vbBuffer, 0);
			m_nNextCluster = m_aFat.FollowChain(m_nNextCluster);

			if (m_nBytesRemaining > m_vbBuffer.Length)
				m_nGauge = m_vbBuffer.Length;
			else
				m_nGauge = m_nBytesRemaining;

			m_nBytesRemaining -= m_nGauge;
			m_nOffset = 0;

			// Decrypt buffer.
			if (m_aCipher != null)
			{
                int nBuffPos = 0;
                // The loop steps by whole cipher blocks, so with a gauge of 904 and 16-byte blocks
                // the last step starts at 896 and covers bytes past the gauge inside the cluster
                // buffer.
                while (nBuffPos < m_nGauge)
                {
                    m_aCipher.CryptBlock(m_vbBuffer, nBuffPos, m_vbBuffer, nBuffPos);
                    nBuffPos += m_aCipher.BlockSize;
                }
            }
			return (m_nGauge > m_nOffset);
		}
	}
}
