/*
 * Shows a banking order in a modal macOS panel and moves it through a small set of order modes:
 * new, confirm, edit, show and cancel. OrderFormController owns a form panel and a button bar. The
 * bar's clicks reach handlers that validate, save or submit the ISubmitOrder and switch mode, and
 * each mode switch decides which buttons are visible and whether the fields can be edited. A close
 * request raises the Close event, which the modal runner wires to stop the modal loop.
 * ShowOrderForm's completion callback then sends the resulting outbox order straight away when the
 * outbox settings ask for immediate sending. The form itself is built only once both an order is
 * set and the view sits in a window.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Acts as the panel's content view. An order must be given through SetObject and the view must
    /// be placed in a window before the form is created in _SetUp.
    /// </summary>
    public class OrderFormController : NSView, IFormController
    {
        #region Fields

        /// <summary>
        /// Form that renders the order fields. It is created in _SetUp, and RunModal destroys it
        /// when the panel ends.
        /// </summary>
        private FormPanelImpl m_aForm;
        /// <summary>
        /// Current mode. It is changed only through _SwitchState, so the buttons and the form's
        /// editability stay in step with it.
        /// </summary>
        private OrderFormMode m_nState;
        private OutboxOrderType m_nOrderType;
        /// <summary>
        /// Order being shown or edited; it is null until SetObject is called.
        /// </summary>
        private ISubmitOrder m_aOrder;
        private Outbox m_aOutbox;
        /// <summary>
        /// Result of SubmitOrder, stored by the Send handler. ShowOrderForm reads it after the
        /// modal loop has ended.
        /// </summary>
        private OutboxOrder m_aOutboxOrder;
        private OrderFormControllerButtonPanel m_aControlBar;
        /// <summary>
        /// Whether closing counts as Ok. _CloseForm sets it and Success() reports it.
        /// </summary>
        private bool m_fSuccess = false;
        /// <summary>
        /// Makes _SetUp run once, and lets SetObject choose between refilling the fields and doing
        /// the first setup.
        /// </summary>
        private bool m_fSetComplete;
        /// <summary>
        /// Set by _CloseForm and never cleared, so the panel's key and sheet events can raise Close
        /// again with the stored success flag.
        /// </summary>
        private bool m_fNeedsToClose = false;
        #endregion

        #region Events
        /// <summary>
        /// Raised by _CloseForm. RunModal subscribes a handler to it that stops the modal loop.
        /// </summary>
        public event EventHandler Close;
        #endregion

        #region Lifetime

        /// <summary>
        /// The outbox comes from the model session singleton, and the frame width sizes the button
        /// bar.
        /// </summary>
        public OrderFormController(OrderFormMode nInitialState, OutboxOrderType nOrderType, FormPanelImpl aForm, CGRect aFrame)
            : base(aFrame)
        {
            this.m_nState = nInitialState;
            this.m_nOrderType = nOrderType;
            this.m_aOutbox = ModelSession.Singleton.Model.Outbox;
            this.m_aForm = aForm;
            // This setting only chooses the Send button's label; the send itself happens in
            // ShowOrderForm.
            bool fOutboxSendImmediately = this.m_aOutbox.Model.Settings.OutboxSendImmediately;

            // Create the Button bar
            this.m_aControlBar = new OrderFormControllerButtonPanel((nfloat)Frame.Width, fOutboxSendImmediately);
            this.AddSubview(this.m_aControlBar);

            // Register the button bar events
            this.m_aControlBar.OkButtonPressed += new EventHandler(OKButton_Click);
            this.m_aControlBar.CancelButtonPressed += new EventHandler(CancelButton_Click);
            this.m_aControlBar.EditButtonPressed += new EventHandler(EditButton_Click);
            this.m_aControlBar.SendButtonPressed += new EventHandler(SendButton_Click);
            // Close shares the cancel handler, so in ShowOrder it closes the form with success
            // false.
            this.m_aControlBar.CloseButtonPressed += new EventHandler(CancelButton_Click);
            this.m_aControlBar.SaveButtonPressed += new EventHandler(SaveButton_Click);
            this.m_aControlBar.PrintButtonPressed += new EventHandler(PrintButton_Click);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds a 620 by 300 controller, hands it the order and runs it modally. SetObject runs
        /// before the view has a window, so setup waits until RunModal assigns the view as the
        /// panel's content view. On Ok, an outbox order in ToSubmit state is sent through the host,
        /// but only when immediate sending is enabled.
        /// </summary>
        public static void ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState, IBankingFormHost aHost)
        {
            CGRect aFrame = new CGRect(0, 0, 620, 300);
            OrderFormController aFormController = new OrderFormController(nInitialState, nOrderType, aForm, aFrame);

            // Fill in the Form data
            aFormController.SetObject(aOrder);

            // Run modal dialog
            aFormController.RunModal
            (
                nResult =>
                {
                    // Check the result of the form completion
                    if (nResult == FormResult.Cancel)
                    {
                        // do nothing
                        return;
                    }

                    // Get outbox settings
                    bool fOutboxSendImmediately = aForm.Model.Outbox.Model.Settings.OutboxSendImmediately;
                    // OutboxOrder is set only by a successful Send. Save closes with Ok and leaves
                    // it null, so nothing is sent in that case.
                    if (aFormController.OutboxOrder != null && fOutboxSendImmediately)
                    {
                        // Is order to be submitted?
                        if (aFormController.OutboxOrder.State == OutboxOrderState.ToSubmit)
                        {
                            // Send the order
                            Banking.SendOrder(aHost, aFormController.OutboxOrder);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Runs when RunModal makes this view the panel's content. If an order is already set, the
        /// form is built here. The window is resized whether or not setup ran.
        /// </summary>
        public override void ViewDidMoveToWindow()
        {
            base.ViewDidMoveToWindow();
            // The Window check matters because this callback also fires when the view leaves its
            // window.
            if (m_aOrder != null && Window != null)
            {
                _SetUp();
            }
            this.m_aForm.ResizeWindow(true);
        }

        /// <summary>
        /// The caption is ignored; the text is shown as a sheet on this view's window.
        /// </summary>
        public void FormShowMessage(string sText, string sCaption)
        {
            FormSheet.ShowInfo(sText, Window);
        }

        /// <summary>
        /// Called back by the form after OK triggers FormSubmit. NewOrder is validated and moves to
        /// ConfirmOrder. EditOrder is validated, saved when allowed, and moves to ShowOrder. Any
        /// other mode is ignored.
        /// </summary>
        public void FormSubmitted()
        {
            switch (m_nState)
            {
                case OrderFormMode.NewOrder:
                    // A non-null result is an error message. The error is shown and the mode stays
                    // unchanged, so the user can correct the fields.
                    string sError = m_aOrder.ValidateOrder(m_nOrderType);
                    if (sError != null)
                    {
                        MsgBox.ShowError(sError);
                        break;
                    }
                    _SwitchState(OrderFormMode.ConfirmOrder);
                    break;
                case OrderFormMode.EditOrder:
                    sError = m_aOrder.ValidateOrder(m_nOrderType);
                    if (sError != null)
                    {
                        MsgBox.ShowError(sError);
                        break;
                    }

                    // When saving is not allowed, SaveOrder is skipped, yet the mode still moves
                    // to ShowOrder.
                    if (m_aOrder.CanSaveOrder(m_nOrderType))
                    {
                        m_aOrder.SaveOrder(m_nOrderType);
                    }

                    _SwitchState(OrderFormMode.ShowOrder);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Closes with success false, so the completion callback receives Cancel.
        /// </summary>
        public void FormCancelled()
        {
            _CloseForm(false);
        }

        /// <summary>
        /// Recomputes the button state, including whether OK is enabled according to
        /// FormAcceptable.
        /// </summary>
        public void FormRevalidated()
        {
            _UpdateButtons();
        }

        public void FormModified()
        {
        }


        public ISubmitOrder SubmitOrderObject
        {
            get { return m_aOrder; }
        }

        public OutboxOrder OutboxOrder
        {
            get
            {
                return m_aOutboxOrder;
            }
        }

        public bool NeedsToClose
        {
            get
            {
                return m_fNeedsToClose;
            }
        }


        /// <summary>
        /// If setup is done and the form is still alive, only the fields are refilled. Otherwise
        /// the form is built when a window exists, or setup is left for ViewDidMoveToWindow.
        /// </summary>
        public void SetObject(ISubmitOrder aOrder)
        {
            this.m_aOrder = aOrder;
            if (m_fSetComplete && this.m_aForm != null && !this.m_aForm.WasDestroyed)
            {
                _FillIn();
            }
            else if (m_aOrder != null && Window != null)
            {
                _SetUp();
            }
        }

        public bool Success()
        {
            return m_fSuccess;
        }

        #endregion

        #region Methods - System.Windows.Forms.Form replacements

        /// <summary>
        /// Builds a resizable, closable panel sized to this view, with a minimum height of 150, and
        /// runs it modally. Inside an existing visible modal window it is shown as a sheet on that
        /// window, with a nested modal loop. Otherwise it runs as a standalone modal window. Either
        /// way, the callback gets Ok or Cancel from Success().
        /// </summary>
        internal void RunModal(Action<FormResult> aOnCompletion)
        {
            NSPanel aPanel = new Panel();
            aPanel.Title = m_aForm.FormTitle ?? String.Empty;
            aPanel.MinSize = new CGSize(Frame.Size.Width, 150);
            aPanel.StyleMask |= NSWindowStyle.Resizable | NSWindowStyle.Closable;
            aPanel.SetContentSize(Frame.Size);
            // Setting the content view places this view in the window, which triggers
            // ViewDidMoveToWindow and so _SetUp.
            aPanel.ContentView = this;

            // If a close was already requested, _CloseForm runs again with the stored success flag
            // and raises Close once more. A request made before Close had subscribers therefore
            // still stops the loop when the panel becomes key or a sheet ends.
            EventHandler aCheckforClosure = (o, e) =>
            {
                if (this.NeedsToClose)
                {
                    _CloseForm(this.m_fSuccess);
                }
            };

            aPanel.DidBecomeKey += aCheckforClosure;
            aPanel.DidEndSheet += aCheckforClosure;

            // Check whether we are inside an existing modal session
            if (NSApplication.SharedApplication.ModalWindow != null && NSApplication.SharedApplication.ModalWindow.IsVisible)
            {
                // Nested path: Close ends the inner loop that is started below.
                Close += (a, e) =>
                {
                    NSApplication.SharedApplication.StopModal();
                };

                NSWindow aModalParent = NSApplication.SharedApplication.ModalWindow;
                NSApplication aApplication = NSApplication.SharedApplication;
                aApplication.BeginSheet(aPanel, aModalParent);
                // Blocks until the Close handler calls StopModal.
                aApplication.RunModalForWindow(aPanel);
                // The handlers are removed before the form is destroyed, so later key or sheet
                // events cannot call _CloseForm again.
                aPanel.DidBecomeKey -= aCheckforClosure;
                aPanel.DidEndSheet -= aCheckforClosure;
                m_aForm.FormDestroy();
                aApplication.EndSheet(aPanel);
                aPanel.OrderOut(aPanel);
                if (aOnCompletion != null)
                {
                    aOnCompletion(this.Success() ? FormResult.Ok : FormResult.Cancel);
                }
            }
            else
            {
                // Standalone path: the stop code is 1 for success and 0 otherwise.
                Close += (a, e) =>
                {
                    NSApplication.SharedApplication.StopModalWithCode(this.Success() ? 1 : 0);
                };
                // Also covers the title bar close button. The form is destroyed and the loop
                // stopped, and m_fSuccess keeps its value, which is false unless _CloseForm had
                // set it.
                aPanel.WillClose += (o, e) =>
                {
                    aPanel.DidBecomeKey -= aCheckforClosure;
                    aPanel.DidEndSheet -= aCheckforClosure;
                    m_aForm.FormDestroy();
                    NSApplication.SharedApplication.StopModalWithCode(this.Success() ? 1 : 0);
                };

                // The returned code is not used; the callback's result comes from Success().
                int nResult = (int)NSApplication.SharedApplication.RunModalForWindow(aPanel);
                // Closing the panel raises WillClose, so the form is destroyed on this path as
                // well.
                aPanel.Close();
                aPanel.OrderOut(aPanel);
                if (aOnCompletion != null)
                {
                    aOnCompletion(this.Success() ? FormResult.Ok : FormResult.Cancel);
                }
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// SetView shows the buttons that belong to the mode. Save and Send are then enabled from
        /// the order's capabilities, and OK from FormAcceptable. An unknown mode returns before
        /// SetAcceptable is called.
        /// </summary>
        private void _UpdateButtons()
        {
            this.m_aControlBar.SetView(this.m_nState);

            switch (m_nState)
            {
                // Only OK matters in these modes; its enabled state is set after the switch.
                case OrderFormMode.NewOrder:
                case OrderFormMode.EditOrder:
                    break;
                case OrderFormMode.ConfirmOrder:
                    this.m_aControlBar.SaveButton.Enabled = m_aOrder.CanSaveOrder(m_nOrderType);
                    this.m_aControlBar.SendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);
                    break;
                case OrderFormMode.ShowOrder:
                    this.m_aControlBar.SendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);
                    break;
                case OrderFormMode.CancelOrder:
                    this.m_aControlBar.SendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);
                    break;
                default:
                    return;
            }

            this.m_aControlBar.SetAcceptable(this.m_aForm.FormAcceptable);
        }

        /// <summary>
        /// Runs once. The form gets the frame's height minus the bar's height and is placed at y
        /// equal to the bar's height, which in AppKit's bottom-up coordinates puts it above the
        /// bar. For example, a 300 high view with a bar of height h gets a form 300 minus h high
        /// starting at y = h.
        /// </summary>
        private void _SetUp()
        {
            if (m_fSetComplete)
            {
                return;
            }

            // Whether the form starts editable depends on the initial mode.
            bool fFormEnabled = FormOrderActivityStateHelpers.IsFormEnabledOnStartUp(this.m_nState);
            this.m_aForm.Create(fFormEnabled, new CGSize(this.Frame.Width, this.Frame.Height - this.m_aControlBar.Frame.Height), new FormToolbarComponentFactory());
            this.m_aForm.FullView.SetFrameOrigin(new CGPoint(0, this.m_aControlBar.Frame.Height));
            this.AddSubview(this.m_aForm.FullView);

            // The fields are filled before FormCreated is called. The mode switch comes after
            // both, because it reads FormAcceptable and sets FormEnabled on the now existing form.
            this._FillIn();       // Fill in any of the passed-in data
            this.m_aForm.FormCreated(this);

            this._SwitchState(this.m_nState);

            this._SetTitle();

            // The subscription is made after the first _SetTitle call, so later title changes
            // reach the window.
            this.m_aForm.FormTitleChanged += new EventHandler(this.Form_FormTitleChanged);
            this.m_fSetComplete = true;
        }

        /// <summary>
        /// Does nothing when there is no form or the form has been destroyed. It pushes the order
        /// into the fields and shows the print button only when the form can print this order.
        /// </summary>
        private void _FillIn()
        {
            if (m_aForm == null)
            {
                return;
            }

            if (m_aForm.WasDestroyed)
            {
                return;
            }

            m_aForm.FormFillIn(this.SubmitOrderObject);

            // Display Print Button only if the form can print the order
            bool fIsPrintAvailable = m_aForm.OnCanPrint(m_aOrder);
            this.m_aControlBar.SetPrintEnabled(fIsPrintAvailable);
        }

        /// <summary>
        /// Stores the success flag and the close request before raising Close. When Close has no
        /// subscribers, only the flags are stored, and the key or sheet checks in RunModal act on
        /// them later.
        /// </summary>
        private void _CloseForm(bool fSuccess)
        {
            this.m_fSuccess = fSuccess;
            this.m_fNeedsToClose = true;
            if (Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the mode, refreshes the buttons, then sets editability. NewOrder and EditOrder are
        /// editable, while ConfirmOrder, ShowOrder and CancelOrder are read-only. Any other value
        /// leaves FormEnabled as it was.
        /// </summary>
        private void _SwitchState(OrderFormMode nNewState)
        {
            this.m_nState = nNewState;
            this._UpdateButtons();

            switch (nNewState)
            {
                case OrderFormMode.NewOrder:
                    this.m_aForm.FormEnabled = true;
                    break;
                case OrderFormMode.EditOrder:
                    this.m_aForm.FormEnabled = true;
                    break;
                case OrderFormMode.ConfirmOrder:
                    this.m_aForm.FormEnabled = false;
                    break;
                case OrderFormMode.ShowOrder:
                    this.m_aForm.FormEnabled = false;
                    break;
                case OrderFormMode.CancelOrder:
                    this.m_aForm.FormEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Works only once the view is in a window; a null form title becomes an empty string.
        /// </summary>
        private void _SetTitle()
        {
            if (this.Window != null)
            {
                Window.Title = m_aForm.FormTitle ?? String.Empty;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Acts only in ConfirmOrder. When saving is allowed, it saves and closes with success;
        /// otherwise nothing happens.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (m_nState != OrderFormMode.ConfirmOrder)
            {
                return;
            }

            if (m_aOrder.CanSaveOrder(m_nOrderType))
            {
                m_aOrder.SaveOrder(m_nOrderType);
                this._CloseForm(true);
            }
        }

        /// <summary>
        /// The print check is repeated because the order may have changed since the button was laid
        /// out.
        /// </summary>
        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (m_aForm.OnCanPrint((object)m_aOrder))
            {
                m_aForm.OnPrint((object)m_aOrder);
            }
        }

        /// <summary>
        /// ConfirmOrder goes back to NewOrder for more editing, and ShowOrder moves to EditOrder.
        /// Other modes keep their mode. Focus then moves to the form's default component in every
        /// mode.
        /// </summary>
        private void EditButton_Click(object sender, EventArgs e)
        {
            switch (m_nState)
            {
                case OrderFormMode.ConfirmOrder:
                    this._SwitchState(OrderFormMode.NewOrder);
                    break;
                case OrderFormMode.ShowOrder:
                    this._SwitchState(OrderFormMode.EditOrder);
                    break;
            }

            this.m_aForm.SelectFormDefaultComponent();
        }

        private void Form_FormTitleChanged(object sender, EventArgs e)
        {
            this._SetTitle();
        }

        /// <summary>
        /// Clearing the first responder ends any edit in progress in a field before the submit.
        /// Only NewOrder and EditOrder submit, and the result comes back through FormSubmitted.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            this.Window.MakeFirstResponder(null);

            switch (m_nState)
            {
                case OrderFormMode.NewOrder:
                case OrderFormMode.EditOrder:
                    this.m_aForm.FormSubmit(false);
                    break;
            }
        }

        /// <summary>
        /// In EditOrder the changes are dropped by refilling the fields from the order and
        /// returning to ShowOrder. In the other listed modes the form closes with success false.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Window.MakeFirstResponder(null);

            switch (m_nState)
            {
                case OrderFormMode.EditOrder:
                    this.m_aForm.FormFillIn(this.m_aOrder);
                    this._SwitchState(OrderFormMode.ShowOrder);
                    break;
                case OrderFormMode.CancelOrder:
                case OrderFormMode.NewOrder:
                case OrderFormMode.ConfirmOrder:
                case OrderFormMode.ShowOrder:
                    this.FormCancelled();
                    break;
            }
        }

        /// <summary>
        /// Acts in ShowOrder, ConfirmOrder and CancelOrder. It validates, checks that submitting is
        /// allowed and submits into the outbox. The form closes with success only when an outbox
        /// order comes back; otherwise it stays open.
        /// </summary>
        private void SendButton_Click(object sender, EventArgs e)
        {
            switch (m_nState)
            {
                case OrderFormMode.ShowOrder:
                case OrderFormMode.ConfirmOrder:
                case OrderFormMode.CancelOrder:
                    {
                        string sError = m_aOrder.ValidateOrder(m_nOrderType);
                        if (sError != null)
                        {
                            MsgBox.ShowError(sError);
                            return;
                        }

                        if (!m_aOrder.CanSubmitOrder(m_nOrderType))
                        {
                            return;
                        }

                        // The field is assigned even when the result is null, in which case
                        // ShowOrderForm sends nothing.
                        this.m_aOutboxOrder = m_aOrder.SubmitOrder(m_aOutbox, this.m_nOrderType);
                        if (m_aOutboxOrder != null)
                        {
                            this._CloseForm(true);
                        }
                        break;
                    }
            }
        }

        #endregion
    }

    /// <summary>
    /// Bottom bar with seven buttons. Print, Send and Save sit at the left; Close, Cancel, OK and
    /// Edit sit at the right. It shows the subset that fits each mode and forwards the clicks as
    /// events.
    /// </summary>
    public sealed class OrderFormControllerButtonPanel : NSVisualEffectView
    {
        #region Constants
        private const float PADDING = 8;
        /// <summary>
        /// The margins and the fixed width feed the positions in _LayOutButtons. Actual button
        /// widths can be larger, because CreateButton widens buttons whose labels do not fit.
        /// </summary>
        private const float MARGINRIGHT = 16;
        private const float MARGINLEFT = 16;
        private const float BUTTONWIDTH = 100;
        #endregion

        #region Fields

        private NSButton m_aOKButton;
        private NSButton m_aCancelButton;
        private NSButton m_aSaveButton;
        private NSButton m_aEditButton;
        private NSButton m_aSendButton;
        private NSButton m_aCloseButton;
        private NSButton m_aPrintButton;
        #endregion


        #region Events

        internal event EventHandler OkButtonPressed;
        internal event EventHandler CancelButtonPressed;
        internal event EventHandler EditButtonPressed;
        internal event EventHandler SaveButtonPressed;
        internal event EventHandler SendButtonPressed;
        internal event EventHandler CloseButtonPressed;
        internal event EventHandler PrintButtonPressed;



        #endregion



        #region Life time
        /// <summary>
        /// The bar's height, taken from the shiny toolbar default and not scaled.
        /// </summary>
        private float TOOLBARHEIGHT = ShinyToolbar.DEFAULTHEIGHT;

        const float g_fIntialPaddingHeight = 5;
        const float g_fIntialPaddingRight = 14;
        const float g_fIntialPaddingLeft = 5;
        const float g_fButtonWidth = 100;
        const float g_fButtonHeight = 32;

        /// <summary>
        /// These sizes are scaled by the theme's font scale, so they grow with larger fonts.
        /// </summary>
        private float IntialPaddingHeight { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fIntialPaddingHeight); } }
        private float IntialPaddingRight { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fIntialPaddingRight); } }
        private float IntialPaddingLeft { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fIntialPaddingLeft); } }

        private static float g_fHeightBarView = Toolbar.DEFAULTHEIGHT;
        private float HeightBarView { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fHeightBarView); } }
        //	Button Settings properties 
        private float ButtonWidth { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fButtonWidth); } }
        private float ButtonHeight { get { return (float)AppThemeMac.Singleton.ScaleToFontScale(g_fButtonHeight); } }




        /// <summary>
        /// Sizes the bar to the given width and the toolbar height. On High Sierra or later it uses
        /// an inactive sidebar material. OK starts disabled until SetAcceptable is called, and
        /// Print starts hidden until SetPrintEnabled is called.
        /// </summary>
        public OrderFormControllerButtonPanel(nfloat fWidth, bool fOutboxSendImmediately)
        {
            //	Position and resize
            SetFrameSize(new CGSize(fWidth, TOOLBARHEIGHT));

            if (MacVersion.IsHighSierraOrHigher())
            {
                Material = NSVisualEffectMaterial.Sidebar;
                State = NSVisualEffectState.Inactive;
            }

            m_aEditButton = CreateButton(Txt.Get("OrderFormControllerButtonPanel_Edit"));
            m_aEditButton.Activated += new EventHandler(OnEditButtonPressed);
            // MinXMargin keeps a button's distance from the right edge when the bar widens.
            m_aEditButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

            m_aCancelButton = CreateButton(Txt.Get("OrderFormControllerButtonPanel_Cancel"));
            m_aCancelButton.Activated += new EventHandler(OnCancelPressed);
            m_aCancelButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

            m_aCloseButton = CreateButton(Txt.Get("OrderFormControllerButtonPanel_Close"));
            m_aCloseButton.Activated += new EventHandler(OnClosePressed);
            m_aCloseButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

            m_aOKButton = CreateButton(Txt.Get("OrderFormControllerButtonPanel_OK"));
            m_aOKButton.Enabled = false;
            m_aOKButton.Activated += new EventHandler(OnOKPressed);
            m_aOKButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

            m_aSaveButton = CreateButton(Txt.Get("OrderFormControllerButtonPanel_Save"));
            m_aSaveButton.Activated += new EventHandler(OnSavePressed);
            // MaxXMargin keeps the Save button anchored to the left edge.
            m_aSaveButton.AutoresizingMask = NSViewResizingMask.MaxXMargin;

            m_aPrintButton = CreateButton(FormIconsSourceCollection.Singleton.GetTemplate("FormImages.bin", "FormPrint"), Txt.Get("Print"));
            m_aPrintButton.Activated += new EventHandler(OnPrintPressed);
            m_aPrintButton.Hidden = true;
            // Command+P triggers Print while the button is shown.
            m_aPrintButton.KeyEquivalent = "p";
            m_aPrintButton.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            m_aPrintButton.AutoresizingMask = NSViewResizingMask.MaxXMargin;


            // The label says Send when orders go out at once, and Outbox when they are only
            // queued.
            string aButtonName = fOutboxSendImmediately
               ? Txt.Get("OrderFormControllerButtonPanel_Send")
               : Txt.Get("OrderFormControllerButtonPanel_Outbox");

            m_aSendButton = CreateButton(aButtonName);
            m_aSendButton.Activated += new EventHandler(OnSendPressed);
            m_aSendButton.AutoresizingMask = NSViewResizingMask.MaxXMargin;


            // Make some space
            _LayOutButtons();

            // Add buttons to the toolbar
            this.AddSubview(m_aPrintButton);
            this.AddSubview(m_aOKButton);
            this.AddSubview(m_aCancelButton);
            this.AddSubview(m_aSaveButton);
            this.AddSubview(m_aEditButton);
            this.AddSubview(m_aSendButton);
            this.AddSubview(m_aCloseButton);
            // WidthSizable lets the bar stretch with the controller's width.
            this.AutoresizingMask = NSViewResizingMask.WidthSizable;
        }
        #endregion

        #region Properties

        public NSButton OKButton { get { return m_aOKButton; } }

        public NSButton CancelButton { get { return m_aCancelButton; } }

        public NSButton SaveButton { get { return m_aSaveButton; } }

        public NSButton EditButton { get { return m_aEditButton; } }

        public NSButton SendButton { get { return m_aSendButton; } }

        public NSButton CloseButton { get { return m_aCloseButton; } }

        #endregion
        #region Methods
        /// <summary>
        /// Shrinks the image to a 16 by 16 template and shows it without a title. The button's
        /// frame is then set to its fitting size.
        /// </summary>
        private NSButton CreateButton(NSImage aImage, string sToolTip)
        {
            aImage = Image.Resize(aImage, new CGSize(16, 16));
            aImage.Template = true;

            NSButton aButton = new NSButton(new CGRect(0, 0, ButtonWidth, ButtonHeight));
            aButton.SetButtonType(NSButtonType.MomentaryPushIn);
            aButton.Image = aImage;
            aButton.ImagePosition = NSCellImagePosition.ImageOnly;
            aButton.BezelStyle = NSBezelStyle.Rounded;
            aButton.ToolTip = sToolTip;
            aButton.IgnoresMultiClick = true;
            aButton.SetFrameSize(aButton.FittingSize);
            return aButton;
        }

        /// <summary>
        /// The button starts at ButtonWidth by ButtonHeight and is widened to its fitting size only
        /// when the label needs more room; it is never narrowed.
        /// </summary>
        private NSButton CreateButton(string sLabel)
        {
            NSButton aButton = new NSButton();
            aButton.BezelStyle = NSBezelStyle.Rounded;
            aButton.Title = sLabel;
            aButton.Font = AppThemeMac.Singleton.GetFont(AppThemeFonts.Button);
            aButton.IgnoresMultiClick = true;
            aButton.SetFrameSize(new CGSize(ButtonWidth, ButtonHeight));
            aButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

            if (aButton.FittingSize.Width > aButton.Frame.Width)
            {
                // label is to long for button width
                aButton.SetFrameSize(aButton.FittingSize);
            }

            return aButton;
        }


        /// <summary>
        /// Hides every button, reveals the set for the mode, then lays them out again.
        /// _LayOutButtons resets Print's visibility from m_fPrintAvailable, so Print shows whenever
        /// printing is available, whatever the mode.
        /// </summary>
        internal void SetView(OrderFormMode aMode)
        {
            this.m_aOKButton.Hidden = true;
            this.m_aCancelButton.Hidden = true;
            this.m_aEditButton.Hidden = true;
            this.m_aCloseButton.Hidden = true;
            this.m_aSendButton.Hidden = true;
            this.m_aSaveButton.Hidden = true;
            this.m_aPrintButton.Hidden = true;
            switch (aMode)
            {
                case OrderFormMode.CancelOrder:
                    this.m_aCancelButton.Hidden = false;
                    this.m_aSendButton.Hidden = false;
                    this.m_aPrintButton.Hidden = false;
                    break;
                case OrderFormMode.NewOrder:
                    this.m_aOKButton.Hidden = false;
                    this.m_aCancelButton.Hidden = false;
                    break;
                case OrderFormMode.ConfirmOrder:
                    this.m_aEditButton.Hidden = false;
                    this.m_aCancelButton.Hidden = false;
                    this.m_aSaveButton.Hidden = false;
                    this.m_aSendButton.Hidden = false;
                    this.m_aPrintButton.Hidden = false;
                    break;
                case OrderFormMode.EditOrder:
                    this.m_aOKButton.Hidden = false;
                    this.m_aCancelButton.Hidden = false;
                    break;
                case OrderFormMode.ShowOrder:
                    this.m_aEditButton.Hidden = false;
                    this.m_aSendButton.Hidden = false;
                    this.m_aCloseButton.Hidden = false;
                    this.m_aPrintButton.Hidden = false;
                    break;
            }

            _LayOutButtons();
        }

        /// <summary>
        /// Only OK depends on whether the form is acceptable.
        /// </summary>
        public void SetAcceptable(bool fAcceptable)
        {
            this.m_aOKButton.Enabled = fAcceptable;
        }



        #endregion

        #region Event Handlers
        #region Send Button
        /// <summary>
        /// Each forwarder passes the bar itself as sender and does nothing when the event has no
        /// subscribers.
        /// </summary>
        private void OnSendPressed(object sender, EventArgs e)
        {
            if (this.SendButtonPressed != null)
            {
                this.SendButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Save Button
        private void OnSavePressed(object sender, EventArgs e)
        {
            if (this.SaveButtonPressed != null)
            {
                this.SaveButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Print Button
        private void OnPrintPressed(object sender, EventArgs e)
        {
            if (this.PrintButtonPressed != null)
            {
                this.PrintButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Edit Button
        private void OnEditButtonPressed(object sender, EventArgs e)
        {
            if (EditButtonPressed != null)
            {
                EditButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Cancel Button
        private void OnCancelPressed(object sender, EventArgs e)
        {
            if (CancelButtonPressed != null)
            {
                CancelButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region OK Button
        private void OnOKPressed(object sender, EventArgs e)
        {
            if (OkButtonPressed != null)
            {
                OkButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Close Button
        private void OnClosePressed(object sender, EventArgs e)
        {
            if (CloseButtonPressed != null)
            {
                CloseButtonPressed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set by SetPrintEnabled. It decides both whether Print is visible and whether the left
        /// group is shifted by Print's width.
        /// </summary>
        private bool m_fPrintAvailable;
        public void SetPrintEnabled(bool fEnabled)
        {
            m_fPrintAvailable = fEnabled;
            _LayOutButtons();
        }

        /// <summary>
        /// Centres the buttons vertically using the Edit button's height. From the left, Print sits
        /// at MARGINLEFT when it is available, Send follows it, and Save follows Send. From the
        /// right, the close slot is at the bar's width minus 116, and the cancel slot is 100 to its
        /// left. For a bar 620 wide, that puts the close slot at x 504 and the cancel slot at x
        /// 404.
        /// </summary>
        private void _LayOutButtons()
        {
            nfloat fTop = Frame.Height / 2 - m_aEditButton.Frame.Height / 2;
            nfloat fPrintLeft = MARGINLEFT;
            if (m_fPrintAvailable)
            {
                CGPoint aPrintOrigin = new CGPoint(fPrintLeft, fTop);
                m_aPrintButton.SetFrameOrigin(aPrintOrigin);
                fPrintLeft += m_aPrintButton.Frame.Width;
            }
            m_aPrintButton.Hidden = !m_fPrintAvailable;

            var aSendOrigin = new CGPoint(fPrintLeft, fTop);

            nfloat fSendWidth = BUTTONWIDTH;
            // A hidden Send still reserves BUTTONWIDTH, so Save's position does not depend on
            // Send's label.
            if (!m_aSendButton.Hidden)
            {
                fSendWidth = m_aSendButton.Frame.Width;
            }

            var aSaveOrigin = new CGPoint(aSendOrigin.X + fSendWidth, fTop);
            var aCloseOrigin = new CGPoint(this.Frame.Width - BUTTONWIDTH - MARGINRIGHT, fTop);
            var aCancelOrigin = new CGPoint(aCloseOrigin.X - BUTTONWIDTH, fTop);

            // OK and Edit take the close slot unconditionally. Cancel and Close move into that
            // slot only when both OK and Edit are hidden, which frees it.
            m_aOKButton.SetFrameOrigin(aCloseOrigin);
            m_aEditButton.SetFrameOrigin(aCloseOrigin);
            if (m_aOKButton.Hidden && m_aEditButton.Hidden)
            {
                m_aCancelButton.SetFrameOrigin(aCloseOrigin);
                m_aCloseButton.SetFrameOrigin(aCloseOrigin);
            }
            else
            {
                m_aCancelButton.SetFrameOrigin(aCancelOrigin);
                m_aCloseButton.SetFrameOrigin(aCancelOrigin);
            }


            m_aSendButton.SetFrameOrigin(aSendOrigin);
            m_aSaveButton.SetFrameOrigin(aSaveOrigin);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// This class provides theme features for the forms modules
    /// </summary>
    public static class BankingTheme
    {
        #region Fields
        /// <summary>
        /// Public mutable layout spacings for the forms.
        /// </summary>
        public static nfloat VMargin = 16;
        public static nfloat HMargin = 24;
        public static nfloat VPadding = 8;
        public static nfloat HPadding = 8;
        #endregion

        /// <summary>
        /// Alpha applied to a colour to ghost it.
        /// </summary>
        private static float GHOSTEDALPHA = 0.4f;   // Alpha value for colour, to ghost it
        private static string FontFamily = NSFont.SystemFontOfSize(12).FamilyName;  // We use the system standard for the time being
        private static string FontFamilyBold = NSFont.BoldSystemFontOfSize(12).FamilyName;  // We use the system standard for the time being

        #region Methods


        /// <summary>
        /// A balance of zero counts as positive and gets the plus colour. When ghosted, the
        /// colour's alpha becomes 0.4.
        /// </summary>
        public static NSColor GetBalanceColor(decimal dBalance, bool fGhosted = false)
        {
            NSColor aColor = (dBalance >= 0)
                ? AppThemeMac.Singleton.ShinyColorTextPlusAmount
                : AppThemeMac.Singleton.ShinyColorTextMinusAmount;

            if (fGhosted)
            {
                aColor = aColor.ColorWithAlphaComponent(GHOSTEDALPHA);
            }

            return aColor;
        }
        #endregion
    }	

    /// <summary>
    /// Provides general helpers for the banking forms
    /// </summary>
    public static class BankingFormsHelper
    {
        #region Fields

        /// <summary>
        /// Process-wide window reference that stays set until Dispose clears it.
        /// </summary>
        static NSWindow g_aMainWindow = null;// static field to store the assemblies window
        public static NSWindow MainWindow
        {
            get
            {
                return g_aMainWindow;
            }
            set
            {
                g_aMainWindow = value;
            }
        }
        #endregion

        /// <summary>
        /// Only clears the stored window reference.
        /// </summary>
        public static void Dispose()
        {
            g_aMainWindow = null;
        }
    }
}
