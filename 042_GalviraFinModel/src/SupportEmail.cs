/*
 * Builds support emails, optionally carrying a saved online trace as an attachment.
 * CreateTraceEmail and CreateTraceAttachment load the trace data once and choose the attachment
 * form by trace type. Application logs are attached as raw bytes. Other traces go through
 * SupportEmailAttachment, which zips the text, encrypts it with a fresh AES key, wraps that key
 * with the RSA public key from the app manifest and serialises header and content into one byte
 * array. Without a public key the trace falls back to plain text, and SupportEmailAttachment can
 * also parse its byte layout back and decrypt it.
 */
using System;
using System.IO.Compression;
using System.Text;

using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Json;

namespace Galvira.FinModel
{
	public static class SupportEmail
	{
		public static AppEmail CreateSupportEmail(string sBodyText)
		{
			// A null or empty body is replaced by the localized default support text.
			if (string.IsNullOrEmpty(sBodyText))
			{
				sBodyText = Txt.Get("SupportEmail_BodyText");
			}
			return AppEmail.CreateSupportEmail(sBodyText, true);
		}


		public static AppEmail CreateTraceEmail(OnlineTrace aTrace)
		{
			if (aTrace == null)
			{
				return null;
			}

			OnlineTraceData tTraceData = aTrace.LoadTraceData();
			if (tTraceData == null)
			{
				return null;
			}

			// The flag handed to AppEmail.CreateSupportEmail is false only for AppLog traces,
			// matching the attachment choice made below.
			bool tIsAttachmentEncrypted = false;
			string sBody;
			sBody = Txt.Get("SupportEmail_TraceBodyText") + Environment.NewLine;
			sBody += Environment.NewLine;
			sBody += aTrace.Title + Environment.NewLine;
			sBody += Environment.NewLine;
			sBody += tTraceData.DocketItems.DocketToString() + Environment.NewLine;
			sBody += Environment.NewLine;
			if (aTrace.Type != OnlineTraceType.AppLog)
			{
				tIsAttachmentEncrypted = true;
			}

			AppEmail tTraceEmail = AppEmail.CreateSupportEmail(sBody, tIsAttachmentEncrypted);
			if (tTraceEmail == null)
			{
				return null;
			}

			AppEmailAttachment tTraceAttachment;
			if (aTrace.Type == OnlineTraceType.AppLog)
			{
				tTraceAttachment = _CreateErrorLogAttachment(aTrace, tTraceData);
			}
			else
			{
				tTraceAttachment = _CreateTraceAttachment(aTrace, tTraceData);
			}
			tTraceEmail.Attachments.Add(tTraceAttachment);

			return tTraceEmail;
		}

		public static AppEmailAttachment CreateTraceAttachment(OnlineTrace aTrace)
		{
			OnlineTraceData tTraceData = aTrace.LoadTraceData();
			if (tTraceData == null)
			{
				return null;
			}

			if (aTrace.Type == OnlineTraceType.AppLog)
			{
				return _CreateErrorLogAttachment(aTrace, tTraceData);
			}
			else
			{
				return _CreateTraceAttachment(aTrace, tTraceData);
			}
		}


		private static AppEmailAttachment _CreateErrorLogAttachment(OnlineTrace aTrace, OnlineTraceData aTraceData)
		{
			// Error logs are not encrypted or zipped
			AppManifest tManifest = App.Singleton.Manifest;
			AppEmailAttachment tTraceAttachment = new AppEmailAttachment()
			{
				FileName = tManifest.AppBaseName + "Errorlog.txt",
				FileContent = aTraceData.TraceBinary
			};

			return tTraceAttachment;
		}

		private static AppEmailAttachment _CreateTraceAttachment(OnlineTrace aTrace, OnlineTraceData aTraceData)
		{
			AppManifest tManifest = App.Singleton.Manifest;

			CryRSA tPublicKey = null;
			// The key is read from the manifest parameter AppSupportPublicKey as PEM text; an
			// absent or empty parameter leaves tPublicKey null, which selects the plaintext branch
			// below.
			string sEncodedKey = tManifest.GetAppParameter("AppSupportPublicKey");
			if (!string.IsNullOrEmpty(sEncodedKey))
			{
				tPublicKey = CryUtil.PemDecodeRsaPublicKey(sEncodedKey);
			}

			AppEmailAttachment tTraceAttachment = new AppEmailAttachment();
			if (tPublicKey != null)
			{
				// Encrypted, proprietary format
				tTraceAttachment.FileName = tManifest.AppBaseName + "Trace.staf";
				tTraceAttachment.IsEncrypted = true;

				// SetContent also stores the wrapped AES key in the header, so it must run before
				// ToBytes serialises the header.
				SupportEmailAttachment tEmailAttachment = new SupportEmailAttachment();
				tEmailAttachment.AppName = tManifest.AppFullName;
				tEmailAttachment.Title = aTrace.Title;
				tEmailAttachment.TimeStamp = aTrace.TimeStamp;
				tEmailAttachment.SetContent(aTraceData.TraceText, tPublicKey);
				tTraceAttachment.FileContent = tEmailAttachment.ToBytes();
			}
			else
			{
				// Plaintext backup
				tTraceAttachment.FileName = tManifest.AppBaseName + "Trace.txt";
				tTraceAttachment.FileContent = aTraceData.TraceBinary;
			}

			return tTraceAttachment;
		}
	}

	/// <summary>
	/// One STAF attachment: a JSON header plus a content block, either filled field by field and
	/// serialised with ToBytes, or parsed from bytes by the byte-array constructor.
	/// </summary>
	internal class SupportEmailAttachment
	{
		public SupportEmailAttachment()
		{
		}

		public SupportEmailAttachment(JsonObject jsHeader, byte[] vbContent)
		{
			m_jsHeader = jsHeader;
			m_vbContent = vbContent;
		}

		public SupportEmailAttachment(byte[] vbInput)
		{
			// File content:
			// 4 byte file id - required
			// 4 byte long (limited to 2^^24)
			// n byte JsonObject with:
			//		AppName (string) - not required
			//		Title (string) -not required
			//		TimeStamp (string)- not required
			//		Key (string) - not required
			// 4 byte long (limited to 2^^24)
			// m byte Encrypted content

			if (vbInput == null || vbInput.Length < FILE_ID.Length)
			{
				// Each failed check returns early and leaves the fields unset; an input with a
				// valid header but a bad content length keeps Header and leaves RawContent null.
				return;
			}

			if (Encoding.ASCII.GetString(vbInput, 0, FILE_ID.Length) != FILE_ID)
			{
				return;
			}

			int nOffset = FILE_ID.Length;

			// Lengths are read with BitConverter in the machine's byte order, the same way ToBytes
			// writes them.
			int nHeaderLen = BitConverter.ToInt32(vbInput, nOffset);
			nOffset += sizeof(Int32);
			// The header must fit in the remaining bytes and be at least 2 bytes, the size of the
			// smallest JSON object; a negative length fails here too.
			if (nHeaderLen > vbInput.Length - nOffset || nHeaderLen < 2)
			{
				return;
			}
			byte[] vbHeader = new byte[nHeaderLen];
			Array.Copy(vbInput, nOffset, vbHeader, 0, nHeaderLen);
			nOffset += nHeaderLen;
			m_jsHeader = JsonObject.Parse(vbHeader);
			if (m_jsHeader != null)
			{
				int nContentLen = BitConverter.ToInt32(vbInput, nOffset);
				nOffset += sizeof(Int32);
				if (nContentLen <= vbInput.Length - nOffset && nContentLen > 0)
				{
					m_vbContent = new byte[nContentLen];
					Array.Copy(vbInput, nOffset, m_vbContent, 0, nContentLen);
				}
			}
		}


		public JsonObject Header
		{
			get
			{
				return m_jsHeader;
			}
			set
			{
				m_jsHeader = value;
			}
		}

		/// <summary>
		/// The header property setters create the JSON header on first use; the getters return
		/// null, or DateTime.MinValue for TimeStamp, while no header exists.
		/// </summary>
		public string AppName
		{
			get
			{
				if (m_jsHeader == null)
				{
					return null;
				}
				return m_jsHeader.GetIfNotEmpty(HEADER_APP_NAME);
			}
			set
			{
				if (m_jsHeader == null)
				{
					m_jsHeader = new JsonObject();
				}
				m_jsHeader.SetIfNotEmpty(HEADER_APP_NAME, value);
			}
		}

		public string Title
		{
			get
			{
				if (m_jsHeader == null)
				{
					return null;
				}
				return m_jsHeader.GetIfNotEmpty(HEADER_TITLE);
			}
			set
			{
				if (m_jsHeader == null)
				{
					m_jsHeader = new JsonObject();
				}
				m_jsHeader.SetIfNotEmpty(HEADER_TITLE, value);
			}
		}

		public DateTime TimeStamp
		{
			get
			{
				if (m_jsHeader == null)
				{
					return DateTime.MinValue;
				}
				return JsonDate.Parse(m_jsHeader.GetIfNotEmpty(HEADER_TIME_STAMP));
			}
			set
			{
				if (m_jsHeader == null)
				{
					m_jsHeader = new JsonObject();
				}
				string sDateTimeString = JsonDate.ToDateTimeString(value);
				m_jsHeader.SetIfNotEmpty(HEADER_TIME_STAMP, sDateTimeString);
			}
		}

		/// <summary>
		/// Base 64 string
		/// </summary>
		public string Key
		{
			get
			{
				if (m_jsHeader == null)
				{
					return null;
				}
				return m_jsHeader.GetIfNotEmpty(HEADER_KEY);
			}
			set
			{
				if (m_jsHeader == null)
				{
					m_jsHeader = new JsonObject();
				}
				m_jsHeader.SetIfNotEmpty(HEADER_KEY, value);
			}
		}

		public byte[] RawContent
		{
			get
			{
				return m_vbContent;
			}
			set
			{
				m_vbContent = value;
			}
		}


		/// <summary>
		/// Zips sContent into a single entry named Trace.txt; when aPublicKey is given, the zip is
		/// encrypted with a newly generated AES key, which is stored RSA-wrapped and Base64 encoded
		/// in Key. With a null key the plain zip becomes RawContent and Key is left untouched.
		/// </summary>
		public void SetContent(string sContent, CryRSA aPublicKey)
		{
			// Compress content

			byte[] vbZip = null;
			using (var tMemoryStream = new System.IO.MemoryStream())
			{
				using (var tArchive = new ZipArchive(tMemoryStream, ZipArchiveMode.Create))
				{
					var tFile = tArchive.CreateEntry("Trace.txt");
					using (var tFileStream = new System.IO.StreamWriter(tFile.Open()))
					{
						tFileStream.Write(sContent);
					}
				}
				// ToArray runs only after the archive is disposed, because ZipArchive writes its
				// central directory on disposal; MemoryStream.ToArray still works on the closed
				// stream.
				vbZip = tMemoryStream.ToArray();
			}

			// Encrypt the compressed content

			if (aPublicKey != null)
			{
				// Create the AES encryptor
				CryAES tAES = new CryAES(32);
				// A new AES key is generated on every call, so the content can only be recovered
				// through the wrapped copy stored in Key.
				byte[] vbAESKeys = tAES.GenerateKey();
				CryCrypt tCrypt = new CryCrypt(tAES);
				tCrypt.SetKey(vbAESKeys);

				// Encrypt the content
				vbZip = tCrypt.Encrypt(vbZip);

				// Encrypt our keys with our RSA public key (we will store this as Base64 encoded UTF8 string)
				Key = EncryptRSA(vbAESKeys, aPublicKey);
			}

			// Store the encrypted zip as our content
			RawContent = vbZip;
		}

		/// <summary>
		/// Reverses SetContent: unwraps the AES key with the private RSA key, decrypts RawContent,
		/// then unzips it, returning the text of every .txt entry or a fixed error message when
		/// decryption or unzipping fails.
		/// </summary>
		public string DecryptContent(CryRSA aPrivateRSAKey)
		{
			if (RawContent == null)
			{
				return null;
			}

			string sKey = Key;
			byte[] vbPlainText;
			// Decryption runs only when both a private key and a Key header exist; otherwise
			// RawContent is passed on as is, which matches content written by SetContent with a
			// null public key.
			if (aPrivateRSAKey != null && !string.IsNullOrEmpty(sKey))
			{
				byte[] vbAESKeys = DecryptRSA(Convert.FromBase64String(sKey), aPrivateRSAKey);

				CryAES tAES = new CryAES(32);
				CryCrypt tCrypt = new CryCrypt(tAES);
				try
				{
					tCrypt.SetKey(vbAESKeys);
					vbPlainText = tCrypt.Decrypt(RawContent);
				}
				catch (Exception e)
				{
					return "Fehler beim Entschlüsseln:" + Environment.NewLine + e.Message;
				}
			}
			else
			{
				vbPlainText = RawContent;
			}

			StringBuilder tText = new StringBuilder();
			// Zip data is recognised by its first four bytes; anything else is decoded directly as
			// UTF-8.
			if (IsZipData(vbPlainText))
			{
				try
				{
					using (var tMemoryStream = new System.IO.MemoryStream(vbPlainText))
					{
						using (var tArchive = new ZipArchive(tMemoryStream, ZipArchiveMode.Read))
						{
							foreach (var tEntry in tArchive.Entries)
							{
								// Matching .txt entries, compared case-insensitively, are appended
								// in archive order; other entries are skipped.
								if (tEntry.FullName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
								{
									using (var tStream = tEntry.Open())
									{
										using (var tStreamReader = new System.IO.StreamReader(tStream))
										{
											tText.Append(tStreamReader.ReadToEnd());
										}
									}
								}
							}
						}
					}
				}
				catch
				{
					// Any partly collected text is discarded and replaced by an error line
					// followed by the raw bytes decoded as UTF-8.
					tText.Clear();
					tText.Append("Fehler beim Entpacken der Datei:" + Environment.NewLine + Environment.NewLine);
					tText.Append(Encoding.UTF8.GetString(vbPlainText));
				}
			}
			else
			{
				return Encoding.UTF8.GetString(vbPlainText);
			}

			return tText.ToString();
		}


		/// <summary>
		/// Everything in a byte array, for convenience
		/// </summary>
		public byte[] ToBytes()
		{
			// Header and RawContent must both be set. Example: a 30 byte header and 100 byte
			// content give 4 + 4 + 30 + 4 + 100 = 142 bytes, with the header at offset 8, the
			// content length at 38 and the content at 42.
			byte[] vbHeader = m_jsHeader.ToByteArray();
			int nHeaderLen = vbHeader.Length;
			int nContentLen = m_vbContent.Length;
			int nOffset = 0;
			byte[] vbBytes = new byte[FILE_ID.Length + sizeof(Int32) + nHeaderLen + sizeof(Int32) + nContentLen];
			Encoding.ASCII.GetBytes(FILE_ID).CopyTo(vbBytes, nOffset);
			nOffset += FILE_ID.Length;
			BitConverter.GetBytes(nHeaderLen).CopyTo(vbBytes, nOffset);
			nOffset += sizeof(Int32);
			vbHeader.CopyTo(vbBytes, nOffset);
			nOffset += nHeaderLen;
			BitConverter.GetBytes(nContentLen).CopyTo(vbBytes, nOffset);
			nOffset += sizeof(Int32);
			m_vbContent.CopyTo(vbBytes, nOffset);

			return vbBytes;
		}

		private static string EncryptRSA(byte[] vbAESKeys, CryRSA aRSAKey)
		{
			// The key is first encoded by the key exchange and then RSA encrypted; DecryptRSA
			// undoes these steps in reverse order, so the two methods must stay paired.
			CryKeyExchangeZeroPad tKeyExchange = new CryKeyExchangeZeroPad(aRSAKey);
			byte[] vbSignature = tKeyExchange.EncodeKey(vbAESKeys);
			return Convert.ToBase64String(tKeyExchange.Encrypt(vbSignature));
		}

		private static byte[] DecryptRSA(byte[] vbAESKey, CryRSA aPrivateKey)
		{
			CryKeyExchangeZeroPad tKeyExchange = new CryKeyExchangeZeroPad(aPrivateKey);
			byte[] vbKey = tKeyExchange.Decrypt(vbAESKey);
			return tKeyExchange.DecodeKey(vbKey);
		}

		private static bool IsZipData(byte[] vData)
		{
			if (vData == null || vData.Length < 4)
			{
				return false;
			}

			// The first four bytes are read as a UInt32 in machine byte order and compared with
			// CRYPT_ZIP_HEADER; arrays shorter than four bytes are never treated as zip.
			return BitConverter.ToUInt32(vData, 0) == CRYPT_ZIP_HEADER ? true : false;
		}


		private const int CRYPT_ZIP_HEADER = 0x04034b50;

		private const string FILE_ID = "STAF";

		private const string HEADER_APP_NAME = "AppName";
		private const string HEADER_TITLE = "Title";
		private const string HEADER_TIME_STAMP = "TimeStamp";
		private const string HEADER_KEY = "Key";

		private JsonObject m_jsHeader;
		private byte[] m_vbContent;
	}
}
