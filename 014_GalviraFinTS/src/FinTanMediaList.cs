/*
 * Order that fetches the list of TAN media. When execution completes, OnExecuteComplete passes
 * each HITAB response segment to ParseTanMedias. ParseTanMedias reads one medium per data element
 * group from the third group on. The combined result is exposed through TanMedias and, when
 * non-empty, stored on the dialog's contact.
 */
using System.Collections.Generic;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Auftrag zum Abruf der Liste der TAN-Medien.
	/// </summary>
	public class FinTanMediaList : FinOrder
	{
		public FinTanMediaList()
		{
		}
		
		public FinTanMediaList(FinSegment aHKTAB)
			: base(aHKTAB, null)
		{
		}

		#region Public members...
		/// <summary>
		/// Auswahlkriterium für HITAB: '0':'Alle', '1':'nur aktive', '2':'nur verfügbare'
		/// </summary>
		public int TanMediaUseOption
		{
			get { return m_nTanMediaUseOption; }
		}

		public FinTanMedia[] TanMedias
		{
			get { return m_vTanMedias; }
		}
		#endregion

		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			List<FinTanMedia> vTanMedias = new List<FinTanMedia>();
			foreach (FinSegment aHITAB in ResponseSegments)
			{
				// Each segment overwrites the use option, so with several response segments the
				// last one's value remains.
				m_nTanMediaUseOption = aHITAB.GetIntegerElement(2/*DEG*/, 1);
				vTanMedias.AddRange(ParseTanMedias(aHITAB));
			}
			m_vTanMedias = vTanMedias.ToArray();
			// An empty result leaves the contact's previous media list in place.
			if (m_vTanMedias.Length > 0)
			{
				aDialog.Contact.TanMedias = m_vTanMedias;
			}
		}

		/// <summary>
		/// Extrahiert die Tan-Media-Einträge aus einem HITAB Segment.
		/// </summary>
		internal static FinTanMedia[] ParseTanMedias(FinSegment aHITAB)
		{
			List<FinTanMedia> vTanMedias = new List<FinTanMedia>();
			// The entries start after the first two groups. For example, MaxDEG 5 gives three
			// entries in groups 3, 4 and 5. MaxDEG 2 or less gives an empty array.
			int nCount = aHITAB.MaxDEG - 2;
			for (int i = 0; i < nCount; i ++)
			{
				FinTanMedia aTanMedia = _GetTanMedia(aHITAB, 3 + i);
				vTanMedias.Add(aTanMedia);
			}
			return vTanMedias.ToArray();
		}

		private static FinTanMedia _GetTanMedia(FinSegment aHITAB, int nDEG)
		{
			FinTanMedia aTanMedia = new FinTanMedia();
			// Elements are read strictly in sequence. Each version check must sit exactly where
			// that version inserts its element, or every later field shifts.
			int i = 1;
			aTanMedia.TanMediaClass = aHITAB.GetStringElement(nDEG, i++);
			aTanMedia.TanMediaStatus = (FinTanMediaStatus) aHITAB.GetIntegerElement(nDEG, i++);
			if (aHITAB.Version >= 5)
			{
				aTanMedia.SecurityFunction = aHITAB.GetIntegerElement(nDEG, i++);
			}
			aTanMedia.CardNumber = aHITAB.GetStringElement(nDEG, i++);
			aTanMedia.CardSequenceNumber = aHITAB.GetStringElement(nDEG, i++);
			if (aHITAB.Version >= 2)
			{
				aTanMedia.CardType = aHITAB.GetIntegerElement(nDEG, i++);
				// The ordering account spans four consecutive elements. It is kept only if an
				// account number is present.
				FinAcct aOrderingCustAcct = new FinAcct();
				aOrderingCustAcct.AcctNo = aHITAB.GetStringElement(nDEG, i++);
				aOrderingCustAcct.SubAcctCharacteristic = aHITAB.GetStringElement(nDEG, i++);
				aOrderingCustAcct.CountryCode = aHITAB.GetStringElement(nDEG, i++);
				aOrderingCustAcct.BankCode = aHITAB.GetStringElement(nDEG, i++);
				if (aOrderingCustAcct.AcctNo != null)
				{
					aTanMedia.OrderingCustAcct = aOrderingCustAcct;
				}
				aTanMedia.ValidFrom = aHITAB.GetDateElement(nDEG, i++);
				aTanMedia.ValidTo = aHITAB.GetDateElement(nDEG, i++);
			}
			aTanMedia.TanListNumber = aHITAB.GetStringElement(nDEG, i++);
			if (aHITAB.Version >= 2)
			{
				aTanMedia.TanMediaName = aHITAB.GetStringElement(nDEG, i++);
				if (aHITAB.Version >= 3)
				{
					aTanMedia.MobilePhoneNumberMasked = aHITAB.GetStringElement(nDEG, i++);
				}
				if (aHITAB.Version >= 4)
				{
					aTanMedia.MobilePhoneNumber = aHITAB.GetStringElement(nDEG, i++);
				}
				// The SMS charging account is read as an international account starting here. It
				// takes six elements, hence the jump by six instead of one.
				aTanMedia.SmsChargingAcct = aHITAB.GetIntlAccount(nDEG, i);
				i += 6;
			}
			aTanMedia.AvailableTANCount = aHITAB.GetIntegerElement(nDEG, i++);
			aTanMedia.LastUseDate = aHITAB.GetDateElement(nDEG, i++);
			aTanMedia.ActivationDate = aHITAB.GetDateElement(nDEG, i++);
			return aTanMedia;
		}

		/// <summary>
		/// Both keep their defaults, 0 and null, until execution completes.
		/// </summary>
		private int m_nTanMediaUseOption;
		private FinTanMedia[] m_vTanMedias;
	} // class FinTanMediaList
} // namespace Galvira.FinTS
