/*
 * Shows a sheet in which the user picks one of the given objects from a column of radio buttons
 * labelled with each object's ToString, under a heading and a prompt, with OK and Cancel buttons.
 * The constructor lays everything out in a 400-point-wide view whose height depends on the
 * prompt's measured text height and the number of objects. Run hosts the controller in a titled
 * window with a theme-matched appearance and begins it as a sheet on the parent; OK, Cancel and
 * closing the window end the sheet, and the end callback raises WillClose and hides the window.
 * Callers then read Cancelled and GetSelectedObject.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Galvira.Forms.Elements;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.Mac;
using Galvira.FinModel;
using Galvira.StartForms;

namespace Galvira.BankingForms
{
    public class SelectObjectSheet : NSViewController
    {
        private const float BUTTONWIDTH = 100f;
        private const float BUTTONHEIGHT = 40f;
        private const float PADDING = 8f;
        private const float PADDINGTOP = 16f;
        private const float MARGIN = 16f;
        private const float SMALLICON = 30f;
        private const float HEIGHTITLE = 24f;
        private const float WIDTHPANEL = 400f;
        private const float HEIGHTHEADER = 24f;
        private const float CHECKBOXHEIGHT = 24f;
        private const float TOOLBARHEIGHT = 48f;

        private NSTextField aLabelTitle;
        private NSTextField aLabelReason;

        private NSButton m_aOKButton;
        /// <summary>
        /// Set by OK and Cancel; stays false if the sheet ends any other way.
        /// </summary>
        private bool m_fCancelled;

        /// <summary>
        /// Objects in the given order; each radio button's Tag is its index here.
        /// </summary>
        private object[] m_vObjects;

        private List<NSButton> m_vListButtons = new List<NSButton>();

        internal event EventHandler WillClose;

        public SelectObjectSheet(string sHeading, string sPrompt, object[] vObjects)
        {
            m_vObjects = vObjects;
            float fWidth = WIDTHPANEL - 2 * MARGIN;
            nfloat fHeightPrompt = TextView.HeightOfText(sPrompt, fWidth, null);
            // Coordinates grow upward from the toolbar at the bottom. E.g. 3 objects and a
            // 20-point prompt: y1 = 48 + 16 + 72 = 136, y0 = 48 + 8 + 20 + 8 + 72 = 156, yHeight =
            // 24 + 20 + 48 + 16 + 24 + 72 = 204, so the title spans 156 to 180.
            float y1 = TOOLBARHEIGHT + MARGIN + CHECKBOXHEIGHT * vObjects.Length;
            nfloat y0 = TOOLBARHEIGHT + PADDING + fHeightPrompt + PADDING + CHECKBOXHEIGHT * vObjects.Length;
            float y2 = TOOLBARHEIGHT + PADDING;
            nfloat yHeight = HEIGHTITLE + fHeightPrompt + TOOLBARHEIGHT + PADDINGTOP + CHECKBOXHEIGHT + CHECKBOXHEIGHT * vObjects.Length;

            View = new NSView();
            View.SetFrameSize(new CoreGraphics.CGSize(WIDTHPANEL, yHeight));

            aLabelTitle = new NSTextField(new CoreGraphics.CGRect(MARGIN, y0, fWidth, HEIGHTITLE));
            aLabelTitle.Selectable = false;
            aLabelTitle.Bordered = false;
            aLabelTitle.Font = NSFont.SystemFontOfSize(20, NSFontWeight.Light);
            aLabelTitle.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;
            aLabelTitle.BackgroundColor = AppKit.NSColor.Clear;
            aLabelTitle.Alignment = NSTextAlignment.Center;
            aLabelTitle.StringValue = sHeading ?? String.Empty;
            View.AddSubview(aLabelTitle);

            aLabelReason = new NSTextField(new CoreGraphics.CGRect(MARGIN, y1, fWidth, fHeightPrompt));
            aLabelReason.Selectable = false;
            aLabelReason.Bordered = false;
            aLabelReason.BackgroundColor = AppKit.NSColor.Clear;
            aLabelReason.TextColor = AppTheme.Singleton.ShinyColorTextSecondary;
            aLabelReason.Alignment = NSTextAlignment.Left;
            aLabelReason.StringValue = sPrompt ?? String.Empty;
            View.AddSubview(aLabelReason);

            NSView aToolBar = CreateBottomToolBar(View.Frame.Width);
            View.AddSubview(aToolBar);

            int nIndex = 0;
            foreach (object aObject in vObjects)
            {
                // Buttons stack upward from y2 in reverse order, so index 0 is on top: with 3
                // objects they sit at y 104, 80 and 56.
                NSButton aCheckbox = new NSButton(
                        new CoreGraphics.CGRect(16,
                        y2 + CHECKBOXHEIGHT * (vObjects.Length - nIndex - 1), 
                        fWidth, CHECKBOXHEIGHT));
                aCheckbox.SetButtonType(NSButtonType.Radio);

                aCheckbox.FocusRingType = NSFocusRingType.Exterior;
                aCheckbox.Title = vObjects[nIndex].ToString();

                // Every radio button gets the same action handler, and AppKit groups radio buttons
                // in one superview that share an action, so choosing one clears the others.
                aCheckbox.Activated += RadioButton_Selected;
                aCheckbox.Tag = nIndex;

                // store all checkboxes in array
                m_vListButtons.Add(aCheckbox);
                View.AddSubview(aCheckbox);

                // select first checkbox
                if (nIndex == 0)
                {
                    // Preselecting the first button means OK without any click returns the first
                    // object.
                    aCheckbox.State = NSCellStateValue.On;
                }
                nIndex++;
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (View != null)
            {
            	// Closing the window goes through OnClose, which also raises WillClose and ends
            	// the sheet.
            	View.Window.WillClose += OnClose;
        	    View.Window.BecomeKeyWindow();
            	View.Window.OrderFrontRegardless();
        	}
        }

        private void RadioButton_Selected(object obj, System.EventArgs args)
        {
        }

        private NSView CreateBottomToolBar(nfloat fWidth)
        {
            NSView aToolBar = new NSView();
            aToolBar.Frame = new CoreGraphics.CGRect(0, 0, fWidth, TOOLBARHEIGHT);

            m_aOKButton = _CreateTextButton(Txt.Get("OK"));
            m_aOKButton.Activated += OnOk;
            // Return triggers OK.
            m_aOKButton.KeyEquivalent = "\r";
            aToolBar.AddSubview(m_aOKButton);

            NSButton aCancelButton = _CreateTextButton(Txt.Get("Cancel"));
            aCancelButton.Activated += OnCancel;
            aToolBar.AddSubview(aCancelButton);

            // Neatly align buttons at bottom
            m_aOKButton.SetFrameOrigin(new CoreGraphics.CGPoint(
                    aToolBar.Frame.Width - 16 -
                    m_aOKButton.Frame.Width,
                    aToolBar.Frame.Height / 2 - m_aOKButton.Frame.Height / 2));
            // OK is placed 16 points from the right edge and Cancel 8 points to its left; both are
            // centred vertically in the 48-point bar.
            aCancelButton.SetFrameOrigin(new CoreGraphics.CGPoint(
                    m_aOKButton.Frame.Left - 8 -
                    aCancelButton.Frame.Width,
                    aToolBar.Frame.Height / 2 - aCancelButton.Frame.Height / 2));

            return aToolBar;
        }

        public object GetSelectedObject()
        {
            // Returns the object of the last button found On, or null when none is on, e.g. for an
            // empty object list.
            int nSelected = -1;
            foreach (NSButton aButton in m_vListButtons)
            {
                if (aButton.State == NSCellStateValue.On)
                {
                    nSelected = (int)aButton.Tag;
                }
            }
            if (nSelected < 0)
            {
                return null;
            }
            return m_vObjects[nSelected];
        }

        public void OnEnded()
        {
            if (WillClose != null)
            {
                WillClose(this, EventArgs.Empty);
            }
	        // Runs from the sheet's end callback, so the window is hidden only after EndSheet has
	        // been called.
	        View.Window.OrderOut(this);
        }

        public static void Run(SelectObjectSheet aSheet, NSWindow aParentWindow)
        {
            // we need a NSWindow to use as a sheet as it won't run otherwise
            // create a window and set the view from the panel in it.
            NSApplication aApp = NSApplication.SharedApplication;
            // BeginSheet needs a window, so one of the view's size is created to host this
            // controller.
            NSWindow aWindow = new NSWindow(
                  new CoreGraphics.CGRect(0, 0, aSheet.View.Frame.Width, aSheet.View.Frame.Height),
                  NSWindowStyle.Titled, NSBackingStore.Buffered, false);
            // On Mojave and later the appearance follows the theme either way; earlier only a dark
            // theme sets one and a light theme keeps the default.
            if (MacVersion.IsMojaveOrHigher())
            {
                aWindow.Appearance = AppTheme.Singleton.IsLightTheme
                    ? NSAppearance.GetAppearance(NSAppearance.NameAqua)
                    : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            }
            else
            {
                if (!AppTheme.Singleton.IsLightTheme)
                {
                    aWindow.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
                }
            }
            aWindow.ContentViewController = aSheet;
            // The callback runs when EndSheet is called from OK, Cancel or OnClose.
            aApp.BeginSheet(aWindow, aParentWindow, delegate
            {
                aSheet.OnEnded();
            }
            );
        }

        private NSButton _CreateTextButton(string sTitle)
        {
            return ElementFactory.CreateTextButton(sTitle);
        }

        private void OnClose(object sender, EventArgs e)
        {
            if (WillClose != null)
            {
                WillClose(this, EventArgs.Empty);
            }
	        NSApplication.SharedApplication.EndSheet(View.Window);
        }

        private void OnCancel(object obj, EventArgs args)
        {
            m_fCancelled = true;
            NSApplication.SharedApplication.EndSheet(View.Window);
        }

        private void OnOk(object obj, System.EventArgs args)
        {
            m_fCancelled = false;
            NSApplication.SharedApplication.EndSheet(View.Window);
        }

        internal bool Cancelled
        {
            get { return m_fCancelled; }
        }
    }

}
