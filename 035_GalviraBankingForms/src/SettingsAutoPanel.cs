/*
 * Edits automation settings in sections: auto import, a start-up check, auto-adding payees,
 * cross-entry detection, standing orders, accounts and docket behaviour. Several sections are
 * created only when the model or ModelOEM allows them, and their controls then stay null and are
 * skipped by fill-in and readout. Model.Settings stores most options as inverted "DoNot" flags,
 * while the import path and docket options live in LocalSettings. On readout, the payee,
 * cross-entry and standing-order options trigger model work only when their value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	public class SettingsAutoPanel : BankingPanelImpl
	{
		public SettingsAutoPanel(Model aModel) : base(aModel)
		{
			FormIconName = "PrefsAutos";
			FormTitle = Txt.Get("SettingsAutoPanel_Title");
		}

		protected override void OnFormCreate()
		{
			// ----------------------------------------------------------------------

			if (Model.AutoImportSupported == true)
			{
				AddHeader(Txt.Get("SettingsAutoPanel_AutoImportHeading"));
				AddSmallText(Txt.Get("SettingsAutoPanel_AutoImportText"));
				// The checked state enables or disables the folder picker through
				// AutoImportCheckBox_CheckedChanged.
				m_aAutoImportCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoImportCheckBox"));
				m_aAutoImportCheckBox.CheckedChanged += AutoImportCheckBox_CheckedChanged;

				m_aAutoImportFolderPicker = AddFolderPickerComponent(null);
				// The picker starts disabled until fill-in applies the saved auto-import state.
				m_aAutoImportFolderPicker.Enabled = false;
				m_aAutoImportFolderPicker.DefaultFolderPath = Model.AutoImportPathDefault;
			}

			// ----------------------------------------------------------------------

			AddHeader(Txt.Get("SettingsAutoPanel_RundrufHeading"));
			AddSmallText(Txt.Get("SettingsAutoPanel_RundrufBodyText"));
			m_aRundrufOnStartCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_RundrufCheckbox"));

			// ----------------------------------------------------------------------

			if (ModelOEM.NoPayees == false)
			{
				AddHeader(Txt.Get("SettingsAutoPanel_AutoAddPayeesHeader"));
				AddSmallText(Txt.Get("SettingsAutoPanel_AutoAddPayeesBodyText"));
				m_aAutoAddPayeesCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddPayeesCheckBox"));
			}

			// ----------------------------------------------------------------------

			if (ModelOEM.NoCategories == false)
			{
				AddHeader(Txt.Get("SettingsAutoPanel_AutoDetectCrossEntriesHeader"));
				AddSmallText(Txt.Get("SettingsAutoPanel_AutoDetectCrossEntriesBodyText"));
				m_aAutoDetectCrossEntriesCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoDetectCrossEntriesCheckBox"));
			}

			// ----------------------------------------------------------------------

			if (ModelOEM.NoAcctStos == false)
			{
				AddHeader(Txt.Get("SettingsAutoPanel_AutoAddStosHeader"));
				AddSmallText(Txt.Get("SettingsAutoPanel_AutoAddStosBodyText"));
				m_aAutoAddStosCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddStosCheckBox"));
			}

			// ----------------------------------------------------------------------

			AddHeader(Txt.Get("SettingsAutoPanel_SendRecvHeading"));
			AddSmallText(Txt.Get("SettingsAutoPanel_SendRecvBodyText"));
			m_aAutoAddAcctsCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddAcctsCheckbox"));

			// ----------------------------------------------------------------------

			AddHeader(Txt.Get("SettingsAutoPanel_DocketHeading"));
			AddSmallText(Txt.Get("SettingsAutoPanel_DocketCloseInfo"));
			m_aDocketCloseCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_DocketCloseCheckbox"));
			AddSmallText(Txt.Get("SettingsAutoPanel_DocketModalInfo"));
			m_aDocketModalCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_DocketModalCheckbox"));
		}

		protected override void OnFormFillIn(Object aObject)
		{
			// ----------------------------------------------------------------------

			ModelSettings tSettings = Model.Settings;

			// ----------------------------------------------------------------------

			if (m_aAutoImportCheckBox != null)
			{
				// The checkbox shows the inverse of the stored DoNot flag. The same pattern
				// applies to payees, cross entries, standing orders and accounts below.
				m_aAutoImportCheckBox.Checked = !tSettings.DoNotAutoImportSepaFiles;
			}

			if (m_aAutoImportFolderPicker != null)
			{
				// The path comes from LocalSettings, while the on/off state comes from
				// Model.Settings.
				m_aAutoImportFolderPicker.FolderPath = LocalSettings.AutoImportPath;
				m_aAutoImportFolderPicker.Enabled = !tSettings.DoNotAutoImportSepaFiles;
			}

			// ----------------------------------------------------------------------

			m_aRundrufOnStartCheckBox.Checked = tSettings.AutoRundrufOnStart;

			if (m_aAutoAddPayeesCheckBox != null)
			{
				m_aAutoAddPayeesCheckBox.Checked = !tSettings.DoNotAutoAddPayees;
			}

			if (m_aAutoDetectCrossEntriesCheckBox != null)
			{
				m_aAutoDetectCrossEntriesCheckBox.Checked = !tSettings.DoNotAutoDetectCrossEntries;
			}

			if (m_aAutoAddStosCheckBox != null)
			{
				m_aAutoAddStosCheckBox.Checked = !tSettings.DoNotAutoAddStos;
			}

			// Rundruf, auto-add-accounts and docket checkboxes are always created, so they are set
			// without null checks.
			m_aAutoAddAcctsCheckBox.Checked = !tSettings.DoNotAutoAddAccts;

			m_aDocketCloseCheckBox.Checked = LocalSettings.AutoCloseDocket;
			m_aDocketModalCheckBox.Checked = LocalSettings.DocketModal;
		}

		protected override void OnFormReadOut(Object aObject)
		{
			// ----------------------------------------------------------------------

			ModelSettings tSettings = Model.Settings;

			// ----------------------------------------------------------------------

			if (m_aAutoImportCheckBox != null)
			{
				tSettings.DoNotAutoImportSepaFiles = !m_aAutoImportCheckBox.Checked;
			}

			if (m_aAutoImportFolderPicker != null)
			{
				// The folder path is saved even when auto import is switched off.
				LocalSettings.AutoImportPath = m_aAutoImportFolderPicker.FolderPath;
			}

			// ----------------------------------------------------------------------

			tSettings.AutoRundrufOnStart = m_aRundrufOnStartCheckBox.Checked;
			LocalSettings.AutoCloseDocket = m_aDocketCloseCheckBox.Checked;
			LocalSettings.DocketModal = m_aDocketModalCheckBox.Checked;

			// ----------------------------------------------------------------------

			if (m_aAutoAddAcctsCheckBox != null)
			{
				tSettings.DoNotAutoAddAccts = !m_aAutoAddAcctsCheckBox.Checked;
			}

			// ----------------------------------------------------------------------

			if (m_aAutoAddPayeesCheckBox != null)
			{
				// fDitto is the new DoNot value, for example true when the box is unchecked.
				Boolean fDitto = !m_aAutoAddPayeesCheckBox.Checked;

				if (tSettings.DoNotAutoAddPayees != fDitto)
				{
					tSettings.DoNotAutoAddPayees = fDitto;
					// Payees and payers are generated from accounts only when the option is
					// switched on, not when it is switched off.
					if (fDitto == false)
					{
						Model.AutoAddPayeePayerFromAccts();
					}
				}
			}

			if (m_aAutoDetectCrossEntriesCheckBox != null)
			{
				Boolean fDitto = !m_aAutoDetectCrossEntriesCheckBox.Checked;
				if (tSettings.DoNotAutoDetectCrossEntries != fDitto)
				{
					tSettings.DoNotAutoDetectCrossEntries = fDitto;
					// Turning detection on marks cross entries across the model at once.
					if (fDitto == false)
					{
						Ai.MarkAllCrossEntries(Model, false);
					}
				}
			}

			if (m_aAutoAddStosCheckBox != null)
			{
				Boolean fDitto = !m_aAutoAddStosCheckBox.Checked;
				if (tSettings.DoNotAutoAddStos != fDitto)
				{
					// This acts in both directions. Turning it off removes standing orders in the
					// NotAvailable state, and turning it on produces standing orders for each bank
					// account returned by this GetAccts call.
					tSettings.DoNotAutoAddStos = fDitto;

					Acct[] aaAccts = Model.Accts.GetAccts(AcctTypes.Bank, true, true, AcctFlags.Hide);
					foreach (Acct aAcct in aaAccts)
					{
						if (fDitto == true)
						{
							aAcct.Stos.Remove(AcctStoState.NotAvailable);
						}
						else
						{
							Ai.ProduceStandingOrders(aAcct);
						}
					}
				}
			}
		}

		private void AutoImportCheckBox_CheckedChanged(Object sender, EventArgs e)
		{
			// Wired only when auto import is supported, which is also the only case in which the
			// folder picker exists.
			m_aAutoImportFolderPicker.Enabled = m_aAutoImportCheckBox.Checked;
		}

		private FormCheckBoxComponent m_aAutoImportCheckBox;
		private FormFolderPickerComponent m_aAutoImportFolderPicker;
		private FormCheckBoxComponent m_aRundrufOnStartCheckBox;
		private FormCheckBoxComponent m_aAutoAddPayeesCheckBox;
		private FormCheckBoxComponent m_aAutoDetectCrossEntriesCheckBox;
		private FormCheckBoxComponent m_aAutoAddStosCheckBox;
		private FormCheckBoxComponent m_aAutoAddAcctsCheckBox;
		private FormCheckBoxComponent m_aDocketCloseCheckBox;
		private FormCheckBoxComponent m_aDocketModalCheckBox;
	}
}
