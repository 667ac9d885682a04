/*
 * Base for a form component that picks one statement-entry flag from a list of flag items loaded
 * from the model. The selection is kept as a flag value, Text maps it to and from item
 * descriptions, and each setter here falls back to UNASSIGNED when the flag has no item. Replacing
 * AllFlagItems revalidates the selection before raising AllFlagItemsChanged; picking a flag from a
 * toolbar is left to derived classes.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public abstract class FlagSelectorComponent : FormComponentImpl
	{
		private Model							m_aModel;

		private AcctStmtEntryFlag				m_nSelectedFlag;
		private AcctStmtEntryFlagItem[]			m_vAllFlagItems;


		//----------------------------------------------------------------------

		protected FlagSelectorComponent ( BankingPanel aPanel ) : base ( aPanel )
		{
			m_aModel = aPanel.Model;

			m_vAllFlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems ( m_aModel );
			// NONE is set directly, bypassing the SelectedFlag check, so it stands even if no item
			// carries it.
			m_nSelectedFlag = AcctStmtEntryFlag.NONE;
		}


		//----------------------------------------------------------------------

		public override string Text
		{
			get
			{
				AcctStmtEntryFlagItem aFlagItem = _FindFlagItem ( m_nSelectedFlag );

				return aFlagItem?.Description;
			}

			// The first item whose description matches wins; a text that no item has selects
			// UNASSIGNED.
			set
			{
				for ( int i = 0; i < m_vAllFlagItems.Length; i++ )
				{
					if ( m_vAllFlagItems[i].Description == value )
					{
						SelectedFlag = m_vAllFlagItems[i].Flag;

						return;
					}
				}

				SelectedFlag = AcctStmtEntryFlag.UNASSIGNED;
			}
		}


		//----------------------------------------------------------------------

		public AcctStmtEntryFlag SelectedFlag
		{
			get { return m_nSelectedFlag; }

			set
			{
				AcctStmtEntryFlag nOldFlag, nNewFlag;

				nOldFlag = m_nSelectedFlag;
				nNewFlag = value;

				// UNASSIGNED itself is stored without checking the list, so Text can then return
				// null.
				if ( _FindFlagItem ( nNewFlag ) == null )
				{
					nNewFlag = AcctStmtEntryFlag.UNASSIGNED;
				}

				// Events fire only on an actual change: SelectedFlagChanged first, then the form's
				// value-changed notification.
				if ( nNewFlag != nOldFlag )
				{
					m_nSelectedFlag = nNewFlag;
					
					OnSelectedFlagChanged ( EventArgs.Empty );

					Form.FormComponentValueChanged ( this );
				}
			}
		}


		//----------------------------------------------------------------------

		public void ToolPickFlag ( FormToolbarComponent aToolbarComponent )

			=> OnToolPickFlag ( aToolbarComponent );

		protected abstract void OnToolPickFlag ( FormToolbarComponent aToolbarComponent );


		//======================================================================

		public event EventHandler SelectedFlagChanged;

		protected virtual void OnSelectedFlagChanged ( EventArgs e )
		{
			SelectedFlagChanged?.Invoke ( this, e );
		}


		//======================================================================

		public event EventHandler AllFlagItemsChanged;

		protected virtual void OnAllFlagItemsChanged ( EventArgs e )
		{
			AllFlagItemsChanged?.Invoke ( this, e );
		}

		public AcctStmtEntryFlagItem[] AllFlagItems
		{
			get { return m_vAllFlagItems; }

			set
			{
				// A reference comparison: changing items inside the current array raises nothing
				// and does not revalidate the selection.
				if ( value != m_vAllFlagItems )
				{
					m_vAllFlagItems = value;

					if ( _FindFlagItem ( m_nSelectedFlag ) == null )
					{
						SelectedFlag = AcctStmtEntryFlag.UNASSIGNED;
					}

					OnAllFlagItemsChanged ( EventArgs.Empty );
				}
			}
		}


		//----------------------------------------------------------------------

		AcctStmtEntryFlagItem _FindFlagItem ( AcctStmtEntryFlag nFlag )
		{
			// Linear search returning the first item carrying the flag, or null if none does.
			for ( int i = 0; i < m_vAllFlagItems.Length; i++ )
			{
				if ( m_vAllFlagItems[i].Flag == nFlag )
				{
					return m_vAllFlagItems[i];
				}
			}

			return null;
		}

	}

}
