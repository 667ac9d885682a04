using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>Builder for <see cref="FinMailDownloadOrder" /> orders.</summary>
	public class FinMailDownloadBuilder : FinOrderBuilder
	{
		private IReadOnlyList<FinDocFormatInfo> m_vFormatInfos;

		/// <summary>Constructs a builder instance for <see cref="FinMailDownloadOrder" /> orders.</summary>
		public FinMailDownloadBuilder(FinContact aContact) :
				base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] aOrderSegmentInfos = {
				new FinOrderSegmentInfo("HKKAA", "HIKAAS", 2, 300, true),
				new FinOrderSegmentInfo("HKKAA", "HIKAAS", 1, 300, true),
			};

			Init(aOrderSegmentInfos);


			if(IsSupported) {
				List<FinDocFormatInfo> vFormatInfos = new List<FinDocFormatInfo>();

				// Format infos begin after the boolean flags, which are one more in version 2
				// (ConversationsAllowed); at most 99 elements are scanned.
				int nElementNo = SegmentVersion >= 2 ? 6 : 5;	// First format info element no

				for(int i = 0, j = nElementNo + 99; nElementNo < j; nElementNo++, i++) {
					FinDocFormatInfo nFormatInfo = FinDocFormatInfo.FromString(GetStringParameter(nElementNo));
					// The first missing or unparsable element ends the list, so entries after a
					// gap are ignored.
					if(nFormatInfo == null) break;	// Exit loop if element not available

					vFormatInfos.Add(nFormatInfo);
				}

				vFormatInfos.TrimExcess();

				// Stays null when the order is not supported; SupportsFormatType treats that as no
				// formats.
				m_vFormatInfos = vFormatInfos.AsReadOnly();
			}
		}

		/// <summary>Maximum number of entries can be limited.</summary>
		public bool MaxEntriesAllowed {
			get {
				return GetBoolParameter(1);
			}
		}

		/// <summary>May require a supplementary confirmation (<see cref="FinMail.AcknowledgementCode" />) to be specified with response.</summary>
		public bool MayRequireAcknowledgement {
			get {
				return GetBoolParameter(2);
			}
		}

		/// <summary>Format type can be controlled when ordering documents. Format type in this order needs to be provided if <see cref="FinMail.FormatInfos" /> lists more than one format code.</summary>
		public bool FormatTypeAllowed {
			get {
				return GetBoolParameter(3);
			}
		}

		/// <summary>Downloads can be controlled to download one document at a time or all documents at a time.</summary>
		public bool DownloadExtentAllowed {
			get {
				return GetBoolParameter(4);
			}
		}

		/// <summary>Request documents for a specific conversation (segment version 2 or higher only).</summary>
		public bool ConversationsAllowed {
			get {
				return SegmentVersion >= 2 && GetBoolParameter(5);
			}
		}

		/// <summary>List of additionally supported document formats (bank-specific).</summary>
		public IReadOnlyList<FinDocFormatInfo> FormatInfos {
			get {
				return m_vFormatInfos;
			}
		}

		/// <summary>Returns <b>true</b> if offers support for the specified format type.</summary>
		public bool SupportsFormatType(FinDocFormatType nFormatType)
		{
			if(m_vFormatInfos != null) {
				foreach(FinDocFormatInfo aFormatInfo in m_vFormatInfos) {
					if(aFormatInfo.FormatType == nFormatType) return true;
				}
			}

			return false;
		}


		/// <summary>Builds a mail download order using all information from a previously retrieved mail.</summary>
		/// <param name="aMail">Download mail that contains all necessary information for downloading the document, e.g. format type.</param>
		public FinMailDownloadOrder Build(FinMail aMail)
		{
			if(aMail == null) throw new ArgumentNullException("aMail");

			// Determine document format
			FinDocFormatInfo[] vFormatInfos = aMail.FormatInfos;
			// Null leaves the format element empty in Build, so the bank uses its default format.
			FinDocFormatType nFormatType = FinDocFormatType.Null;	// Download in bank's default format

			if(vFormatInfos != null && vFormatInfos.Length > 0) {
				// Supply first format listed by the bank
				nFormatType = vFormatInfos[0].FormatType;
			}

			// Always a single-document download with no entry limit, which satisfies the check
			// that a single download needs a document ID.
			FinMailDownloadOrder aMailDownloadOrder = Build(aMail.DocumentID, nFormatType, FinMailDownloadExtent.Single, 0);
			aMailDownloadOrder.Mail = aMail;
			return aMailDownloadOrder;
		}


		/// <summary>Builds a mail download order.</summary>
		/// <param name="sDocumentID">One of the document IDs retrieved by <see cref="FinMailListOrder" /> (<see cref="FinMailListOrder.Mails" />). Must be provided if <paramref name="nExtent" /> is <see cref="FinMailDownloadExtent.Single" />, otherwise it must be <b>null</b> or empty.</param>
		/// <param name="nFormatType">Defaults to <see cref="FinDocFormatType.Null" /> which requests the bank's default format.</param>
		/// <param name="nExtent">Defaults to <see cref="FinMailDownloadExtent.Single" />.</param>
		/// <param name="nMaxNoEntries">Maximum number of entries that is included in the response. 0 indicates no restriction.</param>
		/// <param name="sScrollRef">Scroll reference from a previous response. Leave <b>null</b> if not available.</param>
		/// <returns>Mail download order instance.</returns>
		public FinMailDownloadOrder Build(string sDocumentID, FinDocFormatType nFormatType = FinDocFormatType.Null, FinMailDownloadExtent nExtent = FinMailDownloadExtent.Single, int nMaxNoEntries = 0, string sScrollRef = null)
		{
			// A single download needs a document ID, and any other extent must have none; both
			// cases throw ArgumentException.
			if(String.IsNullOrEmpty(sDocumentID) && nExtent == FinMailDownloadExtent.Single) throw new ArgumentException();

			if(!String.IsNullOrEmpty(sDocumentID) && nExtent != FinMailDownloadExtent.Single) throw new ArgumentException();

			// Elements are written by position: 2 document ID, 3 format, 4 extent, 5 maximum
			// entries, 6 scroll reference. The counter moves on even when an element stays empty,
			// so later elements keep their positions.
			FinSegment aOrderSegment = BuildOrderSegment(null);

			int nElementNo = 2;
			
			// Document ID
			aOrderSegment.SetStringElement(nElementNo++, 1, sDocumentID);
			
			// Format type

			if(FormatTypeAllowed && nFormatType != FinDocFormatType.Null) {
				// Written only when the bank allows choosing a format; otherwise the request is
				// silently downgraded to the bank's default.
				aOrderSegment.SetIntegerElement(nElementNo, 1, (int)nFormatType);	// Empty: Use bank's default value
			}
			nElementNo++;
    
			// Download extent

			if(DownloadExtentAllowed && nExtent != FinMailDownloadExtent.Single) {
				aOrderSegment.SetIntegerElement(nElementNo, 1, (int)nExtent);		// Empty: Use bank's default value
			}
			nElementNo++;

			// Download max size

			if(MaxEntriesAllowed && nMaxNoEntries != 0) {
				// A negative limit is not rejected here and would be sent as given.
				aOrderSegment.SetIntegerElement(nElementNo, 1, nMaxNoEntries);		// Empty: Use bank's default value
			}
			nElementNo++;


			if(!String.IsNullOrEmpty(sScrollRef)) {
				// Insert scroll reference
				aOrderSegment.SetStringElement(nElementNo, 1, sScrollRef);
			}
			nElementNo++;


			// Build and execute order
			return new FinMailDownloadOrder(aOrderSegment);
		}
	}
}
