using System;
using System.Text;

using Galvira.Swift;


namespace Galvira.FinTS
{
	/// <summary>
	/// Represents status information returned by the FinTS server.
	/// </summary>
	/// <remarks>
	/// <para>
	/// 	By construction type FinStatus is incomplete in the sense that
	/// 	additional information has to be supplied to complete the whole
	/// 	structure. The construction is done in this way to get a clear
	/// 	separation between public interface and internal interface.
	/// </para>
	/// <para>
	/// 	For incoming messages the structure is completed as soon as it
	/// 	is read from a response segment.
	/// </para>
	/// <para>
	/// 	For outgoing messages a FinStatus object has to be completed
	/// 	before it is added to a FinStatusSegment. This is done in the
	/// 	method <see cref="SetStatusDEG"/>.
	/// </para>
	/// <para>
	/// 	Non-FinTS data elements contained in message segments and order
	/// 	segments are also encapsulated by the FinStatus structure. FinStatus
	/// 	therefore plays a role similar to an atomic element in the segment
	/// 	structure of a FinTS message.
	/// </para>
	/// </remarks>

	public class FinStatus : ICloneable
	{
		// Attributes
		
		private int m_nCode;
		private int m_nDEG;
		private int m_nGD;
		private string m_sText;
		private string[] m_vsParameters;


		/// <summary>
		/// Constructor.
		/// </summary>

		public FinStatus ()
		{
		}


		/// <summary>
		/// Copy constructor (cloning).
		/// </summary>
		/// <param name="aStatus">
		/// 	The status object from which to copy all attributes.
		/// </param>

		public FinStatus (FinStatus aStatus)
		{
			if (aStatus == null)
				throw new ArgumentNullException ("aStatus");

			// The parameter array is assigned by reference, so the clone and the source share one
			// array; only the fields themselves are copied.
			this.m_nCode  = aStatus.m_nCode;
			this.m_nDEG   = aStatus.m_nDEG;
			this.m_nGD    = aStatus.m_nGD;
			this.m_sText  = aStatus.m_sText;
			this.m_vsParameters = aStatus.m_vsParameters;
		}


		/// <summary>
		/// Return the code.
		/// </summary>

		public int Code
		{
			get { return m_nCode; }
			set
			{
				// The code range 0..9999 matches the four digits that CodeAsString prints.
				if (value < 0 || value > 9999)
					throw new ArgumentOutOfRangeException ();
				m_nCode = value;
			}
		}

		public string CodeAsString
		{
			// The "D4" format zero-pads the code to four digits, so 10 prints as "0010".
			get { return m_nCode.ToString ("D4"); }
		}


		/// <summary>
		/// Return the HIRMS/HIRMG segment position of the referencing data element or group.
		/// </summary>

		public int DEG
		{
			get { return m_nDEG; }
		}

		/// <summary>
		/// Return the HIRMS/HIRMG segment position of the referencing data element within the DEG group
		/// or 0 if the reference points to a DEG-group.
		/// </summary>

		public int GD
		{
			get { return m_nGD; }
		}


		public FinStatus SetRef (int nDE)
		{
			// A plain DE reference is 1..999; GD is reset to 0, which marks "points to the whole
			// group".
			if (nDE <= 0 || nDE > 999)
				throw new ArgumentOutOfRangeException ();

			m_nDEG = nDE;
			m_nGD = 0;
			return this;
		}


		public FinStatus SetRef (int nDEG, int nGD)
		{
			// Both parts must be 1..999 here; a GD of 0 is only reached through the one-argument
			// overload.
			if (nDEG <= 0 || nDEG > 999 || nGD <= 0 || nGD > 999)
				throw new ArgumentOutOfRangeException ();

			m_nDEG = nDEG;
			m_nGD = nGD;
			return this;
		}


		/// <summary>
		/// Return or set the reference as a string.
		/// </summary>

		public string Ref
		{
			get
			{
				// A DEG of 0 means no reference is set, so the getter returns null rather than
				// "0". SetStatusDEG relies on this to omit the element.
				if (m_nDEG == 0)
					return null;
				else if (m_nGD == 0)
					return m_nDEG.ToString ();
				else
					return m_nDEG.ToString () + "," + m_nGD.ToString ();
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException ();

				// Seven characters is the longest valid form, "999,999".
				if (value.Length == 0 || value.Length > 7)
					throw new ArgumentOutOfRangeException ();

				int nDEG = 0;
				int nGD  = 0;
				bool fGD = false;
				
				foreach (char ch in value)
				{
					if (ch == ',')
					{
						// only one comma allowed

						if (nDEG == 0 || fGD)
							throw new ArgumentOutOfRangeException ();
						
						fGD = true;
					}
					else if (ch < '0' || ch > '9')
						throw new ArgumentOutOfRangeException ();
					else
					{
						// no embedded blanks allowed

						if (fGD)
						{
							// Digits are accumulated in decimal. For example, "12,3" gives DEG 12
							// and GD 3.
							nGD *= 10;
							nGD += ch - '0';
						}
						else
						{
							nDEG *= 10;
							nDEG += ch - '0';
						}
					}
				}

				// This is checked after the loop because the length limit still allows values such
				// as "1000". A trailing comma, as in "5,", leaves GD at 0 and is accepted as a
				// plain DEG reference.
				if (nDEG == 0 || nDEG > 999 || nGD > 999)
					throw new ArgumentOutOfRangeException ();

				// Fields are assigned only after the whole string is validated, so a rejected
				// value leaves the previous reference unchanged.
				m_nDEG = nDEG;
				m_nGD  = nGD;
			}
		}


		/// <summary>
		/// Return or set the text.
		/// </summary>
		/// <remarks>
		/// 	FinTS strings are limited to <= 80 characters. Therefore it depends
		/// 	on the servers implementation whether longer strings are truncated or
		/// 	rejected as a whole. In the latter case you will typically get a
		/// 	syntax error.
		/// </remarks>

		public string Text
		{
			get { return m_sText; }
			set { m_sText = value; }
		}


		/// <summary>
		/// Return or set the parameters.
		/// </summary>

		public string[] Parameters
		{
			get { return m_vsParameters; }
			set { m_vsParameters = value; }
		}


		public void SetParameters (params string[] vsParameters)
		{
			Parameters = vsParameters;
		}


		/// <summary>
		/// Static factory method, retrieves status data from a HIRMG or HIRMS segment.
		/// </summary>
		/// <param name="aSegment">
		/// 	The segment found to contain the status encapsulated by this class.
		/// </param>
		/// <param name="nDEG">
		/// 	The DEG position of this status within the given segment.
		/// </param>

		public static FinStatus GetStatusDEG (FinSegment aSegment, int nDEG)
		{
			FinStatus aStatus = new FinStatus ();
			aStatus._GetStatusDEG (aSegment, nDEG);
			return aStatus;
		}


		/// <summary>
		/// Composes a string that represents all of the encapsulated status information.
		/// </summary>
		/// <param name="nParts">
		/// 	Specify which parts of the status information to put into the string.
		/// </param>

		public string ToString (FinStatusParts nParts)
		{
			// The output is laid out as "code text (ref parameters)". For example, code 3040, ref
			// "2,1" and one parameter "X" give "3040 <text> (2,1 X)".
			StringBuilder aSB = new StringBuilder (120);

			// Code

			if (nParts.HasFlag (FinStatusParts.Code))
			{
				aSB.Append (CodeAsString);
			}

			// Text

			if (nParts.HasFlag (FinStatusParts.Text))
			{
				if (aSB.Length > 0)
					aSB.Append (' ');

				aSB.Append (m_sText);
			}

			// Ref

			bool fRef = false;

			if (nParts.HasFlag (FinStatusParts.Ref))
			{
				// The reference is only printed when it is set, so the opening parenthesis may
				// instead be emitted by the parameters block.
				if (m_nDEG != 0)
				{
					if (aSB.Length > 0)
						aSB.Append (' ');

					aSB.Append ("(");
					fRef = true;

					aSB.Append (Ref);
				}
			}

			// Parameters

			if (nParts.HasFlag (FinStatusParts.Parameters))
			{
				if (m_vsParameters != null)
				{
					if (aSB.Length > 0)
						aSB.Append (' ');

					// This opens the parenthesis only when no reference opened it, so exactly one
					// pair surrounds the reference and parameters together.
					if (!fRef)
					{
						aSB.Append ("(");
						fRef = true;
					}

					for (int nIndex = 0; nIndex < m_vsParameters.Length; nIndex++)
					{
						if (nIndex > 0)
							aSB.Append ("; ");

						aSB.Append (m_vsParameters [nIndex]);
					}
				}
			}

			// end of ref/parameters

			if (fRef)
				aSB.Append (")");

			return aSB.ToString ();
		}


		public override string ToString ()
		{
			return ToString (FinStatusParts.All);
		}


		/// <summary>
		/// Implementation of the <see cref="ICloneable"/> interface.
		/// </summary>

		public virtual object Clone ()
		{
			return new FinStatus (this);
		}



		//
		// Internal implementaion
		//


		internal void SetStatusDEG (FinSegment aSegment, int nDEG)
		{
			// Element 1 is the code, 2 the optional reference, 3 the text, and 4 onward the
			// parameters. _GetStatusDEG reads the same layout.
			aSegment.SetIntegerElement (nDEG, 1, m_nCode);

			string sRef = Ref;
			if (!string.IsNullOrEmpty (sRef))
				aSegment.SetStringElement (nDEG, 2, sRef);

			aSegment.SetStringElement (nDEG, 3, m_sText);

			if (m_vsParameters != null)
				for (int nPar = 0; nPar < m_vsParameters.Length; nPar++)
					aSegment.SetStringElement (nDEG, 4 + nPar, m_vsParameters [nPar]);
		}


		private void _GetStatusDEG (FinSegment aSegment, int nDEG)
		{
			// Assigning through the Code and Ref properties applies their range checks, so a
			// malformed server reply throws here.
			Code = aSegment.GetIntegerElement (nDEG, 1);

			Text = aSegment.GetStringElement (nDEG, 3);

			string sRef = aSegment.GetStringElement (nDEG, 2);
			// A status without a reference element keeps DEG and GD at 0, so Ref stays null.
			if (sRef != null)
				Ref = sRef;

			// The first three group elements are code, reference and text; anything beyond them is
			// a parameter. If there are no extra elements, Parameters stays null rather than being
			// an empty array.
			int nParCount = aSegment.MaxGD (nDEG) - 3;
			if (nParCount > 0)
			{
				string[] vsPar = new string [nParCount];

				for (int n = 0; n < nParCount; n++)
					vsPar [n] = aSegment.GetStringElement (nDEG, n + 4);

				Parameters = vsPar;
			}
		}
	}
}
