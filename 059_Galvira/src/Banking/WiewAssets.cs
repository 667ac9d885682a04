/*
 * Lists the account assets of an AcctAssetsView in a grid. On each refill it fills the primary
 * status from the view, and on a show request it opens the selected asset's details form.
 */
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.Banking
{
	//-------------------------------------------------
	//	Class WiewAssets
	//-------------------------------------------------
	//	Assets View
	//-------------------------------------------------

	internal class WiewAssets : WiewGridBase
	{
		public WiewAssets(MainForm aMainForm)
		: base(aMainForm, ViewID.Assets)
		{
			// The base class supplies the view for ViewID.Assets, which is cast to AcctAssetsView.
			m_aAssetsView = (AcctAssetsView)ModelObjectView;
		}


		//..............................................................
		// Event Handling

		protected override void OnInitializeComponent()
		{
			GridInitialize(1, true, true, null);
		}

		protected override ModelObject[] OnRefillGrid()
		{
			SetPrimaryStatus(m_aAssetsView.StatusLabel,
				m_aAssetsView.StatusValueDisplayString,
				m_aAssetsView.StatusValue
			);

			// grid objects
			//
			return m_aAssetsView.GetObjects();
		}

		protected override void OnShowObject(Payments aPayments, ModelObject aModelObject)
		{
			// Assets open through the Payments helper in FormMode.Details; no read state or flag
			// changes happen here.
			aPayments.ShowAsset((AcctAsset)aModelObject, FormMode.Details);
		}


		//--------------------------------------------------------------
		// Private Members...
		//--------------------------------------------------------------

		AcctAssetsView	m_aAssetsView;
	}
}
