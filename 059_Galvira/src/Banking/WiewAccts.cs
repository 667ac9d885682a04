/*
 * Lists accounts in a grid with a status line and a toggle that shows or hides hidden accounts.
 * Double-clicks on balance columns open the balance editor, and show requests open the account's
 * details.
 */
using System.Windows.Controls.Primitives;

using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.Banking
{
	//-------------------------------------------------
	//	Class WiewAccts
	//-------------------------------------------------
	//	Accts View (AcctGrid + ...)
	//-------------------------------------------------

	internal class WiewAccts : WiewGridBase
	{
		public WiewAccts(MainForm aMainForm)
		: base(aMainForm, ViewID.Accts)
		{
			m_aAcctsView = (AcctsView)ModelObjectView;
		}


		//..............................................................
		// Event Handling

		protected override void OnInitializeComponent()
		{
			GridInitialize(1, true, true, null);

			ToggleButton vButton = null;

			vButton = AddToggleButton(Txt.Get("ViewAccts_ShowHiddenAcctsButton"));
			vButton.IsChecked = m_aAcctsView.ShowHiddenAccts;
			vButton.Click += (d, e) =>
			{
				m_aAcctsView.ShowHiddenAccts = vButton.IsChecked.GetValueOrDefault();
			};
		}

		protected override ModelObject[] OnRefillGrid()
		{
			SetPrimaryStatus(m_aAcctsView.StatusLabel, m_aAcctsView.StatusValueDisplayString, m_aAcctsView.StatusValue);

			// grid objects
			//
			return m_aAcctsView.GetObjects();
		}

		protected override bool OnDoubleClick(WiewGridBaseClickContext aContext)
		{
			// Double-clicks on the currency, balance, balance-date or available-value columns open
			// the balance editor and report the click as handled. Other columns and empty rows
			// fall through to the base handler.
			var vAcct = (Acct)aContext.Object;
			if (vAcct != null)
			{
				switch (aContext.ColumnTag)
				{
					case "CurrencyCode":
					case "OnlineBalanceDate":
					case "OnlineBalanceValue":
					case "StmtBalanceDate":
					case "BookBalanceDate":
					case "StmtBalanceValue":
					case "BookBalanceValue":
					case "AvailableValue":
						MainForm.EditAcctBalance(vAcct);
						return true;

					default:
						break;
				}
			}
			return base.OnDoubleClick(aContext);
		}

		protected override void OnShowObject(Payments aPayments, ModelObject aModelObject)
		{
			// The Payments argument is not used here; account details open through the main form
			// instead.
			MainForm.ShowAcctDetails((Acct)aModelObject);
		}		

		//--------------------------------------------------------------
		// Private Members...
		//--------------------------------------------------------------

		AcctsView	m_aAcctsView;
	}
}
