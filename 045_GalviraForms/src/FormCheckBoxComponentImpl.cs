/*
 * Wraps an AppKit switch-style NSButton as a form check box and keeps the button's state in step
 * with the component's nullable CheckedState in both directions. User clicks flow through
 * CheckBox_Activated into CheckedState, and changes to the value flow back through
 * OnCheckedChanged. The two _ConvertState overloads map On, Off and Mixed to true, false and null.
 * Three-state mode, icon tint and header boldness are applied to the FormCheckBoxCell installed in
 * the constructor.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.Mac;

namespace Galvira.Forms
{
	/// <summary>
	/// Form CheckBox Component Implementation.
	/// </summary>
	internal class FormCheckBoxComponentImpl : FormCheckBoxComponent
	{
		#region -------- API

		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.Forms.FormCheckBoxComponentImpl"/> class.
		/// </summary>
		/// <param name="sCheckBoxLabel">S check box label.</param>
		/// <param name="aPanel">A panel.</param>
		public FormCheckBoxComponentImpl (string sCheckBoxLabel, FormPanelImpl aPanel) : base (aPanel)
		{
			m_aCheckBox = FormComponentFactoryImpl.CreateCheckBoxButton (sCheckBoxLabel);
			// The custom cell is installed before the font and title are set, so those settings
			// land on this cell. OnIconNameChanged and OnHeaderStyleChanged only act when Cell is
			// still a FormCheckBoxCell.
			m_aCheckBox.Cell = new FormCheckBoxCell ();
			m_aCheckBox.Font = AppThemeImplBase<NSColor>.Singleton.GetFont (AppThemeFonts.ShinyBaseline1Strong1Font);
			m_aCheckBox.Title = sCheckBoxLabel;
			m_aCheckBox.SetButtonType (NSButtonType.Switch);
			// Mixed state starts disabled, and OnThreeStateChanged is the only place in this class
			// that turns it on.
			m_aCheckBox.AllowsMixedState = false;
			m_aCheckBox.Activated += CheckBox_Activated;
			// HasReadOnlyView returns false here, so SetComponentView builds no read-only label
			// for the check box.
			this.SetComponentView (m_aCheckBox);
			SetAccessibilty ();
		}

		protected override void Dispose (bool fDisposing)
		{
			if (m_aCheckBox != null) {
				m_aCheckBox.Activated -= CheckBox_Activated;
			}
			base.Dispose (fDisposing);
		}

		public override bool HasReadOnlyView {
			get {
				return false;
			}
		}

		public override NSView GetControl ()
		{
			return m_aCheckBox;
		}


		protected override void SetAccessibilty ()
		{
			base.SetAccessibilty ();
		}


		#endregion

		#region -------- Internal API

		public override NSView GetKeyView ()
		{
			return m_aCheckBox;
		}

		public override void SetNextKeyView (NSView aView)
		{
			m_aCheckBox.NextKeyView = aView;
		}
		#endregion

		#region -------- Event handlers

		protected override void OnCheckedChanged (EventArgs e)
		{
			// Pushes the value into the button, so a null CheckedState appears as Mixed.
			m_aCheckBox.State = _ConvertState (this.CheckedState);
			base.OnCheckedChanged (e);
		}


		protected override void OnEnabledChanged (EventArgs e)
		{
			m_aCheckBox.Enabled = this.EffectiveEnabled;
			base.OnEnabledChanged (e);
		}
		#endregion

		#region -------- Control event handlers

		private void CheckBox_Activated (object obj, EventArgs args)
		{
			this.CheckedState = _ConvertState (m_aCheckBox.State);
		}

		#endregion

		#region -------- Property changes

		protected override void OnThreeStateChanged (EventArgs e)
		{
			base.OnThreeStateChanged (e);
			m_aCheckBox.AllowsMixedState = this.ThreeState;
			// Re-applies the current state after AllowsMixedState changes, so a null CheckedState
			// shows as Mixed once three-state mode is on.
			m_aCheckBox.State = _ConvertState (this.CheckedState);
		}


		protected override void OnIconNameChanged (EventArgs e)
		{
			var aImage = Form.GetImage (this.IconName);
			aImage = Image.TintImage (aImage, AppThemeImplBase<AppKit.NSColor>.Singleton.ShinyColorTextSecondary);

			var aCheckBoxCell = m_aCheckBox.Cell as FormCheckBoxCell;
			if (aCheckBoxCell != null) {
				aCheckBoxCell.CheckBoxImage = aImage;
			}

			base.OnIconNameChanged (e);
		}


		protected override void OnHeaderStyleChanged (EventArgs e)
		{
			base.OnHeaderStyleChanged (e);

			var aChechboxCell = m_aCheckBox.Cell as FormCheckBoxCell;
			if (aChechboxCell != null) {
				// Keeps the cell's current point size and only switches between the bold and
				// regular system font, which replaces the themed font set in the constructor.
				aChechboxCell.Font = (this.HeaderStyle)
					? NSFont.BoldSystemFontOfSize(aChechboxCell.Font.PointSize) 
				 	: NSFont.SystemFontOfSize (aChechboxCell.Font.PointSize);
			}
		}


		#endregion

		#region -------- Private utility

		private bool? _ConvertState (NSCellStateValue nState)
		{
			switch (nState) {
				case NSCellStateValue.On:
					return true;
				case NSCellStateValue.Mixed:
					return null;
				case NSCellStateValue.Off:
					return false;
			}
			// Any state outside the three cases maps to null, the same result as Mixed.
			return null;
		}

		private NSCellStateValue _ConvertState (bool? nState)
		{
			if (nState == null) {
				return NSCellStateValue.Mixed;
			}

			if ((nState == null) || (nState == false)) {
				return NSCellStateValue.Off;
			}

			return NSCellStateValue.On;
		}



		#endregion

		#region -------- Attributes

		public static readonly nfloat Height = 24f;

		#endregion

		#region -------- Locals

		private NSButton m_aCheckBox;

		#endregion
	}
}
