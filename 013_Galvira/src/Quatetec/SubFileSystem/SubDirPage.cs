/*
 * Holds one directory cluster in memory and exposes it as fixed 64 byte entry slots. Every
 * SubDirEntry of the page is a view over the same shared buffer at its own offset, so changes made
 * through an entry reach disk only when WritePage writes the whole buffer back to the page's
 * cluster.
 */
using System.IO;

namespace Quatetec.SubFileSystem
{
	/// <summary>
	/// A dir page of a directory within the file system.
	/// Each dir page occupies exactly 1 cluster, there can be several dir pages
	/// per directory.
	/// </summary>
	internal class SubDirPage
	{
		private SubDir m_aDir;
		private int m_nCluster;
		private byte[] m_vbDirPage;
		private SubDirEntry[] m_vaDirEntries;
		internal SubDirPage(SubDir aDir, int nCluster, bool fCreate)
		{
			m_aDir = aDir;
			m_nCluster = nCluster;
			int nClusterSize = m_aDir.File.Fat.ClusterSize;
			m_vbDirPage = new byte[nClusterSize];
			// A 4096 byte cluster gives 4096 / 64 = 64 slots.
			int nCount = nClusterSize / 64;
			m_vaDirEntries = new SubDirEntry[nCount];
			for (int i = 0 ; i < nCount ; i ++)
			{
				m_vaDirEntries[i] = new SubDirEntry(this, m_vbDirPage, i * 64);
			}
			// A new page is written out as all zeros, which marks each slot available because its
			// cluster field reads 0; an existing page is loaded from its cluster instead.
			if (fCreate)
				this.WritePage();
			else
				this.ReadPage();
		}
		internal SubDir Dir
		{
			get { return m_aDir; }
		}
		internal int Cluster
		{
			get { return m_nCluster; }
		}

		internal SubDirEntry GetEntry(byte[] vbEncodedName)
		{
			for (int i = 0 ; i < m_vaDirEntries.Length ; i++)
			{
				SubDirEntry aEntry = (SubDirEntry)m_vaDirEntries[i];
				if (aEntry.SameEncodedName(vbEncodedName)) return aEntry;
			}
			return null;
		}

		internal SubDirEntry AllocEntry(byte[] vbEncodedName, SubDirEntryFlags nFlags,
			int nSize)
		{
			for (int i = 0 ; i < m_vaDirEntries.Length ; i ++)
			{
				SubDirEntry aEntry = m_vaDirEntries[i];
				// The first free slot wins; null tells SubDir to append another page.
				if (aEntry.Available)
				{
					aEntry.Init(vbEncodedName, nFlags, nSize);
					return aEntry;
				}
			}
			return null;
		}
		internal void GetEntries(System.Collections.IList vaList)
		{
			for (int i = 0 ; i < m_vaDirEntries.Length ; i ++)
			{
				SubDirEntry aEntry = m_vaDirEntries[i];
				if (!aEntry.Available) vaList.Add(aEntry);
			}
		}
		internal void WritePage()
		{
			m_aDir.File.Fat.WriteCluster(m_nCluster, m_vbDirPage, 0);
		}
		internal void ReadPage()
		{
			m_aDir.File.Fat.ReadCluster(m_nCluster, m_vbDirPage, 0);
		}
	}

}
