/*
 * Builds the HKVVB processing preparation segment from the dialog's product registration number,
 * product version and language. After execution it applies the response to the contact and dialog.
 * HIKIM notices move to the dialog's BankNotices. HIBPA and the unrecognised segments that follow
 * it form new bank parameter data. HIUPA with its HIUPD segments forms new user parameter data.
 * HISYN sets the customer system ID, and HITAB replaces the TAN media. All contact changes run
 * between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// The order for fetching the bank's parameter and the user's parameter data (HKVVB).
	/// </summary>
	public class FinProcPreparationOrder : FinOrder
	{
		// Construction.

		/// <summary>
		/// Constructor to create a generic order for parsing.
		/// </summary>
		public FinProcPreparationOrder()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aHKVVB">The order segment.</param>
		public FinProcPreparationOrder(FinSegment aHKVVB)
			: base(aHKVVB, null)
		{
		}

		/// <summary>
		/// Build the Processing preparation order.
		/// </summary>
		/// <param name="aDialog">The dialog.</param>
		/// <param name="nBPDVersion">The requested BPD version.</param>
		/// <param name="nUPDVersion">The requested UPD version.</param>
		/// <returns>The Procedure preparation order.</returns>
		/// <exception cref="ArgumentNullException">A required parameter is null.</exception>
		/// <exception cref="InvalidOperationException">The dialog has no product registration number or version.</exception>
		public static FinProcPreparationOrder Build(FinDialog aDialog,
			int nBPDVersion, int nUPDVersion)
		{
			if(aDialog == null)
			{
				throw new ArgumentNullException();
			}
			if (aDialog.DialogProductRegisterNo == null || aDialog.DialogProductVersion == null)
			{
				throw new InvalidOperationException();
			}
			int nVersion = 2;
			// Segment version 3 is used when the contact's FinTS version is 300 or more, or
			// IsSparkasse is set. For example, version 220 without that flag gives HKVVB version
			// 2.
			if(aDialog.Contact.FinTSVersion >= 300 || aDialog.Contact.IsSparkasse)
			{
				nVersion = 3;
			}

			FinSegment aHKVVB = new FinSegment("HKVVB", nVersion);
			aHKVVB.SetIntegerElement(2, 1, nBPDVersion);
			aHKVVB.SetIntegerElement(3, 1, nUPDVersion);
			aHKVVB.SetIntegerElement(4, 1, (int)aDialog.Language);
			aHKVVB.SetStringElement(5, 1, aDialog.DialogProductRegisterNo);
			aHKVVB.SetStringElement(6, 1, aDialog.DialogProductVersion);

			return new FinProcPreparationOrder(aHKVVB);
		}

		// Overrides.

		internal override byte[] ComputeOrderHash(FinTanProcessParameters aTanProc)
		{
			if (aTanProc == null) {
				throw new ArgumentNullException();
			}
			// Only TAN process 1 gets the builder's default hash value. Every other process gets
			// null.
			if (aTanProc.TanProcess == 1) { // One-Step HHD-UC Procedure.
				return FinTanBuilder.ORDERSEGMENTHASHDEFAULTVALUE;
			}
			return null;
		}

		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			FinBankParamData aBPD = null;
			FinUserParamData aUPD = null;

			FinSegments aResponseSegments = ResponseSegments;
			// Each pass takes the first remaining HIKIM and removes it, so the loop ends once none
			// are left. This keeps notices out of the parameter data parsing below.
			while (true)
			{
				FinSegment aHIKIM = aResponseSegments.FindSegment("HIKIM", 0);
				if (aHIKIM == null)
				{
					break;
				}
				aDialog.BankNotices.Add(aHIKIM);
				aResponseSegments.Remove(aHIKIM);
			}

			FinContact aContact = aDialog.Contact;
			// The finally block makes sure EndUpdate runs even when a duplicate or misplaced
			// segment throws partway through.
			aContact.BeginUpdate();
			try
			{
				// Segment order matters. Any segment type not listed below is added to the bank
				// parameter data, so an HIBPA must come before it. Each HIUPD must come after an
				// HIUPA.
				foreach (FinSegment aSegment in aResponseSegments)
				{
					switch (aSegment.Type)
					{
						case "HIBPA":
							{
								if (aBPD != null)
								{
									throw new InvalidOperationException("HKVVB: Multiple HIBPA segments in response.");
								}
							}
							// Break, unlike the continue used in the other cases, falls through to
							// the line after the switch. That line creates the bank parameter data
							// from this HIBPA.
							break;
						case "HIUPA":
							{
								if (aUPD != null)
								{
									throw new InvalidOperationException("HKVVB: Multiple HIUPA segments in response.");
								}
								aUPD = new FinUserParamData(aSegment);
							}
							continue;
						case "HIUPD":
							{
								if (aUPD == null)
								{
									throw new InvalidOperationException("HKVVB: HIUPD without HIUPA segment in response.");
								}
								aUPD.Add(aSegment);
							}
							continue;
						case "HISYN":
							{
								string sCustSysID = aSegment.GetStringElement(2, 1);
								if (String.IsNullOrEmpty(sCustSysID))
								{
									// An empty or missing system ID leaves the contact's current
									// one in place.
									continue;
								}
								aContact.CustSysID = sCustSysID;
							}
							continue;
						case "HITAB":
							{
								// TAN Media List.
								FinTanMedia[] vTanMedias = FinTanMediaList.ParseTanMedias(aSegment);
								// An empty or unparsable media list leaves the existing TAN media
								// unchanged.
								if (vTanMedias != null && vTanMedias.Length > 0) {
									aContact.TanMedias = vTanMedias;
								}
							}
							continue;
						default:
							{
								if (aBPD == null)
								{
									throw new InvalidOperationException("HKVVB: Required HIBPA segment is missing in response.");
								}
								aBPD.Add(aSegment);
							}
							continue;
					}
					aBPD = new FinBankParamData(aSegment);
				}

				// The contact's BPD and UPD are only replaced when the response contained the
				// matching HIBPA or HIUPA.
				if (aBPD != null)
				{
					aContact.BPD = aBPD;
				}
				if (aUPD != null)
				{
					// Take over the SEPA info from the old UPD.
					FinUserParamData aOldUPD = aDialog.Contact.UPD;
					if (aOldUPD != null)
					{
						foreach (FinSepaAcctInfoResp aSepaInfo in aOldUPD.SepaInfos)
						{
							aUPD.Add(aSepaInfo.HISPA);
						}
					}
					aContact.UPD = aUPD;
				}

				// Parameters of status 3920 are collected only when a status segment is present.
				// Without any 3920 status, AllowedSecurityFunctions is left unchanged.
				FinStatus[] vFunctionBlocked = StatusSegment?.FindAllStatus(3920);
				if (vFunctionBlocked != null && vFunctionBlocked.Length > 0)
				{
					List<string> vsCurrentBlockedFunctions = new List<string>();
					foreach(FinStatus aStatus in vFunctionBlocked)
					{
						if(aStatus.Parameters != null)
						{
							foreach(string sParam in aStatus.Parameters)
							{
								// A parameter is kept only if it is exactly three digits starting
								// with 9, excluding 998 and 999. For example, "942" is kept, while
								// "999" and "42" are skipped.
								if(!String.IsNullOrEmpty(sParam) && sParam.Length == 3 &&
									sParam[0] == '9' && FinUtil.IsDigits(sParam) && sParam != "998" && sParam != "999")
								{
									vsCurrentBlockedFunctions.Add(sParam);
								}
							}
						}
					}

					aContact.AllowedSecurityFunctions = vsCurrentBlockedFunctions.ToArray();
				}
			}
			finally {
				aContact.EndUpdate();
			}
		}
	}
}
