/*
 * Shows a statement entry's master data as read-only fields above an editable list of its split
 * slaves, and writes the edited splits back to the statement when the form is accepted. Selecting
 * or creating a list item opens a SplitSlavePanel on the same split collection, while removing one
 * deletes it from the collection directly. After fill-in the panel listens to the collection's
 * Changed event, which rebuilds the list, marks the panel changed and revalidates the form.
 * OnFormDestroy undoes that subscription. The Unsplit and Master buttons are only added when the
 * panel is not creating a new split.
 */
using Galvira.Forms;
using Galvira.World;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	// Panel for viewing and editing split entries.
	public class SplitPanel : BankingPanelImpl
	{
		/// <summary>
		/// These three components are disabled in OnFormCreate and set once in OnFormFillIn, so
		/// they only display the master entry.
		/// </summary>
		private FormTextComponent     m_aPayeeNameTextBox;
		private FormTextComponent     m_aPurposeTextBox;
		private FormCalcPadComponent  m_aAmountCalcPad;
		private FormListBoxComponent  m_aListBox;
		private FormButtonComponent   m_aUnsplitButton;
		private FormButtonComponent   m_aMasterButton;
		/// <summary>
		/// Used only by the Master button to reopen the master entry after this form is cancelled.
		/// </summary>
		private Payments              m_aCreatorPayments = null;
		/// <summary>
		/// The form object passed to OnFormFillIn; the handlers below use it without null checks,
		/// so they rely on fill-in having run.
		/// </summary>
		private AcctStmtEntrySplitSlaves  m_vSplits = null;
		/// <summary>
		/// When true, the Unsplit and Master buttons are never created and their fields stay null.
		/// </summary>
		private bool                  m_fCreateSplit;
		/// <summary>
		/// Set by Splits_Changed and cleared at fill-in; decides whether the Master button asks for
		/// confirmation first.
		/// </summary>
		private bool                  m_fChanged;


		//------------------------------------------------------------------------
		public SplitPanel(Model aModel, Payments aCreatorPayments, bool fCreateSplit) : base(aModel)
		{
			FormTitle           = Txt.Get("SplitPanel_FormTitle");
			m_aCreatorPayments  = aCreatorPayments;
			m_fCreateSplit      = fCreateSplit;
		}


		//------------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			m_aPayeeNameTextBox = AddTextComponent(Txt.Get("SplitPanel_PayeeNameLabel"), FormTextInputMode.Regular, FormAccessory.None);
			m_aPayeeNameTextBox.Enabled = false;
			
			m_aPurposeTextBox = AddMultilineTextComponent(Txt.Get("SplitPanel_PurposeLabel"));
			m_aPurposeTextBox.Enabled = false;
			
			m_aAmountCalcPad = AddDebitCreditCalcPadComponent(Txt.Get("SplitPanel_AmountLabel"));
			m_aAmountCalcPad.Enabled = false;
			
			AddDivider();
			
			AddHeader(Txt.Get("SplitPanel_SplitListBoxLabel"));
			
			m_aListBox = AddListBoxComponent(null);
			
			m_aListBox.CreateItemText = Txt.Get("SplitPanel_AddItem");
			m_aListBox.RemoveItemText = Txt.Get("SplitPanel_RemoveItem");
			
			m_aListBox.MinVisibleItems = 5;
		
			// Every flag that raises an event is paired with one of the three handlers attached
			// below.
			m_aListBox.Flags = FormSelectorComponentFlags.SelectionRequired    | 
					           FormSelectorComponentFlags.SelectionSend        |
					           FormSelectorComponentFlags.DeselectionAllowed   |
					           FormSelectorComponentFlags.DeselectionSend      |
							   FormSelectorComponentFlags.CreationSend         |
					           FormSelectorComponentFlags.CreationAllowed      |
							   FormSelectorComponentFlags.RemovalSend          |
							   FormSelectorComponentFlags.RemovalAllowed;

			m_aListBox.ItemSelected  += ListBox_ItemSelected;
			m_aListBox.ItemRemoved   += ListBox_ItemRemoved;
			m_aListBox.CreateNewItem += ListBox_CreateNewItem;
				
			if (!m_fCreateSplit)
			{
				AddDivider();

				// 'UnSplit' button
				m_aUnsplitButton = AddButtonComponent(string.Empty, Txt.Get("SplitPanel_UnSplitButton"));
				
				m_aUnsplitButton.Click += UnsplitButton_Click;
				
				
				// 'Master' button
				m_aMasterButton = AddButtonComponent(string.Empty, Txt.Get("SplitPanel_MasterButton"));
				
				m_aMasterButton.Click += MasterButton_Click;
			}
		}

		
		//------------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			// The cast throws if the form is filled with anything other than an
			// AcctStmtEntrySplitSlaves.
			m_vSplits = (AcctStmtEntrySplitSlaves)aObject;
			
			AcctStmtEntry  	vEntry  = m_vSplits.MasterEntry;
			
			m_aPayeeNameTextBox.Text = vEntry.PrimaryPayeePayerName;

			m_aPurposeTextBox.Text = vEntry.PaymtPurposeDisplayString;

			m_aAmountCalcPad.Amount         = vEntry.Amount;
			m_aAmountCalcPad.Debit          = vEntry.Debit;
			m_aAmountCalcPad.CurrencySymbol = WorldInfo.GetCurrencySymbol(vEntry.CurrencyCode);
			
			_UpdateItems();
			
			// Cleared before subscribing, so only changes raised after this fill-in count as
			// edits.
			m_fChanged = false;
			
			// The collection holds a reference to this panel through this handler until
			// OnFormDestroy removes it.
			m_vSplits.Changed += Splits_Changed;
		}

		
		//------------------------------------------------------------------------
		protected override bool OnFormAcceptable()
		{
			// Re-checked after every change because Splits_Changed calls FormRevalidateComponents.
			return m_vSplits.Acceptable;
		}


		//------------------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			// The aObject argument is ignored; the split collection held since fill-in is written
			// back through its statement.
			m_vSplits.Stmt.Split(m_vSplits);
		}
		

		//------------------------------------------------------------------------
		protected override void OnFormDestroy()
		{
			// Guards against destroying a form that was never filled in.
			if (m_vSplits != null)
			{
				m_vSplits.Changed -= Splits_Changed;
				m_vSplits = null;
			}
			base.OnFormDestroy();
		}

		
		//------------------------------------------------------------------------
		// Item selected in List Box.
		private void ListBox_ItemSelected(object sender, FormSelectorIndexEventArgs e)
		{
			int iItem = e.Index;
			int iItems = m_vSplits.Count;
			
			// Indexes outside 0..Count-1, such as -1, open nothing.
			if (iItem >= 0 && iItem < iItems)
			{
				_ShowSplitSlave(m_vSplits.SplitAt(iItem));
			}
		}
		
		
		//------------------------------------------------------------------------
		// Create new item for List Box.
		private void ListBox_CreateNewItem(object sender, System.EventArgs e)
		{
			AcctStmtEntrySplitSlave vNew = m_vSplits.NewSplit();

			// New slaves open in FormMode.Add, while existing ones use the default FormMode.None.
			_ShowSplitSlave(vNew, FormMode.Add);
		}
		
		
		//------------------------------------------------------------------------
		// Item removed in List Box.
		private void ListBox_ItemRemoved(object sender, FormSelectorIndexEventArgs e)
		{
			int iItem = e.Index;
			int iItems = m_vSplits.Count;
			
			if (iItem >= 0 && iItem < iItems)
			{
				// The list box is not changed here; it is rebuilt in Splits_Changed if the
				// collection raises Changed.
				m_vSplits.Remove(m_vSplits[iItem]);
			}
		}


		//------------------------------------------------------------------------
		private void UnsplitButton_Click(object sender, System.EventArgs e)
		{
			ShowConfirm(null, Txt.Get("SplitPanel_UnSplitButtonConfirm"), () =>
			{
				// The split is deleted first, and the form is then cancelled rather than accepted.
				m_vSplits.Stmt.SplitDelete(m_vSplits.MasterEntry);
				FormCancel();
			});
		}


		//------------------------------------------------------------------------
		private void MasterButton_Click(object sender, System.EventArgs e)
		{
			// Confirmation is asked only when the splits changed since fill-in.
			if (m_fChanged)
			{
				ShowConfirm(null, Txt.Get("SplitPanel_MasterButtonConfirm"), () =>
				{
					// The master entry is read into a local before FormCancel, so ShowPaymt does
					// not depend on m_vSplits, which OnFormDestroy sets to null.
					AcctStmtEntry vEntry = m_vSplits.MasterEntry;
				
					FormCancel();
					m_aCreatorPayments.ShowPaymt(vEntry);
				});
			}
			else
			{
				AcctStmtEntry vEntry = m_vSplits.MasterEntry;
				
				FormCancel();
				m_aCreatorPayments.ShowPaymt(vEntry);
			}
		}
		
		
		//------------------------------------------------------------------------
		private void Splits_Changed(object sender, System.EventArgs e)
		{
			_UpdateItems();
			m_fChanged = true;
			
			FormRevalidateComponents();
		}

		
		//------------------------------------------------------------------------
		private void _UpdateItems()
		{
			// The whole array is rebuilt each time, so item i always maps to SplitAt(i). For
			// example, with 3 splits the items are indexes 0 to 2, and the selection and removal
			// handlers rely on this.
			int iSplits = m_vSplits.Count;
			IFormSelectorItem[] vItems = new IFormSelectorItem[iSplits];
			
			for (int i = 0; i < iSplits; i++)
			{
				var vSplit = m_vSplits.SplitAt(i);
				
				// A null category is shown as an empty string, and the value column uses the
				// split's display string.
				FormSelectorItem s = new FormSelectorItem(vSplit, vSplit.UserCategory ?? string.Empty,
				                                                  vSplit.Notes,  
				                                                  null,
				                                                  vSplit.DecValueDisplayString, 
				                                                  FormSelectorItemFlags.IsSelectable		       |
				                                                  FormSelectorItemFlags.AllowMultipleSelection);
				vItems[i] = s;
			}
			
			m_aListBox.Items = vItems;
		}

		
		//------------------------------------------------------------------------
		// Open the slave panel.
		private void _ShowSplitSlave(AcctStmtEntrySplitSlave aSplitSlave, FormMode nMode = FormMode.None)
		{
			// A new slave panel is created for each open and is given the same split collection
			// this panel listens to.
			BankingPanel p = new SplitSlavePanel(Model, m_vSplits);
		
			ShowForm( p, aSplitSlave, nMode);
		}

	}
}
