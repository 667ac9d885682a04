/*
 * Shows a modal sheet that asks the user for the secret of an AuthCredential and, when the
 * credential carries challenge data, offers tabs for a matrix image, an animated beamer control, a
 * Bluetooth device, a USB device and a QR code. A constructor stores the credential and sets the
 * device flags, and may send the challenge to a Bluetooth device. It then calls init, which stacks
 * the tab view, credential view and header inside a scroll view above a toolbar with OK and
 * Cancel. Run shows the window as a sheet and blocks in a modal loop until OnClose calls
 * StopModal. Device events are moved to the main thread, where they fill the secret field and then
 * validate and finish. The caller reads Credential and Cancelled after Run returns.
 */
using System;
using System.Drawing;

using CoreGraphics;
using Foundation;
using AppKit;
using ObjCRuntime;

using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.Mac;
using Galvira.BluetoothHHD;
using Galvira.FinTS;
using Galvira.FinTS.HHD;

namespace Galvira.BankingForms
{
	public partial class SecretCredentialViewController : NSViewController
	{
		/// <summary>
		/// Supplies the challenge data and caption, and receives the secret, the user name and the
		/// save choice in _Finish.
		/// </summary>
		AuthCredential m_aCredential;
		/// <summary>
		/// Set true by Cancel and cleared by _Finish.
		/// </summary>
		bool m_fCancelled;

		/// <summary>
		/// Computed once in init; the header width and the beamer back view use the width as well.
		/// </summary>
		float m_fWindowWidth;
		float m_fWindowHeight;
		NSView m_aHeaderView;
		NSView m_aCredentialView;

        NSTextField m_aUserNameLabel;
        NSTextField	m_aUserTextBox;

		NSTextField	m_aSecretTextLabel;
		NSTextField	m_aSecretTextField;

        NSButton m_aSaveSecretCheckbox;
		TextView m_aSaveOptionDisclaimer;

		NSButton m_aOKButton;
		NSButton m_aCancelButton;

		NSButton m_aMakeBiggerButton;
		NSButton m_aMakeSmallerButton;
		/// <summary>
		/// Holds the beamer control and the plus and minus buttons, and bounds how far the plus
		/// button may widen the control.
		/// </summary>
		NSView m_aTanBeamerBackView;
		FinTanBeamerControl m_aTanBeamerControl;

        /// <summary>
        /// _GetWindowWidth picks one of these widths. The height is fixed at WINDOWMAXHEIGHT, and
        /// init shrinks the view when the content is shorter.
        /// </summary>
        const float WINDOWWIDTHSIMPLE = 350;
		const float WINDOWWIDTHPHOTO = 350;
		const float WINDOWWIDTHBEAMER = 500;
		const float WINDOWMAXHEIGHT = 610;

		const int HMARGIN = 16;
		const int VMARGIN = 16;
		const int PADDING = 8;

		const float BUTTONHEIGHT = 24;
		const float TEXTFIELDHEIGHT = 30;
		const float TOOLBARHEIGHT = 48;

        NSScrollView m_aScrollView;

        NSTabView m_aControlTabView;

		/// <summary>
		/// True only when the device constructor got a non-null HHD whose BluetoothPresent is true.
		/// </summary>
		bool m_fBluetoothPresent;
		/// <summary>
		/// True when ChallengeHHDUC is non-empty, and this turns on the USB and QR tabs. Only the
		/// device constructor sets it, so the other constructor never shows those two tabs.
		/// </summary>
		bool m_fIsChipTan;

        MultipleImageView m_aBluetoothImageView;
        NSTextField m_aBluetoothStatusLabel;
        TextView m_aBluetoothPromptLabel;
		TextView m_aGeneratePromptTextBlock;
		NSButton m_aGenerateButton;

		/// <summary>
		/// Created only for a ChallengeHHDUC credential whose device reports IsSupported; otherwise
		/// it stays null and every USB handler returns without doing anything.
		/// </summary>
		FinHHDUSB m_aChipTanUSB;
		/// <summary>
		/// Assigned only when Bluetooth is present; while it is null, _InstallHHD, _UninstallHHD
		/// and the abort in OnClose do nothing.
		/// </summary>
		HHD m_aHHD;

		/// <summary>
		/// Raised last in OnClose, after the devices are released and the modal loop is stopped.
		/// </summary>
		internal event EventHandler WillClose;

        /// <summary>
        /// Both flags must be set before init, because CreateControlTabView reads them to decide
        /// which tabs to build. The challenge goes to the Bluetooth device right away, before any
        /// view exists.
        /// </summary>
        internal SecretCredentialViewController(AuthCredential aCredential, HHD aHHD)
		{
			m_aCredential = aCredential;
			m_fBluetoothPresent = ((aHHD != null) && aHHD.BluetoothPresent);
			m_fIsChipTan = (string.IsNullOrEmpty(aCredential.ChallengeHHDUC) == false);

			if (m_fBluetoothPresent == true)
			{
				FinChallengeHHDUC aChallenge = FinChallengeHHDUC.FromString(aCredential.ChallengeHHDUC, aCredential.VersionHHDUC);
                byte[] aTransmission = aChallenge.CreateTransmissionBlock();
				aHHD.TransmitHHDUC(aTransmission);
				m_aHHD = aHHD;
			}

			init();
		}

		/// <summary>
		/// OnClose is attached here, so the close cleanup runs only for a window this view has
		/// actually appeared in.
		/// </summary>
		public override void ViewDidAppear()
		{
			base.ViewDidAppear();
			
			if (View.Window != null)
			{
				View.Window.WillClose += OnClose;
				
				// Focus goes to an editable, empty user-name field first; otherwise to the secret
				// field, but only if it sits in the view hierarchy. All existing text in the
				// chosen field is selected.
				if ((m_aUserTextBox != null) && (m_aUserTextBox.Editable == true) && (string.IsNullOrEmpty(m_aUserTextBox.StringValue) == true))
				{
					View.Window.MakeFirstResponder(m_aUserTextBox);
					m_aUserTextBox.SelectText(new NSString(m_aUserTextBox.StringValue));
				}
				else if ((m_aSecretTextField != null) && (m_aSecretTextField.Superview != null))
				{
					View.Window.MakeFirstResponder(m_aSecretTextField);
					m_aSecretTextField.SelectText(new NSString(m_aSecretTextField.StringValue));
				}
				
				// Brings the sheet window to the front even when the application is not active.
				View.Window.BecomeKeyWindow();
				View.Window.OrderFrontRegardless();
			}
		}

		/// <summary>
		/// Constructor without a device: m_fBluetoothPresent and m_fIsChipTan stay false, so no
		/// Bluetooth, USB or QR tabs are built.
		/// </summary>
		internal SecretCredentialViewController(AuthCredential aCredential)
		{
			m_aCredential = aCredential;
			init();
		}

		/// <summary>
		/// The order of steps matters. View must have its size before _CreateMainView runs, because
		/// the child views read View.Frame.Width. The toolbar creates m_aOKButton, which _Validate
		/// needs, so validation comes last.
		/// </summary>
		void init()
		{
			m_fWindowHeight = _GetWindowHeight(m_aCredential);
			m_fWindowWidth = _GetWindowWidth(m_aCredential);
            View = new NSView();
            View.SetFrameSize(new CGSize(m_fWindowWidth, m_fWindowHeight));
			
            NSView aMainView = _CreateMainView();


            NSView aToolBarView = _CreateBottomToolBar(View.Frame.Width, false);
			View.AddSubview(aToolBarView);

			// Example: with a 610-point view and a 48-point toolbar, 562 points are free. A
			// 400-point main view shrinks the view to 448, so nothing needs to scroll.
			if (aMainView.Frame.Height < View.Frame.Height - aToolBarView.Frame.Height)
			{
				View.SetFrameSize(new CGSize(View.Frame.Width, aMainView.Frame.Height + aToolBarView.Frame.Height));				
			}

            m_aScrollView = new ScrollView();
            // The scroll view starts at the top of the toolbar, since AppKit's origin is at the
            // bottom left, and fills the remaining height.
            m_aScrollView.Frame = new CGRect(new CGPoint(0, aToolBarView.Frame.Height), new CGSize(View.Frame.Width, View.Frame.Height - aToolBarView.Frame.Height));
            m_aScrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            m_aScrollView.AutoresizesSubviews = true;
            m_aScrollView.HasHorizontalRuler = false;
            m_aScrollView.HasVerticalRuler = true;
            m_aScrollView.HasHorizontalScroller = false;
            m_aScrollView.HasVerticalScroller = true;
            m_aScrollView.AutohidesScrollers = true;
            m_aScrollView.DrawsBackground = false;
            m_aScrollView.DocumentView = aMainView;
			View.AddSubview(m_aScrollView);
			
			// Scrolls to the top of the document so the header shows first when the content is
			// taller than the scroll area.
			aMainView.ScrollPoint(new CGPoint(0, aMainView.Bounds.Height));

			_Validate();
		}

		internal AuthCredential Credential
		{
			get
			{
				return m_aCredential;
			}
		}
		
		internal bool Cancelled
		{
			get
			{
				return m_fCancelled;
			}
		}
		
		/// <summary>
		/// Works in two passes. The first sums the heights to size the view, and the second places
		/// the parts from the bottom up: credential view, tabs, then header. Example: tabs 320,
		/// credential 100 and header 30 give a height of 16+328+108+46 = 498, with origins at 16,
		/// 124 and 452.
		/// </summary>
		NSView _CreateMainView()
		{
			NSView aMainView = new NSView();

            // A placeholder frame; the height is replaced at the SetFrameSize below once all parts
            // are measured.
            aMainView.Frame = new CGRect(0, 0, View.Frame.Width, View.Frame.Height);
			nfloat fHeight = VMARGIN;

			// Null when no challenge tab applies, and both passes then skip the tab view.
			m_aControlTabView = CreateControlTabView();
			if (m_aControlTabView != null)
			{
				aMainView.AddSubview(m_aControlTabView);
				fHeight += m_aControlTabView.Frame.Height + PADDING;
			}

			m_aCredentialView = _CreateCredentialView(m_aCredential);
			aMainView.AddSubview(m_aCredentialView);
			fHeight += m_aCredentialView.Frame.Height + PADDING;

			m_aHeaderView = _CreateHeaderView(m_aCredential.Caption);
			aMainView.AddSubview(m_aHeaderView);
			fHeight += m_aHeaderView.Frame.Height + VMARGIN;

			aMainView.SetFrameSize(new CGSize(aMainView.Frame.Width, fHeight));

			nfloat fY = VMARGIN;
			m_aCredentialView.SetFrameOrigin(new CGPoint(0, fY));
			
			fY += m_aCredentialView.Frame.Height + PADDING;
			if (m_aControlTabView != null)
			{
				// Centers the tab view horizontally within the view width.
				m_aControlTabView.SetFrameOrigin(new CGPoint(View.Frame.Width / 2 - m_aControlTabView.Frame.Width / 2, fY));
				fY += m_aControlTabView.Frame.Height + PADDING;
			}
			m_aHeaderView.SetFrameOrigin(new CGPoint(HMARGIN, fY));

			return aMainView;
		}

		/// <summary>
		/// Each tab's identifier is the name of its TabView member, which lets
		/// TabController_DidSelect, _SelectTab and _RemoveTab map tabs back. Returns null with no
		/// tabs, and hides the tab strip when there is only one.
		/// </summary>
		NSTabView CreateControlTabView()
		{
			nfloat fWidth = View.Frame.Width - 2 * HMARGIN;
			nfloat fHeight = 320;
			nfloat fToolBarHeight = TOOLBARHEIGHT;
			// Extra toolbar height is added only when both a ChallengeHHDUC and Bluetooth are
			// present.
			if ((m_aCredential.ChallengeHHDUC != null) && (m_fBluetoothPresent == true))
			{
				fHeight += fToolBarHeight;
			}
			
			NSTabView aControlTabView = new NSTabView(new CGRect(0, 0, fWidth, fHeight));
			aControlTabView.DrawsBackground = true;
			aControlTabView.WantsLayer = true;
			aControlTabView.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackground.CGColor;

            if (m_aCredential.ChallengeMatrixCode != null)
			{
				NSTabViewItem aImageTanItem = new NSTabViewItem(new NSString(TabView.ImageTan.ToString()));
				aImageTanItem.Label = Txt.Get("SecretCredentialViewController_ImageTanTab");
				aImageTanItem.View = _CredentialTanImageView();
				
				aControlTabView.Add(aImageTanItem);
			}
			
			if (m_aCredential.ChallengeHHDUC != null)
			{
				NSTabViewItem aTanBeamerTabItem = new NSTabViewItem(new NSString(TabView.TanBeamer.ToString()));
				aTanBeamerTabItem.Label = Txt.Get("SecretCredentialViewController_ChipTanTab");
				aTanBeamerTabItem.View = _CreateTanBeamerBackView();

				aControlTabView.Add(aTanBeamerTabItem);
			}
			
			if (m_fBluetoothPresent == true)
			{
				NSTabViewItem aBluetoothItem = new NSTabViewItem(new NSString(TabView.BlueToothTan.ToString()));
				aBluetoothItem.Label = Txt.Get("SecretCredentialViewController_BluetoothTab");
				aBluetoothItem.View = CreateBlueToothView();

				aControlTabView.Add(aBluetoothItem);
				// The icon update needs the status label and image view that CreateBlueToothView
				// has just created; the device events are subscribed afterwards.
				_UpdateBluetoothIcon();
				_InstallHHD();

				// Restores the tab the user chose last time, as saved by TabController_DidSelect.
				if (this.PreferedTab == TabView.BlueToothTan)
				{
					aControlTabView.Select(aBluetoothItem.Identifier);
				}
			}

			if (m_fIsChipTan == true)
			{
				// The object is created only to ask IsSupported. It is disposed at once when
				// unsupported, so OnClose finds null.
				m_aChipTanUSB = new FinHHDUSB();
				if (m_aChipTanUSB.IsSupported == true)
				{
					_InstallUSB();
					
					NSTabViewItem aUSBTabItem = new NSTabViewItem(new NSString(TabView.USBTan.ToString()));
					aUSBTabItem.Label = Txt.Get("SecretCredentialViewController_USBTab");
					aUSBTabItem.View = CreateUSBTanView();
					
					aControlTabView.Add(aUSBTabItem);
					
					if (this.PreferedTab == TabView.USBTan)
					{
						aControlTabView.Select(aUSBTabItem.Identifier);
					}
				}
				else
				{
					m_aChipTanUSB.Dispose();
					m_aChipTanUSB = null;
				}
			}

			if (m_fIsChipTan == true)
			{
				NSTabViewItem aQRTabItem = new NSTabViewItem(new NSString(TabView.QR.ToString()));
				aQRTabItem.Label = Txt.Get("SecretCredentialViewController_QRTab");
				aQRTabItem.View = _CreateQRTanView();
				
				aControlTabView.Add(aQRTabItem);
				
				if (this.PreferedTab == TabView.QR)
				{
					aControlTabView.Select(aQRTabItem.Identifier);
				}
			}
	
			if (aControlTabView.Count < 1)
			{
				return null;
			}
			if (aControlTabView.Count == 1)
			{
				aControlTabView.TabViewType = NSTabViewType.NSNoTabsNoBorder;
			}

			// Add event handler *AFTER* inserting the tabs
			// so that we won't get a notification on insert
			if (aControlTabView.Count > 1)
			{
				aControlTabView.DidSelect += TabController_DidSelect;
			}

			return aControlTabView;
		}

		/// <summary>
		/// Lays out from the top edge downwards. Example: fY starts at 320-16 = 304, and the icon
		/// occupies y 280 to 304 at x 16.
		/// </summary>
		NSView CreateBlueToothView()
		{
			float fWidth = 400;
			float fHeight = 320;
			float fButtonHeight = BUTTONHEIGHT;
			float fHMargin = 16;

			NSView aBlueToothView = new NSView()
			{
				Frame = new CGRect(0, 0, fWidth, fHeight),
                AutoresizesSubviews = true,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            };
						
			nfloat fY = aBlueToothView.Frame.Height - fHMargin;
			
            m_aBluetoothImageView = new MultipleImageView();
            m_aBluetoothImageView.Frame = new CGRect(fHMargin, fY - fButtonHeight, fButtonHeight, fButtonHeight);
            m_aBluetoothImageView.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			aBlueToothView.AddSubview(m_aBluetoothImageView);

            m_aBluetoothStatusLabel = ElementFactory.CreateHeader(String.Empty);
            m_aBluetoothStatusLabel.Alignment = NSTextAlignment.Left;
            // Centers the label vertically on the 24-point icon row: y = fY - (12 +
            // labelHeight/2). It fills the width to the right of the icon.
            m_aBluetoothStatusLabel.Frame = new CGRect(
				fHMargin + fButtonHeight + PADDING, 
				fY - (fButtonHeight/2 + m_aBluetoothStatusLabel.Frame.Height / 2), 
				fWidth - 2 * fHMargin - fButtonHeight - PADDING, 
				m_aBluetoothStatusLabel.Frame.Height);
			m_aBluetoothStatusLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			aBlueToothView.AddSubview(m_aBluetoothStatusLabel);
			
			// Moves below the icon row plus padding before placing the prompt.
			fY -= fButtonHeight + PADDING;

			float fPromptWidth = fWidth - 2 * fHMargin;
			m_aBluetoothPromptLabel = ElementFactory.CreateReadOnlyTextView(Txt.Get("SecretCredentialViewController_BluetoothPrompt"), fPromptWidth);
			m_aBluetoothPromptLabel.Frame = new CGRect(fHMargin, fY - m_aBluetoothPromptLabel.Frame.Height, fPromptWidth, m_aBluetoothPromptLabel.Frame.Height);
			m_aBluetoothPromptLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			aBlueToothView.AddSubview(m_aBluetoothPromptLabel);
			// AdjustLayout can change the prompt's height, so the frame is set again to keep its
			// top edge at fY.
			m_aBluetoothPromptLabel.AdjustLayout();
			m_aBluetoothPromptLabel.Frame = new CGRect(fHMargin, fY - m_aBluetoothPromptLabel.Frame.Height, fPromptWidth, m_aBluetoothPromptLabel.Frame.Height);

			return aBlueToothView;
		}
		
		/// <summary>
		/// Builds a 320 by 320 QR image from the bytes that CreateBQR returns. The image view
		/// scales it proportionally when the tab resizes.
		/// </summary>
		NSView _CreateQRTanView()
		{
			float fWidth = 400;
			float fHeight = 320;
			float fSquareSize = fHeight;
			
			FinChallengeHHDUC aChallengeHHDUC = FinChallengeHHDUC.FromString(m_aCredential.ChallengeHHDUC, m_aCredential.VersionHHDUC);
			byte[] aChallengeData = aChallengeHHDUC.CreateBQR();
			NSImage aQRImage = QRCode.CreateQRImage(aChallengeData, new CGSize(fSquareSize, fSquareSize));
			
			NSView aQRTanView = new NSView()
			{
				Frame = new CGRect(0, 0, fWidth, fHeight),
                AutoresizesSubviews = true,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            };
            
			NSImageView aImageView = new NSImageView(new CGRect(0, 0, fWidth - 0, fHeight - 0));
			aImageView.Image = aQRImage;
			aImageView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			aImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
			aQRTanView.AddSubview(aImageView);
			
			return aQRTanView;
		}

		/// <summary>
		/// A prompt and a Generate button are stacked from the top; the button sends the challenge
		/// to the USB device.
		/// </summary>
		NSView CreateUSBTanView()
		{
			float fWidth = 400;
			float fHeight = 320;
			float fHMargin = 16;
			float fPromptWidth = fWidth - 2 * fHMargin;

			NSView aToIndexView = new NSView()
			{
				Frame = new CGRect(0, 0, fWidth, fHeight),
                AutoresizesSubviews = true,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            };
						
			nfloat fY = aToIndexView.Frame.Height - fHMargin;
			
			m_aGeneratePromptTextBlock = ElementFactory.CreateReadOnlyTextView(Txt.Get("SecretCredentialViewController_USB_PromptGenerateTan"), fPromptWidth);
			aToIndexView.AddSubview(m_aGeneratePromptTextBlock);
			// Layout runs before the frame is set, so the measured height is used to place the
			// prompt below the top margin.
			m_aGeneratePromptTextBlock.AdjustLayout();
			m_aGeneratePromptTextBlock.Frame = new CGRect(fHMargin, fY - m_aGeneratePromptTextBlock.Frame.Height, fPromptWidth, m_aGeneratePromptTextBlock.Frame.Height);
			m_aGeneratePromptTextBlock.AutoresizingMask = NSViewResizingMask.WidthSizable;
			fY -= m_aGeneratePromptTextBlock.Frame.Height + PADDING;
			
			m_aGenerateButton = ElementFactory.CreateTextButton(Txt.Get("SecretCredentialViewController_USB_ButtonGenerateTan"));
            m_aGenerateButton.Frame = new CGRect(fHMargin, fY - m_aGenerateButton.Frame.Height, m_aGenerateButton.Frame.Width, m_aGenerateButton.Frame.Height);
			aToIndexView.AddSubview(m_aGenerateButton);
			m_aGenerateButton.Activated += GenerateButton_Click;

			return aToIndexView;
		}

		/// <summary>
		/// Parses the selected tab's identifier back to TabView and stores it as the preference. A
		/// parse failure is swallowed, which leaves the stored preference unchanged.
		/// </summary>
		void TabController_DidSelect(object obj, NSTabViewItemEventArgs args)
		{
			try
			{
                NSString aName = (NSString)args.Item.Identifier;
				string sName = aName.ToString();
				TabView eTab = (TabView)Enum.Parse(typeof(TabView), sName);
				this.PreferedTab = eTab;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the maximum for every credential; init later trims the view to the content
		/// height.
		/// </summary>
		static float _GetWindowHeight(AuthCredential aCredential)
		{
			return WINDOWMAXHEIGHT;
		}
		
		/// <summary>
		/// A matrix code takes precedence, so a credential that has both kinds of challenge gets
		/// 350, not 500.
		/// </summary>
		static float _GetWindowWidth(AuthCredential aCredential)
		{
			if (aCredential.ChallengeMatrixCode != null)
			{
				return WINDOWWIDTHPHOTO;
			}
			if (aCredential.ChallengeHHDUC != null)
			{
				return WINDOWWIDTHBEAMER;
			}
			
			return WINDOWWIDTHSIMPLE;
		}

        /// <summary>
        /// The width is fixed to the window width minus both margins, and the height is measured
        /// with SizeThatFits so that long captions wrap.
        /// </summary>
        NSView _CreateHeaderView(string sLabel)
		{
            NSTextField aHeader = ElementFactory.CreateMultiLineLabel(sLabel);
            aHeader.Alignment = NSTextAlignment.Center;
            aHeader.AutoresizingMask = NSViewResizingMask.WidthSizable;
            aHeader.Frame = new CGRect(HMARGIN, 0, m_fWindowWidth - 2*HMARGIN, BUTTONHEIGHT);
            aHeader.Font = NSFont.SystemFontOfSize(20, NSFontWeight.Light);
            aHeader.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;

            CGSize sizeThatFits = aHeader.SizeThatFits(new CGSize(m_fWindowWidth - 2 * HMARGIN, 0));
            aHeader.SetFrameSize(new CGSize(m_fWindowWidth - 2 * HMARGIN, sizeThatFits.Height));

			return aHeader;
		}
		
		/// <summary>
		/// Selects by identifier, using the TabView name assigned when the tab was added.
		/// </summary>
		void _SelectTab(TabView eTab)
		{
			m_aControlTabView.Select(new NSString(eTab.ToString()));
		}
		
		/// <summary>
		/// Removes the tab whose identifier matches; once fewer than two tabs remain, the strip is
		/// hidden as CreateControlTabView does for a single tab.
		/// </summary>
		void _RemoveTab(TabView eTab)
		{
			nint nIndex  = m_aControlTabView.IndexOf(new NSString(eTab.ToString()));
			if (nIndex >= 0)
			{
				m_aControlTabView.Remove(m_aControlTabView.Item(nIndex));
			}

			if (m_aControlTabView.Items.Length < 2)
			{
				m_aControlTabView.TabViewType = NSTabViewType.NSNoTabsNoBorder;
			}
		}

		void OnSecretTextFieldChange(object obj, EventArgs args)
		{
            _Validate();
		}

		void FinishButton_Clicked(object obj, EventArgs args)
		{
			_Finish();
		}

		/// <summary>
		/// Closing the window fires OnClose through the WillClose subscription made in
		/// ViewDidAppear, and OnClose ends the modal loop in Run.
		/// </summary>
		void CancelButton_Clicked(object obj, EventArgs args)
		{
			m_fCancelled = true;
            View.Window.Close();
		}

		/// <summary>
		/// Needs m_aOKButton from _CreateBottomToolBar. The return value lets the finalize handlers
		/// finish only when the secret passes.
		/// </summary>
		bool _Validate()
		{
			// With no secret field, there is nothing to check and OK is always enabled.
			if (m_aSecretTextField == null)
			{
				m_aOKButton.Enabled = true;
				return true;
			}

	        bool fOk = _IsValidSecret(m_aSecretTextField.StringValue, m_aCredential.SecretMaxLength);
			m_aOKButton.Enabled = fOk;
			return fOk;
		}

		/// <summary>
		/// Example: with a maximum of 6, "1234567" fails. A maximum of 0 or less means no length
		/// limit, so any non-empty secret passes.
		/// </summary>
		bool _IsValidSecret(string sSecret, int nSecretMaxLength)
		{
			if (string.IsNullOrEmpty(sSecret))
			{
				return false;
			}
			if ((sSecret.Length > nSecretMaxLength) && (nSecretMaxLength > 0))
			{
				return false;
			}
			return true;
		}
	
		NSView _CreateTanBeamerBackView()
		{
            float fHMargin = HMARGIN;
            float fWidth = m_fWindowWidth - 2 * fHMargin;
			float fHeight = 320;
            float fChallengeImageHeight = 180;

			// The control width is restored from the saved setting; the plus and minus handlers
			// write it back.
			int nWidth = BankingFormSettings.TanBeamerControlWidth;
			m_aTanBeamerBackView = new NSView(new CGRect(0, 0, fWidth, fHeight));

            m_aTanBeamerControl = new FinTanBeamerControl();
			m_aTanBeamerControl.SetFrameSize(new CGSize(nWidth, fChallengeImageHeight));
			// Centers the control horizontally and places it 16 points below the top of the back
			// view.
			m_aTanBeamerControl.SetFrameOrigin(new CGPoint((m_aTanBeamerBackView.Frame.Width - nWidth)/2, fHeight - 16 - fChallengeImageHeight));
			m_aTanBeamerBackView.AddSubview(m_aTanBeamerControl);

			m_aMakeBiggerButton = _CreateTextButton(@"+");
			m_aMakeBiggerButton.WantsLayer = true;
            m_aMakeBiggerButton.IgnoresMultiClick = false;
			m_aMakeBiggerButton.SetFrameSize(new CGSize(40, BUTTONHEIGHT));
			m_aMakeBiggerButton.SetFrameOrigin(new CGPoint(fWidth - m_aMakeBiggerButton.Frame.Width, fHeight - 16 - BUTTONHEIGHT));
            m_aMakeBiggerButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
			m_aTanBeamerBackView.AddSubview(m_aMakeBiggerButton);

			m_aMakeSmallerButton = _CreateTextButton(@"-");
            m_aMakeSmallerButton.IgnoresMultiClick = false;
            m_aMakeSmallerButton.SetFrameSize(new CGSize(40, BUTTONHEIGHT));
			// The minus button sits left of the plus button and overlaps it by 4 points.
			m_aMakeSmallerButton.SetFrameOrigin(new CGPoint(m_aMakeBiggerButton.Frame.X - m_aMakeSmallerButton.Frame.Width + 4, fHeight - 16 - BUTTONHEIGHT));

            m_aMakeSmallerButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
            m_aTanBeamerBackView.AddSubview(m_aMakeSmallerButton);

			// Example: a width of 200 becomes 210, and X moves 5 left to keep the center. With a
			// back view of 468 (500-32), the plus button disables once the width plus 10 reaches
			// 468, for example at 460.
			m_aMakeBiggerButton.Activated += delegate {
				float fDelta = 10;
                m_aTanBeamerControl.SetFrameSize(new CGSize(m_aTanBeamerControl.Frame.Width + fDelta, m_aTanBeamerControl.Frame.Height));
                m_aTanBeamerControl.SetFrameOrigin(new CGPoint(m_aTanBeamerControl.Frame.X - fDelta / 2, m_aTanBeamerControl.Frame.Y));
				if (m_aTanBeamerControl.Frame.Width + fDelta >= m_aTanBeamerBackView.Frame.Width)
				{
					m_aMakeBiggerButton.Enabled = false;
				}
				BankingFormSettings.TanBeamerControlWidth = (int)m_aTanBeamerControl.Frame.Width;

				m_aMakeSmallerButton.Enabled = true;
			};

			// fDelta is negative, so X moves 5 right. Example: 50 shrinks to 40, and 40-10 = 30 is
			// at most 30, so the minus button disables and 40 is the smallest width.
			m_aMakeSmallerButton.Activated += delegate {
				float fDelta = -10;
                m_aTanBeamerControl.SetFrameSize(new CGSize(m_aTanBeamerControl.Frame.Width + fDelta, m_aTanBeamerControl.Frame.Height));
                m_aTanBeamerControl.SetFrameOrigin(new CGPoint(m_aTanBeamerControl.Frame.X - fDelta / 2, m_aTanBeamerControl.Frame.Y));
                if (m_aTanBeamerControl.Frame.Width - Math.Abs(fDelta) <= Math.Abs(fDelta * 3))
				{
					m_aMakeSmallerButton.Enabled = false;
				}
				BankingFormSettings.TanBeamerControlWidth = (int)m_aTanBeamerControl.Frame.Width;

				m_aMakeBiggerButton.Enabled = true;
			};

			// The animation starts only for a non-null challenge and a visible control; OnClose
			// stops it while it is running.
			m_aTanBeamerControl.ChallengeHHDUC = FinChallengeHHDUC.FromString(m_aCredential.ChallengeHHDUC, m_aCredential.VersionHHDUC);
			if ((m_aCredential.ChallengeHHDUC != null) && (m_aTanBeamerControl.Hidden == false))
			{
				m_aTanBeamerControl.Start();
			}

			return m_aTanBeamerBackView;
		}

		NSView _CredentialTanImageView()
		{
			// The matrix code bytes are read as image data, and the view takes the image's natural
			// size.
			NSImage aChallengeImage = new NSImage(NSData.FromArray(m_aCredential.ChallengeMatrixCode));
			NSView aImageView = new NSImageView()
			{
				ImageScaling = NSImageScale.ProportionallyUpOrDown,
				Image = aChallengeImage,
				Frame = new CGRect(new CGPoint(0, 0), aChallengeImage.Size)
			};
			return aImageView;
		}

		/// <summary>
		/// OK is right-aligned and vertically centered in the 48-point bar, and Return activates
		/// it. Cancel is placed to the left of OK.
		/// </summary>
		NSView _CreateBottomToolBar(nfloat fWidth, bool fOKButtonOnly)
		{
			NSView aToolBarView = new NSView();
            aToolBarView.Frame = new CGRect(0, 0, fWidth, TOOLBARHEIGHT);

			m_aOKButton = _CreateTextButton(Txt.Get("OK"));
			m_aOKButton.WantsLayer = true;
			m_aOKButton.Frame = new CGRect(fWidth - m_aOKButton.Frame.Width - HMARGIN, (TOOLBARHEIGHT - m_aOKButton.Frame.Height) / 2, m_aOKButton.Frame.Width, m_aOKButton.Frame.Height);
			m_aOKButton.Activated += FinishButton_Clicked;
			aToolBarView.AddSubview(m_aOKButton);
            m_aOKButton.KeyEquivalent = "\r";

			if (!fOKButtonOnly)
			{
				m_aCancelButton = _CreateTextButton(Txt.Get("Cancel"));
				m_aCancelButton.WantsLayer = true;
				m_aCancelButton.Frame = new CGRect(m_aOKButton.Frame.Left - m_aOKButton.Frame.Width, (TOOLBARHEIGHT - m_aCancelButton.Frame.Height) / 2, m_aCancelButton.Frame.Width, m_aCancelButton.Frame.Height);
				m_aCancelButton.Activated += CancelButton_Clicked;
				aToolBarView.AddSubview(m_aCancelButton);
			}
			
			return aToolBarView;
		}
		
		NSButton _CreateTextButton(string sTitle)
		{
			return ElementFactory.CreateTextButton(sTitle);
		}

		/// <summary>
		/// Values are copied only when a secret field exists. The user name is copied only with the
		/// UserNameField flag and a field; the save choice only with Savable. Closing then runs
		/// OnClose.
		/// </summary>
		void _Finish()
		{
			if (m_aSecretTextField != null)
			{
				m_aCredential.SecretValue = m_aSecretTextField.StringValue;
				if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.UserNameField) == true)
				{
					if (m_aUserTextBox != null)
					{
						m_aCredential.UserNameValue = m_aUserTextBox.StringValue;
					}
				}
				if ((m_aCredential.Flags & AuthCredentialFlags.Savable) != 0)
				{
					m_aCredential.SaveSecretValue = (m_aSaveSecretCheckbox.State == NSCellStateValue.On);
				}
			}
			m_fCancelled = false;
            View.Window.Close();
		}

		/// <summary>
		/// Each device is unsubscribed before it is disposed or aborted, so no late callbacks reach
		/// a closing view. StopModal lets Run continue, and WillClose is raised last.
		/// </summary>
		void OnClose(object sender, EventArgs e)
		{
			if ((m_aTanBeamerControl != null) && (m_aTanBeamerControl.IsRunning == true))
			{
				m_aTanBeamerControl.Stop();
			}
			
			_UnInstallUSB();
			if (m_aChipTanUSB != null)
			{
				m_aChipTanUSB.Dispose();
				m_aChipTanUSB = null;
			}
			
			this._UninstallHHD();
			if (m_aHHD != null)
			{
				m_aHHD.AbortHHDUC();
				m_aHHD = null;
			}
			
			NSApplication.SharedApplication.StopModal();

			if (this.WillClose != null)
			{
				this.WillClose(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sizes a titled window to the view and presents it as a sheet on the parent.
		/// RunModalForWindow blocks until OnClose calls StopModal, and then the sheet is ended and
		/// hidden.
		/// </summary>
		public static void Run(SecretCredentialViewController aSheet, NSWindow aParentWindow)
		{
			NSApplication aApp = NSApplication.SharedApplication;
			
			NSWindow aSheetWindow = new NSWindow(new CGRect(0, 0, aSheet.View.Frame.Width, aSheet.View.Frame.Height), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
			// From Mojave on, the appearance is set explicitly for both themes; on older systems
			// it is set only for the dark theme.
			if (MacVersion.IsMojaveOrHigher() == true)
			{
				aSheetWindow.Appearance = AppTheme.Singleton.IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}
			else if (AppTheme.Singleton.IsLightTheme == false)
			{
				aSheetWindow.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}
			aSheetWindow.ContentViewController = aSheet;
			
			aApp.BeginSheet(aSheetWindow, aParentWindow);
			aApp.RunModalForWindow(aSheetWindow);
			aApp.EndSheet(aSheetWindow);
			aSheetWindow.OrderOut(aSheet);
		}

		
		/// <summary>
		/// Sends the challenge held by the beamer control to the USB device. On success the button
		/// stays disabled until the error handler enables it again. Exceptions are swallowed.
		/// </summary>
		void GenerateButton_Click(object sender, EventArgs e)
		{
			if (m_aChipTanUSB != null)
			{
				try
				{
					FinChallengeHHDUC aHHDUCChallenge = m_aTanBeamerControl.ChallengeHHDUC;
					byte[] aTransmission = aHHDUCChallenge.CreateTransmissionBlock();
					FinHHDError eError = m_aChipTanUSB.TransmitHHDUC(aTransmission);
					if (eError == FinHHDError.None)
					{
						m_aGenerateButton.Enabled = false;
						m_aGeneratePromptTextBlock.Value = Txt.Get("SecretCredentialViewController_USB_PromptGeneratingTan");
					}
					else
					{
						MsgBox.ShowError(FinHHD.GetErrorText(eError, 0));
					}
                }
                catch
                {
                }
			}
		}

		/// <summary>
		/// Device callbacks are moved to the main thread before they touch views. A null code
		/// becomes empty text, and the device is then told to finalize.
		/// </summary>
		void ChipTanUSB_ReceiveTAN(object sender, FinHHDTanEventArgs e)
		{
            this.InvokeOnMainThread(() => {
                if (m_aSecretTextField != null)
                {
                    m_aSecretTextField.StringValue = (e.Tan == null ? string.Empty : e.Tan);
					if (m_aChipTanUSB != null)
					{
						m_aChipTanUSB.FinalizeHHDUC(true);
					}
                }
            });
        }

		/// <summary>
		/// Calls _Validate itself because assigning StringValue from code does not raise the
		/// field's change notification, so the OK state may be stale.
		/// </summary>
		void ChipTanUSB_ReceiveFinalize(object sender, FinHHDFinalizeEventArgs e)
		{
            this.InvokeOnMainThread(() => {
                if (_Validate() == true)
                {
                    _Finish();
                }
            });
        }

		/// <summary>
		/// Shows the error and restores the prompt and button so that the user can retry.
		/// </summary>
		void ChipTanUSB_ReceiveError(object sender, FinHHDErrorEventArgs e)
		{
            this.InvokeOnMainThread(() => {
                MsgBox.ShowError(e.ErrorText);
                m_aGenerateButton.Enabled = true;
                m_aGeneratePromptTextBlock.Value = Txt.Get("SecretCredentialViewController_USB_PromptGenerateTan");
            });
		}

		/// <summary>
		/// Pairs with _UnInstallUSB, which removes the same three handlers; both do nothing when
		/// there is no device.
		/// </summary>
		void _InstallUSB()
		{
			if (m_aChipTanUSB != null)
			{
				m_aChipTanUSB.ReceiveTAN += ChipTanUSB_ReceiveTAN;
				m_aChipTanUSB.ReceiveFinalize += ChipTanUSB_ReceiveFinalize;
				m_aChipTanUSB.ReceiveError += ChipTanUSB_ReceiveError;
			}
		}
		
		void _UnInstallUSB()
		{
			if (m_aChipTanUSB != null)
			{
				m_aChipTanUSB.ReceiveTAN -= ChipTanUSB_ReceiveTAN;
				m_aChipTanUSB.ReceiveFinalize -= ChipTanUSB_ReceiveFinalize;
				m_aChipTanUSB.ReceiveError -= ChipTanUSB_ReceiveError;
			}
		}

		/// <summary>
		/// Pairs with _UninstallHHD; both do nothing when m_aHHD is null, which happens whenever
		/// Bluetooth is absent.
		/// </summary>
		void _InstallHHD()
		{
			if (m_aHHD != null)
			{
                m_aHHD.BluetoothStateChanged += HHD_BluetoothStateChanged;
                m_aHHD.ReceiveTAN += HHD_ReceiveTAN;
                m_aHHD.ReceiveFinalize += HHD_ReceiveFinalize;
			}
		}
		
		void _UninstallHHD()
		{
			if (m_aHHD != null)
			{
				m_aHHD.BluetoothStateChanged -= HHD_BluetoothStateChanged;
				m_aHHD.ReceiveTAN -= HHD_ReceiveTAN;
				m_aHHD.ReceiveFinalize -= HHD_ReceiveFinalize;
			}
		}

        /// <summary>
        /// Updates the icon only once the Bluetooth tab has been built.
        /// </summary>
        void HHD_BluetoothStateChanged(object sender, EventArgs e)
        {
            this.InvokeOnMainThread(() => {
                if (m_aBluetoothImageView != null)
                {
                    _UpdateBluetoothIcon();
                }
            });
        }

		/// <summary>
		/// Same flow as the USB handler: fill the field on the main thread, then ask the device to
		/// finalize.
		/// </summary>
		void HHD_ReceiveTAN(object sender, HHDTanEventArgs e)
		{
            this.InvokeOnMainThread(() => {
                if (m_aSecretTextField != null)
                {
                    m_aSecretTextField.StringValue = (e.Tan == null ? string.Empty : e.Tan);
                    m_aHHD.FinalizeHHDUC(true);
                }
            });
        }

		void HHD_ReceiveFinalize(object sender, EventArgs e)
		{
            this.InvokeOnMainThread(() => {
                if (_Validate() == true)
                {
                    _Finish();
                }
            });
        }

		/// <summary>
		/// Shows the device's state text, or empty text when there is none, and picks the icon per
		/// state. Scanning animates two images, and Connected also switches to the Bluetooth tab.
		/// Exceptions are logged, not thrown.
		/// </summary>
		void _UpdateBluetoothIcon()
		{
			if (m_aBluetoothStatusLabel != null)
			{
				string sText = (m_aHHD != null ? m_aHHD.BluetoothStateText : null);
				m_aBluetoothStatusLabel.StringValue = (sText == null ? string.Empty : sText);
			}

			if (m_aBluetoothImageView != null)
			{
				HHDHostState eState = (m_aHHD != null ? m_aHHD.BluetoothState : HHDHostState.NotPresent);
				try
				{
					switch (eState)
					{
						case HHDHostState.NotPresent:
						case HHDHostState.PoweredOff:
							m_aBluetoothImageView.SetImages(BankingFormImages.BluetoothOff);
							break;
						case HHDHostState.Scanning:
							m_aBluetoothImageView.SetImages(BankingFormImages.BluetoothScan, BankingFormImages.Bluetooth);
							m_aBluetoothImageView.Start();
							break;
						case HHDHostState.Connecting:
							m_aBluetoothImageView.SetImages(BankingFormImages.Bluetooth);
							break;
						case HHDHostState.Connected:
							m_aBluetoothImageView.SetImages(BankingFormImages.BluetoothConnected);
							_SelectTab(TabView.BlueToothTan);
							break;
					}
				}
				catch (Exception e)
				{
					App.Singleton.Logging.Message(e.ToString());
				}
			}
		}

		/// <summary>
		/// The names serve as tab identifiers and the numbers are stored in settings, so reordering
		/// the members changes what saved preferences mean.
		/// </summary>
		enum TabView
		{
			ImageTan,
			TanBeamer,
			BlueToothTan,
			USBTan,
			QR,
		}
		
		/// <summary>
		/// The stored integer is cast to the enum. A number matching no member compares unequal to
		/// every tab, so no tab is preselected.
		/// </summary>
		TabView PreferedTab
		{
			get
			{
				TabView eTab = TabView.TanBeamer;
				int nTab = BankingFormSettings.SecretCredentialPrefTab;
				try
				{
					eTab = (TabView)nTab;
				}
				catch
				{
				}
				return eTab;
			}
			set
			{
				BankingFormSettings.SecretCredentialPrefTab = (int)value;
			}
		}
	}
}
