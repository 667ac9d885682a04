/*
 * Edits two view settings with seek bars: the number of summary entries and, when both orders and
 * account payments are enabled, the notification lead time in days. Each seek bar is paired with a
 * static text whose wording is refreshed on every value change. Fill-in and readout copy to and
 * from ViewSettings. Readout then regenerates payment and standing-order notifications so the new
 * values take effect. OnFormDestroy unhooks the handlers and nulls the seek bars, and the update
 * helpers check for null before use.
 */
namespace Galvira.BankingForms
{
	using System;
	using Galvira.FinModel;
	using Galvira.Forms;

	public class SettingsOverviewPanel : BankingPanelImpl
	{
		public SettingsOverviewPanel(Model aModel) : base(aModel)
		{
			this.FormIconName = "PrefsSummary";
			this.FormTitle = Txt.Get("SettingsOverviewPanel_Title");
		}

		protected override void OnFormCreate()
		{
			this.AddHeader(Txt.Get("SettingsOverviewPanel_SummaryEntriesHeader"));
			this.AddSmallText(Txt.Get("SettingsOverviewPanel_SummaryEntriesBodyText"));

			this.m_aSummaryPaymtsStaticText = AddStaticComponent(Txt.Get("SettingsOverviewPanel_SummaryEntriesLabel"), null);
			this.m_aSummaryPaymtsSeekBar = this.AddSeekBarComponent(string.Empty);
			// The seek bar allows 0 to 20 entries.
			this.m_aSummaryPaymtsSeekBar.SetRange(0, 20);
			// The seek bar is named after the static text's label, since its own label is empty.
			this.m_aSummaryPaymtsSeekBar.Name = this.m_aSummaryPaymtsStaticText.Label;
			this.m_aSummaryPaymtsSeekBar.ValueChanged += this.SummaryPaymtsSeekBar_ValueChanged;

			// This sets the initial wording before fill-in assigns the stored value.
			this._UpdateSummaryPayments();

			// The notification section and its controls exist only when neither orders nor account
			// payments are disabled, so its fields may stay null.
			if (ModelOEM.NoOrders == false && ModelOEM.NoAcctPaymts == false)
			{
				this.AddHeader(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysHeader"));
				this.AddSmallText(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysBodyText"));

				this.m_aNotifyAdvanceDaysStaticText = AddStaticComponent(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysLabel"), null);
				this.m_aNotifyAdvanceDaysSeekBar = this.AddSeekBarComponent(string.Empty);
				// The range is 0 to 10 days, and 0 selects the "Off" wording.
				this.m_aNotifyAdvanceDaysSeekBar.SetRange(0, 10);
				this.m_aNotifyAdvanceDaysSeekBar.Name = this.m_aNotifyAdvanceDaysStaticText.Label;
				this.m_aNotifyAdvanceDaysSeekBar.ValueChanged += this.NotifyAdvanceDaysSeekBar_ValueChanged;

				this._UpdateNotifyAdvanceDays();
			}
		}

		protected override void OnFormDestroy()
		{
			if (this.m_aSummaryPaymtsSeekBar != null)
			{
				this.m_aSummaryPaymtsSeekBar.ValueChanged -= this.SummaryPaymtsSeekBar_ValueChanged;
				this.m_aSummaryPaymtsSeekBar = null;
			}

			if (this.m_aNotifyAdvanceDaysSeekBar != null)
			{
				this.m_aNotifyAdvanceDaysSeekBar.ValueChanged -= this.NotifyAdvanceDaysSeekBar_ValueChanged;
				this.m_aNotifyAdvanceDaysSeekBar = null;
			}

			base.OnFormDestroy();
		}

		protected override void OnFormFillIn(object aObject)
		{
			if (this.m_aSummaryPaymtsSeekBar != null)
			{
				this.m_aSummaryPaymtsSeekBar.Value = ViewSettings.MaxSummaryEntries;
			}

			if (this.m_aNotifyAdvanceDaysSeekBar != null)
			{
				this.m_aNotifyAdvanceDaysSeekBar.Value = ViewSettings.NotifyAdvanceDays;
			}
		}

		protected override void OnFormReadOut(object aObject)
		{
			if (this.m_aSummaryPaymtsSeekBar != null)
			{
				ViewSettings.MaxSummaryEntries = this.m_aSummaryPaymtsSeekBar.Value;
			}

			if (this.m_aNotifyAdvanceDaysSeekBar != null)
			{
				ViewSettings.NotifyAdvanceDays = this.m_aNotifyAdvanceDaysSeekBar.Value;
			}

			// ----------------------------------------------------------------------

			AcctPaymtsNotification.ProduceNotifications(this.Model);
			AcctStosNotification.ProduceNotifications(this.Model);
		}

		private void SummaryPaymtsSeekBar_ValueChanged(object obj, EventArgs args)
		{
			this._UpdateSummaryPayments();
		}

		private void NotifyAdvanceDaysSeekBar_ValueChanged(object sender, EventArgs e)
		{
			this._UpdateNotifyAdvanceDays();
		}

		private void _UpdateSummaryPayments()
		{
			if (this.m_aSummaryPaymtsSeekBar != null)
			{
				int x = this.m_aSummaryPaymtsSeekBar.Value;

				// Value 0 and value 1 get their own texts, and other values are formatted. For
				// example, 5 gives Txt.Format("SettingsOverviewPanel_SummaryEntries", 5).
				switch (x)
				{
					case 0:
						this.m_aSummaryPaymtsStaticText.Text = Txt.Get("SettingsOverviewPanel_SummaryEntriesNone");
						break;

					case 1:
						this.m_aSummaryPaymtsStaticText.Text = Txt.Get("SettingsOverviewPanel_SummaryEntriesOne");
						break;

					default:
						this.m_aSummaryPaymtsStaticText.Text = Txt.Format("SettingsOverviewPanel_SummaryEntries", x);
						break;
				}
			}
		}

		private void _UpdateNotifyAdvanceDays()
		{
			if (this.m_aNotifyAdvanceDaysSeekBar != null)
			{
				int x = this.m_aNotifyAdvanceDaysSeekBar.Value;

				// This uses the same scheme as the summary wording: 0 selects the "Off" text, 1
				// the singular text, and for example 3 gives
				// Txt.Format("SettingsOverviewPanel_NotifyAdvanceDays", 3).
				switch (x)
				{
					case 0:
						this.m_aNotifyAdvanceDaysStaticText.Text = Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysOff");
						break;

					case 1:
						this.m_aNotifyAdvanceDaysStaticText.Text = Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysOne");
						break;

					default:
						this.m_aNotifyAdvanceDaysStaticText.Text = Txt.Format("SettingsOverviewPanel_NotifyAdvanceDays", x);
						break;
				}
			}
		}

		private FormStaticComponent m_aSummaryPaymtsStaticText;
		private FormSeekBarComponent m_aSummaryPaymtsSeekBar;
		/// <summary>
		/// Both notification fields stay null when the notification section is not created.
		/// </summary>
		private FormStaticComponent m_aNotifyAdvanceDaysStaticText;
		private FormSeekBarComponent m_aNotifyAdvanceDaysSeekBar;
	}
}
