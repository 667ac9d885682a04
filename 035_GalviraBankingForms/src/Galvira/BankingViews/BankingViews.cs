/*
 * Provides the list views for an account selection's assets, files, pay checks, payments and
 * portfolio items, plus a view over the model's account groups. Each account-based view tells the
 * AcctView base which collection to read per account (OnGetCollection) and how to total it for the
 * status line (OnGetStatus), and supplies its own "new" and other commands. The account-based
 * constructors finish setup, including event subscriptions and loaded settings, before calling
 * Refresh(null), so the first listing already sees that state. Each subscription is undone once in
 * Dispose. The files view keeps a set of hidden file types saved in session state, the payments
 * view keeps a show-reconciled flag in Settings, and the portfolio view caches totals during
 * OnGetStatus for its summary properties and report.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;


using Galvira.AppBase;
using Galvira.Printing;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.BankingViews
	{
	public class AcctAssetsView
			: AcctView<AcctAsset>
		{
		public AcctAssetsView(AcctChoice aAcctChoice)
				: base(aAcctChoice, ViewID.Assets, OnlineSendReceiveFlags.Assets, Txt.Get("AcctAssetsView_SendReceiveCaption"))
			{
			Refresh(null);
			}

		public override string EmptyText
			{
			get { return Txt.Get("AcctAssetsView_Empty"); }
			}

		/// <summary>
		/// Looks up "CommandNewAsset" in the owner collection first, so repeated calls return the
		/// same instance and only the first call creates and registers one.
		/// </summary>
		protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
			{
			var aCommand = vOwnerCollection.Get("CommandNewAsset");

			if (aCommand == null)
				{
				aCommand = new CommandNewAsset(aFormHost);
				vOwnerCollection.Add(aCommand);
				}

			return aCommand;
			}

		/// <summary>
		/// True when the session has any offline asset account at all; NewAsset can still return
		/// null if none of the currently selected accounts is offline.
		/// </summary>
		public bool CanAddAsset
			{
			get { return ModelSession.Singleton.HaveOfflineAcctTypes(AcctTypes.Asset); }
			}

		/// <summary>
		/// Picks the first offline account in SelectedAccts order and returns null when every
		/// selected account is online or nothing is selected.
		/// </summary>
		public AcctAsset NewAsset()
			{
			foreach (var aAcct in this.SelectedAccts)
				{
				if (aAcct.IsOfflineAccount)
					return new AcctAsset(aAcct);
				}

			return null;
			}

		protected override ModelCollection OnGetCollection(Acct aAcct)
			{
			return aAcct.Assets;
			}

		/// <summary>
		/// Adds each asset's value converted into sCurrency; an empty collection gives a status
		/// value of 0.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctAsset> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
			{
			sStatusLabel = Txt.Get("AcctAssetsView_StatusLabel");
			nStatusValue = 0;

			foreach (var aAsset in vObjects)
				nStatusValue += aAsset.DecValueInCurrency(sCurrency);
			}
		}

	public class AcctFilesView
			: AcctView<AcctFile>
		{
		/// <summary>
		/// Holds the file types the user has hidden; an empty set means no filter is active, and
		/// IsFilterActive, FilterPanelState, OnFilterObject and the saved session state all read
		/// it.
		/// </summary>
		readonly HashSet<AcctFileType> m_vHiddenFileTypesSet = new HashSet<AcctFileType>();

		public AcctFilesView(AcctChoice aAcctChoice)
				: base(aAcctChoice, ViewID.Files, OnlineSendReceiveFlags.Files, Txt.Get("AcctFilesView_SendReceiveCaption"))
			{
			Refresh(null);
			}

		public override string EmptyText
			{
			get { return Txt.Get("AcctFilesView_Empty"); }
			}

		/// <summary>
		/// Any exception while reading the file or building the object yields null. With no
		/// selected account the inner NewFile returns null, setting FileDate then throws, and the
		/// catch turns that into null too.
		/// </summary>
		public AcctFile NewFile(string sFilePath)
			{
			try
				{
				byte[] vbFileData = File.ReadAllBytes(sFilePath);
				var aFile = NewFile(vbFileData, Path.GetFileName(sFilePath));
				aFile.FileDate = File.GetLastWriteTime(sFilePath);
				return aFile;
				}

			catch
				{
				return null;
				}
			}

		/// <summary>
		/// The file goes to the first selected account, starts with type Unknown, and uses the
		/// given name as both title and file name before the raw bytes are primed.
		/// </summary>
		public AcctFile NewFile(byte[] vbFileData, string sFileName)
			{
			var vAccts = this.SelectedAccts;

			if (vAccts.Length == 0)
				return null;

			var aFile = new AcctFile(vAccts[0], AcctFileType.Unknown);
			aFile.FileTitle = aFile.FileName = sFileName;
			aFile.ReadStatus = true;
			aFile.PrimeData(vbFileData);
			return aFile;
			}

		/// <summary>
		/// Keeps, in selection order, the selected accounts whose contact reports the Request flag
		/// for that account; accounts without a contact are skipped.
		/// </summary>
		public Acct[] SupportsFileRequest()
			{
			var vResult = new List<Acct>();

			foreach (var aAcct in this.SelectedAccts)
				{
				var aContact = aAcct.Contact;

				if (aContact != null && aContact.SupportsFiles(aAcct).HasFlag(OnlineContactAcctFileSupport.Request))
					vResult.Add(aAcct);
				}

			return vResult.ToArray();
			}

		/// <summary>
		/// Builds a data-less placeholder on the first request-capable account, marked
		/// DownloadRequested; returns null when no selected account supports requests.
		/// </summary>
		public AcctFile NewFileRequest()
			{
			var vAccts = SupportsFileRequest();

			if (vAccts.Length == 0)
				return null;

			var aFile = new AcctFile(vAccts[0], AcctFileType.Unknown);
			aFile.Status = AcctFileStatus.DownloadRequested;
			aFile.ReadStatus = true;
			return aFile;
			}

		/// <summary>
		/// Shows the unread file count as the badge, or null (no badge) when it is zero.
		/// </summary>
		public override string BadgeText
			{
			get
				{
				int nUnreadCount = this.UnreadCount;

				if (nUnreadCount != 0)
					return nUnreadCount.ToString();

				return null;
				}
			}

		/// <summary>
		/// Created on first use and stored in the view's own command collection, so later calls
		/// return the same command.
		/// </summary>
		public override Command GetFilterCommand(IFormHost aFormHost)
			{
			Command aCommand = (Command)this.Commands.Get("CommandFilesShowFilter");

			if (aCommand == null)
				{
				aCommand = new CommandFilesShowFilter(aFormHost);
				this.Commands.Add(aCommand);
				}

			return aCommand;
			}

		/// <summary>
		/// Unlike the asset and portfolio views, this builds a new MenuNewFiles on every call
		/// instead of reusing one.
		/// </summary>
		protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
			{
			return new MenuNewFiles(vOwnerCollection, aFormHost);
			}

		protected override Command OnProduceCheckAllCommand(IBankingFormHost aFormHost)
			{
			return new CommandFilesCheckAll(aFormHost);
			}

		protected override ModelCollection OnGetCollection(Acct aAcct)
			{
			return aAcct.Files;
			}

		public override string FilterText
			{
			get
				{
				if (!this.IsFilterActive)
					return null;

				return Txt.Get("AcctFilesView_FilterText");
				}
			}

		public bool IsFilterActive
			{
			get { return m_vHiddenFileTypesSet.Count > 0; }
			}

		/// <summary>
		/// The panel state follows the filter: open while at least one type is hidden, closed
		/// otherwise.
		/// </summary>
		public override ModelObjectFilterPanelState FilterPanelState
			{
			get
				{
				if (!IsFilterActive)
					return ModelObjectFilterPanelState.Closed;
				else
					return ModelObjectFilterPanelState.Open;
				}
			}

		public override FormPanel CreateFilterPanel()
			{
			return new AcctFileFilterPanel(this.Model);
			}

		/// <summary>
		/// HashSet.Add and Remove return false when membership does not change, so hiding an
		/// already hidden type, or showing a shown one, skips the refresh.
		/// </summary>
		public void ShowFileType(AcctFileType nFileType, bool fShow)
			{
			bool fChanged = false;

			if (fShow)
				fChanged = m_vHiddenFileTypesSet.Remove(nFileType);
			else
				fChanged = m_vHiddenFileTypesSet.Add(nFileType);

			if (fChanged)
				Refresh(null);
			}

		/// <summary>
		/// Refreshes only if something was hidden; clearing an empty filter does nothing.
		/// </summary>
		public override void ClearFilter()
			{
			bool fChanged = false;

			if (m_vHiddenFileTypesSet.Count > 0)
				{
				m_vHiddenFileTypesSet.Clear();
				fChanged = true;
				}

			if (fChanged)
				Refresh(null);
			}

		public bool IsFileTypeShown(AcctFileType nFileType)
			{
			return !m_vHiddenFileTypesSet.Contains(nFileType);
			}

		/// <summary>
		/// Either Directory or Current support is enough. For example, a contact that reports only
		/// Request gives false here, though NewFileRequest would still accept that account.
		/// </summary>
		protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
			{
			if (aContact == null)
				return false;

			if (aAcct == null)
				return false;

			var nSupport = aContact.SupportsFiles(aAcct);

			const OnlineContactAcctFileSupport kSupportedFlags = OnlineContactAcctFileSupport.Directory | OnlineContactAcctFileSupport.Current;

			return (nSupport & kSupportedFlags) != 0;
			}

		/// <summary>
		/// Hidden types are rejected before the base filter runs.
		/// </summary>
		protected override bool OnFilterObject(AcctFile aFile)
			{
			if (!IsFileTypeShown(aFile.FileType))
				return false;

			return base.OnFilterObject(aFile);
			}

		/// <summary>
		/// Files carry no amount, so the status has no label and a value of 0.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctFile> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
			{
			sStatusLabel = null;
			nStatusValue = 0;
			}

		/// <summary>
		/// Saves hidden types as tag names joined by ';' under "HiddenFileTypes"; two hidden types
		/// give their two tag names with one semicolon between them. The key is left out when
		/// nothing is hidden.
		/// </summary>
		protected override void OnSaveSessionState(NameValueCollection vParameters)
			{
			if (m_vHiddenFileTypesSet.Count > 0)
				{
				var vList = new StringBuilder();

				foreach (var nFileType in m_vHiddenFileTypesSet)
					{
					if (vList.Length > 0)
						vList.Append(";");

					vList.Append(AcctFileTypeConverter.GetTagName(nFileType));
					}

				vParameters.Add("HiddenFileTypes", vList.ToString());
				}

			base.OnSaveSessionState(vParameters);
			}

		/// <summary>
		/// Clearing first means a missing key restores an empty filter. Tags that FromTagName maps
		/// to Unknown are dropped, so Unknown can never end up in the hidden set.
		/// </summary>
		protected override void OnLoadSessionState(NameValueCollection vParameters)
			{
			m_vHiddenFileTypesSet.Clear();

			var sHiddenFileTypes = vParameters.Get("HiddenFileTypes");

			if (!string.IsNullOrEmpty(sHiddenFileTypes))
				{
				foreach (var sFileType in sHiddenFileTypes.Split(';'))
					{
					var nFileType = AcctFileTypeConverter.FromTagName(sFileType);

					if (nFileType != AcctFileType.Unknown)
						m_vHiddenFileTypesSet.Add(nFileType);
					}
				}

			base.OnLoadSessionState(vParameters);
			}
		} // AcctFilesView

	/// <summary>
	/// Lists the model's groups as a whole rather than per selected account, and refreshes whenever
	/// that group collection raises Changed.
	/// </summary>
	public class AcctGroupsView 
			: ModelObjectView<AcctGroup>
		{
		AcctGroups m_vGroups;

		public AcctGroupsView(Model aModel)
				: base(aModel, ViewID.Groups)
			{
			m_vGroups = aModel.Groups;
			m_vGroups.Changed += Groups_Changed;
			}

		/// <summary>
		/// Unsubscribing and nulling the field lets Dispose run more than once without removing the
		/// handler twice.
		/// </summary>
		public override void Dispose()
			{
			if (m_vGroups != null)
				{
				m_vGroups.Changed -= Groups_Changed;
				m_vGroups = null;
				}

			base.Dispose();
			}

		public override string EmptyText
			{
			get { return Txt.Get("AcctGroupsView_Empty"); }
			}

		protected override IEnumerable OnProvideCollection()
			{
			return m_vGroups;
			}

		void Groups_Changed(object sender, EventArgs e)
			{
			Refresh(e);
			}
		}

	public class AcctPayChecksView
			: AcctView<AcctPayCheck>
		{
		public AcctPayChecksView(AcctChoice aAcctChoice)
				: base(aAcctChoice, ViewID.PayChecks, OnlineSendReceiveFlags.PayChecks, Txt.Get("AcctPayChecksView_SendReceiveCaption"))
			{
			Refresh(null);
			}

		public override string EmptyText
			{
			get { return Txt.Get("AcctPayChecksView_Empty"); }
			}

		/// <summary>
		/// The badge is the view's Count, or null when it is zero.
		/// </summary>
		public override string BadgeText
			{
			get
				{
				int nCount = this.Count;

				if (nCount != 0)
					return nCount.ToString();

				return null;
				}
			}

		protected override ModelCollection OnGetCollection(Acct aAcct)
			{
			return aAcct.PayChecks;
			}

		/// <summary>
		/// Sums every pay check converted into sCurrency; 0 when there are none.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctPayCheck> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
			{
			sStatusLabel = Txt.Get("AcctPayChecksView_StatusLabel");
			nStatusValue = 0;

			foreach (var aPayCheck in vObjects)
				nStatusValue += aPayCheck.DecValueInCurrency(sCurrency);
			}
		}

	public class AcctPaymtsView
			: AcctView<AcctPaymt>
		{
		const string SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED = "AcctPaymtsView_ShowReconciled";

		/// <summary>
		/// True while subscribed to ViewSettings.Changed; Dispose checks it so the handler is
		/// removed once only.
		/// </summary>
		bool m_fViewSettings;
		bool m_fShowReconciled;

		/// <summary>
		/// Created lazily by GetSubmitButton; once it exists, OnChanged keeps its enabled state
		/// current.
		/// </summary>
		Command m_aSubmitButton;

		public AcctPaymtsView(AcctChoice aAcctChoice)
				: base(aAcctChoice, ViewID.Payments, OnlineSendReceiveFlags.PostdatedRemitts, Txt.Get("AcctPaymtsView_SendReceiveCaption"))
			{
			m_fViewSettings = true;
			ViewSettings.Changed += ViewSettings_Changed;

			// Read before the first Refresh so the reconciled filter applies to the initial
			// listing.
			m_fShowReconciled = Settings.GetBoolValue(SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED);

			Refresh(null);
			}

		public override void Dispose()
			{
			if (m_fViewSettings)
				{
				ViewSettings.Changed -= ViewSettings_Changed;
				m_fViewSettings = false;
				}

			base.Dispose();
			}

		public bool ShowReconciled
			{
			get { return m_fShowReconciled; }

			// Only an actual change is saved to Settings and triggers a refresh.
			set
				{
				if (value != m_fShowReconciled)
					{
					m_fShowReconciled = value;
					this.Settings.SetBoolValue(SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED, value);
					Refresh(null);
					}
				}
			}

		/// <summary>
		/// Remitt and Paymt are always included; the rest depend on the OEM flags. For example,
		/// with NoOrders set and NoDirDeb and NoBatch clear the result is Remitt, DirDeb,
		/// MultRemitt, MultDirDeb, Paymt.
		/// </summary>
		public string[] GetPossiblePaymtIcons()
			{
			var vList = new List<string>();

			if (!ModelOEM.NoOrders)
				{
				vList.Add("PaymtDebit");
				vList.Add("PaymtCredit");
				}

			vList.Add("Remitt");

			if (!ModelOEM.NoDirDeb)
				vList.Add("DirDeb");

			if (!ModelOEM.NoBatch)
				{
				if (!ModelOEM.NoOrders)
					{
					vList.Add("MultPaymtDebit");
					vList.Add("MultPaymtCredit");
					}

				vList.Add("MultRemitt");
				vList.Add("MultDirDeb");
				}

			vList.Add("Paymt");

			return vList.ToArray();
			}

		/// <summary>
		/// Created and registered on the first call; every call then re-evaluates its enabled state
		/// against this view.
		/// </summary>
		public Command GetSubmitButton(IBankingFormHost aFormHost)
			{
			if (m_aSubmitButton == null)
				{
				m_aSubmitButton = new CommandPaymentsSubmit(aFormHost);
				this.Commands.Add(m_aSubmitButton);
				}

			m_aSubmitButton.RefreshEnabledState(this);

			return m_aSubmitButton;
			}

		/// <summary>
		/// Reuses the "CommandPaymentsHelp" command if present, otherwise creates and registers it.
		/// </summary>
		public Command GetHelpButton(IBankingFormHost aFormHost)
			{
			Command aCommand = (Command)Commands.Get("CommandPaymentsHelp");

			if (aCommand == null)
				{
				aCommand = new CommandPaymentsHelp(aFormHost);
				Commands.Add(aCommand);
				}

			return aCommand;
			}

		protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
			{
			return new MenuNewPayments(vOwnerCollection, aFormHost);
			}

		/// <summary>
		/// Returns null when batches are disabled by the OEM, so no expand-all command is offered.
		/// </summary>
		protected override Command OnProduceExpandAllCommand(IBankingFormHost aFormHost)
			{
			if (ModelOEM.NoBatch)
				return null;

			return new CommandPaymtExpandAll(aFormHost); 
			} 
			
		/// <summary>
		/// Uses FirstAcct; fDebit selects the UserExpense scheme and false selects UserIncome.
		/// Returns null without an account.
		/// </summary>
		public AcctPaymt NewPaymt(bool fDebit)
			{
			var aAcct = this.FirstAcct;

			if (aAcct == null)
				return null;

			return new AcctPaymt(aAcct, fDebit ? PaymtSchemeType.UserExpense : PaymtSchemeType.UserIncome);
			}

		/// <summary>
		/// Adds up each selected account's emphasized payment count, regardless of the view's
		/// filters.
		/// </summary>
		public override int BadgeCount
			{
			get
				{
				var nBadgeCount = 0;

				foreach (var aAcct in this.SelectedAccts)
					nBadgeCount += aAcct.Paymts.TotalCountEmphasized;

				return nBadgeCount;
				}
			}

		/// <summary>
		/// Refreshes the submit button's enabled state before the base raises the change.
		/// </summary>
		protected override void OnChanged(EventArgs aArgs)
			{
			if (m_aSubmitButton != null)
				m_aSubmitButton.RefreshEnabledState(this);

			base.OnChanged(aArgs);
			}

		protected override ModelCollection OnGetCollection(Acct aAcct)
			{
			return aAcct.Paymts;
			}

		/// <summary>
		/// Invisible payments are always dropped; reconciled ones are dropped unless ShowReconciled
		/// is on.
		/// </summary>
		protected override bool OnFilterObject(AcctPaymt aAcctPaymt)
			{
			if (!aAcctPaymt.IsVisible)
				return false;

			if (!m_fShowReconciled && aAcctPaymt.IsReconciled)
				return false;

			return base.OnFilterObject(aAcctPaymt);
			}

		/// <summary>
		/// Batch slave items and reconciled payments are skipped, so a reconciled payment adds
		/// nothing to the total even while ShowReconciled lists it.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctPaymt> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
			{
			sStatusLabel = Txt.Get("AcctPaymtsView_StatusLabel");
			nStatusValue = 0;

			foreach (var aAcctPaymt in vObjects)
				{
				if (!aAcctPaymt.IsBatchSlave && !aAcctPaymt.IsReconciled)
					nStatusValue += aAcctPaymt.DecValueInCurrency(sCurrency);
				}
			}

		/// <summary>
		/// Of all view settings, only "NotifyAdvanceDays" refreshes this list.
		/// </summary>
		void ViewSettings_Changed(object sender, SettingsChangedEventArgs e)
			{
			if (e.Setting == "NotifyAdvanceDays")
				Refresh(e);
			}
		} // AcctPaymtsView

	public class AcctPortfView 
			: AcctView<AcctPortfItem>
		{
		/// <summary>
		/// Guards Dispose so both handlers are removed only once.
		/// </summary>
		bool m_fDisposed;

		/// <summary>
		/// These totals are written during OnGetStatus and read by the Total properties and
		/// OnFillReport, so they reflect the most recent status computation.
		/// </summary>
		decimal m_nTotalInvestValue;
		decimal m_nTotalCurrentValue;
		decimal m_nTotalRevenueValue;
		bool m_fHaveValues;

		public AcctPortfView(AcctChoice aAcctChoice)
				: base(aAcctChoice, ViewID.Portfolio, OnlineSendReceiveFlags.Portfolio, Txt.Get("AcctPortfView_SendReceiveCaption"))
			{
			ViewSettings.Changed += ViewSettings_Changed;
			Model.Instruments.Changed += StockInstruments_Changed;

			Refresh(null);
			}

		public override void Dispose()
			{
			if (!m_fDisposed)
				{
				ViewSettings.Changed -= ViewSettings_Changed;
				Model.Instruments.Changed -= StockInstruments_Changed;

				m_fDisposed = true;
				}

			base.Dispose();
			}

		/// <summary>
		/// The status item is always included; the chart item is added only when the portfolio
		/// chart is enabled.
		/// </summary>
		public AcctPortfViewListFlags ListFlags
			{
			get
				{
				var nFlags = AcctPortfViewListFlags.WithStatusItem;

				if (ViewSettings.PortfolioChartEnabled)
					nFlags |= AcctPortfViewListFlags.WithChartItem;

				return nFlags;
				}
			}

		public override string EmptyText
			{
			get { return Txt.Get("AcctPortfView_Empty"); }
			}

		/// <summary>
		/// Builds a new history-days menu on each call, using the view's command collection.
		/// </summary>
		public CommandStrip GetHistoryDaysMenu(IBankingFormHost aFormHost)
			{
			return new MenuPortfSelectChartHistoryDays(this.Commands, aFormHost);
			}

		protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
			{
			var aCommand = vOwnerCollection.Get("CommandNewPortfItem");

			if (aCommand == null)
				{
				aCommand = new CommandNewPortfItem(aFormHost);
				vOwnerCollection.Add(aCommand);
				}

			return aCommand;
			}

		public bool CanAddPortfItem
			{
			get { return ModelSession.Singleton.HaveOfflineAcctTypes(AcctTypes.Portfolio); }
			}

		public AcctPortfItem NewPortfItem()
			{
			foreach (var aAcct in this.SelectedAccts)
				{
				if (aAcct.IsOfflineAccount)
					return new AcctPortfItem(aAcct);
				}

			return null;
			}

		public decimal TotalInvestValue
			{
			get { return m_nTotalInvestValue; }
			}

		public decimal TotalCurrentValue
			{
			get { return m_nTotalCurrentValue; }
			}

		public decimal TotalRevenueValue
			{
			get { return m_nTotalRevenueValue; }
			}

		/// <summary>
		/// Non-null under the same condition as TotalSuccessString, so the label and the value are
		/// either both present or both absent.
		/// </summary>
		public string TotalSuccessLabel
			{
			get
				{
				string sSuccessLabel = null;

				if (m_nTotalInvestValue != 0 && m_nTotalRevenueValue != 0)
					sSuccessLabel = Txt.Get("AcctPortfView_TotalSuccessLabel");

				return sSuccessLabel;
				}
			}

		/// <summary>
		/// Both values must be nonzero, which also keeps the division from hitting zero. For
		/// example, 2000 invested and 150 revenue give 150 / 2000 × 100 = 7.5 percent, followed by
		/// " | " and 150 formatted in StatusCurrency.
		/// </summary>
		public string TotalSuccessString
			{
			get
				{
				string sTotalSuccess = null;

				if (m_nTotalInvestValue != 0 && m_nTotalRevenueValue != 0)
					{
					sTotalSuccess = 
						AcctPortf.FormatPercent((m_nTotalRevenueValue / m_nTotalInvestValue * 100), AcctPortfPercentFormat.Plain) +
						" | " +
						AcctPortf.FormatCurrency(m_nTotalRevenueValue, this.StatusCurrency, true);
					}

				return sTotalSuccess;
				}
			}

		protected override ModelCollection OnGetCollection(Acct aAcct)
			{
			return aAcct.Portf;
			}

		/// <summary>
		/// Online accounts defer to the base rule; offline accounts qualify only while the model
		/// provides a stock info service.
		/// </summary>
		protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
			{
			if (aAcct == null)
				return false;

			if (aAcct.IsOnlineAccount)
				return base.OnSupportsSendReceive(aContact, aAcct);

			return this.Model.GetStockInfoService() != null;
			}

		/// <summary>
		/// Resets and rebuilds all three totals on every call, and reports the current value as the
		/// status. For example, items currently worth 1200 and 800 give a status value of 2000.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctPortfItem> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
			{
			sStatusLabel = Txt.Get("AcctPortfView_StatusLabel");
			nStatusValue = 0;

			m_nTotalInvestValue = 0;
			m_nTotalCurrentValue = 0;
			m_nTotalRevenueValue = 0;

			foreach (var aPortfItem in vObjects)
				{
				m_nTotalInvestValue += aPortfItem.ValueInvestInCurrency(sCurrency);
				m_nTotalCurrentValue += aPortfItem.ValueCurrentInCurrency(sCurrency);
				m_nTotalRevenueValue += aPortfItem.RevenueInCurrency(sCurrency);
				}

			m_fHaveValues = true;

			nStatusValue = m_nTotalCurrentValue;
			}

		/// <summary>
		/// Always adds the item table; the summary block with success and status lines is added
		/// only when the report covers all objects, 40 units below the table.
		/// </summary>
		protected override void OnFillReport(ModelDocument aReport, AcctPortfItem[] vObjects, bool fAllObjects)
			{
			var aTable = TableLayout.CreateReportTable(Model.Settings, vObjects);
			aReport.AddSnippet(aTable);

			if (fAllObjects)
				{
				var aDict = new ReportDictionary();
				aDict.TopMargin = 40;

				if (!string.IsNullOrEmpty(this.TotalSuccessLabel) && !string.IsNullOrEmpty(this.TotalSuccessString))
					aDict.AddItem(this.TotalSuccessLabel, TotalSuccessString);

				aDict.AddItem(StatusLabel, StatusValueDisplayString);
				aReport.AddSnippet(aDict);
				}
			}

		/// <summary>
		/// Refreshes only for the portfolio chart settings and the amount display settings; other
		/// view settings are ignored.
		/// </summary>
		void ViewSettings_Changed(object sender, SettingsChangedEventArgs e)
			{
			string sSetting = e.Setting;

			if (sSetting == "PortfolioChartEnabled" ||
				sSetting == "PortfolioChartZeroBased" ||
				sSetting == "PortfolioChartHistoryDays" ||
				sSetting == "ViewSettings_AmountFlags" ||
				sSetting == "ViewSettings_AmountFormat")
				{
				Refresh(e);
				}
			}

		void StockInstruments_Changed(object sender, EventArgs e)
			{
			Refresh(e);
			}
		} // AcctPortfView
	} // Galvira.BankingViews
