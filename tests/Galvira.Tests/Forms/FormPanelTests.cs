/*
 * Tests form panels by driving them through a test host. ContactPanel builds its components in
 * OnFormCreate, copies a Contact into them in OnFormFillIn, copies them back in OnFormReadOut, and
 * adds a form-level e-mail check in OnFormValidate. Each test shows a panel with
 * FormTestHost.ShowForm, changes component values as a user would, and then checks the component's
 * validation state, FormAcceptable, the host's Messages and Submitted counters, and the Contact
 * afterwards. The test constructor replaces the component factory before any panel is built, so
 * the panels get the factory set in that constructor.
 */
using System;
using System.Globalization;
using Galvira.Forms;
using Xunit;

namespace Galvira.Tests
{
	public class FormPanelTests
	{
		/// <summary>A contact being edited.</summary>
		private sealed class Contact
		{
			public string Name;
			public string Email;
			public bool Newsletter;
		}

		/// <summary>A panel as the program writes them: components in OnFormCreate, fill-in and read-out.</summary>
		private sealed class ContactPanel : FormPanelImpl
		{
			/// <summary>
			/// These fields are assigned only in OnFormCreate, so they stay null until the host has
			/// shown the panel.
			/// </summary>
			public FormTextComponent NameComponent;
			public FormTextComponent EmailComponent;
			public FormCheckBoxComponent NewsletterComponent;

			protected override void OnFormCreate()
			{
				NameComponent = AddTextComponent("Name");
				// Marking the name mandatory is what lets the tests see MissingMandatory when the
				// name is blank or null.
				NameComponent.Mandatory = true;
				EmailComponent = AddTextComponent("E-mail", FormTextInputMode.EmailAddress);
				// The first argument, null, is what the test passes where the text components take
				// a label; the string comes second.
				NewsletterComponent = AddCheckBoxComponent(null, "Newsletter");
			}

			/// <summary>
			/// The cast means the panel accepts only a Contact as the form object; any other type
			/// throws InvalidCastException.
			/// </summary>
			protected override void OnFormFillIn(object aObject)
			{
				Contact aContact = (Contact)aObject;
				NameComponent.Text = aContact.Name;
				EmailComponent.Text = aContact.Email;
				NewsletterComponent.Checked = aContact.Newsletter;
			}

			protected override void OnFormReadOut(object aObject)
			{
				Contact aContact = (Contact)aObject;
				aContact.Name = NameComponent.Text;
				aContact.Email = EmailComponent.Text;
				aContact.Newsletter = NewsletterComponent.Checked;
			}

			/// <summary>
			/// A null result means the form-level check passes. For example, "no-at-sign" yields
			/// the message and null yields null, but an empty string yields the message because it
			/// has no "@".
			/// </summary>
			protected override string OnFormValidate(object aObject)
			{
				string sEmail = EmailComponent.Text;
				return (sEmail != null && !sEmail.Contains("@")) ? "E-mail needs an @" : null;
			}
		}

		/// <summary>
		/// xUnit creates a new instance for every test, so this runs before each one.
		/// </summary>
		public FormPanelTests()
		{
			// FormPanelImpl registers the WPF factory in its static constructor; run it first.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FormPanelImpl).TypeHandle);
			// This assignment comes after the class constructor has been forced to run, so a later
			// static initialisation cannot overwrite the test factory with the one it registers.
			FormPanel.FormComponentFactory = new TestComponentFactory();
		}

		[Fact]
		public void PanelShownThroughHostReadsBackValuesAndReportsEmptyRequiredField()
		{
			var aHost = new FormTestHost();
			var aContact = new Contact { Name = "Erika Muster", Email = "erika@example.org" };
			var aPanel = new ContactPanel();

			// EditOkCancel is used here, while the other tests use Edit; the submit path below
			// expects the same results in this mode.
			aHost.ShowForm(aPanel, aContact, FormMode.EditOkCancel);

			Assert.True(aPanel.FormEnabled);
			Assert.True(aPanel.FormAcceptable);
			Assert.Equal("Erika Muster", aPanel.NameComponent.Text);

			// the user empties the required name: the live check marks it and the form is not acceptable
			aPanel.NameComponent.Text = "   ";
			// A text of blanks only counts as missing for a mandatory field, and the check runs as
			// soon as Text is set.
			Assert.False(aPanel.FormAcceptable);
			Assert.Equal(FormComponentValidation.MissingMandatory, ((FormComponentImpl)aPanel.NameComponent).Validation);

			// submitting reports the empty field through the host and reads nothing out
			aPanel.FormSubmit();
			// Exactly one message is expected, and it is prefixed with the component's label
			// "Name".
			Assert.Single(aHost.Messages);
			Assert.StartsWith("Name: ", aHost.Messages[0]);
			Assert.Equal(0, aHost.Submitted);
			// A failed submit must leave the edited object untouched.
			Assert.Equal("Erika Muster", aContact.Name);

			// filled in again (with blanks around it) and submitted: values are read back, trimmed
			aPanel.NameComponent.Text = "  Max Muster ";
			aPanel.NewsletterComponent.Checked = true;
			Assert.True(aPanel.FormAcceptable);
			aPanel.FormSubmit();
			Assert.Equal(1, aHost.Submitted);
			// The surrounding blanks typed into the field are trimmed on read-out.
			Assert.Equal("Max Muster", aContact.Name);
			Assert.Equal("erika@example.org", aContact.Email);
			Assert.True(aContact.Newsletter);
		}

		[Fact]
		public void FormLevelErrorAndHiddenComponentsOnSubmit()
		{
			var aHost = new FormTestHost();
			var aContact = new Contact { Name = "Erika", Email = "no-at-sign" };
			var aPanel = new ContactPanel();
			aHost.ShowForm(aPanel, aContact, FormMode.Edit);

			// the form's own check adds its line; the panel stays unsubmitted
			aPanel.FormSubmit();
			Assert.Equal(0, aHost.Submitted);
			Assert.Contains("E-mail needs an @", aHost.Messages[0]);

			// a hidden required field is neither checked nor marked
			aPanel.EmailComponent.Text = "erika@example.org";
			aPanel.NameComponent.Text = null;
			Assert.False(aPanel.FormAcceptable);
			aPanel.NameComponent.Visible = false;
			// Hiding the mandatory field removes it from the check and also resets its mark to
			// Valid.
			Assert.True(aPanel.FormAcceptable);
			Assert.Equal(FormComponentValidation.Valid, ((FormComponentImpl)aPanel.NameComponent).Validation);
			aPanel.FormSubmit();
			Assert.Equal(1, aHost.Submitted);
		}

		[Fact]
		public void FillingInNestsAndDefersValidation()
		{
			var aHost = new FormTestHost();
			var aPanel = new ContactPanel();
			aHost.ShowForm(aPanel, new Contact { Name = "A" }, FormMode.Edit);
			// This is the host's revalidation count before nesting starts, used as the baseline.
			int nRevalidated = aHost.Revalidated;

			aPanel.FormBeginFillingIn();
			aPanel.FormBeginFillingIn();
			aPanel.NameComponent.Text = null;
			// The begin and end calls nest: after two begins, one end still leaves the panel in
			// fill-in mode, so the change to Text is not checked yet.
			aPanel.FormEndFillingIn();
			// still filling in: no check has run, the form still counts as acceptable
			Assert.Equal(nRevalidated, aHost.Revalidated);
			Assert.True(aPanel.FormAcceptable);
			// The outermost end runs exactly one deferred check, which now sees the null mandatory
			// name.
			aPanel.FormEndFillingIn();
			Assert.False(aPanel.FormAcceptable);
			Assert.Equal(nRevalidated + 1, aHost.Revalidated);
		}

		[Fact]
		public void TextComponentChecksCharsetAndExtraValidation()
		{
			var aHost = new FormTestHost();
			var aPanel = new ContactPanel();
			aHost.ShowForm(aPanel, new Contact { Name = "A" }, FormMode.Edit);
			FormTextComponent aEmail = aPanel.EmailComponent;

			aEmail.Charset = "abcdefghijklmnopqrstuvwxyz@.";
			aEmail.Text = "a1b!c@d.e";
			Assert.False(aEmail.Validate());
			Assert.Contains("1!", aEmail.ErrorText);

			aEmail.Text = "abc@d.e";
			// The extra handler runs once the charset check passes, and its verdict and ErrorText
			// replace the component's own.
			aEmail.ValidateExtra += (sender, e) => { e.IsValid = false; e.ErrorText = "taken"; };
			Assert.False(aEmail.Validate());
			Assert.Equal("taken", aEmail.ErrorText);
		}

		private sealed class TestDateComponent : FormDateComponent
		{
			public TestDateComponent(FormPanelImpl aPanel) : base(aPanel) { }
		}

		private sealed class DatePanel : FormPanelImpl
		{
			public FormDateComponent DateComponent;
			/// <summary>
			/// The component is built directly and then registered with AddComponent, instead of
			/// through an Add*Component helper.
			/// </summary>
			protected override void OnFormCreate() { DateComponent = new TestDateComponent(this); AddComponent(DateComponent); }
		}

		[Fact]
		public void DateTextIsGregorianUnderABuddhistCalendarCulture()
		{
			var aPanel = new DatePanel();
			new FormTestHost().ShowForm(aPanel, null, FormMode.Edit);
			CultureInfo aOld = CultureInfo.CurrentCulture;
			try
			{
				// In th-TH the default calendar is the Thai Buddhist calendar, whose years are 543
				// ahead of Gregorian ones, so a culture-bound parse or format would shift the
				// year.
				CultureInfo.CurrentCulture = new CultureInfo("th-TH");
				aPanel.DateComponent.Text = "2024-05-01";
				Assert.Equal(new DateTime(2024, 5, 1), aPanel.DateComponent.Date);
				aPanel.DateComponent.Date = new DateTime(2023, 12, 24);
				Assert.Equal("2023-12-24", aPanel.DateComponent.Text);
			}
			finally
			{
				// The culture is restored in finally so a failed assertion does not leak th-TH
				// into later tests.
				CultureInfo.CurrentCulture = aOld;
			}
		}

		private sealed class TestCalcPadComponent : FormCalcPadComponent
		{
			public TestCalcPadComponent(FormPanelImpl aPanel) : base(aPanel) { }
		}

		private sealed class CalcPadPanel : FormPanelImpl
		{
			public FormCalcPadComponent CalcPadComponent;
			protected override void OnFormCreate() { CalcPadComponent = new TestCalcPadComponent(this); AddComponent(CalcPadComponent); }
		}

		[Fact]
		public void CalcPadRejectsTextThatIsNoAmount()
		{
			var aPanel = new CalcPadPanel();
			new FormTestHost().ShowForm(aPanel, null, FormMode.Edit);

			// an optional field: the typed text is no number, so it must not pass as a zero amount
			aPanel.CalcPadComponent.Text = "abc";
			Assert.False(aPanel.CalcPadComponent.Validate());
		}
	}
}
