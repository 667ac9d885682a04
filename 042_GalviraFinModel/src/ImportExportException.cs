/*
 * Exception that carries an ImportExportResultCode alongside its message and inner exception; the
 * code defaults to BadFile.
 */
using System;

namespace Galvira.FinModel
{
	public class ImportExportException : Exception
	{
		private ImportExportResultCode	m_nResultCode;

		public ImportExportException(ImportExportResultCode nResultCode = ImportExportResultCode.BadFile, string sErrorText = null, Exception aInnerException = null) 
			: base(sErrorText, aInnerException)
		{
			m_nResultCode = nResultCode;
		}

		public ImportExportResultCode ResultCode => m_nResultCode;
	}
}
