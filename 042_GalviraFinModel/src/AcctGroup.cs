using Galvira.FinModel;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// Configures a named group of bank accounts, which can optionally be collapsed and expanded.
	/// </summary>
	public sealed class AcctGroup: AcctChoice
	{
		public AcctGroup(Model aModel)
			: base(aModel)
		{
		}
		
		
	//  INTERNALS
	
		internal AcctGroup(Model aModel, PersistBinData aBinData)
			: base(aModel, aBinData)
		{
			// Fields are read in the same order WriteBin writes them, after the base data;
			// changing either side alone corrupts every stored group.
			m_nPosition = aBinData.ReadInt16();
			m_sName = aBinData.ReadString();
			m_sDescription = aBinData.ReadString();
			m_nFlags = (AcctGroupFlags)aBinData.ReadInt32();
		}
		
		
		internal override void WriteBin(PersistBinData aBinData)
		{
			// Base data must come first because the loading constructor reads it through the base
			// constructor before these fields.
			base.WriteBin(aBinData);
						
			// Position is stored as 16 bits although the field is an int, so values outside the
			// Int16 range do not survive a save and reload.
			aBinData.WriteInt16(m_nPosition);
			aBinData.WriteString(m_sName);
			aBinData.WriteString(m_sDescription);
			aBinData.WriteInt32((int)m_nFlags);
		}
		
		
	//  PROPERTIES
	
		/// <summary>
		/// Gets the kind of object represented by this instance.
		/// Constant is AcctChoiceType.AcctGroup.
		/// </summary>
		public override AcctChoiceType ChoiceType
		{
			get { return AcctChoiceType.AcctGroup; }
		}
		
	
		/// <summary>
		/// Gets the list of Accts in this Group whose Visibility flag
		/// is set to Show, ordered by position in the Accts collection.
		/// </summary>
		public override Acct[] GetAccts()
		{
			List<Acct> vAccts = new List<Acct>();
			
			// The kid accts must be sorted in Accts collection order.
			foreach (Acct aAcct in Model.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.Hide))
			{
				// Membership is held only on the Acct side by GroupOID; a group keeps no list of
				// its own.
				if (aAcct.GroupOID == OID)
					vAccts.Add(aAcct);
			}
			
			// Sort relies on the Acct comparison, so the result follows Acct ordering rather than
			// enumeration order.
			vAccts.Sort();
			return vAccts.ToArray();
		}
		
		
		/// <summary>
		/// The nunber of Accts contained in this group.
		/// </summary>
		public int Count
		{
			get
			{
				int nCount = 0;
				// Unlike GetAccts, this counts every Acct in the group, hidden ones included, so
				// Count can exceed GetAccts().Length.
				foreach (Acct aAcct in Model.Accts.GetAllAccts())
				{
					if (aAcct.GroupOID == OID)
						++nCount;
				}
				return nCount;
			}
		}
		
		
		/// <summary>
		/// Gets the position of the group within its AcctGroups
		/// collection.
		/// </summary>
		public int Position
		{
			get { return m_nPosition; }
			set
			{
				if (value != m_nPosition)
				{
					m_nPosition = value;
					// Only a position change passes true to SetDirty; name, description and flag
					// changes pass false.
					SetDirty(true);
				}
			}
		}
		/// <summary>
		/// Sets the field without marking the group dirty, for positions realigned by the
		/// collection.
		/// </summary>
		internal void SetPosition(int nPosition)
		{ m_nPosition = nPosition; }
		
		
		/// <summary>
		/// Gets or sets the title of this Group.
		/// </summary>
		public string Name
		{
			get { return m_sName; }
			set
			{
				string sName = Model.Trim(value);
				if (sName != m_sName)
				{
					m_sName = sName;
					SetDirty(false);
				}
			}
		}
		

		/// <summary>
		/// Gets or sets the desciption of this Group.
		/// </summary>
		public string Description
		{
			get { return m_sDescription; }
			set
			{
				string sDesc = Model.Trim(value);
				if (sDesc != m_sDescription)
				{
					m_sDescription = sDesc;
					SetDirty(false);
				}
			}
		}
		
		
		/// <summary>
		/// Gets or sets a flag that determines whether the UI should show the icon of the first
		/// visible Acct in the group, or the generic bank account icon if
		/// there are no visible Accts in the group.
		/// </summary>
		public bool ShowFirstAcctIcon
		{
			// An anonymous group never reports ShowFirstAcctIcon, even when the stored flag is
			// set, because it shows no title row.
			get { return (m_nFlags & AcctGroupFlags.ShowFirstAcctIcon) != 0 && (m_nFlags & AcctGroupFlags.AnonymousGroup) == 0; }
			set
			{
				// Here fIsSet holds the current flag state; the setter only writes and marks
				// dirty when the value actually differs.
				bool fIsSet = (m_nFlags & AcctGroupFlags.ShowFirstAcctIcon) != 0;
				if (value && !fIsSet)
				{
					m_nFlags |= AcctGroupFlags.ShowFirstAcctIcon;
					SetDirty(false);
				}
				else if (!value && fIsSet)
				{
					m_nFlags &= ~AcctGroupFlags.ShowFirstAcctIcon;
					SetDirty(false);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a flag that, when true, indicates this group should have no title
		/// displayed.
		/// </summary>
		public bool AnonymousGroup
		{
			get { return (m_nFlags & AcctGroupFlags.AnonymousGroup) != 0; }
			set
			{
				bool fIsSet = (m_nFlags & AcctGroupFlags.AnonymousGroup) != 0;
				if (value && !fIsSet)
				{
					m_nFlags |= AcctGroupFlags.AnonymousGroup;
					SetDirty(false);
				}
				else if (!value && fIsSet)
				{
					m_nFlags &= ~AcctGroupFlags.AnonymousGroup;
					SetDirty(false);
				}
			}
		}
		
		
		/// <summary>
		/// Gets or sets a flag that, when true, indicates that accounts in this group
		/// should be excluded from account group totals.
		/// </summary>
		public override bool ExcludeFromTotals
		{
			get { return (m_nFlags & AcctGroupFlags.ExcludeFromTotals) != 0; }
			set
			{
				bool fIsSet = (m_nFlags & AcctGroupFlags.ExcludeFromTotals) != 0;
				if (value && !fIsSet)
				{
					m_nFlags |= AcctGroupFlags.ExcludeFromTotals;
					SetDirty(false);
				}
				else if (!value && fIsSet)
				{
					m_nFlags &= ~AcctGroupFlags.ExcludeFromTotals;
					SetDirty(false);
				}
			}
		}
		
		
		/// <summary>
		/// See KeyedValue.ListPrimaryText.
		/// </summary>
		public override string ListPrimaryText
		{
			// A null name falls back to the generic caption; an empty name is returned as is.
			get { return m_sName ?? Caption; }
		}
		
		
		/// <summary>
		/// See KeyedValue.ListSecondaryText.
		/// </summary>
		public override string ListSecondaryText
		{
			get
			{
				// Zero and one get their own texts; any other count, e.g. 5, uses the formatted
				// plural text.
				int nNumberOfAccts = Count;
				switch (nNumberOfAccts)
				{
					case 0:
						return Txt.Get("AcctGroup_CountZero");
					case 1:
						return Txt.Get("AcctGroup_CountOne");
					default:
						return Txt.Format("AcctGroup_CountMany", nNumberOfAccts);
				}
			}
		}
		
		
		/// <summary>
		/// See KeyedValue.IsGhost.
		/// </summary>
		public override bool IsGhost
		{
			get { return AnonymousGroup; }
		}
		
		
		public override string AcctIconName
		{
			get
			{
				// Stays null when ShowFirstAcctIcon is off, leaving the icon choice to the caller.
				string sIconName = null;
				
				// Get icon name from first visible Acct in existing Group.
				if (ShowFirstAcctIcon)
				{
					Acct[] vAccts = GetAccts();
					if (vAccts.Length != 0)
						sIconName = vAccts[0].AcctIconName;
					else
						sIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.Bank);
				}
	
				return sIconName;
			}
		}
		
		
		/// <summary>
		/// Collapses this AcctGroup so that in lists its contained Acct objects are replaced
		/// by this instance.  Expand can be called to show them again.
		/// </summary>
		public void Collapse()
		{
			// A group not yet added to a collection has no parent, so collapsing, expanding and
			// toggling do nothing.
			AcctGroups vAcctGroups = (AcctGroups)Parent;
			if (vAcctGroups != null)
				vAcctGroups.Collapse(OID);
		}

		
		/// <summary>
		/// Checks the state of the display setting for this AcctGroup.
		/// </summary>
		public bool IsCollapsed
		{
			get
			{
				AcctGroups vAcctGroups = (AcctGroups)Parent;
				return vAcctGroups != null && vAcctGroups.IsCollapsed(OID);
			}
		}
		
		
		/// <summary>
		/// Gets whether this AcctGroup can currently be collapsed.
		/// </summary>
		public bool IsCollapsible
		{
			// Anonymous groups are always listed expanded, so they are never offered as
			// collapsible.
			get { return !IsCollapsed && !AnonymousGroup; }
		}
		
		
		/// <summary>
		/// Reexpands this AcctGroup so that in lists contained Acct objects will again
		/// be shown.
		/// </summary>
		public void Expand()
		{
			AcctGroups vAcctGroups = (AcctGroups)Parent;
			if (vAcctGroups != null)
				vAcctGroups.Expand(OID);
		}
		
		
		/// <summary>
		/// Toggles this AcctGroup open or closed or vice versa, so that in lists
		/// contained Acct objects will vanish or reappear, respectively.
		/// </summary>
		public void ToggleCollapsed()
		{
			AcctGroups vAcctGroups = (AcctGroups)Parent;
			if (vAcctGroups != null)
				vAcctGroups.ToggleCollapsed(OID);
		}
		

		/// <summary>
		/// See AcctChoice.GetSummaryItems.
		/// Note: for a group to have non-null SummaryItems it must be collapted.
		/// </summary>
		public override AcctSummaryItems GetSummaryItems()
		{
			// An expanded group returns null so its totals are not shown on top of those of its
			// visible Accts.
			return IsCollapsed ? base.GetSummaryItems() : null;
		}
		
		
		/// <summary>
		/// See AcctChoice.Caption.
		/// </summary>
		public override string Caption
		{
			get { return Txt.Get("AcctGroup_Caption"); }
		}
		
				
		/// <summary>
		/// Compares this Group to another for list ordering purposes.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			AcctGroup aGroup = (AcctGroup)aObject;
			// The cast runs before the null check, so a non-group argument throws rather than
			// reaching it.
			if (aGroup == null) return -1;
			// Ties on Position fall back to OID so the order stays stable; e.g. positions 2 and 2
			// with OIDs 7 and 9 give -2.
			int nCompare = Position - aGroup.Position;
			if (nCompare == 0) nCompare = OID - aGroup.OID;
			return nCompare;
		}
		
		
		/// <summary>
		/// Returns the Name of this Group.
		/// </summary>
		public override string ToString()
		{
			return ListPrimaryText;
		}
		
			
	//  Internals

		private int m_nPosition;
		private string m_sName;
		private string m_sDescription;
		private AcctGroupFlags m_nFlags;
	}
}
