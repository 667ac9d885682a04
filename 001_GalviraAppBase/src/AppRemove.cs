/*
 * Uninstaller entry point that takes one product ID, asks the user to confirm, then deletes that
 * product's uninstall registry key from the current-user branch and then the local-machine branch.
 * The DisplayName read from the key becomes the start menu shortcut name to delete. Failures go to
 * Trace.Fail and do not stop the later steps.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Galvira.AppBase
{
#pragma warning disable IDE0130
	class AppRemove
#pragma warning restore IDE0130
	{
		/// <summary>
		/// Ends without changes unless exactly one nonempty argument is given and the user clicks
		/// OK.
		/// </summary>
		static void Main(string[] vArgs)
		{
			// Check for command line argument

			if ((vArgs == null) || (vArgs.Length != 1))
			{
				Trace.Fail("AppRemove: No command line argument given!");
				return;
			}

			string sAppProductID = null;
			string sAppShortName = null;

			sAppProductID = vArgs[0];
			if ((sAppProductID == null) || (sAppProductID == ""))
			{
				Trace.Fail("AppRemove: AppProductID is null or empty!");
				return;
			}

			DialogResult nResult = MessageBox.Show("Das gewählte Programm wird vollständig entfernt. Dabei wird das Installationsverzeichnis mit seinem kompletten Inhalt gelöscht!",
				"Uninstall", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			if (nResult != DialogResult.OK)
			{
				return;
			}

			// Remove uninstall entries from registry
			try
			{
				string s = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(s, true))
				{
					sAppShortName = _RemoveAppUninstallKey(key, sAppProductID);
				}

				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(s, true))
				{
					// The ?? keeps the current-user name when no machine-wide key exists; if both
					// branches have the key, the machine-wide DisplayName wins.
					sAppShortName = _RemoveAppUninstallKey(key, sAppProductID) ?? sAppShortName;
				}
			}
			catch
			{
				Trace.Fail("AppRemove: Failed to remove Uninstall registry entries!");
			}

			// Remove start menu entry

			if (sAppShortName != null)
			{
				// Each shortcut folder has its own try, so a failure in the per-user folder still
				// lets the all-users deletion run.
				try
				{
					string sLink = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
					if ((sLink != null) && (sLink != ""))
					{
						sLink = Path.Combine(sLink, sAppShortName + ".lnk");
						File.Delete(sLink);
					}
				}
				catch
				{
					Trace.Fail("AppRemove: Failed to remove start menu entry!");
				}

				try
				{
					string sLink = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
					if ((sLink != null) && (sLink != ""))
					{
						sLink = Path.Combine(sLink, sAppShortName + ".lnk");
						File.Delete(sLink);
					}
				}
				catch
				{
					Trace.Fail("AppRemove: Failed to remove start menu entry!");
				}
			}
		}

		/// <summary>
		/// Returns the subkey's DisplayName, or null if the branch or subkey is missing; the subkey
		/// is closed before DeleteSubKeyTree removes it with all its children.
		/// </summary>
		static string _RemoveAppUninstallKey(RegistryKey aKey, string sAppProductID)
		{
			string sAppShortName = null;
			if (aKey != null)
			{
				bool bFound = false;

				using (RegistryKey key = aKey.OpenSubKey(sAppProductID))
				{
					if (key != null)
					{
						bFound = true;
						sAppShortName = (string)key.GetValue("DisplayName");
					}
				}

				if (bFound)
				{
					aKey.DeleteSubKeyTree(sAppProductID);
				}
			}
			return sAppShortName;
		}
	}
}
