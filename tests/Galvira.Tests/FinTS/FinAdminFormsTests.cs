/*
 * Drives the FinTS admin windows in-process: each test builds a FinAdmin over a contact folder in
 * a fresh temp directory, shows a form, calls Application.DoEvents to process the window messages,
 * and then finds controls by type. The wizard tests set SecMediaType, Contact and sometimes
 * SecMedia before calling NavigateTo, because the page being opened reads these values, and then
 * check the visible FinWizardPanel, NextEnabled and Back. A test that makes a folder deletes it
 * recursively in finally, so the folder is removed even when an assertion fails. The class belongs
 * to the WinFormsControls collection, so xUnit never runs it at the same time as other tests in
 * that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Forms;
using Xunit;

namespace Galvira.Tests
{
	//-----------------------------------------------------------------------------------------
	// The FinTS admin dialogs as the program opens them (OnlineContactAdminFinTS: FinAdmin over
	// a contact folder, FinAdminMainForm; FinAdmin.NewContact: the new-contact wizard).
	//-----------------------------------------------------------------------------------------
	[Collection("WinFormsControls")]
	public class FinAdminFormsTests
	{
		/// <summary>
		/// Gives each test its own empty directory under the temp path. The GUID in "N" form (32
		/// hex digits, no dashes) keeps repeated or concurrent runs from sharing contact files.
		/// </summary>
		static string NewFolder()
		{
			string sFolder = Path.Combine(Path.GetTempPath(), "galvira-finadmin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sFolder);
			return sFolder;
		}

		[Fact]
		public void MainFormListsTheFolderContacts()
		{
			string sFolder = NewFolder();
			try
			{
				FinContactFolder aFolder = new FinContactFolder(sFolder, null);
				// The test itself sends no request to this loopback address. It only needs a
				// contact that can be listed.
				FinContact aContact = new FinContact("https://127.0.0.1:9/fints", "12030000", "test1");
				aContact.ContactName = "Testbank";
				aFolder.Add(aContact);

				using (FinAdminMainForm aForm = new FinAdminMainForm(new FinAdmin(aFolder, null)))
				{
					aForm.Show();
					// Lets the queued window messages from Show run before the controls are
					// inspected.
					Application.DoEvents();

					// Searches the form's direct controls and their direct children only, two
					// levels deep, and takes the first ListView. A list nested deeper would not be
					// found, and First would then throw.
					ListView aList = aForm.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<ListView>().First();
					Assert.Single(aList.Items);
					// Uses Contains rather than Equal, so the item text may hold more than the
					// contact name.
					Assert.Contains("Testbank", aList.Items[0].Text);

					aForm.Close();
				}
			}
			finally
			{
				// The recursive delete also removes any files the folder wrote for the added
				// contact.
				Directory.Delete(sFolder, true);
			}
		}

		[Fact]
		public void NewContactWizardOpensAtTheMediumPageAndNavigates()
		{
			string sFolder = NewFolder();
			try
			{
				FinAdmin aAdmin = new FinAdmin(new FinContactFolder(sFolder, null), null);
				using (FinWizardNewContactForm aWizard = new FinWizardNewContactForm(aAdmin))
				{
					aWizard.Show();
					Application.DoEvents();

					// Single with the Visible filter also asserts that exactly one page is shown.
					// It throws if none or several are visible.
					FinWizardPanel aFirst = aWizard.Controls.OfType<FinWizardPanel>().Single(p => p.Visible);
					Assert.IsType<FinWizardSelectSecurityMedia>(aFirst);
					// the medium page moves on only by a medium link
					Assert.False(aWizard.NextEnabled);

					// PIN/TAN: the bank code page, with the medium page in the history
					aWizard.SecMediaType = FinSecurityMediaType.None;
					// Both values are set before NavigateTo, so the target page finds a medium
					// type and a contact when it is shown.
					aWizard.Contact = new FinContact();
					aWizard.NavigateTo((int)FinWizardState.SelectBankCode, true);
					Assert.IsType<FinWizardSelectBankCode>(aWizard.Controls.OfType<FinWizardPanel>().Single(p => p.Visible));

					aWizard.Back();
					// Assert.Same requires the very panel instance shown first, not just another
					// page of the same type.
					Assert.Same(aFirst, aWizard.Controls.OfType<FinWizardPanel>().Single(p => p.Visible));

					aWizard.Close();
				}
			}
			finally
			{
				Directory.Delete(sFolder, true);
			}
		}

		[Fact]
		public void VersionPageOffersTheProfilesAfterAPinTanVisit()
		{
			string sFolder = NewFolder();
			try
			{
				FinAdmin aAdmin = new FinAdmin(new FinContactFolder(sFolder, null), null);
				using (FinWizardNewContactForm aWizard = new FinWizardNewContactForm(aAdmin))
				{
					aWizard.Show();
					Application.DoEvents();

					// PIN/TAN: the version page asks for SCA only
					aWizard.SecMediaType = FinSecurityMediaType.None;
					aWizard.Contact = new FinContact();
					aWizard.NavigateTo((int)FinWizardState.SelectVersion, true);
					// The assertions after the second NavigateTo read this same instance, so the
					// test relies on the wizard reusing the panel.
					FinWizardSelectVersion aPage = aWizard.Controls.OfType<FinWizardSelectVersion>().Single();
					// Single also asserts that the page holds exactly one CheckBox.
					Assert.True(aPage.Controls.OfType<CheckBox>().Single().Visible);

					// back, a key file with HBCI 2.2: the same page offers the security profiles
					aWizard.Back();
					aWizard.SecMediaType = FinSecurityMediaType.KeyFile;
					// The version is stored as an integer without the dot, so HBCI 2.2 is 220.
					aWizard.Contact.FinTSVersion = 220;
					aWizard.NavigateTo((int)FinWizardState.SelectVersion, true);
					Assert.False(aPage.Controls.OfType<CheckBox>().Single().Visible);
					// Chooses the combo box whose items include FinSecurityProfile objects, which
					// sets it apart from any other combo box on the page.
					ComboBox aProfiles = aPage.Controls.OfType<ComboBox>().Single(c => c.Items.OfType<FinSecurityProfile>().Any());
					Assert.True(aProfiles.Visible);

					aWizard.Close();
				}
			}
			finally
			{
				Directory.Delete(sFolder, true);
			}
		}

		[Fact]
		public void UserKeysPageOffersNextOnlyAfterTheKeysWereSubmitted()
		{
			string sFolder = NewFolder();
			try
			{
				// a new key file: both user keys generated, never sent to the bank (New)
				FinSecurityMediaRDH2 aMedia = new FinSecurityMediaRDH2(new FinSecurityProfile("RDH", 10));
				// Create writes the key file inside the test folder, so the recursive delete in
				// finally removes it.
				aMedia.Create(Path.Combine(sFolder, "keys.rdh"), null, "geheim123");
				FinContact aContact = aMedia.ObtainContact(0);
				// Both keys are generated with the same numeric arguments and differ only in key
				// type.
				FinSecureKey aCipKey = aMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, 128, 10, 1);
				FinSecureKey aSigKey = aMedia.GenerateKey(aContact, FinSecureKeyType.UserSignatureKey, 128, 10, 1);

				FinAdmin aAdmin = new FinAdmin(new FinContactFolder(sFolder, null), null);
				using (FinWizardNewContactForm aWizard = new FinWizardNewContactForm(aAdmin))
				{
					aWizard.Show();
					Application.DoEvents();

					aWizard.SecMediaType = FinSecurityMediaType.KeyFile;
					aWizard.SecMedia = aMedia;
					aWizard.Contact = aContact;
					// Jumps straight to the user-key page without passing the earlier pages. The
					// medium, contact and medium type are therefore all set first.
					aWizard.NavigateTo((int)FinWizardState.InitUserKeys, false);
					Assert.IsType<FinWizardInitUserKeys>(aWizard.Controls.OfType<FinWizardPanel>().Single(p => p.Visible));

					// only the submit link leads on; the keys stay New
					Assert.False(aWizard.NextEnabled);
					Assert.Equal(FinSecureKeyState.New, aCipKey.KeyState);
					Assert.Equal(FinSecureKeyState.New, aSigKey.KeyState);

					aWizard.Close();
				}
				aMedia.Release();
			}
			finally
			{
				Directory.Delete(sFolder, true);
			}
		}

		[Fact]
		public void PinTanAddressIsHttpsOrThisMachine()
		{
			// PIN and TANs travel in the requests: a plain http bank address is no PIN/TAN address
			Assert.Equal(FinCommService.Null, FinAdmin.DetectCommService("http://fints.example.de/fints"));
			Assert.Equal(FinCommService.Https, FinAdmin.DetectCommService("https://fints.example.de/fints"));
			Assert.Equal(FinCommService.Https, FinAdmin.DetectCommService("http://127.0.0.1:3000/"));
		}

		[Fact]
		public void EveryWizardPageIsBuilt()
		{
			// Finds every concrete FinWizardPanel subclass by reflection, so a new page is covered
			// without editing this test.
			Type[] vPages = typeof(FinWizardPanel).Assembly.GetTypes()
				.Where(t => typeof(FinWizardPanel).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
			// Guards against an empty or short list, which would let the loop below pass without
			// checking anything.
			Assert.True(vPages.Length >= 15);

			using (Form aHost = new Form())
			{
				aHost.Show();
				foreach (Type tPage in vPages)
				{
					// The true argument lets Activator use a non-public parameterless constructor.
					// A page without a parameterless constructor fails the test here.
					FinWizardPanel aPage = (FinWizardPanel)Activator.CreateInstance(tPage, true);
					// Puts the page into a shown host and makes it visible, as the wizard does, so
					// it is laid out before its controls are counted.
					aPage.Parent = aHost;
					aPage.Visible = true;
					Application.DoEvents();
					// A page counts as built when it has more than two child controls. The type
					// name is the failure message.
					Assert.True(aPage.Controls.Count > 2, tPage.Name);
					// Each page is disposed before the next, so the pages do not pile up in the
					// host.
					aPage.Dispose();
				}
				aHost.Close();
			}
		}
	}
}
