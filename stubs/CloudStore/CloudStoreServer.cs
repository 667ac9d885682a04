// Stand-in cloud store (tests only; Dropbox, Google Drive, OneDrive and the users' WebDAV servers can't be
// had): an HTTP listener on 127.0.0.1 that keeps one WebDAV folder of files in memory and answers the calls
// of Galvira.Cloud.CloudWebDAV - PROPFIND with Depth 1 on the folder (a multistatus listing of its files
// with getetag, getlastmodified, getcontentlength), PUT of a file (stored, new ETag, 201/204), GET of a file
// (404 when absent) and DELETE of a file. Every request must carry the user's Basic credentials, else 401
// with a Basic challenge. It answers over the stand-ins' common LoopbackHttpServer (stubs/LoopbackHttp: a plain
// TcpListener, one request a connection; Mono's HttpListener fails once the CodePages encoding provider, registered
// by Galvira.Interweb, is in the process).
namespace Galvira.Stubs.CloudStore
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Security;
	using System.Text;

	//----------------------------------------------------------------------------------------
	public sealed class CloudStoreServer : IDisposable
	{
		private const string FOLDER = "/dav/";

		private readonly object m_aLock = new object();
		private readonly string m_sAuthorization;
		private readonly LoopbackHttpServer m_aServer;
		private readonly Dictionary<string, StoredFile> m_vFiles = new Dictionary<string, StoredFile>();
		private int m_nNextETag = 1;

		private sealed class StoredFile
		{
			public byte[] Data;
			public string ETag;
			public DateTime Modified;
		}

		/// <summary>Listens on a free port of 127.0.0.1; Url is the WebDAV folder's address.</summary>
		public CloudStoreServer(string sUserName, string sPassword)
		{
			m_sAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(sUserName + ":" + sPassword));
			m_aServer = new LoopbackHttpServer(_Answer);
			Url = m_aServer.BaseUrl + FOLDER;
		}

		public string Url { get; private set; }

		/// <summary>The stored content of a file, or null.</summary>
		public byte[] GetFile(string sFileName)
		{
			lock (m_aLock)
			{
				StoredFile aFile;
				return m_vFiles.TryGetValue(sFileName, out aFile) ? (byte[])aFile.Data.Clone() : null;
			}
		}

		public void Dispose()
		{
			m_aServer.Dispose();
		}

		//----------------------------------------------------------------------------------------
		private LoopbackHttpResponse _Answer(LoopbackHttpRequest aRequest)
		{
			if (aRequest.Header("Authorization") != m_sAuthorization)
			{
				return _Response(401, null, null, "WWW-Authenticate", "Basic realm=\"CloudStore\"");
			}

			string sPath = Uri.UnescapeDataString(aRequest.Path);
			if (!sPath.StartsWith(FOLDER, StringComparison.Ordinal))
			{
				return _Response(404, null, null, null, null);
			}
			string sFileName = sPath.Substring(FOLDER.Length);

			switch (aRequest.Method)
			{
				case "PROPFIND":
					if (sFileName.Length != 0) return _Response(404, null, null, null, null);
					return _Response(207, "application/xml; charset=utf-8", _Listing(), null, null);

				case "PUT":
				{
					if (sFileName.Length == 0 || sFileName.Contains("/")) return _Response(409, null, null, null, null);
					bool fNew;
					string sETag;
					lock (m_aLock)
					{
						fNew = !m_vFiles.ContainsKey(sFileName);
						sETag = "\"" + (m_nNextETag++).ToString(CultureInfo.InvariantCulture) + "\"";
						m_vFiles[sFileName] = new StoredFile { Data = aRequest.Body, ETag = sETag, Modified = DateTime.UtcNow };
					}
					return _Response(fNew ? 201 : 204, null, null, "ETag", sETag);
				}

				case "GET":
				{
					StoredFile aFile;
					lock (m_aLock)
					{
						m_vFiles.TryGetValue(sFileName, out aFile);
					}
					if (aFile == null) return _Response(404, null, null, null, null);
					return _Response(200, "application/octet-stream", aFile.Data, "ETag", aFile.ETag);
				}

				case "DELETE":
				{
					bool fRemoved;
					lock (m_aLock)
					{
						fRemoved = m_vFiles.Remove(sFileName);
					}
					return _Response(fRemoved ? 204 : 404, null, null, null, null);
				}

				default:
					return _Response(405, null, null, null, null);
			}
		}

		private byte[] _Listing()
		{
			var aXml = new StringBuilder();
			aXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><D:multistatus xmlns:D=\"DAV:\">");
			aXml.Append("<D:response><D:href>" + FOLDER + "</D:href><D:propstat><D:prop><D:resourcetype><D:collection/></D:resourcetype>");
			aXml.Append("</D:prop><D:status>HTTP/1.1 200 OK</D:status></D:propstat></D:response>");
			lock (m_aLock)
			{
				foreach (KeyValuePair<string, StoredFile> aEntry in m_vFiles)
				{
					aXml.Append("<D:response><D:href>" + SecurityElement.Escape(FOLDER + Uri.EscapeDataString(aEntry.Key)) + "</D:href>");
					aXml.Append("<D:propstat><D:prop><D:resourcetype/>");
					aXml.Append("<D:getetag>" + SecurityElement.Escape(aEntry.Value.ETag) + "</D:getetag>");
					aXml.Append("<D:getlastmodified>" + aEntry.Value.Modified.ToString("R", CultureInfo.InvariantCulture) + "</D:getlastmodified>");
					aXml.Append("<D:getcontentlength>" + aEntry.Value.Data.Length.ToString(CultureInfo.InvariantCulture) + "</D:getcontentlength>");
					aXml.Append("</D:prop><D:status>HTTP/1.1 200 OK</D:status></D:propstat></D:response>");
				}
			}
			aXml.Append("</D:multistatus>");
			return Encoding.UTF8.GetBytes(aXml.ToString());
		}

		private static LoopbackHttpResponse _Response(int nStatus, string sContentType, byte[] vbBody, string sHeaderName, string sHeaderValue)
		{
			var aResponse = new LoopbackHttpResponse { Status = nStatus, ContentType = sContentType ?? "text/plain", Body = vbBody ?? new byte[0] };
			if (sHeaderName != null) aResponse.Headers.Add(new KeyValuePair<string, string>(sHeaderName, sHeaderValue));
			return aResponse;
		}
	}
}
