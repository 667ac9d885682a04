/*
 * Implements a single-line text input for a form panel on top of an NSTextField, with a
 * mandatory-field button and, in the second constructor, an accessory button supplied by the
 * caller. Both constructors build the views, register them through SetComponentView and then call
 * _Init, which wires the button and edit events, links the field's accessibility to the label and
 * applies the enabled state. Change hooks from the base class map input mode, hint, label and
 * enabled state onto the field. The key-view methods chain the field, and then the accessory
 * button, into the form's tab order.
 */
using Galvira.Mac;
using AppKit;
using CoreGraphics;
using System;
using Galvira.AppBase;
using Foundation;

namespace Galvira.Forms
{
	internal class FormTextComponentImpl : FormTextComponent
	{
		private NSTextField m_aTextField;
		private NSButton m_aAccessoryButton;
		private NSButton m_aMandatoryButton;
		public FormTextComponentImpl (FormPanelImpl aPanel) : base(aPanel)
		{
			// Field with edit
			m_aTextField = FormComponentFactoryImpl.CreateTextField ();
			// Button optional
			m_aMandatoryButton = CreateMandatoryButton ();

			this.SetComponentView (m_aTextField, m_aMandatoryButton, null, null);
			_Init ();
			SetAccessibilty ();
		}

		public FormTextComponentImpl (NSButton aAccessoryButton, FormPanelImpl aPanel) : base(aPanel)
		{
			// Button
			m_aAccessoryButton = aAccessoryButton;
			// Field
			m_aTextField = FormComponentFactoryImpl.CreateTextField ();
			// Button optional
			m_aMandatoryButton = FormComponentFactoryImpl.CreateManadatoryButton ();

			SetComponentView (m_aTextField, m_aMandatoryButton, aAccessoryButton, null);
			_Init ();
			SetAccessibilty ();
		}

		void _Init()
		{
			if (m_aMandatoryButton != null) {
				SetUpMandatoryButton (m_aMandatoryButton);
			}

			if (m_aAccessoryButton != null)
			{
				m_aAccessoryButton.Activated += Accessory_ButtonClicked;
			}

			SetupEditTextEvents (m_aTextField);
			// Links the field to the component's label view for accessibility.
			m_aTextField.AccessibilityLabelUIElements = new NSObject[]{ FormComponentView.Label };

			_RefreshEnabledState ();
		}

		#region implemented abstract members of FormComponentImpl

		/// <summary>
		/// Unhooks the accessory click handler, so the button supplied by the caller no longer
		/// calls into this component after disposal.
		/// </summary>
		protected override void Dispose (bool fDisposing)
		{
			if (m_aAccessoryButton != null) {
				m_aAccessoryButton.Activated -= Accessory_ButtonClicked;
			}

			base.Dispose (fDisposing);
		}

		protected override void SetInput (string sInputText)
		{
			SetEditTextInput (sInputText);
		}

		protected override void OnInputModeChanged (EventArgs e)
		{
			// Uppercase mode installs a formatter on the field; every other mode removes any
			// formatter.
			if (InputMode == FormTextInputMode.TextUpperCase) {
				m_aTextField.Formatter = new UppercaseFormatter ();
			} else {
				m_aTextField.Formatter = null;
			}

			base.OnInputModeChanged (e);
		}

		protected override void OnLabelChanged (EventArgs e)
		{
			base.OnLabelChanged (e);
			m_aTextField.AccessibilityLabel = Label ?? string.Empty;
		}

		protected override void OnAccessoryButtonEnabledWhenChanged (EventArgs e)
		{
			base.OnAccessoryButtonEnabledWhenChanged (e);

			if (m_aAccessoryButton != null) 
			{
				m_aAccessoryButton.Enabled = AccessoryButtonEffectiveEnabled;
			}
		}

		protected override void OnHintChanged (EventArgs e)
		{
			// The hint is shown as placeholder text in the theme's primary text color, using its
			// disabled tint.
			m_aTextField.Cell.SetPlaceHolderColorText (Hint ?? string.Empty, Galvira.AppBase.NSColorExtentions.ThemeDisabled (AppThemeImpl.Singleton.ShinyColorTextPrimary));

			base.OnHintChanged (e);
		}

		public override void Select ()
		{
			m_aTextField.BecomeFirstResponder ();
			// Gives the field focus and selects all of its current text.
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

		#endregion

		public override nfloat GetComponentHeight()
		{
			return m_aTextField.IntrinsicContentSize.Height;
		}

		public override void InitKeyView()
		{
			if (m_aAccessoryButton != null) 
			{
				m_aTextField.NextKeyView = m_aAccessoryButton;
			}
		}

		public override NSView GetKeyView()
		{
			return m_aTextField;
		}

		/// <summary>
		/// With an accessory button, the chain runs from the field to the button and then to the
		/// next view, as set up by InitKeyView; otherwise the field links straight to the next
		/// view.
		/// </summary>
		public override void SetNextKeyView(NSView aView)
		{
			if (m_aAccessoryButton != null)
			{
				m_aAccessoryButton.NextKeyView = aView;
			}
			else
			{
				m_aTextField.NextKeyView = aView;
			}
		}

		public override NSButton GetAccessoryButton()
		{
			return m_aAccessoryButton;
		}

		protected void Accessory_ButtonClicked (object sender, EventArgs e)
		{
			OnAccessoryClick (System.EventArgs.Empty);
		}

		protected override void OnEnabledChanged (EventArgs e)
		{
			_RefreshEnabledState ();
			base.OnEnabledChanged (e);
		}

		void _RefreshEnabledState()
		{
			var fEnabled = EffectiveEnabled;
			// The field settings are rewritten only when the enabled state and Editable disagree,
			// so repeated calls with the same state do no work here.
			if (fEnabled != m_aTextField.Editable)
			{
				// Bezel state is some kind of cache, so we first need to toggle it, to refresh this to the correct state
				m_aTextField.BezelStyle = NSTextFieldBezelStyle.Rounded;
				m_aTextField.BezelStyle = NSTextFieldBezelStyle.Square;

				m_aTextField.Editable = fEnabled;
				m_aTextField.Selectable = true; // Always

				// A disabled field loses its bezel and gets a clear background, so it reads as
				// plain text that can still be selected.
				m_aTextField.Bezeled = fEnabled;
				if(!fEnabled)
				{
					m_aTextField.BackgroundColor = NSColor.Clear;
				}
			}

			// Read-only mode and the accessory button are updated on every call, outside the
			// change check.
			FormComponentView.SetReadOnlyMode (!EffectiveEnabled);

			if (m_aAccessoryButton != null) 
			{
				m_aAccessoryButton.Enabled = AccessoryButtonEffectiveEnabled;
			}
		}
	}
}
