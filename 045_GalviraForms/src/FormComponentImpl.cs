/*
 * Supplies the Mac-side base for form components. It builds the FormComponentView that pairs a
 * label, the control, and optional mandatory, accessory and read-only views, then hides, lays out
 * and switches that view to read-only mode as Visible and Enabled change. Subclasses call
 * SetComponentView in their constructor, then optionally SetupEditTextEvents and
 * SetUpMandatoryButton, and override GetControl, GetKeyView and SetNextKeyView. Text typed into a
 * hooked NSTextField is passed through FormTextBaseComponent.TextInput and mirrored into the
 * read-only view. Label text, accessibility labels and validation icons are derived from the
 * component's state.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;

namespace Galvira.Forms
{
	/// <summary>
	/// Form component Implementation
	/// </summary>
	public abstract class FormComponentImpl : FormComponent, IFormComponentLayout
	{
		#region -------- API

		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.Forms.FormComponentImpl"/> class.
		/// </summary>
		/// <param name="aPanel">Panel owner</param>
		public FormComponentImpl (FormPanelImpl aPanel)
			: base(aPanel)
		{
		}

		/// <summary>
		/// The 24-point default minimum is scaled by the theme's font scale.
		/// </summary>
		public virtual nfloat MinHeight => (nfloat)(float)((Galvira.AppBase.AppTheme)AppThemeImplBase<NSColor>.Singleton).ScaleToFontScale (m_nMinDefaultHeight);

		public virtual bool HasReadOnlyView => true;

		public virtual void SetReadOnlyValue (NSView aReadOnly)
		{
			// Only an NSTextField read-only view receives the text, and a null Text shows as
			// empty; other view types are left untouched.
			if (aReadOnly is NSTextField aTextField) {
				aTextField.StringValue = (this.Text ?? string.Empty);
			}
		}

		/// <summary>
		/// Sets the component control views.
		/// </summary>
		/// <param name="aControl">Control element</param>
		/// <param name="aMandatoryButton">Mandatory button</param>
		/// <param name="aAccessoryButton">Accessory button</param>
		/// <param name="aReadOnlyView">ReadOnly view</param>
		public void SetComponentView (NSView aControl, NSButton aMandatoryButton = null, NSButton aAccessoryButton = null, NSView aReadOnlyView = null)
		{
			// When the component supports a read-only view and none is passed in, a left-aligned,
			// selectable label is built as the default.
			if (this.HasReadOnlyView && aReadOnlyView == null) {
				NSTextField aTextField = ElementFactory.CreateLabel (string.Empty, false);
				aTextField.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
				aTextField.Selectable = true;
				aTextField.Alignment = NSTextAlignment.Left;
				aReadOnlyView = aTextField;
			}

			FormComponentView aComponentView = new FormComponentView (FormComponentFactoryImpl.CreateLabel (string.Empty, true), aControl, aMandatoryButton);
			// The label starts hidden when no Label is set, and OnLabelChanged later shows or
			// hides it.
			aComponentView.Label.Hidden = (this.Label == null);
			aComponentView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			if (aAccessoryButton != null) {
				aComponentView.SetRightAccessoryView (aAccessoryButton);
			}
			if (aReadOnlyView != null) {
				aComponentView.SetReadOnlyView (aReadOnlyView);
			}
			// Label, Visible, Enabled and height handling all test this view for null, so they do
			// nothing until SetComponentView has run.
			this.FormComponentView = aComponentView;
		}

		protected NSButton CreateMandatoryButton ()
		{
			return FormComponentFactoryImpl.CreateManadatoryButton ();
		}

		protected NSTextField CreateLabel (string sLabel)
		{
			if (sLabel == null) {
				return null;
			}

			return FormComponentFactoryImpl.CreateLabel (sLabel, true);
		}

		protected NSButton CreateAccessoryButton (FormAccessory nFormAccessory)
		{
			if (nFormAccessory == FormAccessory.None) {
				return null;
			}

			NSImage aImage = FormIconsSourceCollection.Singleton.GetImage (nFormAccessory);

			return this.CreateAccessoryButton (aImage);
		}

		protected NSButton CreateAccessoryButton (NSImage aImage)
		{
			return FormComponentFactoryImpl.CreateAccessoryButton (aImage);
		}

		#endregion

		#region -------- Overridable implementations

		protected override void Dispose (bool fDisposing)
		{
			// Detaches the three handlers this class attaches, then removes the component view
			// from its superview before the base class disposes.
			if (m_aMandatoryButton != null) {
				m_aMandatoryButton.Activated -= MandatoryButton_Clicked;
			}

			if (m_aEditText != null) {
				m_aEditText.Changed -= this.EditText_AfterTextChanged;
				m_aEditText.EditingEnded -= this.EditText_FocusChange;
				m_aEditText = null;
			}

			if (m_aFormComponentView != null) {
				m_aFormComponentView.RemoveFromSuperview ();
				m_aFormComponentView = null;
			}

			base.Dispose (fDisposing);
		}

		public virtual bool CanLabelAddColon => true;

		public virtual bool HideEmptyLabel => false;


		protected override void OnLabelChanged (EventArgs e)
		{
			// Null is turned into empty only for building the text, while the hide test below
			// still checks the raw Label.
			string sLabel = this.Label ?? string.Empty;
			var aLabelTextField = this.GetLabel ();
			if (aLabelTextField == null) {
				return;
			}

			// A null Label always hides the label field. An empty Label is hidden only when
			// HideEmptyLabel is true; otherwise it is shown blank.
			if ((this.Label == null) || (this.HideEmptyLabel && string.IsNullOrEmpty (this.Label))) {
				aLabelTextField.Hidden = true;
				return;
			}

			aLabelTextField.Hidden = false;
			// Example: in Normal style "Name" becomes "Name:" and "Name:" stays as it is, while
			// MappingTable appends an arrow instead. Any other layout style keeps the field's
			// previous text.
			if (this.CanLabelAddColon && (sLabel.Length > 0)) {
				switch (this.LayoutStyle) {
					case FormComponentLayoutStyle.Normal:
						if (sLabel [sLabel.Length - 1] != ':') {
							aLabelTextField.StringValue = sLabel + ":";
						} else {
							aLabelTextField.StringValue = sLabel;
						}
						break;
					case FormComponentLayoutStyle.MappingTable:
						aLabelTextField.StringValue = sLabel + "    ➔";
						break;
				}
			} else {
				aLabelTextField.StringValue = (sLabel ?? String.Empty);
			}
			base.OnLabelChanged (e);
			// Accessibility is refreshed afterwards because the control's accessibility label
			// copies the label's StringValue.
			SetAccessibilty ();
		}

		/// <summary>
		/// Both handlers cast this component to FormTextBaseComponent, so only a component of that
		/// type may call this. Only one edit field is tracked at a time.
		/// </summary>
		protected void SetupEditTextEvents (NSTextField aEditText)
		{
			m_aEditText = aEditText;
			m_aEditText.Changed += this.EditText_AfterTextChanged;
			m_aEditText.EditingEnded += this.EditText_FocusChange;
		}

		private void EditText_AfterTextChanged (object sender, EventArgs e)
		{
			// While this handler or SetEditTextInput is writing StringValue, m_fReplacing is
			// raised, so any Changed event raised meanwhile skips the TextInput pass.
			if (!m_fReplacing) {
				m_fReplacing = true;

				int nCursorPosition = 0;
				// With an active field editor, the caret offset goes to TextInput by reference and
				// is restored from whatever TextInput leaves in it. Without an editor the offset
				// starts at 0 and is discarded.
				if (m_aEditText.CurrentEditor != null) {
					nCursorPosition = (int)m_aEditText.CurrentEditor.SelectedRange.Location;
					string sFormattedValue = ((FormTextBaseComponent)this).TextInput (m_aEditText.StringValue, ref nCursorPosition);

					m_aEditText.StringValue = sFormattedValue ?? string.Empty;
					m_aEditText.CurrentEditor.SelectedRange = new NSRange (nCursorPosition, 0);
				} else {
					string sFormattedValue = ((FormTextBaseComponent)this).TextInput (m_aEditText.StringValue, ref nCursorPosition);
					m_aEditText.StringValue = sFormattedValue ?? string.Empty;
				}
				m_fReplacing = false;

			}
			//---------- After text changes, update Read-Only field
			this.SetReadOnlyValue (m_aFormComponentView.ReadOnlyView);
			this.SetAccessibilty ();
		}


		/// <summary>
		/// Writes the text as given with m_fReplacing raised, so no TextInput reformatting runs,
		/// then mirrors it into the read-only view. Before SetupEditTextEvents has run, only
		/// accessibility is refreshed.
		/// </summary>
		public void SetEditTextInput (string sInputText)
		{
			if (m_aEditText != null) {
				m_fReplacing = true;
				m_aEditText.StringValue = sInputText ?? string.Empty;
				this.SetReadOnlyValue (m_aFormComponentView.ReadOnlyView);
				m_fReplacing = false;
			}
			this.SetAccessibilty ();
		}

		private void EditText_FocusChange (object sender, EventArgs e)
		{
			FormTextBaseComponent aTextHelper = (FormTextBaseComponent)this;
			// When editing ends on the field, the text component is told it lost focus.
			aTextHelper.LooseFocus ();
		}

		protected virtual void SetAccessibilty ()
		{
			var aLabel = GetLabel ();
			NSView aControl = GetControl ();
			
			// Components that lack a label or a control skip this. Otherwise the label text is
			// placed on the control, and the label itself is removed from the accessibility tree.
			if ((aLabel == null) || (aControl == null)) {
				return;
			}
			
			//---------- Label+Control is the accessibility element
			aControl.AccessibilityLabel = aLabel.StringValue;
			aLabel.AccessibilityElement = false;
			aLabel.AccessibilityDisclosed = false;
		}

		#endregion

		#region -------- Properties

		public FormComponentView FormComponentView {
			get {
				return m_aFormComponentView;
			}
			set {
				m_aFormComponentView = value;
			}
		}

		#endregion

		#region -------- Internals

		protected void SetUpMandatoryButton (NSButton aButton)
		{
			m_aMandatoryButton = aButton;
			if (aButton != null) {
				m_aMandatoryButton.Activated += MandatoryButton_Clicked;
			}
		}


		public override void UpdateValidation (FormComponentValidation nValidation, string sErrorText)
		{
			// Validation is shown only through the mandatory button, so a component with no button
			// set through SetUpMandatoryButton ignores it. Any other validation value leaves the
			// button as it is.
			if (m_aMandatoryButton == null) {
				return;
			}

			switch (nValidation) {
				case FormComponentValidation.Valid:
					m_aMandatoryButton.Hidden = true;
					m_aMandatoryButton.ToolTip = string.Empty;
					break;
				case FormComponentValidation.MissingMandatory:
					m_aMandatoryButton.Hidden = false;
					m_aMandatoryButton.ToolTip = (sErrorText ?? string.Empty);
					// Both error states load their icon from the same image resource and resize it
					// to 16 by 16 points; only the icon name differs.
					m_aMandatoryButton.Image = Image.Resize (FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "AlertMandatory"), new CGSize (16, 16));
					break;
				case FormComponentValidation.InvalidContent:
					m_aMandatoryButton.Hidden = false;
					m_aMandatoryButton.ToolTip = (sErrorText ?? string.Empty);
					m_aMandatoryButton.Image = Image.Resize (FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "AlertInvalid"), new CGSize (16, 16));
					break;
			}
		}

		protected virtual void OnMandatoryClicked (object sender)
		{
			string sErrorText = this.ErrorText;
			// No popover is shown when ErrorText is null, but an empty string still shows one.
			if (sErrorText == null) {
				return;
			}

			var aPopOver = PopoverHelper.GetMandatoryPopover (sErrorText);
			aPopOver.Show (new CGRect (), (NSButton)sender, NSRectEdge.MaxXEdge);
		}
		#endregion

		#region -------- Event handlers

		protected override void OnVisibleChanged (EventArgs e)
		{
			if (m_aFormComponentView != null) {
				m_aFormComponentView.Hidden = !this.Visible;
			}

			base.OnVisibleChanged (e);
			// The whole form is laid out again after the visibility change, so the other
			// components are repositioned around the shown or hidden view.
			this.Form.Layout ();
		}
		#endregion


		#region -------- IFormComponentLayout Interface implementation

		public bool IsResponsibleForLayout {
			get { return m_fIsResponsibleForLayout; }
			set {
				m_fIsResponsibleForLayout = value;
			}
		}

		public virtual nfloat GetComponentHeight ()
		{
			if (m_aFormComponentView != null) {
				return m_aFormComponentView.GetComponentHeight ();
			}
			// Returns 0 until SetComponentView has run.
			return 0;
		}

		protected override void OnEnabledChanged (EventArgs e)
		{
			// The read-only text is refreshed before the view switches modes, and read-only mode
			// is on whenever EffectiveEnabled is false.
			if (this.m_aFormComponentView != null && this.HasReadOnlyView) {
				this.SetReadOnlyValue (this.m_aFormComponentView.ReadOnlyView);
				m_aFormComponentView.SetReadOnlyMode (!this.EffectiveEnabled);
			}
			base.OnEnabledChanged (e);
		}

		public virtual void SetComponentFrame (CGRect aRect)
		{
			if (m_aFormComponentView != null) {
				// Only the width, height and Y of aRect are used. X is forced to 0, so the view
				// always sits at the left edge of its superview.
				m_aFormComponentView.SetFrameSize (new CGSize (aRect.Width, aRect.Height));
				m_aFormComponentView.SetFrameOrigin (new CGPoint (0, aRect.Y));
				m_aFormComponentView.NeedsLayout = true;
				m_aFormComponentView.NeedsDisplay = true;
			}
		}
		#endregion

		public virtual void InitKeyView ()
		{
		}

		public virtual NSView GetKeyView ()
		{
			return null;
		}

		public virtual void SetNextKeyView (NSView aView)
		{
		}

		public virtual NSButton GetAccessoryButton ()
		{
			return null;
		}

		public virtual NSTextField GetLabel ()
		{
			return this.FormComponentView?.Label;
		}

		public virtual NSView GetControl ()
		{
			return null;
		}

		#region -------- Controls event handlers

		private void MandatoryButton_Clicked (object sender, EventArgs e)
		{
			this.OnMandatoryClicked (sender);
		}

		#endregion

		#region -------- Locals

		private NSButton m_aMandatoryButton;
		private NSTextField m_aEditText;
		private bool m_fReplacing;
		private FormComponentView m_aFormComponentView;
		private bool m_fIsResponsibleForLayout = true;
		readonly nfloat m_nMinDefaultHeight = 24f;
		
		#endregion

	}
}
