using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>Builder for <see cref="FinMailListOrder" /> orders.</summary>
	public class FinMailListBuilder : FinOrderBuilder
	{
		// Configuration

		private IReadOnlyDictionary<string, string> m_vMailTypes;	// Nullable


		/// <summary>Constructs a builder instance for <see cref="FinMailListOrder" /> orders.</summary>
		public FinMailListBuilder(FinContact aContact) :
				base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] aOrderSegmentInfos = {
				new FinOrderSegmentInfo("HKPOF", "HIPOFS", 2, 300, true),
				new FinOrderSegmentInfo("HKPOF", "HIPOFS", 1, 300, true),
			};

			Init(aOrderSegmentInfos);


			if(IsSupported) {
				Dictionary<string, string> vMailTypes = new Dictionary<string, string>();

				// Mail type entries begin after the boolean flags: element 6 in version 2, element
				// 3 in version 1; at most 99 elements are scanned.
				int nElementNo = SegmentVersion >= 2 ? 6 : 3;

				for(int i = 0, j = nElementNo + 99; nElementNo < j; nElementNo++, i++) {
					// Two semicolon-separated entries per element: mail type;description
					string sMailType = GetStringParameter(nElementNo);
					// The first empty element ends the list.
					if(String.IsNullOrEmpty(sMailType)) break;

					string[] vMailTypeParts = sMailType.Split(new Char[] { ';' });
					// An entry without exactly one ';', or with an empty part, ends the list
					// instead of being skipped.
					if(vMailTypeParts.Length != 2 || String.IsNullOrEmpty(vMailTypeParts[0]) || String.IsNullOrEmpty(vMailTypeParts[1])) break;

					// Add element to dictionary
					vMailTypes[vMailTypeParts[0]] = vMailTypeParts[1];
				}

				m_vMailTypes = vMailTypes;
			}
		}

		/// <summary>Mail type can be specified.</summary>
		public bool MailTypeAllowed {
			get {
				return GetBoolParameter(1);
			}
		}

		/// <summary>Maximum number of entries can be limited.</summary>
		public bool MaxEntriesAllowed {
			get {
				return GetBoolParameter(2);
			}
		}

		/// <summary>Use a specific mail box.</summary>
		public bool MailBoxIDAllowed {
			get {
				return SegmentVersion >= 2 && GetBoolParameter(3);
			}
		}

		/// <summary>Use a specific archive status.</summary>
		public bool ArchiveStatusAllowed {
			get {
				return SegmentVersion >= 2 && GetBoolParameter(4);
			}
		}

		/// <summary>List of available mail types.</summary>
		public IReadOnlyDictionary<string, string> MailTypes {
			get {
				return m_vMailTypes;
			}
		}

		/// <summary>Use a specific start and end date.</summary>
		public bool DateRangeAllowed {
			get {
				return SegmentVersion >= 2 && GetBoolParameter(5);
			}
		}


		/// <summary>Builds a mail list order.</summary>
		/// <param name="sMailType">(Optional) Default: <b>null</b> retrieves all available mail types. Otherwise one of the <see cref="MailTypes" /> dictionary keys can be used.</param>
		/// <param name="sMailBoxID">(Optional) The ID of the mail box containing the documents to be listed. If this is left empty, documents from all mail boxes matching the parameter selection will be listed. Used only if <see cref="MailBoxIDAllowed" />.</param>
		/// <param name="nArchiveStatus">(Optional) Whether to retrieve information about documents that are (not) in an archive. If this is left empty, no filtering will be applied based on the archiving status. Used only if <see cref="ArchiveStatusAllowed" />.</param>
		/// <param name="tStartDate">Optional start date filter, used only if <see cref="DateRangeAllowed" />.</param>
		/// <param name="tEndDate">Optional end date filter, used only if <see cref="DateRangeAllowed" />.</param>
		/// <param name="nMaxNoEntries">Maximum number of entries that is included in the response. 0 indicates no restriction.</param>
		/// <param name="sScrollRef">Scroll reference from a previous response. Leave <b>null</b> if not available.</param>
		/// <exception cref="ArgumentException">Invalid argument.</exception>
		/// <returns>Mail list order instance.</returns>
		public FinMailListOrder Build(string sMailType = null, string sMailBoxID = null, FinMailArchiveStatus nArchiveStatus = FinMailArchiveStatus.Null, SwiftDate tStartDate = default, SwiftDate tEndDate = default, int nMaxNoEntries = 0, string sScrollRef = null)
		{
			if(nMaxNoEntries < 0) throw new ArgumentException("nMaxNoEntries");

			FinSegment aOrderSegment = BuildOrderSegment(null);

			int nElementNo = 2;

			// Mail type [optional]
			if(MailTypeAllowed && !String.IsNullOrEmpty(sMailType)) {
				aOrderSegment.SetStringElement(nElementNo, 1, sMailType);	// Empty: Default value will be used
			}
			nElementNo++;
    
			// Version 2 adds four elements before the maximum entries: mailbox ID, archive status,
			// start date and end date. Version 1 puts maximum entries at 3 and the scroll
			// reference at 4, matching FinMailListOrder.InsertScrollRef.
			if(aOrderSegment.Version >= 2) {
				// Mailbox ID [optional]
				if(MailBoxIDAllowed && !String.IsNullOrEmpty(sMailBoxID)) {
					aOrderSegment.SetStringElement(nElementNo, 1, sMailBoxID);
				}
				nElementNo++;
	
				// Archive status [optional]
				if(ArchiveStatusAllowed && nArchiveStatus != FinMailArchiveStatus.Null) {
					aOrderSegment.SetIntegerElement(nElementNo, 1, (int)nArchiveStatus);
				}
				nElementNo++;
	
				if(DateRangeAllowed) {
					if(!tStartDate.IsNull) {
						aOrderSegment.SetDateElement(nElementNo, 1, tStartDate);
					}
	
					if(!tEndDate.IsNull) {
						aOrderSegment.SetDateElement(nElementNo + 1, 1, tEndDate);
					}
				}
				// Both date positions are always consumed so the following elements stay in place.
				nElementNo += 2;
			}

			// Maximum entries [optional]

			if(MaxEntriesAllowed && nMaxNoEntries != 0) {
				aOrderSegment.SetIntegerElement(nElementNo, 1, nMaxNoEntries);		// Empty or 0: Default value will be used
			}
			nElementNo++;

			// Scroll reference [optional]

			if(sScrollRef != null) {
				aOrderSegment.SetStringElement(nElementNo, 1, sScrollRef);
			}
			nElementNo++;


			// Build and execute order
			return new FinMailListOrder(aOrderSegment);
		}
	}
}
