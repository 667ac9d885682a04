/*
 * Maps a container file onto fixed-size clusters and tracks their chains in FAT pages kept in
 * memory. Cluster n lives at byte offset (n + 1) * cluster size, so the first cluster-size block
 * of the file is never addressed here. CreateFat must run first so page 0 exists. Callers then
 * allocate chains with CreateChain and AppendChain, walk them with FollowChain, free them with
 * DeleteChain, and persist modified pages with FlushFat. The file length grows and shrinks with
 * the highest cluster in use.
 */
using System;
using System.IO;
using System.Collections;

namespace Quatetec.SubFileSystem
{
	/// <summary>
	/// A file allocation table for a file system.
	/// Each FAT entry is 32 bit, organized in pages.
	/// Like this:
	/// 'xx' is the cluster status (see below), and 'ncl' stands for the
	/// next cluster in the chain.
	///
	/// [xx ncl ncl ncl][xx ncl ncl ncl] ... FatPage 0
	/// [xx ncl ncl ncl][xx ncl ncl ncl] ... FatPage 1
	/// and so on...
	///
	/// xx:
	///   ff - end of chain
	///   00 - unallocated cluster, unused
	///   01 - cluster is started and continued
	///   other values - reserved
	/// </summary>
	internal class SubFat
	{
		private SubFile m_aSubFile;
		private FileStream m_aFileStream;
		private long m_nFileSize;
		private int m_nClusterSize;
		private int m_nClusterShift;
		private int m_nClusterMask;
		private int m_nClusterCount;
		private ArrayList m_vaFatPages;
		private int m_nFatPageEntryCount;
		private int m_nLastClusterAllocated;
		internal SubFat(FileStream aFile, int nClusterSize, SubFile aSubFile)
		{
			m_aFileStream = aFile;
			m_aSubFile = aSubFile;
			// Any size not listed, such as 3000, falls back to 512 bytes.
			switch (nClusterSize)
			{
				case 1024: m_nClusterShift = 10; break;
				case 2048: m_nClusterShift = 11; break;
				case 4096: m_nClusterShift = 12; break;
				case 8192: m_nClusterShift = 13; break;
				case 16384: m_nClusterShift = 14; break;
				case 32768: m_nClusterShift = 15; break;
				case 65536: m_nClusterShift = 16; break;
				default:
					m_nClusterShift = 9;
					nClusterSize = 512;
					break;
			}
			m_nClusterSize = nClusterSize;
			m_nClusterMask = nClusterSize - 1;
			m_vaFatPages = new ArrayList();
			// Each FAT entry is 4 bytes, so a 4096 byte cluster holds 1024 entries per FAT page.
			m_nFatPageEntryCount = m_nClusterSize / 4;
		}
		internal void CreateFat()
		{
			SubFatPage aFatPage = new SubFatPage(this, 0 /* nCluster */);
			m_vaFatPages.Add(aFatPage);
			_EnsureClusterCount(1);
		}
		internal void FlushFat()
		{
			foreach (SubFatPage aFatPage in m_vaFatPages)
				aFatPage.Flush();
		}
		internal int ClusterSize
		{
			get {return m_nClusterSize; }
		}
		internal int CreateChain()
		{
			return _AllocCluster();
		}
		internal void DeleteChain(int nCluster)
		{
			while (nCluster != -1)
			{
				nCluster = _FreeCluster(nCluster);
			}
			_TrimFat();
		}
		internal int FollowChain(int nCluster)
		{
			SubFatPage aFatPage = _GetFatPage(nCluster);
			int nNextCluster = aFatPage.NextCluster(nCluster);
			// A link to a cluster whose status is 0 points at a freed cluster; the chain is cut at
			// the current cluster, the change is flushed at once and -1 is returned as end of
			// chain.
			if (nNextCluster != -1)
			{
				SubFatPage aNFatPage = _GetFatPage(nNextCluster);
				byte nNStatus = aNFatPage.GetClusterStatus(nNextCluster);
				if (nNStatus == 0)
				{
					aFatPage.SetEndOfChain(nCluster);
					this.FlushFat();
					nNextCluster = -1;
				}
			}
			return nNextCluster;
		}
		internal int AppendChain(int nLastCluster)
		{
			int nNewCluster = _AllocCluster();
			SubFatPage aFatPage = _GetFatPage(nLastCluster);
			aFatPage.ChainCluster(nLastCluster, nNewCluster);
			return nNewCluster;
		}
		internal void ReadCluster(int nCluster, byte[] vbBuffer, int nOffset)
		{
			// Example: with 4096 byte clusters, cluster 2 is read from offset 12288; a short read,
			// such as one past the end of the file, throws IOException.
			long nPos = (long)(nCluster + 1) * m_nClusterSize;
			m_aFileStream.Seek(nPos, System.IO.SeekOrigin.Begin);
			int nSize = m_aFileStream.Read(vbBuffer, nOffset, m_nClusterSize);
			if (nSize != m_nClusterSize) throw new IOException();
		}
		internal void WriteCluster(int nCluster, byte[] vbBuffer, int nOffset)
		{
			long nPos = (long)(nCluster + 1) * m_nClusterSize;
			// A write failure is reported to the owning SubFile and rethrown, and the change
			// notification in the finally block runs whether or not the write succeeded.
			try
			{
				m_aFileStream.Seek(nPos, System.IO.SeekOrigin.Begin);
				m_aFileStream.Write(vbBuffer, nOffset, m_nClusterSize);
			}
			catch (Exception)
			{
				m_aSubFile.NotifyOfWriteErrors();
				throw;
			}
			finally
			{
				m_aSubFile.NotifyOfChange();
			}
		}

		private SubFatPage _AddFatPage()
		{
			int nCluster = _AddCluster();
			SubFatPage aFatPage = new SubFatPage(this, nCluster);
			m_vaFatPages.Add(aFatPage);
			// The previous last page's own entry is linked to the new page's cluster, so FAT pages
			// form a chain of their own; _TrimFat ends this chain again when it drops pages.
			SubFatPage aFatPage2 = (SubFatPage)m_vaFatPages[m_vaFatPages.Count - 2];
			aFatPage2.ChainCluster(aFatPage2.Cluster, nCluster);
			return aFatPage;
		}
		private int _AddCluster()
		{
			int nCluster = m_nClusterCount;
			_EnsureClusterCount(nCluster + 1);
			return nCluster;
		}
		private SubFatPage _GetFatPage(int nCluster)
		{
			int nFatPage = nCluster / m_nFatPageEntryCount;
			return (SubFatPage)m_vaFatPages[nFatPage];
		}
		private int _AllocCluster()
		{
			// be optimistic and try heruistics first:
			int nCluster = m_nLastClusterAllocated + 1;
			// The search starts just after the last allocated cluster, scans the rest of that FAT
			// page, then each later page from its first slot, adding a new page once the index
			// passes the list. Example: with 1024 entries per page and 1023 last allocated, the
			// search starts at cluster 1024 on page 1.
			int nFatPage = nCluster / m_nFatPageEntryCount;
			while (true) {
				SubFatPage aFatPage;
				if (nFatPage >= m_vaFatPages.Count)
					aFatPage = this._AddFatPage();
				else
					aFatPage = (SubFatPage)m_vaFatPages[nFatPage];
				int nNewCluster = aFatPage.AllocCluster(nCluster);
				if (nNewCluster >= 0) {
					_EnsureClusterCount(nNewCluster + 1);
					m_nLastClusterAllocated = nNewCluster;
					return m_nLastClusterAllocated;
				} else {
					nFatPage++;
					nCluster = nFatPage * m_nFatPageEntryCount;
				}
			}
		}
		private int _FreeCluster(int nCluster)
		{
			SubFatPage aFatPage = _GetFatPage(nCluster);
			int nNextCluster = aFatPage.NextCluster(nCluster);
			aFatPage.FreeCluster(nCluster);
			// Resetting the hint makes the next allocation scan again from cluster 1, so freed
			// clusters near the start get reused.
			m_nLastClusterAllocated = 0;
			return nNextCluster;
		}
		private void _TrimFat()
		{
			while (true) {
				int nFatPage = m_vaFatPages.Count - 1;
				SubFatPage aFatPage = (SubFatPage)m_vaFatPages[nFatPage];
				int nMaxClusterUsed = aFatPage.MaxClusterUsed();
				// A trailing page is dropped while its highest used entry is only its own cluster;
				// page 0 is always kept. The file is then cut to just past the highest used
				// cluster, and the kept page's own entry is set back to end of chain so it no
				// longer links to a dropped page.
				if (nFatPage == 0 || nMaxClusterUsed > aFatPage.Cluster) {
					// never trim to 0! File will then get damaged when appending chain
					// afterwards
					this._TrimClusterCount(nMaxClusterUsed + 1);
					aFatPage.SetEndOfChain(aFatPage.Cluster);
					break;
				}
				m_vaFatPages.RemoveAt(nFatPage);
			}
		}
		private void _EnsureClusterCount(int nClusterCount)
		{
			if (nClusterCount > m_nClusterCount) {
				this._SetFileSize(nClusterCount);
			}
		}
		private void _TrimClusterCount(int nClusterCount)
		{
			if (nClusterCount < m_nClusterCount) {
				this._SetFileSize(nClusterCount);
			}
		}
		private void _SetFileSize(int nNewClusterCount)
		{
			try
			{
				long nSize = (long)(1 + nNewClusterCount) * m_nClusterSize;
				m_aFileStream.Seek(0, System.IO.SeekOrigin.Begin);
				m_aFileStream.SetLength(nSize);
				m_nClusterCount = nNewClusterCount;
				m_nFileSize = nSize;
			}
			catch
			{
				m_aSubFile.NotifyOfWriteErrors();
				// A failed shrink is only reported and swallowed, leaving the recorded cluster
				// count unchanged; a failed grow is rethrown.
				if (nNewClusterCount >= m_nClusterCount) { throw; }
			}
			finally
			{
				m_aSubFile.NotifyOfChange();
			}
		}
	}

	/// <summary>
	/// A fat page, each fat page occupies one cluster in the Fat.
	/// </summary>
	internal class SubFatPage
	{
		private SubFat m_aFat;
		private int m_nCluster;
		private byte[] m_vbFatPage;
		private int m_nEntryCount;
		private int m_nEntryMask;
		private bool m_fDirty;
		internal SubFatPage(SubFat aFat, int nCluster)
		{
			m_aFat = aFat;
			m_nCluster = nCluster;
			m_vbFatPage = new byte[m_aFat.ClusterSize];
			// First entry is marked as end of chain
			m_vbFatPage[0] = 0xff;
			// Because slot 0 holds 0xff, the cluster storing this page is never handed out by
			// AllocCluster.
			m_nEntryCount = m_aFat.ClusterSize >> 2;
			m_nEntryMask = m_nEntryCount - 1; // Has only 1 bits
			m_fDirty = true;
		}
		internal void SetDirty()
		{
			m_fDirty = true;
		}
		internal int Cluster
		{
			get { return m_nCluster; }
		}
		internal void Write()
		{
			m_aFat.WriteCluster(m_nCluster, m_vbFatPage, 0);
			m_fDirty = false;
		}
		internal void Flush()
		{
			if (m_fDirty) this.Write();
		}
		internal int NextCluster(int nCluster)
		{
			// The mask picks the slot within this page: with 1024 entries, cluster 1500 is slot
			// 476 at byte offset 1904. Status 1 means linked and 0xff end of chain; any other
			// status throws.
			int nOffset = (nCluster & m_nEntryMask) << 2;
			byte nStatus = m_vbFatPage[nOffset];
			if (nStatus == 1) return _GetEntry(m_vbFatPage, nOffset);
			else if (nStatus == 0xff) return -1;
			throw new ApplicationException("Illegal cluster status!");
		}
		internal void ChainCluster(int nThisCluster, int nNextCluster)
		{
			int nOffset = (nThisCluster & m_nEntryMask) << 2;
			// Only a cluster that currently ends a chain may be linked onward; its status becomes
			// 1 and the next cluster number fills the following three bytes.
			if (m_vbFatPage[nOffset] != 0xff) throw new ApplicationException("Can only chain cluster to end of chain!");
			m_vbFatPage[nOffset++] = 1;
			_SetEntry(m_vbFatPage, nOffset, nNextCluster);
			this.SetDirty();
		}
		internal void SetEndOfChain(int nCluster)
		{
			int nOffset = (nCluster & m_nEntryMask) << 2;
			if (m_vbFatPage[nOffset] != 0xff) {
				m_vbFatPage[nOffset++] = 0xff;
				m_vbFatPage[nOffset++] = 0;
				m_vbFatPage[nOffset++] = 0;
				m_vbFatPage[nOffset] = 0;
				this.SetDirty();
			}
		}
		internal int AllocCluster(int nStartCluster)
		{
			int nOffset = (nStartCluster & m_nEntryMask) << 2;
			int nSize = m_aFat.ClusterSize;
			for (; nOffset < nSize; nOffset += 4)
			{
				// A free slot is claimed by marking it end of chain; its cluster number is the
				// page's own cluster plus the slot index.
				if (m_vbFatPage[nOffset] == 0)
				{
					m_vbFatPage[nOffset] = 0xff;
					this.SetDirty();
					return m_nCluster + (nOffset >> 2);
				}
			}
			return -1;
		}
		internal void FreeCluster(int nCluster)
		{
			int nOffset = (nCluster & m_nEntryMask) << 2;
			m_vbFatPage[nOffset + 0] = 0;
			m_vbFatPage[nOffset + 1] = 0;
			m_vbFatPage[nOffset + 2] = 0;
			m_vbFatPage[nOffset + 3] = 0;
			this.SetDirty();
		}
		internal int MaxClusterUsed()
		{
			int nSize = m_vbFatPage.Length - 4;
			while (nSize >= 0)
			{
				if (m_vbFatPage[nSize] != 0) break;
				nSize -= 4;
			}
			return m_nCluster + (nSize >> 2);
		}
		internal byte GetClusterStatus(int nCluster)
		{
			int nOffset = (nCluster & m_nEntryMask) << 2;
			return m_vbFatPage[nOffset];
		}

		private static int _GetEntry(byte[] vb, int nOffset)
		{
			// Next cluster numbers are stored as 24 bit little endian values in bytes 1 to 3, so
			// only the low 24 bits of a cluster number survive _SetEntry.
			return vb[nOffset + 1] | (vb[nOffset + 2] << 8) | (vb[nOffset + 3] << 16);
		}
		private static void _SetEntry(byte[] vb, int nOffset, int nValue)
		{
			vb[nOffset++] = (byte)nValue; nValue >>= 8;
			vb[nOffset++] = (byte)nValue; nValue >>= 8;
			vb[nOffset] = (byte)nValue;
		}
	}
}
