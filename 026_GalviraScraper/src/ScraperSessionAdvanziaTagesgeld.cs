/*
 * Logs in to an Advanzia deposit account over GWT-RPC and reads its balance. OnLogin finds a
 * permutation in the loader script and the two policy hashes in that permutation's cache page,
 * then returns the captcha image as a challenge. OnContinueLogin sends the user's captcha answer
 * and then the login name and password. OnDownloadBalances and OnLogout reuse the stored
 * permutation and deposit policy, so they only work after a login has succeeded. OnLoad and OnSave
 * persist all five fields between steps.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Sepa;
using Galvira.Scraper;

namespace Galvira.Scraper
{
	public class ScraperSessionAdvanziaTagesgeld : ScraperSession
	{
		private string m_sLoginName;
		private string m_sPassword;
		private string m_sCaptchaPolicy;
		/// <summary>
		/// The permutation goes into the X-GWT-Permutation header of every call, and a policy hash
		/// is the second string-table entry of every payload. _ClearState drops the permutation and
		/// deposit policy; _ClearCredentials drops the login name, password and captcha policy.
		/// </summary>
		private string m_sPermutation;
		private string m_sDepositPolicy;

		#region IScraperSession Overrides

		public override void OnLoad(JsonObject js)
		{
			m_sLoginName = js.GetIfNotEmpty("m_sLoginName");
			m_sPassword = js.GetIfNotEmpty("m_sPassword");
			m_sCaptchaPolicy = js.GetIfNotEmpty("m_sCaptchaPolicy");
			m_sPermutation = js.GetIfNotEmpty("m_sPermutation");
			m_sDepositPolicy = js.GetIfNotEmpty("m_sDepositPolicy");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sLoginName", m_sLoginName);
			js.SetIfNotEmpty("m_sPassword", m_sPassword);
			js.SetIfNotEmpty("m_sCaptchaPolicy", m_sCaptchaPolicy);
			js.SetIfNotEmpty("m_sPermutation", m_sPermutation);
			js.SetIfNotEmpty("m_sDepositPolicy", m_sDepositPolicy);
		}

		/// <summary>
		/// Step one of a two-step login. It stores state and returns an image challenge, but sends
		/// no credentials to the server yet.
		/// </summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;
			
			String sUserId = (String)jsCredential[CREDENTIAL_USERID];
			String sPwd = (String)jsCredential[CREDENTIAL_PASSWORD];
			
			if (String.IsNullOrEmpty(sUserId) || String.IsNullOrEmpty(sPwd))
			{
				this.TraceLine(TraceLevel.Error, "---- Null/Empty UserID/Password ----");
				return ScraperResult.Failure;
			}
			
			String sPermutation = null;
			String sDepositPolicy = null;
			String sCaptchaPolicy = null;
			
			String sDepositNocache = HttpGet("https://mein.advanziakonto.com/advanzia-deposit/deposit/deposit.nocache.js");
			// Each candidate name is tried in order until one yields a hex permutation whose cache
			// page contains both service policies.
			foreach (String sName in ScraperAdvanziaTagesgeld.DEPOSIT_NOCACHE_NAMES)
			{
				sPermutation = _GetPermutation(sDepositNocache, sName);
				
				if (sPermutation == null || !_StringIsHex(sPermutation))
					continue;
					
				TraceLine(TraceLevel.Info, "---Permutation---");
				TraceLine(TraceLevel.Info, sPermutation);	
				
				String sPolicies = HttpGet("https://mein.advanziakonto.com/advanzia-deposit/deposit/" + sPermutation + ".cache.html");
				
				sDepositPolicy = _GetPolicy(sPolicies, "$moduleBase,'depositService'");
				
				if (sDepositPolicy == null)
					continue;
				
				
				TraceLine(TraceLevel.Info, "---CreditPolicy---");
				TraceLine(TraceLevel.Info, sDepositPolicy);
				
				sCaptchaPolicy = _GetPolicy(sPolicies, "$moduleBase,'captchaService'");
				
				if (sCaptchaPolicy == null)
					continue;
					
				TraceLine(TraceLevel.Info, "---CaptchaPolicy---");
				TraceLine(TraceLevel.Info, sCaptchaPolicy);
				
				// The loop reaches this break only when both policies were found. If every
				// candidate fails, the values left from the last attempt stay, and the null checks
				// below reject them.
				break;
			}
			
			if (sDepositPolicy == null)
			{
				TraceLine(TraceLevel.Error, "---- Null CreditPolicy ----");
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
						Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"));
			}
			
			if (sCaptchaPolicy == null)
			{
				TraceLine(TraceLevel.Error, "---- Null CaptchaPolicy ----");
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
						Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"));
			}
			
			byte[] abyImage = HttpGetRaw("https://mein.advanziakonto.com/advanzia-deposit/jcaptcha.jpg");
			
			if (abyImage == null)
			{
				TraceLine(TraceLevel.Error, "---- Null Captcha ----");
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
						Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"));
			}
				
			// State is stored only once the captcha image has arrived. OnContinueLogin refuses to
			// run unless all five values are non-empty.
			m_sLoginName = sUserId;
			m_sPassword = sPwd;
			m_sPermutation = sPermutation;
			m_sDepositPolicy = sDepositPolicy;
			m_sCaptchaPolicy = sCaptchaPolicy;
						
			return new ScraperResult(ScraperResultChallengeType.Image, null, 
					abyImage, "image/gif");
		}
		
		/// <summary>
		/// Step two of the login. It needs the state that OnLogin stored. The captcha is validated
		/// first, and the login is sent only if that validation is accepted.
		/// </summary>
		public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{	
			vAccts = null;
			
			if (String.IsNullOrEmpty(m_sLoginName) || String.IsNullOrEmpty(m_sPassword) || String.IsNullOrEmpty(m_sPermutation) ||
					String.IsNullOrEmpty(m_sDepositPolicy) || String.IsNullOrEmpty(m_sCaptchaPolicy))
			{
				_ClearCredentials();
				_ClearState();
				TraceLine(TraceLevel.Error, "---- Invalid State ----");
				return ScraperResult.Failure;
			}
			
			String sCaptcha = (String)jsCredential[CREDENTIAL_CHALLENGERESPONSE];
			
			if (String.IsNullOrEmpty(sCaptcha))
			{
				_ClearCredentials();
				_ClearState();
				TraceLine(TraceLevel.Error, "---- Null/Empty Captcha ----");
				return ScraperResult.Failure;
			}
			
			// GWT-RPC payload: version 7, flags 0, a count of string-table entries, the entries
			// themselves, then 1-based indices into that table. Here there are 6 entries, ending
			// with the captcha answer, and "1|2|3|4" points to the module base, policy, service
			// and method.
			String sValidateSend = "7|0|6|https://mein.advanziakonto.com/advanzia-deposit/deposit/|" + m_sCaptchaPolicy + 
					"|ict.advanzia.client.jcaptcha.rpc.CaptchaService|validate|java.lang.String/2004016611|" + sCaptcha + "|1|2|3|4|1|5|6|";
				
			HttpHeader[] vHeaders = new HttpHeader[]
			{
				new HttpHeader("X-GWT-Module-Base", "https://mein.advanziakonto.com/advanzia-deposit/deposit/"),
				new HttpHeader("X-GWT-Permutation", m_sPermutation),
			};
				
			String sValidateResp = HttpPost("https://mein.advanziakonto.com/advanzia-deposit/deposit/captchaService", "text/x-gwt-rpc", sValidateSend, "UTF-8", vHeaders);
				
			TraceLine(TraceLevel.Info, sValidateResp);
					
			if (!_IsOK(sValidateResp))
			{
				TraceLine(TraceLevel.Error, "---- Ex Validate ----");
				return _GetLoginErrorResponse(sValidateResp);
			}
				
			// Seven table entries: the login name and password are entries 6 and 7, and
			// "5|5|6|…|7" builds the Login object from them. Both values are escaped so that a "|"
			// cannot break the table.
			String sLoginSend = "7|0|7|https://mein.advanziakonto.com/advanzia-deposit/deposit/|" + m_sDepositPolicy + 
					"|ict.advanzia.client.deposit.rpc.DepositService|sendLogin|ict.advanzia.shared.deposit.Login/3313873894|" + 
					_EscapeRpc(m_sLoginName) + "|" + _EscapeRpc(m_sPassword) + "|1|2|3|4|1|5|5|6|0|0|0|0|0|0|0|7|";
					
			TraceLine(TraceLevel.Info, "---Login---");
			StringBuilder sbTrace = new StringBuilder(sLoginSend);
			// The escaped form is what appears in the payload, so that is the form masked here.
			// Replace masks every occurrence of the text, including one inside the login name.
			sbTrace.Replace(_EscapeRpc(m_sPassword), "XXX");
			TraceLine(TraceLevel.Info, sbTrace.ToString());
				
			String sLoginResp = HttpPost("https://mein.advanziakonto.com/advanzia-deposit/deposit/depositService", "text/x-gwt-rpc", sLoginSend, "UTF-8", vHeaders);
				
			if (!_IsOK(sLoginResp))
			{
				TraceLine(TraceLevel.Error, "---- Ex SendLogin ----");
				return _GetLoginErrorResponse(sLoginResp);
			}

			// The permutation and deposit policy are kept on purpose, because the balance and
			// logout calls need them.
			_ClearCredentials();
			return ScraperResult.Success;
		}
		
		/// <summary>
		/// Reports a single EUR balance stamped with the current time, read from the start-page RPC
		/// response. The account argument is not used.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;
			
			if (String.IsNullOrEmpty(m_sPermutation) || String.IsNullOrEmpty(m_sDepositPolicy))
			{
				TraceLine(TraceLevel.Error, String.Format("---- Permutation {0}, CreditPolicy {1} ----", m_sPermutation, m_sDepositPolicy));
				return ScraperResult.Failure;
			}
			
			HttpHeader[] vHeaders = new HttpHeader[]
			{
				new HttpHeader("X-GWT-Module-Base", "https://mein.advanziakonto.com/advanzia-deposit/deposit/"),
				new HttpHeader("X-GWT-Permutation", m_sPermutation),
			};
			
			// Four table entries and no arguments, hence the trailing "0".
			String sBalanceSend = "7|0|4|https://mein.advanziakonto.com/advanzia-deposit/deposit/|" + m_sDepositPolicy + 
					"|ict.advanzia.client.deposit.rpc.DepositService|requestStartpage|1|2|3|4|0|";
			
			TraceLine(TraceLevel.Info, "---DownloadBalances---");
			TraceLine(TraceLevel.Info, sBalanceSend);
			
			String sBalanceResp = HttpPost("https://mein.advanziakonto.com/advanzia-deposit/deposit/depositService", "text/x-gwt-rpc", sBalanceSend, "UTF-8", vHeaders);
			
			if (!_IsOK(sBalanceResp))
			{
				TraceLine(TraceLevel.Error, "---- Ex RequestStartpage ----");
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
						Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"));
			}
			
			String sHtml = _GetBalance(sBalanceResp);
			
			if (sHtml == null)
			{	
				TraceLine(TraceLevel.Error, "---- Invalid Html ----");
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
						Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"));
			}
			
			ScraperPage oPage = new ScraperPage(sHtml);
			
			// A cell such as "<td>1.234,56 EUR</td>" yields the text "1.234,56 EUR". With "EUR"
			// removed and the result trimmed, that text is parsed with the German format as
			// 1234.56.
			decimal nBalance = ScraperUtil.ParseValue(oPage.HtmlText.Replace("EUR", "").Trim(), ScraperDecimalFormat.German);
			
			vaBalances = new SepaBalance[]
			{
				new SepaBalance(nBalance, "EUR", DateTime.Now, SepaBalanceType.ClosingBooked)
			};
		
			return ScraperResult.Success;
		}
		
		/// <summary>
		/// Does nothing unless a permutation and a deposit policy exist. The server's reply is
		/// checked but ignored, and the state is cleared either way.
		/// </summary>
		public override void OnLogout()
		{
			if (!String.IsNullOrEmpty(m_sPermutation) && !String.IsNullOrEmpty(m_sDepositPolicy))
			{
				HttpHeader[] vHeaders = new HttpHeader[]
				{
					new HttpHeader("X-GWT-Module-Base", "https://mein.advanziakonto.com/advanzia-deposit/deposit/"),
					new HttpHeader("X-GWT-Permutation", m_sPermutation),
				};
			
				String sLogoutSend = "7|0|4|https://mein.advanziakonto.com/advanzia-deposit/deposit/|" + m_sDepositPolicy + 
						"|ict.advanzia.client.deposit.rpc.DepositService|logout|1|2|3|4|0|";
			
				TraceLine(TraceLevel.Info, "---Logout---");
				TraceLine(TraceLevel.Info, sLogoutSend);
			
				_IsOK(HttpPost("https://mein.advanziakonto.com/advanzia-deposit/deposit/depositService", "text/x-gwt-rpc", sLogoutSend, "UTF-8", vHeaders));
				
				_ClearState();
			}
		}
			
		#endregion
		
		#region Private Methods...

		private void _ClearState()
		{
			m_sPermutation = null;
			m_sDepositPolicy = null;
		}

		private void _ClearCredentials()
		{
			m_sLoginName = null;
			m_sPassword = null;
			m_sCaptchaPolicy = null;
		}
		

		/// <summary>
		/// Clears all state, then takes everything from the first '&lt;' to the last '&gt;'. For
		/// example, "//EX[…'&lt;b&gt;Fehler&lt;/b&gt;'…]" gives "&lt;b&gt;Fehler&lt;/b&gt;", whose
		/// text becomes the login-failure message. A response without such a span is reported as
		/// unexpected.
		/// </summary>
		private ScraperResult _GetLoginErrorResponse(String sResponse)
		{
			_ClearCredentials();
			_ClearState();
			
			int nStart = sResponse.IndexOf('<');
			int nLast = sResponse.LastIndexOf('>');
			
			if (nStart != -1 && nLast != -1 && nLast > nStart)
			{
				ScraperPage oPage = new ScraperPage(sResponse.Substring(nStart, nLast - nStart + 1));
					
				return new ScraperResult(ScraperResultCode.LoginFailure, oPage.HtmlText, sResponse);
			}

			return new ScraperResult(ScraperResultCode.ScraperFailure, 
					Txt.Get("ScraperSessionAdvanzia_UnexpectedServerResponse"), sResponse);
		}
	
		/// <summary>
		/// Finds the first "Guthaben", then the next "&lt;td" after it, and returns everything
		/// through the closing "/td&gt;". It returns null if any of the three markers is missing.
		/// </summary>
		private static String _GetBalance(String sHtml)
		{	
			String sBalance = null;
			int nIndex = sHtml.IndexOf("Guthaben");
				
			if (nIndex == -1)
				return sBalance;
			
			int nStart = sHtml.IndexOf("<td", nIndex);
			
			if (nStart == -1)
				return sBalance;
			
			int nLast = sHtml.IndexOf("/td>", nStart);
			
			if (nLast == -1)
				return sBalance;
					
			sBalance = sHtml.Substring(nStart, nLast - nStart + "/td>".Length);
				
			return sBalance;
		}

		/// <summary>
		/// GWT-RPC success responses begin with "//OK[". Any other prefix, such as an "//EX"
		/// exception reply, counts as failure.
		/// </summary>
		private static bool _IsOK(String sResponse)
		{
			return sResponse.StartsWith("//OK[");
		}

		/// <summary>
		/// Escapes a value for the GWT-RPC string table: backslash first, then the field separator.
		/// </summary>
		private static String _EscapeRpc(String sValue)
		{
			// Backslashes must be doubled first. Otherwise the backslash that "\!" introduces
			// would be doubled too. For example, "a|b\" becomes "a\!b\\".
			return sValue.Replace("\\", "\\\\").Replace("|", "\\!");
		}
		
		private static String _GetPermutation(String sDepositNocache)
		{
			String sPermutation = null;
			int nIndex = 0;
			
			do
			{
				sPermutation = _GetPermutation(sDepositNocache, ScraperAdvanziaTagesgeld.DEPOSIT_NOCACHE_NAMES[nIndex]);
				++nIndex;
			}
			while (nIndex < ScraperAdvanziaTagesgeld.DEPOSIT_NOCACHE_NAMES.Length && (sPermutation == null || !_StringIsHex(sPermutation)));
					
			
			return sPermutation;
		}

		private static bool _StringIsHex(String sValue)
		{
			// \A and \Z anchor the match to the whole string, so only a value made entirely of hex
			// digits passes (\Z also allows a trailing newline).
			return Regex.IsMatch(sValue, "\\A\\b[0-9a-fA-F]+\\b\\Z");
		}
			
		/// <summary>
		/// Returns the 32 characters that start six characters after the first match of the name.
		/// Substring throws if fewer than 32 characters remain, and the result is null when the
		/// name is absent.
		/// </summary>
		private static String _GetPermutation(String sDepositNocache, String sName)
		{
			String sPermutation = null;
			
			int nIndex = sDepositNocache.IndexOf(sName);

			if (nIndex != -1)
				sPermutation = sDepositNocache.Substring(nIndex + 6, 32);

			return sPermutation;
		}
		
		/// <summary>
		/// Skips the name and the two characters after it, then takes 32 characters as the policy
		/// hash. It returns null when the name does not occur.
		/// </summary>
		private static String _GetPolicy(String sPolicies, String sName)
		{
			String sPolicy = null;
			
			int nIndex = sPolicies.IndexOf(sName);

			if (nIndex != -1)
				sPolicy = sPolicies.Substring(nIndex + sName.Length + 2, 32);

			return sPolicy;
		}
		#endregion
	}
}
