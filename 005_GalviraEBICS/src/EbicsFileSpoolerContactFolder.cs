// EbicsFileSpoolerContactFolder, the contacts of a spooler folder kept in its hidden
// ".contacts" sub folder (used where no global contact folder is configured).
namespace Galvira.EBICS
{
	using System;
	using System.IO;

	//----------------------------------------------------------------------------------------
	public class EbicsFileSpoolerContactFolder : EbicsContactFolder
	{
		public const string FOLDERNAME = ".contacts";

		public EbicsFileSpoolerContactFolder(EbicsFileSpoolerFolder aSpoolerFolder)
			: base(Path.Combine((aSpoolerFolder ?? throw new ArgumentNullException("aSpoolerFolder")).FolderPath, FOLDERNAME))
		{
		}
	}
}
