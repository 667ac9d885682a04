/*
 * Builds the shared base pane for the main content area on a translucent background. The pane can
 * hold a header with primary and secondary status text, an info bar, a toolbar, an optional chart
 * strip, a model table with an empty-state overlay, and a right-side expander that hosts an inline
 * filter form. Subclasses assemble it by calling AddHeaderView, AddToolBar (which calls back into
 * OnAddToolBar), AddChart and AddModelTableView, then react through the virtual OnRefresh,
 * OnSelectionChange, OnSearch and filter hooks. The IModelObjectView passed in is the shared data
 * source: its Changed event drives OnRefresh, its commands become toolbar buttons, and its filter
 * state decides whether the side expander is open. Layout stacks the pieces from the top down with
 * a running height offset, while RectForTable and SizeForChart size the table and chart from what
 * is currently visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Charting;
using Galvira.EBICS;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.Mac;
using Galvira.SepaUI;
using Galvira.BankingViews;
using Galvira.BankingForms;




namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Subclasses supply the toolbar contents through OnAddToolBar and may override HasChart,
	/// RectForTable, SizeForChart, StatusTextOffsetRight and the On* hooks; Remove, which Dispose
	/// also runs, is the single teardown path.
	/// </summary>
	public abstract class ViewBase : NSVisualEffectView
	{
		#region Fields
		/// <summary>
		/// Horizontal inset shared by the header, status texts, info bar and chart view; the
		/// toolbar padding is half of it, 12 points.
		/// </summary>
		protected const float MARGIN = 24;
		/// <summary>
		/// Header height handed to MainViewHeader, also used to centre the secondary status text
		/// vertically in a header-high band.
		/// </summary>
		public const float HEIGHTHEADER = 64;
		protected const float STATUSHEIGHT = 24;
		/// <summary>
		/// Used above and below the status line when there is no header, so TopSectionHeight is
		/// then 16 + 24 + 16 = 56.
		/// </summary>
		protected const float STATUSPADDING = 16;
		/// <summary>
		/// Hidden until SetInfoView gets non-empty text; while visible its height is taken off both
		/// the Layout offset and the table rectangle.
		/// </summary>
		ViewBaseInfoView m_aInfoView;
		NSTextView m_aStatusText;
		NSTextView m_aSecondaryStatusText;
		/// <summary>
		/// Stays null until AddChart runs, and SetChart dereferences it and the container without a
		/// check, so AddChart has to come first.
		/// </summary>
		private ChartView m_aChartView;
		private NSView m_aChartContainer;
		/// <summary>
		/// Stays null until AddToolBar; the Add*Button helpers and the chart positioning in Layout
		/// read it.
		/// </summary>
		ShinyToolbar m_aButtonToolBar;
		MainViewHeader m_aHeaderView;
		ScrollableModelTableView m_aScrollModelTableView;
		/// <summary>
		/// Overlay drawn over the table area whenever the table has zero rows; it is kept in step
		/// by AddModelTableView, OnRefresh and Layout.
		/// </summary>
		ViewEmpty m_aEmptyView;
		ViewID m_nViewID;
		BankingViews.IModelObjectView m_aModelObjectView;
		/// <summary>
		/// Read only in Remove, where it stops the model object view from being disposed with this
		/// pane.
		/// </summary>
		bool m_fDenyDisposeModelObjectView;
		NSSearchField m_aSearchTextBox;
		SideExpander m_aSideExpander;
		/// <summary>
		/// Non-null exactly while an inline filter form is shown; OpenFilterPanel uses that to
		/// choose between building the form and only rebinding it.
		/// </summary>
		FormController m_aInlineFormController;
		FormPanel m_aFilterPanel;
		/// <summary>
		/// Set only by AddRightFilterButton when the model supports a filter panel; its on/off
		/// state is kept matching the expander by OpenFilterPanel and CloseFilterPanel.
		/// </summary>
		NSButton m_aFilterToggleButton;
		#endregion



		/// <summary>
		/// On every superview move the expander is brought in line with the model's
		/// FilterPanelState: opened when it is ExandedInBar, otherwise closed, which also clears
		/// the model filter.
		/// </summary>
		public override void ViewDidMoveToSuperview ()
		{
			base.ViewDidMoveToSuperview ();
			_RefreshFilterPanel ();
		}

		#region Lifecycle
		/// <summary>
		/// Called at the end of AddToolBar, after the optional New button, so subclass buttons
		/// follow it on the left side.
		/// </summary>
		protected abstract void OnAddToolBar (ShinyToolbar aToolBar);
		/// <summary>
		/// Every command wired to a button by CreateRightCommandButton or AddLeftCommandButton is
		/// appended here; Remove empties the list.
		/// </summary>
		List<Command> m_vCommands = new List<Command> ();

		/// <summary>
		/// The model view is attached first, so its session state is loaded and Changed is hooked
		/// before any subview exists; header, toolbar, chart and table are not built here but by
		/// the subclass afterwards.
		/// </summary>
		public ViewBase (CGRect aFrame, ViewID nViewID, BankingViews.IModelObjectView aModelView)
			: base (aFrame)
		{
			m_nViewID = nViewID;
			if(aModelView!=null)
				AddModelView (aModelView);

			// From Mojave on the content-background material is used; on High Sierra only, the
			// material follows the app theme (light or dark); on older systems material and state
			// keep their defaults.
			if (MacVersion.IsHighSierraOrHigher ())
			{
				if (MacVersion.IsMojaveOrHigher ())
				{
					Material = NSVisualEffectMaterial.ContentBackground;
				}
				else
				Material = ((AppTheme)AppTheme.Singleton).IsLightTheme ? NSVisualEffectMaterial.Light : NSVisualEffectMaterial.Dark;
				State = NSVisualEffectState.Inactive;
			}

			AutoresizesSubviews = true;
			AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

			// One light-weight regular font is shared by both status texts so their heights match
			// when Layout measures them.
			NSFont aStatusFont = AppTheme.Singleton.GetFont (AppThemeFonts.Regular, NSFontWeight.Light);
			// Status Text
			m_aStatusText = new NSTextView ();
			m_aStatusText.BackgroundColor = NSColor.Clear;
			m_aStatusText.Font = aStatusFont;
			m_aStatusText.TextColor = AppTheme.Singleton.ShinyColorTextSecondary;
			m_aStatusText.Selectable = false;
			m_aStatusText.Editable = false;
			m_aStatusText.Alignment = NSTextAlignment.Right;
			m_aStatusText.VerticallyResizable = false;
			// Flexible left and bottom margins keep the text pinned to the top-right corner while
			// the pane resizes between Layout passes.
			m_aStatusText.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin;
			AddSubview (m_aStatusText);

			m_aSecondaryStatusText = new NSTextView ();
			m_aSecondaryStatusText.Font = aStatusFont;
			m_aSecondaryStatusText.Selectable = false;
			m_aSecondaryStatusText.Editable = false;
			m_aSecondaryStatusText.VerticallyResizable = false;
			m_aSecondaryStatusText.TextColor = AppTheme.Singleton.ShinyColorTextSecondary;
			m_aSecondaryStatusText.BackgroundColor = NSColor.Clear;
			m_aSecondaryStatusText.Alignment = NSTextAlignment.Right;
			m_aSecondaryStatusText.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin;
			AddSubview (m_aSecondaryStatusText);

			// Add Info
			m_aInfoView = new ViewBaseInfoView ();
			// Starts hidden; SetInfoView shows it once it has text.
			m_aInfoView.Hidden = true;
			AddSubview (m_aInfoView);

			// add condendable header
			m_aSideExpander = SideExpander.Create (aFrame.Height - ShinyToolbar.DEFAULTHEIGHT);
			AddSubview (m_aSideExpander);
			// The expander sits just above the toolbar at the right edge, inset by the table
			// margin, and spans the height left above the toolbar; flexible height plus a flexible
			// left margin keep it there on resize.
			m_aSideExpander.SetFrameOrigin (new CGPoint (this.Frame.Width - m_aSideExpander.Frame.Width - ViewMargin.TableLeftRightMargins, ShinyToolbar.DEFAULTHEIGHT));
			m_aSideExpander.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.MinXMargin;
			m_aSideExpander.ExpandChange+= SideExpander_ExpandChange;
			m_aSideExpander.ClosedClicked += SideExpanded_ClosedClicked;
			m_aSideExpander.CloseButton.ToolTip = Txt.Get ("ViewBase_FilterCloseButton");
			m_aSideExpander.RightAligned = true;
		}

		/// <summary>
		/// Null or empty text hides the bar; Layout runs straight away so the info bar and the
		/// table below it are re-measured.
		/// </summary>
		public void SetInfoView(string sText, string sButtonTitle=null, ModelNotificationSeverity nSeverty=ModelNotificationSeverity.WARNING)
		{
			m_aInfoView.Hidden = string.IsNullOrEmpty (sText);
			m_aInfoView.Title = sText;
			m_aInfoView.ButtonTitle = sButtonTitle;
			Layout ();
		}

		/// <summary>
		/// Each part is null-checked before use. Event handlers are detached before their owners
		/// are torn down, and the model's session state is saved before its Changed handler is
		/// removed. Unlike CloseFilterPanel, this leaves the model's filter in place. OnRemove runs
		/// last, so subclasses see the base fields already nulled.
		/// </summary>
		public void Remove()
		{
			if (m_aScrollModelTableView!=null)
			{
				m_aScrollModelTableView.ModelTableView.SelectionChanged -= ModelTableView_SelectionDidChange;

				m_aScrollModelTableView.Teardown ();
				m_aScrollModelTableView.RemoveFromSuperview ();
				m_aScrollModelTableView.Dispose ();
				m_aScrollModelTableView = null;
			}

			if (m_aSearchTextBox != null) {
				m_aSearchTextBox.Activated -= Search_TextChanged;
			}

			// Remove ModelObjectView                
			if (m_aModelObjectView!=null)
			{
				// Pairs with LoadSessionState in AddModelView, so the view's session state is
				// written back before the view is released.
				m_aModelObjectView.SaveSessionState ();
				m_aModelObjectView.Changed -= ModelObjectView_Changed;

				// only dispose if not denied, cause ModelObjectView might be a singleton
				if (!m_fDenyDisposeModelObjectView) {
					var aObjectViewAsDispose = m_aModelObjectView as IDisposable;
					aObjectViewAsDispose?.Dispose ();

				}
				m_aModelObjectView = null;
			}

			m_vCommands.Clear ();

			if (m_aFilterPanel != null)
			{
				m_aFilterPanel.FormTitleChanged -= FilterPanel_FormTitleChanged;
				m_aFilterPanel.FormDestroy ();
				m_aFilterPanel = null;
			}

			if (m_aInlineFormController!=null)
			{
				m_aInlineFormController.RemoveFromSuperview ();
				m_aInlineFormController.Dispose ();
				m_aInlineFormController = null;
			}

			// expander
			if(m_aSideExpander!=null)
			{
				m_aSideExpander.ClearButtons ();
				m_aSideExpander.Hidden = true;
				m_aSideExpander.ExpandedView?.RemoveFromSuperview ();
				m_aSideExpander.ExpandedView = null;
			}

			OnRemove ();
		}

		/// <summary>
		/// Remove runs before the base disposal whether or not disposing is true, because that flag
		/// is not checked here.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			Remove ();
			base.Dispose (disposing);
		}

		/// <summary>
		/// Last step of Remove, for subclass teardown.
		/// </summary>
		protected virtual void OnRemove()
		{
		}
		#endregion

		#region Members
		/// <summary>
		/// Set this when the model object view is shared and must outlive this pane.
		/// </summary>
		public bool DenyDisposeModelObjectView
		{
			set { m_fDenyDisposeModelObjectView = value;   }
			get { return m_fDenyDisposeModelObjectView; }
		}

		/// <summary>
		/// Session state is restored first and Changed is hooked afterwards, so later model changes
		/// reach OnRefresh through ModelObjectView_Changed.
		/// </summary>
		protected void AddModelView(BankingViews.IModelObjectView aModelView)
		{
			m_aModelObjectView = aModelView;
			if (m_aModelObjectView!=null)
			{
				m_aModelObjectView.LoadSessionState ();
				m_aModelObjectView.Changed += ModelObjectView_Changed;
			}
		}

		/// <summary>
		/// Looks up the view's icon, tinted with the secondary text colour, and its display name,
		/// then builds the header through the image overload.
		/// </summary>
		protected void AddHeaderView (ViewID nViewID, string sBadge=null)
		{
			NSImage aImage = FinModelImages.GetViewImage (FormIconsSourceCollection.Singleton, nViewID, AppTheme.Singleton.ShinyColorTextSecondary);
			AddHeaderView (aImage, FinModel.ViewName.GetViewDisplayName (nViewID), sBadge);
		}

		public ChartView Chart => m_aChartView;

		/// <summary>
		/// Null while no table has been added.
		/// </summary>
		public ModelTableView TableView => ScrollModelTableView?.ModelTableView;

		public NSView ChartContainer => m_aChartContainer;

		/// <summary>
		/// The container is as wide as SizeForChart allows and 140 points tall; it starts at the
		/// origin and Layout later moves it just above the toolbar. It stays hidden unless HasChart
		/// is true and a renderer is given. For a 1000-point-wide pane with the expander hidden:
		/// container 1000x140, divider along its top row at y 139, chart view at x 24 sized
		/// 952x132.
		/// </summary>
		public void AddChart(ChartRenderer aRenderer)
		{
			var aSize = SizeForChart ();
			m_aChartContainer = new NSView();
			m_aChartContainer.WantsLayer = true;
			m_aChartContainer.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackground.CGColor;
			m_aChartContainer.Frame = new CGRect (0, 0, aSize.Width, aSize.Height);
			m_aChartContainer.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			m_aChartContainer.Hidden = !HasChart || aRenderer == null;
			AddSubview (m_aChartContainer);

			var aDivider = new Divider (new CGRect (0, aSize.Height - 1, aSize.Width, 1));
			aDivider.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			m_aChartContainer.AddSubview (aDivider);

			m_aChartView = new ChartView (new CGRect(MARGIN, 0, aSize.Width - 2 * MARGIN, aSize.Height - 8));
			m_aChartView.Renderer = aRenderer;
			m_aChartView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			m_aChartView.VPADDING = 4;
			m_aChartView.AutoresizesSubviews = true;
			m_aChartContainer.AddSubview (m_aChartView);
		}

		/// <summary>
		/// Visibility follows the same rule as in AddChart: shown only with a renderer and HasChart
		/// true.
		/// </summary>
		public void SetChart(ChartRenderer aRenderer)
		{
			m_aChartContainer.Hidden = aRenderer == null || !HasChart;
			m_aChartView.Renderer = aRenderer;
		}

		/// <summary>
		/// Subclasses return true to reserve and show the chart strip; while it is false, Layout
		/// and RectForTable give the chart no space.
		/// </summary>
		public virtual bool HasChart => false;


		/// <summary>
		/// Header is Frame.Width minus two margins wide and 64 high, inset by MARGIN and pinned to
		/// the top edge, with an empty subtitle.
		/// </summary>
		protected void AddHeaderView(NSImage aImage, string sTitle, string sBadgeText)
		{
			m_aHeaderView = new MainViewHeader (aImage, sTitle,string.Empty, Frame.Width-MARGIN-MARGIN, HEIGHTHEADER);
			m_aHeaderView.SetFrameOrigin(new CGPoint(MARGIN, this.Frame.Height - m_aHeaderView.Frame.Height));
			m_aHeaderView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			m_aHeaderView.SetBadgeText (sBadgeText);
			AddSubview(m_aHeaderView);
		}

		/// <summary>
		/// The toolbar spans the full width with 12-point padding. A New button is added only when
		/// the model view returns a CommandInfo that is a Command, and its enabled state is
		/// refreshed against the model view before the button is built.
		/// </summary>
		protected void AddToolBar()
		{
			// ToolBar
			m_aButtonToolBar = new ShinyToolbar();
			m_aButtonToolBar.PADDING = MARGIN/2;
			m_aButtonToolBar.Width = Frame.Width;
			m_aButtonToolBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
			AddSubview(m_aButtonToolBar);

			// Add New Button
			if (m_aModelObjectView!=null)
			{
				CommandInfo aCommandNew = m_aModelObjectView.GetNewButton (BankingFormHost);
				if (aCommandNew!=null)
				{
					Command aCommand = aCommandNew as Command;
					if (aCommand!=null)
					{
						aCommand.RefreshEnabledState (m_aModelObjectView);
						AddLeftButton(aCommandNew);
					}
				}
			}

			OnAddToolBar(m_aButtonToolBar);
		}

		/// <summary>
		/// Needs both the table and the model object view to exist already.
		/// </summary>
		protected void AddPrintButton(ShinyToolbar aToolBar)
		{
			ToolbarButtonHelper.AddPrintButton (ScrollModelTableView.ModelTableView, ModelObjectView, aToolBar);
		}

		/// <summary>
		/// Goes through AddLeftButton, so the button lands on the toolbar created by AddToolBar.
		/// </summary>
		protected void AddSyncButton(ShinyToolbar aToolBar)
		{
			Command aCommandSync = ModelObjectView.GetSendReceiveCommand (BankingFormHost);
			AddLeftButton(aCommandSync);
		}

		protected void AddCheckAll (ShinyToolbar aToolBar)
		{
			CommandInfo aCommandCheck = ModelObjectView.GetCheckAllCommand (BankingFormHost);
			AddLeftButton (aCommandCheck);
		}

		/// <summary>
		/// When the model supports a filter panel, a toggle button is added; it starts on when the
		/// state is ExandedInBar and flips the expander on each click. Otherwise the model's own
		/// filter command becomes an ordinary right button.
		/// </summary>
		protected void AddRightFilterButton (ShinyToolbar aToolBar)
		{
			if (m_aModelObjectView.FilterPanelState != BankingViews.ModelObjectFilterPanelState.None)
			{
				m_aFilterToggleButton = aToolBar.AddRightToggleImageButton (Txt.Get ("ViewBase_FilterButtonToolTip"), FinModelImages.GetToolTemplate(FormIconsSourceCollection.Singleton,"ToolFilter"), ModelObjectView.FilterPanelState==BankingViews.ModelObjectFilterPanelState.ExandedInBar, this.FilterButton_Click);
				return;
			}

			AddRightButton(ModelObjectView.GetFilterCommand (FormHost));
		}

		protected void AddExpandAll (ShinyToolbar aToolBar)
		{
			CommandInfo aCommandExpand = ModelObjectView.GetExpandAllCommand (BankingFormHost);
			AddLeftButton (aCommandExpand);
		}

		/// <summary>
		/// On each click the table is asked for its context menu, and that menu is popped up at the
		/// button's frame location.
		/// </summary>
		protected void AddContextButton(ShinyToolbar aToolBar)
		{
			NSButton aActivateButton = aToolBar.AddRightImageToolBarButton (Txt.Get ("View_ContextMenu"), FinModelImages.GetToolTemplate(FormIconsSourceCollection.Singleton, "ToolContextMenu"), null);
			aActivateButton.Activated += (object sender, EventArgs e) => {
				NSButton aButton = (NSButton)sender;
				ScrollModelTableView.ModelTableView.MenuForEvent (null).PopUpMenu (null, aButton.Frame.Location, this);
			};
		}

		/// <summary>
		/// Restores the model's last quick-search text. Because SendsSearchStringImmediately is
		/// set, Activated fires while typing rather than only on Return. The width is fixed at 220
		/// after SizeToFit, which keeps the fitted height.
		/// </summary>
		protected void AddSearchBox(ShinyToolbar aToolBar)
		{
			m_aSearchTextBox = new NSSearchField (new CGRect(0f,0f,220f, ShinyToolbar.DEFAULITEMHEIGHT));
			m_aSearchTextBox.StringValue = m_aModelObjectView.QuickSearchText ?? string.Empty;
			m_aSearchTextBox.BezelStyle = NSTextFieldBezelStyle.Square;
			m_aSearchTextBox.AutoresizingMask = NSViewResizingMask.MaxXMargin;
			m_aSearchTextBox.RecentsAutosaveName = "Search";
			m_aSearchTextBox.WantsLayer = true;
			m_aSearchTextBox.Cell.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;

			m_aSearchTextBox.Layer.CornerRadius = 4f;
			m_aSearchTextBox.Layer.BorderColor = AppTheme.Singleton.ShinyColorDivider.CGColor;
			m_aSearchTextBox.Layer.BorderWidth = 1f;

			m_aSearchTextBox.Font = AppTheme.Singleton.GetFont (AppThemeFonts.Regular);

			m_aSearchTextBox.SendsSearchStringImmediately = true;
			m_aSearchTextBox.SizeToFit ();
			m_aSearchTextBox.SetFrameSize (new CGSize (220, m_aSearchTextBox.Frame.Height));

			m_aSearchTextBox.PreferredMaxLayoutWidth = 100;
			// When MacVersion.IsVersion(13, 0, 0) holds, the width may range from 140 to 300
			// points; otherwise it is pinned to 160.
			if (MacVersion.IsVersion (13, 0, 0))
			{
				m_aSearchTextBox.AddConstraints (new NSLayoutConstraint []
				{
					NSLayoutConstraint.Create (m_aSearchTextBox, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, 1, 140),
					NSLayoutConstraint.Create (m_aSearchTextBox, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, 1, 300),
				});
			}
			else
			{
				m_aSearchTextBox.AddConstraints (new NSLayoutConstraint []
				{
					NSLayoutConstraint.Create (m_aSearchTextBox, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 160),
				});
			}

			aToolBar.AddLeftToolBarItem (m_aSearchTextBox);

			// Detached again in Remove.
			m_aSearchTextBox.Activated += Search_TextChanged;
		}

		protected virtual void OnSearch (string sSearchTerm)
		{
			// Reads the search field directly and passes false as the second argument to
			// QuickSearch.
			ModelObjectView.QuickSearch (m_aSearchTextBox.StringValue, false);
		}

		/// <summary>
		/// Handed to MacCommandStrip as a delegate, so strip menus resolve against the current
		/// model view; after Remove this returns null.
		/// </summary>
		public virtual object GetMenuContext ()
		{
			return m_aModelObjectView;
		}

		/// <summary>
		/// The empty overlay is created with the table's frame and added after the table, so it
		/// draws on top; Layout later shortens it by the table header height. It is hidden as soon
		/// as there is at least one row.
		/// </summary>
		internal void AddModelTableView(BaseModelTableSource aTableSource)
		{
			CGRect aFrame = RectForTable ();
			m_aScrollModelTableView = new ScrollableModelTableView (aFrame, aTableSource, FinModel.ModelSession.Singleton.Model);
			m_aScrollModelTableView.ModelTableView.SelectionChanged += ModelTableView_SelectionDidChange;
			AddSubview (m_aScrollModelTableView);

			// Emtpy Info View
			m_aEmptyView = new ViewEmpty (new CGRect(aFrame.X, aFrame.Y, aFrame.Width,aFrame.Height));
			m_aEmptyView.EmptyText = aTableSource.TableView.EmptyText;
			m_aEmptyView.EmptyImage = (BankingImages.GetImage(BankingImages.Keys.LargeInfo)).TintImage (AppTheme.Singleton.ShinyColorBrandingAccent);
			m_aEmptyView.AutoresizingMask =  NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			int nCountRows = (int)m_aScrollModelTableView.ModelTableView.RowCount;
			m_aEmptyView.Hidden = nCountRows >= 1;

			AddSubview (m_aEmptyView);
		}

		/// <summary>
		/// Overrides should call this base version to keep the table cache and the empty overlay in
		/// step with the model.
		/// </summary>
		protected virtual void OnRefresh ()
		{
			if(m_aScrollModelTableView != null)
			{
				m_aScrollModelTableView.ModelTableView.ReloadCache ();

				// refresh empty view
				int nCountRows = (int)m_aScrollModelTableView.ModelTableView.RowCount;
				m_aEmptyView.Hidden = nCountRows >= 1;
			}
		}
		#endregion

		#region NSView
		/// <summary>
		/// Defaults to HEIGHTHEADER; subclasses may report another value.
		/// </summary>
		public virtual nfloat HeaderSize { get { return HEIGHTHEADER; } }

		/// <summary>
		/// Places everything from the top down. The status widths come first, then the header or
		/// the status band, the info bar, the expander, the chart and the table. fHeightOffset
		/// starts at the top edge and drops by each band placed.
		/// </summary>
		public override void Layout ()
		{
			base.Layout ();

			// calculate width of statusText
			nfloat fWidth = 0;
			// The primary status width is the measured text plus 32 points of slack, or zero when
			// empty: a 100-point text gives 132.
			if (!string.IsNullOrEmpty (m_aStatusText.Value))
				fWidth = TextView.WidthOfText (m_aStatusText.Value, m_aStatusText.Font) + 32;
			// The width is set before SizeToFit so the fitted height wraps at that width; MaxSize
			// then stops the text view growing wider, and the height is forced to STATUSHEIGHT.
			m_aStatusText.SetFrameSize(new CGSize (fWidth, 0));
			m_aStatusText.SizeToFit ();
			m_aStatusText.MaxSize = new CGSize(new CGSize(fWidth, m_aStatusText.Frame.Height));
			m_aStatusText.SetFrameSize (new CGSize (fWidth, STATUSHEIGHT));

			// calculate width of secondary status text
			nfloat fOffsetLeft=0;
			if (fWidth > 0)
				fOffsetLeft += fWidth + MARGIN;

			// The secondary text takes what is left of the row. For a 1000-point pane, a 132-point
			// primary status and a hidden expander: 1000 - 48 - (132 + 24) - 0 = 796. The width is
			// reapplied after SizeToFit so only the fitted height is kept.
			m_aSecondaryStatusText.SetFrameSize (new CGSize (Frame.Width - 2 * MARGIN - fOffsetLeft - StatusTextOffsetRight, m_aSecondaryStatusText.Frame.Height));
			m_aSecondaryStatusText.SizeToFit ();
			m_aSecondaryStatusText.SetFrameSize (new CGSize (Frame.Width - 2 * MARGIN - fOffsetLeft - StatusTextOffsetRight, m_aSecondaryStatusText.Frame.Height));
			m_aSecondaryStatusText.MaxSize = new CGSize (new CGSize (Frame.Width - 2 * MARGIN - fOffsetLeft - StatusTextOffsetRight, m_aSecondaryStatusText.Frame.Height));

			m_aSecondaryStatusText.SetFrameOrigin(new CGPoint(MARGIN, Frame.Height - HEIGHTHEADER + ( HEIGHTHEADER - m_aSecondaryStatusText.Frame.Height) / 2));

			// Position Toolbar
			nfloat fHeightOffset = Frame.Height;
			// Layout
			if(m_aHeaderView!=null)
			{
				m_aHeaderView.SetFrameOrigin(new CGPoint(MARGIN, fHeightOffset - m_aHeaderView.Frame.Height));

				// position status
				m_aStatusText.SetFrameOrigin(new CGPoint(Frame.Width - MARGIN - m_aStatusText.Frame.Width - StatusTextOffsetRight, m_aHeaderView.Frame.Y + (m_aHeaderView.Frame.Height - m_aStatusText.Frame.Height) / 2));

				// position secondary status
				m_aSecondaryStatusText.SetFrameOrigin(new CGPoint(MARGIN, m_aHeaderView.Frame.Y + (m_aHeaderView.Frame.Height - m_aSecondaryStatusText.Frame.Height) / 2));

				fHeightOffset -= m_aHeaderView.Frame.Height;
			}
			else
			{
				// No Header, so position toolbar up
				fHeightOffset -= STATUSPADDING;

				// position status
				m_aStatusText.SetFrameOrigin(new CGPoint(Frame.Width - MARGIN - m_aStatusText.Frame.Width - StatusTextOffsetRight, fHeightOffset - m_aStatusText.Frame.Height));

				// position secondary status
				m_aSecondaryStatusText.SetFrameOrigin(new CGPoint(MARGIN, fHeightOffset - m_aSecondaryStatusText.Frame.Height));
				fHeightOffset -= STATUSHEIGHT;

				fHeightOffset -= STATUSPADDING;
			}

			// layout info
			if(m_aInfoView!=null && !m_aInfoView.Hidden)
			{
				// The info bar takes its fitting height directly below the header or status band,
				// across the width between the margins.
				CGSize aInfoSize = m_aInfoView.FittingSize;
				fHeightOffset -= aInfoSize.Height;
				m_aInfoView.Frame = new CGRect (MARGIN, fHeightOffset, Frame.Width - MARGIN - MARGIN, aInfoSize.Height);
			}




			// Position Condensable Header
			if (m_aSideExpander != null)
			{
				// Re-pinned to the right edge because the pane width may have changed.
				m_aSideExpander.SetFrameOrigin (new CGPoint (Frame.Width - m_aSideExpander.Frame.Width - ViewMargin.TableLeftRightMargins, ShinyToolbar.DEFAULTHEIGHT));
			}

			// position remaining contnet below header

			// position chart
			if (HasChart && m_aChartContainer != null)
			{
				m_aChartContainer.SetFrameSize (SizeForChart ());
				// The chart sits directly on top of the toolbar, so AddToolBar must have run
				// whenever a chart is shown.
				m_aChartContainer.SetFrameOrigin (new CGPoint (0, ToolBar.Frame.Height));
				fHeightOffset -= m_aChartContainer.Frame.Height;
			}

			// position tableview
			if (ScrollModelTableView != null)
			{
				var aRect = RectForTable ();
				ScrollModelTableView.Frame = aRect;
				nfloat fHeaderHeight = ScrollModelTableView.ModelTableView.HeaderView.Frame.Height;
				// The overlay is the table rectangle minus the column header height; it keeps the
				// same origin, so the column header at the top stays uncovered.
				m_aEmptyView.Frame = new CGRect (aRect.X, aRect.Y, aRect.Width, aRect.Height- fHeaderHeight);
			}
		}

		/// <summary>
		/// Height is fixed at 140; a visible expander takes its width off the chart, so a
		/// 1000-point pane with a 300-point expander gives 700.
		/// </summary>
		public virtual CGSize SizeForChart ()
		{
			if (m_aSideExpander != null && !m_aSideExpander.Hidden)
				return new CGSize (Frame.Width - m_aSideExpander.Frame.Width, 140);

			return new CGSize (Frame.Width, 140);
		}


		/// <summary>
		/// Height reserved above the content: the header's height when one exists, else the
		/// 56-point status band.
		/// </summary>
		public nfloat TopSectionHeight
		{

			get
			{
				nfloat fHeaderSize = 0;
				if (m_aHeaderView!=null)
				{
					fHeaderSize += m_aHeaderView.Frame.Height; // header
				}
				else
				{
					fHeaderSize += STATUSPADDING;
					fHeaderSize += STATUSHEIGHT;
					fHeaderSize += STATUSPADDING;
				}
				return fHeaderSize;
			}

		}

		protected MainViewHeader HeaderView { get { return m_aHeaderView; } }
		protected ShinyToolbar ToolBar { get { return m_aButtonToolBar; } }
		internal ScrollableModelTableView ScrollModelTableView { get { return m_aScrollModelTableView; } }
		#endregion

		#region Override
		/// <summary>
		/// Raised through ModelTableView_SelectionDidChange for every table selection change.
		/// </summary>
		protected virtual void OnSelectionChange ()
		{
		}

		protected NSText StatusText { get { return m_aStatusText; } }

		/// <summary>
		/// The whole text first takes the value colour, then the label range is recoloured
		/// secondary. Label "Balance" with value "1.00" gives "Balance 1.00", with characters 0–6
		/// in the secondary colour. With no label, the range is empty and nothing is recoloured.
		/// Layout then resizes the status to the new text.
		/// </summary>
		protected void SetPrimaryStatusText(string sLable, string sValue, NSColor aValueColor)
		{
			StatusText.TextColor = aValueColor;
			if (!string.IsNullOrWhiteSpace (sLable))
			{
				StatusText.Value = sLable + " " + sValue;
				StatusText.SetTextColor (AppTheme.Singleton.ShinyColorTextSecondary, new NSRange (0, sLable.Length));
			}
			else
			{
				StatusText.Value = sValue ?? string.Empty;
				StatusText.SetTextColor (AppTheme.Singleton.ShinyColorTextSecondary, new NSRange(0,0));
			}
			Layout ();
		}

		protected void SetSecondaryStatusText(string sLable, NSColor aLabelColor, string sValue=null, NSColor aValueColor=null)
		{
			// The value colour falls back to the theme's secondary text colour; the label range
			// takes aLabelColor, just as in SetPrimaryStatusText.
			SecondaryStatusText.TextColor = aValueColor ?? AppTheme.Singleton.ShinyColorTextSecondary;
			if (!string.IsNullOrWhiteSpace (sLable))
			{
				SecondaryStatusText.Value = sLable + " " + sValue;
				SecondaryStatusText.SetTextColor (aLabelColor, new NSRange (0, sLable.Length));
			}
			else
			{
				SecondaryStatusText.Value = sValue ?? string.Empty;
				SecondaryStatusText.SetTextColor (aLabelColor, new NSRange (0, 0));
			}

			Layout ();
		}

		/// <summary>
		/// Zero while the expander is hidden. Otherwise it is the expander width minus the table
		/// margin plus 8 points of spacing, which keeps the right-aligned status clear of the
		/// expander: a 300-point expander with a 20-point margin gives 288.
		/// </summary>
		protected virtual nfloat StatusTextOffsetRight
		{
			get
			{
				if (m_aSideExpander == null || m_aSideExpander.Hidden)
					return 0;
					
				return (m_aSideExpander.Frame.Width - ViewMargin.TableLeftRightMargins) + 8f /* spacing */;
			}
		}

		protected NSText SecondaryStatusText { get { return m_aSecondaryStatusText; } }

		#endregion

		#region Properties
		public BankingViews.IModelObjectView ModelObjectView { get { return m_aModelObjectView; } }
		/// <summary>
		/// These host properties all resolve BankingMainWindowController.Shared again on each
		/// access.
		/// </summary>
		public IFormHost FormHost	 { get { return BankingMainWindowController.Shared; } }
		public IMainWindow MainWindow	 { get { return BankingMainWindowController.Shared; } }
		public IBankingFormHost BankingFormHost	 { get { return BankingMainWindowController.Shared; } }
		public Payments Payments { get { return BankingMainWindowController.Shared.Payments; } }
		public CommandCollection CommandCollection { get { return BankingMainWindowController.Shared.CommandCollection; }
		}

		/// <summary>
		/// Null until AddSearchBox creates the field.
		/// </summary>
		public NSSearchField SearchTextBox
		{
			get { return m_aSearchTextBox;  }
			set { m_aSearchTextBox = value;  }
		}

		public ViewBaseInfoView InfoView { get { return m_aInfoView; } }

		#endregion

		#region Subclass
		/// <summary>
		/// x starts at the table margin and y sits above the toolbar and chart. Height is the pane
		/// height minus toolbar, top section, chart and visible info bar: an 800-point pane with a
		/// 64-point header, a shown chart and no info bar gives 800 - toolbar - 64 - 140.
		/// </summary>
		protected virtual CGRect RectForTable ()
		{
			// chart height
			nfloat fChartHeight = ChartContainer != null && HasChart ? ChartContainer.Frame.Height : 0;

			// info View height
			nfloat fInfoHeight = (m_aInfoView != null && !m_aInfoView.Hidden) ? m_aInfoView.Frame.Height : 0;

			if (m_aSideExpander!=null && !m_aSideExpander.Hidden)
			{
				// While the expander is visible, the info bar height is subtracted, as in the
				// other branch.
				return new CGRect (ViewMargin.TableLeftRightMargins, 1f * ShinyToolbar.DEFAULTHEIGHT + fChartHeight, Frame.Width - 2 * ViewMargin.TableLeftRightMargins- m_aSideExpander.Frame.Width , Frame.Height - ShinyToolbar.DEFAULTHEIGHT - TopSectionHeight - fChartHeight - fInfoHeight);
			}

			return new CGRect (ViewMargin.TableLeftRightMargins, ShinyToolbar.DEFAULTHEIGHT + fChartHeight, Frame.Width - 2 * ViewMargin.TableLeftRightMargins, Frame.Height - ShinyToolbar.DEFAULTHEIGHT - TopSectionHeight - fChartHeight- fInfoHeight);
		}

		/// <summary>
		/// The first item is the strip name as a title in the accent colour, clipped rather than
		/// wrapped. Separator entries become separator items. Every other entry gets its name, a
		/// tooltip, an 18x18 icon when named, and a shortcut when its key code is non-empty. Only
		/// CommandMain entries get an action and an enabled state, both read when the menu is
		/// built.
		/// </summary>
		protected Menu CreateMenu(CommandStrip aCommandStrip)
		{
			Menu aNewMenu = new Menu (aCommandStrip.Name);

			// create title
			NSMenuItem aMenuTitle = new NSMenuItem (aCommandStrip.Name);
			aNewMenu.AddItem (aMenuTitle);
			NSMutableParagraphStyle aParagraphStyle = new NSMutableParagraphStyle();
			aParagraphStyle.SetParagraphStyle(NSParagraphStyle.Default);
			aParagraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
			NSObject[] vValues = new NSObject[] { AppTheme.Singleton.ShinyColorBrandingAccent , aParagraphStyle };
			NSObject[] vKeys = new NSObject[] { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle };
			NSDictionary aAttributes = NSDictionary.FromObjectsAndKeys(vValues, vKeys);
			NSAttributedString aTitle = new NSAttributedString(aCommandStrip.Name ?? string.Empty, aAttributes);
			aMenuTitle.AttributedTitle = aTitle;

			foreach (CommandInfo aCommandInfo in aCommandStrip)
			{
				if (aCommandInfo.Type == CommandInfo.CommandType.Separator)
				{
					aNewMenu.AddItem (NSMenuItem.SeparatorItem);
				}
				else
				{
					NSMenuItem aMenuItem = new NSMenuItem ();
					aMenuItem.Title = aCommandInfo.Name;
					aMenuItem.ToolTip = aCommandInfo.Description ?? string.Empty;

					if (!string.IsNullOrEmpty (aCommandInfo.IconName))
					{
						aMenuItem.Image = FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton, aCommandInfo.IconName, AppTheme.Singleton.ShinyColorTextPrimary);
						aMenuItem.Image = aMenuItem.Image.Resize (new CGSize (18, 18));
					}

					string sKey = aCommandInfo.ShortcutKeys.GetKeyCode ();
					if (!string.IsNullOrEmpty (sKey))
					{
						aMenuItem.KeyEquivalent = sKey;
						aMenuItem.KeyEquivalentModifierMask = aCommandInfo.ShortcutKeys.GetOptionCode ();
					}

					var aMainCommand = aCommandInfo as CommandMain;
					if (aMainCommand != null)
					{
                	    aMenuItem.Enabled = aMainCommand.IsEnabled;

                	    aMenuItem.Activated += (object e, EventArgs o) =>
                	    {
                	        aMainCommand.Execute ();
                	    };
					}

					aNewMenu.AddItem (aMenuItem);
				}
			}

			return aNewMenu;
		}

		/// <summary>
		/// A CommandStrip becomes a pop-up button whose MacCommandStrip menu is refreshed each time
		/// it revalidates, with an 18-pixel template icon when the strip names one. A plain Command
		/// goes to AddLeftCommandButton, and anything else returns null with nothing added.
		/// </summary>
		public NSButton AddLeftButton (CommandInfo aCommandInfo)
		{
			NSButton aButton = null;
			CommandStrip aCommandStrip = aCommandInfo as CommandStrip;
			if (aCommandStrip != null)
			{
				MacCommandStrip aMacCommandStrip = new MacCommandStrip (aCommandStrip, true, GetMenuContext);
				var aMenu = aMacCommandStrip.Menu;

				aMenu.Revalidate += delegate {
					aMacCommandStrip.RefreshAll (true);
				};



				NSImage aIconImage = null;
				if (aCommandStrip.IconName != null)
					aIconImage = FormIconsSourceCollection.Singleton.GetTemplate18px (aCommandStrip.IconName);

				aButton = m_aButtonToolBar.AddLeftToolBarPopUpButton (aMenu, aCommandInfo.Name, aIconImage);
				aButton.ToolTip = aCommandInfo.Description;
			}
			else
			{
				Galvira.Forms.Command aCommand = aCommandInfo as Galvira.Forms.Command;
				if (aCommand != null)
				{
					aButton = AddLeftCommandButton (aCommand);
				}
			}

			return aButton;
		}

		/// <summary>
		/// Same routing as AddLeftButton, but strip buttons go on the right without icon or
		/// tooltip, and plain Commands go to AddRightCommandButton.
		/// </summary>
		public NSButton AddRightButton (CommandInfo aCommandInfo)
		{
			NSButton aButton = null;
			CommandStrip aCommandStrip = aCommandInfo as CommandStrip;
			if (aCommandStrip != null)
			{
				MacCommandStrip aMacCommandStrip = new MacCommandStrip (aCommandStrip, true, GetMenuContext);
				var aMenu = aMacCommandStrip.Menu;

				aMenu.Revalidate += delegate {
					aMacCommandStrip.RefreshAll (true);
				};

				aButton = m_aButtonToolBar.AddRightToolBarPopUpButton (aMenu, aCommandInfo.Name);
			}
			else
			{
				Galvira.Forms.Command aCommand = aCommandInfo as Galvira.Forms.Command;
				if (aCommand != null)
				{
					aButton = AddRightCommandButton (aCommand);
				}
			}

			return aButton;
		}

		/// <summary>
		/// Repeats the strip handling so it can be called directly with either kind; plain Commands
		/// are built by CreateRightCommandButton.
		/// </summary>
		public NSButton AddRightCommandButton (CommandInfo aCommandInfo)
		{
			NSButton aButton = null;
			CommandStrip aCommandStrip = aCommandInfo as CommandStrip;
			if (aCommandStrip != null)
			{
				MacCommandStrip aMacCommandStrip = new MacCommandStrip (aCommandStrip, true, GetMenuContext);
				var aMenu = aMacCommandStrip.Menu;

				aMenu.Revalidate += delegate {
					aMacCommandStrip.RefreshAll (true);
				};

				aButton = m_aButtonToolBar.AddRightToolBarPopUpButton (aMenu, aCommandInfo.Name);
			}
			else
			{
				Galvira.Forms.Command aCommand = aCommandInfo as Galvira.Forms.Command;
				if (aCommand != null)
				{
					aButton = CreateRightCommandButton (aCommand);
				}
			}

			return aButton;
		}

		/// <summary>
		/// A command whose CheckedState is Disabled gets a momentary button; any other state gets a
		/// toggle. Either can show an icon or text. After each click the button state is resynced
		/// from CheckedState unless it is Disabled. The click lambdas capture the aButton variable
		/// rather than its value, so they see the button once the toolbar call has returned it.
		/// </summary>
		public NSButton CreateRightCommandButton (Command aCommand)
		{
			string sName = aCommand.Name;
			string sDescription = aCommand.Description ?? sName ?? string.Empty;
			NSImage aIcon = null;
			NSButton aButton = null;
			// Decided once from the state at creation; later CheckedChanged events update the
			// button state but never switch its kind.
			var fIsMomentaryButton = aCommand.CheckedState == CommandCheckedState.Disabled;
			if (!string.IsNullOrEmpty(aCommand.IconName))
			{
				aIcon = FormIconsSourceCollection.Singleton.GetTemplate(aCommand.IconName);
				aIcon.Template = true;
			}

			m_vCommands.Add (aCommand);

			if (aIcon != null)
			{
				if (fIsMomentaryButton)
					aButton = m_aButtonToolBar.AddRightImageToolBarButton (sDescription, aIcon, (object sender, EventArgs args) =>
					{
						aCommand.Execute (m_aModelObjectView);

						if (aCommand.CheckedState != CommandCheckedState.Disabled)
						{
							NSCellStateValue nSate = _ConvertState (aCommand.CheckedState);
							aButton.State = nSate;
						}
					});

				else
					aButton = m_aButtonToolBar.AddRightToggleImageButton (sDescription, aIcon,false, (object sender, EventArgs args) =>
					{
						aCommand.Execute (m_aModelObjectView);

						if (aCommand.CheckedState != CommandCheckedState.Disabled)
						{
							NSCellStateValue nSate = _ConvertState (aCommand.CheckedState);
							aButton.State = nSate;
						}
					});
			}
			else
			{
				if (fIsMomentaryButton)
				{
					aButton = m_aButtonToolBar.AddRightTextToolBarButton (sName, (object sender, EventArgs args) =>
					{
						aCommand.Execute (m_aModelObjectView);

						if (aCommand.CheckedState != CommandCheckedState.Disabled)
						{
							NSCellStateValue nSate = _ConvertState (aCommand.CheckedState);
							aButton.State = nSate;
						}
					});
					aButton.ToolTip = sDescription;
				}
				else
					aButton = m_aButtonToolBar.AddRightToggleTextButton (sDescription, false, (object sender, EventArgs args) =>
					{
						aCommand.Execute (m_aModelObjectView);
						if (aCommand.CheckedState != CommandCheckedState.Disabled)
						{
							NSCellStateValue nSate = _ConvertState (aCommand.CheckedState);
							aButton.State = nSate;
						}
					});
			}

			// Initial enabled and checked state come from the command; the four handlers below
			// keep enablement, check state, icon and tooltip in step with later command changes.
			aButton.Enabled = aCommand.IsEnabled;

			aButton.State = _ConvertState (aCommand.CheckedState);
			aCommand.EnabledChanged += (object e, EventArgs o) =>
			{
				aButton.Enabled = aCommand.IsEnabled;
			};

			aCommand.CheckedChanged += (object e, EventArgs o) =>
			{
				NSCellStateValue nState = _ConvertState (aCommand.CheckedState);
				aButton.State = nState;
			};

			aCommand.IconChanged += (object e, EventArgs o) =>
			{
				aButton.Image = FormIconsSourceCollection.Singleton.GetTemplate(aCommand.IconName);
			};
			aCommand.NameChanged += (object e, EventArgs o) =>
			{
				aButton.ToolTip = aCommand.Name;
			};

			return aButton;
		}

		/// <summary>
		/// Checked maps to On and Indeterminate to Mixed; every other value, Disabled included,
		/// maps to Off.
		/// </summary>
		private NSCellStateValue _ConvertState(CommandCheckedState nState)
		{
			switch(nState)
			{
				case CommandCheckedState.Checked:
					return NSCellStateValue.On;

				case CommandCheckedState.Indeterminate:
					return NSCellStateValue.Mixed;

				default:
					return NSCellStateValue.Off;
			}

		}

		/// <summary>
		/// Builds an image button when the command's icon resolves, else a text button with the
		/// description as tooltip. Clicks run the command against the model object view. Unlike the
		/// right-side buttons, no checked state is mirrored.
		/// </summary>
		public NSButton AddLeftCommandButton (Galvira.Forms.Command aCommand)
		{
			if (aCommand.Type == CommandInfo.CommandType.Strip)
				return AddLeftCommandButton (aCommand as CommandStrip);

			string sName = aCommand.Name;
			string sDescription = aCommand.Description ?? sName ?? string.Empty;
			NSImage aIcon = null;
			if (!string.IsNullOrEmpty(aCommand.IconName))
			{
				aIcon = FormIconsSourceCollection.Singleton.GetTemplate(aCommand.IconName);
			}
			NSButton aButton = null;
			m_vCommands.Add (aCommand);

			if (aIcon != null)
			{
				aButton = m_aButtonToolBar.AddLeftImageToolBarButton(sDescription, aIcon, (object sender, EventArgs args) => 
					{
						aCommand.Execute (m_aModelObjectView);
					});
			}
			else
			{
				aButton = m_aButtonToolBar.AddLeftTextToolBarButton(sName, (object sender, EventArgs args) => 
					{
						aCommand.Execute (m_aModelObjectView);
					});
				aButton.ToolTip = sDescription;
			}

			aButton.Enabled = aCommand.IsEnabled;

			aCommand.EnabledChanged += (object e, EventArgs o) =>
			{
				aButton.Enabled = aCommand.IsEnabled;
			};

			// Goes through ShinyToolbar.SetImage rather than setting Image directly as the
			// right-side buttons do.
			aCommand.IconChanged += (object e, EventArgs o) =>
			{
				ShinyToolbar.SetImage (FormIconsSourceCollection.Singleton.GetTemplate(aCommand.IconName), aButton);
			};
			aCommand.NameChanged += (object e, EventArgs o) =>
			{
				aButton.ToolTip = aCommand.Name;
			};
			return aButton;
		}
		#endregion

		#region Event Handlers
		private void ModelTableView_SelectionDidChange(object sender, EventArgs e)
		{
			OnSelectionChange ();
		}

		/// <summary>
		/// Chart visibility is recomputed from HasChart alone before OnRefresh reloads the table.
		/// </summary>
		private void ModelObjectView_Changed(object sender, EventArgs e)
		{
			// refresh chart
			if(m_aChartContainer!=null)
				m_aChartContainer.Hidden = !HasChart;

			OnRefresh ();
		}

		private void Search_TextChanged(object sender, EventArgs e)
		{
			// Reads the field directly, so the text passed on is whatever the search box holds
			// when Activated fires.
			var aString = m_aSearchTextBox.StringValue;
			OnSearch (aString);
		}

		#endregion

		#region Filter


		/// <summary>
		/// Runs at the end of each OpenFilterPanel call, both the first open and a rebind.
		/// </summary>
		public virtual void OnFilterPanelOpened()
		{

		}

		public virtual void OnFilterPanelClosed()
		{

		}

		// parameters used when opening up filter inline if no specific panel is set yet
		public void OpenFilterPanel(bool? fCollapsed=null)
		{
			// The model supplies the context object on every call, while the panel is created only
			// when none is held yet and is reused after that.
			var aContextObject = m_aModelObjectView.FilterPanelObject;
			if (m_aFilterPanel == null)
			{
				m_aFilterPanel = m_aModelObjectView.CreateFilterPanel ();
			}

			OpenFilterPanel (m_aFilterPanel, aContextObject, fCollapsed);
		}


		/// <summary>
		/// A non-null fCollapsed is stored in the model first. On the first open the inline form is
		/// built at the expander's expanded size, its toolbar buttons come from the expander, and
		/// the expander is shown with the model's collapsed state and the panel title, with the
		/// toggle button on. If a form is already shown, only its bound object changes.
		/// </summary>
		public void OpenFilterPanel(FormPanel aFilterPanel, object aFilterPanelContextObject, bool? fCollapsed=null)
		{
			m_aFilterPanel = aFilterPanel;

			if (fCollapsed != null)
				m_aModelObjectView.FilterCollapsed = (bool)fCollapsed;

			if (m_aInlineFormController == null)
			{
				// show in expand view
				// if added as an inline controller to the content are all the filter controls, otherwise inline in the controller

				m_aFilterPanel.FormTitleChanged += FilterPanel_FormTitleChanged;

				m_aInlineFormController = FormController.ShowView (FormMode.Inline, (FormPanelImpl)m_aFilterPanel, new CGRect(CGPoint.Empty, new CGSize(SideExpander.ExpandedWidth, m_aSideExpander.ExpandedViewHeight)), aFilterPanelContextObject, false);

				Func<ShinyButton> aButtonFactory = m_aSideExpander.AddButton;
				m_aInlineFormController.ToolBarFactory = new FormToolbarDockComponentFactory (aButtonFactory);

				m_aSideExpander.ExpandedView = m_aInlineFormController;
				m_aSideExpander.Hidden = false;
				m_aSideExpander.Expanded = !m_aModelObjectView.FilterCollapsed;
				if (m_aFilterToggleButton!=null)
					m_aFilterToggleButton.State = NSCellStateValue.On;
				_SetExpanderTitle ();

				// Layout has to run again because a visible expander narrows the table and chart
				// and shifts the status text.
				NeedsLayout = true;
			}
			else
			{
				m_aInlineFormController.SetObject (aFilterPanelContextObject);
			}

			OnFilterPanelOpened ();
		}

		/// <summary>
		/// The model filter is cleared first, then the panel and inline form are destroyed and the
		/// expander is hidden and emptied of buttons, so the next open rebuilds them. Because
		/// _RefreshFilterPanel calls this whenever the state is not ExandedInBar, a superview move
		/// in that case clears the model filter.
		/// </summary>
		public void CloseFilterPanel()
		{
			if (ModelObjectView != null)
				ModelObjectView.ClearFilter ();

			if (m_aFilterPanel != null)
			{
				m_aFilterPanel.FormTitleChanged -= FilterPanel_FormTitleChanged;
				m_aFilterPanel.FormDestroy ();
				m_aFilterPanel = null;
			}

			if (m_aInlineFormController != null)
			{
				m_aInlineFormController.RemoveFromSuperview ();
				m_aInlineFormController.Dispose ();
				m_aInlineFormController = null;
			}

			// expander
			if (m_aSideExpander != null)
			{
				m_aSideExpander.ClearButtons ();
				m_aSideExpander.Hidden = true;
				m_aSideExpander.ExpandedView?.RemoveFromSuperview ();
				m_aSideExpander.ExpandedView = null;
				NeedsLayout = true;
			}

			if (m_aFilterToggleButton != null)
				m_aFilterToggleButton.State = NSCellStateValue.Off;

			OnFilterPanelClosed ();
		}

		/// <summary>
		/// Does nothing while no panel is held.
		/// </summary>
		private void _SetExpanderTitle()
		{
			if(m_aFilterPanel!=null)
				m_aSideExpander.Text = m_aFilterPanel.FormTitle;
		}


		/// <summary>
		/// Expander visibility stands for whether the filter is open, so the toggle button opens it
		/// when hidden and closes it otherwise.
		/// </summary>
		private void _ToggleFilterPanel()
		{
			if (m_aSideExpander.Hidden) {
				OpenFilterPanel ();
			} else {
				CloseFilterPanel ();
			}
		}

		private void _RefreshFilterPanel()
		{
			if (ModelObjectView != null && ModelObjectView.FilterPanelState == BankingViews.ModelObjectFilterPanelState.ExandedInBar)
			{
				OpenFilterPanel ();
				return;
			}

			CloseFilterPanel ();
		}

		/// <summary>
		/// Handles the expander's close button; clearing the filter and closing the panel both
		/// request a new layout.
		/// </summary>
		private void _ClearFilter()
		{
			ModelObjectView.ClearFilter ();
			CloseFilterPanel ();

			NeedsLayout = true;
		}










		#endregion

		#region Event handler Filter

		/// <summary>
		/// The expanded state is written back to the model as FilterCollapsed, which the next
		/// OpenFilterPanel reads to restore it. Layout is requested so the table, chart and status
		/// text are re-measured against the expander.
		/// </summary>
		private void SideExpander_ExpandChange(object sender, EventArgs e)
		{
			NeedsLayout = true;
			if (ModelObjectView != null)
			{
				ModelObjectView.FilterCollapsed = !m_aSideExpander.Expanded;
			}
		}


		private void SideExpanded_ClosedClicked(object sender, EventArgs e)
		{
			_ClearFilter ();
		}

		/// <summary>
		/// Keeps the expander title equal to the panel's current form title.
		/// </summary>
		private void FilterPanel_FormTitleChanged(object sender, EventArgs e)
		{
			_SetExpanderTitle ();
		}

		/// <summary>
		/// Wired by AddRightFilterButton to the filter toggle button.
		/// </summary>
		private void FilterButton_Click(object sender, EventArgs e)
		{
			_ToggleFilterPanel ();
		}



		#endregion

	}
}
