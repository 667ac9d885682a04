/*
 * Holds the platform-neutral part of the payer field: the payer list and a filtered list derived
 * from the current text. It raises PayerSelected, PayersChanged and FilteredPayersChanged for
 * listeners. Subclasses supply SelectPayer and the views. NewPayer opens a payer form in New mode
 * and selects the created payer when that form calls back.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	#region Payee Events
	public class PayerEventArgs : EventArgs
	{
		public Payer Payer
		{
			get
			{
				return m_aPayer;
			}
		}

		private Payer m_aPayer;

		public PayerEventArgs(Payer aPayer)
		{
			m_aPayer = aPayer;
		}
	}
	#endregion

	public abstract class PayerComponent : FormTextBaseComponent
	{
		public abstract void SelectPayer(Payer aPayer);

		public event EventHandler<PayerEventArgs> PayerSelected;

		public event EventHandler PayersChanged;

		public event EventHandler FilteredPayersChanged;

		protected PayerComponent(FormPanelImpl aParentFormPanel)
			: base(aParentFormPanel)
		{

		}

		public Payer[] Payers
		{
			get
			{
				return m_vPayers;
			}
			set
			{
				// Compares by reference, so assigning the same array again raises nothing. A new
				// array raises PayersChanged, then FilteredPayersChanged.
				if (value != m_vPayers)
				{
					m_vPayers = value;
					OnPayersChanged(EventArgs.Empty);
					OnFilteredPayersChanged(EventArgs.Empty);
				}
			}
		}

		public int PayersCount
		{
			get
			{
				return m_vPayers != null ? m_vPayers.Length : 0;
			}
		}

		/// <summary>
		/// Null when no payers are set. The trimmed text is passed to FilterPayers, and if
		/// Model.Trim returns null every payer is returned unfiltered.
		/// </summary>
		public Payer[] FilteredPayers
		{
			get
			{
				Payer[] vPayers = null;
				if (m_vPayers != null)
				{
					string sFilter = Model.Trim(Text);
					if (sFilter == null)
						vPayers = m_vPayers;
					else
						vPayers = Galvira.FinModel.Payers.FilterPayers(m_vPayers, sFilter);
				}
				return vPayers;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			// The filtered list depends on Text, so each text change also raises
			// FilteredPayersChanged.
			OnFilteredPayersChanged(e);
		}

		protected virtual void OnPayerSelected(PayerEventArgs e)
		{
			if (PayerSelected != null)
				PayerSelected(this, e);
		}

		protected virtual void OnPayersChanged(EventArgs e)
		{
			if (PayersChanged != null)
				PayersChanged(this, e);
		}

		protected virtual void OnFilteredPayersChanged(EventArgs e)
		{
			if (FilteredPayersChanged != null)
				FilteredPayersChanged(this, e);
		}

		protected void NewPayer()
		{
			// Requires the hosting form to be a BankingPanel; any other form type makes this cast
			// throw.
			BankingPanel	oPanel	= (BankingPanel)Form;
			Payer			oPayer	= new Payer(oPanel.Model);

			PayerPanel.ShowForm(oPanel, oPayer, FormMode.New, () => OnPayerSelected(new PayerEventArgs(oPayer)));
		}

		Payer[] m_vPayers;
	}
}
