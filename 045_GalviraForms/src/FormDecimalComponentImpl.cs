/*
 * Presents a decimal amount in a single text field. Typing goes through the shared TextInput
 * formatting hooked by SetupEditTextEvents, and programmatic values arrive through SetInput. The
 * placeholder is a zero amount formatted with the current Decimals and is rebuilt whenever
 * Decimals changes.
 */
using System;
using AppKit;
using Galvira.Forms.Elements;
using Foundation;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms
{
	/// <summary>
	/// Form decimal component implementation.
	/// </summary>
	internal class FormDecimalComponentImpl : FormDecimalComponent
	{
		#region -------- API

		public FormDecimalComponentImpl (FormPanelImpl aPanel) : base (aPanel)
		{
			m_aMandatoryButton = CreateMandatoryButton ();
			m_aTextField = FormComponentFactoryImpl.CreateTextField ();
			SetComponentView (m_aTextField, m_aMandatoryButton);
			_SetPlaceHolderString ();
			// SetComponentView must run before this, because the change handler writes to the
			// component view's read-only view.
			SetupEditTextEvents (m_aTextField);
			SetUpMandatoryButton (m_aMandatoryButton);
			SetAccessibilty ();
		}

		protected override void SetInput (string sInputText)
		{
			this.SetEditTextInput (sInputText);
		}

		protected override void OnDecimalsChanged ()
		{
			base.OnDecimalsChanged ();
			_SetPlaceHolderString ();
		}
		#endregion

		#region -------- Internals

		public override void Select ()
		{
			m_aTextField.SelectText (NSObject.FromObject (m_aTextField.StringValue));
		}

		public override NSView GetControl ()
		{
			return m_aTextField;
		}

		protected override void SetAccessibilty ()
		{
			base.SetAccessibilty ();
		}

		public override nfloat GetComponentHeight ()
		{
			return m_aTextField.Frame.Height;
		}

		public override NSView GetKeyView ()
		{
			return m_aTextField;
		}

		public override void SetNextKeyView (NSView aView)
		{
			m_aTextField.NextKeyView = aView;
		}

		#endregion

		#region -------- Event handlers

		protected override void OnEnabledChanged (EventArgs e)
		{
			bool fEnabled = EffectiveEnabled;
			m_aTextField.Editable = fEnabled;
			m_aTextField.Bezeled = fEnabled;
			// Text stays selectable even when disabled, while editing and the bezel follow
			// EffectiveEnabled.
			m_aTextField.Selectable = true;
			base.OnEnabledChanged (e);
		}
		#endregion

		#region -------- Privates

		private void _SetPlaceHolderString ()
		{
			m_aTextField.Cell.SetPlaceHolderColorText (FormAmount.FormatAmount (0, this.Decimals, 8));
		}

		#endregion

		#region -------- Locals

		private readonly NSTextField m_aTextField;
		private readonly NSButton m_aMandatoryButton;
		#endregion

	}
}
