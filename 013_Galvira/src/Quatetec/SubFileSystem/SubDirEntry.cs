using System;
using System.IO;
using Quatetec.Crypto;

namespace Quatetec.SubFileSystem
{
	/// <summary>
	/// A view over 64 bytes of the shared dir page buffer. The layout is: cluster int32 at 0, size
	/// int32 at 4, flags byte at 8, name length at 9, name bytes from 10. Setters change only the
	/// buffer, and WritePage persists it.
	/// </summary>
	public class SubDirEntry
	{
		private SubDirPage m_aDirPage;
		private SubFile m_aFile;
		private bool m_fOpenRead;
		private bool m_fOpenWrite;
		private byte[] m_vbBytes;
		private int m_nOffset;
		private SubDir m_aDir;
		internal SubDirEntry(SubDirPage aDirPage, byte[] vbBytes, int nOffset)
		{
			m_aDirPage = aDirPage;
			m_aFile = aDirPage.Dir.File;
			m_vbBytes = vbBytes;
			m_nOffset = nOffset;
		}
		internal int Cluster
		{
			get { return BitConverter.ToInt32(m_vbBytes, m_nOffset); }
		}
		///<summary>Gets the size [byte] of the entry.</summary>
		public int Size
		{
			get { return BitConverter.ToInt32(m_vbBytes, m_nOffset + 4); }
		}

		///<summary>Returns the type specification of the entry.</summary>
		public SubDirEntryFlags Flags
		{
			get { return (SubDirEntryFlags)(m_vbBytes[m_nOffset + 8]); }
		}
		///<summary>Gets the subdirectory of the entry. Only works if the
		/// SubDirEntryFlags.Directory bit is present in the Flags property.</summary>
		public SubDir SubDir
		{
			get
			{
				// The subdirectory is loaded once and cached until Delete clears it.
				if (m_aDir == null)
				{
					if (!_IsDirectory()) throw new InvalidOperationException("SubDirEntry.SubDir");
					int nCluster = this.Cluster;
					m_aDir = new SubDir(m_aFile, nCluster, this, false);
				}
				return m_aDir;
			}
		}
		///<summary>Opens a stream on the file for reading (decryption is automatic).
		/// Note: you must call Stream.Close() or Stream.Dispose() before you can open
		/// the same file again (from within a different thread, say).</summary>
		public Stream OpenRead()
		{
			if (m_fOpenRead) throw new InvalidOperationException("SubDirEntry.OpenRead: Already open for reading.");
			if (m_fOpenWrite) throw new InvalidOperationException("SubDirEntry.OpenRead: Already open for writing.");
			if (_IsDirectory()) throw new InvalidOperationException("SubDirEntry.OpenRead: Is directory.");
			CryBlockCipher aCipher = null;
			if ((this.Flags & SubDirEntryFlags.Encrypted) != 0)
			{
				aCipher = m_aFile.GetDecryptCipher();
			}
			SubReadStream aStream = new SubReadStream(this, m_aFile.Fat, aCipher);
			m_fOpenRead = true;
			return aStream;
		}
		///<summary>Opens a stream on the file for writing (encryption is automatic).
		/// Note: you must call Stream.Close() or Stream.Dispose() before you can open
		/// the same file again (from within a different thread, say).</summary>
		public Stream OpenWrite()
		{
			if (m_fOpenRead) throw new InvalidOperationException("SubDirEntry.OpenWrite: Already open for reading.");
			if (m_fOpenWrite) throw new InvalidOperationException("SubDirEntry.OpenWrite: Already open for writing.");
			if (_IsDirectory()) throw new InvalidOperationException("SubDirEntry.OpenWrite: Is directory.");
			CryBlockCipher aCipher = null;
			if ((this.Flags & SubDirEntryFlags.Encrypted) != 0)
			{
				aCipher = m_aFile.GetEncryptCipher();
			}
			// -1 means the entry has no chain. Opening for writing discards any existing data and
			// starts a new one-cluster chain with size 0.
			int nCluster = this.Cluster;
			if (nCluster != -1) m_aFile.Fat.DeleteChain(nCluster);
			nCluster = m_aFile.Fat.CreateChain();
			// set new cluster start
			this._SetCluster(nCluster);
			// set file size in entry to 0
			this._SetSize(0);
			SubWriteStream aStream = new SubWriteStream(this, m_aFile.Fat, aCipher);
			m_fOpenWrite = true;
			return aStream;
		}
		internal void CloseRead()
		{
			m_fOpenRead = false;
		}
		internal void CloseWrite(int nNewSize)
		{
			// Size, dir page, FAT and file are all persisted before the entry can be opened again.
			this._SetSize(nNewSize);
			m_aDirPage.WritePage();
			m_aFile.Fat.FlushFat();
			m_aFile.Flush();
			m_fOpenWrite = false;
		}
		///<summary>Deletes an entry. You must not call Delete() while there's an open
		/// stream on the entry.</summary>
		public void Delete()
		{
			// Children are deleted first, recursively, so their chains are freed before this
			// directory's own pages.
			if (this._IsDirectory())
			{
				SubDir aDir = this.SubDir;
				foreach (SubDirEntry aEntry in aDir.GetEntries())
				{
					aEntry.Delete();
				}
				m_aDir = null;
			}

			int nCluster = this.Cluster;
			if (nCluster != -1)
			{
				SubFat aFat = m_aFile.Fat;
				aFat.DeleteChain(nCluster);
				aFat.FlushFat();
			}

			// Zeroing sets Cluster to 0, which makes the slot Available again.
			Array.Clear(m_vbBytes, m_nOffset, 64);
			m_aDirPage.WritePage();
			m_aFile.Flush();
		}
		internal bool Available
		{
			// Cluster 0 marks a free slot. An entry without data holds -1, so an empty file still
			// occupies its slot.
			get	{ return this.Cluster == 0; }
		}
		internal void Init(byte[] vbEncodedName, SubDirEntryFlags nFlags, int nSize)
		{
			int nCluster = -1;
			// Only an exact Directory flag gets a chain at creation. Files start at -1 until
			// OpenWrite.
			if (nFlags == SubDirEntryFlags.Directory)
			{
				nCluster = m_aFile.Fat.CreateChain();
				m_aDir = new SubDir(m_aFile, nCluster, this, true);
			}
			this._SetCluster(nCluster);
			this._SetSize(nSize);
			this._SetFlags(nFlags);
			this._SetName(vbEncodedName);
			m_aDirPage.WritePage();
		}
		internal bool SameEncodedName(byte[] vbEncodedName)
		{
			// The length byte is compared first, then the raw bytes, so lookups are
			// case-sensitive.
			return (m_vbBytes[m_nOffset + 9] == vbEncodedName.Length &&
				SubUtil.SameBytes(m_vbBytes, m_nOffset + 10, vbEncodedName, 0, vbEncodedName.Length));
		}

		private void _SetCluster(int nCluster)
		{
			SubUtil.ConvertToBytes(m_vbBytes, m_nOffset, nCluster);
		}

		private void _SetSize(int nNewSize) {
			SubUtil.ConvertToBytes(m_vbBytes, m_nOffset + 4, nNewSize);
		}
		private void _SetFlags(SubDirEntryFlags nFlags)
		{
			m_vbBytes[m_nOffset + 8] = (byte)nFlags;
		}
		private bool _IsDirectory()
		{
			// Equality, not a bit test. Any extra flag bit means the entry is not treated as a
			// directory.
			return this.Flags == SubDirEntryFlags.Directory;
		}
		private void _SetName(byte[] vbEncodedName)
		{
			int nLen = vbEncodedName.Length;
			m_vbBytes[m_nOffset + 9] = (byte)nLen;
			Array.Clear(m_vbBytes, m_nOffset + 10, 54);
			Buffer.BlockCopy(vbEncodedName, 0, m_vbBytes, m_nOffset + 10, nLen);
		}
	}

}
