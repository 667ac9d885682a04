using System;
using System.Collections.Generic;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel where the EBICS security medium type is selected when creating a new contact.
	/// </summary>
	internal sealed class NewEbicsSecMediaPanel : BankingPanelImpl
	{
		private bool					m_fSupportsSmartCards;
		private List<string>			m_vsSecMediaTypeStrings;
		private List<object>			m_vnSecMediaTypeValues;
		private FormSelectorComponent	m_aSecMediaTypeSelectorComp;

		public NewEbicsSecMediaPanel(Model aModel) : base(aModel)
		{
			// Smart card support is checked once here; the option list is fixed for the life of
			// the panel.
			m_fSupportsSmartCards		= NewWizard.SupportsSmartCards();
			m_vsSecMediaTypeStrings		= new List<string>();
			m_vnSecMediaTypeValues		= new List<object>();

			m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeVoid"));
			// The display texts and values lists are filled in pairs so that index i of one
			// matches index i of the other when passed to SetItems.
			m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.Void);
			m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeFile"));
			m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.File);

			if (m_fSupportsSmartCards)
			{
				m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeSmartCard"));
				// The smart card entry is only offered when supported, so a stored SmartCard
				// value would find no item to select.
				m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.SmartCard);
			}
		}

		/// <summary>
		/// Form wizard button (Right side): Add mode shows only "next".
		/// </summary>
		public override FormWizardButton FormWizardRightButton
		{
			get	{ return FormWizardButton.Next; }
		}

		/// <summary>
		/// Defines the panel contents.
		/// </summary>
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewEbicsSecMediaPanel_Heading"));
			
			AddSmallText(Txt.Get("NewEbicsSecMediaPanel_BodyText"));

			m_aSecMediaTypeSelectorComp = AddSelectorComponent(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeSelectorLabel"));
			m_aSecMediaTypeSelectorComp.SetItems(m_vsSecMediaTypeStrings.ToArray(),m_vnSecMediaTypeValues.ToArray());
			m_aSecMediaTypeSelectorComp.Mandatory = true;
		}

		/// <summary>
		/// Sets up panel component values using the supplied object.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			m_aSecMediaTypeSelectorComp.SelectedObject = aWizard.EbicsSecMediaType;
		}

		/// <summary>
		/// Reads panel component values from the panel and sets them in the supplied object.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			// The cast throws if nothing is selected, since SelectedObject would be null; the
			// Mandatory flag is what keeps a selection present.
			aWizard.EbicsSecMediaType = (EbicsSecurityMediumType)m_aSecMediaTypeSelectorComp.SelectedObject;
		}
	}
}
