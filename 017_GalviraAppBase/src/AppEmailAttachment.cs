/////////////////////////////////////////////////////////////////////////////

namespace Galvira.AppBase
{
	/////////////////////////////////////////////////////////////////////////
	// Public AppEmailAttachment

	public class  AppEmailAttachment
	{
		// Accessors

		public string  FileName
		{
			get
			{
				return m_sFileName;
			}
			set
			{
				m_sFileName = value;
			}
		}

		/// <summary>
		/// Holds the whole file in memory; CreateSupportEmail fills it with the log file's bytes.
		/// </summary>
		public byte[]  FileContent
		{
			get
			{
				return m_vbFileContent;
			}
			set
			{
				m_vbFileContent = value;
			}
		}


		/// <summary>
		/// A plain flag set by whoever creates the attachment; AppEmail.HasEncryptedAttachments
		/// reports whether any attachment carries it.
		/// </summary>
		public bool  IsEncrypted
		{
			get
			{
				return m_fIsEncrypted;
			}
			set
			{
				m_fIsEncrypted = value;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private	string  m_sFileName;
		private	byte[]	m_vbFileContent;
		private	bool	m_fIsEncrypted;
	}
}
