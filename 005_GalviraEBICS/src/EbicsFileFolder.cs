// EbicsFileFolder, a folder of the EBICS file spooler (boxes per host and partner)
// with its files named by EbicsFileName, a lock file while the spooler works in it, and the
// names of its hidden control files.
namespace Galvira.EBICS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Galvira.EBICS.Core;

	//----------------------------------------------------------------------------------------
	public class EbicsFileFolder
	{
		/// <summary>The access control list of a protected folder.</summary>
		protected const string ACCESSFILENAME = ".access";
		/// <summary>The journal of successful spooler runs of a partner.</summary>
		protected const string OKAYFILENAME = ".okay";
		private const string LOCKFILENAME = ".lock";

		private readonly string m_sFolderPath;
		private FolderLock m_aLock;

		//------------------------------------------------------------------------------------
		public EbicsFileFolder(string sFolderPath)
		{
			if (string.IsNullOrEmpty(sFolderPath)) throw new ArgumentException("sFolderPath");
			m_sFolderPath = Path.GetFullPath(sFolderPath).TrimEnd(Path.DirectorySeparatorChar);
		}

		public string FolderPath
		{
			get { return m_sFolderPath; }
		}

		public string FolderName
		{
			get { return Path.GetFileName(m_sFolderPath); }
		}

		public bool Exists
		{
			get { return Directory.Exists(m_sFolderPath); }
		}

		//------------------------------------------------------------------------------------
		public EbicsFileFolder GetSubFolder(string sName, bool fCreate)
		{
			string sPath = Path.Combine(m_sFolderPath, sName);
			if (fCreate)
			{
				Directory.CreateDirectory(sPath);
			}
			return new EbicsFileFolder(sPath);
		}

		public EbicsFileFolder[] GetSubFolders()
		{
			List<EbicsFileFolder> vFolders = new List<EbicsFileFolder>();
			if (Exists)
			{
				string[] vsPaths = Directory.GetDirectories(m_sFolderPath);
				Array.Sort(vsPaths, StringComparer.Ordinal);
				foreach (string sPath in vsPaths)
				{
					vFolders.Add(new EbicsFileFolder(sPath));
				}
			}
			return vFolders.ToArray();
		}

		//------------------------------------------------------------------------------------
		/// <summary>Takes the folder's lock file; false where another holds it.</summary>
		public bool Lock()
		{
			if (m_aLock != null && m_aLock.IsLocked) return false;
			m_aLock = new FolderLock(m_sFolderPath, LOCKFILENAME);
			return m_aLock.Lock();
		}

		public void Unlock()
		{
			if (m_aLock == null) throw new InvalidOperationException("EbicsFileFolder::Unlock");
			m_aLock.Unlock();
			m_aLock = null;
		}

		//------------------------------------------------------------------------------------
		public string GetFilePath(EbicsFileName aFileName)
		{
			if (aFileName == null) throw new ArgumentNullException("aFileName");
			return Path.Combine(m_sFolderPath, aFileName.FileSystemFileName);
		}

		/// <summary>True where the file is there, plain or encrypted.</summary>
		public bool FileExists(EbicsFileName aFileName)
		{
			if (aFileName == null) throw new ArgumentNullException("aFileName");
			string sPath = Path.Combine(m_sFolderPath, (aFileName.IsHidden ? "." : "") + aFileName.FileName);
			return File.Exists(sPath) || File.Exists(sPath + EbicsFileName.ENCRYPTEDFILENAMESUFFIX);
		}

		/// <summary>Deletes the file, plain and encrypted.</summary>
		public void Delete(EbicsFileName aFileName)
		{
			if (aFileName == null) throw new ArgumentNullException("aFileName");
			string sPath = Path.Combine(m_sFolderPath, (aFileName.IsHidden ? "." : "") + aFileName.FileName);
			File.Delete(sPath);
			File.Delete(sPath + EbicsFileName.ENCRYPTEDFILENAMESUFFIX);
		}

		//------------------------------------------------------------------------------------
		/// <summary>The folder's files from tFromDate on (default: all), of the order type, account and
		/// suffix where given (null: any), the hidden ones or the visible ones; sorted by name.</summary>
		public EbicsFileName[] GetFiles(DateTime tFromDate, string sOrderType, EbicsAccountInfo aAccount, string sSuffix, bool fHidden)
		{
			List<EbicsFileName> vFiles = new List<EbicsFileName>();
			if (!Exists) return vFiles.ToArray();
			foreach (string sPath in Directory.GetFiles(m_sFolderPath))
			{
				string sName = Path.GetFileName(sPath);
				if (sName == LOCKFILENAME || sName == ACCESSFILENAME || sName == OKAYFILENAME) continue;
				EbicsFileName aFileName;
				try
				{
					aFileName = EbicsFileName.ParseFileName(sName);
				}
				catch (ArgumentException)
				{
					continue;
				}
				if (aFileName.IsHidden != fHidden) continue;
				if (sSuffix != null && !string.Equals(aFileName.Suffix, sSuffix, StringComparison.OrdinalIgnoreCase)) continue;
				if (sOrderType != null && aFileName.OrderType != sOrderType) continue;
				if (tFromDate != default(DateTime) && aFileName.Date.Date < tFromDate.Date) continue;
				if (aAccount != null && !_SameAccount(aAccount, aFileName.Account)) continue;
				aFileName.ByteSize = new FileInfo(sPath).Length;
				vFiles.Add(aFileName);
			}
			vFiles.Sort();
			return vFiles.ToArray();
		}

		/// <summary>The latest date of the folder's files of the order type and account (MinValue: none).</summary>
		public DateTime GetMaxDate(string sOrderType, EbicsAccountInfo aAccount)
		{
			DateTime tMax = DateTime.MinValue;
			foreach (EbicsFileName aFileName in GetFiles(default(DateTime), sOrderType, aAccount, null, false))
			{
				if (aFileName.Date > tMax) tMax = aFileName.Date;
			}
			return tMax;
		}

		private static bool _SameAccount(EbicsAccountInfo aAccount, EbicsAccountInfo aFileAccount)
		{
			if (aFileAccount == null) return false;
			if (aAccount.IBAN != null) return aAccount.IBAN == aFileAccount.IBAN;
			return aAccount.AcctNo == aFileAccount.AcctNo && aAccount.BankCode == aFileAccount.BankCode;
		}

		public override string ToString()
		{
			return m_sFolderPath;
		}
	}
}
