using System;
using AppKit;

using CoreGraphics;
using Foundation;
using System.Collections.Generic;
using System.Drawing;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Mac;


namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Table cell control for categories
	/// </summary>
	public class CategoryTableCellControl : NSButton
	{
		/// <summary>
		/// is triggered when cell was selected
		/// </summary>
		public EventHandler Clicked;

        /// <summary>
        /// holds the category
        /// </summary>
        string m_sCategoryText = String.Empty;

        /// <summary>
        /// text color is set from outside to reflect selection status of the row
        /// </summary>
        NSColor aTextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;

		/// <summary>
		/// Ctor sets common values for all category cells
		/// </summary>
		public CategoryTableCellControl(RectangleF aFrame) : base((CGRect)aFrame)
		{
			AutoresizesSubviews = true;
			AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			AcceptsTouchEvents = true;
			WantsLayer = true;

			Cell = new CustomCell();
			Cell.Wraps = true;
			Cell.BackgroundColor = NSColor.Clear;
			Cell.Bordered = false;
            
            Font = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.CategoryCell);

			// setup tracking area that controls when mouse is hovering the category
			_CreateTrackingArea();
			_SetAccessibilty();
		}

		/// <summary>
		/// is triggered when the text is clicked (only when the mouse starts on the text)
		/// </summary>
		public override void PerformClick(NSObject sender)
		{
			// Clicks and mouse-downs both raise Clicked directly, without the button's normal
			// tracking or action.
			OnActivated();
		}

		/// <summary>
		/// is triggered when the mose button is pressed
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			OnActivated();	
		}

		/// <summary>
		/// Activates the category
		/// </summary>
		private void OnActivated()
		{
			if (Clicked != null)
			{
				Clicked(this, EventArgs.Empty);
			}       
		}

	    /// <summary>
	    /// Category string
	    /// </summary>
	    public string CategoryText
	    {
	        get { return m_sCategoryText; }
	        set
            {
                m_sCategoryText = value;
                // The attributed title is rebuilt with the hover underline off, so setting the
                // text or color while hovered removes the underline until the next mouse enter.
                _SetAttrbutedText(false);
                _SetAccessibilty();
            }
	    }

	    /// <summary>
	    /// Text color
	    /// </summary>
	    public NSColor TextColor
	    {
	        get { return aTextColor; }
	        set
            {
                aTextColor = value;
                _SetAttrbutedText(false);
            }
	    }

		public override void MouseEntered(NSEvent theEvent)
		{
			_SetAttrbutedText(true);
			base.MouseEntered(theEvent);
			SetNeedsDisplay();
		}

		public override void MouseExited(NSEvent theEvent)
		{
			_SetAttrbutedText(false);
			base.MouseExited(theEvent);
			SetNeedsDisplay();
		}

	    private void _SetAttrbutedText(bool fHovered)
	    {
	        var sCategory = CategoryText;
	        var aFontColor = TextColor;
	        var aParaStyle = new NSMutableParagraphStyle();
			aParaStyle.LineBreakMode = NSLineBreakMode.ByWordWrapping;

			// Objects and keys are paired by position and must stay in the same order.
			var aObjs = new List<NSObject>
							{
								aFontColor,
								NSColor.Clear,
								aParaStyle,
								NSFont.SystemFontOfSize(12),
							};

			var aKeys = new List<NSObject>
							{
								NSStringAttributeKey.ForegroundColor,
								NSStringAttributeKey.BackgroundColor,
								NSStringAttributeKey.ParagraphStyle,
								NSStringAttributeKey.Font,
							};

			if (fHovered)
			{
				aObjs.Add(new NSNumber(1));
				aKeys.Add(NSStringAttributeKey.UnderlineStyle);
			}

			var aAttributes = NSDictionary.FromObjectsAndKeys(aObjs.ToArray(), aKeys.ToArray());
			var aAttrText = new NSAttributedString(sCategory, aAttributes);

			AttributedTitle = aAttrText;
		}

		private void _CreateTrackingArea()
		{
			// InVisibleRect makes the tracking area follow the visible rect, so the Bounds passed
			// at construction do not limit it after resizing.
			var aOptions = NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.AssumeInside | 
                           NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited;
			var aTrackingArea = new NSTrackingArea(Bounds, aOptions, this, null);
			AddTrackingArea(aTrackingArea);
		}

		private void _SetAccessibilty()
		{
			// An empty category is announced using the placeholder name for a category that still
			// needs to be set.
			if (!String.IsNullOrEmpty(m_sCategoryText))
			{
				Cell.AccessibilityLabel = Txt.Format("CategoryTableCellControl_CategoryIconToolTip", m_sCategoryText);
			}
			else
			{
				Cell.AccessibilityLabel = Txt.Format(
					"CategoryTableCellControl_CategoryIconToolTip",
					Categories.NeedCategoryName);
			}

		}

		private class CustomCell : NSButtonCell
		{
			public CustomCell() : base()
			{
			}

			/// <summary>
			/// Draws the title at the cell's origin with the frame's size, ignoring the frame's
			/// offset.
			/// </summary>
			public override CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView)
			{
				if (title != null)
				{
					title.DrawString(new CGRect(CGPoint.Empty, frame.Size));
				}
				return frame;
			}
		}
	}
}
