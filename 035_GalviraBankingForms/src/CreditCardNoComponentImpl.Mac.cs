using System;

using AppKit;
using Foundation;

using Galvira.AppBase;
using Galvira.Forms;

using Galvira.Mac;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Text input for a credit card number. It uses the shared edit-text setup and a mandatory
	/// indicator.
	/// </summary>
	public class CreditCardNoComponentImpl : CreditCardNoComponent
	{
		#region Constructors

		/// <summary>
		/// Used to setup a empty type input component.
		/// </summary>
		public CreditCardNoComponentImpl(FormPanelImpl aParentFormPanel)
			: base(aParentFormPanel)
		{
			m_aTextField = FormComponentFactoryImpl.CreateTextField();

			m_aMandatoryButton = this.CreateMandatoryButton();

			this.SetUpMandatoryButton(this.m_aMandatoryButton);

			// The edit events are wired up before the view is registered, so no edit is missed.
			this.SetupEditTextEvents(this.m_aTextField);

			this.SetComponentView(this.m_aTextField, this.m_aMandatoryButton, null, null);

			this.SetAccessibilty();
		}

		#endregion

		#region Overrides
		protected override void SetInput(string sInputText)
		{
			SetEditTextInput(sInputText);
		}


		/// <summary>
		/// Used to set the next key view for keyboard navigation.
		/// </summary>
		/// <returns></returns>
		public override NSView GetKeyView()
		{
			return this.m_aTextField;
		}

		/// <summary>
		/// Set the next key view to focus to when user uses tab key.
		/// </summary>
		/// <param name="aView"></param>
		public override void SetNextKeyView(NSView aView)
		{
			this.m_aTextField.NextKeyView = aView;
		}

		/// <summary>
		/// Put keyboard focus into this component.
		/// </summary>
		public override void Select()
		{
			// The focus request is ignored until the field is in a window.
			if (this.m_aTextField != null &&
				this.m_aTextField.Window != null)
			{
				this.m_aTextField.Window.MakeFirstResponder(this.m_aTextField);
			}
		}


		/// <summary>
		/// Helper to let the actual component calculate it's height.
		/// </summary>
		/// <returns></returns>
		public override nfloat GetComponentHeight()
		{
			return this.m_aTextField.Frame.Height;
		}



		#endregion

		#region Property Overrides

		/// <summary>
		/// Called when enabled is changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			// redraw the textfield and if border shows or not
			((NSControl)this.m_aTextField).Enabled = this.EffectiveEnabled;
			// A disabled field loses its bezel, so it looks like read-only text.
			m_aTextField.Bezeled = EffectiveEnabled;
			base.OnEnabledChanged(e);
		}

		#endregion

		#region FormComponent_Overrides

		/// <summary>
		/// Get the actual platform control.
		/// </summary>
		/// <returns></returns>
		public override NSView GetControl()
		{
			return m_aTextField;
		}

		/// <summary>
		/// Set control accessibilty stuff.
		/// </summary>
		protected override void SetAccessibilty()
		{
			base.SetAccessibilty();
		}

		#endregion

		#region Form Component property Overrides 

		/// <summary>
		/// Set hint in text field.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHintChanged(EventArgs e)
		{
			// A null hint clears the placeholder and does not fail.
			this.m_aTextField.Cell.SetPlaceHolderColorText(this.Hint ?? string.Empty);
			base.OnHintChanged(e);
		}

		#endregion

		#region Members

		/// <summary>
		/// The type input edit box.
		/// </summary>
		private NSTextField m_aTextField;

		/// <summary>
		/// The mandatory button.
		/// </summary>
		private NSButton m_aMandatoryButton;

		#endregion
	}
}
