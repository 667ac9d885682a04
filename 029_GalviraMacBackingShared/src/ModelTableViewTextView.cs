/*
 * A reusable table cell view that wraps one borderless, non-editable, non-selectable text field
 * with a clear background and exposes its text, tooltip, colour, alignment and font weight. The
 * text field is inset vertically by the padding and resizes with the cell. Reset returns the cell
 * to empty, left-aligned, regular-weight primary-coloured text, and SetStyle calls Reset before
 * applying column flags, so SetStyle must come before setting the value or colour, or those would
 * be cleared.
 */
using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Galvira.MacBackingShared
{
	public class ModelTableViewTextView : NSView
	{
		public ModelTableViewTextView(nfloat fWidth, nfloat fHeight, nfloat nPadding)
			: base(new CGRect(0, 0, fWidth, fHeight))
		{
			// The field loses the padding at both top and bottom, so height 20 with padding 2
			// gives a field 16 tall placed at y 2.
			m_aTextView = CreateTextField(fWidth, fHeight - 2 * nPadding);
			m_aTextView.SetFrameOrigin(new CGPoint(0, nPadding));
			m_aTextView.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;
			AddSubview(m_aTextView);
		}

		public void SetStyle(TableColumnDisplayStyle aStyle)
		{
			// Clear state
			Reset();

			// Set style
			if ((aStyle & TableColumnDisplayStyle.AlignRight) != 0)
			{
				Alignment = NSTextAlignment.Right;
			}
			// Centre is checked after right alignment, so a style with both flags ends up centred.
			if ((aStyle & TableColumnDisplayStyle.AlignCenter) != 0)
			{
				Alignment = NSTextAlignment.Center;
			}
			if ((aStyle & TableColumnDisplayStyle.BoldText) != 0)
			{
				SetBold();
			}
		}

		public void Reset()
		{
			// Both the attributed and the plain value are cleared so no text from an earlier row
			// survives reuse.
			m_aTextView.AttributedStringValue = new NSAttributedString(String.Empty);
			m_aTextView.StringValue = String.Empty;
			m_aTextView.ToolTip = String.Empty;
			m_aTextView.Alignment = NSTextAlignment.Left;
			SetUnBold();
			SetBlack();
		}

		/// <summary>
		/// Set string Value
		/// </summary>
		public string Value
		{
			get { return m_aTextView.StringValue; }
			// Null is stored as an empty string, so the getter never returns null from here.
			set { m_aTextView.StringValue = value ?? string.Empty; }
		}

		/// <summary>
		/// Set tool tip
		/// </summary>
		public string ToolTip
		{
			get { return m_aTextView.ToolTip; }
			set { m_aTextView.ToolTip = value ?? string.Empty; }
		}

		/// <summary>
		/// Set attribute string value
		/// </summary>
		public NSAttributedString AttributedStringValue
		{
			get { return m_aTextView.AttributedStringValue; }
			set { m_aTextView.AttributedStringValue = value; }
		}

		public NSColor TextColor
		{
			get { return m_aTextView.TextColor; }
			set { m_aTextView.TextColor = value; }
		}

		public NSTextAlignment Alignment
		{
			get { return m_aTextView.Alignment; }
			set { m_aTextView.Alignment = value; }
		}
		public void SetGhost()
		{
			// The ghost colour is derived from the current colour, so it must be applied after the
			// text colour is chosen.
			m_aTextView.TextColor = m_aTextView.TextColor.ThemeDisabled();
		}

		public void SetBlack()
		{
			m_aTextView.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;
		}

		public void SetBold()
		{
			// Bold and regular both use the system font at the theme's model table point size, so
			// only the weight changes.
			nfloat size = AppTheme.Singleton.GetFont(AppThemeFonts.ModelTable).PointSize;
			m_aTextView.Font = NSFont.BoldSystemFontOfSize(size);
		}

		public void SetUnBold()
		{
			nfloat size = AppTheme.Singleton.GetFont(AppThemeFonts.ModelTable).PointSize;
			m_aTextView.Font = NSFont.SystemFontOfSize(size);
		}

		private static NSTextField CreateTextField(nfloat fWidth, nfloat nHeight)
		{
			return new NSTextField(new CGRect(0, 0, fWidth, nHeight))
			{
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
				Selectable = false,
				Editable = false,
				Bordered = false,
				StringValue = String.Empty,
				BackgroundColor = NSColor.Clear
			};
		}

		private NSTextField m_aTextView;
	}
}
