using System;
using System.Collections.Generic;

using Galvira.Forms;
using Galvira.World;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.BankingViews
{
	/// <summary>
	/// Category totals view class.
	/// </summary>
	public class CategoryTotalsView : ModelObjectView<CategoryTotalsItem>
	{
		#region Constructors

		/// <summary>
		/// Creates a new CategoryTotalsView.
		/// </summary>
		/// <param name="aModel">The model to be displayed.</param>
		public CategoryTotalsView (Model aModel) : base (aModel, ViewID.Totals)
		{
			m_aModel = aModel;

			// The segment period is fixed when CategoryTotals is constructed, so a change to that
			// setting needs a new object rather than another Calculate call.
			m_aCategoryTotals = new CategoryTotals (ViewSettings.TotalsSegmentPeriod);
			m_aCategoryTotals.Calculate (aModel);

			// A selection must exist before any handler or property runs, because HasNext,
			// HasPrev, Calculate and the status code all read m_aSelection without a null check.
			_SelectRange (DateTime.Today, DateTime.Today);

			// These subscriptions must stay matched by the removals in Dispose, or the model and
			// the shared ViewSettings keep this view alive and keep calling into it.
			m_aModel.Accts.Changed += Accts_Changed;
			m_aModel.Categories.Changed += Categories_Changed;
			m_aModel.Settings.SettingChanged += ModelSettings_SettingChanged;
			ViewSettings.Changed += ViewSettings_Changed;
		}

		/// <summary>
		/// Releases all resource used by the <see cref="Galvira.BankingViews.CategoryTotalsView"/> object.
		/// </summary>
		/// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="Galvira.BankingViews.CategoryTotalsView"/>. The <see cref="Dispose"/>
		/// method leaves the <see cref="Galvira.BankingViews.CategoryTotalsView"/> in an unusable state. After calling <see cref="Dispose"/>, you must
		/// release all references to the <see cref="Galvira.BankingViews.CategoryTotalsView"/> so the garbage collector can reclaim the memory that was
		/// occupied by the <see cref="Galvira.BankingViews.CategoryTotalsView"/>.</remarks>
		public override void Dispose ()
		{
			// The null check makes a second Dispose call a no-op for the unsubscriptions.
			if (m_aModel != null) {
				m_aModel.Accts.Changed -= Accts_Changed;
				m_aModel.Categories.Changed -= Categories_Changed;
				m_aModel.Settings.SettingChanged -= ModelSettings_SettingChanged;
				ViewSettings.Changed -= ViewSettings_Changed;
				m_aModel = null;
			}

			m_aCategoryTotals = null;
			m_aSelection = null;
			m_aSelectedItem = null;

			base.Dispose ();
		}

		#endregion

		#region Methods

		#region CategoryTotals

		/// <summary>
		/// Gets the model's CategoryTotals object.
		/// </summary>
		/// <value>The CategoryTotals object.</value>
		public CategoryTotals CategoryTotals {
			get { return m_aCategoryTotals; }
		}

		#endregion

		#region SelectedItem

		/// <summary>
		/// Occurs when <see cref="SelectedItem" /> has changed.
		/// </summary>
		public event EventHandler<EventArgs> SelectedItemChanged;

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		/// <value>The item.</value>
		public CategoryTotalsItem SelectedItem {
			get { return m_aSelectedItem; }
			set {
				if (!ReferenceEquals (value, m_aSelectedItem)) {
					m_aSelectedItem = value;
					OnSelectedItemChanged (EventArgs.Empty);
				}
			}
		}

		#endregion

		#region Collapse/Expand/etc

		/// <summary>
		/// Collapse the specified bucket/category.
		/// </summary>
		/// <returns>true if successful</returns>
		/// <param name="nBucket">Bucket.</param>
		/// <param name="aCategory">Category.</param>
		public bool Collapse (CategoryTotalsBucket nBucket, Category aCategory)
		{
			// A null category passes a null name, so the expansion change applies to the bucket
			// itself. Only a successful change triggers a refresh.
			bool fSuccess = m_aModel.Categories.Expansion.Collapse (nBucket, aCategory?.FullName);
			if (fSuccess) {
				Refresh (null);
			}
			return fSuccess;
		}

		/// <summary>
		/// Expand the specified bucket/category.
		/// </summary>
		/// <returns>true if successful</returns>
		/// <param name="nBucket">Bucket.</param>
		/// <param name="aCategory">Category.</param>
		public bool Expand (CategoryTotalsBucket nBucket, Category aCategory)
		{
			bool fSuccess = m_aModel.Categories.Expansion.Expand (nBucket, aCategory?.FullName);
			if (fSuccess) {
				Refresh (null);
			}
			return fSuccess;
		}

		/// <summary>
		/// Toggles the expansion state of the specified bucket/category.
		/// </summary>
		/// <returns>true if successful</returns>
		/// <param name="nBucket">Bucket.</param>
		/// <param name="aCategory">Category.</param>
		public bool ToggleExpanded (CategoryTotalsBucket nBucket, Category aCategory)
		{
			bool fSuccess = m_aModel.Categories.Expansion.ToggleExpanded (nBucket, aCategory?.FullName);
			if (fSuccess) {
				Refresh (null);
			}
			return fSuccess;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Gets choose accts button.
		/// </summary>
		public Command GetChooseAcctsButton (IBankingFormHost aFormHost)
		{
			// Each command is created once per view and then reused from Commands by its name, so
			// repeated calls return the same instance.
			Command aCommand = (Command) Commands.Get ("CommandCategoryTotalsChooseAccts");
			if (aCommand == null) {
				aCommand = new CommandCategoryTotalsChooseAccts (aFormHost);
				Commands.Add (aCommand);
			}
			return aCommand;
		}

		/// <summary>
		/// Gets the "SelectAll" button.
		/// </summary>
		public Command GetSelectAllButton (IBankingFormHost aFormHost)
		{
			Command aCommand = (Command) Commands.Get ("CommandCategoryTotalsSelectAllRange");
			if (aCommand == null) {
				aCommand = new CommandCategoryTotalsSelectAllRange (aFormHost);
				Commands.Add (aCommand);
			}
			return aCommand;
		}

		/// <summary>
		/// Gets the "CustomRange" button.
		/// </summary>
		public Command GetCustomRangeButton (IBankingFormHost aFormHost)
		{
			Command aCommand = (Command) Commands.Get ("CommandCategoryTotalsCustomRange");
			if (aCommand == null) {
				aCommand = new CommandCategoryTotalsCustomRange (aFormHost);
				Commands.Add (aCommand);
			}
			return aCommand;
		}

		/// <summary>
		/// Gets the "PrevRange" button.
		/// </summary>
		public Command GetPrevRangeButton (IBankingFormHost aFormHost)
		{
			Command aCommand = (Command) Commands.Get ("CommandCategoryTotalsPrevRange");
			if (aCommand == null) {
				aCommand = new CommandCategoryTotalsPrevRange (aFormHost);
				Commands.Add (aCommand);
			}
			return aCommand;
		}

		/// <summary>
		/// Gets the "NextRange" button.
		/// </summary>
		public Command GetNextRangeButton (IBankingFormHost aFormHost)
		{
			Command aCommand = (Command) Commands.Get ("CommandCategoryTotalsNextRange");
			if (aCommand == null) {
				aCommand = new CommandCategoryTotalsNextRange (aFormHost);
				Commands.Add (aCommand);
			}
			return aCommand;
		}

		#endregion

		#region Menus

		/// <summary>
		/// Gets the TotalsRange menu.
		/// </summary>
		public CommandStrip GetTotalsRangeMenu (IBankingFormHost aFormHost)
		{
			return new MenuCategoryTotalsRange (Commands, aFormHost);
		}

		#endregion

		#region Calculate

		/// <summary>
		/// Calculates the category totals and then refreshes the view.
		/// </summary>
		public void Calculate ()
		{
			// The order matters here. The selection captures the CategoryTotals object when it is
			// built, so it must be rebuilt after recalculating, or it keeps showing the old
			// segments.
			m_aCategoryTotals.Calculate (m_aModel);

			_SelectRange (m_aSelection.StartDate, m_aSelection.EndDate);

			Refresh (null);

			GetObjects ();
		}

		/// <summary>
		/// The minimum start date found.
		/// </summary>
		public DateTime MinStartDate {
			get { return m_aCategoryTotals.MinStartDate; }
		}

		/// <summary>
		/// The maximum end date found.
		/// </summary>
		public DateTime MaxEndDate {
			get { return m_aCategoryTotals.MaxEndDate; }
		}

		/// <summary>
		/// Gets segments.
		/// </summary>
		/// <returns>The sorted segments.</returns>
		public CategoryTotalsSegment[] GetSegments ()
		{
			// MinValue and MaxValue as bounds ask for every segment regardless of the current
			// selection.
			return m_aCategoryTotals.GetSegments (DateTime.MinValue, DateTime.MaxValue);
		}

		#endregion

		#region ChartHeader

		/// <summary>
		/// The chart header icon name.
		/// </summary>
		public string ChartHeaderIconName {
			get {
				// With no selection the header shows the overall totals icon. Unlisted item types
				// return null.
				if (m_aSelectedItem == null) {
					return "ViewTotals";
				}

				switch (m_aSelectedItem.ItemType) {
					case CategoryTotalsItemType.IncomeHeading:
					case CategoryTotalsItemType.ExpenseHeading:
					case CategoryTotalsItemType.Profit:
						return "ViewTotals";

					case CategoryTotalsItemType.CategoryHeading:
						return "ViewCategories";

					case CategoryTotalsItemType.ExpenseVat:
						return "ToolVat";

					case CategoryTotalsItemType.Paymt:
						return m_aSelectedItem.IconName;

					case CategoryTotalsItemType.Expense:
						return m_aSelectedItem.Category.EffectiveIconName;
				}

				return null;
			}
		}

		/// <summary>
		/// Indicates whether the chart header icon is the category icon.
		/// </summary>
		public bool ChartHeaderIconIsCategoryIcon {
			get {
				if (m_aSelectedItem != null) {
					switch (m_aSelectedItem.ItemType) {
						// Booking items fall through to the Category case, so all three report
						// that the icon is a category icon.
						case CategoryTotalsItemType.Paymt:

						case CategoryTotalsItemType.Expense:
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The chart header text.
		/// </summary>
		public string ChartHeaderText {
			get {
				// This is the default text, used when nothing is selected or the item type is not
				// listed below.
				string sText = Txt.Get ("CategoryTotalsView_ExpensesAndIncomes");

				if (m_aSelectedItem != null) {
					switch (m_aSelectedItem.ItemType) {
						case CategoryTotalsItemType.Paymt:
						case CategoryTotalsItemType.Profit:
						case CategoryTotalsItemType.CategoryHeading:
							sText = m_aSelectedItem.Label;
							break;

						case CategoryTotalsItemType.ExpenseVat:
							sText = Txt.Get ("CategoryTotalsView_Vat");
							break;

						case CategoryTotalsItemType.Expense:
							sText = m_aSelectedItem.Category.Name;
							break;
					}
				}

				return sText;
			}
		}

		#endregion

		#region CurrentSelection

		/// <summary>
		/// Gets the current selection.
		/// </summary>
		/// <value>The selection.</value>
		public CategoryTotalsSelection CurrentSelection {
			get { return m_aSelection; }
		}

		/// <summary>
		/// Selects the range.
		/// </summary>
		/// <param name="tStartDate">Start date.</param>
		/// <param name="tEndDate">End date.</param>
		/// <param name="aTriggerEventArgs">The EventArgs, if any, that triggered this action.</param>
		public void SelectRange (DateTime tStartDate, DateTime tEndDate, EventArgs aTriggerEventArgs = null)
		{
			_SelectRange (tStartDate, tEndDate);
			Refresh (aTriggerEventArgs);
		}

		/// <summary>
		/// Goes to date.
		/// </summary>
		/// <param name="tDate">Date.</param>
		public void GoToDate (DateTime tDate)
		{
			SelectRange (tDate, tDate);
		}

		/// <summary>
		/// Sets selection to the following month/quarter/year/custom range.
		/// </summary>
		public bool Next ()
		{
			if (HasNext) {
				// The step is the current selection's length in months. For example, a quarter
				// from 1 Jan to 1 Apr moves to 1 Apr to 1 Jul. The old end date becomes the new
				// start date.
				int nMonths = m_aSelection.TotalMonths;
				SelectRange (m_aSelection.EndDate, m_aSelection.EndDate.AddMonths (nMonths));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets selection to the previous month/quarter/year/custom range.
		/// </summary>
		public bool Prev ()
		{
			if (HasPrev) {
				int nMonths = m_aSelection.TotalMonths;
				// This mirrors Next: the old start date becomes the new end date, and the range
				// moves back by the same number of months.
				SelectRange (m_aSelection.StartDate.AddMonths (-nMonths), m_aSelection.StartDate);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Has next.
		/// </summary>
		public bool HasNext {
			// Navigation stops once the selection reaches the span of calculated data.
			// MinStartDate and MaxEndDate change only when Calculate runs.
			get { return m_aSelection.EndDate < m_aCategoryTotals.MaxEndDate; }
		}

		/// <summary>
		/// Has prev.
		/// </summary>
		public bool HasPrev {
			get { return m_aSelection.StartDate > m_aCategoryTotals.MinStartDate; }
		}

		/// <summary>
		/// The currency.
		/// </summary>
		public string Currency {
			get { return WorldInfo.DefaultCurrencyCode; }
		}

		#endregion

		#endregion

		#region Members

		private Model m_aModel = null;
		private CategoryTotals m_aCategoryTotals = null;
		private CategoryTotalsSelection m_aSelection = null;
		private CategoryTotalsItem m_aSelectedItem = null;

		#endregion

		#region Overrideables

		public override string EmptyText {
			get { return Txt.Get ("CategoryTotalsView_Empty"); }
		}

		protected override Command OnProduceSendReceiveCommand (IBankingFormHost aFormHost)
		{
			return new CommandCategoryTotalsCalculate (aFormHost);
		}

		protected override void OnProvideStatus (ICollection<CategoryTotalsItem> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
		{
			sStatusLabel = null;
			nStatusValue = 0;
			sStatusCurrency = null;

			foreach (CategoryTotalsItem aItem in vObjects) {
				if (aItem.ItemType == CategoryTotalsItemType.Profit) {
					// Only the first Profit item is used for the status. If there is none, the
					// label and currency stay null and the value stays 0.
					sStatusLabel = aItem.Label + " " + CurrentSelection.Title;
					nStatusValue = aItem.DecValue;
					sStatusCurrency = aItem.CurrencyCode;
					break;
				}
			}
		}

		protected override System.Collections.IEnumerable OnProvideCollection ()
		{
			CategoryTotalsTableFlags nTableFlags;

			// The mobile layout always drops payments and adds the misc segments, ignoring the
			// TotalsExcludePaymts setting that the desktop layout honors.
			if (App.Singleton.IsMobile) {
				nTableFlags = CategoryTotalsTableFlags.ExpandAll |
					CategoryTotalsTableFlags.ExcludePaymts;
			} else {
				nTableFlags = CategoryTotalsTableFlags.ExpandUser;
				if (ViewSettings.TotalsExcludePaymts) {
					nTableFlags |= CategoryTotalsTableFlags.ExcludePaymts;
				}
			}

			return m_aSelection.GetTableItems (nTableFlags);
		}

		/// <summary>
		/// This is left empty so the items keep the order that GetTableItems returns them in.
		/// </summary>
		protected override void OnSortObjects (List<CategoryTotalsItem> vObjects)
		{
		}

		protected override bool OnFilterObject(CategoryTotalsItem aObject)
		{
			return true;
		}

		#endregion

		#region Internal Stuff

		#region Event Handlers

		void Accts_Changed (object sender, EventArgs e)
		{
			Calculate ();
		}

		void Categories_Changed (object sender, EventArgs e)
		{
			Calculate ();
		}

		void ModelSettings_SettingChanged (object sender, SettingsChangedEventArgs e)
		{
			switch (e.Setting) {
				case "Totals_NetAmounts":
					// Create a new CategoryTotals object because varying
					// NetAmounts settings are not supported by Calculate()
					m_aCategoryTotals = new CategoryTotals (ViewSettings.TotalsSegmentPeriod);
					m_aCategoryTotals.Calculate (m_aModel);

					// Re-select current selection
					_SelectRange (m_aSelection.StartDate, m_aSelection.EndDate);

					Refresh (e);
					break;
			}
		}

		void ViewSettings_Changed (object sender, SettingsChangedEventArgs e)
		{
			switch (e.Setting) {
				case "Totals_SegmentPeriod":
					// Create a new CategoryTotals object because varying
					// SegmentPeriod settings are not supported by Calculate()
					m_aCategoryTotals = new CategoryTotals (ViewSettings.TotalsSegmentPeriod);
					m_aCategoryTotals.Calculate (m_aModel);

					// Re-select current selection
					_SelectRange (m_aSelection.StartDate, m_aSelection.EndDate);
					Refresh (e);
					break;

				case "Totals_BookingSortOrder":
				case "Totals_CategorySortOrder":
				case "Totals_ExcludePaymts":
				case "Totals_ChartEnabled":
					// These settings only change how the existing items are shown, so no
					// recalculation is needed.
					Refresh (e);
					break;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Raises the <see cref="SelectedItemChanged" /> event.
		/// </summary>
		/// <param name="aArgs">The event arguments.</param>
		protected virtual void OnSelectedItemChanged (EventArgs aArgs)
		{
			if (SelectedItemChanged != null) {
				SelectedItemChanged (this, aArgs);
			}
		}

		/// <summary>
		/// Sets the current selection.
		/// </summary>
		/// <param name="tStartDate">Start date.</param>
		/// <param name="tEndDate">End date.</param>
		void _SelectRange (DateTime tStartDate, DateTime tEndDate)
		{
			// Create a new CategoryTotalsSelection
			m_aSelection = new CategoryTotalsSelection (
				m_aModel,
				m_aCategoryTotals,
				m_aSelectedItem,
				tStartDate, tEndDate);
		}

		#endregion

		#endregion
	}
}
