/*
 * Shows one wallet as a rounded card row in a list. The card holds a top row with the wallet name,
 * a cloud sync status button and a menu button. Below it sit a coloured sync message box with
 * upload and download buttons, a login row with a password field and a login/biometric button, and
 * a small info label. Update reads the WalletInfo and WalletManager and picks which parts are
 * visible, mostly by the Selected flag. Layout calls Update, then resizes the cell to the fitting
 * height of its vertical stack. Clicks and keys are passed on to the owner through the public
 * EventHandler fields.
 */
#region Using Directives
using System;
using System.Linq;

using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.Biometric;
using Galvira.Cloud;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.Mac;
using Galvira.Mac.Elements;
using Galvira.Swat;
using Galvira.SubFS;

using AppKit;
using CoreGraphics;
using Foundation;
#endregion

namespace Galvira.SuperWallet {
	#region Class SwatWalletCell ===========================================
	internal sealed class SwatWalletCell : SwatRowView {
		#region Constants --------------------------------------------
		/// <summary>
		/// Height floor for the content stack, through ROWHEIGHT: even an empty stack is laid out
		/// at least 21 points tall.
		/// </summary>
		static float TEXTFIELDHEIGHT = 21;
		/// <summary>
		/// Fixed height of the login row; it is used both for its frame and for the height
		/// constraint that the stack view keeps.
		/// </summary>
		static float LOGINVIEWHEIGHT = 32;
		/// <summary>
		/// Side length of the placeholder image the sync button is created with, before Update
		/// swaps in a state image.
		/// </summary>
		static float ICON = 24;
		private const float PADDING = 4;
		/// <summary>
		/// Space between the stacked rows, and the top inset of the content; Layout and SizeToFit
		/// add 32 points, twice this value, to get the cell height.
		/// </summary>
		private const float MARGIN = 16;
		/// <summary>
		/// Left inset of the content stack; Layout subtracts 40 points from the width, twice this
		/// value, so the right inset matches.
		/// </summary>
		private const float HMARGIN = 20;
		/// <summary>
		/// Smallest height the content stack is given in Layout and SizeToFit; public and writable,
		/// so changing it changes every cell's minimum.
		/// </summary>
		public static float ROWHEIGHT = TEXTFIELDHEIGHT;
		#endregion

		#region Static delegates -------------------------------------
		/// <summary>
		/// Builds the context menu for a given wallet; MenuForEvent calls it with this cell's
		/// wallet when one is set.
		/// </summary>
		internal delegate NSMenu MenuForEventDelegate(WalletInfo aInfo);
		#endregion

		#region Public events ----------------------------------------
		/// <summary>
		/// Raised only while the password field is visible, when the down arrow is pressed, so the
		/// owner can move the selection.
		/// </summary>
		public EventHandler	DownClicked;
		public EventHandler	UpClicked;
		/// <summary>
		/// Raised by the login button or by Return/Enter; LoginViaButton tells the handler which of
		/// the two it was.
		/// </summary>
		public EventHandler	Login;
		public EventHandler	SyncClicked;
		/// <summary>
		/// Raised instead of Login when the button is clicked with an empty password, biometrics
		/// present, the wallet available and CanOpenTouchID false.
		/// </summary>
		public EventHandler ManageTouchID;
		public EventHandler MenuClicked;
		public EventHandler	Upload;
		public EventHandler	Download;
		#endregion

		#region Private fields ---------------------------------------
		private NSTextField				m_aNameField;
		private NSTextField				m_aInfoField;
		private NSStackView				m_aVertStackView;
		private NSStackView				m_aTopRowStackView;
		private NSView					m_aLoginView;
		private PasswordField			m_aPasswordField;
		private NSView					m_aPasswordBackgroundView;
		private NSStackView				m_aInfoView;
		private NSImageView				m_aInfoImageView;
		private NSTextField				m_aInfoTextField;
		private NSButton				m_aInfoButtonUpload;
		private NSButton				m_aInfoButtonDownload;
		private NSButton				m_aOKButton;
		private NSButton				m_aMenuButton;
		private NSButton				m_aSyncButton;
		/// <summary>
		/// The wallet shown; Update reads name, availability, sync state, info texts and sync
		/// message from it on every call.
		/// </summary>
		private WalletInfo				m_aWalletInfo;
		private WalletManager			m_aWalletManager;
		/// <summary>
		/// Cached colour set for the current sync message style; rebuilt only when the wallet's
		/// style differs from the cached one.
		/// </summary>
		private FormMessageStyleConvertor<NSColor> m_aTheme;
		public MenuForEventDelegate ContextMenuProvider;
		private bool					m_fSelected;
		/// <summary>
		/// True after a button login, false after a Return/Enter login; read through
		/// LoginViaButton.
		/// </summary>
		private bool					m_fLoginViaButton;
		private NSStackView				m_aInfoTopRow;
		private NSStackView				aInfoViewButtonStack;
		#endregion

		#region Init and Dealloc -------------------------------------
		/// <summary>
		/// Builds the whole view tree once, with everything visible. It then runs Update to apply
		/// the real visibility and colours, and only after that hooks up the control handlers.
		/// </summary>
		internal SwatWalletCell(WalletInfo aWalletInfo, WalletManager aWalletManager) {
			m_aWalletInfo = aWalletInfo;
			m_aWalletManager = aWalletManager;
			// A backing layer is needed before Layer is touched for the corner radius, border and
			// background below.
			this.WantsLayer = true;
			this.Layer.CornerRadius = 4;
			this.Layer.BorderWidth = 1;
			this.Layer.BorderColor = AppTheme.Singleton.ShinyColorInverseBackground.ThemeExtraDisabled().CGColor;
			this.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackgroundEmpty.CGColor;

			// Use stackview so that elements are properly layed out and hidden/shown. Hiding/showing elements changes the size of the cell's frame
			m_aVertStackView = new NSStackView();
			m_aVertStackView.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
			m_aVertStackView.Distribution = NSStackViewDistribution.GravityAreas;
			m_aVertStackView.Alignment = NSLayoutAttribute.Left;
			m_aVertStackView.EdgeInsets = new NSEdgeInsets(0, 0, 0, 0);
			m_aVertStackView.Spacing = MARGIN;
			AddSubview(m_aVertStackView);

			// Add top row which holds name, syncbutton and menubutton
			m_aTopRowStackView = new NSStackView();
			m_aTopRowStackView.WantsLayer = true;
			m_aTopRowStackView.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
			m_aTopRowStackView.Distribution = NSStackViewDistribution.Fill;
			// Hugging priority 0 lets the row stretch to the full width given by the vertical
			// stack, so the trailing buttons end up at the right edge.
			m_aTopRowStackView.SetHuggingPriority(0f, NSLayoutConstraintOrientation.Horizontal);
			m_aTopRowStackView.Alignment = NSLayoutAttribute.CenterY;
			m_aTopRowStackView.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aVertStackView.AddView(m_aTopRowStackView, NSStackViewGravity.Leading);

			m_aNameField = new NSTextField();
			m_aNameField.Font = SuperWalletTheme.SwatWalletTableHeaderFont;
			m_aNameField.TextColor = AppTheme.Singleton.ShinyColorTextPrimary.ThemeDisabled();
			m_aNameField.BackgroundColor = NSColor.Clear;
			m_aNameField.Bordered = false;
			// A null wallet name is shown as an empty field rather than passed to the text field.
			m_aNameField.StringValue = aWalletInfo.WalletName ?? string.Empty;
			m_aNameField.AutoresizingMask = NSViewResizingMask.WidthSizable;
			m_aNameField.Editable = false;
			m_aNameField.Alignment = NSTextAlignment.Left;
			m_aNameField.TranslatesAutoresizingMaskIntoConstraints = false;
			// Low hugging lets the name field take the spare width in the row, pushing the sync
			// and menu buttons to the trailing side.
			m_aNameField.SetContentHuggingPriorityForOrientation(100, NSLayoutConstraintOrientation.Horizontal);
			m_aTopRowStackView.AddView(m_aNameField, NSStackViewGravity.Leading);

			// Blank image only fixes the button's initial size; Update replaces it with the image
			// from _GetStateImage.
			var aImage = new NSImage();
			aImage.Size = new CGSize(ICON, ICON);
			m_aSyncButton = ElementFactory.CreateImageButton(aImage, "Cloud");
			m_aSyncButton.Bordered = false;
			m_aSyncButton.IgnoresMultiClick = true;
			m_aSyncButton.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aTopRowStackView.AddView(m_aSyncButton, NSStackViewGravity.Trailing);

			m_aMenuButton = ElementFactory.CreateImageButton(SwatImages.LoginInfo, "Menu");
			m_aMenuButton.Bordered = false;
			m_aMenuButton.IgnoresMultiClick = true;
			m_aMenuButton.AccessibilityElement = true;
			m_aMenuButton.TranslatesAutoresizingMaskIntoConstraints = false;
			// Screen readers hear the wallet name followed by the localized menu label, so buttons
			// in different rows can be told apart.
			m_aMenuButton.AccessibilityTitle = m_aWalletInfo.WalletName + " " + Txt.Get("SwatWalletCell_Menu");
			m_aTopRowStackView.AddView(m_aMenuButton, NSStackViewGravity.Trailing);

			// Add info view
			m_aInfoView = new NSStackView();
			m_aInfoView.WantsLayer = true;
			m_aInfoView.Layer.CornerRadius = 4f;
			// Initial warning colours; the constructor's Update call replaces them at once,
			// because m_aTheme is still null then and _UpdateMessageInfo rebuilds the theme.
			m_aInfoView.Layer.BackgroundColor = AppTheme.Singleton.ShinyMessageWarnBackColor.CGColor;
			m_aInfoView.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
			m_aInfoView.SetHuggingPriority(0f, NSLayoutConstraintOrientation.Horizontal);
			m_aInfoView.SetHuggingPriority(0f, NSLayoutConstraintOrientation.Vertical);
			m_aInfoView.Alignment = NSLayoutAttribute.Right;
			m_aInfoView.EdgeInsets = new NSEdgeInsets(8, 8, 8, 8);
			m_aInfoView.TranslatesAutoresizingMaskIntoConstraints = false;
			// Resists horizontal compression so the message box is not squeezed narrower than its
			// contents.
			m_aInfoView.SetContentCompressionResistancePriority(2000, NSLayoutConstraintOrientation.Horizontal);
			m_aVertStackView.AddView(m_aInfoView, NSStackViewGravity.Leading);

			// info row with image and text
			m_aInfoTopRow = new NSStackView();
			m_aInfoTopRow.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
			m_aInfoTopRow.Distribution = NSStackViewDistribution.Fill;
			m_aInfoTopRow.SetHuggingPriority(0f, NSLayoutConstraintOrientation.Horizontal);
			m_aInfoTopRow.Alignment = NSLayoutAttribute.Top;
			// Indents the icon and text 8 points on each side, on top of the 8 point insets of the
			// message box itself.
			m_aInfoTopRow.EdgeInsets = new NSEdgeInsets(0, 8, 0, 8);
			m_aInfoTopRow.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aInfoView.AddView(m_aInfoTopRow, NSStackViewGravity.Leading);

			// Image in the info view
			m_aInfoImageView = new NSImageView();
			m_aInfoImageView.Image = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Information, AppTheme.Singleton.ShinyMessageWarnTextColor);
			m_aInfoImageView.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Horizontal);
			m_aInfoTopRow.AddView(m_aInfoImageView, NSStackViewGravity.Leading);

			// Text in the info view
			m_aInfoTextField = ElementFactory.CreateMultiLineLabel(String.Empty);
			// Low hugging lets the message text widen beside the icon, with the spacer view after
			// it taking any remaining width.
			m_aInfoTextField.SetContentHuggingPriorityForOrientation(100, NSLayoutConstraintOrientation.Horizontal);
			m_aInfoTopRow.AddView(m_aInfoTextField, NSStackViewGravity.Leading);

			// A dummy view to add a flexible spacer next to the txtField
			var dummyView = new NSView();
			dummyView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			dummyView.TranslatesAutoresizingMaskIntoConstraints = false;
			dummyView.SetContentHuggingPriorityForOrientation(100, NSLayoutConstraintOrientation.Horizontal);
			m_aInfoTopRow.AddView(dummyView, NSStackViewGravity.Leading);

			// Stackview for the buttons for upload/download
			aInfoViewButtonStack = new NSStackView();
			aInfoViewButtonStack.WantsLayer = true;
			aInfoViewButtonStack.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
			// Trailing 8 point inset keeps the upload and download buttons off the right edge of
			// the message box.
			aInfoViewButtonStack.EdgeInsets = new NSEdgeInsets(0, 0, 0, 8);
			m_aInfoView.AddView(aInfoViewButtonStack, NSStackViewGravity.Leading);

			m_aInfoButtonUpload = ElementFactory.CreateTextButton(Txt.Get("SwatWalletCell_Upload"));
			aInfoViewButtonStack.AddView(m_aInfoButtonUpload, NSStackViewGravity.Trailing);

			m_aInfoButtonDownload = ElementFactory.CreateTextButton(Txt.Get("SwatWalletCell_Download"));
			aInfoViewButtonStack.AddView(m_aInfoButtonDownload, NSStackViewGravity.Trailing);

			// Create Login view which holds the passwordField and the loginbutton
			m_aLoginView = new NSView();
			m_aLoginView.WantsLayer = true;
			m_aLoginView.Frame = new CGRect(0, 0, 300, LOGINVIEWHEIGHT);
			m_aLoginView.AccessibilityElement = false;
			m_aLoginView.AutoresizesSubviews = true;
			m_aLoginView.Frame = new CGRect(0, 0, 300, LOGINVIEWHEIGHT);
			// The stack view sizes the login row by this constraint, since its frame alone is not
			// used by auto layout here.
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aLoginView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, LOGINVIEWHEIGHT));
			m_aVertStackView.AddView(m_aLoginView, NSStackViewGravity.Leading);

			// Add Login button
			m_aOKButton = ElementFactory.CreateImageButton(SwatImages.LoginCheck, "Login");
			m_aOKButton.WantsLayer = true;
			m_aOKButton.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackgroundPanel.CGColor;
			m_aOKButton.Layer.CornerRadius = 4;
			m_aOKButton.SetButtonType(NSButtonType.MomentaryChange);
			// Keeps the button against the right edge under autoresizing; the explicit constraints
			// below do the real placement.
			m_aOKButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
			m_aOKButton.IgnoresMultiClick = true;
			m_aOKButton.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aOKButton.AccessibilityTitle = Txt.Get("SwatWalletCell_OpenMenuItem");
			m_aLoginView.AddSubview(m_aOKButton);

			// Add password background
			m_aPasswordBackgroundView = new NSView();
			m_aPasswordBackgroundView.WantsLayer = true;
			m_aPasswordBackgroundView.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackgroundPanel.CGColor;
			m_aPasswordBackgroundView.Layer.BorderWidth = 1;
			m_aPasswordBackgroundView.Layer.BorderColor = AppTheme.Singleton.ShinyColorDivider.CGColor;
			m_aPasswordBackgroundView.Layer.CornerRadius = 4;
			m_aPasswordBackgroundView.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aLoginView.AddSubview(m_aPasswordBackgroundView);

			// Add passwordField
			m_aPasswordField = new PasswordField();
			m_aPasswordField.Font = SuperWalletTheme.SwatWalletTablePasswordFont;
			m_aPasswordField.Bordered = false;
			m_aPasswordField.WantsLayer = true;
			m_aPasswordField.StringValue = string.Empty;
			m_aPasswordField.FocusRingType = NSFocusRingType.None;
			// Starts hidden; Update shows it only for a selected cell, and PerformKeyEquivalent
			// treats a visible field as the sign that keys should be handled.
			m_aPasswordField.Hidden = true;
			m_aPasswordField.Cell.SetPlaceHolderColorText(Txt.Get("SwatWalletCell_PasswordPlaceHolderText"),
			    AppTheme.Singleton.ShinyColorTextPrimary.ThemeDisabled());
			m_aPasswordField.AccessibilityElement = true;
			m_aPasswordField.AccessibilityTitle = m_aWalletInfo.WalletName + " " + Txt.Get("SwatWalletCell_PasswordPlaceHolderText");
			m_aPasswordField.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aPasswordField.BackgroundColor = NSColor.Clear;
			m_aPasswordBackgroundView.AddSubview(m_aPasswordField);

			// Get optimal field height
			m_aPasswordField.SizeToFit();
			// Set height and center vertically. center X with 8pt offset on both sides
			m_aPasswordBackgroundView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, m_aPasswordField.Frame.Height));
			m_aPasswordBackgroundView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, m_aPasswordBackgroundView, NSLayoutAttribute.Leading, 1, 8));
			m_aPasswordBackgroundView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordField, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, m_aPasswordBackgroundView, NSLayoutAttribute.Trailing, 1, -8));
			m_aPasswordBackgroundView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordField, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, m_aPasswordBackgroundView, NSLayoutAttribute.CenterY, 1, 0));

			// The background is as tall as the login row, 32 points, because the row frame was set
			// before this line.
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordBackgroundView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, m_aLoginView.Frame.Height));
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordBackgroundView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, m_aLoginView, NSLayoutAttribute.Leading, 1, 0));
			// The background runs from the row's leading edge to 8 points before the login button,
			// so it fills whatever width the button leaves.
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordBackgroundView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, m_aOKButton, NSLayoutAttribute.Leading, 1, -8));

			// The login button is a fixed 32 by 32 square, pinned to the trailing edge and centred
			// vertically like the password background.
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aOKButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 32));
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aOKButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 32));
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aOKButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, m_aLoginView, NSLayoutAttribute.Trailing, 1, 0));
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aOKButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, m_aLoginView, NSLayoutAttribute.CenterY, 1, 0));
			m_aLoginView.AddConstraint(NSLayoutConstraint.Create(m_aPasswordBackgroundView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, m_aLoginView, NSLayoutAttribute.CenterY, 1, 0));

			m_aInfoField = ElementFactory.CreateMultiLineLabel(String.Empty);
			m_aInfoField.Alignment = NSTextAlignment.Left;
			m_aInfoField.TranslatesAutoresizingMaskIntoConstraints = false;
			m_aInfoField.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
			m_aInfoField.TextColor = AppTheme.Singleton.ShinyColorTextSecondary;
			m_aVertStackView.AddView(m_aInfoField, NSStackViewGravity.Leading);

			// Sets initial visibility, fonts, sync image and message colours before any handler is
			// attached.
			this.Update();

			m_aOKButton.Activated += OnLoginClicked;
			m_aSyncButton.Activated += OnSyncClicked;
			m_aMenuButton.Activated += OnMenuClicked;
			m_aPasswordField.Changed += PasswordField_Changed;
			m_aInfoButtonUpload.Activated += ButtonUpload_Clicked;
			m_aInfoButtonDownload.Activated += ButtonDownload_Clicked;
		}
		/// <summary>
		/// Runs the base dispose first, then detaches each control handler and removes and drops
		/// the subviews. Setting m_aVertStackView to null makes any later Update return at once,
		/// and Layout skips its sizing.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (m_aOKButton != null) {
				m_aOKButton.Activated -= OnLoginClicked;
				m_aOKButton.RemoveFromSuperview();
				m_aOKButton = null;
			}
			if (m_aSyncButton != null) {
				m_aSyncButton.Activated -= OnSyncClicked;
				m_aSyncButton.RemoveFromSuperview();
				m_aSyncButton = null;
			}
			if (m_aMenuButton != null) {
				m_aMenuButton.Activated -= OnMenuClicked;
				m_aMenuButton.RemoveFromSuperview();
				m_aMenuButton = null;
			}
			if (m_aPasswordField != null) {
				m_aPasswordField.Activated -= PasswordField_Changed;
				m_aPasswordField.RemoveFromSuperview();
				m_aPasswordField = null;
			}
			if (m_aInfoButtonUpload != null) {
				m_aInfoButtonUpload.Activated -= ButtonUpload_Clicked;
				m_aInfoButtonUpload.RemoveFromSuperview();
				m_aInfoButtonUpload = null;
			}
			if (m_aInfoButtonDownload != null) {
				m_aInfoButtonDownload.Activated -= ButtonDownload_Clicked;
				m_aInfoButtonDownload.RemoveFromSuperview();
				m_aInfoButtonDownload = null;
			}
			if (m_aPasswordBackgroundView != null) {
				m_aPasswordBackgroundView.RemoveFromSuperview();
				m_aPasswordBackgroundView.RemoveConstraints(m_aPasswordBackgroundView.Constraints);
				m_aPasswordBackgroundView = null;
			}
			if (m_aLoginView != null) {
				m_aLoginView.RemoveConstraints(m_aLoginView.Constraints);
				m_aLoginView.RemoveFromSuperview();
				m_aLoginView = null;
			}
			if (m_aInfoTopRow != null) {
				m_aInfoTopRow.RemoveFromSuperview();
				m_aInfoTopRow = null;
			}
			if (m_aNameField != null) {
				m_aNameField.RemoveFromSuperview();
				m_aNameField = null;
			}
			if (m_aInfoField != null) {
				m_aInfoField.RemoveFromSuperview();
				m_aInfoField = null;
			}
			if (m_aVertStackView != null) {
				m_aVertStackView.RemoveFromSuperview();
				m_aVertStackView = null;
			}
			if (m_aTopRowStackView != null) {
				m_aTopRowStackView.RemoveFromSuperview();
				m_aTopRowStackView = null;
			}
			if (m_aLoginView != null) {
				m_aLoginView.RemoveFromSuperview();
				m_aLoginView = null;
			}
			if (m_aLoginView != null) {
				m_aLoginView.RemoveFromSuperview();
				m_aLoginView = null;
			}
			if (m_aPasswordBackgroundView != null) {
				m_aPasswordBackgroundView.RemoveFromSuperview();
				m_aPasswordBackgroundView = null;
			}
			if (m_aInfoView != null) {
				m_aInfoView.RemoveFromSuperview();
				m_aInfoView = null;
			}
			if (m_aInfoImageView != null) {
				m_aInfoImageView.RemoveFromSuperview();
				m_aInfoImageView = null;
			}
			if (m_aInfoTextField != null) {
				m_aInfoTextField.RemoveFromSuperview();
				m_aInfoTextField = null;
			}
			// Drops the wallet, manager and menu provider so the cell no longer keeps them alive.
			m_aWalletInfo = null;
			m_aWalletManager = null;
			ContextMenuProvider = null;
		}
		#endregion

		#region Public Methods ---------------------------------------
		/// <summary>
		/// Runs Update first so visibility matches the state before measuring. The stack is placed
		/// at (20, 16), 40 points narrower than the cell, and as tall as its fitting height but at
		/// least ROWHEIGHT. The cell is then resized to that height plus 32. For example, a fitting
		/// height of 80 gives a cell 112 tall, and a fitting height of 10 is raised to 21, giving
		/// 53.
		/// </summary>
		public override void Layout() {
			this.Update();
			if (m_aVertStackView != null) {
				m_aVertStackView.Frame = new CGRect(new CGPoint(HMARGIN, MARGIN), new CGSize(this.Bounds.Width - 40, Math.Max(m_aVertStackView.FittingSize.Height, ROWHEIGHT)));
				m_aVertStackView.NeedsLayout = true;
				this.SetFrameSize(new CGSize(this.Bounds.Width, Math.Max(m_aVertStackView.FittingSize.Height, ROWHEIGHT) + 32));
			}
			base.Layout();
		}
		/// <summary>
		/// Handles keys only while the password field is visible, which happens only in a selected
		/// cell. Return and keypad Enter (key codes 36 and 76) raise Login with LoginViaButton
		/// false. The down and up arrows (125 and 126) raise DownClicked and UpClicked. All three
		/// return true so the key is consumed even without a handler, while other keys go to the
		/// base class.
		/// </summary>
		public override bool PerformKeyEquivalent(NSEvent theEvent) {
			var fHasPasswordField = !m_aPasswordField.Hidden;
			if (theEvent.Type == NSEventType.KeyDown) {
				if (!fHasPasswordField) {
					return false;
				}
				switch (theEvent.KeyCode) {
					case 36: // Return
					case 76: // Numpad Enter
						m_fLoginViaButton = false;
						if (Login != null) {
							Login(this, EventArgs.Empty);
						}
						return true;
					case 125: // Down Arrow
						if (DownClicked != null) {
							DownClicked(this, EventArgs.Empty);
						}
						return true;
					case 126: // Up Arrow
						if (UpClicked != null) {
							UpClicked(this, EventArgs.Empty);
						}
						return true;
				}
			}

			return base.PerformKeyEquivalent(theEvent);
		}

		/// <summary>
		/// The provider receives this cell's wallet and its menu is shown; with no provider the
		/// default AppKit menu lookup applies.
		/// </summary>
		public override NSMenu MenuForEvent(NSEvent theEvent) {
			if (ContextMenuProvider != null) {
				return ContextMenuProvider(m_aWalletInfo);
			}

			return base.MenuForEvent(theEvent);
		}

		#endregion

		#region Public Properties ------------------------------------
		public bool LoginViaButton {
			get { return m_fLoginViaButton; }
		}
		public WalletInfo WalletInfo {
			get { return m_aWalletInfo; }
		}

		public NSButton MenuButton {
			get { return m_aMenuButton; }
		}

		/// <summary>
		/// Reads the field's text as typed; ClearPassword empties it.
		/// </summary>
		internal string Password {
			get { return m_aPasswordField.StringValue; }
		}
		/// <summary>
		/// Only a real change triggers Update and Layout, so setting the same value again does
		/// nothing. Selecting a cell shows its login row and message box, bolds the name, and may
		/// move focus into the password field.
		/// </summary>
		public bool Selected {
			get { return m_fSelected; }
			set {
				if (m_fSelected != value) {
					m_fSelected = value;
					this.Update();
					this.Layout();
				}
			}
		}
		#endregion

		#region Public Methods ---------------------------------------
		/// <summary>
		/// Focus moves only if the field agrees to accept it.
		/// </summary>
		public void SetFirstResponder() {
			if (m_aPasswordField.AcceptsFirstResponder()) {
				m_aPasswordField.BecomeFirstResponder();
			}
		}
		/// <summary>
		/// After clearing, the login button is refreshed, so with biometrics present and an
		/// available wallet it switches to the biometric image.
		/// </summary>
		public void ClearPassword() {
			m_aPasswordField.StringValue = string.Empty;
			_UpdateLoginButton();
		}

		/**
		 * Get needed height of this instance with autolayout height constraints
		 */
		public void SizeToFit() {
			if (Math.Max(m_aVertStackView.FittingSize.Height, ROWHEIGHT) != this.Frame.Height - 32) {
				this.Layout();
			}
		}

		/// <summary>
		/// Does nothing after Dispose. Otherwise it refreshes every part from the current wallet
		/// state, so it can be called repeatedly, and it marks the view for layout.
		/// </summary>
		public void Update() {
			if (m_aVertStackView == null) return;

			var fIsAvailable = m_aWalletInfo.IsAvailable;
			var aSyncState = m_aWalletInfo.SyncState;
			var fIsWallet = m_aWalletInfo.IsWallet;

			m_aNameField.StringValue = m_aWalletInfo.WalletName ?? string.Empty;
			m_aNameField.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;
			m_aNameField.Font = m_fSelected ? SuperWalletTheme.SwatWalletTableHeaderBoldFont : SuperWalletTheme.SwatWalletTableHeaderFont;
			// Each info text goes on its own line; an empty list gives an empty string, which
			// keeps the label hidden below.
			m_aInfoField.StringValue = string.Join(Environment.NewLine, m_aWalletInfo.InfoTexts);
			// Unavailable wallets get a clear background, so only the border outline remains
			// visible.
			Layer.BackgroundColor = fIsAvailable ? AppTheme.Singleton.ShinyColorBackgroundCard.CGColor : NSColor.Clear.CGColor;

			m_aSyncButton.Image = _GetStateImage(aSyncState, m_aWalletManager);
			_SetSyncAccessibilty(aSyncState, m_aWalletInfo.WalletName);
			if (m_fSelected) {
				// The login row appears only for a selected wallet that is both a wallet and
				// available; the field and button inside are unhidden either way.
				m_aLoginView.Hidden = ! (fIsWallet && fIsAvailable);
				m_aPasswordField.Hidden = false;
				m_aOKButton.Hidden = false;
				this._UpdateLoginButton();
				m_aInfoField.Hidden = string.IsNullOrEmpty(m_aInfoField.StringValue);
				// Focus moves into the password field only when the login row is visible, so the
				// arrow and Return keys reach this cell.
				if (!m_aLoginView.Hidden) {
					if (m_aPasswordField.AcceptsFirstResponder()) {
						m_aPasswordField.BecomeFirstResponder();
					}
				}
			}
			else {
				m_aLoginView.Hidden = true;
				m_aPasswordField.Hidden = true;
				m_aOKButton.Hidden = true;
				m_aInfoField.Hidden = true;
			}
			// Runs for selected and unselected cells alike, since it hides the message box itself
			// when the cell is not selected.
			_UpdateMessageInfo();
			this.NeedsLayout = true;
		}
		#endregion

		#region Private Methods --------------------------------------
		/// <summary>
		/// Chooses between the biometric and the password login image. The biometric one is used
		/// only when the password is empty, the device reports a biometric type and the wallet is
		/// available. Its green variant appears when CanOpenTouchID is true. Typing any character
		/// switches to the check image through PasswordField_Changed.
		/// </summary>
		private void _UpdateLoginButton() {
			var fHasBiometrics = TouchKey.BiometricType != BiometricType.None;
			// Show TouchID button only if password is empty and device has biometrics / touchID
			if (string.IsNullOrEmpty(m_aPasswordField.StringValue) && fHasBiometrics && m_aWalletInfo.IsAvailable) {
				m_aOKButton.Image = m_aWalletInfo.CanOpenTouchID() ? SwatImages.TouchIDGreen : SwatImages.TouchID;
				m_aOKButton.ImagePosition = NSCellImagePosition.ImageOnly;
				m_aOKButton.AccessibilityTitle = Txt.Get("SwatWalletCell_TouchIDAccessibilityLabel");
			} else {
				m_aOKButton.Image = SwatImages.LoginCheck;
				m_aOKButton.ImagePosition = NSCellImagePosition.ImageOnly;
				m_aOKButton.AccessibilityTitle = Txt.Get("SwatWalletCell_LoginAccessibilityLabel");
			}
		}

		/// <summary>
		/// Rebuilds the colour set and recolours the box, text and icon only when the wallet's
		/// message style changed, so repeated Updates with the same style reuse the cache. Text and
		/// button visibility are set on every call. The box is shown only for a selected cell with
		/// a non-empty message.
		/// </summary>
		private void _UpdateMessageInfo() {
			if (m_aTheme == null || m_aTheme.MessageStyle != m_aWalletInfo.SyncMessageStyle) {
				m_aTheme = new FormMessageStyleConvertor<NSColor>(m_aWalletInfo.SyncMessageStyle, AppTheme.Singleton);
				m_aInfoView.Layer.BackgroundColor = m_aTheme.BackgroundColor.CGColor;
				m_aInfoTextField.TextColor = m_aTheme.TextColor;
				m_aInfoImageView.Image = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Information, m_aTheme.TextColor);
			}

			m_aInfoTextField.StringValue = m_aWalletInfo.SyncMessageText ?? string.Empty;
			// Each button follows its own flag, so both, one or neither may show.
			m_aInfoButtonUpload.Hidden = ! (m_aWalletInfo.SyncMessageButtons.HasFlag(WalletSyncButtons.Upload));
			m_aInfoButtonDownload.Hidden = ! (m_aWalletInfo.SyncMessageButtons.HasFlag(WalletSyncButtons.Download));
			m_aInfoView.Hidden = (! m_fSelected) || String.IsNullOrEmpty(m_aInfoTextField.StringValue);
		}

		/// <summary>
		/// Starts from an empty title, so states other than the four listed leave the sync button
		/// without a spoken title.
		/// </summary>
		private void _SetSyncAccessibilty(WalletSyncState nSyncState, String sWalletName) {
			m_aSyncButton.AccessibilityTitle = String.Empty;
			switch (nSyncState) {
				case WalletSyncState.Local:
				case WalletSyncState.NoUpload:
					m_aSyncButton.AccessibilityTitle = Txt.Format("SwatWalletCell_AccessibilityTitleUploadMenuItem", sWalletName);
					break;
				case WalletSyncState.Remote:
				case WalletSyncState.NoDownload:
					m_aSyncButton.AccessibilityTitle = Txt.Format("SwatWalletCell_AccessibilityTitleDownloadMenuItem", sWalletName);
					break;
			}
		}

		/// <summary>
		/// True only for the same four states that get an upload or download title; OnSyncClicked
		/// ignores clicks in every other state, including Synced and Unknown.
		/// </summary>
		private Boolean _IsSyncable(WalletInfo aWalletInfo) {
			WalletSyncState aState = aWalletInfo.SyncState;
			return aState == WalletSyncState.Local
			    || aState == WalletSyncState.Remote
			    || aState == WalletSyncState.NoUpload
			    || aState == WalletSyncState.NoDownload;
		}

		/// <summary>
		/// Returns a blank image when the cloud is not authorized, or when the state matches none
		/// of the branches, so the button shows nothing.
		/// </summary>
		private NSImage _GetStateImage(WalletSyncState nSync, WalletManager aWalletManager) {
			var aImage = new NSImage();
			if (aWalletManager.CloudAuthorized) {
				if (nSync == WalletSyncState.Synced) {
					aImage = SwatImages.CloudOkStateImage;
				} else if (nSync == WalletSyncState.Local) {
					aImage = SwatImages.CloudAddStateImage;
				} else if (nSync == WalletSyncState.Remote) {
					aImage = SwatImages.CloudUploadStateImage;
				} else if (nSync == WalletSyncState.NoUpload || nSync == WalletSyncState.NoDownload) {
					aImage = SwatImages.CloudDownloadStateImage;
				} else if (nSync == WalletSyncState.Unknown) {
					aImage = SwatImages.CloudUnknown;
				}
			}
			return aImage;
		}
		#endregion

		#region Events -----------------------------------------------
		private void OnMenuClicked(Object sender, EventArgs e) {
			if (MenuClicked != null) {
				MenuClicked(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Clicks are passed on only when the wallet is in one of the four syncable states.
		/// </summary>
		private void OnSyncClicked(Object sender, EventArgs e) {
			if (!_IsSyncable(m_aWalletInfo)) {
				return;
			}
			if (SyncClicked != null) {
				SyncClicked(this, EventArgs.Empty);
			}
		}
		private void OnManageTouchID() {
			if (ManageTouchID != null) {
				ManageTouchID(this, EventArgs.Empty);
			}
		}
		private void PasswordField_Changed(Object sender, EventArgs e) {
			this._UpdateLoginButton();
		}
		/// <summary>
		/// Focuses the password field first. With an empty password, biometrics present, an
		/// available wallet and CanOpenTouchID false, it raises ManageTouchID instead of logging
		/// in. Otherwise it records a button login and raises Login; with an empty password and a
		/// wallet that can open by biometrics, that is the path the green image invites.
		/// </summary>
		private void OnLoginClicked(Object sender, EventArgs e) {
			m_aPasswordField.BecomeFirstResponder();
			var fHasBiometrics = TouchKey.BiometricType != BiometricType.None;
			// Open TouchID settings if password is empty and device has biometrics / touchID
			if (String.IsNullOrEmpty(m_aPasswordField.StringValue) && !m_aWalletInfo.CanOpenTouchID() && fHasBiometrics && m_aWalletInfo.IsAvailable) {
				OnManageTouchID();
				return;
			}
			m_fLoginViaButton = true;
			if (Login != null) {
				Login(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised by the download button, which shows only when the sync message carries the
		/// Download flag.
		/// </summary>
		private void ButtonDownload_Clicked(Object sender, EventArgs e) {
			Download?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Raised by the upload button, which shows only when the sync message carries the Upload
		/// flag.
		/// </summary>
		private void ButtonUpload_Clicked(Object sender, EventArgs e) {
			Upload?.Invoke(this, EventArgs.Empty);
		}
		#endregion
	}
	#endregion
}
