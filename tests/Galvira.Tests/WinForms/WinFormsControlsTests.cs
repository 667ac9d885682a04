using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galvira.Telvolix;
using Xunit;

namespace Galvira.Tests
{
	// WinForms controls are not thread-safe: all their tests run in this one collection, one at a time.
	[CollectionDefinition("WinFormsControls", DisableParallelization = true)]
	public class WinFormsControlsCollection
	{
	}

	[Collection("WinFormsControls")]
	public class WinFormsControlsTests
	{
		//---------------------------------------------------------------------------------------
		// Panels and wizards as the admin dialogs write them.

		class Contact
		{
			public string Name;
		}

		class ContactPanel : Galvira.Win32.ThemePanel
		{
			// An editable combo box: ThemeTextBox sizes itself with LogicalToDeviceUnits (.NET 4.7), which Mono lacks.
			public ComboBox NameBox;

			public ContactPanel()
			{
				AddHeading("Contact");
				NameBox = AddComboBox("Name", ComboBoxStyle.DropDown);
			}

			public override void FillIn(object aObject) { NameBox.Text = ((Contact)aObject).Name; }
			public override bool IsAcceptable => !String.IsNullOrEmpty(NameBox.Text);
			public override bool OnPanelValidate() => NameBox.Text.Trim().Length > 0;
			public override void ReadOut(object aObject) { ((Contact)aObject).Name = NameBox.Text; }
		}

		class StepPanel : Galvira.Win32.WizardPanel
		{
			public readonly int Number;
			public readonly List<string> Log;
			public bool AllowNext = true;

			public StepPanel(int nNumber, List<string> vLog) { Number = nNumber; Log = vLog; }

			protected override void OnPanelEnter(object aContext) { Log.Add("enter" + Number); }
			protected override void OnPanelActivate(object aContext) { Log.Add("activate" + Number); }
			protected override void OnPanelDeactivate(object aContext) { Log.Add("deactivate" + Number); }
			protected override bool OnPanelNext(object aContext) { return AllowNext; }
		}

		class StepWizard : Galvira.Win32.WizardForm
		{
			public readonly List<string> Log = new List<string>();
			public readonly Dictionary<int, StepPanel> Panels = new Dictionary<int, StepPanel>();

			protected override Galvira.Win32.WizardPanel OnCreateWizardPanel(int nPanelNumber)
			{
				StepPanel aPanel = new StepPanel(nPanelNumber, Log);
				aPanel.PanelFinish = (nPanelNumber == 3);
				Panels[nPanelNumber] = aPanel;
				return aPanel;
			}
		}

		static Button _FindButton(Control aParent, string sText)
		{
			foreach (Control aControl in aParent.Controls)
			{
				if (aControl is Button && aControl.Text == sText) return (Button)aControl;
				Button aFound = _FindButton(aControl, sText);
				if (aFound != null) return aFound;
			}
			return null;
		}

		//---------------------------------------------------------------------------------------
		// Galvira.Win32

		[Fact]
		public void ThemeFormLaysOutPanelAndButtonsAndCopiesTheEditBackOnOK()
		{
			ContactPanel aPanel = new ContactPanel();
			Contact aContact = new Contact { Name = "Ann" };
			using (Galvira.Win32.ThemeForm aForm = new Galvira.Win32.ThemeForm(aPanel))
			{
				// 640x424 panel over a 56 high button strip, OK and Cancel right-aligned in it.
				Assert.Equal(new Size(640, 480), aForm.ClientSize);
				Button aOK = _FindButton(aForm, "OK");
				Button aCancel = _FindButton(aForm, "Cancel");
				Assert.Equal(new Rectangle(432, 16, 88, 24), aOK.Bounds);
				Assert.Equal(new Rectangle(536, 16, 88, 24), aCancel.Bounds);
				Assert.Equal(new Point(0, 424), aOK.Parent.Location);

				string sFilledIn = null;
				aForm.Shown += (s, e) =>
				{
					sFilledIn = aPanel.NameBox.Text;
					aPanel.NameBox.Text = "Bob";
					aOK.PerformClick();
				};
				Assert.Equal(DialogResult.OK, aForm.ShowForm(null, aContact));
				Assert.Equal("Ann", sFilledIn);
				Assert.Equal("Bob", aContact.Name);
			}
		}

		[Fact]
		public void ThemeFormDisablesOKUntilAcceptableAndKeepsTheObjectWhenValidationFailsOrCancelled()
		{
			ContactPanel aPanel = new ContactPanel();
			Contact aContact = new Contact { Name = "" };
			using (Galvira.Win32.ThemeForm aForm = new Galvira.Win32.ThemeForm(aPanel))
			{
				Button aOK = _FindButton(aForm, "OK");
				Button aCancel = _FindButton(aForm, "Cancel");
				bool fEnabledWhenEmpty = true, fEnabledWhenTyped = false, fOpenAfterOK = false;
				aForm.Shown += (s, e) =>
				{
					fEnabledWhenEmpty = aOK.Enabled;
					// Blank text is acceptable to type but fails validation, so OK leaves the form open.
					aPanel.NameBox.Text = "   ";
					fEnabledWhenTyped = aOK.Enabled;
					aOK.PerformClick();
					fOpenAfterOK = aForm.DialogResult == DialogResult.None;
					aCancel.PerformClick();
				};
				Assert.Equal(DialogResult.Cancel, aForm.ShowForm(null, aContact));
				Assert.False(fEnabledWhenEmpty);
				Assert.True(fEnabledWhenTyped);
				Assert.True(fOpenAfterOK);
				Assert.Equal("", aContact.Name);
			}
		}

		[Fact]
		public void WizardFormWalksItsPanelsForwardAndBackAndFinishes()
		{
			using (StepWizard aWizard = new StepWizard())
			{
				aWizard.SwitchToPanel(1);
				StepPanel aFirst = aWizard.Panels[1];
				// The panel fills the client area above the 56 high command area.
				Assert.Equal(new Rectangle(0, 0, 480, 320), aFirst.Bounds);
				Assert.False(aWizard.BackEnabled);

				aWizard.Next();
				Assert.Equal(2, aWizard.CurrentPanelNumber);
				Assert.True(aWizard.BackEnabled);
				Assert.False(aFirst.Visible);

				aWizard.Back();
				Assert.Equal(1, aWizard.CurrentPanelNumber);
				Assert.Same(aFirst, aWizard.CurrentPanel);

				aWizard.Next();
				aWizard.Next();
				Assert.Equal(3, aWizard.CurrentPanelNumber);
				Assert.NotNull(_FindButton(aWizard, "Finish"));
				aWizard.Next();
				Assert.Equal(DialogResult.OK, aWizard.DialogResult);

				// Each panel is created and entered once, then only activated again.
				Assert.Equal(new[] { "enter1", "activate1", "deactivate1", "enter2", "activate2",
					"deactivate2", "activate1", "deactivate1", "activate2", "deactivate2", "enter3",
					"activate3" }, aWizard.Log);
			}
		}

		[Fact]
		public void WizardFormStaysWhenAPanelRefusesAndForgetsHistoryAfterANeverComeBackPanel()
		{
			using (StepWizard aWizard = new StepWizard())
			{
				Assert.Throws<ArgumentOutOfRangeException>(() => aWizard.ShowWizard(null, null, 0));
				Assert.Throws<InvalidOperationException>(() => aWizard.Next());

				aWizard.SwitchToPanel(1);
				aWizard.Panels[1].AllowNext = false;
				aWizard.Next();
				Assert.Equal(1, aWizard.CurrentPanelNumber);

				aWizard.Panels[1].AllowNext = true;
				aWizard.Panels[1].NeverComeBack = true;
				aWizard.Next();
				Assert.Equal(2, aWizard.CurrentPanelNumber);
				Assert.False(aWizard.BackEnabled);
				aWizard.Back();
				Assert.Equal(2, aWizard.CurrentPanelNumber);
			}
		}

		//---------------------------------------------------------------------------------------
		// Galvira.Windows.Forms (the wizard of the EBICS security profile change)

		class ProfilePanel : Galvira.Windows.Forms.WizardPanel
		{
			public readonly List<string> Log;

			public ProfilePanel(string sHeading, List<string> vLog) : base(sHeading, null)
			{
				Log = vLog;
				AddHeading("Key file", 0);
				AddControl(new TextBox(), 16, 24);
			}

			protected override void OnPanelActivate(object aContext) { Log.Add(MainInstructionHeading + " " + aContext); }
		}

		class ProfileWizard : Galvira.Windows.Forms.WizardForm
		{
			public readonly List<string> Log = new List<string>();

			public ProfileWizard() : base("Change security profile") { }

			protected override int OnGetNextPanelNumber(int nPanelNumber) => (nPanelNumber == 1) ? 5 : 0;

			protected override Galvira.Windows.Forms.WizardPanel OnCreateWizardPanel(int nPanelNumber)
			{
				ProfilePanel aPanel = new ProfilePanel("Step " + nPanelNumber, Log);
				aPanel.PanelFinish = (nPanelNumber == 5);
				return aPanel;
			}
		}

		[Fact]
		public void ThemedWizardRunsModallyFromItsFirstPanelToFinish()
		{
			using (ProfileWizard aWizard = new ProfileWizard())
			{
				// 464x312 panel area over the 56 high command area.
				Assert.Equal(new Size(464, 368), aWizard.ClientSize);
				Button aNext = _FindButton(aWizard, "Weiter >");
				Assert.Equal(new Rectangle(248, 328, 88, 24), aNext.Bounds);

				object aContextSeen = null;
				aWizard.Shown += (s, e) =>
				{
					aNext.PerformClick();
					aContextSeen = aWizard.Context;
					// The last panel turns Next into Finish, which closes with OK.
					_FindButton(aWizard, "Fertigstellen").PerformClick();
				};
				Assert.Equal(DialogResult.OK, aWizard.ShowWizard(null, "user1", 1));
				Assert.Equal("user1", aContextSeen);
				Assert.Equal(new[] { "Step 1 user1", "Step 5 user1" }, aWizard.Log);
				// The context is let go when the wizard closes.
				Assert.Null(aWizard.Context);
			}
		}

		//---------------------------------------------------------------------------------------
		// Galvira.Telvolix

		[Fact]
		public void TabStripSharesItsWidthAmongTabsAndSelectsTheNextTabWhenTheSelectedOneGoes()
		{
			using (TelvolixTabStrip aStrip = new TelvolixTabStrip())
			{
				aStrip.Size = new Size(1000, 30);
				TelvolixTabStripItem aHome = new TelvolixTabStripItem("Home");
				TelvolixTabStripItem aAccounts = new TelvolixTabStripItem("Accounts");
				TelvolixTabStripItem aOutbox = new TelvolixTabStripItem("Outbox");
				aStrip.AddItem(aHome);
				aStrip.AddItem(aAccounts);
				aStrip.AddItem(aOutbox);
				aOutbox.BadgeText = "3";

				// 1000 / 3 = 333 is capped at 320; the last tab takes the rest.
				Assert.Equal(new Rectangle(0, 0, 320, 30), aHome.Bounds);
				Assert.Equal(new Rectangle(320, 0, 320, 30), aAccounts.Bounds);
				Assert.Equal(new Rectangle(640, 0, 360, 30), aOutbox.Bounds);

				List<string> vEvents = new List<string>();
				aStrip.TabActivate += (s, e) => vEvents.Add("activate " + e.Item.Text + " " + e.Cause);
				aStrip.TabDeactivate += (s, e) => vEvents.Add("deactivate " + e.Item.Text);
				aAccounts.Removed += (s, e) => vEvents.Add("removed " + e.Item.Text + " " + e.Item.Index);
				aStrip.SelectedIndex = 1;
				aStrip.RemoveItem(aAccounts);

				Assert.Same(aOutbox, aStrip.SelectedItem);
				Assert.Equal(1, aOutbox.Index);
				Assert.Equal(-1, aAccounts.Index);
				Assert.Equal(new[] { "activate Accounts Program", "deactivate Accounts", "removed Accounts 1",
					"activate Outbox Program" }, vEvents);
				// 1000 / 2 = 500 is capped at 320 as well.
				Assert.Equal(new Rectangle(320, 0, 680, 30), aOutbox.Bounds);

				// The strip paints its tabs, the selected one in its own colour.
				aStrip.SelectedTabColor = Color.FromArgb(0, 0, 255);
				aStrip.InactiveTabColor = Color.FromArgb(0, 255, 0);
				using (Bitmap aBitmap = new Bitmap(1000, 30))
				{
					aStrip.DrawToBitmap(aBitmap, new Rectangle(0, 0, 1000, 30));
					Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), aBitmap.GetPixel(250, 25).ToArgb());
					Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), aBitmap.GetPixel(750, 25).ToArgb());
				}
			}
		}

		static TelvolixTodayGroup _NewGroup(string sText, object aTag)
		{
			TelvolixTodayGroup aGroup = new TelvolixTodayGroup();
			aGroup.Padding = new Padding(24, 12, 24, 12);
			aGroup.Tag = aTag;
			TelvolixTodayInfoItem aItem = new TelvolixTodayInfoItem();
			aItem.Text = sText;
			aGroup.AddItem(aItem);
			return aGroup;
		}

		[Fact]
		public void TodayStacksItsGroupsAndActivatesTheChosenOne()
		{
			using (Form aForm = new Form())
			using (TelvolixToday aToday = new TelvolixToday())
			{
				aToday.SuspendLayout();
				aToday.IconLocation = new Point(8, 8);
				aToday.BorderColor = Color.Empty;
				aToday.Bounds = new Rectangle(0, 0, 300, 400);
				aToday.Parent = aForm;
				TelvolixTodayGroup aNotice = _NewGroup("Two payments are waiting in the outbox.", "notice");
				aNotice.Selectable = false;
				int nNoticeClicks = 0;
				aNotice.Click += (s, e) => nNoticeClicks++;
				aToday.AddGroup(aNotice);
				aToday.AddGroup(_NewGroup("Giro account", "giro"));
				aToday.AddGroup(_NewGroup("Savings account", "savings"));
				aToday.ResumeLayout();

				Assert.Equal(3, aToday.GroupCount);
				Assert.Equal(new Point(0, 0), aToday[0].Bounds.Location);
				Assert.Equal(aToday.ClientSize.Width, aToday[0].Bounds.Width);
				Assert.Equal(aToday[0].Bounds.Bottom, aToday[1].Bounds.Top);
				Assert.Equal(aToday[1].Bounds.Bottom, aToday[2].Bounds.Top);
				// 12 + 12 padding around at least one text line.
				Assert.True(aToday[1].Bounds.Height > 24);

				List<object> vActivated = new List<object>();
				aToday.ItemActivate += (s, e) => vActivated.Add(e.ActivatedGroup.Tag);
				aToday.ActivateItem(2, false);
				Assert.Equal(2, aToday.FocusedIndex);
				Assert.True(aToday[2].Selected);

				// Moving on deselects the other groups; a click also reaches the group's own handler;
				// a group that is not selectable is activated but not selected.
				aToday.ActivateItem(1, true);
				Assert.False(aToday[2].Selected);
				aToday.ActivateItem(0, true);
				Assert.False(aToday[0].Selected);
				Assert.True(aToday[1].Selected);
				Assert.Equal(1, nNoticeClicks);
				aToday.ActivateItem(-1, true);
				Assert.Equal(new object[] { "savings", "giro", "notice" }, vActivated);

				Assert.Equal(1, aToday.NextGroup(0));
				Assert.Equal(-1, aToday.NextGroup(2));
				Assert.Equal(-1, aToday.PreviousGroup(0));

				aToday.Clear();
				Assert.Equal(0, aToday.GroupCount);
				Assert.Equal(-1, aToday.FocusedIndex);
				Assert.Null(aNotice.Parent);
			}
		}

		[Fact]
		public void TodayPutsAnAccountsAmountUnderItsTitleWhenTheItemIsNarrow()
		{
			using (Form aForm = new Form())
			using (TelvolixToday aToday = new TelvolixToday())
			{
				aToday.Bounds = new Rectangle(0, 0, 400, 300);
				aToday.Parent = aForm;
				TelvolixTodayGroup aGroup = new TelvolixTodayGroup();
				aGroup.Padding = new Padding(84, 12, 24, 12);
				TelvolixTodayDecimalItem aItem = new TelvolixTodayDecimalItem();
				aItem.TitleText = "Giro account";
				aItem.SubTitleText = "DE02 1203 0000 0000 2020 51";
				aItem.SetAmount("1,234.56", "EUR", "1234.56");
				aItem.StackedThresholdWidth = 260;
				aGroup.AddItem(aItem);
				aToday.AddGroup(aGroup);

				// 400 - 84 - 24 = 292 wide: the amount sits beside title and subtitle.
				int nWide = aItem.Bounds.Height;
				aToday.Width = 300;
				aToday.Layout();
				// 192 wide: below the threshold, so the amount gets its own line.
				Assert.True(aItem.Bounds.Height > nWide);
				Assert.Equal(aGroup.Bounds.Height, aItem.Bounds.Height + 24);
			}
		}

		[Fact]
		public void DatePickerKeepsItsDateInsideTheRangeAndReportsAClearedCheckBox()
		{
			// The native date/time control is only made with the window handle; until then the
			// picker keeps date, check state and range itself, as TelvolixForm uses it.
			using (TelvolixDatePicker aPicker = new TelvolixDatePicker())
			{
				aPicker.Bounds = new Rectangle(10, 10, 120, 24);
				aPicker.SetMinMaxDate(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));

				DateTime tDate;
				aPicker.SetDate(true, new DateTime(2024, 6, 15));
				Assert.True(aPicker.GetDate(out tDate));
				Assert.Equal(new DateTime(2024, 6, 15), tDate);

				aPicker.SetDate(true, new DateTime(2025, 3, 1));
				aPicker.GetDate(out tDate);
				Assert.Equal(new DateTime(2024, 12, 31), tDate);

				// A cleared check box means no date.
				aPicker.SetDate(false, new DateTime(2024, 2, 2));
				Assert.False(aPicker.GetDate(out tDate));

				// Raising the minimum past the maximum drags the maximum along, and the date with it.
				aPicker.SetDate(true, new DateTime(2024, 6, 15));
				aPicker.MinDate = new DateTime(2025, 1, 1);
				Assert.Equal(new DateTime(2025, 1, 1), aPicker.MaxDate);
				aPicker.GetDate(out tDate);
				Assert.Equal(new DateTime(2025, 1, 1), tDate);
				Assert.Equal(new Rectangle(10, 10, 120, 24), aPicker.Bounds);
			}
		}

		class TouchListView : TelvolixListView
		{
			public void Key(Keys nKey) { OnKeyDown(new KeyEventArgs(nKey)); }
			public void Tap(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnClick(EventArgs.Empty);
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		[Fact]
		public void ListViewStretchesItsCellsScrollsForMoreItemsAndSelectsByKeyAndTap()
		{
			// The list scales through Windows CE's coredll (stubs/WindowsCE, 96 dpi, no system metrics).
			using (Form aForm = new Form())
			using (TouchListView aList = new TouchListView())
			{
				aList.Bounds = new Rectangle(0, 0, 200, 100);
				aList.MinItemHeight = 40;
				aForm.Controls.Add(aList);
				aForm.Show();
				TelvolixListViewCell aName = new TelvolixListViewCell(50, ContentAlignment.TopLeft, TelvolixListViewCellFlags.None);
				TelvolixListViewCell aAmount = new TelvolixListViewCell(60, ContentAlignment.TopRight, TelvolixListViewCellFlags.AutoStretch);
				aList.AddCell(aName);
				aList.AddCell(aAmount);
				aList.SetupComplete();

				var vItems = aList.BeginUpdate();
				for (int n = 0; n < 5; n++)
				{
					TelvolixListViewItem aItem = aList.CreateItem();
					aItem[0].Text = "Item " + n;
					aItem[1].Text = n + ",00";
					vItems.Add(aItem);
				}
				aList.EndUpdate();

				// Five rows of 40 pixels don't fit into 100: the scroll bar (13 pixels) takes the right edge,
				// and the stretching cell gets what the first one leaves.
				ScrollBar aScrollBar = Assert.IsAssignableFrom<ScrollBar>(aList.Controls[0]);
				Assert.True(aScrollBar.Visible);
				Assert.Equal(50, aAmount.Left);
				Assert.Equal(200 - 13 + 1 - 50, aAmount.Width);

				// The last item scrolls into view; there is nothing after it.
				int nNextFails = 0, nActivated = 0, nCellClicked = -1;
				aList.SelectNextFail += (s, e) => nNextFails++;
				aList.ItemActivate += (s, e) => nActivated++;
				aList.CellClick += (s, e) => nCellClicked = e.CellIndex;
				aList.Key(Keys.Right);
				Assert.Equal(4, aList.SelectedIndex);
				Assert.Equal(3, aList.TopItem);
				aList.Key(Keys.Down);
				Assert.Equal(1, nNextFails);
				aList.Key(Keys.Up);
				aList.Key(Keys.Enter);
				Assert.Equal(3, aList.SelectedIndex);
				Assert.Equal(1, nActivated);

				// A tap on the second visible row's stretching cell selects that item and reports the cell;
				// no handler marks the click handled, so the item is activated too.
				aList.Tap(120, 45);
				Assert.Equal(4, aList.SelectedIndex);
				Assert.Equal(1, nCellClicked);
				Assert.Equal(2, nActivated);
				Assert.Equal("Item 4", aList.SelectedItem[0].Text);
			}
		}

		class KeyTextBox : TelvolixTextBox
		{
			public bool Press(char ch)
			{
				KeyPressEventArgs e = new KeyPressEventArgs(ch);
				OnKeyPress(e);
				return e.Handled;
			}
		}

		[Fact]
		public void TextBoxHasItsEditMenuAndLetsCharactersOfItsCharsetThrough()
		{
			using (KeyTextBox aTextBox = new KeyTextBox())
			{
				aTextBox.Bounds = new Rectangle(0, 0, 200, 24);
				TelvolixEditMenu aMenu = Assert.IsType<TelvolixEditMenu>(aTextBox.ContextMenu);
				Assert.Same(aTextBox, aMenu.TextBox);

				aTextBox.Charset = "0123456789";
				Assert.False(aTextBox.Press('7'));
				// Others are refused with a beep (Windows CE's coredll: stubs/WindowsCE); control
				// characters such as backspace pass whatever the charset.
				Assert.True(aTextBox.Press('x'));
				Assert.False(aTextBox.Press('\b'));

				// A forced case converts the character before the charset check; each case style
				// replaces the other in the edit control's window style.
				aTextBox.Charset = "ABC";
				aTextBox.Style = TelvolixTextBoxStyle.UpperCase;
				Assert.False(aTextBox.Press('a'));
				aTextBox.Style = TelvolixTextBoxStyle.LowerCase;
				Assert.True(aTextBox.Press('A'));
				Assert.Equal((int)TelvolixTextBoxStyle.LowerCase, aTextBox.HWnd.GetWindowStyle() & 0x2018);
			}
			using (TelvolixTextBox aPlain = new TelvolixTextBox(false))
			{
				Assert.Null(aPlain.ContextMenu);
			}
		}
	}
}
