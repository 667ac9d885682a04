/*
 * Shows the online contacts of an OnlineContactsView in a ModelTableView. The view's objects are
 * copied into a list, and rows, cell values and icons are served from that list. A double click or
 * the space bar opens the contact panel read-only, but only when exactly one row is selected. A
 * context-menu item exports a contact to an XML file chosen in a save panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;
using Galvira.AppBase;
using Galvira.EBICS.Core;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;

using Account = Galvira.FinModel.Account;
using Order = Galvira.FinModel.Order;

namespace Galvira.MacBackingShared
{
	public class ModelContactsTableSource : BaseModelTableSource, Galvira.BankingForms.IContextMenuTableActions
    {
    private Model m_aModel;
	   private List<OnlineContact> m_vContact;
    private BankingViews.OnlineContactsView m_aOnlineContactsView;
    private OnlineContacts m_aContacts;
    public ModelContactsTableSource (Galvira.BankingViews.OnlineContactsView aOnlineContactsView) : base (aOnlineContactsView)
			{
			m_aModel = aOnlineContactsView.Model;
			m_aOnlineContactsView = aOnlineContactsView;
			// ReloadCache reads m_aOnlineContactsView, so it must run after that field is
			// assigned. Calling it here means row count and GetObject work as soon as the source
			// exists.
			this.ReloadCache ();
			m_aContacts = m_aModel.Contacts;
			}

	  public override int RowHeightInTextLines ()
			{
			return 2;
			}

    public override void ReloadCache ()
      {
      // Takes a snapshot of the view's objects. Row numbers refer to this list until the next
      // reload, so later changes in the view are not seen before then.
      m_vContact = new List<OnlineContact> (m_aOnlineContactsView.GetObjects ());
      }

    public override ModelObject GetObject (int nRow)
			{
			// There is no bounds check, so a row outside the cached list throws.
			return m_vContact[nRow];
			}

    public override int GetRowCount ()
			{
			return m_vContact.Count;
			}

		/// <summary>
		/// Only contacts that implement IOnlineContactExternal can be exported. A null contact or
		/// one of another type falls through and does nothing. The suggested file name is the
		/// contact name plus ".xml".
		/// </summary>
		void _ExportContact(OnlineContact aContact)
            {
            var aContactExternal = aContact as IOnlineContactExternal;
            if (aContactExternal != null)
                {
                var aSavePanel = new NSSavePanel();
				aSavePanel.NameFieldStringValue = aContact.ContactName + ".xml";
				aSavePanel.CanCreateDirectories = true;
                // Stops unless the panel returns at least 1, the OK response, so a cancelled
                // dialog exports nothing.
                if(aSavePanel.RunModal() < 1)
					return;
                var aUrl = aSavePanel.Url;
				// A URL that is not a file URL passes an empty path on to the export.
				var sPath = aUrl.IsFileUrl ? aUrl.Path : string.Empty;
				aContactExternal.ExportContactFile(sPath);
                }
            }

        public override object GetValue (ModelTableView tableView, string sIdentifer, int fRow)
			{
			OnlineContact aContact = m_vContact[fRow];
			// Icon columns are resolved through TableCellHelpers. Every other column asks the
			// contact for its own table value.
			if(TableCellHelpers.IsIcon(sIdentifer))
				{
				return TableCellHelpers.GetIcon(sIdentifer, aContact);
				}
			return aContact.GetTableValue(sIdentifer);
			}

    public override ModelObject[] GetAllObjects ()
			{
			ModelObject[] va = m_vContact.ToArray ();
			return va;
			}

		public override string GetStatusValueColumnTag ()
			{
			return null;
			}

    public override void DoubleClick (ModelTableView aTable)
			{
			_ShowSelectedContact (aTable);
			}


    public override void SpaceBarPressed (ModelTableView aTable)
			{
			_ShowSelectedContact (aTable);
			}

    protected override void OnContextMenu_Activated (Galvira.BankingForms.ContextMenuItem aMenuItem, ModelObjectList vSelectedObjects)
			{
			base.OnContextMenu_Activated (aMenuItem, vSelectedObjects);
			// The base handler runs first. Only the first selected object is exported; an empty
			// selection or a non-contact leaves aDS null, and nothing is exported.
			if (aMenuItem.ID == "ContextMenuItemContactsExportContact")
				{
				OnlineContact aDS = null;
				if (vSelectedObjects.Count > 0)
					 aDS = vSelectedObjects[0] as OnlineContact;
				_ExportContact(aDS);
				}
			}
		
    private void _ShowSelectedContact (ModelTableView aTable)
			{
			// A selection of zero rows or of several rows opens nothing.
			if (aTable.SelectedRowCount != 1)
				return;

			var aCont = aTable.GetFirstSelectedObject() as OnlineContact;
			if (aCont == null)
				return;
      Galvira.BankingForms.ContactPanel.ShowContact(BankingMainWindowController.Shared, aCont, FormMode.Read);
			}
		}
}
