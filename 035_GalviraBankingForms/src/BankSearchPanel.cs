using System;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel for searching for a bank.
	/// Meant for use as a dialog.
	/// Call FormObject to retrieve the result after FormDidDismiss.
	/// </summary>
	public class BankSearchPanel : BankingPanelImpl
	{
		/// <summary>
		/// Both the minimum and maximum visible item counts use this value, so the result list
		/// keeps a fixed height of 8 rows whatever the number of hits.
		/// </summary>
		private const int RESULTSVISIBLECOUNT	= 8;

		private BankSearch				m_aBankSearch;
		private FormTextComponent		m_aSearchTextComp;
		private FormComponent			m_aMaxResultsInfoComp;
		private FormListBoxComponent	m_aResultListComp;

		public BankSearchPanel(Model aModel,BankSearchMode nSearchMode) : base(aModel)
		{
			m_aBankSearch = new BankSearch(aModel.BankInfoService,nSearchMode);
		}

		/// <summary>
		/// Defines the panel contents.
		/// </summary>
		protected override void OnFormCreate()
		{
			switch (m_aBankSearch.SearchMode)
			{
				case BankSearchMode.BIC:	FormTitle = Txt.Get("BankSearchPanel_FormTitleBIC");	break;
				case BankSearchMode.EBICS:	FormTitle = Txt.Get("BankSearchPanel_FormTitleEBICS");	break;
				case BankSearchMode.FinTS:	FormTitle = Txt.Get("BankSearchPanel_FormTitleFinTS");	break;
				case BankSearchMode.BLZ:	FormTitle = Txt.Get("BankSearchPanel_FormTitleBLZ");	break;
			}

			AddSmallText(Txt.Get("BankSearchPanel_InfoText"));
			
			m_aSearchTextComp = AddTextComponent(Txt.Get("BankSearchPanel_SearchTextLabel"),FormTextInputMode.DefaultText);
			m_aSearchTextComp.TextChanged += SearchTextComp_TextChanged;

			m_aMaxResultsInfoComp = AddSmallText(string.Empty);

			m_aResultListComp = AddListBoxComponent(null);
			m_aResultListComp.Flags				= FormSelectorComponentFlags.ShowTitles|FormSelectorComponentFlags.ShowDetails;
			m_aResultListComp.MinVisibleItems	= RESULTSVISIBLECOUNT;
			m_aResultListComp.MaxVisibleItems	= RESULTSVISIBLECOUNT;
			m_aResultListComp.ItemSelected		+= ResultListComp_ItemSelected;
		}

		/// <summary>
		/// Sets up panel component values using the supplied object.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			// Do nothing
		}

		/// <summary>
		/// Reads panel component values from the panel and sets them in the supplied object.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
		{
			BankSearchObject	aBankSearchObject	= (BankSearchObject)aObject;

			// With no row selected, the null-conditional yields null and BankInfo is cleared; the
			// cast throws if a row carries anything other than a SepaBankInfo.
			SepaBankInfo	aBankInfo	= (SepaBankInfo)m_aResultListComp.SelectedItem?.Object;
			aBankSearchObject.BankInfo = aBankInfo;
		}

		/// <summary>
		/// Callback to indicate whether the current panel component state is considered acceptable.
		/// </summary>
		protected override bool OnFormAcceptable()
		{
			int nSelectedIndex = m_aResultListComp.SelectedIndex;
			// SelectedIndex is negative when nothing is selected, so the dialog cannot be accepted
			// until a bank is picked from the results.
			return nSelectedIndex >= 0;
		}

		/// <summary>
		/// Called when the text in the search component has changed.
		/// </summary>
		private void SearchTextComp_TextChanged(object sender,EventArgs e)
		{
			string	sText = m_aSearchTextComp.Text;
			// Fewer than 3 characters leave the previous results and the truncation note unchanged
			// rather than clearing them.
			if (sText != null && sText.Length >= 3)
			{
				m_aBankSearch.Search(sText);
				int						nSelectIndex;
				FormSelectorItem[]	vItems = m_aBankSearch.CreateItems(null,out nSelectIndex);
				m_aResultListComp.Items = vItems;
				if (m_aBankSearch.TruncatedResults)
				{
					// The count shown to the user is the fixed number 100, not a value read from
					// the search, so it must be kept in step with the search limit by hand.
					m_aMaxResultsInfoComp.Label = Txt.Format("BankSearchPanel_MaxResultsText",100);
				}
				else
				{
					m_aMaxResultsInfoComp.Label = string.Empty;
				}
			}
		}

		/// <summary>
		/// Called when the user selects an item from the results list component.
		/// </summary>
		private void ResultListComp_ItemSelected(object sender,FormSelectorIndexEventArgs e)
		{
			// Picking a row submits the dialog at once; a single click is the accept action.
			FormSubmit();
		}
	}
}
