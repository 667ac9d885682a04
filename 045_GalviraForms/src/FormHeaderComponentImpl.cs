/*
 * Renders a section header as a single non-selectable, themed title label that serves as both
 * label and control. It uses SetVMargin(10, 0), and its height is its text height plus 10.
 */
using System;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms.Elements;

namespace Galvira.Forms
{
	internal class FormHeaderComponentImpl : FormComponentImpl
	{
		private TextField m_aHeader;

		#region -------- API

		public FormHeaderComponentImpl (string sLabel, FormPanelImpl aPanel) : base (aPanel)
		{
			m_aHeader = FormComponentFactoryImpl.CreateLabel (sLabel, false);
			m_aHeader.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
			m_aHeader.Alignment = NSTextAlignment.Left;
			m_aHeader.Font = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.ShinyTitle1LightFont);
			m_aHeader.Selectable = false;
			m_aHeader.PaddingLeft = 0;
			this.SetComponentView (m_aHeader);
			FormComponentView.SetVMargin (10, 0);
			SetAccessibilty ();
		}

		/// <summary>
		/// Reads and writes the header label directly, and a null value becomes an empty string.
		/// </summary>
		public override string Text {
			get {
				return m_aHeader.StringValue;
			}
			set {
				m_aHeader.StringValue = (value ?? String.Empty);
			}
		}

		/// <summary>
		/// Because GetLabel returns the header itself, OnLabelChanged acts on this same field: a
		/// Label change overwrites its text without a colon, and a null Label hides it.
		/// </summary>
		public override bool CanLabelAddColon => false;

		public override bool HasReadOnlyView => false;

		public override NSTextField GetLabel ()
		{
			return m_aHeader;
		}

		public override NSView GetControl ()
		{
			return m_aHeader;
		}


		protected override void SetAccessibilty ()
		{
			//---------- Don't set a11y for section headers (should be automatic)
		}


		public override nfloat GetComponentHeight ()
		{
			// Example: a 20-point intrinsic text height gives 30.
			return m_aHeader.IntrinsicContentSize.Height + 10;
		}

		#endregion
	}
}
