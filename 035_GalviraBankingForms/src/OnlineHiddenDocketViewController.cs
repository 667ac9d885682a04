/*
 * Shows the progress of an online script as a single hidden strip: a spinner or status icon on the
 * left, the current docket text in a clickable button, and a cancel button on the right. RunScript
 * stores the script and the close callback, resets the strip, switches to Running, calls
 * StopTimeOut on the application delegate and then starts the script with this controller as its
 * docket. The script then calls back through Append, SelectObject, GetCredential, Cancel and
 * Finish. The first Append makes the strip visible and raises VisibleChanged. Finish switches to
 * Standby and may raise ShowTraces or close, and ScriptFinished clears the script and calls
 * KeepAlive on the main thread.
 */
using System;
using System.Collections.Generic;
using AppKit;
using System.Drawing;
using Galvira.Forms;
using Galvira.FinModel;
using Foundation;
using Galvira.BluetoothHHD;
using Galvira.AppBase;
using Galvira.Mac;
using CoreGraphics;


namespace Galvira.BankingForms
{
	public sealed class OnlineHiddenDocketViewController : NSViewController, IOnlineDocket
	{
		static nfloat CANCELBUTTON = 48;
		/// <summary>
		/// Side of the square icon and spinner frames, also used in _Layout to offset and narrow
		/// the text button.
		/// </summary>
		static nfloat IMAGESIZE = 24;
		static nfloat PROGRESSINDICATOR = 24;
		static nfloat HEIGHT = PROGRESSINDICATOR;

		NSProgressIndicator 	m_aNSProgressIndicator;
		NSButton 				m_aCancelButton;
		ShinyButton 			m_aProgressButton;
		NSImageView				m_aImageView;

		OnlineScript			m_aScript;
		Action			m_fnOnDocketClosed;

		OnlineDocketState		m_nState;

		public event EventHandler VisibleChanged;

		HHD						m_aHHD;
		

		public OnlineHiddenDocketViewController ():
			base()
		{
			// The strip starts hidden and is only shown through _SetVisible, on the first Append.
			View = new View(){ BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorInverseBackground};
			View.AutoresizesSubviews = true;
			View.AutoresizingMask = NSViewResizingMask.WidthSizable;
			View.Hidden = true;

			m_aImageView = new NSImageView ();
			m_aImageView.AutoresizingMask = NSViewResizingMask.MinXMargin;
			View.AddSubview (m_aImageView);

			m_aNSProgressIndicator = new NSProgressIndicator ();
			m_aNSProgressIndicator.Indeterminate = true;
			m_aNSProgressIndicator.Style = NSProgressIndicatorStyle.Spinning;
			m_aNSProgressIndicator.AutoresizingMask = NSViewResizingMask.MinXMargin;
			View.AddSubview (m_aNSProgressIndicator);

			// The cancel button stays hidden until SwitchToState(Running) shows it.
			NSImage aImage = FormIconsSourceCollection.Singleton.GetImage("FormCancel", AppThemeImplBase<NSColor>.Singleton.ShinyColorInverseText);
			m_aCancelButton = ElementFactory.CreateImageButton (aImage, Txt.Get("Cancel"));
			m_aCancelButton.Activated += CancelButton_Clicked;
			m_aCancelButton.Bordered = false;
			m_aCancelButton.Appearance = NSAppearance.GetAppearance(NSAppearance.NameLightContent);
			m_aCancelButton.Hidden = true;

			m_aCancelButton.AutoresizingMask = NSViewResizingMask.MaxXMargin;
			View.AddSubview (m_aCancelButton);

			// Clicking the text calls ProgressLabel_Clicked, which only acts once the script is in
			// Standby with a saved trace.
			m_aProgressButton = ElementFactory.CreateTextShinyButton (string.Empty, ProgressLabel_Clicked, 100);

			m_aProgressButton.BorderColor = NSColor.Clear;
			m_aProgressButton.Alignment = NSTextAlignment.Left;
			m_aProgressButton.BackgroundColor = NSColor.Clear;

			m_aProgressButton.AutoresizingMask = NSViewResizingMask.WidthSizable;

			View.AddSubview (m_aProgressButton);
			_Layout ();
		}

		public override void ViewWillLayout ()
		{
			base.ViewWillLayout ();
			// Frames are recomputed from the current view size on every layout pass.
			_Layout ();

		}

		private void _Layout()
		{
			// Example: with a view 400 by 24 and a 48 by 24 cancel button, the cancel button sits
			// at x 336, y 0; the text button starts at 16+24+8 = 48 and is 400-32-48-24-8 = 288
			// wide.
			m_aCancelButton.Frame = new CGRect (
				View.Frame.Width - 16 - m_aCancelButton.Frame.Width,
				View.Frame.Height / 2 - m_aCancelButton.Frame.Height / 2,
				m_aCancelButton.Frame.Width, m_aCancelButton.Frame.Height);

			m_aProgressButton.Frame = new CGRect (
				16 + IMAGESIZE + 8,
				View.Frame.Height / 2 - m_aProgressButton.Frame.Height / 2,
				View.Frame.Width - 32 - m_aCancelButton.Frame.Width - IMAGESIZE - 8,
				m_aProgressButton.Frame.Height);

			m_aImageView.Frame = new CGRect(16, 
				View.Frame.Height/2 - IMAGESIZE / 2, 
				IMAGESIZE, IMAGESIZE);

			// The spinner shares the icon's frame; _Reset and the Standby state decide which of
			// the two is visible.
			m_aNSProgressIndicator.Frame = new CGRect(
				16, View.Frame.Height / 2 - IMAGESIZE / 2, IMAGESIZE, IMAGESIZE);
		}


		public void AbortIfRunning()
		{
			// Does nothing when no script is set or the script is not Running.
			if (CurrentScript != null && CurrentScript.DocketState == OnlineDocketState.Running)
			{
				CurrentScript.AbortScript();
			}
		}


		public void PlaySound(OnlineDocketSound nSound)
		{
			BankingSounds.PlaySound(nSound);
		}

		#region properties

		public bool Visible
		{
			get { return !View.Hidden; }
		}


		public OnlineScript CurrentScript
		{
			get { return m_aScript; }
		}



		#endregion




		#region IOnlineDocket implementation

		public void Cancel()
		{
			// Needs m_aScript to be set; it shows the current item again and removes the cancel
			// button so it cannot be pressed twice.
			Append (m_aScript.CurrentDocketItem.Icon, m_aScript.CurrentDocketItem.Text);
			m_aCancelButton.Hidden = true;
		}
			

		public void Append(OnlineDocketIcon nIcon, string sText)
		{
			// Showing the strip here raises VisibleChanged only when it was hidden before.
			_SetVisible(true);

			var values = new List<NSObject>{
				AppThemeImplBase<NSColor>.Singleton.ShinyColorInverseText,
			};
			var keys = new List<NSObject>{
				NSStringAttributeKey.ForegroundColor
			};

			var dictionary = NSDictionary.FromObjectsAndKeys (values.ToArray(), keys.ToArray());
			// Null text falls back to the current docket item's text, which requires a script to
			// be set.
			var unbolded = new NSAttributedString(sText ?? m_aScript.CurrentDocketItem.Text, dictionary);
			m_aProgressButton.AttributedTitle = unbolded;
			
			
			m_aImageView.Image = OnlineDocketCell.GetImage(nIcon);
			_Layout ();
		}


		public void RunScript(OnlineScript aScript, Action fnOnDocketClosed)
		{
			// The ScriptFinished handler is attached before the script runs, so a script that
			// finishes at once is still seen.
			m_aScript = aScript;
			m_aScript.ScriptFinished += Script_ScriptFinished;

			m_fnOnDocketClosed = fnOnDocketClosed;

			// _Reset hides the icon and shows the spinner before Running starts the animation.
			_Reset();
			SwitchToState(OnlineDocketState.Running);

			((ITryKeepAlive) (NSApplication.SharedApplication.Delegate)).StopTimeOut(true);

			// Started last, so every callback from the script finds the script, callback and state
			// already set.
			m_aScript.RunScript(this, false);
		}
			

		public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
		{
			SelectObjectSheet aChooseTanMethodSheet = null;

			object aReturnObject = null;

			aChooseTanMethodSheet = new SelectObjectSheet(sHeading, sPrompt, vObjects);
			// When the sheet closes, the script gets the selected object, or null when the sheet
			// was cancelled, but only if a script is still set.
			aChooseTanMethodSheet.WillClose += delegate(Object sender, EventArgs e) {

				if (m_aScript != null)
				{

					aReturnObject = aChooseTanMethodSheet.GetSelectedObject();

					m_aScript.SelectObjectFinished(aChooseTanMethodSheet.Cancelled ? null : aReturnObject);
				}
			};
			SelectObjectSheet.Run(aChooseTanMethodSheet, View.Window);
		}
			

		public void GetCredential(Galvira.AuthUI.AuthCredential aCredential)
		{
			SecretCredentialViewController	aSecretCredentialViewController = null;
			HHD aHHD = null;

			// A Bluetooth device object is created only for a credential with an HHDUC challenge;
			// otherwise the credential view gets null.
			if (aCredential.ChallengeHHDUC != null)
			{
				aHHD = _GetHHD();
				// The error handler is detached before it is attached, so it runs once per device
				// error.
				aHHD.ReceiveError -= HHD_ReceiveError;
				aHHD.ReceiveError += HHD_ReceiveError;
			}

			aSecretCredentialViewController = new SecretCredentialViewController (aCredential, aHHD);

			aSecretCredentialViewController.WillClose += delegate(Object sender, EventArgs e) {

				bool	fSuccessfulCredentialInput =  !aSecretCredentialViewController.Cancelled;

				// Reports only whether the input was confirmed, not the credential itself.
				m_aScript.GetCredentialFinished(fSuccessfulCredentialInput);
			};

			SecretCredentialViewController.Run(aSecretCredentialViewController, View.Window);
		}

		#endregion


		#region private methods - UI stuff

		private void _Reset()
		{
			m_aImageView.Hidden = true;
			m_aImageView.Image = null;

			m_aNSProgressIndicator.Hidden = false;
			_Layout ();
		}

		private void _SetVisible(bool fVisible)
		{
			// The condition is true when the current state differs from the wanted one, so
			// VisibleChanged fires only on a real change: hidden and asked to show toggles and
			// raises, a second call does nothing.
			if (View.Hidden == fVisible)
			{
				View.Hidden = !fVisible;
				_OnVisibleChanged();
			}
		}


		private void _OnVisibleChanged()
		{
			if (VisibleChanged != null)
			{
				VisibleChanged(this, EventArgs.Empty);
			}
		}

		private void SwitchToState(OnlineDocketState nState)
		{
			m_nState = nState;

			switch (m_nState)
			{
				// Cancel is disabled when the script's CancelFlag is already set.
				case OnlineDocketState.Running:
					m_aNSProgressIndicator.StartAnimation (this);
					m_aNSProgressIndicator.Hidden = false;
					m_aCancelButton.Enabled = !m_aScript.CancelFlag;
					m_aCancelButton.Hidden = false;
						
					break;

				// Standby stops the spinner and shows the status icon in its place; the cancel
				// button is enabled but its visibility is left as it is.
				case OnlineDocketState.Standby:
					m_aNSProgressIndicator.StopAnimation (this);
					m_aNSProgressIndicator.Hidden = true;
					m_aImageView.Hidden = false;
					m_aCancelButton.Enabled = true;
					break;

				// These states only record the state and relayout.
				case OnlineDocketState.Active:
					break;

				default:
					break;

				case OnlineDocketState.Finished:
					break;
				case OnlineDocketState.Aborted:
					break;
			}

			_Layout();
		}

		private HHD _GetHHD()
		{
			// One device object is created lazily and reused for the lifetime of this controller.
			if (m_aHHD != null)
			{
				return m_aHHD;
			}

			return _CreateHHD();
		}


		private HHD _CreateHHD()
		{
			IHHDHost	aHost = new HHDHost();
			m_aHHD = new HHD(aHost);
			return m_aHHD;
		}

		void HHD_ReceiveError (object sender, HHDErrorEventArgs e)
		{
			// Device errors are moved to the main thread before touching the UI; a cancelled error
			// adds no docket line but still shows the message box.
			InvokeOnMainThread(() => 
				{
					var 	aMessage = e.ErrorText;

					if (e.Error != HHDError.Cancelled)
					{
						Append(OnlineDocketIcon.Error, aMessage);
					}
					MsgBox.ShowError(aMessage);
				});
		}

		private void ProgressLabel_Clicked(object obj, System.EventArgs args)
		{
			// Klick on last docket-line.
			// If error and has trace → switch to Traces-Viewer.

			OnlineScript	aScript = m_aScript;		// save the backing field as it will be set to null before switching.

			if (aScript != null && aScript.DocketState == OnlineDocketState.Standby && aScript.SavedTrace != null)
			{
				// The strip is closed before the traces viewer is requested.
				_Close();
				_ShowOnlineTracesViewer();
			}
		}

		#endregion

		#region user methods

		private void CancelButton_Clicked(System.Object sender, System.EventArgs e)
		{
			// With no script or a script in Standby the button closes the strip; otherwise the
			// strip stays and the script decides how to stop.
			if(m_aScript == null || m_aScript.DocketState == OnlineDocketState.Standby)
			{
				_Close();
			}
			else
			{
				m_aScript.CancelScript();       // notify the script that user clicked Cancel.
			}
		}


		// call this to close UI.
		private void _Close()
		{
			// The script is cleared first, then VisibleChanged is raised, then the close callback
			// runs.
			m_aScript = null;
			_SetVisible(false);
			m_fnOnDocketClosed?.Invoke();
		}


		/// <summary>
		/// Shows the final docket line, shows the traces on errors and closes the docket if fClose is set.
		/// </summary>
		public void Finish(bool fClose)
		{
			m_aCancelButton.Hidden = true;

			// The icon is the worst item's icon while the text is the current item's text, so an
			// earlier error stays visible under the final message.
			OnlineDocketIcon	nWorstIcon = m_aScript.WorstDocketItem.Icon;
			string 				sText = m_aScript.CurrentDocketItem.Text;
			Append(nWorstIcon, sText);

			SwitchToState(OnlineDocketState.Standby);

			// Compares by enum order: any icon at or above Error, together with a saved trace,
			// raises ShowTraces, before an optional close.
			if ((int) m_aScript.WorstDocketItem.Icon >= (int) OnlineDocketIcon.Error
					&& m_aScript.SavedTrace != null)
			{
				_ShowOnlineTracesViewer();
			}

			// Closes only when fClose is set.
			if (fClose)
			{
				_Close();
			}
		}


		private void _ShowOnlineTracesViewer()
		{
			if(ShowTraces != null)
				ShowTraces(this, EventArgs.Empty);
		}


		private void Script_ScriptFinished(object sender, EventArgs e)
		{
			// Detaches through the field, so the handler is left attached when the script was
			// already cleared by _Close.
			if (m_aScript != null)
			{
				m_aScript.ScriptFinished -= Script_ScriptFinished;
			}

			((NSThread.Current)).BeginInvokeOnMainThread(() =>
			{
				// Queued to the main thread, where the script reference is cleared and KeepAlive
				// undoes the StopTimeOut call made in RunScript.
				m_aScript = null;
				((ITryKeepAlive) (NSApplication.SharedApplication.Delegate)).KeepAlive(true);
			});
		}


		/// <summary>
		/// Raised when traces should be shown, from Finish on errors or from a click on the text in
		/// Standby.
		/// </summary>
		public event EventHandler ShowTraces;

		#endregion
	}
}
