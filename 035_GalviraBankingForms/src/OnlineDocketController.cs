/*
 * Shows the progress of an online script as a growing list inside a sheet, with Close and Cancel
 * buttons, and serves as the IOnlineDocket the script calls back into. RunScript stores the
 * script, listens for its end, pauses the application timeout and starts it. The script then calls
 * Append, GetCredential, SelectObject and Finish. Append adds rows through TableViewSource, and
 * TableViewDelegate builds and measures an OnlineDocketCell for each row. The credential and
 * selection sheets report back through the script's GetCredentialFinished and SelectObjectFinished
 * when they close. RunScript must run before the Cancel button or these sheets are used, because
 * m_aScript is dereferenced there without a check.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.FinModel;
using Galvira.BluetoothHHD;
using Galvira.Mac;

namespace Galvira.BankingForms
{
	sealed class OnlineDocketViewController : NSViewController, IOnlineDocket
	{
		NSTableView m_aTableView;
		TableViewSource m_aTableViewSource;
		NSScrollView m_aScrollingContainer;
		NSButton m_aFinishButton;
		NSButton m_aCancelButton;
		NSView m_aBottomToolBarView;
		const float TOOLBARHEIGHT = 48;
		const float fButtonWidth = 100;
		const float fButtonHeight = 40;

		OnlineScript m_aScript;
		Action m_fnOnDocketClosed;
		HHD m_aHHD;

		/// <summary>
		/// The caption label is added only on Big Sur or later, and fToolBarHeight reserves its
		/// height plus a 24-point top gap and 16 points below. A 24-point label therefore reserves
		/// 64.
		/// </summary>
		internal OnlineDocketViewController(CGRect aFrame, string sCaption)
		{
			View = new NSView(aFrame);
			View.AutoresizesSubviews = true;
			View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			nfloat fToolBarHeight = 0;

			if (MacVersion.IsBigSurOrHigher())
			{
				var aLabel = ElementFactory.CreateLabel(sCaption);
				aLabel.Alignment = NSTextAlignment.Center;
				aLabel.Frame = new CGRect(0, 0, aFrame.Width, -1);
				aLabel.Font = NSFont.SystemFontOfSize(20, NSFontWeight.Light);
				aLabel.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
				aLabel.SizeToFit();
				aLabel.Frame = new CGRect(0, aFrame.Height - 24 - aLabel.Frame.Height, aFrame.Width, aLabel.Frame.Height);
				View.AddSubview(aLabel);

				// Abstand von der Caption
				fToolBarHeight = aLabel.Frame.Height + 24 + 16;
			}


			// The scroll area sits above the 48-point bottom toolbar. In a 400-point view with a
			// 64-point caption reserve, it is 288 points tall.
			m_aScrollingContainer = CreateScroller(new CGRect(0, TOOLBARHEIGHT, View.Frame.Width, View.Frame.Height - TOOLBARHEIGHT - fToolBarHeight));
			m_aScrollingContainer.AutoresizesSubviews = true;
			m_aScrollingContainer.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			View.AddSubview(m_aScrollingContainer);

			var fWidth = View.Frame.Width - 2.0f * m_aScrollingContainer.VerticalLineScroll;

			m_aTableView = new NSTableView();
			m_aTableView.AutoresizesSubviews = true;
			m_aTableView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			var aTableColumn = new NSTableColumn("Column1");
			aTableColumn.Width = fWidth;
			m_aTableView.AddColumn(aTableColumn);

			m_aTableViewSource = new TableViewSource(this);

			m_aTableView.DataSource = m_aTableViewSource;
			m_aTableView.Delegate = new TableViewDelegate();

			m_aTableView.HeaderView = new NSTableHeaderView(new CGRect(0, 0, fWidth, 0));
			m_aTableView.HeaderView.Hidden = true;

			m_aTableView.SizeLastColumnToFit();

			if (MacVersion.IsBigSurOrHigher())
			{
				m_aTableView.Style = NSTableViewStyle.Inset;
			}

			m_aScrollingContainer.DocumentView = m_aTableView;
			// Both buttons are created inside CreateBottomToolBar, so the Enabled settings below
			// depend on this call coming first.
			m_aBottomToolBarView = this.CreateBottomToolBar(View.Frame.Width);
			View.AddSubview(m_aBottomToolBarView);

			// Close stays disabled until Finish runs, and Cancel stays enabled while the script is
			// working.
			m_aFinishButton.Enabled = false;
			m_aCancelButton.Enabled = true;
		}

		#region IOnlineDocket

		public void PlaySound(OnlineDocketSound nSound)
		{
			BankingSounds.PlaySound(nSound);
		}

		/// <summary>
		/// This only disables the Cancel button. Stopping the script is left to the script itself.
		/// </summary>
		public void Cancel()
		{
			m_aCancelButton.Enabled = false;
		}

		public void Append(OnlineDocketIcon nIcon, string sText)
		{
			m_aTableViewSource.Add(new OnlineDocketListItem(sText, nIcon), m_aTableView);
		}

		/// <summary>
		/// A hardware device is attached only when the credential carries an HHDUC challenge.
		/// Otherwise the dialog gets null.
		/// </summary>
		public void GetCredential(AuthCredential aCredential)
		{
			SecretCredentialViewController aDialog = null;
			HHD aHHD = null;

			if (aCredential.ChallengeHHDUC != null)
			{
				aHHD = this._GetHHD();

				// The HHD is cached and reused across calls, so removing the handler before adding
				// it keeps exactly one subscription.
				aHHD.ReceiveError -= new EventHandler<HHDErrorEventArgs>(this.HHD_ReceiveError);
				aHHD.ReceiveError += new EventHandler<HHDErrorEventArgs>(this.HHD_ReceiveError);
			}

			aDialog = new SecretCredentialViewController(aCredential, aHHD);

			// Closing the dialog reports success to the script as the opposite of its Cancelled
			// flag.
			aDialog.WillClose += (a, e) => 
			{
				var fSuccess = ! aDialog.Cancelled;

				m_aScript.GetCredentialFinished(fSuccess);
			};

			SecretCredentialViewController.Run(aDialog, View.Window);
		}

		/// <summary>
		/// Creates one HHD lazily per controller and returns the same instance afterwards.
		/// </summary>
		HHD _GetHHD()
		{
			if (m_aHHD != null)
			{
				return m_aHHD;
			}

			return this._CreateHHD();
		}

		HHD _CreateHHD()
		{
			IHHDHost aHHDHost = new HHDHost();
			m_aHHD = new HHD(aHHDHost);

			return m_aHHD;
		}

		/// <summary>
		/// The handler switches to the main thread before touching UI. A warning row is appended
		/// only when Error is not None, but the message box is shown in every case.
		/// </summary>
		void HHD_ReceiveError(object sender, HHDErrorEventArgs e)
		{
			this.InvokeOnMainThread(() => 
			{
				var sErrorText = e.ErrorText;

				if (e.Error != HHDError.None)
				{
					this.Append(OnlineDocketIcon.Warn, sErrorText);
				}

				MsgBox.ShowError(sErrorText);
			});
		}

		public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
		{
			SelectObjectSheet aChooseTanMethodSheet = null;
			object aReturnObject = null;

			aChooseTanMethodSheet = new SelectObjectSheet(sHeading, sPrompt, vObjects);
			// A cancelled sheet reports null to the script in place of the selected object.
			aChooseTanMethodSheet.WillClose += (sender, e) => 
			{
				aReturnObject = aChooseTanMethodSheet.GetSelectedObject();
				m_aScript.SelectObjectFinished(aChooseTanMethodSheet.Cancelled ? null : aReturnObject);
			};

			SelectObjectSheet.Run(aChooseTanMethodSheet, View.Window);
		}

		#endregion

		NSScrollView CreateScroller(CGRect aFrame)
		{
			var aScroller = new Galvira.Mac.ScrollView(aFrame);

			aScroller.AutohidesScrollers = true;
			aScroller.HasVerticalScroller = true;
			aScroller.HasHorizontalScroller = true;
			aScroller.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			aScroller.AutoresizesSubviews = true;
			aScroller.DrawsBackground = false;

			return aScroller;
		}

		/// <summary>
		/// The toolbar is 48 points tall, and each button is centred on y 24. Close sits 24 points
		/// from the right edge, with Cancel directly to its left. The Return key triggers Close.
		/// </summary>
		NSView CreateBottomToolBar(nfloat fWidth)
		{
			NSView aToolBar = new NSView(new CGRect(0, 0, fWidth, TOOLBARHEIGHT));

			// Finish Button
			m_aFinishButton = ElementFactory.CreateTextButton(Txt.Get("Close"));
			aToolBar.AddSubview(m_aFinishButton);
			m_aFinishButton.Activated += FinishButton_Clicked;
			m_aFinishButton.KeyEquivalent = "\r";

			// Set position
			m_aFinishButton.Frame = new CGRect(fWidth - 24 - m_aFinishButton.Frame.Width, 24f - m_aFinishButton.Frame.Height / 2, m_aFinishButton.Frame.Width, m_aFinishButton.Frame.Height);

			// Cancel Button
			m_aCancelButton = ElementFactory.CreateTextButton(Txt.Get("Cancel"));
			aToolBar.AddSubview(m_aCancelButton);
			m_aCancelButton.Activated += CancelButton_Clicked;

			// Set position
			m_aCancelButton.Frame = new CGRect(m_aFinishButton.Frame.Left - m_aCancelButton.Frame.Width, 24f - m_aCancelButton.Frame.Height / 2, m_aCancelButton.Frame.Width, m_aCancelButton.Frame.Height);

			return aToolBar;
		}

		void FinishButton_Clicked(object sender, EventArgs e)
		{
			this._Close();
		}

		void CancelButton_Clicked(object sender, EventArgs e)
		{
			m_aScript.CancelScript();
		}

		/// <summary>
		/// The sheet ends with Cancel when the script's cancel flag is set, and with OK otherwise.
		/// It is ended on the parent before the window closes, and only then does the caller's
		/// callback run.
		/// </summary>
		private void _Close()
		{
			var nResponse = ((m_aScript != null) && m_aScript.CancelFlag) ? NSModalResponse.Cancel : NSModalResponse.OK;

			this.View.Window.SheetParent.EndSheet(View.Window, nResponse);
			this.View.Window.Close();

			m_fnOnDocketClosed?.Invoke();
		}

		/// <summary>
		/// Reloads all rows and scrolls to the last one, then swaps the enabled states of the
		/// buttons. With fClose set, the sheet closes at once.
		/// </summary>
		public void Finish(bool fClose)
		{
			m_aTableView.ReloadData();
			m_aTableView.ScrollRowToVisible(m_aTableView.RowCount - 1);

			m_aFinishButton.Enabled = true;
			m_aFinishButton.BecomeFirstResponder();
			m_aCancelButton.Enabled = false;

			if (fClose)
			{
				this._Close();
			}
		}

		public void RunScript(OnlineScript aScript, Action fnOnDocketClosed)
		{
			m_aScript = aScript;
			m_aScript.ScriptFinished += this.Script_ScriptFinished;
			m_fnOnDocketClosed = fnOnDocketClosed;

			((ITryKeepAlive)NSApplication.SharedApplication.Delegate).StopTimeOut(true);

			m_aScript.RunScript(this, false);
		}

		/// <summary>
		/// The handler unsubscribes itself, so it runs once per RunScript. The KeepAlive call is
		/// sent to the main thread.
		/// </summary>
		void Script_ScriptFinished(object sender, EventArgs e)
		{
			if (m_aScript != null)
			{
				m_aScript.ScriptFinished -= this.Script_ScriptFinished;
			}

			NSThread.Current.BeginInvokeOnMainThread(() =>
			{
				((ITryKeepAlive)NSApplication.SharedApplication.Delegate).KeepAlive(true);
			});
		}
	}

	/// <summary>
	/// Holds the rows in order of arrival. Items are only ever appended, so a row index is a
	/// position in this list.
	/// </summary>
	sealed class TableViewSource : NSTableViewDataSource
	{
		private IList<OnlineDocketListItem> m_aOnlineDocketList = new List<OnlineDocketListItem>();

		internal TableViewSource(OnlineDocketViewController aController)
		{
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return m_aOnlineDocketList.Count;
		}

		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return NSObject.FromObject(GetValue(row));
		}

		public OnlineDocketListItem GetValue(nint row)
		{
			return m_aOnlineDocketList[(int)row];
		}

		/// <summary>
		/// After the append, the new row is the last index: with three items it is 2. That row is
		/// inserted with a fade and then scrolled into view.
		/// </summary>
		public void Add(OnlineDocketListItem Item, NSTableView tableView)
		{
			// Before change
			m_aOnlineDocketList.Add(Item);

			// After change
			var nNewRowIndex = (int)m_aOnlineDocketList.Count - 1;

			// Insert animated
			tableView.BeginUpdates();
			tableView.InsertRows(new NSIndexSet((uint)nNewRowIndex), NSTableViewAnimation.Fade);
			tableView.EndUpdates();

			tableView.NoteNumberOfRowsChanged();
			tableView.ScrollRowToVisible(tableView.RowCount-1);
		}

		public IList<OnlineDocketListItem> OnlineDocketList { get { return m_aOnlineDocketList; } }
	}

	/// <summary>
	/// Its ICONSIZE of 24 differs from the cell's 16 and is used only to work out the width passed
	/// for measuring.
	/// </summary>
	public class TableViewDelegate : NSTableViewDelegate
	{
		const float ICONSIZE = 24;
		const float PADDING = 8;
		const float MARGIN = 8;
		const float IMAGEOFFSET = -4;

		/// <summary>
		/// Each call builds a new cell, sizes it to the column width and the height from
		/// GetRowHeight, and lays it out at once.
		/// </summary>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			OnlineDocketListItem aDocketItem = ((TableViewSource)tableView.DataSource).GetValue(row);

			var aCell = new OnlineDocketCell();
			aCell.SetDocketItem(aDocketItem);
			aCell.SetFrameSize(new CGSize(tableColumn.Width, GetRowHeight(tableView, row)));
			aCell.Layout();

			return aCell;
		}

		/// <summary>
		/// The row background follows the item's icon, and selection highlighting is turned off so
		/// that colour stays visible.
		/// </summary>
		public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
		{
			OnlineDocketListItem aDocketItem = ((TableViewSource)tableView.DataSource).GetValue(row);

			rowView.BackgroundColor = OnlineDocketCell.GetBackgroundColor(aDocketItem);
			rowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;

			tableView.SetNeedsDisplayInRect(rowView.VisibleRect());
		}

		/// <summary>
		/// Height is measured on a throwaway cell. The width passed is the column width minus 24
		/// and two margins, so a 300-point column measures text at 260.
		/// </summary>
		public override nfloat GetRowHeight(NSTableView tableView, nint row)
		{
			OnlineDocketListItem aDocketItem = ((TableViewSource)tableView.DataSource).GetValue(row);

			nfloat fWidth = tableView.TableColumns()[0].Width;
			nfloat fLabelWidth = fWidth - ICONSIZE - MARGIN - MARGIN;

			var aCell = new OnlineDocketCell();
			aCell.SetDocketItem(aDocketItem);
			aCell.GetHeight(fLabelWidth);

			nfloat fHeight = aCell.GetHeight(fLabelWidth);

			return fHeight;
		}
	}

	/// <summary>
	/// Holds one row's text and icon in public mutable fields.
	/// </summary>
	public sealed class OnlineDocketListItem
	{
		public string Text;
		public OnlineDocketIcon Icon;

		public OnlineDocketListItem(string sText, OnlineDocketIcon nIcon)
		{
			Text = sText;
			Icon = nIcon;
		}
	}
}
