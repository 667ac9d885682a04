/*
 * Draws one notification row from a ModelNotification: a rounded, severity-coloured content view
 * inside an inset background view, holding an optional dismiss button, icon, amount label and
 * title, plus a description and a chevron button. Layout measures the text, sets the view's own
 * height, then places every subview from the top edge, using AppKit's bottom-up y axis.
 * GetCellHeight builds a temporary cell and runs Layout only to read the resulting height. The
 * buttons change only the model (IsCollapsed, Dismiss). A click anywhere else runs the model's
 * action through the main window controller.
 */
using System;

using AppKit;
using Galvira.FinModel;
using Galvira.Forms;
using CoreGraphics;
using Foundation;
using Galvira.Mac;
using Galvira.BankingForms;
using Galvira.AppBase;

namespace Galvira.MacBackingShared
{
	public sealed class ModelNotificationCell : NSView
	{
		private ModelNotification m_aInfoModel = null;
		private NSButton m_aDismissButton = null;

		private const float VINNERMARGIN = 8.0f;
		private const float PADDING = 8.0f;
		/// <summary>
		/// ICON is the distance from the content's top edge to the centre line of the first row;
		/// the chevron, icon, amount and title are each centred on it.
		/// </summary>
		private const float ICON = 24.0f;
		private const float DISMISSBUTTON = 28.0f;
		private const float MINHEIGHT = 48.0f;

		private int m_nBorderWidth = 0;
		private int m_nRadius = 0;

		private NSView m_aContentView = null;
		private NSView m_aBackgroundView = null;

		private NSImageView m_aImageView = null;
		private NSTextField m_aAmountView = null;
		private NSTextField m_aTitle = null;
		private NSTextField m_aDescription = null;
		private NSButton m_aExpandCollapseButton = null;

		/// <summary>
		/// MarginTop and MarginBottom lie outside the background view; GetCellHeight sets the
		/// bottom margin to 0 for every cell except the last.
		/// </summary>
		public float MarginTop { get; set; } = VINNERMARGIN;

		public float MarginBottom { get; set; } = VINNERMARGIN;

		/// <summary>
		/// Horizontal inset of the background view on each side: 0 for Information severity (edge
		/// to edge), 12 otherwise.
		/// </summary>
		private float m_nHMARGIN = 16.0f;

		public float m_nLeftHInnerMargin = 12f;
		public float m_nRightHInnerMargin = 12f;

		private NSColor m_aBackgroundColor = NSColor.Clear;
		private NSColor m_aBorderColor = NSColor.Clear;
		private NSColor m_aIconTintColor = NSColor.Clear;
		private NSColor m_aTextColor = NSColor.Clear;

		private const int EXPANDBUTTON = 32;
		private const int EXPANDBLEED = 6;

		public ModelNotificationCell(ModelNotification aInfoModel, CGRect aFrame)
			: base(aFrame)
		{
			m_aInfoModel = aInfoModel;

			bool fDimmiss = aInfoModel.Dismissable;

			var converter = new ModelNotificationSeverityConvertor<NSColor>(
				aInfoModel.Severity, (AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton
			);

			if (m_aInfoModel.Severity == ModelNotificationSeverity.Information)
			{
				m_nLeftHInnerMargin = 8;
				m_nHMARGIN = 0;
			}
			else
			{
				m_nHMARGIN = 12;
				m_nLeftHInnerMargin = 8;
			}

			m_aBackgroundColor = converter.BackgroundColor ?? NSColor.Clear;
			m_aBorderColor = NSColor.Clear;
			// The border colour is clear, so the 2-point border draws nothing visible; only the
			// corner radius shows.
			m_nBorderWidth = 2;
			m_nRadius = 4;

			m_aIconTintColor = converter.IconColor;
			m_aTextColor = converter.TextColor;

			m_aBackgroundView = new NSView();
			m_aBackgroundView.WantsLayer = true;
			AddSubview(m_aBackgroundView);

			m_aContentView = new NSView();
			m_aContentView.WantsLayer = true;
			m_aContentView.Layer.BackgroundColor = m_aBackgroundColor.CGColor;
			m_aContentView.Layer.BorderColor = m_aBorderColor.CGColor;
			m_aContentView.Layer.BorderWidth = m_nBorderWidth;
			m_aContentView.Layer.CornerRadius = m_nRadius;

			m_aBackgroundView.AddSubview(m_aContentView);

#region Dismiss Button
			if (fDimmiss)
			{
				NSImage imgDismiss =
					FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "FormCancel", m_aIconTintColor);

				m_aDismissButton = new NSButton(new CGRect(0, 0, EXPANDBUTTON, EXPANDBUTTON));
				m_aDismissButton.SetButtonType(NSButtonType.MomentaryChange);
				m_aDismissButton.BezelStyle = NSBezelStyle.RoundRect;
				m_aDismissButton.Bordered = false;
				// The button frame is 32×32 while its image is scaled to 18×18, which leaves a
				// larger click area around the glyph.
				m_aDismissButton.Image = Galvira.Mac.Image.Resize(imgDismiss, new CGSize(18, 18f));
				m_aContentView.AddSubview(m_aDismissButton);
			}
#endregion

			NSImage aIconImage = null;
			string sIconName = m_aInfoModel.IconName;
			if (!string.IsNullOrEmpty(sIconName))
			{
				aIconImage = FormIconsSourceCollection.Singleton.GetImage(sIconName, m_aIconTintColor);
			}

			if (aIconImage != null)
			{
				// The image view takes the icon's natural size, and Layout uses that height to
				// centre it on the ICON line.
				m_aImageView = new NSImageView(new CGRect(CGPoint.Empty, aIconImage.Size));
				m_aImageView.Image = aIconImage;
				m_aContentView.AddSubview(m_aImageView);
			}

			if (!string.IsNullOrEmpty(m_aInfoModel.AmountText))
			{
				m_aAmountView = ElementFactory.CreateLabel(aInfoModel.Subject, true);
				m_aAmountView.Selectable = false;
				m_aAmountView.Bordered = false;
				m_aAmountView.AcceptsTouchEvents = false;
				// Plus and minus theme colours apply only to Information severity with a nonzero
				// DecValue; in every other case the severity text colour is used.
				if (m_aInfoModel.DecValue != decimal.Zero && m_aInfoModel.Severity == ModelNotificationSeverity.Information)
				{
					m_aAmountView.TextColor = m_aInfoModel.DecValue >= 0 ?
						((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorTextPlusAmount :
						((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorTextMinusAmount;

				}
				else
				{
					m_aAmountView.TextColor = m_aTextColor;
				}
				m_aAmountView.Alignment = NSTextAlignment.Right;
				m_aAmountView.AutoresizingMask = NSViewResizingMask.NotSizable;
				// This replaces the Subject text the label was created with, so the label shows
				// AmountText.
				m_aAmountView.StringValue = aInfoModel.AmountText ?? string.Empty;
				m_aAmountView.Font = TITLEFONT;

				m_aContentView.AddSubview(m_aAmountView);
			}

			if (!string.IsNullOrEmpty(m_aInfoModel.Subject))
			{
				m_aTitle = ElementFactory.CreateMultiLineLabel(aInfoModel.Subject);
				m_aTitle.Selectable = false;
				m_aTitle.Bordered = false;
				m_aTitle.AcceptsTouchEvents = false;
				m_aTitle.BackgroundColor = NSColor.Clear;
				m_aTitle.TextColor = m_aTextColor;
				m_aTitle.Alignment = NSTextAlignment.Left;
				m_aTitle.Font = TITLEFONT;

				m_aContentView.AddSubview(m_aTitle);
			}

			// The description is always created, even when empty, so Layout can rely on it; it is
			// hidden while the model is collapsed.
			m_aDescription = ElementFactory.CreateMultiLineLabel(aInfoModel.BodyText ?? string.Empty);
			m_aDescription.Hidden = aInfoModel.IsCollapsed;
			m_aDescription.Selectable = false;
			m_aDescription.BackgroundColor = NSColor.Clear;
			m_aDescription.Bordered = false;
			m_aDescription.TextColor = m_aTextColor;
			m_aDescription.Alignment = NSTextAlignment.Left;
			m_aDescription.StringValue = aInfoModel.BodyText ?? string.Empty;
			m_aDescription.Font = DESCFONT;
			m_aContentView.AddSubview(m_aDescription);

		  m_aExpandCollapseButton = new NSButton(new CGRect(0, 0, EXPANDBUTTON, EXPANDBUTTON));
			m_aExpandCollapseButton.SetButtonType(NSButtonType.MomentaryChange);
			m_aExpandCollapseButton.BezelStyle = NSBezelStyle.RoundRect;
			m_aExpandCollapseButton.Bordered = false;
			m_aExpandCollapseButton.AutoresizingMask = NSViewResizingMask.HeightSizable;
			m_aExpandCollapseButton.Title = string.Empty;

			m_aContentView.AddSubview(m_aExpandCollapseButton);

			// The chevron's visibility must be set before the first Layout, which reads Hidden to
			// reserve space for it.
			_SetExpandButton();
			_CreateTrackingArea();

			if (m_aDismissButton != null)
			{
				m_aDismissButton.Activated += DismissButton_Activated;
			}

			// The handler only flips the model flag; Layout reads it again to refresh the chevron
			// and the description's visibility.
			m_aExpandCollapseButton.Activated += (sender, e) =>
			{
				m_aInfoModel.IsCollapsed = !aInfoModel.IsCollapsed;
			};
		}

		public override void Layout()
		{
			_SetExpandButton();
			m_aDescription.Hidden = m_aInfoModel.IsCollapsed;

			// Width left for text, for example 400 − 2·12 − 12 − 8 = 356 for a non-Information
			// cell.
			nfloat vFrameWidth = Frame.Width -
				2 * m_nHMARGIN - m_nRightHInnerMargin - m_nLeftHInnerMargin;
			nfloat vTextX = m_nLeftHInnerMargin;

			if (!m_aExpandCollapseButton.Hidden)
			{
				// −6 + 32 − 6 + 4 = 24 points are reserved for the chevron: the 32-point button
				// starts 6 points left of the inner margin, bleeds 6 points, and keeps a 4-point
				// gap.
				vFrameWidth -= -EXPANDBLEED + EXPANDBUTTON - EXPANDBLEED + 4;
				vTextX += -EXPANDBLEED + EXPANDBUTTON - EXPANDBLEED + 4;
			}

			float fMiddleMargin = 32.0f;
			nfloat vX = 0;
			// vX keeps the icon's x position before the text is shifted right by the 32-point icon
			// slot.
			if (!string.IsNullOrEmpty(m_aInfoModel.IconName) && m_aImageView != null)
			{
				vX = vTextX;
				vFrameWidth -= fMiddleMargin;
				vTextX += fMiddleMargin;
			}

			// Only the title is narrowed by the amount label's width; the description still uses
			// the full vFrameWidth.
			nfloat xText	= vFrameWidth;

			if (m_aAmountView != null)
			{
				CGSize aAmountSize = m_aAmountView.SizeThatFits(new CGSize(m_aContentView.Frame.Width, m_aContentView.Frame.Height));
				m_aAmountView.SetFrameSize(new CGSize(aAmountSize.Width, aAmountSize.Height));
				xText -= m_aAmountView.Frame.Width;
			}

			// The text block is at least 32 points tall, even with no title.
			nfloat vTextHight = 32;
			nfloat fTitleHeight = 0;
			if (m_aTitle != null)
			{
				// One-line height and wrapped height: with a 17-point line wrapped to 34, hextra =
				// 16 − 8.5 + 34 = 41.5, so the block grows; with one line, 24.5 < 32, so it stays
				// 32.
				CGSize aMaxTitleSize = m_aTitle.SizeThatFits(new CGSize(9999999, 9999999));
				fTitleHeight = aMaxTitleSize.Height;
				CGSize aTitleSize = m_aTitle.SizeThatFits(new CGSize(xText, 9999999));

				nfloat hextra = vTextHight / 2 - fTitleHeight / 2 + aTitleSize.Height;

				vTextHight = (nfloat)System.Math.Max((double)vTextHight, (double)hextra);
				m_aTitle.SetFrameSize(new CGSize(xText, aTitleSize.Height));
			}

			if (m_aDescription != null && !m_aInfoModel.IsCollapsed)
			{
				CGSize aDescriptionSize = m_aDescription.SizeThatFits(new CGSize(vFrameWidth, 9999999));
				m_aDescription.SetFrameSize(new CGSize(vFrameWidth, aDescriptionSize.Height));
				vTextHight += PADDING + m_aDescription.Frame.Height;
			}

			// Total height = text block + 2·8 inner padding + outer margins, for example 32 + 16 +
			// 8 + 8 = 64 for a collapsed one-line cell.
			Frame = new CGRect(Frame.X, Frame.Y, Frame.Width, vTextHight + 2 * VINNERMARGIN + MarginTop + MarginBottom);
			base.Layout();

			m_aBackgroundView.Frame = new CGRect(m_nHMARGIN, MarginBottom, Frame.Width - 2 * m_nHMARGIN, Frame.Height - MarginTop - MarginBottom);
			m_aContentView.Frame = new CGRect(0, 0, m_aBackgroundView.Frame.Width, m_aBackgroundView.Frame.Height);

			nfloat fMarginToButton = (nfloat)7.0f;
			if (m_aDismissButton != null)
			{
				// x = W − 32 + 7 − 3 = W − 28 and y = H − 28, so the 32-point button overhangs the
				// top-right corner by 4 points.
				m_aDismissButton.SetFrameOrigin(new CGPoint(
					m_aContentView.Frame.Width - m_aDismissButton.Frame.Width + fMarginToButton - 3,
					m_aContentView.Frame.Height - m_aDismissButton.Frame.Height + fMarginToButton - 3
				));
			}

			if (!m_aExpandCollapseButton.Hidden)
			{
				// x = 8 − 6 = 2; y = H − (24 − 16) − 32 = H − 40, which puts its centre at H − 24,
				// the same line as the icon.
				m_aExpandCollapseButton.Frame = new CGRect(
					m_nLeftHInnerMargin - EXPANDBLEED,
					m_aContentView.Frame.Height - (ICON - EXPANDBUTTON / 2) - EXPANDBUTTON,
					EXPANDBUTTON, EXPANDBUTTON);
			}

			if (!string.IsNullOrEmpty(m_aInfoModel.IconName) && m_aImageView != null)
			{
				m_aImageView.Frame = new CGRect(
					vX,
					m_aContentView.Frame.Height - (ICON - m_aImageView.Frame.Height / 2) - m_aImageView.Frame.Height,
					m_aImageView.Frame.Width, m_aImageView.Frame.Height);
			}

			if (m_aAmountView != null)
			{
				// The amount is right-aligned against the right inner margin and centred
				// vertically on the ICON line.
				nfloat fAmountViewYLeft = m_aContentView.Frame.Height - (ICON - m_aAmountView.Frame.Height / 2) - m_aAmountView.Frame.Height;
				nfloat fAmountViewYRight = m_aContentView.Frame.Width - m_aAmountView.Frame.Width - m_nRightHInnerMargin;
				m_aAmountView.SetFrameOrigin(new CGPoint(fAmountViewYRight, fAmountViewYLeft));
			}

			if (m_aTitle != null)
			{
				// The title's first line is centred on the ICON line; any further wrapped lines
				// extend below it.
				nfloat fTitleY = m_aContentView.Frame.Height - (ICON - fTitleHeight / 2) - m_aTitle.Frame.Height;
				m_aTitle.SetFrameOrigin(new CGPoint(vTextX, fTitleY));
			}

			if (m_aDescription != null && !m_aInfoModel.IsCollapsed)
			{
				if (m_aTitle != null)
				{
					m_aDescription.SetFrameOrigin(
						new CGPoint(vTextX, m_aTitle.Frame.Y - PADDING - m_aDescription.Frame.Height));
				}
				else
				{
					// With no title, fTitleHeight is 0, so the description's top edge sits 24
					// points below the content's top.
					nfloat fDescriptionY = m_aContentView.Frame.Height - (ICON - fTitleHeight / 2) - m_aDescription.Frame.Height;
					m_aDescription.SetFrameOrigin(new CGPoint(vTextX, fDescriptionY));
				}
			}

			m_aContentView.UpdateLayer();
		}

		/// <summary>
		/// The two buttons keep their own hits; any other hit inside is redirected to this cell, so
		/// labels and images never take the click and MouseDown runs here.
		/// </summary>
		public override NSView HitTest(CGPoint aPoint)
		{
			NSView aHit = base.HitTest(aPoint);
			if (m_aDismissButton != null && aHit == m_aDismissButton)
			{
				return m_aDismissButton;
			}
			if (m_aExpandCollapseButton != null && aHit == m_aExpandCollapseButton)
			{
				return m_aExpandCollapseButton;
			}
			return aHit != null ? this : null;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			OnActivated();
		}

		public override bool AcceptsFirstResponder()
		{
			return true;
		}

		/// <summary>
		/// Notifications whose Action is None ignore clicks.
		/// </summary>
		private void OnActivated()
		{
			if (m_aInfoModel.Action != ModelNotificationAction.None)
			{
				BankingMainWindowController.Shared.DoModelNotificationAction(m_aInfoModel);
			}
		}

		private void _CreateTrackingArea()
		{
			NSTrackingAreaOptions aOptions = NSTrackingAreaOptions.AssumeInside |
				NSTrackingAreaOptions.ActiveInActiveApp |
				NSTrackingAreaOptions.InVisibleRect |
				NSTrackingAreaOptions.MouseEnteredAndExited;
			NSTrackingArea aTrackingArea = new NSTrackingArea(Bounds, aOptions, this, null);
			AddTrackingArea(aTrackingArea);
		}

		/// <summary>
		/// Big Sur or later measures 12 points narrower; the initial height of 99 has no effect
		/// because Layout replaces the frame height.
		/// </summary>
		public static nfloat GetCellHeight(nfloat fWidth, ModelNotification aInfoModel, bool fIsLastNotification)
		{
			nfloat fNewWidth = Galvira.Mac.MacVersion.IsBigSurOrHigher() ? (nfloat)(fWidth - 12) : fWidth;
			ModelNotificationCell temp = new ModelNotificationCell(aInfoModel, new CGRect(0, 0, fNewWidth, 99));

			if (!fIsLastNotification)
			{
				temp.MarginBottom = 0;
			}

			temp.Layout();
			return temp.Frame.Height;
		}

		/// <summary>
		/// Non-collapsible notifications get a hidden, disabled chevron; the image shows up when
		/// expanded and right when collapsed.
		/// </summary>
		private void _SetExpandButton()
		{
			bool isExpanded = !m_aInfoModel.IsCollapsed;
			m_aExpandCollapseButton.Enabled = m_aInfoModel.IsCollapsible;
			m_aExpandCollapseButton.Hidden = !m_aInfoModel.IsCollapsible;
			m_aExpandCollapseButton.Image = isExpanded
				? FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronUp", m_aIconTintColor)
				: FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronRight", m_aIconTintColor);
			m_aExpandCollapseButton.ToolTip = isExpanded ? Txt.Format("ModelNotificationCell_Expand") : Txt.Format("ModelNotificationCell_Collapse");
		}

		private void DismissButton_Activated(object obj, EventArgs args)
		{
			m_aInfoModel.Dismiss();
		}

		/// <summary>
		/// Static field initializers run before the first constructor, so the constructor can
		/// already use these fonts, and every cell shares them.
		/// </summary>
		private static NSFont TITLEFONT = NSFont.BoldSystemFontOfSize(14);
		private static NSFont DESCFONT = NSFont.SystemFontOfSize(12);
	}
}
