/*
 * Implements the payer entry field for Mac as a text field with a mandatory marker and an
 * accessory button. Typed text goes through the base TextInput filter, and the payer list is then
 * rebuilt into an auto-complete popover anchored to the field. Arrow keys and Return reach that
 * popover through the field's command-selector hook. The accessory button opens a larger picker in
 * a child window beside the form. Both pickers end in OnPayerSelected, and typing, losing focus,
 * disabling or disposing closes the larger picker.
 */
using System;
using System.Collections.Generic;

using AppKit;

using CoreFoundation;

using CoreGraphics;

using Foundation;

using ObjCRuntime;

using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.Forms;
using Galvira.Mac;

namespace Galvira.BankingForms
{
	public class PayerComponentImpl : PayerComponent
	{
		public PayerComponentImpl(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
		{
			// The popover starts with an empty list, and UpdatePopover fills it later.
			m_aTextField = FormComponentFactoryImpl.CreateTextField();
			m_aAutoCompletePopover = PayerAutoCompletePopover.CreatePopover(m_aTextField, new PayerWrapper[0]);
			m_aMandatoryButton = CreateMandatoryButton();
			m_aAccessoryButton = CreateAccessoryButton(FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton, "Payee"));
			m_aAccessoryButton.Hidden = false;
			m_aAccessoryButton.AccessibilityTitle = Txt.Get("PayeeComponentImpl_AccessoryButton");

			SetComponentView(m_aTextField, m_aMandatoryButton, m_aAccessoryButton);
			SetUpMandatoryButton(m_aMandatoryButton);

			// VoiceOver state is read once, here, and only on High Sierra or later. While it is
			// set, UpdatePopover never shows the auto-complete popover.
			if (MacVersion.IsHighSierraOrHigher())
				m_fVoiceoverEnabled = AppKit.NSWorkspace.SharedWorkspace.VoiceOverEnabled;

			// Text
			m_aTextField.Changed += TextField_Changed;
			// Sends key commands such as arrows and Return through handleCommandSelectors before
			// the field handles them itself.
			m_aTextField.DoCommandBySelector = handleCommandSelectors;
			m_aTextField.EditingEnded += TextField_LostFocus;

			// AutoComplete
			m_aAutoCompletePopover.ContentViewController.PayerChanged += PopupAutoCompeleteChanged;

			// Button
			m_aAccessoryButton.Activated += AccessoryButton_Clicked;

			SetAccessibilty();
		}

		protected override void Dispose(bool fDisposing)
		{
			// Detaches the handlers attached in the constructor and closes the large picker before
			// the base disposes.
			if (m_aTextField != null)
			{
				// dispose managed state (managed objects).
				m_aTextField.Changed -= TextField_Changed;
				m_aTextField.DoCommandBySelector = null;
				m_aTextField.EditingEnded -= TextField_LostFocus;
			}
			if (m_aAutoCompletePopover != null && m_aAutoCompletePopover.ContentViewController != null)
				m_aAutoCompletePopover.ContentViewController.PayerChanged -= PopupAutoCompeleteChanged;
			if (m_aAutoCompletePopover != null)
				m_aAccessoryButton.Activated -= AccessoryButton_Clicked;

			_CloseBigPayeePicker();

			base.Dispose(fDisposing);
		}

		protected override void SetInput(string sInputText)
		{
			// A null input is shown as an empty field.
			m_aTextField.StringValue = sInputText ?? string.Empty;
			SetReadOnlyValue(FormComponentView.ReadOnlyView);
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
				m_aTextField.Window.MakeFirstResponder(m_aTextField);
		}

		public override nfloat GetComponentHeight()
		{
			// Fits the text field to its content first, so the base height calculation sees its
			// current size.
			m_aTextField.SizeToFit();
			return base.GetComponentHeight();
		}

		public override void SelectPayer(Payer aPayee)
		{
			OnPayerSelected(new PayerEventArgs(aPayee));
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);

			m_aTextField.Editable = EffectiveEnabled;
			m_aAccessoryButton.Enabled = EffectiveEnabled;
			// The button is hidden whenever the component is invisible or disabled. For example, a
			// visible but disabled component gives Hidden = true, and OnVisibleChanged applies the
			// same rule.
			m_aAccessoryButton.Hidden = Visible == false ? true : EffectiveEnabled == false;

			_CloseBigPayeePicker();
		}


		public override NSButton GetAccessoryButton()
		{
			return m_aAccessoryButton;
		}

		public override NSView GetControl()
		{
			return this.m_aTextField;
		}

		protected override void SetAccessibilty()
		{
			base.SetAccessibilty();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			m_aAccessoryButton.Hidden = Visible == false ? true : EffectiveEnabled == false;
			Form.Layout();
			base.OnVisibleChanged(e);
		}


		private NSTextField m_aTextField;
		private NSButton m_aMandatoryButton;
		private NSButton	m_aAccessoryButton;

		/// <summary>
		/// Non-null only while the large picker window is open; that window's WillClose handler
		/// resets it to null.
		/// </summary>
		private PayerPickerController m_aPayeePickerController;
		/// <summary>
		/// Set while UpdatePopover shows the popover, so TextField_LostFocus ignores the focus loss
		/// that showing it causes.
		/// </summary>
		private bool m_fShowingPop = false;
		private bool m_fVoiceoverEnabled;

		// popover
		private PayerAutoCompletePopover.PayerPopover m_aAutoCompletePopover;


		#region Auto complete

		/// <summary>
		/// Runs after each text change. Non-empty editor text lists FilteredPayers, while empty
		/// text lists all Payers. The popover update is queued on the main queue, so it runs after
		/// the current text-change handling returns.
		/// </summary>
		public void handleTextDidChange(NSNotification obj)
		{
			// Close the big payee picker when we start typing
			_CloseBigPayeePicker();

			var aEditor = (obj.UserInfo.ObjectForKey(new NSString("NSFieldEditor")) as NSTextView);

			// Update the PayeePopover
			bool fShowNoPayee =
				!String.IsNullOrEmpty(aEditor.Value); // editor isn't empty

			bool fIncludePaste = !fShowNoPayee;
			PayerWrapper[] vFilteredPayees = GetPayers(fShowNoPayee, fIncludePaste);
			DispatchQueue.MainQueue.DispatchAsync(() =>
			                                      {
				                                      UpdatePopover(vFilteredPayees);
			                                      });
		}

		/// <summary>
		/// Returns wrapped payers and never null. With no Payers it returns an empty array. When
		/// fFilter is set it uses FilteredPayers instead, and a null filtered list also yields an
		/// empty array.
		/// </summary>
		private PayerWrapper[] GetPayers(bool fFilter, bool fIncludePaste)
		{
			if (Payers == null)
			{
				return new PayerWrapper[0];
			}
			List<PayerWrapper> aAllPayees = new List<PayerWrapper>();
			Payer[] aPayees = fFilter ? FilteredPayers : Payers;
			if (aPayees == null)
			{
				aPayees = new Payer[]{ };
			}
			foreach (var aPayee in aPayees)
			{
				aAllPayees.Add(new PayerWrapper(aPayee));
			}
			var vFilteredPayees = aAllPayees.ToArray();
			return vFilteredPayees;
		}

		/// <summary>
		/// Does nothing while VoiceOver is on. Otherwise it loads the list and preselects the first
		/// entry. A hidden popover is widened to the field's width and shown at the field's MaxY
		/// edge, and an empty list closes the popover instead.
		/// </summary>
		private void UpdatePopover(PayerWrapper[] vFilteredPayees)
		{
			if (m_fVoiceoverEnabled)
				return;
			
			if (vFilteredPayees == null)
			{
				vFilteredPayees = new PayerWrapper[]{ };
			}

			if (m_aAutoCompletePopover == null || m_aAutoCompletePopover.ContentViewController == null)
				return;
			
			m_aAutoCompletePopover.ContentViewController.SetPayers(vFilteredPayees);

			if (vFilteredPayees.Length > 0)
			{
				m_aAutoCompletePopover.ContentViewController.SetPayer(vFilteredPayees[0]);

				if (m_aAutoCompletePopover.Shown == false)
				{
					m_fShowingPop = true;
					m_aAutoCompletePopover.ContentSize = new CGSize(m_aTextField.Frame.Width, m_aAutoCompletePopover.ContentSize.Height);
					m_aAutoCompletePopover.Show(new CGRect(), m_aTextField, NSRectEdge.MaxYEdge); // This steals focus so:
					// When MacVersion.IsVersion(13, 1, 0) holds, first-responder status is handed
					// back to the field explicitly. The caret is then placed after the last
					// character so typing continues at the end.
					if (MacVersion.IsVersion(13, 1, 0))
					{
						m_aTextField.Window.MakeFirstResponder(m_aTextField);
					}
					if (m_aTextField != null && m_aTextField.CurrentEditor != null)
					{
						m_aTextField.CurrentEditor.SelectedRange = new NSRange((nint)this.m_aTextField.StringValue.Length, (nint)0);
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
		/// Intercepts moveDown:, moveUp: and insertNewline: for the popover. A command those
		/// handlers don't consume is performed on the text view if it responds to it. It then
		/// counts as handled only when the text view's window is not the application's modal
		/// window.
		/// </summary>
		private bool handleCommandSelectors(NSControl control, NSTextView textView, Selector commandSelector)
		{
			bool fHandled = false;

			if (commandSelector.Name == "moveDown:")
			{
				fHandled = OnMoveDown();
				if (fHandled)
					return fHandled;
			}
			if (commandSelector.Name == "moveUp:")
			{
				fHandled = OnMoveUp();
				if (fHandled)
					return fHandled;
			}
			if (commandSelector.Name == "insertNewline:")
			{
				fHandled = OnEnter();
				if (fHandled)
					return fHandled;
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

		/// <summary>
		/// When the popover is hidden, Down arrow opens it, using the same filtered-or-all rule as
		/// typing. With no payers it returns false so the key falls through; otherwise it moves the
		/// popover selection down.
		/// </summary>
		private bool OnMoveDown()
		{
			if (m_aAutoCompletePopover.Shown == false)
			{
				bool fShowNoPayee = !String.IsNullOrEmpty(m_aTextField.StringValue); // editor isn't empty
				bool fIncludePaste = !fShowNoPayee;
				var vFilteredPayees = GetPayers(fShowNoPayee, fIncludePaste);
				if (vFilteredPayees.Length > 0)
				{
					UpdatePopover(vFilteredPayees);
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
		/// Up arrow and Return act only on a visible popover; otherwise they return false so the
		/// text view handles the key.
		/// </summary>
		private bool OnMoveUp()
		{
			if (m_aAutoCompletePopover.Shown == false)
			{
				return false;
			}

			m_aAutoCompletePopover.ContentViewController.MoveUp();
			return true;
		}

		private bool OnEnter()
		{
			if (m_aAutoCompletePopover.Shown == false)
			{
				return false;
			}

			// The chosen payer's name is written into the field before the controller's Enter
			// runs.
			var aPayee = m_aAutoCompletePopover.ContentViewController.GetSelectedPayer();
			if (aPayee != null)
			{
				m_aTextField.StringValue = aPayee.Payee.Name ?? string.Empty;
			}

			m_aAutoCompletePopover.ContentViewController.Enter();
			return true;
		}

		#endregion

		#region Text Events

		private void TextField_Changed(Object sender, EventArgs e)
		{
			// Close the big payee picker when we start typing
			_CloseBigPayeePicker();

			// Filter the text
			int nPosition = 0;

			if (this == null || m_aTextField == null)
				return;
			// TextInput filters the field's text, and the result replaces the field's value before
			// the payer list is rebuilt.
			var sFiltered = TextInput(m_aTextField.StringValue, ref nPosition);
			m_aTextField.StringValue = sFiltered ?? string.Empty;

			handleTextDidChange((Foundation.NSNotification)sender);
		}

		private void TextField_LostFocus(Object sender, EventArgs e)
		{
			// Focus moves away while UpdatePopover shows the popover, so ignoring this loss keeps
			// the popover open.
			if (m_fShowingPop)
			{
				return;
			}

			// Close the payees pop up
			_CloseAutoCompletePopover();

			// Close the big payee picker
			_CloseBigPayeePicker();

			// If appropriate set back to read only
			LooseFocus();
		}

		private void _CloseAutoCompletePopover()
		{
			if (m_aAutoCompletePopover.Shown == true)
				m_aAutoCompletePopover.Close();
		}

		/// <summary>
		/// Handles a pick in the popover. It closes the popover, writes the payer's name into the
		/// field and selects the field's text; with no payer selected the field becomes empty.
		/// PayerSelected is raised only for an actual payer.
		/// </summary>
		private void PopupAutoCompeleteChanged(Object sender, EventArgs e)
		{
			// Close child Popover
			_CloseAutoCompletePopover();

			// Set whatever is in the Popover
			var aSelectedPayee = m_aAutoCompletePopover.ContentViewController.GetSelectedPayer();
			Payer aPayee = aSelectedPayee is PayerWrapper == true ? (aSelectedPayee as PayerWrapper).Payee : null;
			m_aTextField.StringValue = aPayee != null ? aPayee.Name ?? string.Empty : string.Empty;

			m_aTextField.SelectText(m_aTextField);
			if (aPayee == null)
				return;

			// Tell them we changed
			OnPayerSelected(new PayerEventArgs(aPayee));
		}

		#endregion

		#region Big payee picker

		private void AccessoryButton_Clicked(Object sender, EventArgs e)
		{
			_ShowBigPayeePicker();
		}

		/// <summary>
		/// Picks from the large picker go through SelectPayer, so they raise PayerSelected like
		/// popover picks, and the picker closes either way.
		/// </summary>
		private void PayeePickerController_Selected(Object sender, PayerWrapper e)
		{
			if (e != null)
			{
				var aPayee = e as PayerWrapper;
				if (aPayee != null)
				{
					SelectPayer(aPayee.Payee);
				}
			}

			_CloseBigPayeePicker();
		}

		/// <summary>
		/// Unhooks the selection handler and closes the window. The controller field itself is
		/// cleared by the WillClose handler set in _ShowBigPayeePicker.
		/// </summary>
		private void _CloseBigPayeePicker()
		{
			if (m_aPayeePickerController != null)
			{
				m_aPayeePickerController.Selected -= PayeePickerController_Selected;
				m_aPayeePickerController.View.Window.Close();
			}
		}

		/// <summary>
		/// A click while the picker is open brings it to the front instead of creating another. A
		/// new picker lists all payers, unfiltered, in a closable, resizable child window of the
		/// form's window.
		/// </summary>
		private void _ShowBigPayeePicker()
		{
			if (m_aPayeePickerController != null)
			{
				// If it's already there, come to front
				m_aPayeePickerController.View.Window.OrderFrontRegardless();
			}

			else
			{
				var aWindow = Form.FullView.Window;

				// Create and show the panel
				const bool fIncludePaste = true;
				var vAllPayees = GetPayers(false, fIncludePaste);
				m_aPayeePickerController = new PayerPickerController(vAllPayees);
				m_aPayeePickerController.Selected += PayeePickerController_Selected;

				var aChildPanelWindow = new Galvira.Mac.Panel();
				aChildPanelWindow.StyleMask = aChildPanelWindow.StyleMask | NSWindowStyle.Closable | NSWindowStyle.Resizable;
				aChildPanelWindow.ContentViewController = m_aPayeePickerController;
				aChildPanelWindow.WillClose += (object sender, EventArgs e) =>
				                               {
					                               m_aPayeePickerController = null;
				                               };
				aWindow.AddChildWindow(aChildPanelWindow, NSWindowOrderingMode.Above);

				aChildPanelWindow.MinSize = new CGSize(350, 350);
				aChildPanelWindow.MaxSize = new CGSize(1350, 1350);

				// Places the picker 16 points right of the form window at the same Y origin, 350
				// wide and as tall as the form's content view. For example, a form window whose
				// right edge is at x=800 puts the picker at x=816.
				aChildPanelWindow.SetFrameOrigin(new CGPoint(x: aWindow.Frame.Right + 16, y: aWindow.Frame.Y));
				aChildPanelWindow.SetContentSize(new CGSize(350, aWindow.ContentView.Frame.Height));
				aChildPanelWindow.MakeKeyAndOrderFront(Form.FullView.Window);
			}
		}

		#endregion
	}
}
