/*
 * Builds and holds the description of an outgoing email, which is passed to App.LaunchEMail.
 * CreateSupportEmail fills one from the registered App's manifest, appends the app info line to
 * the body, and can attach the current log file.
 */
using System;
using System.Collections.Generic;
using System.IO;

/////////////////////////////////////////////////////////////////////////////

namespace Galvira.AppBase
{
	/////////////////////////////////////////////////////////////////////////
	// Public AppEmail

	public class  AppEmail
	{
		// Static 

		public static AppEmail  CreateSupportEmail(string sBodyText, bool fIncludeAppLog = true)
		{
			// Returns null when the manifest has no support address. Otherwise the body becomes
			// the given text (null counts as empty), two line breaks, then AppInfo.
			App						aApp = App.Singleton;
			Galvira.AppBase.AppManifest	aManifest = aApp.Manifest;

			if (String.IsNullOrEmpty(aManifest.AppSupportEMail))
			{
				return null;
			}

			AppEmail		aEmail;
			string			sAttachmentFile;
			byte[]			vbAttachmentData;
			AppEmailAttachment	aAttachment;

			aEmail = new AppEmail();
			aEmail.ReceipientEmail = aManifest.AppSupportEMail;
			aEmail.ReceipientName  = String.Format("{0} Support", aManifest.AppPublisher);

			aEmail.Subject         = String.Format("{0} {1} Support", aManifest.AppFullName, aApp.PlatformName);

			if (sBodyText == null)
			{
				sBodyText = String.Empty;
			}
			sBodyText += Environment.NewLine + Environment.NewLine;
			sBodyText += aApp.AppInfo;
			aEmail.BodyText = sBodyText;

			if (fIncludeAppLog)
			{
				// Reading the log is best-effort: any failure leaves the email without the
				// attachment instead of failing the whole call.
				try
				{
					sAttachmentFile = aApp.Logging.FileName;
					if (!String.IsNullOrEmpty(sAttachmentFile))
					{
						if (File.Exists(sAttachmentFile))
						{
							vbAttachmentData = File.ReadAllBytes(sAttachmentFile);

							aAttachment = new AppEmailAttachment();
							aAttachment.FileName    = Path.GetFileName(sAttachmentFile);
							aAttachment.FileContent = vbAttachmentData;

							aEmail.Attachments.Add(aAttachment);
						}
					}
				}
				catch
				{
				}
			}

			return aEmail;
		}


		public static bool  HasSupportEmail
		{
			get
			{
				// Lets callers hide support actions when CreateSupportEmail would return null.
				return !String.IsNullOrEmpty(App.Singleton.Manifest.AppSupportEMail);
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Accessors

		public string  ReceipientEmail
		{
			get
			{
				return m_sReceipientEmail;
			}
			set
			{
				m_sReceipientEmail = value;
			}
		}


		public string  ReceipientName
		{
			get
			{
				return m_sReceipientName;
			}
			set
			{
				m_sReceipientName = value;
			}
		}


		public string  Subject
		{
			get
			{
				return m_sSubject;
			}
			set
			{
				m_sSubject = value;
			}
		}


		public string  BodyText
		{
			get
			{
				return m_sBodyText;
			}
			set
			{
				m_sBodyText = value;
			}
		}


		public bool  HasAttachments
		{
			get
			{
				return m_vAttachments.Count > 0;
			}
		}


		public bool  HasEncryptedAttachments
		{
			get
			{
				// True as soon as any attachment is flagged as encrypted; false when there are no
				// attachments.
				foreach (AppEmailAttachment aAttachment in m_vAttachments)
				{
					if (aAttachment.IsEncrypted)
					{
						return true;
					}
				}
				return false;
			}
		}


		public IList<AppEmailAttachment>  Attachments
		{
			get
			{
				// Returns the live list, so attachments are added to it directly.
				return m_vAttachments;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private	List<AppEmailAttachment>	m_vAttachments = new List<AppEmailAttachment>();

		private	string				m_sReceipientEmail;
		private	string				m_sReceipientName;
		private	string				m_sSubject;
		private	string				m_sBodyText;
	}
}
