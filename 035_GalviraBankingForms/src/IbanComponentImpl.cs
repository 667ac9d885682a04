/*
 * Provides a text-entry form component for AppKit: a text field flanked by a mandatory button and
 * a link-style accessory button, all handed to the base class through SetComponentView. Edits flow
 * through the base edit-text events wired to the field. The accessory button opens an
 * IbanHelperPanel seeded with the current Text and passes the panel's result to
 * SelectionFromIbanHelper. Enabled and visible changes keep the field's editability and the
 * accessory button's visibility in step, and Dispose detaches the click handler attached in the
 * constructor.
 */
using System;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.EBICS;
using Galvira.FinModelClient;
using Galvira.Sepa;

using Foundation;
using CoreGraphics;
using AppKit;

namespace Galvira.BankingForms
{
	public class IbanComponentImpl : IbanComponent
	{
		//==============================================================================
		private NSTextField m_aTextField;

		private NSButton m_aMandatoryButton;
		private NSButton m_aAccessoryButton;

		//==============================================================================
		public IbanComponentImpl(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
		{
			m_aTextField = FormComponentFactoryImpl.CreateTextField();

			m_aMandatoryButton = CreateMandatoryButton();
			m_aAccessoryButton = CreateAccessoryButton(FormAccessory.Link);

			// The three views must exist before this call; the fourth slot is left empty.
			SetComponentView(m_aTextField, m_aMandatoryButton, m_aAccessoryButton, null);

			SetupEditTextEvents(m_aTextField);

			m_aAccessoryButton.Activated += AccessoryButton_Clicked;
			m_aAccessoryButton.AccessibilityTitle = Txt.Get("IbanComponentImpl_AccessoryButton");

			SetUpMandatoryButton(m_aMandatoryButton);
			SetAccessibilty();
		}

		protected override void Dispose(Boolean fDisposing)
		{
			if (m_aAccessoryButton != null)
			{
				m_aAccessoryButton.Activated -= AccessoryButton_Clicked;
			}

			base.Dispose(fDisposing);
		}

		//==============================================================================
		protected override void SetInput(String sInputText)
		{
			// Both the edit field and Text are updated so the displayed and stored values agree.
			SetEditTextInput(sInputText);
			Text = sInputText;
		}

		//==============================================================================
		public override NSView GetKeyView()
		{
			return m_aTextField;
		}

		public override void SetNextKeyView(NSView aView)
		{
			m_aTextField.NextKeyView = aView;
		}

		//==============================================================================
		public override void Select()
		{
			// MakeFirstResponder needs a window, so Select does nothing until the field has been
			// placed in one.
			if (m_aTextField != null && m_aTextField.Window != null)
			{
				m_aTextField.Window.MakeFirstResponder(m_aTextField);
			}
		}

		//==============================================================================
		public override nfloat GetComponentHeight()
		{
			return m_aTextField.Frame.Height;
		}

		//==============================================================================
		public override NSButton GetAccessoryButton()
		{
			return m_aAccessoryButton;
		}

		//==============================================================================
		protected override void OnEnabledChanged(EventArgs e)
		{
			m_aTextField.Editable = EffectiveEnabled;
			// The field stays selectable even when disabled, so its text can still be copied. The
			// accessory button is hidden if the component is either invisible or disabled, e.g.
			// visible but disabled still hides it.
			m_aTextField.Selectable = true;
			m_aTextField.Bezeled = EffectiveEnabled;
			m_aAccessoryButton.Enabled = EffectiveEnabled;
			m_aAccessoryButton.Hidden = !Visible || !EffectiveEnabled;

			base.OnEnabledChanged(e);
		}

		//==============================================================================
		public override NSView GetControl()
		{
			return m_aTextField;
		}

		protected override void SetAccessibilty()
		{
			base.SetAccessibilty();
		}


		protected override void OnVisibleChanged(EventArgs e)
		{
			Boolean fNewValue = Visible;
			m_aAccessoryButton.Hidden = !Visible || !EffectiveEnabled;
			Form.Layout();
			base.OnVisibleChanged(e);
		}


		//******************************************************************************
		private void AccessoryButton_Clicked(Object sender, EventArgs e)
		{
			// The cast throws if the hosting form is not a BankingPanelImpl, whose Model the
			// helper panel needs.
			BankingPanelImpl aForm = (BankingPanelImpl)Form;
			IbanHelperObject aValue = new IbanHelperObject(Text);
			IbanHelperPanel aIbanHelperPanel = new IbanHelperPanel(aForm.Model);

			// aValue goes into the helper panel and is read back by SelectionFromIbanHelper once
			// ShowForm returns.
			Form.ShowForm(aIbanHelperPanel, aValue, FormMode.Select);

			SelectionFromIbanHelper(aValue);
		}

		private void MandatoryButton_Clicked(Object sender, EventArgs e)
		{
			String sErrorText = this.ErrorText;
			// Without error text there is nothing to show, so no popover opens.
			if (sErrorText == null)
			{
				return;
			}

			NSButton aButton = (NSButton)sender;
			PopoverHelper.GetMandatoryPopover(sErrorText).Show(new CGRect(), aButton, NSRectEdge.MaxXEdge);
		}

		//==============================================================================
	}
}
