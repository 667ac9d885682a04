/*
 * Payee entry field for a form: a text field with an autocomplete popover, plus an accessory
 * button that opens a larger picker in a child window. Each edit goes through TextField_Changed,
 * which lets TextInput rewrite the text, builds a row list with GetPayees and updates the popover
 * on the main queue. Arrow and Return keys reach the popover through the field's command-selector
 * hook. A choice made in the popover or in the big picker ends in OnPayeeSelected or NewPayee.
 * m_fShowingPop and m_aPayeePickerController keep focus loss and repeated clicks from closing or
 * duplicating these windows.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class PayeeComponentImpl : PayeeComponent
    {
        private NSTextField m_aTextField;
        private NSButton m_aMandatoryButton;
        private NSButton m_aAccessoryButton;

        /// <summary>
        /// Non-null while the big picker window is open; that window's WillClose handler resets it
        /// to null.
        /// </summary>
        private PayeePickerController m_aPayeePickerController;
        /// <summary>
        /// True only while UpdatePopover is opening the popover. TextField_LostFocus ignores
        /// editing-ended events during that span, so the popover isn't closed as it appears.
        /// </summary>
        private bool m_fShowingPop = false;
        /// <summary>
        /// Read once at construction; while it is true, UpdatePopover never shows the autocomplete
        /// popover.
        /// </summary>
        private bool m_fVoiceoverEnabled = false;
        private PayeeAutoCompletePopover.PayeePopover m_aAutoCompletePopover;

        public PayeeComponentImpl(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
        {
            m_aTextField = FormComponentFactoryImpl.CreateTextField();

            // The popover starts with no rows and is filled later by UpdatePopover.
            m_aAutoCompletePopover = PayeeAutoCompletePopover.CreatePopover(m_aTextField, new PayeeWrapper[0]);

            m_aMandatoryButton = CreateMandatoryButton();
            m_aAccessoryButton = CreateAccessoryButton(FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton, 
                                    "Payee", null));
            m_aAccessoryButton.Hidden = false;
            m_aAccessoryButton.AccessibilityTitle = Txt.Get("PayeeComponentImpl_AccessoryButton");

            SetComponentView(m_aTextField, m_aMandatoryButton, m_aAccessoryButton);
            SetUpMandatoryButton(m_aMandatoryButton);
            // VoiceOver is only queried from High Sierra on; earlier systems keep the default
            // false.
            if (Galvira.Mac.MacVersion.IsHighSierraOrHigher())
            {
                m_fVoiceoverEnabled = NSWorkspace.SharedWorkspace.VoiceOverEnabled;
            }
            m_aTextField.Changed += new EventHandler(TextField_Changed);
            // Routes key commands such as the arrow keys and Return through
            // handleCommandSelectors.
            m_aTextField.DoCommandBySelector = new NSControlCommand(this.handleCommandSelectors);
            m_aTextField.EditingEnded += new EventHandler(TextField_LostFocus);
            m_aAutoCompletePopover.ContentViewController.PayeeChanged += new EventHandler(PopupAutoCompeleteChanged);
            m_aAccessoryButton.Activated += new EventHandler(AccessoryButton_Clicked);

            SetAccessibilty();
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_aTextField != null)
            {
                m_aTextField.Changed -= new EventHandler(TextField_Changed);
                m_aTextField.DoCommandBySelector = null;
                m_aTextField.EditingEnded -= new EventHandler(TextField_LostFocus);
            }
            if (m_aAutoCompletePopover != null && m_aAutoCompletePopover.ContentViewController != null)
            {
                m_aAutoCompletePopover.ContentViewController.PayeeChanged -= new EventHandler(PopupAutoCompeleteChanged);
            }
            if (m_aAutoCompletePopover != null)
            {
                m_aAccessoryButton.Activated -= new EventHandler(AccessoryButton_Clicked);
            }

            // Closing the picker window also drops this component's subscription to the picker's
            // Selected event.
            _CloseBigPayeePicker();

            base.Dispose(fDisposing);
        }

        protected override void SetInput(string sInputText)
        {
            m_aTextField.StringValue = sInputText ?? String.Empty;
            // Keeps the read-only presentation in step with the new text.
            SetReadOnlyValue(this.FormComponentView.ReadOnlyView);
            SetAccessibilty();
        }

        public override NSView GetKeyView()
        {
            return m_aTextField;
        }

        public override void SetNextKeyView(NSView aView)
        {
            m_aTextField.NextKeyView = aView; 
        }

        public override void Select()
        {
            if (m_aTextField != null && m_aTextField.Window != null)
            {
                m_aTextField.Window.MakeFirstResponder(m_aTextField);
            }
        }

        public override nfloat GetComponentHeight()
        {
            m_aTextField.SizeToFit();
            return base.GetComponentHeight();
        }

        public override void SelectPayee(Payee aPayee)
        {
            OnPayeeSelected(new PayeeEventArgs(aPayee));
        }
        
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            m_aTextField.Editable = EffectiveEnabled;
            m_aAccessoryButton.Enabled = EffectiveEnabled;
            // The accessory button shows only when the component is both visible and enabled.
            // Disabling also closes any open big picker.
            m_aAccessoryButton.Hidden = !Visible || !EffectiveEnabled;

            _CloseBigPayeePicker();
        }

        public override NSButton GetAccessoryButton()
        {
            return m_aAccessoryButton;
        }

        public override NSView GetControl()
        {
            return m_aTextField;
        }

        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            m_aAccessoryButton.Hidden = !Visible || !EffectiveEnabled;

            // The form lays out its rows again around the shown or hidden component.
            Form.Layout();

            base.OnVisibleChanged(e);
        }

        #region Handle Key Pressing Events

        /// <summary>
        /// Filters only when the field editor holds text. The create and paste rows are offered
        /// only for an empty field with AllowCreatePayee set. The list is built now but pushed to
        /// the popover asynchronously on the main queue.
        /// </summary>
        public void handleTextDidChange(NSNotification obj)
        {
            _CloseBigPayeePicker();

            // The field editor is taken from the notification's UserInfo under the NSFieldEditor
            // key, so the argument must be a text-change notification that carries it.
            var bFilter = !String.IsNullOrEmpty(((NSTextView)obj.UserInfo.ObjectForKey((NSString)"NSFieldEditor")).Value);
            var bIncludeAdd = !bFilter && Options.HasFlag(PayeeComponentOptions.AllowCreatePayee);
            var vFilteredPayees = GetPayees(bFilter, bIncludeAdd);

            CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                UpdatePopover(vFilteredPayees);
            });
        }

        /// <summary>
        /// Builds the rows for the popover or the big picker: first the create row, then the paste
        /// row when the clipboard holds a payee, then FilteredPayees or Payees. With empty text,
        /// AllowCreatePayee set, a payee on the clipboard and 3 payees, this gives 5 rows with the
        /// create row first. A null Payees yields no rows at all, even when fIncludeAdd is true.
        /// </summary>
        private PayeeWrapper[] GetPayees(bool fFilter, bool fIncludeAdd)
        {
            if (Payees == null)
            {
                return new PayeeWrapper[0];
            }

            var nIndex = 0;

            var aPayees = new System.Collections.Generic.List<PayeeWrapper>();
            if (fIncludeAdd)
            {
                var aPayeeWrapper = new PayeeWrapper(PayeeTool.NewPayee);
                aPayeeWrapper.OverridePrimaryText   = Txt.Format("PayeeComponentImpl_CreatePayee", PayeeTypeConverter.GetDescription(PayeeType));

                aPayeeWrapper.OverrideSecondaryText = Txt.Get("PayeeComponentImpl_CreatePayeeSecondaryText");
                aPayeeWrapper.OverrideImage = FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton,
                                                "ToolAddPayee", m_aBrush.ShinyColorBrandingText);
                aPayees.Add(aPayeeWrapper);
                nIndex++;

                var aAddPayee = GetClipboardPayee();
                if (aAddPayee != null)
                {
                    aPayeeWrapper = new PayeeWrapper(aAddPayee, PayeeTool.NewPastePayee);

                    aPayeeWrapper.OverridePrimaryText = Txt.Format("PayeeComponentImpl_NewPayeePaste", PayeeTypeConverter.GetDescription(PayeeType));
                    aPayeeWrapper.OverrideImage = FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton, "ToolCopy", m_aBrush.ShinyColorBrandingText);

                    aPayees.Add(aPayeeWrapper);
                    nIndex++;
                }
            }

            // A null list counts as empty, so only the tool rows remain.
            var aList = fFilter ? FilteredPayees : Payees;
            if (aList == null)
            {
                aList = new Payee[0];
            }

            foreach (var aPayee in aList)
            {
                aPayees.Add(new PayeeWrapper(aPayee));
            }
            return aPayees.ToArray();
        }

        /// <summary>
        /// Fills the popover and preselects its first row, opening the popover at the text field if
        /// it isn't shown. An empty list closes it instead. Nothing happens while VoiceOver is on
        /// or when the popover has no controller.
        /// </summary>
        private void UpdatePopover(PayeeWrapper[] vFilteredPayees)
        {
            if (m_fVoiceoverEnabled) { return; }
            if (vFilteredPayees == null)
            {
                vFilteredPayees = new PayeeWrapper[0];
            }
            if (m_aAutoCompletePopover == null || m_aAutoCompletePopover.ContentViewController == null) { return; }
            m_aAutoCompletePopover.ContentViewController.SetPayees(vFilteredPayees);
            if (vFilteredPayees.Length > 0)
            {
                m_aAutoCompletePopover.ContentViewController.SetPayee(vFilteredPayees[0]);
                if (!m_aAutoCompletePopover.Shown)
                {
                    m_fShowingPop = true;
                    // Makes the popover as wide as the text field and keeps its current height.
                    m_aAutoCompletePopover.ContentSize = new CGSize(m_aTextField.Frame.Width, m_aAutoCompletePopover.ContentSize.Height);
                    m_aAutoCompletePopover.Show(new CGRect(), m_aTextField, NSRectEdge.MaxYEdge);

                    if (Mac.MacVersion.IsVersion(13, 1, 0))  // work-around for bug in Ventura 13.1
                    {
                        // hand the focus back to the text field
                        m_aTextField.Window.MakeFirstResponder(m_aTextField);
                    }
                    // move the cursor to the end of the text
                    if (m_aTextField != null && m_aTextField.CurrentEditor != null)
                    {
                        // An empty range at the text length puts the caret after the last
                        // character, e.g. at position 5 for "abcde".
                        m_aTextField.CurrentEditor.SelectedRange = new NSRange(m_aTextField.StringValue.Length, 0);
                    }
                    m_fShowingPop = false;
                }
            }
            else
            {
                _CloseAutoCompletePopover();
            }
        }

        /// <summary>
        /// Arrow keys and Return go to the popover first; any command it doesn't take is performed
        /// directly on the field editor. The result counts as handled unless a modal window exists
        /// and is the editor's own window, in which case false is returned.
        /// </summary>
        bool handleCommandSelectors(NSControl control, NSTextView textView, Selector commandSelector)
        {
            var fHandled = false;
            if (commandSelector.Name == "moveDown:")
            {
                fHandled = OnMoveDown();
                if (fHandled) { return fHandled; }
            }
            if (commandSelector.Name == "moveUp:")
            {
                fHandled = OnMoveUp();
                if (fHandled) { return fHandled; }
            }
            if (commandSelector.Name == "insertNewline:")
            {
                fHandled = OnEnter();
                if (fHandled) { return fHandled; }
            }

            if (textView.RespondsToSelector(commandSelector))
            {
                textView.PerformSelector(commandSelector, null, -1);
                if (NSApplication.SharedApplication.ModalWindow == null || NSApplication.SharedApplication.ModalWindow != textView.Window)
                {
                    fHandled = true;
                }
            }
            return fHandled;
        }

        private bool OnMoveDown()
        {
            // Down with the popover closed opens it with the current list. If there are no rows,
            // false is returned and handleCommandSelectors falls through to the field editor.
            if (!m_aAutoCompletePopover.Shown)
            {
                var bFilter = !String.IsNullOrEmpty(m_aTextField.StringValue);
                var bIncludeAdd = !bFilter && Options.HasFlag(PayeeComponentOptions.AllowCreatePayee);

                var aPayees = GetPayees(bFilter, bIncludeAdd);
                if (aPayees.Length > 0)
                {
                    UpdatePopover(aPayees);
                }
                else
                {
                    return false;
                }
            }
            m_aAutoCompletePopover.ContentViewController.MoveDown();
            return true;
        }


        /// <summary>
        /// Up only navigates an open popover; otherwise false lets the command go to the field
        /// editor.
        /// </summary>
        private bool OnMoveUp()
        {
            if (!m_aAutoCompletePopover.Shown)
            {
                return false;
            }
            m_aAutoCompletePopover.ContentViewController.MoveUp();
            return true;
        }

        /// <summary>
        /// Return with the popover open commits its selection. The create row closes the popover
        /// and starts NewPayee; any other row writes the payee's name into the field before the
        /// controller's Enter runs. With the popover closed, false lets the field editor handle
        /// Return.
        /// </summary>
        private bool OnEnter()
        {
            if (!m_aAutoCompletePopover.Shown)
            {
                return false;
            }

            var aPayee = m_aAutoCompletePopover.ContentViewController.GetSelectedPayee();
            if (aPayee != null)
            {
                if (aPayee.PayeeTool == PayeeTool.NewPayee)
                {
                    _CloseAutoCompletePopover();
                    NewPayee();
                    return true;
                }
                else
                {
                    m_aTextField.StringValue = aPayee.Payee.Name ?? String.Empty;
                }
            }
            m_aAutoCompletePopover.ContentViewController.Enter();
            return true;
        }
        #endregion

        /// <summary>
        /// Any edit closes the big picker. TextInput may rewrite the typed text, and its result
        /// replaces the field's contents before the popover list is rebuilt.
        /// </summary>
        private void TextField_Changed(object sender, EventArgs e)
        {
            _CloseBigPayeePicker();

            var nCursorPos = 0;
            if (this == null || m_aTextField == null) { return;  }
            var sOutput = TextInput(m_aTextField.StringValue, ref nCursorPos);
            m_aTextField.StringValue = sOutput ?? String.Empty;
            // The event sender is passed on as the notification from which handleTextDidChange
            // reads the field editor.
            handleTextDidChange((NSNotification)sender);
        }

        private void TextField_LostFocus(object sender, EventArgs e)
        {
            if (m_fShowingPop) { return; }

            _CloseAutoCompletePopover();
            _CloseBigPayeePicker();

            LooseFocus();
        }

        private void _CloseAutoCompletePopover()
        {
            if (m_aAutoCompletePopover.Shown)
            {
                m_aAutoCompletePopover.Close();
            }
        }

        /// <summary>
        /// Runs when the popover reports a new payee. The create row starts NewPayee. Otherwise the
        /// field shows the payee's name, or is cleared when nothing is selected, and its text is
        /// selected. OnPayeeSelected fires only for an actual payee.
        /// </summary>
        private void PopupAutoCompeleteChanged(object sender, EventArgs e)
        {
            _CloseAutoCompletePopover();
            var aPayee = m_aAutoCompletePopover.ContentViewController.GetSelectedPayee();
            if (aPayee != null && aPayee.PayeeTool == PayeeTool.NewPayee)
            {
                NewPayee();
                return;
            }
            var aNewPayee = (aPayee == null) ? null : aPayee.Payee;
            m_aTextField.StringValue = (aNewPayee == null) ? String.Empty : (aNewPayee.Name ?? String.Empty);
            m_aTextField.SelectText(m_aTextField);
            if (aNewPayee == null) { return; }

            OnPayeeSelected(new PayeeEventArgs(aNewPayee));
        }
        private void AccessoryButton_Clicked(object sender, EventArgs e)
        {
            _ShowBigPayeePicker();
        }

        /// <summary>
        /// Plain and pasted payees are selected and the create row starts NewPayee, while other
        /// tools and null are ignored. The picker closes in every case.
        /// </summary>
        private void PayeePickerController_Selected(object sender, PayeeWrapper e)
        {
            if (e != null)
            {
                switch (e.PayeeTool)
                {
                    case PayeeTool.None:
                        SelectPayee(e.Payee);
                        break;

                    case PayeeTool.NewPastePayee:
                        SelectPayee(e.Payee);
                        break;

                    case PayeeTool.NewPayee:
                        NewPayee();
                        break;
                }
            }
            _CloseBigPayeePicker();
        }

        private void _CloseBigPayeePicker()
        {
            if (m_aPayeePickerController != null)
            {
                m_aPayeePickerController.Selected -= this.PayeePickerController_Selected;

                // Closing the window triggers its WillClose handler, which clears
                // m_aPayeePickerController, so later calls do nothing.
                m_aPayeePickerController.View.Window.Close();
            }
        }

        /// <summary>
        /// A second click only brings the existing picker forward. Otherwise the picker gets the
        /// full unfiltered list plus the tool rows the options allow.
        /// </summary>
        private void _ShowBigPayeePicker()
        {
            if (m_aPayeePickerController != null)
            {
                m_aPayeePickerController.View.Window.OrderFrontRegardless();
                return;
            }
            var aMainWin = Form.FullView.Window;

            var bIncludeAdd = Options.HasFlag(PayeeComponentOptions.AllowCreatePayee);
            var vPayees = GetPayees(false, bIncludeAdd);
            m_aPayeePickerController = new PayeePickerController(vPayees);
            m_aPayeePickerController.Selected += PayeePickerController_Selected;

            var win = new Galvira.Mac.Panel();
            win.StyleMask |= NSWindowStyle.Closable | NSWindowStyle.Resizable;
            win.ContentViewController = m_aPayeePickerController;
            win.WillClose +=  new EventHandler((object a, EventArgs e) =>
            {
                m_aPayeePickerController = null;
            });

            // As a child of the form's window, the panel stays above it and moves with it.
            aMainWin.AddChildWindow(win, NSWindowOrderingMode.Above);
            win.MinSize = new CGSize(350, 350);
            win.MaxSize = new CGSize(1350, 1350);

            // The panel sits 16 points right of the main window's right edge at the same origin y,
            // 350 points wide and as tall as the main window's content view.
            win.SetFrameOrigin(new CGPoint(aMainWin.Frame.Right + 16, aMainWin.Frame.Y));
            win.SetContentSize(new CGSize(350, aMainWin.ContentView.Frame.Height));
            win.MakeKeyAndOrderFront(Form.FullView.Window);
        }
    }
}
