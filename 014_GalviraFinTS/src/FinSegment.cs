using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
public partial class FinSegment
{
	/// <summary>Text type (first component of segment header element).</summary>
	public String Type
	{
		get
		{
			return GetStringElement(1,1);
		}
		set
		{
			if (value == null)
				throw new ArgumentNullException();
			if (value.Length == 0 || value.Length > 6)
				throw new ArgumentOutOfRangeException();
			SetStringElement(1,1, value);
		}
	}

	/// <summary>The 'H' from 'HKAAA'.</summary>
	public Char SegTypeIssuer
	{
		get
		{
			String sType = this.Type;
			// A segment with no type falls back to 'H' rather than failing.
			if (! String.IsNullOrEmpty(sType))
				return sType[0];
			return 'H';
		}
	}

	/// <summary>Running segment number (second component of segment header element).</summary>
	public Int32 SegNo
	{
		get
		{
			return GetIntegerElement(1,2);
		}
		set
		{
			if (value < 1)
				throw new ArgumentOutOfRangeException();
			SetIntegerElement(1,2, value);
		}
	}

	/// <summary>Segment version (third component of segment header element).</summary>
	public Int32 Version
	{
		get
		{
			return GetIntegerElement(1,3);
		}
		set
		{
			if (value < 0 || value > 999)
				throw new ArgumentOutOfRangeException();
			SetIntegerElement(1,3, value);
		}
	}

	/// <summary>Reference segment number (fourth component of segment header element).</summary>
	public Int32 RefSegNo
	{
		get
		{
			return GetIntegerElement(1,4);
		}
		set
		{
			if (value < 1 || value > 999)
				throw new ArgumentOutOfRangeException();
			SetIntegerElement(1,4, value);
		}
	}

	/// <summary>All data elements of the segment, in ascending position order.</summary>
	public IList Elements
	{
		get
		{
			return m_vaDataElement;
		}
	}

	/// <summary>Return the max data element group (DEG) number present.</summary>
	public Int32 MaxDEG
	{
		get
		{
			// Relies on the list being sorted by position and non-empty; on an empty segment this
			// indexes -1 and throws.
			return m_vaDataElement[m_vaDataElement.Count - 1].DEG;
		}
	}

	/// <summary>Given a data element group number, return the max position of
	/// group data (GD) elements present in that data element group, or 0 if
	/// the group is not present at all.</summary>
	public Int32 MaxGD (Int32 nDEG)
	{
		if (nDEG < 1)
			throw new ArgumentOutOfRangeException("nDEG");

		Int32 nIndex;
		// Looking up the first element of the following group gives the insertion point just past
		// this group's last element, so the element before it is the group's highest GD. This
		// assumes the list is non-empty and nDEG is not the first present group ahead of any
		// element; with index 0 the lookup would underflow.
		_Locate(nDEG + 1, 1, out nIndex); // The first data element of the next DEG.
		FinDataElement aDE = m_vaDataElement[nIndex - 1]; // nIndex points past this group.

		if (aDE.DEG != nDEG)
			return 0; // DEG not present.

		return aDE.GD;
	}

}

}
