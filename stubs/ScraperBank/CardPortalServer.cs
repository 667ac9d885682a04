// Stand-in credit card portal (tests only; the bank's web site can't be had): an HTTP server on 127.0.0.1
// with the pages Galvira.Scraper's FirstData session reads - the login form (/Login), the login check
// (/Login-Check: session cookie, or the error cell on wrong credentials), the card list (/Karten-Liste:
// card number, currency, amount owed, balance date, the issuer's card ID), the transaction search
// (/TRX-Alle, /TRX-Suche, POST /TRX-Liste: the card's bookings between fromDate and toDate), the statement
// list (/Statements-Alle: each statement's ID, date, card, done once fetched), the statement PDF
// (/Statements-Details-yyyyMMdd?buTrxID=: the card's bookings up to the statement date and their total)
// and logout. Cards, bookings and statements are held in memory; pages after login need the session cookie.
namespace Galvira.Stubs.ScraperBank
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Text;

	//----------------------------------------------------------------------------------------
	public sealed class CardPortalServer : IDisposable
	{
		private sealed class Card
		{
			public string CardID, MaskedNumber, Currency;
			public decimal Owed;
			public DateTime BalanceDate;
		}

		private sealed class Statement
		{
			public string DocID, CardID;
			public DateTime Date;
			public bool Fetched;
		}

		private sealed class Booking
		{
			public string CardID, Description, Currency;
			public DateTime ValueDate, BookingDate;
			public decimal Amount;
		}

		private readonly object m_aLock = new object();
		private readonly string m_sUserID, m_sPassword;
		private readonly LoopbackHttpServer m_aServer;
		private readonly List<Card> m_vCards = new List<Card>();
		private readonly List<Booking> m_vBookings = new List<Booking>();
		private readonly List<Statement> m_vStatements = new List<Statement>();
		private readonly HashSet<string> m_vSessions = new HashSet<string>();
		private int m_nNextId = 7001;

		public CardPortalServer(string sUserID, string sPassword)
		{
			m_sUserID = sUserID;
			m_sPassword = sPassword;
			m_aServer = new LoopbackHttpServer(_Answer);
		}

		/// <summary>The login page's address (the contact's LoginURL).</summary>
		public string LoginUrl { get { return m_aServer.BaseUrl + "/Login"; } }

		/// <summary>Issues a card (16 digits); the portal shows it masked as "1234 56XX XXXX 7890".</summary>
		public void AddCard(string sCardNumber, string sCurrency, decimal nOwed, DateTime tBalanceDate)
		{
			lock (m_aLock)
			{
				m_vCards.Add(new Card
				{
					CardID = "C" + (m_nNextId++).ToString(CultureInfo.InvariantCulture),
					MaskedNumber = sCardNumber.Substring(0, 4) + " " + sCardNumber.Substring(4, 2) + "XX XXXX " + sCardNumber.Substring(12, 4),
					Currency = sCurrency, Owed = nOwed, BalanceDate = tBalanceDate,
				});
			}
		}

		/// <summary>Books a charge (positive) or a credit (negative) on a card.</summary>
		public void AddBooking(string sCardNumber, DateTime tValueDate, DateTime tBookingDate, string sDescription, decimal nAmount)
		{
			lock (m_aLock)
			{
				Card aCard = _FindCard(sCardNumber);
				m_vBookings.Add(new Booking
				{
					CardID = aCard.CardID, Description = sDescription, Currency = aCard.Currency,
					ValueDate = tValueDate, BookingDate = tBookingDate, Amount = nAmount,
				});
			}
		}

		/// <summary>Issues a statement of the card on the date; its PDF sums the card's bookings up to that date.</summary>
		public void AddStatement(string sCardNumber, DateTime tDate)
		{
			lock (m_aLock)
			{
				Card aCard = _FindCard(sCardNumber);
				m_vStatements.Add(new Statement { DocID = "S" + (m_nNextId++).ToString(CultureInfo.InvariantCulture), CardID = aCard.CardID, Date = tDate.Date });
			}
		}

		private Card _FindCard(string sCardNumber)
		{
			string sMasked = sCardNumber.Substring(0, 4) + " " + sCardNumber.Substring(4, 2) + "XX XXXX " + sCardNumber.Substring(12, 4);
			return m_vCards.First(c => c.MaskedNumber == sMasked);
		}

		//------------------------------------------------------------------------------------
		private LoopbackHttpResponse _Answer(LoopbackHttpRequest aRequest)
		{
			string sPath = aRequest.Path;
			if (aRequest.Method == "GET" && sPath == "/Login")
				return _Page(_LoginForm(null));

			if (aRequest.Method == "POST" && sPath == "/Login-Check")
			{
				Dictionary<string, string> vForm = aRequest.Form();
				string sUser, sPassword;
				vForm.TryGetValue("loginUserID", out sUser);
				vForm.TryGetValue("LoginPassword", out sPassword);
				if (sUser != m_sUserID || sPassword != m_sPassword)
					return _Page(_LoginForm("Benutzerkennung oder Passwort ist nicht korrekt."));

				string sSession = Guid.NewGuid().ToString("N");
				lock (m_aLock) m_vSessions.Add(sSession);
				LoopbackHttpResponse aWelcome = _Page("<h1>Willkommen</h1><a href=\"/Karten-Liste\">Karten</a>");
				aWelcome.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "PORTALSESSION=" + sSession + "; Path=/"));
				return aWelcome;
			}

			string sCookie = aRequest.Header("Cookie") ?? "";
			string sSessionId = sCookie.Split(';').Select(s => s.Trim()).Where(s => s.StartsWith("PORTALSESSION=")).Select(s => s.Substring(14)).FirstOrDefault();
			bool fLoggedIn;
			lock (m_aLock) fLoggedIn = sSessionId != null && m_vSessions.Contains(sSessionId);
			if (!fLoggedIn)
				return _Page(_LoginForm("Bitte melden Sie sich an."));

			if (sPath == "/Welcome" && aRequest.Query.ContainsKey("sessionAction"))
			{
				lock (m_aLock) m_vSessions.Remove(sSessionId);
				return _Page("<p>Abgemeldet</p>");
			}
			if (aRequest.Method == "GET" && sPath == "/Karten-Liste")
				return _Page(_CardList());
			if (aRequest.Method == "GET" && (sPath == "/TRX-Alle" || sPath == "/TRX-Suche"))
				return _Page("<form name=\"search\" method=\"post\" action=\"/TRX-Liste\"></form>");
			if (aRequest.Method == "POST" && sPath == "/TRX-Liste")
				return _Page(_Bookings(aRequest.Form()));
			if (aRequest.Method == "GET" && sPath == "/Statements-Alle")
				return _Page(_StatementList());
			if (aRequest.Method == "GET" && sPath.StartsWith("/Statements-Details-"))
			{
				byte[] vbPDF = _StatementPdf(sPath.Substring(20), aRequest.Query.ContainsKey("buTrxID") ? aRequest.Query["buTrxID"] : null);
				if (vbPDF != null)
					return new LoopbackHttpResponse { ContentType = "application/pdf", Body = vbPDF };
			}

			return LoopbackHttpResponse.Text(404, "text/html; charset=utf-8", "<html><body>Not found</body></html>");
		}

		private static string _LoginForm(string sError)
		{
			var sb = new StringBuilder();
			if (sError != null)
				sb.Append("<table><tr><td class=\"bad\">").Append(sError).Append("</td></tr></table>");
			sb.Append("<form name=\"form\" method=\"post\" action=\"/Login-Check\">");
			sb.Append("<input type=\"text\" name=\"loginUserID\" value=\"\"><input type=\"password\" name=\"LoginPassword\" value=\"\">");
			sb.Append("<input type=\"submit\" value=\"Anmelden\"></form>");
			return sb.ToString();
		}

		private string _CardList()
		{
			// Cells: 0 select, 1 card, 2 -, 3 currency, 4 amount owed, 5..8 -, 9 balance date.
			var sb = new StringBuilder("<table class=\"work\"><tr><th nowrap>Auswahl</th><th nowrap>Karte</th><th>Saldo</th></tr>");
			lock (m_aLock)
			{
				foreach (Card aCard in m_vCards)
				{
					string[] vCells = Enumerable.Repeat("&nbsp", 10).ToArray();
					vCells[1] = aCard.MaskedNumber;
					vCells[3] = aCard.Currency;
					vCells[4] = _German(aCard.Owed);
					vCells[9] = aCard.BalanceDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
					sb.Append("<tr><!-- IssuersOwnerCardID=").Append(aCard.CardID).Append(" -->");
					foreach (string sCell in vCells) sb.Append("<td>").Append(sCell).Append("</td>");
					sb.Append("</tr>");
				}
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		private string _Bookings(Dictionary<string, string> vForm)
		{
			string sCardID, sFrom, sTo;
			vForm.TryGetValue("cardID", out sCardID);
			vForm.TryGetValue("fromDate", out sFrom);
			vForm.TryGetValue("toDate", out sTo);
			DateTime tFrom = DateTime.ParseExact(sFrom, "yyyyMMdd", CultureInfo.InvariantCulture);
			DateTime tTo = DateTime.ParseExact(sTo, "yyyyMMdd", CultureInfo.InvariantCulture);

			// Cells: 1 value date, 3 booking date, 7 text, 9 original currency, 11 original amount,
			// 15 currency, 17 amount; the others are spacers.
			var sb = new StringBuilder("<table class=\"work\">");
			int nRow = 0;
			lock (m_aLock)
			{
				foreach (Booking aBooking in m_vBookings.Where(b => b.CardID == sCardID && b.BookingDate >= tFrom && b.BookingDate <= tTo).OrderBy(b => b.BookingDate))
				{
					string[] vCells = Enumerable.Repeat("&nbsp", 19).ToArray();
					vCells[1] = aBooking.ValueDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
					vCells[3] = aBooking.BookingDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
					vCells[7] = WebUtility.HtmlEncode(aBooking.Description);
					vCells[15] = aBooking.Currency;
					vCells[17] = _German(aBooking.Amount);
					sb.Append("<tr class=\"").Append((nRow++ % 2 == 0) ? "dataE" : "dataO").Append("\">");
					foreach (string sCell in vCells) sb.Append("<td>").Append(sCell).Append("</td>");
					sb.Append("</tr>");
				}
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		private string _StatementList()
		{
			// The work table's fourth row holds the list; its rows: 0 select (selectRow2 with the
			// statement ID and its date + card ID), 2 date, 3 card, 10 done or open.
			var sb = new StringBuilder("<table class=\"work\"><tr><td>Kartenabrechnungen</td></tr><tr><td>&nbsp</td></tr><tr><td>&nbsp</td></tr><tr><td><table>");
			sb.Append("<tr><th>Auswahl</th><th>Datum</th><th>Karte</th></tr>");
			lock (m_aLock)
			{
				foreach (Statement aStmt in m_vStatements.OrderByDescending(t => t.Date))
				{
					Card aCard = m_vCards.First(c => c.CardID == aStmt.CardID);
					string[] vCells = Enumerable.Repeat("&nbsp", 11).ToArray();
					vCells[0] = "<input type=\"radio\" name=\"stmt\" onclick=\"selectRow2(this, 0, 0, '" + aStmt.DocID + "', '"
						+ aStmt.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + aStmt.CardID + "')\">";
					vCells[2] = aStmt.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
					vCells[3] = aCard.MaskedNumber;
					vCells[10] = "<img src=\"/img/status.gif\" alt=\"" + (aStmt.Fetched ? "Erledigt" : "Offen") + "\">";
					sb.Append("<tr>");
					foreach (string sCell in vCells) sb.Append("<td>").Append(sCell).Append("</td>");
					sb.Append("</tr>");
				}
			}
			sb.Append("</table></td></tr></table>");
			return sb.ToString();
		}

		/// <summary>The statement's PDF (one page of text), or null when no statement has the ID and date.</summary>
		private byte[] _StatementPdf(string sDate, string sDocID)
		{
			var vLines = new List<string>();
			lock (m_aLock)
			{
				Statement aStmt = m_vStatements.FirstOrDefault(t => t.DocID == sDocID && t.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) == sDate);
				if (aStmt == null)
					return null;
				aStmt.Fetched = true;
				Card aCard = m_vCards.First(c => c.CardID == aStmt.CardID);
				vLines.Add("Kartenabrechnung vom " + aStmt.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
				vLines.Add("Karte " + aCard.MaskedNumber);
				decimal nTotal = 0m;
				foreach (Booking aBooking in m_vBookings.Where(b => b.CardID == aCard.CardID && b.BookingDate <= aStmt.Date).OrderBy(b => b.BookingDate))
				{
					vLines.Add(aBooking.BookingDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + "  " + aBooking.Description + "  " + _German(aBooking.Amount));
					nTotal += aBooking.Amount;
				}
				vLines.Add("Saldo " + _German(nTotal) + " " + aCard.Currency);
			}

			// A PDF of catalog, page tree, page, font and content stream, with its cross-reference table.
			var sbText = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL");
			foreach (string sLine in vLines)
				sbText.Append(" (").Append(sLine.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
			sbText.Append(" ET");
			string[] vObjects =
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
				"<< /Length " + Encoding.GetEncoding(1252).GetByteCount(sbText.ToString()) + " >>\nstream\n" + sbText + "\nendstream",
			};
			var sbPdf = new StringBuilder("%PDF-1.4\n");
			var vOffsets = new List<int>();
			for (int i = 0; i < vObjects.Length; i++)
			{
				vOffsets.Add(Encoding.GetEncoding(1252).GetByteCount(sbPdf.ToString()));
				sbPdf.Append(i + 1).Append(" 0 obj\n").Append(vObjects[i]).Append("\nendobj\n");
			}
			int nXref = Encoding.GetEncoding(1252).GetByteCount(sbPdf.ToString());
			sbPdf.Append("xref\n0 ").Append(vObjects.Length + 1).Append("\n0000000000 65535 f \n");
			foreach (int nOffset in vOffsets)
				sbPdf.Append(nOffset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
			sbPdf.Append("trailer\n<< /Size ").Append(vObjects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(nXref).Append("\n%%EOF\n");
			return Encoding.GetEncoding(1252).GetBytes(sbPdf.ToString());
		}

		private static string _German(decimal nAmount)
		{
			return nAmount.ToString("#,##0.00", CultureInfo.GetCultureInfo("de-DE"));
		}

		private static LoopbackHttpResponse _Page(string sBody)
		{
			return LoopbackHttpResponse.Text(200, "text/html; charset=utf-8", "<html><head><title>Kartenportal</title></head><body>" + sBody + "</body></html>");
		}

		public void Dispose()
		{
			m_aServer.Dispose();
		}
	}
}
