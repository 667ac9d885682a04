/*
 * Read-only detail view of one outbox order, with a send button. OnFormFillIn copies the order's
 * fields into text components. It also formats the order's protocol entries into a teletype block,
 * which is hidden when there are no entries, and clears the order's new-protocol flag. The send
 * button is shown and enabled only while the order is in the ToBeSent state. Clicking it cancels
 * the form and passes the order to Banking.SendOrder together with the host given at construction.
 */
using System;
using System.Text;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	internal sealed class OutboxOrderPanel : BankingPanelImpl
	{
		public OutboxOrderPanel(Model aModel, IBankingFormHost aParentBankingFormHost)
			: base(aModel)
		{
			// This host is passed to Banking.SendOrder when the user sends the order.
			m_aParentBankingFormHost = aParentBankingFormHost;
		}

		protected override void OnFormCreate()
		{
			m_aTitleCmp = AddHeader(Txt.Get("OutboxOrderPanel_Title"));
			m_aAcctTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_AcctLabel"));
			// Equal minimum and maximum give the account text a fixed height of three lines.
			m_aAcctTextCmp.MinMultipleLines = 3;
			m_aAcctTextCmp.MaxMultipleLines = 3;
			m_aInfoTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_InfoLabel"));
			m_aInfoTextCmp.MinMultipleLines = 4;
			m_aInfoTextCmp.MaxMultipleLines = 8;
			m_aAmountTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_AmountLabel"));
			m_aEntryDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_EntryDateLabel"));

			AddHeader(Txt.Get("OutboxOrderPanel_ExecSubtitle"));
			m_aStatusTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_StatusLabel"));
			m_aTransmittedDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_TransmittedDateLabel"));
			m_aReferenceTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_ReferenceLabel"));
			m_aResponseTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_ResponseLabel"));
			m_aResponseTextCmp.MinMultipleLines = 2;
			m_aResponseTextCmp.MaxMultipleLines = 4;
			m_aUsedTanTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_UsedTanLabel"));
			m_aContactNameTextBox = AddTextComponent(Txt.Get("OutboxOrderPanel_ContactNameLabel"));
			m_aContactUserIDTextBox = AddTextComponent(Txt.Get("OutboxOrderPanel_ContactUserIDLabel"));

			m_aProtocolHeaderComp = AddHeader(Txt.Get("OutboxOrderPanel_ProtocolSubtitle"));
			m_aProtocolTextCmp = AddTeletypeTextComponent();
			m_aProtocolTextCmp.MinMultipleLines = 10;
			m_aProtocolTextCmp.MaxMultipleLines = 20;

			m_aSendToolbarComponent = AddToolbarComponent(FormButtonKind.Primary);
			m_aSendToolbarComponent.Caption = Txt.Get("OutboxOrderPanel_Send");
			m_aSendToolbarComponent.Click += SendToolbarComponent_Click;
		}

		protected override void OnFormFillIn(Object aObject)
		{
			OutboxOrder aOutboxOrder = (OutboxOrder)aObject;

			FormTitle = aOutboxOrder.Caption;

			m_aTitleCmp.Label = aOutboxOrder.OrderTypeText;
			m_aAcctTextCmp.Text = aOutboxOrder.OrderAcctText;
			m_aInfoTextCmp.Text = aOutboxOrder.OrderText;
			m_aAmountTextCmp.Text = ModelAmount.FormatCurrency(aOutboxOrder.OrderAmount, aOutboxOrder.CurrencyCode);
			// The date is shown in the current culture's short date format, followed by a space
			// and the time in the extended Swift format.
			m_aEntryDateTextCmp.Text =
				aOutboxOrder.EntryDate.ToDateTime().ToShortDateString() + " " +
				aOutboxOrder.EntryTime.ToString(SwiftTimeFormat.Extended);
			m_aStatusTextCmp.Text = aOutboxOrder.StateText;
			// A null transmitted date means nothing was transmitted yet, and the field is emptied
			// instead of showing a date.
			if (!aOutboxOrder.TransmittedDate.IsNull)
			{
				m_aTransmittedDateTextCmp.Text =
					aOutboxOrder.TransmittedDate.ToDateTime().ToShortDateString() + " " +
					aOutboxOrder.TransmittedTime.ToString(SwiftTimeFormat.Extended);
			}
			else
			{
				m_aTransmittedDateTextCmp.Text = null;
			}
			m_aReferenceTextCmp.Text = aOutboxOrder.OrderReference;
			if (aOutboxOrder.ResponseTexts != null)
			{
				// Each response text gets its own line.
				m_aResponseTextCmp.Text = String.Join(Environment.NewLine, aOutboxOrder.ResponseTexts);
			}
			else
			{
				m_aResponseTextCmp.Text = null;
			}
			m_aUsedTanTextCmp.Text = aOutboxOrder.UsedTAN;
			m_aContactNameTextBox.Text = aOutboxOrder.ContactName;
			m_aContactUserIDTextBox.Text = aOutboxOrder.ContactUserID;

			OutboxOrderProtocolEntry[] aEntries = aOutboxOrder.Protocol;
			if (aEntries != null && aEntries.Length > 0)
			{
				// Each entry becomes a bracketed line holding its timestamp in the sortable "s"
				// pattern (yyyy-MM-ddTHH:mm:ss). The status text follows inside the brackets when
				// it is non-empty. The entry's own text, if any, goes on the next line.
				StringBuilder sProtocolText = new StringBuilder();
				foreach (OutboxOrderProtocolEntry aEntry in aEntries)
				{
					sProtocolText.Append("[");
					sProtocolText.Append(aEntry.TimeStamp.ToString("s"));
					String sStatusText = OutboxOrderStateConverter.GetOrderStateText(aEntry.Status);
					if (!String.IsNullOrEmpty(sStatusText))
					{
						sProtocolText.Append(" ");
						sProtocolText.Append(sStatusText);
					}
					sProtocolText.AppendLine("]");
					if (!String.IsNullOrEmpty(aEntry.Text))
					{
						sProtocolText.AppendLine(aEntry.Text);
					}
				}
				// The header and the text block are shown or hidden together.
				m_aProtocolHeaderComp.Visible = true;
				m_aProtocolTextCmp.Visible = true;
				m_aProtocolTextCmp.Text = sProtocolText.ToString();
			}
			else
			{
				m_aProtocolHeaderComp.Visible = false;
				m_aProtocolTextCmp.Visible = false;
				m_aProtocolTextCmp.Text = null;
			}

			// The flag is reset on every fill-in, so the displayed entries count as seen.
			aOutboxOrder.NewProtocolEntries = false;

			// One condition drives both flags, so the button never appears disabled. It is either
			// usable or absent.
			m_aSendToolbarComponent.Enabled = m_aSendToolbarComponent.Visible = aOutboxOrder.State == OutboxOrderState.ToBeSent;
		}

		// Implementation.

		private void SendToolbarComponent_Click(Object sender, EventArgs e)
		{
			OutboxOrder aOutboxOrder = (OutboxOrder)FormObject;
			// The state is checked again at click time rather than trusting the button state set
			// during fill-in.
			if (aOutboxOrder.State == OutboxOrderState.ToBeSent)
			{
				// FormCancel runs before SendOrder, so this form is closed without read-out before
				// sending starts.
				FormCancel();
				Banking.SendOrder(m_aParentBankingFormHost, aOutboxOrder);
			}
		}

		private IBankingFormHost m_aParentBankingFormHost;

		private FormComponent m_aTitleCmp;
		private FormTextComponent m_aAcctTextCmp;
		private FormTextComponent m_aInfoTextCmp;
		private FormTextComponent m_aAmountTextCmp;
		private FormTextComponent m_aEntryDateTextCmp;
		private FormTextComponent m_aStatusTextCmp;
		private FormTextComponent m_aTransmittedDateTextCmp;
		private FormTextComponent m_aReferenceTextCmp;
		private FormTextComponent m_aResponseTextCmp;
		private FormTextComponent m_aUsedTanTextCmp;
		private FormTextComponent m_aContactNameTextBox;
		private FormTextComponent m_aContactUserIDTextBox;

		private FormComponent m_aProtocolHeaderComp;
		private FormTextComponent m_aProtocolTextCmp;

		private FormToolbarComponent m_aSendToolbarComponent;
	}
}
