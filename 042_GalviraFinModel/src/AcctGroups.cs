using Galvira.FinModel;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// Collection of user-defined AcctGroup choices.
	/// </summary>
	public class AcctGroups: ModelCollection
	{
		internal AcctGroups(Model aModel)
			: base(aModel, aModel)
		{
			// Collapsed state is kept per device in local settings, not in the group binary data.
			m_vCollapsedGroups = new List<int>();
		}
		
		
		protected override ModelObject OnLoadObject(PersistBinData aBinData)
		{
			return new AcctGroup(Model, aBinData);
		}
		
		
		protected override void OnFinishLoad()
		{
			base.OnFinishLoad();
			// Runs after the base load so FindObject can drop saved OIDs of groups that no longer
			// exist.
			_LoadCollapsedGroups();
		}
		
		
		public AcctGroup[] GetGroups()
		{
			List<AcctGroup> vGroups = new List<AcctGroup>(Count);
			
			foreach (AcctGroup aGroup in this)
				vGroups.Add(aGroup);
			
			return vGroups.ToArray();
		}
		
		
		public AcctGroup FindGroup(int nGroupOID)
		{
			return (AcctGroup)FindObject(nGroupOID);
		}
		
		
		public AcctGroup FindGroup(string sName)
		{
			foreach (AcctGroup aGroup in this)
			{
				if (aGroup.Name == sName)
					return aGroup;
			}

			return null;
		}
		
		
		/// <summary>
		/// Adds to the given collection all Accts that belong to no group, followed by
		/// each AcctGroup with its contained Accts, unless the group is collapsed.
		/// </summary>
		public void AddGroupedAcctChoices(ICollection<AcctChoice> vAcctChoices, bool fExpandAllGroups = false, bool fIncludeAnonymousGroups = false, bool fIncludeHiddenAccts = false)
		{
			// Add any remaining Accts that belong to no group.
			Acct[] vAccts = Model.Accts.GetAllAccts();
			foreach (Acct aAcct in vAccts)
			{
				if (aAcct.Group == null)
				{
					if (fIncludeHiddenAccts || !aAcct.IsHidden)
					{
						// Ungrouped Accts are listed first and flat, so their dividers are never
						// indented.
						aAcct.IndentedDivider = false;
						vAcctChoices.Add (aAcct);
					}
				}
			}

			// Add the Groups with their contained Accts recursively if allowed.
			foreach (AcctGroup aGroup in this)
			{
				bool fIsAnonymous = aGroup.AnonymousGroup;
				// Anonymous groups and the expand-all option override the stored collapsed state.
				bool fExpand = !aGroup.IsCollapsed || fIsAnonymous || fExpandAllGroups;
				
				AcctChoice aLastChoice = null;
				
				// Contained Accts of a hidden anonymous group are still listed, just without their
				// group row.
				if (fIncludeAnonymousGroups || !fIsAnonymous)
				{
					aGroup.IndentedDivider = true;
					aLastChoice = aGroup;
					vAcctChoices.Add (aGroup);
				}

				foreach (Acct aAcct in vAccts)
				{
					if (aAcct.Group == aGroup)
					{
						if (fExpand)
						{
							if (fIncludeHiddenAccts || !aAcct.IsHidden)
							{
								aAcct.IndentedDivider = true;
								aLastChoice = aAcct;
								vAcctChoices.Add (aAcct);
							}
						}
					}
				}
				
				// Unindent the last divider of the group.
				if (aLastChoice != null)
					aLastChoice.IndentedDivider = false;
			}
		}
		
		
		public void MoveGroup(AcctGroup aGroup, int nNewPosition)
		{
			if (aGroup.Position != nNewPosition)
				MoveObject(aGroup, nNewPosition);
		}
		
		
		/// <summary>
		/// Automatically create groups based on unique Contacts, and assigns configured
		/// Accts to those groups.  Clears the groups first.
		/// Note: AcctGroup Name is set to the bank name at the time the group is
		/// created, if it is possible to determine, else to the ContactName, while
		/// Description is set to the ContactName.
		/// </summary>
		public void GroupByContact()
		{
			// Both collections stay in update mode while groups and memberships are rebuilt, so
			// listeners see one change.
			BeginUpdate();
			Model.Accts.BeginUpdate();
			
			_ClearGroups();
			
			Dictionary<string, AcctGroup> vGroups = new Dictionary<string, AcctGroup>();
			AcctGroup aOfflineGroup = null;
			
			foreach (Acct aAcct in Model.Accts)
			{
				OnlineContact aContact = aAcct.Contact;
				if (aContact != null)
				{
					// Get or create Contact group.
					string sContactName = aContact.ContactName;
					AcctGroup aContactGroup = null;
					
					// Groups are keyed by contact name, so two contacts with the same name share
					// one group.
					if (!vGroups.TryGetValue(sContactName, out aContactGroup))
					{
						string sBankName = null;
						string sBankCode = aContact.BankCode ?? aAcct.BankCode;
						// With no country code on the contact or Acct, the bank name lookup uses
						// "DE".
						string sCountryCode = aContact.CountryCode ?? aAcct.CountryCode ?? "DE";
						
						// sBankName is always null here; the check keeps the lookup order open for
						// other sources.
						if (string.IsNullOrEmpty(sBankName) && !string.IsNullOrEmpty(sBankCode))
							sBankName = Model.BankInfoService.FindBankName(sCountryCode, sBankCode);
						if (string.IsNullOrEmpty(sBankName))
							sBankName = sContactName;


						aContactGroup = new AcctGroup(Model);
						aContactGroup.Name = sBankName;
						aContactGroup.Description = sContactName;
						aContactGroup.ShowFirstAcctIcon = true;
						vGroups.Add (sContactName, aContactGroup);
						// The group is added before Accts take its OID, so the OID is the one it
						// has in this collection.
						Add (aContactGroup);
					}
					
					// Add Contact Acct to Contact group.
					aAcct.GroupOID = aContactGroup.OID;
				}
				else
				{
					// Place Contact-less Accts into one group.
					if (aOfflineGroup == null)
					{
						aOfflineGroup = new AcctGroup(Model);
						aOfflineGroup.Name = Txt.Get("AcctGroups_GroupNameOffline");
						Add (aOfflineGroup);
					}
					
					aAcct.GroupOID = aOfflineGroup.OID;
				}
			}
			
			Model.Accts.EndUpdate();
			EndUpdate();
		}
		

		public void GroupByAcctType()
		{
			BeginUpdate();
			Model.Accts.BeginUpdate();
			
			// All groups and memberships are cleared first, so any manual grouping is lost.
			_ClearGroups();
		
			foreach (Acct aAcct in Model.Accts)
			{
				string sGroupName = AcctType.GetPluralName(aAcct.AcctType);
				// Lookup is by exact name, so Accts of the same type always land in one group.
				AcctGroup aGroup = FindGroup(sGroupName);
				if (aGroup == null)
				{
					aGroup = new AcctGroup(Model);
					aGroup.Name = sGroupName;
					Add (aGroup);
				}
				
				aAcct.GroupOID = aGroup.OID;
			}
			
			Model.Accts.EndUpdate();
			EndUpdate();
		}
		
		
		/// <summary>
		/// Unlike the other grouping methods, existing groups are kept; only groups that end up
		/// empty are purged afterward.
		/// </summary>
		public void GroupPayPal()
		{
			BeginUpdate();
			Model.Accts.BeginUpdate();
			
			// Create one Group per Contact for PayPal Accts.
			
			Dictionary<OnlineContact, AcctGroup> vGroups = new Dictionary<OnlineContact, AcctGroup>();
			
			foreach (Acct aAcct in Model.Accts.GetAccts(AcctTypes.PayPal, true, false, AcctFlags.None))
			{
				OnlineContact aContact = aAcct.Contact;
				if (aContact != null)
				{
					// Get or create Contact group.
					AcctGroup aContactGroup = null;
					
					// Keyed by contact object, so each PayPal contact gets its own group even
					// though all share one name.
					if (!vGroups.TryGetValue(aContact, out aContactGroup))
					{
						aContactGroup = new AcctGroup(Model);
						aContactGroup.Name = Txt.Get("AcctGroups_GroupNamePayPal");
						aContactGroup.Description = aContact.ContactName;
						aContactGroup.ShowFirstAcctIcon = true;
						vGroups.Add (aContact, aContactGroup);
						Add (aContactGroup);
					}
					
					// Add Contact Acct to Contact group.
					aAcct.GroupOID = aContactGroup.OID;
				}
			}
			
			_PurgeGroups();
			
			Model.Accts.EndUpdate();
			EndUpdate();
		}

				
		public void GroupByHolderName()
		{
			BeginUpdate();
			Model.Accts.BeginUpdate();
			
			_ClearGroups();

			foreach (Acct aAcct in Model.Accts)
			{
				string sGroupName = aAcct.AcctHolderName ?? Txt.Get("AcctGroups_GroupNameNoHolder");
				// Holder names are matched by digest, so names with the same digest share a group
				// named after the first holder seen.
				string sGroupNameDigest = Ai.NameDigest(sGroupName);
				
				AcctGroup aGroup = null;
				foreach (AcctGroup v in this)
				{
					if (Ai.NameDigest(v.Name) == sGroupNameDigest)
					{
						aGroup = v;
						break;
					}
				}
				
				if (aGroup == null)
				{
					aGroup = new AcctGroup(Model);
					aGroup.Name = sGroupName;
					Add (aGroup);
				}
				
				aAcct.GroupOID = aGroup.OID;
			}
			
			Model.Accts.EndUpdate();
			EndUpdate();
		}
		
		
		public bool IsCollapsed(int nGroupOID)
		{
			return m_vCollapsedGroups.Contains (nGroupOID);
		}
		
		
		public bool ToggleCollapsed(int nGroupOID)
		{
			// Remove returning true means the group was collapsed; the result reports the new
			// collapsed state.
			if (m_vCollapsedGroups.Remove(nGroupOID))
			{
				_SaveCollapsedGroups();
				return false;
			}
			else
			{
				m_vCollapsedGroups.Add(nGroupOID);
				_SaveCollapsedGroups();
				return true;
			}
		}
		
		
		public bool Expand(int nGroupOID)
		{
			if (m_vCollapsedGroups.Remove(nGroupOID))
			{
				_SaveCollapsedGroups();
				return true;
			}
			return false;
		}
		
		
		public bool Collapse(int nGroupOID)
		{
			if (!m_vCollapsedGroups.Contains(nGroupOID))
			{
				m_vCollapsedGroups.Add(nGroupOID);
				_SaveCollapsedGroups();
				return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// See ModelCollection.OnObjectRemoved.
		/// Clears the group membership of all Accts in the removed group.
		/// </summary>
		protected override void OnObjectRemoved(ModelObject aObject)
		{
			int nGroupOID = ((AcctGroup)aObject).OID;
			
			Accts vAccts = Model.Accts;
			vAccts.BeginUpdate();
			
			foreach (Acct aAcct in vAccts)
			{
				if (aAcct.GroupOID == nGroupOID)
					aAcct.GroupOID = 0;
			}
			
			vAccts.EndUpdate();
		}
		
		
		/// <summary>
		/// See ModelCollection.OnCollectionChanged.
		/// We update the Position fields of Groups to match their Collection position.
		/// </summary>
		protected override void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
		{
			base.OnCollectionChanged(aArgs);
			
			// Any add, remove or move renumbers Positions to match collection order.
			_UpdatePositions();
		}
		
		
		/// <summary>
		/// Initialize all Position fields to match their collection position.
		/// </summary>
		private void _UpdatePositions()
		{
			int nCount = Count;
			
			// Positions are set through SetPosition, so renumbering does not mark groups dirty.
			BeginUpdate();
			for (int i = 0; i < nCount; ++i)
				((AcctGroup)ObjectAt(i)).SetPosition(i);
			EndUpdate();
		}


		private void _LoadCollapsedGroups()
		{
			m_vCollapsedGroups.Clear();

			string sCollapsedGroups = Model.LocalModelSettings.GetValue(SETTING_ACCTGROUPSCOLLAPSED);
			if (!string.IsNullOrEmpty(sCollapsedGroups))
			{
				string[] vsOIDs = sCollapsedGroups.Split(';');
				foreach (string sOID in vsOIDs)
				{
					// Empty pieces, e.g. from a trailing ";", are skipped.
					if (!string.IsNullOrEmpty(sOID))
					{
						int nOID = Model.ParseInt(sOID);
						if (FindObject(nOID) != null)
							m_vCollapsedGroups.Add(nOID);
					}
				}
			}
		}
		
		
		private void _SaveCollapsedGroups()
		{
			// Stored as OIDs joined by ";", e.g. groups 3 and 12 give "3;12".
			string sCollapsedGroups = string.Join(";", m_vCollapsedGroups.ToArray());
			Model.LocalModelSettings.SetValue(SETTING_ACCTGROUPSCOLLAPSED, sCollapsedGroups);
						
			// Make fake change for Acct Groups Settings UI refresh, bypassing LocalSettings.
			FireOnChanged(new ModelCollectionChangedEventArgs(ModelCollectionChange.ObjectOrder));
		}
		
		
		/// <summary>
		/// Remove all Account groups after clearing any group memberships.
		/// </summary>
		private void _ClearGroups()
		{
			// Clear runs before memberships are reset, so OnObjectRemoved may already have reset
			// them too.
			Clear();
			
			foreach (Acct aAcct in Model.Accts)
				aAcct.GroupOID = 0;
		}


		/// <summary>
		/// Remove all Account groups that contain no Accts.
		/// </summary>
		private void _PurgeGroups()
		{
			List<int> vActiveGroupOIDs = new List<int>(Count);
			List<AcctGroup> vEmptyGroups = new List<AcctGroup>();
						
			// Mark all Groups that have any Accts.
			foreach (Acct aAcct in Model.Accts)
			{
				// Accts with GroupOID 0 belong to no group and mark nothing active.
				if (aAcct.GroupOID != 0)
					vActiveGroupOIDs.Add(aAcct.GroupOID);
			}
			
			// Collect Groups that have no Accts.
			foreach (AcctGroup aGroup in this)
			{
				if (!vActiveGroupOIDs.Contains(aGroup.OID))
					vEmptyGroups.Add(aGroup);
			}
			
			// Purge Groups that have no Accts.
			BeginUpdate();
			
			RemoveObjects(vEmptyGroups);

			EndUpdate();
		}
		
		
	//  Internals
	
		private const string SETTING_ACCTGROUPSCOLLAPSED = "AcctGroups_Collapsed";
		private List<int> m_vCollapsedGroups;  // list of group OIDs that are collapsed
	}
}
