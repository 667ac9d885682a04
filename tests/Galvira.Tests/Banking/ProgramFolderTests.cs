using System;
using System.IO;
using System.Reflection;
using Galvira.AppBase;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// The folder that Galvira.Banking.exe is built into, with the files its project puts beside it: what the start
	/// and the windows load from there. The tests' own app stays the App singleton; the program's folder is the
	/// AppPath of a second TestApp that is handed to the loaders, and the libraries are opened by their full paths.
	/// </summary>
	public class ProgramFolderTests
	{
		[Fact]
		public void ProgramFolderHoldsWhatTheStartLoadsAndItsLicencePolicyGrantsNothing()
		{
			TestApp.Ensure();
			Assembly aProgram = Assembly.Load("Galvira.Banking");
			string sFolder = Path.GetDirectoryName(aProgram.Location);
			var aProgramApp = new TestApp(sFolder);
			Assert.NotEqual(new Version(0, 0, 0, 0), aProgram.GetName().Version);

			// Manifest.xml with its hash, as App.SetAppSingleton loads it; it names no licensed edition.
			var aManifest = new AppManifest();
			Assert.True(aManifest.LoadManifestXml(aProgramApp));
			Assert.Equal("Galvira Banking", aManifest.AppFullName);
			Assert.Null(aManifest.GetAppParameter("ProductVariant"));
			Assert.Null(aManifest.GetAppParameter("OEM_Options"));

			// License.xml, as App.License loads it: no trial, and without the user's key no access.
			var aLicense = new AppLicense(aManifest.AppProductID);
			Assert.True(aLicense.LoadPolicyXml(aProgramApp, "License.xml"));
			Assert.Equal(0, aLicense.TrialDays);
			Assert.Equal(AppLicenseKeyCheckResult.LicenseKeyRequired, aLicense.LicenseKeyCheckResult);
			Assert.False(aLicense.GetLicenseStatus().GrantAccess());

			// Each image library opens with each resolution folder that the libraries pick.
			foreach (string sLibrary in new[] { "FormImages.bin", "StartFormImages.bin", "BankingToolImages.bin", "BankingCardImages.bin",
				"BankingCategoryImages.bin", "BankingViewImages.bin", "CountryImages.bin" })
				foreach (string sResolution in new[] { "mdpi", "hdpi", "xhdpi", "xxhdpi" })
					new ImageLibraryWin32(Path.Combine(sFolder, sLibrary), sResolution).Close();

			// The bank list opens as BankInfoService opens it.
			using (var aBanks = new SubFile())
			{
				Assert.Equal(SubFileResult.Success, aBanks.Select(Path.Combine(sFolder, BankInfoService.FILENAME), true));
				Assert.Equal(SubFileResult.Success, aBanks.Open(BankInfoService.FILENAME));
			}
		}
	}
}
