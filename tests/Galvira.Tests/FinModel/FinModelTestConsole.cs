using System;
using System.IO;
using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.Tests
{
	/// <summary>
	/// Test helper: the console mode as the program's TopBankingConsole uses it (a ModelConsole
	/// subclass), giving the tests the wallet's model; and a temporary folder for wallet and files.
	/// </summary>
	sealed class FinModelTestConsole : ModelConsole
	{
		public const string PASSWORD = "Wq9!lantern-Moss";

		public static string NewFolder()
		{
			TestApp.Ensure();
			// The program's assets sit in its folder: the payment schemas the FinModel build ships.
			string sSchemas = Path.Combine(Galvira.AppBase.App.Singleton.AppPath, "PaymtSchemas.xml");
			if (!File.Exists(sSchemas))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PaymtSchemas.xml"), sSchemas);
			// And the bank list container that the program ships (empty: it holds no country's list).
			string sFinBanks = Path.Combine(Galvira.AppBase.App.Singleton.AppPath, Galvira.FinBanks.BankInfoService.FILENAME);
			if (!File.Exists(sFinBanks))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Galvira.FinBanks.BankInfoService.FILENAME), sFinBanks);
			string sFolder = Path.Combine(Path.GetTempPath(), "GalviraFinModel-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sFolder);
			return sFolder;
		}

		/// <summary>Creates (or opens) the wallet in the folder with the test password.</summary>
		public static FinModelTestConsole Open(string sFolder, string sPassword = PASSWORD)
		{
			var aConsole = new FinModelTestConsole();
			int nRC = aConsole.OpenOrCreate(Args("-Wallet \"" + Path.Combine(sFolder, "Test.wallet") + "\" -Password " + sPassword));
			if (nRC != RC_SUCCESS)
				throw new InvalidOperationException("OpenOrCreate: " + nRC);
			return aConsole;
		}

		public static AppArgs Args(string sArgs)
		{
			return new AppArgs("Galvira.exe -Cmd -Unattended " + sArgs);
		}

		public new Model Model => base.Model;

		/// <summary>Closes the wallet file the model owns, ahead of the console's Dispose.</summary>
		public void Close()
		{
			if (m_fClosed)
				return;
			m_fClosed = true;
			Model.KillEvents();
			Model.WalletFile.Dispose();
		}

		private bool m_fClosed;
	}
}
