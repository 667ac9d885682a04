using System;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel where the account opening date is selected when creating a new contact.
	/// </summary>
	internal sealed class NewContactOpeningDatePanel : BankingPanelImpl
	{
		private FormDateComponent m_aOpeningDateComp;

		public NewContactOpeningDatePanel(Model aModel) : base(aModel)
		{
		}

		/// <summary>
		/// Defines the panel contents.
		/// </summary>
		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("NewContactOpeningDatePanel_Title");

			AddSmallText(Txt.Get("NewContactOpeningDatePanel_TanAdvice"));
			AddSmallText(Txt.Get("NewContactOpeningDatePanel_HistoryAdvice"));
			m_aOpeningDateComp = AddDatePickerComponent(Txt.Get("NewContactOpeningDatePanel_OpeningDateLabel"));
			// Dates before 1 January 2000 or after today cannot be picked.
			m_aOpeningDateComp.SetDateRange(new DateTime(2000,1,1),DateTime.Today);
			m_aOpeningDateComp.Mandatory = true;
		}

		/// <summary>
		/// Sets up panel component values using the supplied object.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			// The default is 89 days before today, for example 3 January when today is 2 April; an
			// earlier pick is only limited by the range above.
			m_aOpeningDateComp.Date = DateTime.Today.AddDays(-89);
		}

		/// <summary>
		/// Reads panel component values from the panel and sets them in the supplied object.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
		{
			NewWizard	aWizard = (NewWizard)aObject;
			aWizard.NewContact.OpeningDate = m_aOpeningDateComp.Date;
		}
	}
}
