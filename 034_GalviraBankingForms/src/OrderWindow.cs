using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Windows;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Modal window that displays a BankForm form in a dicrete, detached window.
	/// </summary>
	public partial class OrderWindow : Window, IFormController, IPrintMenuCallback
	{
		//- Private Data ------------------------------
		private PrintMenuButton m_aPrintButton;
		private FormPanelImpl m_aForm;
		private IBankingFormHost m_aParentBankingFormHost;
		private Outbox m_aOutbox;
		private ISubmitOrder m_aOrder;
		private OutboxOrderType m_nOrderType;
		/// <summary>
		/// Current state of the mode machine: New leads to Confirm, Edit leads to Show, and the
		/// Edit button or F2 goes back again. Only _SetupEditMode should change it, so that the
		/// buttons follow the mode.
		/// </summary>
		private OrderFormMode m_nMode;
		private bool m_fPrintable;
		private bool m_fSendImmediately;

		//- Constructor -------------------------------

		public OrderWindow()
		{
			// Design Time Initialization
			InitializeComponent();

			// Register global accelerator keys
			AccessKeyManager.Register("\x1b", m_aCancelButton);	// Esc
		}

		//- IFormController Implementation --------------

		/// <summary>
		/// Show the specified FormPanel in a modal window.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-10-01		Adapted from SubfinForms WizardWindow.
		/// </history>
		public bool ShowOrder(	Window aOwnerWindow,
								IBankingFormHost aParentBankingFormHost,
								FormPanelImpl aForm, 
								Outbox aOutbox,
								ISubmitOrder aOrder,
								OutboxOrderType nOrderType,
								OrderFormMode nMode)
		{
			m_aForm = aForm;
			m_aParentBankingFormHost = aParentBankingFormHost;
			m_aOutbox = aOutbox;
			m_aOrder = aOrder;
			m_nOrderType = nOrderType;
			m_nMode = nMode;
			// Worked out once per display; CanPrint also requires a read-only mode.
			m_fPrintable = aForm.FormPrintable(aOrder);
			// Read once, so a change to the setting while the window is open does not affect the
			// Send caption or behaviour.
			m_fSendImmediately = aOutbox.Model.Settings.OutboxSendImmediately;

			// Set CommandBar button captions
			this.m_aSendButton.Content = (m_fSendImmediately) 
											? Txt.Get("OrderForm_Send") : Txt.Get("OrderForm_Outbox");
			this.m_aSaveButton.Content = Txt.Get("OrderForm_Save");
			this.m_aEditButton.Content = Txt.Get("OrderForm_Edit");
			this.m_aOKButton.Content = Txt.Get("OrderForm_OK");
			this.m_aCancelButton.Content = Txt.Get("OrderForm_Cancel");


			//- Volatile UI Initialization - setting of localized resources
			m_aPrintButton = new PrintMenuButton(this);
			m_aPrintButton.Margin = new Thickness(16,0,0,0);
			m_aPrintButton.HorizontalAlignment = HorizontalAlignment.Left;
			m_aPrintButton.VerticalAlignment = VerticalAlignment.Center;
			m_aPrintButton.Height = 24;
			m_aPrintButton.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
			m_aCommandPanel.Children.Add(m_aPrintButton);


			//- Create the form
			aForm.FormCreate(this, this.m_aFormContainer, null);
            // Must run after FormCreate, because it sets FormEnabled on the form, and before
            // FormFillIn.
            _SetupEditMode(m_nMode);

            // Fill-in form with model and current model data
            aForm.FormFillIn(m_aOrder);

			// Tell form it has finished loading
			aForm.FormCreated(this);

			// Update form banner
			if (aForm.FormBanner != null)
				this.m_aCaptionGrid.Background = aForm.FormBanner.Background;

			// Set window title
			this.Title = aForm.FormTitle ?? String.Empty;

			// Position and size window
			this.MaxHeight = SystemParameters.WorkArea.Height;

			// Subscribe to title change events
			aForm.FormTitleChanged += Form_FormTitleChanged;

			// Show window
			bool? fResult = FormWindows.ShowDialog(this, aOwnerWindow);

			// Unsubscribe title change event
			aForm.FormTitleChanged -= Form_FormTitleChanged;

			// Perform final clean up of form
			aForm.FormDestroy();

			// Release active form
			m_aForm = null;
			
			// Indicate whether OK was selected
			return fResult ?? false;
		}

		/// <summary>
		/// Called by FormPanel when the form has been revalidated.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-08-01		Revised.
		/// </history>
		public void FormRevalidated()
		{
            // Update the UI
            _UpdateButtons();
		}

		/// <summary>
		/// Called by FormPanel when the form has been modified.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-08-01		Revised.
		/// </history>
		public void FormModified()
		{
			// Empty Method Body (Intentionally Blank)!
		}

		/// <summary>
		/// Called by form when user clicks OK button. Validate the order and
		/// switch the form into confirm or show mode.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-10-01		Adapted from SubfinForms WizardWindow.
		/// </history>
		public void FormSubmitted()
		{
            // Validate the order
            string sValidationMessage = m_aOrder.ValidateOrder(m_nOrderType);

            // A non-null message means the order is invalid; the form stays in its editable mode.
            if (sValidationMessage != null)
            {
                Windows.ShinyMessageBox.Show(this, sValidationMessage, Title);
                return;
            }

            // The window stays open in every case; only Send, Save or Cancel close it.
            switch (m_nMode)
            {
                case OrderFormMode.NewOrder:
                    // Freeze in confirm mode
                    _SetupEditMode(OrderFormMode.ConfirmOrder);                    
                    break;

                case OrderFormMode.EditOrder:
                    // Save changes if order is already saved
                    if (m_aOrder.CanSaveOrder(m_nOrderType))
                    {
                        // Edits to an order that can already be saved are written back at once,
                        // before switching to read-only Show mode.
                        m_aOrder.SaveOrder(m_nOrderType);
                    }
                    // Freeze in confirm mode
                    _SetupEditMode(OrderFormMode.ShowOrder);
                    break;
            }
            // Form window will remain open until order is sent or saved, 
            // or canceled.
        }

		/// <summary>
		/// Called by form when user clicks Cancel button. Close the modal.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-10-01		Adapted from SubfinForms WizardWindow.
		/// </history>
		public void FormCancelled()
		{
			// Close the modal
			this.Close();
		}


		//- Window Overrides --------------------------

		/// <summary>
		/// M:Application.Activated(). Manually force windows focus to transfer from
		/// native Windows via host pane. It doesn't seem to happen automatically.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2010-08-01		Revised.
		/// </history>
		protected override void OnActivated(EventArgs e)
		{
			// Manually force focus to window
			this.Focus();

			// Continue event processsing
			base.OnActivated(e);
		}

		/// <summary>
		/// M:Window.OnKeyDown()
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			//- Handle F2 - Edit
			if (e.Key == Key.F2)
			{
				// F2 goes through the same path as the Edit button, so it does nothing in modes
				// where Edit is hidden.
				EditButton_Click(this, EventArgs.Empty);
				e.Handled = true;
			}

			//- Pass down
			base.OnKeyDown(e);
		}


		//- Event Handlers ----------------------------

		/// <summary>
		/// Form title has changed.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-11-20		Started.
		/// </history>
		private void Form_FormTitleChanged(object sender, EventArgs e)
		{
			// Update window title
			this.Title = m_aForm.FormTitle ?? String.Empty;
		}

		/// <summary>
		/// Send Button clicked by user. Submit the order and close the modal.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-11-02		Revised.
		/// </history>
		private void SendButton_Click(object sender, RoutedEventArgs e)
		{
            switch (m_nMode)
            {
                // Send only acts in read-only modes; the order is checked again before it is
                // submitted.
                case OrderFormMode.ConfirmOrder:
                case OrderFormMode.ShowOrder:
                case OrderFormMode.CancelOrder:
                    // Validate the order
                    string sValidationMessage = m_aOrder.ValidateOrder(m_nOrderType);

                    if (sValidationMessage != null)
                    {
                        Windows.ShinyMessageBox.Show(this, sValidationMessage, Title);
                        return;
                    }
                    // Submit and close the window
                    if (m_aOrder.CanSubmitOrder(m_nOrderType))
                    {
                        var aOutboxOrder = m_aOrder.SubmitOrder(m_aOutbox, m_nOrderType);
                        if (aOutboxOrder != null)
                        {
                            // Setting DialogResult closes the modal and makes ShowOrder return
                            // true.
                            DialogResult = true;

                            // Send immediately, in parallel
                            if (m_fSendImmediately)
                            {
                                // Sending starts only after the order has been queued in the
                                // outbox; when the setting is off the order just stays in the
                                // outbox.
                                Banking.SendOrder(m_aParentBankingFormHost, aOutboxOrder);
                            }
                        }
                    }
                    break;
            }
        }

		/// <summary>
		/// Save Button clicked by user. Save the order and close the modal.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-11-17		Revised.
		/// </history>
		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Save only acts in Confirm mode, the only mode that shows the Save button.
			if (m_nMode == OrderFormMode.ConfirmOrder)
			{
                // Save and close the window
                if (m_aOrder.CanSaveOrder(m_nOrderType))
				{
					m_aOrder.SaveOrder(m_nOrderType);
					this.DialogResult = true;
				}
			}
		}

		/// <summary>
		/// OK Button clicked by user. Submit the form.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-11-17		Started.
		/// </history>
		private void OKButton_Click(object aSender, EventArgs e)
		{
			switch (m_nMode)
			{
				case OrderFormMode.NewOrder:
				case OrderFormMode.EditOrder:
					// Finish form
					m_aForm.FormSubmit(false);
					break;
			}
		}

		/// <summary>
		/// Form Cancel button clicked by user. Close the modal.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-11-17		Revised.
		/// </history>
		private void CancelButton_Click(object sender, EventArgs e)
		{
			// Cancel the form
			switch (m_nMode)
			{
				// Discards edits by filling the form in again from the order, then goes back to
				// Show mode without closing.
				case OrderFormMode.EditOrder:
					// Cancel edits and return to ShowOrder
		            m_aForm.FormFillIn(m_aOrder);
					_SetupEditMode(OrderFormMode.ShowOrder);
					break;

				case OrderFormMode.NewOrder:
				case OrderFormMode.ConfirmOrder:
				case OrderFormMode.ShowOrder:
				case OrderFormMode.CancelOrder:
					FormCancelled();
					break;
			}
		}

		/// <summary>
		/// Edit button clicked by user. 
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		private void EditButton_Click(object sender, EventArgs e)
		{
			switch (m_nMode)
			{
				case OrderFormMode.ConfirmOrder:
					_SetupEditMode(OrderFormMode.NewOrder);
					break;

				case OrderFormMode.ShowOrder:
					_SetupEditMode(OrderFormMode.EditOrder);
					break;

			}
		}


		/// <summary>
		/// CanPrint?
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		private void CommandPrint_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enable print only if the order can be printed
			e.CanExecute = this.CanPrint;
			e.Handled = true;
		}

		/// <summary>
		/// Print.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		private void CommandPrint_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Print();
			e.Handled = true;
		}

		/// <summary>
		/// Print preview.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		private void CommandPrintPreview_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.PrintPreview();
			e.Handled = true;
		}


		//- Private Methods -------------------------

		/// <summary>
		/// Setup UI state by edit mode.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-12		Started.
		/// </history>
		private void _SetupEditMode(OrderFormMode nMode)
		{
			// Save mode
			m_nMode = nMode;

			// Determin if editable
			switch (nMode)
			{
				// New and Edit modes show only OK and Cancel on an enabled form; print, send, save
				// and edit stay hidden until the order is confirmed.
				case OrderFormMode.NewOrder:
					m_aPrintButton.Visibility = Visibility.Collapsed;
					m_aSendButton.Visibility = Visibility.Collapsed;
					m_aSendButton.IsEnabled = false;
					m_aSaveButton.Visibility = Visibility.Collapsed;
					m_aSaveButton.IsEnabled = false;
					m_aEditButton.Visibility = Visibility.Collapsed;
					m_aOKButton.Visibility = Visibility.Visible;
					m_aCancelButton.Content = Txt.Get("OrderForm_Cancel");
					m_aForm.FormEnabled = true;
                    break;

                case OrderFormMode.EditOrder:
					m_aPrintButton.Visibility = Visibility.Collapsed;
					m_aSendButton.Visibility = Visibility.Collapsed;
					m_aSendButton.IsEnabled = false;
					m_aSaveButton.Visibility = Visibility.Collapsed;
					m_aSaveButton.IsEnabled = false;
					m_aEditButton.Visibility = Visibility.Collapsed;
					m_aOKButton.Visibility = Visibility.Visible;
					m_aCancelButton.Content = Txt.Get("OrderForm_Cancel");
					m_aForm.FormEnabled = true;
                    break;

                case OrderFormMode.ConfirmOrder:
					m_aPrintButton.Visibility = (this.CanPrint)
													? Visibility.Visible : Visibility.Collapsed;
					m_aSendButton.Visibility = Visibility.Visible;
					// Send is always visible in read-only modes but is disabled when the order
					// cannot be submitted.
					m_aSendButton.IsEnabled = m_aOrder.CanSubmitOrder(m_nOrderType);
					m_aSaveButton.Visibility = (m_aOrder.CanSaveOrder(m_nOrderType)) 
													? Visibility.Visible : Visibility.Collapsed;
					m_aSaveButton.IsEnabled = m_aOrder.CanSaveOrder(m_nOrderType);
					m_aEditButton.Visibility = Visibility.Visible;
					m_aOKButton.Visibility = Visibility.Collapsed;
					m_aCancelButton.Content = Txt.Get("OrderForm_Cancel");
					m_aForm.FormEnabled = false;
					break;

				case OrderFormMode.ShowOrder:
					m_aPrintButton.Visibility = (this.CanPrint)
													? Visibility.Visible : Visibility.Collapsed;
					m_aSendButton.Visibility = Visibility.Visible;
					m_aSendButton.IsEnabled = m_aOrder.CanSubmitOrder(m_nOrderType);
					m_aSaveButton.Visibility = Visibility.Collapsed;
					m_aSaveButton.IsEnabled = false;
					m_aEditButton.Visibility = Visibility.Visible;
					m_aOKButton.Visibility = Visibility.Collapsed;
					// In Show mode the button reads Close, since nothing is pending.
					m_aCancelButton.Content = Txt.Get("OrderForm_Close");
					m_aForm.FormEnabled = false;
					break;

				case OrderFormMode.CancelOrder:
					m_aPrintButton.Visibility = (this.CanPrint) 
													? Visibility.Visible : Visibility.Collapsed;
					m_aSendButton.Visibility = Visibility.Visible;
					m_aSendButton.IsEnabled = m_aOrder.CanSubmitOrder(m_nOrderType);
					m_aSaveButton.Visibility = Visibility.Collapsed;
					m_aSaveButton.IsEnabled = false;
					m_aEditButton.Visibility = Visibility.Collapsed;
					m_aOKButton.Visibility = Visibility.Collapsed;
					m_aCancelButton.Content = Txt.Get("OrderForm_Cancel");
					m_aForm.FormEnabled = false;
					break;
			}

            // Refreshes the OK button state for the new mode.
            _UpdateButtons();
		}


        // Update the UI state
        private void _UpdateButtons()
        {
            switch (m_nMode)
            {
                case OrderFormMode.NewOrder:
                case OrderFormMode.EditOrder:
                    // OK is enabled in editable modes only when the form reports it is acceptable.
                    m_aOKButton.IsEnabled = m_aForm.FormAcceptable;
                    break;

                case OrderFormMode.CancelOrder:
                default:
                    m_aOKButton.IsEnabled = false;
                    break;
            }
        }


		//- Printer command button setup ---------------

		/// <summary>
		/// Determin if current order is printable.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-10		Revised.
		/// </history>
		public bool CanPrint
		{
			// Also used by the Print and PrintPreview command bindings, so those commands turn off
			// while editing.
			get
			{
				// We can print of form is enabled to print, and we are not editing the form
				return m_fPrintable && (m_nMode == OrderFormMode.ShowOrder
								     || m_nMode == OrderFormMode.ConfirmOrder
                                     || m_nMode == OrderFormMode.CancelOrder);
			}
		}

		/// <summary>
		/// Print to dialog.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-10		Revised.
		/// </history>
		public void Print()
		{
			m_aForm.Print(m_aOrder);
		}

		/// <summary>
		/// Print to permanent preview file.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2013-10-10		Revised.
		/// </history>
		public void PrintPreview()
		{
			m_aForm.PrintPreview(m_aOrder);
		}

		/// <summary>
		/// Print to PDF file.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2016-10-26		Revised.
		/// </history>
		public void PrintPDF()
		{
			m_aForm.PrintPDF(m_aOrder);
		}
	}

}
