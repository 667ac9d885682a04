/*
 * Holds a list of accounts and one selected account, and keeps the selection inside that list.
 * Setting SelectedAcct to an account that is not in Accts stores null, and replacing Accts clears
 * a selection that the new list lacks. Each actual change raises its event and notifies the form.
 * Text exposes the selection as the account's OID string.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	//============================================================
	// AcctSelectorComponent
	//============================================================

	public abstract class AcctSelectorComponent : FormComponentImpl
	{
		protected AcctSelectorComponent(FormPanelImpl aPanel) : base(aPanel)
		{
		}


		public void Refresh()
		{
			OnRefresh();
		}

		protected abstract void OnRefresh();


		public override string Text
		{
			get
			{
				if (m_aSelectedAcct == null) return null;
				return m_aSelectedAcct.OID.ToString();
			}
			// Looks for the account whose OID string equals the value, and the first match wins. A
			// null value, a null list or no match clears the selection.
			set
			{
				Acct aAcct = null;
				if (value != null)
				{
					Acct[] vAccts = Accts ?? new Acct[0];
					foreach (Acct aCheckAcct in vAccts)
					{
						if (aCheckAcct.OID.ToString() == value)
						{
							aAcct = aCheckAcct;
							break;
						}
					}
				}
				SelectedAcct = aAcct;
			}
		}


		public Acct SelectedAcct
		{
			get
			{
				return m_aSelectedAcct;
			}

			set
			{
				Acct aAcct = value;
				// While the list is null, any account is accepted.
				if (m_vAccts != null && Array.IndexOf(m_vAccts, aAcct) < 0) aAcct = null;
				if (m_aSelectedAcct != aAcct)
				{
					m_aSelectedAcct = aAcct;

					OnSelectedAcctChanged(EventArgs.Empty);
					Form.FormComponentValueChanged(this);
				}
			}
		}

		public event EventHandler SelectedAcctChanged;


		public Acct[] Accts
		{
			get
			{
				return m_vAccts;
			}

			set
			{
				if (m_vAccts != value)
				{
					// The selection is cleared before the new list is stored, so
					// SelectedAcctChanged handlers still see the old Accts.
					if (m_aSelectedAcct != null)
					{
						if (value == null || Array.IndexOf(value, m_aSelectedAcct) < 0)
						{
							SelectedAcct = null;
						}
					}

					m_vAccts = value;

					OnAcctsChanged(EventArgs.Empty);
					Form.FormRevalidateComponents();
				}
			}
		}

		public event EventHandler AcctsChanged;


		protected virtual void OnSelectedAcctChanged(EventArgs e)
		{
			if (SelectedAcctChanged != null) SelectedAcctChanged(this, e);
		}

		protected virtual void OnAcctsChanged(EventArgs e)
		{
			if (AcctsChanged != null) AcctsChanged(this, e);
		}


		private Acct[] m_vAccts;
		private Acct m_aSelectedAcct;
	}
}
