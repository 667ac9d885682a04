/*
 * Displays a block of read-only, selectable text in a form through an NSTextView that grows
 * vertically with its content. It has no label or control view of its own, and a label change
 * replaces the text that is shown. Each text change triggers a form layout, during which
 * GetComponentHeight fixes the view's width and lets it size its height to fit.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.Mac;
using Foundation;
using Color = Galvira.Mac.Color;
using Galvira.AppBase;

namespace Galvira.Forms
{
	internal class FormTextImpl : FormComponentImpl
	{
		NSTextView m_aTextView = null;

		public FormTextImpl(string sText, NSTextAlignment aAlignment, FormPanelImpl aPanel) : base(aPanel)
		{
			m_aTextView = new NSTextView() 
			{ 
				Font = AppThemeImpl.Singleton.GetFont(AppThemeFonts.ReadText), 
				TextColor = AppThemeImpl.Singleton.ShinyColorTextSecondary,
				Selectable = false,
				BackgroundColor = NSColor.Clear
			};
			m_aTextView.Value = sText ?? string.Empty;
			m_aTextView.Alignment = aAlignment;
			m_aTextView.Editable = false;
			m_aTextView.Selectable = true; // After decades, Mac still kann't seem to handle mixed selectable elements on a single drawing context.
			m_aTextView.VerticallyResizable = true;
			// The negative horizontal inset moves the text two points to the left.
			m_aTextView.TextContainerInset = new CGSize (-2, 0);

			SetComponentView (m_aTextView, null, null, null);

			SetAccessibilty ();
		}

		public override bool HasReadOnlyView
		{
			get { return false; }
		}

		public override void ApplyStyle(string sStyleTag)
		{
			base.ApplyStyle (sStyleTag);
			
			// Style colors are applied only when the style gives a non-empty hex value; otherwise
			// the theme colors set in the constructor stay.
			var aStyle = Form.FindStyleByTag (StyleTag);
			if (!string.IsNullOrEmpty (aStyle.MainComponentBackgroundRGB))
			{
				m_aTextView.BackgroundColor = Color.FromHex (aStyle.MainComponentBackgroundRGB);
			}

			if (!string.IsNullOrEmpty (aStyle.MainComponentForegroundRGB))
			{
				m_aTextView.TextColor = Color.FromHex (aStyle.MainComponentForegroundRGB);
			}
		}

		public string GetTrimmedText()
		{
			return m_aTextView.Value.Trim();
		}

		public override string Text
		{
			get { return m_aTextView.Value; }

			set 
			{ 
				m_aTextView.Value = value ?? string.Empty;
				Form.Layout ();
			}
		}

		#region implemented abstract members of FormComponentImpl

		public override NSTextField GetLabel ()
		{
			return null;
		}

		public override NSView GetControl ()
		{
			return null;
		}

		protected override void SetAccessibilty ()
		{
		}

		#endregion

		public override nfloat GetComponentHeight()
		{
			// A missing or hidden view takes no vertical space.
			if (FormComponentView == null || FormComponentView.Hidden )
			{
				return 0;
			}

			// The width is set first, so that SizeToFit, with vertical resizing on, wraps the text
			// to the control width and changes only the height.
			var fWidth = FormComponentView.GetControlWidth (Form.FormView.Frame.Width);
			m_aTextView.SetFrameSize (new CGSize (fWidth, m_aTextView.Frame.Height));

			m_aTextView.SizeToFit ();
			return m_aTextView.Frame.Height;
		}

		public override nfloat MinHeight
		{
			get { return 0f; }
		}

		protected override void OnLabelChanged (EventArgs e)
		{
			m_aTextView.Value = Label ?? string.Empty;
			Form.Layout ();
			base.OnLabelChanged (e);
		}

		protected override void OnEnabledChanged (EventArgs e)
		{
			// Enabling the component never makes the text editable.
			m_aTextView.Editable = false;
			base.OnEnabledChanged (e);
		}
	}
}
