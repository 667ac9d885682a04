using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// Contains a set of BPD segments. The set usually contains a segment of type FinBankParam(First),
	/// a HIKPV segment, a HIPINS segment, and an arbitrary number of HISHV segments.
	/// </summary>
	public sealed class FinBankParamData : IEnumerable
	{
		#region FINALS

		/// <summary>
		/// Slot 5 of HIPINS holds the PIN and TAN limits first, then segment-type and TAN-flag
		/// pairs starting at element 6.
		/// </summary>
		private const int HIPINS_STARTDEG = 5;
		private const int HIPINS_STARTGD = 6;
		#endregion

		#region FIELDS

		private FinSegment m_aHIPINS;
		private FinSegments m_aBPDSequence = new FinSegments();
		private FinSecurityMethodParam m_aHISHV;

		#endregion

		#region CTOR

		public FinBankParamData()
		{
		}


		public FinBankParamData(FinSegment aHIBPA)
		{
			if (aHIBPA == null)
				throw new ArgumentNullException();
			// Only a HIBPA may start the sequence, because the HIBPA property expects it at index
			// 0.
			if (aHIBPA.Type != "HIBPA")
				throw new ArgumentException();
			m_aBPDSequence.Add(aHIBPA);
		}
		#endregion

		#region PROPS

		public bool IsEmpty => m_aBPDSequence.Count == 0;
		#endregion

		#region METHODS

		public void Clear()
		{
			m_aBPDSequence.Clear();
			m_aHIPINS = null;
			m_aHISHV = null;
		}

		internal void Add(FinSegment aBPDSegment)
		{
			switch( aBPDSegment.Type )
			{
				case "HIPINS":
					m_aHIPINS = aBPDSegment;
					// Sorting on insertion keeps the type/flag pairs ordered so they are stored
					// sorted.
					_SortSegmentTypes(m_aHIPINS, HIPINS_STARTDEG, HIPINS_STARTGD);
					break;
				case "HISHV":
					m_aHISHV = new FinSecurityMethodParam(aBPDSegment);
					break;
				default:
					break;
			}
			// Every segment, including HIPINS and HISHV, also goes into the plain sequence.
			m_aBPDSequence.Add(aBPDSegment);
		}
		#endregion

		#region Basic Parameters

		/// <summary>
		/// Gets the first segment in the BPD sequence, if there is one, else it
		/// is an error situation worth at least an exception, because this segment
		/// obviously must be present in any valid BPD instance.
		/// 
		/// FinBankParamData ( FinBankParam ( FinBankParamBlock + FinBankParamChannels ) * )
		/// 
		/// According to ZKA we expect to see exactly this:
		/// 
		/// HIBPA
		/// HIPINS
		/// HIKPV
		/// HISHV + 
		/// 
		/// </summary>
		public FinSegment HIBPA => !this.IsEmpty ? ((m_aBPDSequence[0].Type == "HIBPA") ? m_aBPDSequence[0] : throw new InvalidOperationException("HIBPA: First BPD segment is no HIBPA segment.")) : throw new InvalidOperationException("HIBPA: No BPD segments are available.");

		/// <summary>
		/// Gets the three-digit country code of the bank.
		/// </summary>
		public string CountryCode => HIBPA.GetStringElement(3,1);

		/// <summary>
		/// Gets the bank code (e.g. "BLZ").
		/// </summary>
		public string BankCode => HIBPA.GetStringElement(3,2);

		/// <summary>
		/// Gets the version number of the bank parameter data.
		/// </summary>
		public int Version => HIBPA.GetIntegerElement(2,1);

		/// <summary>
		/// Gets the name of the bank.
		/// </summary>
		public string BankName => HIBPA.GetStringElement(4,1);

		/// <summary>
		/// Gets the maximum number of order segments per message the institute supports.
		/// </summary>
		public int MaxOrderTypes => HIBPA.GetIntegerElement(5,1);

		/// <summary>
		/// Gets the language codes the bank supports for error messages and other readable
		/// texts.
		/// </summary>
		public FinLanguage[] Languages
		{
			get
			{
				int nMax = HIBPA.MaxGD(6);
				var arrLanguages = new FinLanguage[nMax];
				for( int n=1; n <= nMax; n++ )
					arrLanguages[n-1] = (FinLanguage) HIBPA.GetIntegerElement(6,n);
				return arrLanguages;
			}
		}

		/// <summary>
		/// Gets the versions of the HBCI/FinTS standard the bank supports.
		/// </summary>
		public int[] FinTSVersions
		{
			get
			{
				int nMax = HIBPA.MaxGD(7);
				var arrRaw = new int[nMax];
				for( int n=1; n <= nMax; n++ )
					arrRaw[n-1] = HIBPA.GetIntegerElement(7,n);
				return arrRaw;
			}
		}

		/// <summary>
		/// Gets the maximum message size this service provider can handle.
		/// </summary>
		public int MaxMsgSize => HIBPA.GetIntegerElement(8,1);

		/// <summary>
		/// Gets the minimum timeout period.
		/// </summary>
		public int MinTimeout => HIBPA.GetIntegerElement(9,1);

		/// <summary>
		/// Gets the maximum timeout period.
		/// </summary>
		public int MaxTimeout => HIBPA.GetIntegerElement(10,1);


		/// <summary>
		/// Gets the segment that contains communications addresses.
		/// </summary>
		public FinSegment HIKOM => m_aBPDSequence.FindSegment("HIKOM", 0);

		/// <summary>
		/// Gets the segment that contains security method description.
		/// </summary>
		public FinSegment HISHV => (m_aHISHV != null) ? m_aHISHV.HISHV : null;

		/// <summary>
		/// Returns a FinSecurityMethodParam instance representing information in the BPD about a certain security method.
		/// </summary>
		public FinSecurityMethodParam SecurityMethodParam => m_aHISHV;

		/// <summary>
		/// Gets the segment that contains public key information.
		/// </summary>
		public FinSegment HIKPV => m_aBPDSequence.FindSegment("HIKPV", 0);

		/// <summary>
		/// Gets the minimal length of pins required.
		/// </summary>
		public int MinLenPin
		{
			get
			{
				int nMinLenPin = 0;
				if (m_aHIPINS != null)
				{
					nMinLenPin = m_aHIPINS.GetIntegerElement(HIPINS_STARTDEG, 1);
					// A missing minimum is read as 1 and a missing maximum as 99, while 0 means no
					// HIPINS at all.
					if (nMinLenPin == 0)
						nMinLenPin = 1;
				}
				return nMinLenPin;
			}
		}

		/// <summary>
		/// Gets the maximum length of pins required.
		/// </summary>
		public int MaxLenPin
		{
			get
			{
				int nMaxLenPin = 0;
				if (m_aHIPINS != null)
				{
					nMaxLenPin = m_aHIPINS.GetIntegerElement(HIPINS_STARTDEG, 2);
					if (nMaxLenPin == 0)
						nMaxLenPin = 99;
				}
				return nMaxLenPin;
			}
		}
		/// <summary>
		/// Gets the maximum length of TANs.
		/// </summary>
		public int MaxLenTan
		{
			get
			{
				int nMaxLenTan = 0;
				if (m_aHIPINS != null)
				{
					nMaxLenTan = m_aHIPINS.GetIntegerElement(HIPINS_STARTDEG, 3);
					if (nMaxLenTan == 0)
						nMaxLenTan = 99;
				}
				return nMaxLenTan;
			}
		}

		/// <summary>
		/// Gets the expected name of the user ID.
		/// </summary>
		public string TextUserID => (m_aHIPINS != null) ? m_aHIPINS.GetStringElement(HIPINS_STARTDEG, 4) : null;

		/// <summary>
		/// Gets the textual description of the customer ID.
		/// </summary>
		public string TextCustID => (m_aHIPINS != null) ? m_aHIPINS.GetStringElement(HIPINS_STARTDEG, 5) : null;
		#endregion

		#region Segments

		/// <summary>
		/// Gets the HIPINS segment contained in this BPD.
		/// </summary>
		public FinSegment HIPINS => m_aHIPINS;


		/// <summary>
		/// Searches for a communications address of a given protocol in the HIKOM segment.
		/// </summary>
		/// <param name="nCommService">The protocol of the address to seach for.</param>
		/// <returns></returns>
		public string FindCommAddress(FinCommService nCommService)
		{
			var aHIKOM = this.HIKOM;
			if (aHIKOM != null)
			{
				// Searches slots 4 to 12 for the first non-empty address of the requested service.
				for (int nGD = 4; nGD < 13; nGD++)
				{
					var eCommService = (FinCommService) aHIKOM.GetIntegerElement(nGD, 1);
					var sAddress = aHIKOM.GetStringElement(nGD, 2);

					if ((eCommService == nCommService) && (sAddress != null) && (sAddress != ""))
						return sAddress;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a segment from the BPD with the given type up to a certain version.
		/// </summary>
		/// <param name="sSegmentType"></param>
		/// <param name="nMaxSegmentVersion"></param>
		/// <returns></returns>
		public FinSegment FindParameterSegment(string sSegmentType, int nMaxSegmentVersion)
		{
			return m_aBPDSequence.FindSegment(sSegmentType, nMaxSegmentVersion);
		}


		/// <summary>
		/// Gets an int that indicates whether it is required to pass a TAN in a message
		/// that contains an order with a certain segment type, or not. Values can be -1,
		/// 0 or 1 meaning: unknown, not required, required.
		/// </summary>
		/// <param name="sSegmentType"></param>
		/// <returns></returns>
		public int TanRequired(string sSegmentType)
		{
			if (sSegmentType == null)
				throw new ArgumentNullException();
			if (sSegmentType.Length == 0)
				throw new ArgumentOutOfRangeException();
			if (m_aHIPINS == null)
				return -1;

			int nRequired = -1;
			int nSegDEG = HIPINS_STARTDEG;
			int nSegGD = HIPINS_STARTGD;

			// Pairs are read until the first missing type; returns -1 if the type is not listed.
			for (;;)
			{
				string sTypeParam = m_aHIPINS.GetStringElement(nSegDEG, nSegGD);
				if (sTypeParam == null)
					break;
				if (sTypeParam == sSegmentType)
				{
					nRequired = (m_aHIPINS.GetBoolElement(nSegDEG, nSegGD + 1)) ? 1 : 0;
					break;
				}
				nSegGD += 2;
			}
			return nRequired;
		}
		#endregion

		#region IEnumerable
		/// <summary>
		/// Gets the number of BPD sequence segments contained in this
		/// FinBankParamData instance.
		/// </summary>
		public int Count => m_aBPDSequence.Count;

		/// <summary>
		/// Returns an enumerator that enumerates over all segments contained in
		/// the BPD sequence.
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			return m_aBPDSequence.GetEnumerator();
		}
		#endregion

		#region io

		public void Write(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			m_aBPDSequence.Write(aStream, false);
		}


		/// <summary>
		/// Reads FinBankParamData from a stream.
		/// </summary>
		/// <param name="aStream">
		/// The stream to read the BPD segments from.
		/// </param>
		public static FinBankParamData Read(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			FinBankParamData aBPD = new FinBankParamData();
			for (;;)
			{
				// Reads segments until the stream delivers none.
				var aSegment = FinSegment.Read(aStream, int.MaxValue, true);
				if (aSegment == null)
					break;
				aBPD.Add(aSegment);
			}
			return aBPD;
		}

		#endregion

		#region PRIVATE STATICS

		/// <summary>
		/// Sorts the segment types the bank supports alphabetically.
		/// </summary>
		/// <param name="aXIPINS"></param>
		private static void _SortSegmentTypes(FinSegment aXIPINS, int nDEG, int nGD)
		{
			// Selection sort over pairs in ordinal order; each swap moves the TAN flag along with
			// its type so the pairs stay intact.
			int nMaxGD = aXIPINS.MaxGD(nDEG);
			while (nGD < nMaxGD)
			{
				string sCurSegType = aXIPINS.GetStringElement(nDEG, nGD);
				bool bCurSegSigReq = aXIPINS.GetBoolElement(nDEG, nGD + 1);
				int nSwap_GD = -1;
				string sSmalleStyped = sCurSegType;

				for (int nCur_GD = nGD + 2; nCur_GD < nMaxGD; nCur_GD += 2)
				{
					string sCur_SegType = aXIPINS.GetStringElement(nDEG, nCur_GD);
					if (string.CompareOrdinal(sCur_SegType, sSmalleStyped) < 0)
					{
						nSwap_GD = nCur_GD;
						sSmalleStyped = sCur_SegType;
					}
				}
				if (nSwap_GD >= 0)
				{
					bool bSwapSegSigReq = aXIPINS.GetBoolElement(nDEG, nSwap_GD + 1);
					aXIPINS.SetStringElement(nDEG, nGD, sSmalleStyped);
					aXIPINS.SetBoolElement(nDEG, nGD + 1, bSwapSegSigReq);
					aXIPINS.SetStringElement(nDEG, nSwap_GD, sCurSegType);
					aXIPINS.SetBoolElement(nDEG, nSwap_GD + 1, bCurSegSigReq);
				}
				nGD += 2;
			}
		}
		#endregion
	}
}
