/*
 * Provides the form for editing a stock instrument's splits. OnFormFillIn copies the splits into a
 * sorted working list shown in a list box. Selecting a row loads it into the date, reverse and
 * factor inputs, removing a row drops it, and the add button inserts or replaces a split. Changes
 * stay in the working list until OnFormReadOut writes it back as the instrument's Splits array.
 * Rows are rebuilt from the list after every change, so a row index always equals a list index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModelClient;


#nullable enable

namespace Galvira.BankingForms
{

	#region StockSplitsPanel

	public class StockSplitsPanel : BankingPanelImpl
	{
		public StockSplitsPanel(Model aModel)
		  : base(aModel)
		{
			FormTitle		= Txt.Get("StockSplitsPanel_FormTitle");
		}

		protected override void OnFormCreate()
		{
			AddSmallText(Txt.Get("StockSplitsPanel_InfoText"));

			m_aNameTextBox = AddTextComponent(Txt.Get("StockSplitsPanel_NameLabel"), FormTextInputMode.Text);
			// Name and ISIN are shown read-only, since only splits are edited here.
			m_aNameTextBox.Enabled = false;

			m_aISINTextBox = AddTextComponent(Txt.Get("StockSplitsPanel_ISINLabel"), FormTextInputMode.Text);
			m_aISINTextBox.Enabled = false;

			AddDivider();

			m_aListBox = AddListBoxComponent(null);
			m_aListBox.RemoveItemText = Txt.Get("StockSplitsPanel_RemoveSplit");
			m_aListBox.MinVisibleItems = 2;
			m_aListBox.MaxVisibleItems = 4;
			m_aListBox.Flags  = FormSelectorComponentFlags.Remove
							  | FormSelectorComponentFlags.Hidden
							  | FormSelectorComponentFlags.Divider;
			m_aListBox.SelectedIndexChanged += ListBox_SelectedIndexChanged;
			m_aListBox.ItemRemoved          += ListBox_ItemRemoved;

			AddHeader(Txt.Get("StockSplitsPanel_AddSplitHeading"));
			AddSmallText(Txt.Get("StockSplitsPanel_AddSplitInfoText"));

			m_aSplitDateBox = AddDatePickerComponent(Txt.Get("StockSplitsPanel_AddSplitDateBox"));
			// Date and factor changes re-check whether the add button is enabled. The reverse
			// checkbox has no handler because it does not affect whether a split can be created.
			m_aSplitDateBox.DateChanged += SplitDateBox_DateChanged;

			m_aSplitReverseCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("StockSplitsPanel_AddSplitReverseCheckBox"));

			m_aSplitFactorCalcPad= AddCalcPadComponent(Txt.Get("StockSplitsPanel_AddSplitFactorBox"));
			// Allows only whole, non-zero factors, and _CreateSplit further requires more than 1.
			m_aSplitFactorCalcPad.NonZero		= true;
			m_aSplitFactorCalcPad.MinDecimals	= 0;
			m_aSplitFactorCalcPad.MaxDecimals	= 0;
			m_aSplitFactorCalcPad.AmountChanged += SplitFactorBox_AmountChanged;

			m_aAddSplitButton = AddButtonComponent(string.Empty, Txt.Get("StockSplitsPanel_AddSplitButton"));
			m_aAddSplitButton.Click += AddSplitButton_Click;
		 }

		protected override void OnFormFillIn(object aObject)
		{
			StockInstrument 		oStockInstrument	= (StockInstrument)aObject;
			
			// A null Splits array becomes an empty list. Sorting is needed because
			// AddSplitButton_Click runs BinarySearch on this list.
			m_vStockSplits = new List<StockSplit>(oStockInstrument.Splits ?? new StockSplit[0]);
			m_vStockSplits.Sort();

			m_aNameTextBox.Text = oStockInstrument.Name;
			m_aISINTextBox.Text = oStockInstrument.ISIN;
			
			_UpdateListBoxItems();
			_EnableAddSplitButton();
		 }

		protected override void OnFormReadOut(object aObject)
		{
			StockInstrument			oStockInstrument	= (StockInstrument)aObject;

			// Only here do the working list's additions and removals replace the instrument's
			// splits.
			oStockInstrument.Splits = m_vStockSplits.ToArray();
		 }

		void ListBox_SelectedIndexChanged(object? sender, EventArgs e)
		{
			int				nIndex	= m_aListBox.SelectedIndex;
			int				nCount	= m_vStockSplits.Count;

			// An index outside the list, such as -1 for no selection, leaves the inputs unchanged.
			if (nIndex >= 0 && nIndex < nCount)
			{
				StockSplit				oStockSplit	=	m_vStockSplits[nIndex];
				
				m_aSplitDateBox.Date				= oStockSplit.SplitDate;
				m_aSplitReverseCheckBox.Checked		= oStockSplit.SplitReverse;
			 	m_aSplitFactorCalcPad.Amount		= oStockSplit.SplitFactor;
			}	
		}

		void ListBox_ItemRemoved(object? sender, FormSelectorIndexEventArgs e)
		{
			int				nIndex	= e.Index;
			int				nCount	= m_vStockSplits.Count;

			// Uses the same bounds rule as selection, and the rows are rebuilt so indices stay
			// aligned.
			if (nIndex >= 0 && nIndex < nCount)
			{
				m_vStockSplits.RemoveAt(nIndex);

				_UpdateListBoxItems();
			}	
		}

		void SplitDateBox_DateChanged(object? sender, EventArgs e)
		{
			_EnableAddSplitButton();
		}

		void SplitFactorBox_AmountChanged(object? sender, EventArgs e)
		{
			_EnableAddSplitButton();
		}

		void AddSplitButton_Click(object? sender, EventArgs e)
		{
			StockSplit?		oNewStockSplit		= _CreateSplit();

			if (oNewStockSplit != null)
			{
				// BinarySearch needs the sorted list. A split that matches under StockSplit's
				// comparison is removed, so the new one replaces it rather than duplicating it.
				// Re-sorting after Add restores the order for the next search.
				int			nSearch = m_vStockSplits.BinarySearch(oNewStockSplit);
				
				if (nSearch >= 0)
				{
					m_vStockSplits.RemoveAt(nSearch);
				}
				m_vStockSplits.Add(oNewStockSplit);
				m_vStockSplits.Sort();
				_UpdateListBoxItems();

				// Resets the inputs to a MinValue date and a zero factor, values for which
				// _CreateSplit returns null.
				m_aSplitDateBox.Date                 = DateTime.MinValue;
				m_aSplitReverseCheckBox.Checked      = false;
				m_aSplitFactorCalcPad.Amount         = 0.0m;
			}
		 }

		void _UpdateListBoxItems()
		{
			int							nCount	= m_vStockSplits.Count;
			FormSelectorItem[]			vItems	= new FormSelectorItem[nCount];

			for (int i = 0; i < nCount; i++)
			{
				StockSplit			oStockSplit = m_vStockSplits[i];
				// Each row carries the split itself, its short date followed by its caption as
				// text, and its factor string. Rows are flagged removable and read-only.
				FormSelectorItem	oItem		= new FormSelectorItem
								(   oStockSplit
								,   oStockSplit.SplitDate.ToShortDateString() + "    " + oStockSplit.Caption
								,   null
								,   null
								,   oStockSplit.SplitFactorString
								,   FormSelectorItemFlags.Remove | FormSelectorItemFlags.ReadOnly
								);

				vItems[i] = oItem;
			}
			m_aListBox.Items = vItems;
		}

		void _EnableAddSplitButton()
		{
			// The date box's DateChanged handler is attached before the button is created in
			// OnFormCreate, so this can run while the button is still null.
			if (m_aAddSplitButton != null)
			{
				m_aAddSplitButton.Enabled = _CreateSplit() != null;
			}
		}

		/// <summary>
		/// Returns a split only for a set date and an integer factor above 1. The cast truncates
		/// the factor toward zero, so 2.9 gives 2. A factor of 1 or 0 gives null, which keeps the
		/// add button disabled.
		/// </summary>
		StockSplit? _CreateSplit()
		{
			DateTime	dtSplit		= m_aSplitDateBox.Date;
			bool		fReverse	= m_aSplitReverseCheckBox.Checked;
			int			nFactor		= (int)m_aSplitFactorCalcPad.Amount;

			return ((dtSplit != DateTime.MinValue) && (nFactor > 1))
					?
			 		   new StockSplit(dtSplit, fReverse, nFactor)
					:
					   (StockSplit?)null;
		}

		FormTextComponent?		m_aNameTextBox		=	null;
		FormTextComponent?		m_aISINTextBox		=	null;
		FormListBoxComponent?	m_aListBox			=	null;

		FormDateComponent?		m_aSplitDateBox		=	null;
		FormCheckBoxComponent?	m_aSplitReverseCheckBox	= null;
		FormCalcPadComponent?	m_aSplitFactorCalcPad	= null;
		FormButtonComponent?	m_aAddSplitButton	=	null;

		/// <summary>
		/// Working copy, kept sorted; null until OnFormFillIn runs.
		/// </summary>
		List<StockSplit>		m_vStockSplits;
 	}
	#endregion
}
