using System;
using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	/// <summary>
	/// Base for a selector that holds one flag out of AllFlagItems; the selected flag is always one
	/// present in that list or falls back to OK.
	/// </summary>
	public abstract class FlagSelectorComponent : FormComponentImpl
	{
		public event EventHandler SelectedFlagChanged;
		public event EventHandler AllFlagItemsChanged;


		protected FlagSelectorComponent( BankingPanel aPanel ) : base(aPanel)
		{
			m_aModel = aPanel.Model;
			m_vAllFlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(m_aModel,null);
			m_nSelectedFlag = AcctStmtEntryFlag.None;
		}


		public AcctStmtEntryFlagItem[] AllFlagItems
		{
			get
			{
				return m_vAllFlagItems;
			}
			set
			{
				if ( value != m_vAllFlagItems )
				{
					m_vAllFlagItems = value;
					// Replacing the list must not leave a selection that is no longer offered, so
					// it falls back to OK before listeners hear of the new list.
					if ( _FindFlagItem(m_nSelectedFlag) == null )
					{
						SelectedFlag = AcctStmtEntryFlag.OK;
					}

					OnAllFlagItemsChanged(EventArgs.Empty);
				}
			}
		}


		public override string Text
		{
			get
			{
				AcctStmtEntryFlagItem aFlagItem = _FindFlagItem(m_nSelectedFlag);
				return ( aFlagItem != null )? aFlagItem.Description : null;
			}
			set
			{
				// Matches on the exact description text; an unknown or null text selects OK
				// rather than leaving the old flag.
				for ( int a = 0; a < m_vAllFlagItems.Length; a++ )
				{
					if ( m_vAllFlagItems[a].Description == value )
					{
						SelectedFlag = m_vAllFlagItems[a].Flag;
						return;
					}
				}

				SelectedFlag = AcctStmtEntryFlag.OK;
			}
		}


		public AcctStmtEntryFlag SelectedFlag
		{
			get
			{
				return m_nSelectedFlag;
			}
			set
			{
				AcctStmtEntryFlag nFlag = value;
				// Any flag not in the current list is coerced to OK, so callers cannot set a
				// flag the user could not pick.
				if ( _FindFlagItem(nFlag) == null )
				{
					nFlag = AcctStmtEntryFlag.OK;
				}

				if ( nFlag != m_nSelectedFlag )
				{
					m_nSelectedFlag = nFlag;
					OnSelectedFlagChanged(EventArgs.Empty);

					// The form is told only on a real change, after the component's own event has
					// fired.
					Form.FormComponentValueChanged(this);
				}
			}
		}


		public void ToolPickFlag( FormToolbarComponent aToolbarComponent )
		{
			OnToolPickFlag(aToolbarComponent);
		}


		protected abstract void OnToolPickFlag( FormToolbarComponent aToolbarComponent );


		protected virtual void OnSelectedFlagChanged( EventArgs e )
		{
			if ( SelectedFlagChanged != null )
			{
				SelectedFlagChanged(this,e);
			}
		}


		protected virtual void OnAllFlagItemsChanged( EventArgs e )
		{
			if ( AllFlagItemsChanged != null )
			{
				AllFlagItemsChanged(this,e);
			}
		}


		private AcctStmtEntryFlagItem _FindFlagItem( AcctStmtEntryFlag nFlag )
		{
			for ( int a = 0; a < m_vAllFlagItems.Length; a++ )
			{
				if ( m_vAllFlagItems[a].Flag == nFlag )
				{
					return m_vAllFlagItems[a];
				}
			}

			return null;
		}
		

		private Model                    m_aModel;
		private AcctStmtEntryFlag        m_nSelectedFlag;
		private AcctStmtEntryFlagItem[]  m_vAllFlagItems;
	}
}
