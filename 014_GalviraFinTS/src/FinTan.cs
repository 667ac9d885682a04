/*
 * Handles the TAN step that goes with another order. The constructor stores the associated order,
 * the process step and the TAN process parameters. After execution, OnExecuteComplete reads each
 * HITAN response into TanInfo and ChallengeInfo, passes the order reference and every other
 * response segment to the associated order, and may copy the status segment over as well.
 * TanProcessStatus maps the step and the status codes to a result code. SetupChallengeResult
 * copies the parsed state into a FinDialogResult. TanInfo and ChallengeInfo stay null until a
 * HITAN segment has been parsed.
 */
using System;

namespace Galvira.FinTS
{
    public class FinTan : FinOrder
    {
		/// <summary>
		/// May be null; every use below checks for null first.
		/// </summary>
		private readonly FinOrder					m_aAssocOrder;
		private readonly FinTanProcessStep			m_nTanProcessStep;
		private readonly FinTanProcessParameters	m_aTanProc;

		private FinTanInfo							m_aTanInfo;
		private FinChallengeInfo					m_aChallengeInfo;

		/// <summary>
		/// The TAN order segment is the segment this order sends itself.
		/// </summary>
		public FinTan (FinOrder aAssocOrder, FinTanProcessStep nTanProcessStep, FinSegment aTanOrderSegment, FinTanProcessParameters aTanProc) : base(aTanOrderSegment, null)
		{
			m_aAssocOrder = aAssocOrder;
			m_nTanProcessStep = nTanProcessStep;
			m_aTanProc = aTanProc;
		}

		public FinOrder					AssociatedOrder { get { return m_aAssocOrder; } }
		public FinTanProcessStep		TanProcessStep { get { return m_nTanProcessStep; } }

		public FinTanInfo				TanInfo { get { return m_aTanInfo; } }
		public FinChallengeInfo			ChallengeInfo { get { return m_aChallengeInfo; } }

		/// <summary>
		/// Matches the only two codes that SetupChallengeResult accepts without throwing.
		/// </summary>
		public bool						StatusNeedTan
		{
			get
			{
				var nCode = TanProcessStatus;
				return (nCode == FinDialogResultCode.NeedTan || nCode == FinDialogResultCode.NeedDecoupled);
			}
		}

		/// <summary>
		/// The checks run in a fixed order and the first match wins. For example, a Step4 status
		/// that holds both 3945 and 30 yields NeedConfirmationOfPayee, not NeedTan.
		/// </summary>
		public FinDialogResultCode TanProcessStatus
		{
			get
			{
				// HKTAN Step 4:
				// 3945 (Bestätigung des Überweisungsempfängers erforderlich),

				if (m_nTanProcessStep == FinTanProcessStep.Step4 && StatusContainsCode(0x0F69))
					return FinDialogResultCode.NeedConfirmationOfPayee;

				// HKTAN Step 3 or 4:
				// 3955 (Starker Kundenauthentifizierung für App-Freigabe wurde angestossen. )

				if (m_nTanProcessStep == FinTanProcessStep.Step3 || m_nTanProcessStep == FinTanProcessStep.Step4)
				{
					if (StatusContainsCode(0x0F73))
						return FinDialogResultCode.NeedDecoupled;
				}

				// HKTAN Step 2 or Status:
				// 3956 (Noch nicht freigegeben. )

				if (m_nTanProcessStep == FinTanProcessStep.Step2 || m_nTanProcessStep == FinTanProcessStep.Status)
				{
					if (StatusContainsCode(0x0F74))
						return FinDialogResultCode.NeedDecoupled;
				}

				// HKTAN Step 1:
				// 30 (TAN erforderlich)

				if (m_nTanProcessStep == FinTanProcessStep.Step1 && StatusContainsCode(0x1E))
					return FinDialogResultCode.NeedTan;

				// HKTAN Step 3 or 4:
				// 30 (TAN erforderlich)

				if (m_nTanProcessStep == FinTanProcessStep.Step3 || m_nTanProcessStep == FinTanProcessStep.Step4)
				{
					if (StatusContainsCode(0x1E))
						return FinDialogResultCode.NeedTan;
				}

				// HKTAN Step 4 with order reference:

				if (m_nTanProcessStep == FinTanProcessStep.Step4 && m_aTanInfo != null && m_aTanInfo.OrderRef != null && m_aChallengeInfo != null)
					return FinDialogResultCode.NeedTan;

				// All done, either await push confirmation via HKTAN Status:
				// or continue with confirmed-order call via FinOrder.

				var aStatusSeg = StatusSegment;

				// With no status segment there is nothing to report, so the result counts as
				// success.
				if (aStatusSeg == null)
					return FinDialogResultCode.Success;

				if (!aStatusSeg.Success)
					return FinDialogResultCode.Error;

				return FinDialogResultCode.Success;
			}
		}

		/// <summary>
		/// Only valid when TanProcessStatus is NeedTan or NeedDecoupled. Any other status,
		/// NeedConfirmationOfPayee included, throws.
		/// </summary>
		internal void		SetupChallengeResult (FinDialogResult aResult)
		{
			var aCode = TanProcessStatus;

			switch (aCode)
			{
			case FinDialogResultCode.NeedTan:
			case FinDialogResultCode.NeedDecoupled:
				aResult.Code = aCode;
				// Null when no HITAN segment was parsed or when the bank sent "noref".
				aResult.OrderRef = m_aTanInfo?.OrderRef;
				aResult.TanProcessParameters = m_aTanProc;
				aResult.ChallengeInfo = m_aChallengeInfo;
				aResult.TanInfo = m_aTanInfo;
				aResult.PendingOrder = m_aAssocOrder;
				break;
			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Returns false when there is no status segment, so callers need no null check.
		/// </summary>
		public bool			StatusContainsCode (int nStatusCode)
		{
			return (StatusSegment != null && StatusSegment.ContainsCode(nStatusCode));
		}

		/// <summary>
		/// This order keeps the HITAN segments. Every other response segment goes to the associated
		/// order, so that order sees its own results.
		/// </summary>
		protected override void	OnExecuteComplete (FinDialog aDialog)
		{
			foreach (FinSegment aSeg in ResponseSegments)
			{
				if (aSeg.Type == "HITAN")
				{
					_ParseHITAN (aDialog, aSeg);

					if (m_aAssocOrder != null && m_aTanInfo != null && !string.IsNullOrEmpty(m_aTanInfo.OrderRef))
						m_aAssocOrder.SetTanOrderRef (m_aTanInfo.OrderRef);

					continue;
				}

				if (m_aAssocOrder != null)
					m_aAssocOrder.AddResponseSegment (aSeg);
			}

			// For Step2 and Status, this status always replaces the associated order's status. For
			// Step4 it does so only when the associated order succeeded but this status failed.
			// Other steps leave that status alone.
			if (m_aAssocOrder != null && StatusSegment != null)
			{
				switch (m_nTanProcessStep)
				{
				case FinTanProcessStep.Step2:
				case FinTanProcessStep.Status:
					m_aAssocOrder.SetStatusSegment (StatusSegment);
					return;
				case FinTanProcessStep.Step4:
					if (m_aAssocOrder.Success && StatusSegment.Success == false)		// Step4 status might have useful error message:
						m_aAssocOrder.SetStatusSegment (StatusSegment);
					break;
				}
			}
		}

		/// <summary>
		/// Fields from element 5 onward shift with the segment version, so nIdx must advance in
		/// exactly this order.
		/// </summary>
		private void		_ParseHITAN (FinDialog aDialog, FinSegment aHITAN)
		{
			var aTanProc = aDialog.TanProcess;
			var nStep = aHITAN.GetTanProcessStep(2, 1);

			m_aTanInfo = new FinTanInfo();
			m_aChallengeInfo = new FinChallengeInfo();

			FinByteBuffer aBuf = aHITAN.GetBinaryElement(3, 1);
			if (aBuf != null)
				m_aTanInfo.OrderSegmentHash = aBuf.ToArray();
			
			string s = aHITAN.GetStringElement(4, 1);
			if (s == "noref")
				s = null;
			m_aTanInfo.OrderRef = s;

			int nIdx = 5;

			s = aHITAN.GetStringElement(nIdx++, 1);		// Challenge; prefixed with CHLGUC, CHLGTEXT of HHDuc
			if (s != null && aTanProc != null)
			{
				// CHLGUC:

				if (s.StartsWith("CHLGUC  ") && s.Length > 12)
				{
					// The four characters after the eight-character prefix give the length of the
					// block. For example, "CHLGUC  0005ABCDErest" gives nLen 5, sUC "ABCDE" and s
					// "rest".
					int nLen = FinUtil.TryParseInt32(s.Substring(8, 4), 0);

					if (nLen > 0 && s.Length > 12 + nLen)
					{
						string sUC = s.Substring(12, nLen);
						s = s.Substring (12 + nLen);

						// For these processes the block is Base64. Invalid Base64 throws
						// FormatException, which is not caught here.
						if (aTanProc.TechnicalIdentification.StartsWith("HHD1.3") && aTanProc.TechnicalIdentification.EndsWith("QR"))
							m_aChallengeInfo.ChallengeMatrixCode = Convert.FromBase64String (sUC);					// is a QR code string; just pass raw data through in binary...
						else
							m_aChallengeInfo.ChallengeHHDUC = sUC;
					}
				}

				// CHLGTEXT:

				if (s.StartsWith("CHLGTEXT") && s.Length > 12)
					s = s.Substring(12);
			}
			// Keeps the text with its markup, while Challenge gets the TrimHTML version. When
			// aTanProc is null, no prefix is removed.
			m_aChallengeInfo.ChallengeHTML = s;
			
			if (s != null)
				s = FinUtil.TrimHTML (s);
			
			m_aChallengeInfo.Challenge = s;

			// The binary element is read as an HHDuc string when it is under 256 bytes, and as a
			// matrix code container otherwise.
			if (aHITAN.Version >= 4)
			{
				var aHHDuc = aHITAN.GetBinaryElement (nIdx++, 1);
				m_aChallengeInfo.ChallengeBinary = aHHDuc;

				if (aHHDuc != null)
				{
					if (aHHDuc.Length < 256)
					{
						string sData = aHHDuc.ToString();
						m_aChallengeInfo.ChallengeHHDUC = sData;
					}
					else
						m_aChallengeInfo.ChallengeMatrixCode = _ExtractMatrixCode(aHHDuc);
				}
			}

			// Date and time are two parts of one element, so the index moves on only once.
			m_aChallengeInfo.ChallengeExpiryDate = aHITAN.GetDateElement(nIdx, 1);
			m_aChallengeInfo.ChallengeExpiryTime = aHITAN.GetTimeElement(nIdx, 2);
			nIdx++;

			// Which fields exist depends on the version, and each one read moves the index on.
			if (aHITAN.Version < 6)
				m_aTanInfo.TanListNumber = aHITAN.GetStringElement(nIdx++, 1);

			if (aHITAN.Version == 1)
				m_aTanInfo.TanExtraInfo = aHITAN.GetStringElement(nIdx++, 1);

			if (aHITAN.Version >= 2 && aHITAN.Version < 6)
				m_aTanInfo.BEN = aHITAN.GetStringElement(nIdx++, 1);

			if (aHITAN.Version >= 3)
				m_aTanInfo.TanMediaName = aHITAN.GetStringElement(nIdx++, 1);

			// Either condition drops the challenge completely, while TanInfo stays as it is.
			if ((StatusSegment != null && StatusSegment.ContainsCode(3076)) ||
			    (m_aChallengeInfo != null && m_aChallengeInfo.Challenge == "nochallenge"))
				 m_aChallengeInfo = null;
		}

		/// <summary>
		/// Both lengths are big-endian. For example, 00 02 AA BB 00 03 01 02 03 skips AA BB and
		/// returns 01 02 03. Null comes back whenever a length runs past the end.
		/// </summary>
		private static byte[]	_ExtractMatrixCode (FinByteBuffer aBuf)
		{
			// Byte[2]      Length of the first block
			// Byte[len]    First block, skipped
			// Byte[2]      Length of the image data
			// Byte[len]    Image data, returned

			try
			{
				var aUBuf = aBuf.Bytes;
				// The buffer is a slice of Bytes, so every index is counted from Offset in the
				// underlying array.
				int i = aBuf.Offset;
				int m = i + aBuf.Length;

				if (i + 2 > m)
					return null;

				int x = aUBuf[i] * 256 + aUBuf[i + 1];
				i += 2;

				if (i + x > m)
					return null;

				i += x;

				if (i + 2 > m)
					return null;

				int n = aUBuf[i] * 256 + aUBuf[i + 1];
				i += 2;

				if (i + n > m)
					return null;

				byte[] aData = new byte[n];
				Buffer.BlockCopy(aUBuf, i, aData, 0, n);

				return aData;
			}
			catch
			{
				// Any exception while reading also gives null, the same as a bad length.
				return null;
			}
		}
    }
}
