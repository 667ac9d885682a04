using System;
using System.Text;
using System.IO;
using System.Collections;
using Quatetec.Crypto;

namespace Quatetec.SubFileSystem
{
	/// <summary>
	/// A directory of the file system.
	/// A directory consists of one or more dir pages, each occupying one cluster
	/// and holding consecutive 64 byte directory entries.
	/// </summary>
	public class SubDir
	{
		private SubFile m_aFile;
		private SubDirEntry m_aMyDirEntry;
		private ArrayList m_vaDirPages;
		/// <summary>
		/// With fCreate, one empty page is written at nCluster. Otherwise every page is loaded by
		/// following the FAT chain until -1.
		/// </summary>
		internal SubDir(SubFile aFile, int nCluster, SubDirEntry aMyDirEntry, bool fCreate)
		{
			m_aFile = aFile;
			m_aMyDirEntry = aMyDirEntry;
			m_vaDirPages = new ArrayList();
			if (fCreate)
			{
				SubDirPage aDirPage = new SubDirPage(this, nCluster, true);
				m_vaDirPages.Add(aDirPage);
			}
			else
			while (nCluster != -1)
			{
				SubDirPage aDirPage = new SubDirPage(this, nCluster, false);
				m_vaDirPages.Add(aDirPage);
				nCluster = aFile.Fat.FollowChain(nCluster);
			}
		}

		internal SubFile File
		{
			get	{ return m_aFile; }
		}
		///<summary>Creates a new directory entry.</summary>
		///<param name="sName">The alphanumeric name of the entry. Can be 54
		/// characters long at most.</param>
		///<param name="nFlags">If SubDirEntryFlags.Directory is specified
		/// the directory entry describes a subdirectory. Otherwise it's
		/// a normal file. You can open a file with SubDirEntry.OpenRead()
		/// or SubDirEntry.OpenWrite. Use SubDirEntryFlags.Encrypted to specify
		/// that the file is encrypted.</param>
		public SubDirEntry CreateEntry(string sName, SubDirEntryFlags nFlags)
		{
			// An encrypted entry needs a file cipher. Directory must stand alone and cannot be
			// combined with other flags.
			if ((nFlags & SubDirEntryFlags.Encrypted) != 0 && m_aFile.Cipher == SubFileCipher.None)
				throw new InvalidOperationException("SubDir.CreateEntry");
			if (((nFlags & SubDirEntryFlags.Directory) != 0) && (nFlags != SubDirEntryFlags.Directory))
				throw new ArgumentException("SubDir.CreateEntry");
			if (sName == null)
				throw new ArgumentNullException("SubDir.CreateEntry");
			if (sName.Length == 0)
				throw new ArgumentException("SubDir.CreateEntry");

			byte[] vbEncodedName = Encoding.UTF8.GetBytes(sName);
			// The limit is in UTF-8 bytes, not characters. 54 is what remains of a 64-byte entry
			// after its 10 header bytes, so 18 three-byte characters already reach it.
			if (vbEncodedName.Length > 54)
				throw new ArgumentException("SubDir.CreateEntry");

			// Names must be unique within the directory, and the match is byte-exact.
			SubDirEntry aEntry = _FindEntry(vbEncodedName);
			if (aEntry != null)
				throw new InvalidOperationException("SubDir.CreateEntry");

			SubDirEntry aNew = InternalCreateEntry(vbEncodedName, nFlags, 0 /* nSize */);
			// Allocation may have changed FAT pages as well as dir pages. Both are flushed before
			// returning.
			m_aFile.Fat.FlushFat();
			m_aFile.Flush();
			return aNew;
		}
		/// <summary>
		/// Uses the first free slot on any page. If every page is full, a cluster is appended to
		/// the directory's chain. The new page is written zeroed, so allocating on it succeeds. No
		/// flush happens here.
		/// </summary>
		internal SubDirEntry InternalCreateEntry(byte[] vbEncodedName,
			SubDirEntryFlags nFlags, int nSize)
		{
			SubDirEntry aEntry = null;
			foreach (SubDirPage aDirPage in m_vaDirPages)
			{
				aEntry = aDirPage.AllocEntry(vbEncodedName, nFlags, nSize);
				if (aEntry != null) return aEntry;
			}
			SubDirPage aLast = (SubDirPage)m_vaDirPages[m_vaDirPages.Count - 1];
			int nCluster = aLast.Cluster;
			int nNewCluster = m_aFile.Fat.AppendChain(nCluster);
			SubDirPage aDirPage2 = new SubDirPage(this, nNewCluster, true /* fCreate */);
			m_vaDirPages.Add(aDirPage2);
			aEntry = aDirPage2.AllocEntry(vbEncodedName, nFlags, nSize);
			return aEntry;
		}
		///<summary>Gets the entry with the specified name, or null if it
		/// doesn't exist.
		/// Example: Get the 'Documents' directory in the rot dir
		///  aAppDir.SubDir.GetEntry('Documents').SubDir;
		///
		/// Example: Fetch the 'Doc.txt' in the directory
		///  aDirFile.GetEntry('Doc.txt').OpenRead();
		/// </summary>
		///<param name="sName">The alphanumeric name of the entry. Can be 54
		/// characters long at most.</param>
		public SubDirEntry GetEntry(string sName)
		{
			if (sName == null)
				throw new ArgumentNullException("SubDir.GetEntry");
			if (sName == "")
				throw new ArgumentException("SubDir.GetEntry");

			// No length check, so a name over 54 bytes is simply not found.
			byte[] vbEncodedName = System.Text.Encoding.UTF8.GetBytes(sName);
			return _FindEntry(vbEncodedName);
		}
		///<summary>Deletes the entry with the specified name.</summary>
		///<param name="sName">The alphanumeric name of the entry to be
		///deleted.</param>
		///<returns>
		/// 'true' if the entry was deleted successfully, else 'false' (the entry
		/// didn't exist.</returns>
		public bool DeleteEntry(string sName)
		{
			if (sName == null)
				throw new ArgumentNullException("SubDir.DeleteEntry");
			if (sName.Length == 0)
				throw new ArgumentException("SubDir.DeleteEntry");

			byte[] vbEncodedName = System.Text.Encoding.UTF8.GetBytes(sName);
			SubDirEntry aEntry = _FindEntry(vbEncodedName);
			if (aEntry != null)
			{
				aEntry.Delete();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only occupied slots, in page order and then slot order.
		/// </summary>
		public IList GetEntries()
		{
			ArrayList aList = new ArrayList();
			foreach (SubDirPage aDirPage in m_vaDirPages)
				aDirPage.GetEntries(aList);
			return aList;
		}

		private SubDirEntry _FindEntry(byte[] vbEncodedName)
		{
			SubDirEntry aRetEntry = null;
			foreach (SubDirPage aDirPage in m_vaDirPages)
			{
				aRetEntry = aDirPage.GetEntry(vbEncodedName);
				if (aRetEntry != null) break;
			}
			return aRetEntry;
		}
	}
}
