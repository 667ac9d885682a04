// EbicsFileSpoolerException, thrown where the spooler cannot lock or fill a folder.
namespace Galvira.EBICS
{
	using System;

	//----------------------------------------------------------------------------------------
	public class EbicsFileSpoolerException : EbicsException
	{
		public EbicsFileSpoolerException() : base("The spooler folder is in use.")
		{
		}

		public EbicsFileSpoolerException(string sMessage) : base(sMessage)
		{
		}
	}
}
