/*
 * Shows a 16-point-high divider view as a form component that has no control, no editable text and
 * no read-only view, and it is excluded from accessibility.
 */
using System;
using AppKit;

namespace Galvira.Forms
{
	public class FormDividerComponentImpl : FormComponentImpl
	{
		private NSView m_aDivider;
		public FormDividerComponentImpl (FormPanelImpl aPanel) : base (aPanel)
		{
			m_aDivider = new Divider (new CoreGraphics.CGRect (0, 0, 0, 16));
			SetComponentView (m_aDivider);
		}

		/// <summary>
		/// The text is fixed, and any assignment is ignored.
		/// </summary>
		public override string Text {
			get {
				return "Divider";
			}
			set {
				
			}
		}


		#region -------- API

		public override bool HasReadOnlyView => false;

		public override NSView GetControl ()
		{
			return null;
		}

		protected override void SetAccessibilty ()
		{
			m_aDivider.AccessibilityElement = false;
		}

		public override nfloat GetComponentHeight ()
		{
			return m_aDivider.Frame.Height;
		}

		public override nfloat MinHeight {
			get {
				return m_aDivider.Frame.Height;
			}
		}

		#endregion
	}
}
