/*
 * Builds a read-only help form for one view: a header with the view's display name, its help text,
 * one small row per icon name with that icon's help text in array order, and a footer. All content
 * comes from the constructor's view ID and icon names, so OnFormFillIn has nothing to fill.
 */
using Galvira.FinModel;
using Galvira.Forms;
using System;
using Foundation;
using AppKit;

namespace Galvira.BankingForms
{
	public class PaymtIconHelpPanel : BankingPanelImpl
	{
		ViewID		m_nViewID;

		String[]	m_vsIconNames;


		#region constructors and methods

		internal PaymtIconHelpPanel(Model aModel, ViewID nViewID, string[] vsIconNames) : 
			base(aModel)
		{
			m_nViewID = nViewID;
			m_vsIconNames = vsIconNames;
		}


		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("PaymtIconHelpPanel_FormTitle");
			AddHeader	(Txt.Format("PaymtIconHelpPanel_Header", ViewName.GetViewDisplayName(m_nViewID)));
			AddSmallText(ViewName.GetViewHelpText(m_nViewID));

			foreach (string sIconName in m_vsIconNames)
			{
				FormStaticComponent	aComponent = AddStaticComponent(null, ModelIconName.GetPaymtIconHelpText(m_nViewID, sIconName));
				aComponent.IconName = sIconName;
				aComponent.TextSize = FormTextSize.Small;				
			}

			AddSmallText(Txt.Get("PaymtIconHelpPanel_FooterText"));

		}

		protected override void OnFormFillIn(object aObject)
		{

		}
	}
	#endregion
}
