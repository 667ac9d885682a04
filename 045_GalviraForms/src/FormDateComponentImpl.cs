/*
 * Binds the date picker inside a FormDateComponentView to the component's Date, MinDate, MaxDate,
 * Mandatory and date-element settings. It also keeps the view's separate read-only field showing
 * the picker's DateString. Picker edits set Date in DateField_DateChanged, and OnDateChanged
 * writes Date back to the picker. Visible and EffectiveEnabled together decide which view is
 * shown: the picker when enabled, the read-only field when disabled, and neither when the
 * component is invisible.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms
{
	/// <summary>
	/// Form date component implementation.
	/// </summary>
	internal class FormDateComponentImpl : FormDateComponent
	{
		#region -----  API
		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.Forms.FormDateComponentImpl+FormDateComponentImpl"/> class.
		/// </summary>
		/// <param name="aPanel">Panel to add component.</param>
		public FormDateComponentImpl (FormPanelImpl aPanel) : base (aPanel)
		{
			m_aMandatoryButton = FormComponentFactoryImpl.CreateManadatoryButton ();
			m_aDateView = new FormDateComponentView ();
			// The read-only field belongs to the date view itself, so HasReadOnlyView is false and
			// SetComponentView creates no extra label.
			SetComponentView (m_aDateView, m_aMandatoryButton);
			// The initial values are copied once here, after the view exists; the change handlers
			// below only pass on later changes.
			m_aDateView.DateField.Mandatory = this.Mandatory;
			m_aDateView.DateField.MinDate = this.MinDate;
			m_aDateView.DateField.MaxDate = this.MaxDate;
			m_aDateView.DateField.DateValue = this.Date;
			m_aDateView.DateField.DateChanged += DateField_DateChanged;

			SetUpMandatoryButton (m_aMandatoryButton);
			SetAccessibilty ();
		}

		public override bool HasReadOnlyView => false;

		protected override void Dispose (bool fDisposing)
		{
			if (m_aDateView.DateField != null) {
				m_aDateView.DateField.DateChanged -= DateField_DateChanged;
			}

			base.Dispose (fDisposing);
		}

		public override bool Validate ()
		{
			return base.Validate ();
		}
		#endregion

		#region -------- Event Handlers

		protected override void OnDateChanged (EventArgs e)
		{
			m_aDateView.DateField.DateValue = this.Date;
			base.OnDateChanged (e);
			// The read-only text is refreshed after the base call, and it is read from the
			// picker's DateString rather than formatted from Date.
			_SetReadOnlyTextField ();
		}


		protected override void OnDateElementChanged (EventArgs e)
		{
			var aDatePickerElementFlags = NSDatePickerElementFlags.YearMonthDateDay;
			// MonthYear switches to the narrower YearMonthDate flags, and every other
			// FormDateElement value keeps YearMonthDateDay.
			if (this.FormDateElement == FormDateElement.MonthYear) {
				aDatePickerElementFlags = NSDatePickerElementFlags.YearMonthDate;
			}
			m_aDateView.DateField.DateElementFlags = aDatePickerElementFlags;
			base.OnDateElementChanged (e);
		}


		protected override void OnVisibleChanged (EventArgs e)
		{
			if (this.Visible) {
				m_aDateView.DateField.Hidden = !this.EffectiveEnabled;
				m_aDateView.ReadOnlyField.Hidden = this.EffectiveEnabled;
			} else {
				m_aDateView.DateField.Hidden = true;
				m_aDateView.ReadOnlyField.Hidden = true;
			}
			_SetReadOnlyTextField ();
			// The form is laid out here, before the base handler is notified.
			this.Form.Layout ();

			base.OnVisibleChanged (e);
		}


		protected override void OnMandatoryChanged (EventArgs e)
		{
			m_aDateView.DateField.Mandatory = this.Mandatory;
			base.OnMandatoryChanged (e);
		}


		protected override void OnEnabledChanged (EventArgs e)
		{
			// Enabled drives both the picker's Enabled flag and which view is shown, using the
			// same rule as OnVisibleChanged.
			m_aDateView.DateField.Enabled = this.EffectiveEnabled;
			if (this.Visible) {
				m_aDateView.DateField.Hidden = !this.EffectiveEnabled;
				m_aDateView.ReadOnlyField.Hidden = this.EffectiveEnabled;
			} else {
				m_aDateView.DateField.Hidden = true;
				m_aDateView.ReadOnlyField.Hidden = true;
			}
			_SetReadOnlyTextField ();
			base.OnEnabledChanged (e);
		}


		protected override void OnDateRangeChanged (EventArgs e)
		{
			m_aDateView.DateField.MinDate = this.MinDate;
			m_aDateView.DateField.MaxDate = this.MaxDate;
			base.OnDateRangeChanged (e);
		}
		#endregion

		#region -------- Internals

		public override NSView GetControl ()
		{
			return m_aDateView.DateField;
		}

		protected override void SetAccessibilty ()
		{
			base.SetAccessibilty ();
		}

		public override nfloat GetComponentHeight ()
		{
			// The height comes from the picker's intrinsic size, not from the component view's
			// layout.
			return m_aDateView.DateField.IntrinsicContentSize.Height;
		}

		public override NSView GetKeyView ()
		{
			// This returns the picker itself, like the other components.
			return m_aDateView.DateField;
		}

		public override void SetNextKeyView (NSView aView)
		{
			m_aDateView.DateField.NextKeyView = aView;
		}

		#endregion

		#region -------- Controls event handlers

		private void DateField_DateChanged (object sender, EventArgs args)
		{
			this.Date = m_aDateView.DateField.DateValue;
			// The read-only text is updated straight from the picker as soon as the user changes
			// the date.
			_SetReadOnlyTextField ();
		}
		#endregion

		#region -------- Privates

		private void _SetReadOnlyTextField ()
		{
			m_aDateView.ReadOnlyField.StringValue = (m_aDateView.DateField.DateString ?? string.Empty);
		}
		#endregion

		#region --------- Locals

		private NSButton m_aMandatoryButton;
		private FormDateComponentView m_aDateView;
		#endregion

	}
}
