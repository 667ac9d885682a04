using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


namespace Galvira.FinTS
{
	/// <summary>
	/// This enumerator builds a fresh FinStatus on each Current call, so objects from separate
	/// reads are not the same instance.
	/// </summary>
	internal class FinStatusSegmentEnumerator : IEnumerator
	{
		private FinStatusSegment m_aStatusSegment;
		private int m_nStatusIndex;


		public void Reset ()
		{
			m_nStatusIndex = -1;
		}


		public Object Current
		{
			get
			{
				// Current before the first MoveNext is rejected. After MoveNext returns false, it
				// is left to GetStatus to reject the index.
				if (m_nStatusIndex == -1)
					throw new InvalidOperationException ();

				return m_aStatusSegment.GetStatus (m_nStatusIndex);
			}
		}


		public bool MoveNext ()
		{
			m_nStatusIndex++;
			return m_nStatusIndex < m_aStatusSegment.Count;
		}


		public FinStatusSegmentEnumerator (FinStatusSegment aStatusSegment)
		{
			this.m_aStatusSegment = aStatusSegment;
			m_nStatusIndex = -1;
		}
	}


	/// <summary>
	/// Represents global status information returned by the FinTS server.
	/// </summary>

	public class FinStatusSegment : IEnumerable
	{
		/// <summary>
		/// The segment is held as the single source of truth, and status objects are re-read from
		/// it on demand.
		/// </summary>
		private FinSegment m_aHIRMX;

		private int m_nCount;

		private bool m_fSuccess;
		private bool m_fWarnings;


		/// <summary>
		/// Return the segment containing the global status information.
		/// </summary>

		public FinSegment Segment
		{
			get { return m_aHIRMX; }
		}


		/// <summary>
		/// Return the number of contained status objects.
		/// </summary>
		/// <remarks>
		/// 	This is equal to the number of (potentially unsuccessful) requests
		/// 	made to the FinTS server.
		/// </remarks>

		public int Count
		{
			get { return m_nCount; }
		}


		/// <summary>
		/// Return whether all requests terminated successfully.
		/// </summary>

		public bool Success
		{
			get { return m_fSuccess; }
		}


		/// <summary>
		/// Return whether any requests produced warnings.
		/// </summary>

		public bool Warnings
		{
			get { return m_fWarnings; }
		}


		/// <summary>
		/// Return the value of the scroll reference returned on Fetch commands
		/// that had Mode = Start.
		/// </summary>
		/// <remarks>
		/// 	The returned string describes the scroll reference as, sadly,
		/// 	"transaction reference identification". Strictly speaking,
		/// 	this is an accurrate description of the purpose the scroll
		/// 	reference serves.
		/// </remarks>

		public string ScrollRef
		{
			get
			{
				string sScroll = null;

				// The scroll reference is taken from parameter element 4 of the first 3040 status.
				// It is null when no such status exists.
				int nIndex = FindCode (3040);
				if (nIndex >= 0)
					sScroll = m_aHIRMX.GetStringElement (2 + nIndex, 4);

				return sScroll;
			}
		}


		//
		// Ctors
		//


		public FinStatusSegment (FinSegment aSegment)
		{
			if (aSegment == null)
				throw new ArgumentNullException ();

			// Only global (HIRMG) and segment-level (HIRMS) reply segments have this status
			// layout.
			if (aSegment.Type != "HIRMG" && aSegment.Type != "HIRMS")
				throw new ArgumentOutOfRangeException ();

			m_aHIRMX = aSegment;

			// This count excludes DEG 1; every following DEG is one status.
			m_nCount = aSegment.MaxDEG - 1;

			// Codes 9000 and above count as errors and 3000..8999 as warnings. An empty segment
			// reports success with no warnings.
			m_fSuccess = true;
			m_fWarnings = false;

			for (int nIndex = 0; nIndex < m_nCount; nIndex++)
			{
				int nCode = aSegment.GetIntegerElement (2 + nIndex, 1);
				if (nCode >= 9000)
					m_fSuccess = false;
				else if (nCode >= 3000)
					m_fWarnings = true;
			}
		}


		//
		// Methods
		//


		/// <summary>
		/// Search for the status code given.
		/// </summary>
		/// <returns>
		/// 	>= 0 : Index of the first occurrence of the status code.
		/// 	   -1 : Not found.
		/// </returns>

		public int FindCode (int nCode)
		{
			int nPos = -1;

			for (int nIndex = 0; nIndex < m_nCount; nIndex++)
			{
				if (m_aHIRMX.GetIntegerElement (2 + nIndex, 1) == nCode)
				{
					nPos = nIndex;
					break;
				}
			}

			return nPos;
		}


		/// <summary>
		/// Search for the status code given.
		/// </summary>

		public bool ContainsCode (int nCode)
		{
			return FindCode (nCode) >= 0;
		}


		/// <summary>
		/// Return index of the status object with the highest return code.
		/// </summary>
		/// <remarks>
		/// 	This comes handy when you want to diagnose problems without
		/// 	depriving yourself of detailed status codes returned by the
		/// 	FinTS server. Error codes > 9000 always is highest. If there
		/// 	are multiple error codes and warnings, the highest error or the
		/// 	highest warning, whichever code is greater, is returned.
		/// </remarks>

		public int FindMax ()
		{
			// Code 0 never replaces the start value. With no statuses, or only code 0, index 0 is
			// returned, even when Count is 0.
			int nPos = 0;
			int nMax = 0;

			for (int nIndex = 0; nIndex < m_nCount; nIndex++)
			{
				int nCode = m_aHIRMX.GetIntegerElement (2 + nIndex, 1);
				if (nCode > nMax)
				{
					nPos = nIndex;
					nMax = nCode;
				}
			}

			return nPos;
		}


		/// <summary>
		/// Return the status code of the status object with index given.
		/// </summary>

		public int GetStatusCode (int nStatusIndex)
		{
			// Only the upper bound is checked here.
			if (nStatusIndex >= m_nCount)
				throw new ArgumentOutOfRangeException ();

			return m_aHIRMX.GetIntegerElement (2 + nStatusIndex, 1);
		}


		/// <summary>
		/// Return the status object with index given.
		/// </summary>

		public FinStatus GetStatus (int nStatusIndex)
		{
			if (nStatusIndex >= m_nCount)
				throw new ArgumentOutOfRangeException ();

			// The index is translated to the DEG position the same way as in FindCode.
			return FinStatus.GetStatusDEG (m_aHIRMX, 2 + nStatusIndex);
		}


		/// <summary>
		/// Try to find a status object with the given status code.
		/// </summary>
		/// <returns>
		/// 	The first status object with the given code or null
		/// 	if none was found.
		/// </returns>

		public FinStatus FindStatus (int nStatusCode)
		{
			int nIndex = FindCode (nStatusCode);

			if (nIndex >= 0)
				return GetStatus (nIndex);
			else
				return null;
		}


		/// <summary>
		/// Try to find all status objects with the given status code.
		/// </summary>
		/// <returns>
		/// 	An array of status objects with the given
		/// 	status code.
		/// </returns>

		public FinStatus[] FindAllStatus (int nStatusCode)
		{
			List<FinStatus> aList = new List<FinStatus> ();

			for (int nIndex = 0; nIndex < m_nCount; nIndex++)
			{
				// This compares the raw code first and builds a FinStatus only for the matches.
				// Returns an empty array, never null, when nothing matches.
				if (m_aHIRMX.GetIntegerElement (2 + nIndex, 1) == nStatusCode)
					aList.Add (GetStatus (nIndex));
			}

			return aList.ToArray ();
		}


		/// <summary>
		/// Less compressed version of the method found in FinStatus.
		/// </summary>

		public override string ToString ()
		{
			StringBuilder aSB = new StringBuilder (200);

			for (int nIndex = 0; nIndex < m_nCount; nIndex++)
			{
				FinStatus aStatus = GetStatus (nIndex);

				if (nIndex > 0)
					aSB.Append ("; ");

				aSB.Append (aStatus.ToString ());
			}

			return aSB.ToString ();
		}


		/// <summary>
		/// Same as <see cref="GetStatus (Int32)"/>
		/// </summary>

		public FinStatus this [int nStatusIndex]
		{
			get { return GetStatus (nStatusIndex); }
		}


		/// <summary>
		/// IEnumerable interface
		/// </summary>

		public IEnumerator GetEnumerator ()
		{
			return new FinStatusSegmentEnumerator (this);
		}
	}
}
