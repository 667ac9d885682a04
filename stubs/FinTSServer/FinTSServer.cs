// Stand-in FinTS bank server (tests only): serves FinTSBank over HTTP/1.1 on 127.0.0.1 the way FinTS
// banks do: each POST carries one FinTS message, base64-coded (the "MIM" filter) or plain; the
// answer comes back the same way, in the envelope of the request (HNVSK/HNVSD for PIN/TAN).
using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Stubs.FinTS
{
	public class FinTSServer : IDisposable
	{
		// The stand-ins' common HTTP loop (stubs/LoopbackHttp): HttpListener on Mono asks the
		// registered code-page provider for the system code page, which fails off Windows.
		private LoopbackHttpServer m_aServer;
		private FinTSBank m_aBank;

		public FinTSServer(FinTSBank aBank)
		{
			m_aBank = aBank;
			m_aServer = new LoopbackHttpServer(_Post);
		}

		public int Port { get { return m_aServer.Port; } }
		public string Address { get { return m_aServer.BaseUrl + "/"; } }
		public FinTSBank Bank { get { return m_aBank; } }

		public void Dispose()
		{
			m_aServer.Dispose();
		}

		private LoopbackHttpResponse _Post(LoopbackHttpRequest aRequest)
		{
			byte[] vbBody = aRequest.Body;
			bool fBase64 = !(vbBody.Length >= 5 && Encoding.ASCII.GetString(vbBody, 0, 5) == "HNHBK");
			byte[] vbMsg = fBase64 ? Convert.FromBase64String(Encoding.ASCII.GetString(vbBody)) : vbBody;
			byte[] vbResp;
			lock (m_aBank) vbResp = _Answer(vbMsg);
			if (fBase64) vbResp = Encoding.ASCII.GetBytes(Convert.ToBase64String(vbResp));
			return new LoopbackHttpResponse { ContentType = "text/plain", Body = vbResp };
		}

		/// <summary>One message in, one message out.</summary>
		private byte[] _Answer(byte[] vbMsg)
		{
			List<FinTSSegment> vSegs = FinTSSegment.Parse(vbMsg);
			FinTSSegment aHNHBK = vSegs[0];
			if (aHNHBK.Type != "HNHBK") throw new FormatException("Message must begin with HNHBK.");
			string sDialogID = aHNHBK.Get(4, 1) ?? "0";
			string sMsgNo = aHNHBK.Get(5, 1) ?? "1";

			// PIN/TAN "encryption": HNVSD holds the signed segments in plain text.
			FinTSSegment aHNVSK = vSegs.Find(s => s.Type == "HNVSK");
			FinTSSegment aHNVSD = vSegs.Find(s => s.Type == "HNVSD");
			List<FinTSSegment> vInner = (aHNVSD != null) ? FinTSSegment.Parse(aHNVSD.GetBinary(2, 1)) : vSegs.GetRange(1, vSegs.Count - 2);

			bool fEnd;
			List<FinTSSegment> vResp = m_aBank.Handle(vInner, ref sDialogID, out fEnd);
			int nSegNo = 2;
			foreach (FinTSSegment s in vResp) s.No = nSegNo++;

			List<FinTSSegment> vOut = new List<FinTSSegment>();
			FinTSSegment aHead = new FinTSSegment("HNHBK", 3, 0).Add("000000000000").Add("300").Add(sDialogID).Add(sMsgNo).Add(sDialogID, sMsgNo);
			aHead.No = 1;
			vOut.Add(aHead);
			if (aHNVSK != null)
			{
				FinTSSegment aVSK = new FinTSSegment("HNVSK", 3, 0).Add("PIN", "2").Add("998").Add("1").Add("2", "", "0")
					.Add("1", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"))
					.Add("2", "2", "13", new byte[8], "5", "1").Add("280", m_aBank.BankCode, m_aBank.UserID, "V", "0", "0").Add("0");
				aVSK.No = 998;
				FinTSSegment aVSD = new FinTSSegment("HNVSD", 1, 0).Add(FinTSSegment.Write(vResp));
				aVSD.No = 999;
				vOut.Add(aVSK);
				vOut.Add(aVSD);
			}
			else
				vOut.AddRange(vResp);
			FinTSSegment aTrail = new FinTSSegment("HNHBS", 1, 0).Add(sMsgNo);
			aTrail.No = nSegNo;
			vOut.Add(aTrail);

			byte[] vb = FinTSSegment.Write(vOut);
			aHead.Set(2, 1, vb.Length.ToString("D12"));
			return FinTSSegment.Write(vOut);
		}
	}
}
