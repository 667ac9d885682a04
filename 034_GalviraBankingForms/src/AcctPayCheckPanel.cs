/*
 * Shows a pay check order and, in sign mode, lets the user sign or cancel it. The constructor
 * stores the order type and the Payments object that receives sign and cancel requests.
 * OnFormCreate builds every component once, and OnFormFillIn, which uses those components, copies
 * an AcctPayCheck into them and hides sections whose data is empty. Sign, cancel and the Vop
 * opt-in checkbox are created only when the order type is PayCheckSign, so later code checks those
 * fields for null. User changes to the opt-in checkbox are written back to the pay check held in
 * FormObject.
 */
using System;
using System.Linq;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	//============================================================
	// AcctPayCheckPanel
	//============================================================

	internal sealed class AcctPayCheckPanel : BankingPanelImpl
	{
		public AcctPayCheckPanel(Model aModel, Payments aCreatorPayments, OutboxOrderType nOrderType) : base(aModel)
		{
			FormWidthHint = FormWidthHint.Wide;

			m_aCreatorPayments = aCreatorPayments;
			m_nOrderType = nOrderType;
		}


		protected override void OnFormCreate()
		{
			m_aAcctSelectorComponent = AddAcctSelectorComponent(null);
			m_aAcctSelectorComponent.Mandatory = true;

			// The label starts empty; OnFormFillIn sets it to the pay check's order type text.
			m_aOrderTypeHeaderComponent = AddHeader(string.Empty);

			m_aOrderPartyInfoTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderPartyInfoLabel"), FormTextInputMode.TextOneLine);
			m_aOrderAmountTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderAmountLabel"), FormTextInputMode.TextOneLine);
			m_aOrderCountTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderCountLabel"), FormTextInputMode.TextOneLine);
			m_aOrderScheduledDateTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderScheduledDateLabel"), FormTextInputMode.TextOneLine);
			m_aOrderBatchReferenceTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderBatchReferenceLabel"), FormTextInputMode.TextOneLine);
			m_aOrderAddInfoTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderAddInfoLabel"), FormTextInputMode.TextOneLine);

			m_aOriginatorHeaderComponent = AddHeader(Txt.Get("AcctPayCheckPanel_OriginatorHeader"));
			m_aOriginatorNameTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorNameLabel"), FormTextInputMode.TextOneLine);
			m_aOriginatorUserIDTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorUserIDLabel"), FormTextInputMode.TextOneLine);
			m_aOriginatorTimestampTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorTimestampLabel"), FormTextInputMode.TextOneLine);

			m_aFirstSignerHeaderComponent = AddHeader(Txt.Get("AcctPayCheckPanel_FirstSignerHeader"));
			m_aFirstSignerNameTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_FirstSignerNameLabel"), FormTextInputMode.TextOneLine);
			m_aFirstSignerUserIDTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_FirstSignerUserIDLabel"), FormTextInputMode.TextOneLine);
			m_aFirstSignerTimestampTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_FirstSignerTimestampLabel"), FormTextInputMode.TextOneLine);

			m_aSplitHeader = AddHeader(Txt.Get("AcctPayCheckPanel_SplitHeader"));

			// AddTableViewComponent may return null; a list box is then added instead, and
			// OnFormFillIn fills whichever of the two exists.
			m_aSplitTableView = AddTableViewComponent();
			if (m_aSplitTableView != null)
			{
				TableLayout aLayout = new TableLayout("AcctPayCheckSplit", AcctTypes.All);
				m_aSplitTableView.TableLayout = aLayout;
			}
			else
			{
				m_aSplitListBox = AddListBoxComponent();
				m_aSplitListBox.Flags = FormSelectorComponentFlags.IconView | FormSelectorComponentFlags.RightIndent;
			}

			m_aDisplayFileHeader = AddHeader(Txt.Get("AcctPayCheckPanel_DisplayFileHeader"));
			// This one text component shows either the display file or the hash text; OnFormFillIn
			// chooses which, and sets the header label and text size to match.
			m_aDisplayFileTextComponent = AddTeletypeTextComponent();
			m_aDisplayFileTextComponent.MinMultipleLines = 10;
			m_aDisplayFileTextComponent.MaxMultipleLines = 20;

			// Sign and cancel buttons exist only for PayCheckSign. Elsewhere m_aSignTool and
			// m_aCancelTool stay null, and OnFormFillIn skips them.
			if (m_nOrderType == OutboxOrderType.PayCheckSign)
			{
				m_aSignTool = AddToolbarComponent(FormButtonKind.Action);
				m_aSignTool.Caption = Txt.Get("AcctPayCheckPanel_SignButton");
				// Closes the form, then passes the form's pay check to the creator's Payments with
				// PayCheckSign; the cancel button below calls the same SignPayCheck method with
				// PayCheckCancel.
				m_aSignTool.Click += delegate(object a, EventArgs e)
				{
					FormCancel();

					AcctPayCheck aPayCheck = (AcctPayCheck)FormObject;

					m_aCreatorPayments.SignPayCheck(aPayCheck, OutboxOrderType.PayCheckSign);
				}
				;

				m_aCancelTool = AddToolbarComponent(FormButtonKind.Cancel);
				m_aCancelTool.Caption = Txt.Get("AcctPayCheckPanel_CancelButton");
				m_aCancelTool.Click += delegate(object a, EventArgs e)
				{
					FormCancel();

					AcctPayCheck aPayCheck = (AcctPayCheck)FormObject;

					m_aCreatorPayments.SignPayCheck(aPayCheck, OutboxOrderType.PayCheckCancel);
				}
				;
			}

			if (m_nOrderType == OutboxOrderType.PayCheckSign)
			{
				// The divider and checkbox exist only in sign mode; OnFormFillIn checks the
				// checkbox for null and expects the divider to exist whenever the checkbox does.
				m_aVopDivider = AddDivider();

				m_aVopOptInCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("SepaMultRemittPanel_VopOptInCheckBox"));
				m_aVopOptInCheckBox.EnabledWhen = FormComponentEnable.FormIsCreator;
				m_aVopOptInCheckBox.CheckedChanged += new EventHandler(VopOptInCheckBox_CheckedChanged);
			}
		}


		protected override void OnFormFillIn(object aObject)
		{
			AcctPayCheck aPayCheck = (AcctPayCheck)aObject;

			Acct aDefaultAcct = aPayCheck.Acct;

			// In sign mode the title is the pay check's Caption while it waits for a signature
			// (OutboxSignature) and its IconText in any other state; other order types use the
			// generic text for the order type.
			if (m_nOrderType == OutboxOrderType.PayCheckSign)
			{
				if (aPayCheck.State == Galvira.FinModel.AcctPayCheckState.OutboxSignature)
				{
					FormTitle = aPayCheck.Caption;
				}
				else
				{
					FormTitle = aPayCheck.IconText;
				}
			}
			else
			{
				FormTitle = OutboxOrderTypeConverter.GetOrderTypeText(m_nOrderType);
			}

			// Accts must be set before SelectedAcct, because the selector drops a selection that
			// is not in its list; if the pay check's account is not among the bank accounts
			// returned, the selector shows no account.
			m_aAcctSelectorComponent.Accts = Model.Accts.GetAccts(AcctTypes.Bank, true, true, AcctFlags.None);
			m_aAcctSelectorComponent.SelectedAcct = aDefaultAcct;

			m_aOrderTypeHeaderComponent.Label = aPayCheck.OrderTypeText;

			if (!string.IsNullOrEmpty(aPayCheck.OrderPartyInfo))
			{
				m_aOrderPartyInfoTextComponent.Text = aPayCheck.OrderPartyInfo;
				m_aOrderPartyInfoTextComponent.Visible = true;
			}
			else
			{
				m_aOrderPartyInfoTextComponent.Visible = false;
			}

			m_aOrderAmountTextComponent.Text = ModelAmount.FormatCurrency(aPayCheck.Amount, aPayCheck.CurrencyCode);
			// A count of zero or less leaves the field empty instead of showing 0.
			m_aOrderCountTextComponent.Text = (aPayCheck.OrderCount > 0) ? aPayCheck.OrderCount.ToString() : null;

			// The scheduled date row is hidden when the SwiftDate is null.
			SwiftDate aScheduledDate = aPayCheck.ScheduledDate;
			if (!aScheduledDate.IsNull)
			{
				m_aOrderScheduledDateTextComponent.Text = aPayCheck.ScheduledDateString;
				m_aOrderScheduledDateTextComponent.Visible = true;
			}
			else
			{
				m_aOrderScheduledDateTextComponent.Visible = false;
			}

			m_aOrderBatchReferenceTextComponent.Text = aPayCheck.OrderBatchReference;
			m_aOrderAddInfoTextComponent.Text = aPayCheck.OrderAdditionalInfo;

			if (m_aVopOptInCheckBox != null)
			{
				// The Vop options come from the payment limits of the pay check's own account for
				// PayCheckSign. Any value other than None, OptOut and OptIn lets the user choose,
				// starting from the account's VopOptInPreferred flag. OptOut and OptIn fix the
				// checkbox unchecked or checked and disable it, and None hides it together with
				// its divider. The handler skips these Checked changes because FormFillingIn is
				// set.
				PaymtLimits aPaymtLimits = new PaymtLimits(aDefaultAcct, OutboxOrderType.PayCheckSign);

				switch (aPaymtLimits.PayCheckVopOptions)
				{
					default:
						m_aVopDivider.Visible = true;
						m_aVopOptInCheckBox.Checked = aDefaultAcct.Flags.HasFlag(AcctFlags.VopOptInPreferred);
						m_aVopOptInCheckBox.Visible = true;
						m_aVopOptInCheckBox.Enabled = true;
						break;

					case PaymtLimitsVopOptions.None:
						m_aVopDivider.Visible = false;
						m_aVopOptInCheckBox.Checked = false;
						m_aVopOptInCheckBox.Visible = false;
						break;

					case PaymtLimitsVopOptions.OptOut:
						m_aVopDivider.Visible = true;
						m_aVopOptInCheckBox.Checked = false;
						m_aVopOptInCheckBox.Visible = true;
						m_aVopOptInCheckBox.Enabled = false;
						break;

					case PaymtLimitsVopOptions.OptIn:
						m_aVopDivider.Visible = true;
						m_aVopOptInCheckBox.Checked = true;
						m_aVopOptInCheckBox.Visible = true;
						m_aVopOptInCheckBox.Enabled = false;
						break;
				}
			}

			////
			// Originator
			////

			if (string.IsNullOrEmpty(aPayCheck.OriginatorName) &&
				string.IsNullOrEmpty(aPayCheck.OriginatorUserID) &&
				aPayCheck.OriginatorTimestamp == DateTime.MinValue)
			{
				// The whole originator section is hidden only when the name and user ID are empty
				// and the timestamp equals DateTime.MinValue.
				m_aOriginatorHeaderComponent.Visible = false;
				m_aOriginatorNameTextComponent.Visible = false;
				m_aOriginatorUserIDTextComponent.Visible = false;
				m_aOriginatorTimestampTextComponent.Visible = false;
			}
			else
			{
				// Otherwise the header shows, and each row shows only if its text is not empty.
				// With only a user ID, for example, the name and timestamp rows stay hidden. The
				// timestamp row tests the formatted string, not the DateTime.
				m_aOriginatorHeaderComponent.Visible = true;
				FillOptionalTextBox(m_aOriginatorNameTextComponent, aPayCheck.OriginatorName);
				FillOptionalTextBox(m_aOriginatorUserIDTextComponent, aPayCheck.OriginatorUserID);
				FillOptionalTextBox(m_aOriginatorTimestampTextComponent, aPayCheck.OriginatorTimestampString);
			}

			////
			// First Signer
			////

			if (string.IsNullOrEmpty(aPayCheck.FirstSignerName) &&
				string.IsNullOrEmpty(aPayCheck.FirstSignerUserID) &&
				aPayCheck.FirstSignerTimestamp == DateTime.MinValue)
			{
				// The first signer section follows the same rule as the originator section.
				m_aFirstSignerHeaderComponent.Visible = false;
				m_aFirstSignerNameTextComponent.Visible = false;
				m_aFirstSignerUserIDTextComponent.Visible = false;
				m_aFirstSignerTimestampTextComponent.Visible = false;
			}
			else
			{
				m_aFirstSignerHeaderComponent.Visible = true;
				FillOptionalTextBox(m_aFirstSignerNameTextComponent, aPayCheck.FirstSignerName);
				FillOptionalTextBox(m_aFirstSignerUserIDTextComponent, aPayCheck.FirstSignerUserID);
				FillOptionalTextBox(m_aFirstSignerTimestampTextComponent, aPayCheck.FirstSignerTimestampString);
			}

			////
			// Splits
			////

			AcctPayCheckSplit[] aSplits = aPayCheck.GetPayCheckSplits();

			// A null split array and an empty one both hide the header and whichever split view
			// exists.
			if (aSplits != null && aSplits.Length != 0)
			{
				m_aSplitHeader.Visible = true;

				// Each split becomes one selector item that carries the split itself, its two list
				// texts and its amount display string.
				if (m_aSplitListBox != null)
				{
					int nCount = aSplits.Length;
					IFormSelectorItem[] vItems = new IFormSelectorItem[nCount];
					for (int j = 0; j < nCount; j++)
					{
						AcctPayCheckSplit aSplit = aSplits[j];
						FormSelectorItem aItem = new FormSelectorItem(aSplit, aSplit.ListPrimaryText, aSplit.ListSecondaryText, null, aSplit.AmountDisplayString);
						vItems[j] = aItem;
					}
					m_aSplitListBox.Items = vItems;
					m_aSplitListBox.Visible = true;
				}

				if (m_aSplitTableView != null)
				{
					m_aSplitTableView.ModelObjects = aSplits;
					m_aSplitTableView.Visible = true;
				}
			}
			else
			{
				m_aSplitHeader.Visible = false;
				if (m_aSplitListBox != null) m_aSplitListBox.Visible = false;
				if (m_aSplitTableView != null) m_aSplitTableView.Visible = false;
			}

			string sDisplayFile = aPayCheck.DisplayFile;
			string sHashText = aPayCheck.HashText;

			// The display file wins over the hash text when both are present. The header label is
			// reset in each branch because one header serves both, and the hash is shown in the
			// smaller teletype size.
			if (!string.IsNullOrEmpty(sDisplayFile))
			{
				m_aDisplayFileHeader.Label = Txt.Get("AcctPayCheckPanel_DisplayFileHeader");
				m_aDisplayFileHeader.Visible = true;

				m_aDisplayFileTextComponent.Text = sDisplayFile;
				m_aDisplayFileTextComponent.Visible = true;

				m_aDisplayFileTextComponent.TextSize = FormTextSize.Teletype;
			}
			else if (!string.IsNullOrEmpty(sHashText))
			{
				m_aDisplayFileHeader.Label = Txt.Get("AcctPayCheckPanel_HashValueHeader");
				m_aDisplayFileHeader.Visible = true;

				m_aDisplayFileTextComponent.Text = sHashText;
				m_aDisplayFileTextComponent.Visible = true;

				m_aDisplayFileTextComponent.TextSize = FormTextSize.TeletypeSmall;
			}
			else
			{
				m_aDisplayFileHeader.Visible = false;
				m_aDisplayFileTextComponent.Visible = false;
			}

			////
			// Tool Bar Buttons
			////

			if (m_aSignTool != null)
			{
				// Each button is shown and enabled together only while the pay check waits for a
				// signature and its own account (not the selector's current choice) supports that
				// order type. Sign and cancel are checked separately, so one can appear without
				// the other.
				m_aSignTool.Enabled = m_aSignTool.Visible =
					(aPayCheck.State == Galvira.FinModel.AcctPayCheckState.OutboxSignature && aPayCheck.Acct.SupportsOrder(OutboxOrderType.PayCheckSign));
			}

			if (m_aCancelTool != null)
			{
				m_aCancelTool.Enabled = m_aCancelTool.Visible =
					(aPayCheck.State == Galvira.FinModel.AcctPayCheckState.OutboxSignature && aPayCheck.Acct.SupportsOrder(OutboxOrderType.PayCheckCancel));
			}
		}


		/// <summary>
		/// Sets the text even when it is empty, then hides the row for null or empty text.
		/// </summary>
		private static void FillOptionalTextBox(FormTextComponent aTextBox, string sText)
		{
			aTextBox.Text = sText;
			aTextBox.Visible = !string.IsNullOrEmpty(sText);
		}


		/// <summary>
		/// Writes the user's choice to the pay check's VopOptInPreferred. Changes raised while
		/// fill-in sets Checked are skipped.
		/// </summary>
		private void VopOptInCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!FormFillingIn)
			{
				((AcctPayCheck)FormObject).VopOptInPreferred = m_aVopOptInCheckBox.Checked;
			}
		}


		/// <summary>
		/// Receives both the sign and the cancel requests from the toolbar handlers.
		/// </summary>
		private Payments m_aCreatorPayments;
		/// <summary>
		/// Fixed at construction. It decides in OnFormCreate whether the sign, cancel and Vop
		/// components are created, and in OnFormFillIn how the title is chosen.
		/// </summary>
		private OutboxOrderType m_nOrderType;


		private AcctSelectorComponent m_aAcctSelectorComponent;

		private FormComponent m_aOrderTypeHeaderComponent;
		private FormTextComponent m_aOrderPartyInfoTextComponent;
		private FormTextComponent m_aOrderAmountTextComponent;
		private FormTextComponent m_aOrderCountTextComponent;
		private FormTextComponent m_aOrderScheduledDateTextComponent;
		private FormTextComponent m_aOrderBatchReferenceTextComponent;
		private FormTextComponent m_aOrderAddInfoTextComponent;

		private FormComponent m_aVopDivider;
		private FormCheckBoxComponent m_aVopOptInCheckBox;

		private FormComponent m_aOriginatorHeaderComponent;
		private FormTextComponent m_aOriginatorNameTextComponent;
		private FormTextComponent m_aOriginatorUserIDTextComponent;
		private FormTextComponent m_aOriginatorTimestampTextComponent;

		private FormComponent m_aFirstSignerHeaderComponent;
		private FormTextComponent m_aFirstSignerNameTextComponent;
		private FormTextComponent m_aFirstSignerUserIDTextComponent;
		private FormTextComponent m_aFirstSignerTimestampTextComponent;

		private FormComponent m_aSplitHeader;
		/// <summary>
		/// OnFormCreate assigns only one of these two: the list box is created only as a fallback
		/// when no table view could be added.
		/// </summary>
		private FormListBoxComponent m_aSplitListBox;
		private TableViewComponent m_aSplitTableView;

		private FormComponent m_aDisplayFileHeader;
		private FormTextComponent m_aDisplayFileTextComponent;

		/// <summary>
		/// Both stay null unless the order type is PayCheckSign.
		/// </summary>
		private FormToolbarComponent m_aSignTool;
		private FormToolbarComponent m_aCancelTool;
	}
}
