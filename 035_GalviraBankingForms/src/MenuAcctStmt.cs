/*
 * Builds the account statement context menu and defines its items. Each item enables itself from
 * the current selection in OnRefreshEnabledState and acts on that selection in OnActivated.
 * ModelOEM switches for categories, batches, flags and VAT decide which items and submenus appear.
 * Batch items read BatchOID, BatchMaster and the Split bits of statement entries, and flag items
 * write Flag and ReadStatus. Edit, split and batch-master actions go through a new Payments object
 * for the host.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
public class ContextMenuAcctStmt : ContextMenu
{
	public ContextMenuAcctStmt (IBankingFormHost aOwnerFormHost) : base (MENUID, aOwnerFormHost)
	{
		AddMenuItem (new ContextMenuItemAcctStmtEdit (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctStmtDelete (aOwnerFormHost));
		AddDivider ();
		// The switches are read only at construction, so a menu that already exists does not
		// change when they do.
		if (!ModelOEM.NoCategories) {
			AddMenuItem (new ContextMenuItemAcctStmtSplit (aOwnerFormHost));
		}
		AddMenuItem (new ContextMenuItemAcctStmtReconcile (aOwnerFormHost));
		if (!ModelOEM.NoBatch) {
			AddMenuItem (new ContextMenuItemAcctStmtBatchUndo (aOwnerFormHost));
		}
		AddDivider ();
		AddMenuItem (new ContextMenuItemReadableObjectMarkAsRead (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemReadableObjectMarkAsUnread (aOwnerFormHost));
		AddDivider ();
		if (!ModelOEM.NoCategories) {
			AddMenuItem (new ContextMenuItemCategory (aOwnerFormHost));
		}
		if (!ModelOEM.NoAcctFlags) {
			// Flag and VAT are added with Add as nested submenus, not with AddMenuItem as single
			// items.
			Add (new ContextMenuAcctStmtFlag (aOwnerFormHost));
		}
		if (!ModelOEM.NoVAT) {
			Add (new ContextMenuAcctStmtVat (aOwnerFormHost));
		}
		AddDivider ();
		Add (new ContextMenuPayment (aOwnerFormHost));
	}

	const string MENUID = "ContextMenuAcctStmt";
}

public class ContextMenuAcctStmtFlag : ContextMenu
{
	public ContextMenuAcctStmtFlag (IFormHost aOwnerFormHost) : base (MENUID, aOwnerFormHost)
	{
		IconName = "ToolFlag" ;
		Name = Txt.Get ("ContextMenuAcctStmtFlag_Caption");
		CaptionAccessText = null;

		// None and Solved come first and a divider sets them apart from the other flags; each item
		// is bound to one flag value.
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.None));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Solved));

		AddDivider ();

		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Later));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Todo));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Thanks));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Unsure));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.PersonalData));
		AddMenuItem (new ContextMenuItemAcctStmtFlag (aOwnerFormHost, AcctStmtEntryFlag.Alert));
	}

	public const string MENUID = "ContextMenuAcctStmtFlag";
}

public class ContextMenuItemAcctStmtBatchMaster : ContextMenuItem
{
	public const string MENUITEMID = "ContextMenuItemAcctStmtBatchMaster";

	public ContextMenuItemAcctStmtBatchMaster (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtBatchMaster", aOwnerFormHost)
    {
		Name = Txt.Get ("ContextMenuItemAcctStmtBatchMaster_Title");
    }

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		// The item is enabled exactly when GetSelectedBatchMaster finds a master, and activation
		// repeats the same lookup.
		SetEnabled (GetSelectedBatchMaster (vSelectedItems) != null);
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		AcctStmtEntry aEntry = GetSelectedBatchMaster (vSelectedItems);
		if (aEntry != null) {
			var aPayments = new Payments ((IBankingFormHost) OwnerFormHost);
			aPayments.ShowPaymt (aEntry);
		}
	}

	/// <summary>
	/// If all selected items belong to the same batch, return its batch collect master.
	/// </summary>
	internal static AcctStmtEntry GetSelectedBatchMaster (ModelObjectList vSelection)
	{
		// A null or empty selection has no master.
		if (vSelection == null || vSelection.Count == 0) {
			return null;
		}
		AcctStmtEntry aEntry = (AcctStmtEntry) vSelection [0];
		// The first entry's BatchOID is the value every other selected entry must match; zero ends
		// the lookup with null.
		int nBatchOID = aEntry.BatchOID;
		if (nBatchOID == 0) {
			return null;
		}
		// All selected items must be in the same batch
		AcctStmtEntry aMaster = null;
		foreach (AcctStmtEntry aTestEntry in vSelection) {
			if (aTestEntry.BatchOID != nBatchOID) {
				return null;
			}
			// If several selected entries are masters, the last one in the list is kept.
			if (aTestEntry.IsBatchMaster) {
				aMaster = aTestEntry;
			}
		}
		if (aMaster == null) {
			// With no master in the selection, the first entry's BatchMaster is used; the next
			// line reads its Split.
			aMaster = (AcctStmtEntry) aEntry.BatchMaster;
		}
		// A master whose Split lacks the BatchCollect flag is rejected, so other kinds of batch
		// give null.
		if (!aMaster.Split.HasFlag (AcctStmtEntrySplit.BatchCollect)) {
			return null;
		}
		return aMaster;
	}
}

public class ContextMenuItemAcctStmtBatchUndo : ContextMenuItem
{
	public const string MENUITEMID = "ContextMenuItemAcctStmtBatchUndo";

	public ContextMenuItemAcctStmtBatchUndo (IFormHost aOwnerFormHost)
		: base (MENUITEMID, aOwnerFormHost)
	{
		Name = Txt.Get ("ContextMenuItemAcctStmtBatchUndo_Caption");
	}

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		bool bEnabled = false;
		// The item is enabled as soon as one entry has any bit set in the low eight bits of Split.
		// For example, a Split of 0x100 alone gives 0x100 & 0xff = 0, so it does not count.
		foreach (AcctStmtEntry aEntry in vSelectedItems) {
			if (((int) aEntry.Split & 0xff) != 0) {
				bEnabled = true;
				break;
			}
		}
		SetEnabled (bEnabled);
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		if (vSelectedItems == null || vSelectedItems.Count == 0) {
			return;
		}
		// Batches are broken only inside the confirm callback, and the delegate keeps the
		// selection list for when it fires.
		OwnerFormHost.ShowConfirm (Name, Txt.Get ("ContextMenuItemAcctStmtBatchUndo_Confirm"), delegate {
			_BreakBatches (vSelectedItems);
		});
	}

	private void _BreakBatches (ModelObjectList vSelectedItems)
	{
		// Create a list of all relevant batch masters, to avoid calling BreakBatch multiple times for a single group
		var aBatchMasters = new System.Collections.Generic.HashSet<AcctStmtEntry> (vSelectedItems.Count);
		foreach (AcctStmtEntry aEntry in vSelectedItems) {
			// Entries without a BatchMaster are skipped.
			AcctStmtEntry aMaster = (AcctStmtEntry) aEntry.BatchMaster;
			if (aMaster != null) {
				aBatchMasters.Add (aMaster);
			}
		}
		foreach (AcctStmtEntry aMaster in aBatchMasters) {
			// SplitDelete is called on the statement that owns each master.
			aMaster.Stmt.SplitDelete (aMaster);
		}
	}
}

public class ContextMenuItemAcctStmtDelete : ContextMenuItemDelete
{
	public const string MENUITEMID = "ContextMenuItemAcctStmtDelete";

	public ContextMenuItemAcctStmtDelete (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtDelete", aOwnerFormHost)
    {
    }

    protected override bool OnEnableDelete (ModelObjectList vSelectedItems)
	{
		// This is the same low-eight-bit test on Split as batch undo, but inverted: one such entry
		// disables deletion for the whole selection.
		bool bEnabled = true;
		// Avoid deleting split entries
		foreach (AcctStmtEntry aEntry in vSelectedItems) {
			if (((int) aEntry.Split & 0xff) != 0) {
				bEnabled = false;
				break;
			}
		}
		return bEnabled;
	}

	protected override void OnDelete (Payments aPayments, ModelObjectList vSelectedItems)
	{
		aPayments.DeleteStmtEntries (vSelectedItems, null);
	}
}

public class ContextMenuItemAcctStmtEdit : ContextMenuItemEdit
{
	public ContextMenuItemAcctStmtEdit (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtEdit", aOwnerFormHost)
    {
    }

    protected override void OnEdit (Payments aPayments, ModelObject aObject)
	{
		AcctStmtEntry aAcctStmtEntry = (AcctStmtEntry) aObject;
		aPayments.EditPaymt (aAcctStmtEntry);
	}

	public const string MENUITEMID = "ContextMenuItemAcctStmtEdit";
}

public class ContextMenuItemAcctStmtFlag : ContextMenuItem
{
	/// <summary>
	/// The item ID is AcctStmtFlag followed by the flag's tag name, so each flag item gets its own
	/// ID.
	/// </summary>
	public ContextMenuItemAcctStmtFlag (IFormHost aOwnerFormHost, AcctStmtEntryFlag nFlag)
		: base (MENUITEMID + AcctStmtEntryFlagConverter.GetTagName (nFlag), aOwnerFormHost)
	{
		m_nFlag = nFlag;
		IconName = "Flag" + AcctStmtEntryFlagConverter.GetTagName (nFlag);
		// The flag's integer value is added to CtrlShift, so flags with different values get
		// different shortcuts.
		ShortcutKeys = CommandShortcutKey.CtrlShift + (int) nFlag;
		_UpdateCaption ();
	}

	public AcctStmtEntryFlag Flag {
		get {
			return m_nFlag;
		}
	}

	/// <summary>
	/// Enables this menu item if at least one item is selected.
	/// </summary>
	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		SetEnabled (vSelectedItems.Count > 0);
		// The caption is rebuilt on every refresh because the description is looked up in the
		// current model each time.
		_UpdateCaption ();
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		// Util.SetFlag applies the flag to the whole selection.
		Util.SetFlag (vSelectedItems, m_nFlag);
	}

	void _UpdateCaption ()
	{
		int nKey = (int) m_nFlag;
		string sName = AcctStmtEntryFlagConverter.GetDescription (ModelSession.Singleton.Model, m_nFlag);
		Name = sName;
		// The access text puts an underscore before the flag's number. For example, value 3 with
		// description X gives "_3 X".
		CaptionAccessText = "_" + nKey.ToString () + " " + sName;
	}

	const string MENUITEMID = "AcctStmtFlag";
	AcctStmtEntryFlag m_nFlag;
}

public class ContextMenuItemAcctStmtFlagOK : ContextMenuItem
{
	public ContextMenuItemAcctStmtFlagOK (IFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtFlagOK", aOwnerFormHost)
    {
		Name = Txt.Get ("ContextMenuItemAcctStmtFlagOK_Caption");
		IconName = "ToolFlagOK";
    }

	/// <summary>
	/// Enables this menu item if at least one selected item does not have the OK flag.
	/// </summary>
	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		// The item is enabled when any selected entry is not Solved; an empty selection leaves it
		// disabled.
		foreach (AcctStmtEntry aEntry in vSelectedItems) {
			if (aEntry.Flag != AcctStmtEntryFlag.Solved) {
				SetEnabled (true);
				return;
			}
		}
		SetEnabled (false);
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		if (vSelectedItems != null) {
			vSelectedItems.ForEach (delegate (ModelObject aObject) {
				AcctStmtEntry aEntry = (AcctStmtEntry) aObject;
				// Flag and ReadStatus are set inside one BeginUpdate/EndUpdate pair per entry, so
				// each entry is marked solved and read together.
				aEntry.BeginUpdate ();
				aEntry.Flag = AcctStmtEntryFlag.Solved;
				aEntry.ReadStatus = true;
				aEntry.EndUpdate ();
			});
		}
	}

	public const string MENUITEMID = "ContextMenuItemAcctStmtFlagOK";
}

public class ContextMenuItemAcctStmtReconcile : ContextMenuItemGenericBase<AcctStmtEntry>
{
	public ContextMenuItemAcctStmtReconcile (IFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtReconcile", aOwnerFormHost)
    {
		Name = ReconcilePanel.Caption;
		OpensDialog = true;
	}

	protected override bool OnGetEnabledState (AcctStmtEntry aObject)
	{
		// Whether the item is enabled is left entirely to ReconcilePanel.CanReconcile.
		return ReconcilePanel.CanReconcile (aObject);
	}

	protected override void OnActivated (AcctStmtEntry aObject)
	{
		// The check runs again before the panel opens, and the panel shows the entry read-only.
		if (ReconcilePanel.CanReconcile (aObject)) {
			var aPanel = new ReconcilePanel (aObject.Model);
			OwnerFormHost.ShowForm (aPanel, aObject, FormMode.ReadOnly);
		}
	}

	public const string MENUITEMID = "ContextMenuItemAcctStmtReconcile";
}

public class ContextMenuItemAcctStmtSplit : ContextMenuItem
{
	public const string MENUITEMID = "ContextMenuItemAcctStmtSplit";

	public ContextMenuItemAcctStmtSplit (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStmtSplit", aOwnerFormHost)
    {
		Name = Txt.Get ("ContextMenuItemAcctStmtSplit_Title");
		IconName = "ToolSplit";
		OpensDialog = true;
    }

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		bool bEnabled = false;
		// Splitting needs exactly one selected entry whose Split is None, so an entry that is
		// already split cannot be split again.
		if (vSelectedItems.Count == 1) {
			AcctStmtEntry aEntry = (AcctStmtEntry) vSelectedItems [0];
			bEnabled = aEntry.Split == AcctStmtEntrySplit.None;
		}
		SetEnabled (bEnabled);
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		if (vSelectedItems.Count == 1) {
			AcctStmtEntry aEntry = (AcctStmtEntry) vSelectedItems [0];
			var aPayments = new Payments ((IBankingFormHost) OwnerFormHost);
			aPayments.EditSplit (aEntry);
		}
	}
}
} // namespace Galvira.BankingForms
