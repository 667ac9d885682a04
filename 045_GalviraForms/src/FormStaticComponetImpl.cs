/*
 * Shows a static piece of text with an optional icon inside a form panel, backed by a
 * FormStaticComponentImplView. Font, alignment and icon are pushed into that view from the
 * TextSize, TextWeight, TextAlignment and IconName properties, both at construction and whenever
 * the matching change hook fires. Each change then asks the form to lay out again.
 */
using System;
using AppKit;

namespace Galvira.Forms
{
	public class FormStaticComponetImpl : FormStaticComponent
	{
		private FormStaticComponentImplView m_aStaticView;

		public FormStaticComponetImpl(FormPanelImpl aPanel) : base(aPanel)
		{
			m_aStaticView = new FormStaticComponentImplView ();
			m_aStaticView.Font = FormPanelImpl.GetFontSize (TextSize, TextWeight);
			m_aStaticView.Alignment = ConvertTextAlignment (TextAlignment);
			SetComponentView (m_aStaticView, null, null, null);
		}

		#region implemented abstract members of FormComponentImpl
		public override bool HasReadOnlyView 
		{
			get { return false; }
		}

		public override bool HideEmptyLabel 
		{
			get  { return true; }
		}

		protected override void SetText(string sText)
		{
			// Null becomes empty text, and the relayout lets the form pick up the new height.
			m_aStaticView.Text = sText ?? string.Empty;
			Form.Layout();
		}

		protected override string GetText()
		{
			return m_aStaticView.Text;
		}

		public override nfloat GetComponentHeight()
		{
			// Stretches the component view to the full form width at the text's height and lays it
			// out before the height is read again.
			FormComponentView.SetFrameSize(new CoreGraphics.CGSize(Form.FormView.Frame.Width, m_aStaticView.GetHeight()));
			FormComponentView.Layout();
			return m_aStaticView.GetHeight();
		}

		public override NSView GetControl()
		{
			return m_aStaticView;
		}
		protected override void SetAccessibilty()
		{
		}

		protected sealed override void OnIconNameChanged(EventArgs e)
		{
			NSImage aIcon = null;
			// A null or empty icon name clears any icon that is shown.
			if (!string.IsNullOrEmpty (IconName)) 
			{
				aIcon = Form.GetImage (IconName);
			}
			m_aStaticView.Image = aIcon;
			Form.Layout();
		}


		protected override void OnTextSizeChanged (EventArgs e)
		{
			m_aStaticView.Font = FormPanelImpl.GetFontSize (TextSize, TextWeight);
			Form.Layout ();
			base.OnTextSizeChanged (e);
		}

		protected override void OnTextWeightChanged (EventArgs e)
		{
			m_aStaticView.Font = FormPanelImpl.GetFontSize (TextSize, TextWeight);
			Form.Layout ();
			base.OnTextWeightChanged (e);
		}

		protected override void OnTextAlignmentChanged (EventArgs e)
		{
			m_aStaticView.Alignment = ConvertTextAlignment (TextAlignment);
			Form.Layout ();
			base.OnTextAlignmentChanged (e);
		}

		NSTextAlignment ConvertTextAlignment(FormTextAlignment nFormTextAlignment)
		{
			switch(nFormTextAlignment)
			{
			case FormTextAlignment.Center:
				return NSTextAlignment.Center;
			case FormTextAlignment.Left:
				return NSTextAlignment.Left;
			case FormTextAlignment.Right:
				return NSTextAlignment.Right;
			// Any alignment other than the three mapped ones throws.
			default:
				throw new Exception ();
			}
		}
		#endregion
	}
}
