/*
 * An abstract WPF base for banking views. It links a model object view to a left and a right
 * toolbar, a content grid with an empty-state placeholder, an optional chart, one side panel (used
 * for the filter dock), a status panel and the tab item's badge. The model view is built in the
 * constructor from the view ID, the session's selected account choice and the model, which also
 * adds the standard toolbar items. Initialize stores the tab item and runs the subclass's
 * OnInitializeComponent. After that, ActivateView, DeactivateView and RefreshView move the
 * ViewState between Ready and Paused and call the matching abstract hooks. Model Changed events
 * are filtered by that state to choose between a full refresh and a badge-only update. Printing
 * gets a report from the OnCreateReport hook and passes it, with the model's table page format, to
 * print, preview or PDF output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;

using Galvira.Charting;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Windows;

namespace Galvira.Banking
{
    //
    // WiewBase -- Base class for both CC-WiewList and CC-WiewItem
    //
    public abstract partial class WiewBase : UserControl, IViewBase, IPrintMenuCallback, IDisposable
    {
        // Constants
        private const int                   CHART_HEIGHT = 128;

        // Static data
        private static bool                 g_fBottomStatusPanel = ModelOEM.OEMName == "SIMBA";

        // Data
        private MainForm                    m_aMainForm;                                        // Link to our main form
        /// <summary>
        /// Null when the factory yields no model view for this view ID, and again after Dispose. In
        /// that case the constructor skips the standard toolbar items and Initialize skips the
        /// filter button.
        /// </summary>
        private IModelObjectView            m_aModelObjectView = null;
        /// <summary>
        /// Set by AddFilterButton. OpenFilterPanel checks it and CloseFilterPanel unchecks it, so
        /// its state follows whether a filter dock exists.
        /// </summary>
        private ToggleButton                m_aFilterButton = null;
        /// <summary>
        /// The subclass's main content, added through SetContent. _UpdateContentVisibility hides it
        /// while the model view holds no items.
        /// </summary>
        private FrameworkElement            m_aContentElement = null;
        /// <summary>
        /// Only one side panel is hosted at a time. AddSidePanel refuses a second one until
        /// RemoveSidePanel clears this field.
        /// </summary>
        private FrameworkElement            m_aSidePanelElement = null;
        private WiewToolBar                 m_aLeftViewToolBar;
        private WiewToolBar                 m_aRightViewToolBar;
        /// <summary>
        /// Non-null exactly while the filter panel is open. IsFilterPanelOpen reads this field, and
        /// OpenFilterPanel(bool?) only builds a new FormPanel while it is null.
        /// </summary>
        private FormDockImpl                m_aFilterDock = null;
        private ViewID                      m_nViewID;                                          // Our type of view
        /// <summary>
        /// Moves from Undefined to Initialized (Initialize), then Ready (ActivateView), then Paused
        /// (DeactivateView), and finally Disposed. ModelObjectView_Changed ignores events in any
        /// state other than Initialized, Ready or Paused.
        /// </summary>
        private ViewState                   m_nState = ViewState.Undefined;
        private WiewTabItem                 m_aTabItem;
        private ShinySearchBox              m_aSearchBox;
        /// <summary>
        /// True only while ActivateView copies the stored quick-search text into the box. This
        /// stops SearchBox_TextChanged from feeding that same text back into QuickSearch.
        /// </summary>
        private bool                        m_fSettingSearchText;

        private Popup                       m_aPopup;
        private ToggleButton                m_aChartToggleButton;
        /// <summary>
        /// The settings key and fallback value for the chart toggle. They are kept so RefreshView
        /// can re-read the persisted state later.
        /// </summary>
        private string                      m_sChartToggleSettingName;
        private bool                        m_fChartToggleSettingDefault;

        /// <summary>
        /// Created lazily the first time the model view is empty, added once to the content grid,
        /// and from then on only shown or collapsed.
        /// </summary>
        private WiewEmpty                   m_aWiewEmpty = null;

#region Abstract methods
        /// <summary>
        /// Subclass hooks. They are called from Initialize, SelectDefaultControl, ActivateView,
        /// DeactivateView and RefreshView respectively.
        /// </summary>
        protected abstract void OnInitializeComponent();
        protected abstract void OnSelectDefaultControl();
        protected abstract void OnActivateView();
        protected abstract void OnDeactivateView();
        protected abstract void OnRefreshView();
#endregion

#region Constructor/destructor
        public WiewBase( MainForm aMainForm, ViewID nViewID )
        {
            m_aMainForm = aMainForm;
            m_nViewID = nViewID;

            // Binds the model view to whatever account choice the session has selected when this
            // control is constructed.
            m_aModelObjectView = ModelViewFactory.CreateModelView<IModelObjectView>( nViewID, ModelSession.Singleton.SelectedAcctChoice, ModelSession.Singleton.Model );
            if ( m_aModelObjectView != null )
            {
                // Dispose detaches these handlers again. Otherwise the model view's events would
                // keep a reference to this control.
                m_aModelObjectView.Changed += ModelObjectView_Changed;
                m_aModelObjectView.ScrollToNewest += ModelObjectView_ScrollToNewest;
            }

            // Must run before the toolbar wrappers below are created, because they wrap the
            // toolbar panels defined in the markup.
            InitializeComponent();

            // The wrappers are created even when the model view is null, so LeftToolBar and
            // RightToolBar are never null before Dispose.
            m_aLeftViewToolBar = new WiewToolBar( m_aModelObjectView, m_aToolBarLeft, HorizontalAlignment.Left );
            m_aRightViewToolBar = new WiewToolBar( m_aModelObjectView, m_aToolBarRight, HorizontalAlignment.Right );

            // When the static flag, fixed once per type, is set, the status panel is docked to the
            // bottom edge.
            if ( g_fBottomStatusPanel )
            {
                DockPanel.SetDock( m_aStatusPanel, Dock.Bottom );
            }

            //
            // Add standard toolbar things
            //
            if ( m_aModelObjectView != null )
            {
                AddStandardToolBarItems();
            }
        }

        // Called once when a CC-WiewList or CC-WiewItem is created.
        public void Initialize( WiewTabItem aTabItem )
        {
            // The tab item must be set before ActivateView or RefreshView runs, because
            // _RefreshBadge writes to its BadgeText.
            m_aTabItem = aTabItem;
            m_nState = ViewState.Initialized;

            OnInitializeComponent();

            // Modify toolbar according to view options
            if ( m_aModelObjectView != null && m_aModelObjectView.FilterPanelState != ModelObjectFilterPanelState.None )
            {
                // The filter toggle is added only for model views that declare a filter panel. It
                // is added after the subclass has built its own toolbar content.
                AddFilterButton( );
            }
        }

        /// <summary>
        /// Tears down in roughly reverse order of setup: unhook and dispose the model view, remove
        /// the content, close the filter dock, then remove any side panel. Finally it drops
        /// references and marks the view Disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if ( m_aModelObjectView != null )
            {
                m_aModelObjectView.Changed -= ModelObjectView_Changed;
                m_aModelObjectView.ScrollToNewest -= ModelObjectView_ScrollToNewest;

                // The model view is disposed only when it implements IDisposable. Otherwise the
                // reference is simply dropped.
                IDisposable aDisposable = m_aModelObjectView as IDisposable;
                if ( aDisposable != null )
                {
                    aDisposable.Dispose();
                }
                m_aModelObjectView = null;
            }
            if ( m_aContentElement != null )
            {
                m_aContentGrid.Children.Remove( m_aContentElement );
                m_aContentElement = null;
            }
            if ( m_aFilterDock != null )
            {
                m_aFilterDock.Close();
                m_aFilterDock = null;
            }
            // The filter dock was already closed above. This call takes its element, or any other
            // hosted side panel, out of the side container.
            RemoveSidePanel();

            m_aMainForm = null;
            m_aLeftViewToolBar = null;
            m_aRightViewToolBar = null;
            m_aTabItem = null;
            m_aChartToggleButton = null;
            m_aPopup = null;

            m_nState = ViewState.Disposed;
        }
#endregion

#region Properties
        public ViewID ViewID
        {
            get
            {
                return m_nViewID;
            }
        }

        public ViewState State
        {
            get
            {
                return m_nState;
            }
        }

        public WiewToolBar LeftToolBar
        {
            get
            {
                return m_aLeftViewToolBar;
            }
        }

        public WiewToolBar RightToolBar
        {
            get
            {
                return m_aRightViewToolBar;
            }
        }

        public WiewTabItem TabItem
        {
            get
            {
                return m_aTabItem;
            }
        }

        internal MainForm MainForm
        {
            get
            {
                return m_aMainForm;
            }
        }

        protected IModelObjectView ModelObjectView
        {
            get
            {
                return m_aModelObjectView;
            }
        }

        protected Model Model
        {
            get
            {
                // Null-propagating, so this returns null when the view has no model view or has
                // been disposed.
                return m_aModelObjectView?.Model;
            }
        }

        /// <summary>
        /// Returns the whole control rather than m_aContentElement, so callers also get the
        /// toolbars, chart and status panel.
        /// </summary>
        public FrameworkElement GetContentElement()
        {
            return this;
        }

        public FrameworkElement GetSidePanelElement()
        {
            return m_aSidePanelElement;
        }
#endregion

#region Methods
        public void ActivateView()
        {
            // Session state is loaded before OnActivateView runs, so the subclass hook already
            // sees the restored sorting and expansion.
            if ( m_aModelObjectView != null )
            {
                // Restore persisted state, like upsort, downsort and expand for the target view
                m_aModelObjectView.LoadSessionState();

                if ( m_aSearchBox != null )
                {
                    // The flag stays set only during the assignment, so the TextChanged it raises
                    // does not trigger a second QuickSearch.
                    m_fSettingSearchText = true;
                    m_aSearchBox.Text = m_aModelObjectView.QuickSearchText;
                    m_fSettingSearchText = false;
                }
            }

            // State becomes Ready before the hook runs, so any Changed event raised from inside
            // OnActivateView triggers a full RefreshView instead of a badge-only update.
            m_nState = ViewState.Ready;
            OnActivateView();
            // Runs after LoadSessionState, so the empty-state check uses the item count of the
            // restored view.
            _UpdateContentVisibility();
            _RefreshBadge();

            // The View may want us to start the Filter panel automatically.
            if ( m_aModelObjectView != null && m_aModelObjectView.FilterPanelState == ModelObjectFilterPanelState.Open )
            {
                // Called without a collapse argument, so the dock takes the model's stored
                // FilterCollapsed value.
                OpenFilterPanel();
            }
        }

        public void DeactivateView()
        {
            // The hook runs while the state is still Ready. Only afterwards does the view become
            // Paused and react to changes with badge updates alone.
            OnDeactivateView();
            m_nState = ViewState.Paused;
            if ( m_aModelObjectView != null )
            {
                // Save current state (sorting / filtering) in the session
                if ( m_aFilterDock != null )
                {
                    // Copies the dock's collapse state into the model before saving, so
                    // OpenFilterPanel can restore it on the next activation.
                    m_aModelObjectView.FilterCollapsed = m_aFilterDock.IsCollapsed;
                }
                m_aModelObjectView.SaveSessionState();
            }
        }

        public void RefreshView()
        {
            OnRefreshView();
            if ( m_aChartToggleButton != null )
            {
                // Re-reads the persisted toggle value, so chart visibility follows the stored
                // setting. The button was assigned from a bool, so .Value is not null.
                m_aChartToggleButton.IsChecked = ViewSettings.GetBoolValue( m_sChartToggleSettingName, m_fChartToggleSettingDefault );
                ShowChart( m_aChartToggleButton.IsChecked.Value );
            }
            _UpdateContentVisibility();
            _RefreshBadge();
        }

        public void SelectDefaultControl()
        {
            OnSelectDefaultControl();
        }

        /// <summary>
        /// _UpdateContentVisibility writes this element's Visibility, so a subclass sets its
        /// content here before the view is activated or refreshed.
        /// </summary>
        protected void SetContent( FrameworkElement aContentElement )
        {
            m_aContentElement = aContentElement;
            m_aContentGrid.Children.Add( aContentElement );
        }

        protected void AddSearchBox()
        {
            m_aSearchBox = new ShinySearchBox();
            m_aSearchBox.Width = 200;
            // Typing forwards the box text to the model's QuickSearch. ActivateView later restores
            // the box from QuickSearchText.
            m_aSearchBox.TextChanged += SearchBox_TextChanged;

            // Gives assistive technology a localized name for the search box, which has no visible
            // caption.
            AutomationProperties.SetName( m_aSearchBox, Txt.Get( "ViewBase_QuickSearch" ) );

            LeftToolBar.AddElement( m_aSearchBox, 8, VerticalAlignment.Stretch );
        }

        protected void AddFilterButton()
        {
            // When the view has a filter panel a plain toggle button is built; the else branch
            // only runs when called with None, which Initialize does not do.
            if ( m_aModelObjectView.FilterPanelState != ModelObjectFilterPanelState.None )
            {
                // Builds a 24 by 24 icon-only toggle. Its initial checked state reflects whether a
                // filter dock already exists.
                m_aFilterButton = new ToggleButton();
                m_aFilterButton.Style = (Style)FindResource( "ShinyToggleButtonStyle" );
                m_aFilterButton.MinWidth = 24;
                m_aFilterButton.Width = 24;
                m_aFilterButton.MinHeight = 24;
                m_aFilterButton.Padding = new Thickness();
                m_aFilterButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                m_aFilterButton.VerticalContentAlignment = VerticalAlignment.Center;
                m_aFilterButton.Content = CommandHelper.CreateIconImage( "ToolFilter", 18 );
                m_aFilterButton.ToolTip = Txt.Get( "ViewBase_FilterButtonToolTip" );
                m_aFilterButton.IsChecked = IsFilterPanelOpen;
                m_aFilterButton.Click += FilterButton_Click;

                RightToolBar.AddElement( m_aFilterButton, 8, VerticalAlignment.Stretch );
            }
            else
            {
                // View did not specify a filter panel, see if a "Filter" command is available.
                IFormHost aFormHost = new WiewFormDockHost( this );
                Command aFilterCommand = m_aModelObjectView.GetFilterCommand( aFormHost );

                if ( aFilterCommand != null )
                {
                    if ( aFilterCommand.Type == CommandInfo.CommandType.Command )
                    {
                        m_aFilterButton = RightToolBar.AddToggleButton( aFilterCommand, ViewToolBarButtonStyle.Default, 8 );
                    }
                    else if ( aFilterCommand.Type == CommandInfo.CommandType.Menu )
                    {
                        AddMenuButton( RightToolBar, (CommandStrip)(CommandInfo)aFilterCommand );
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the command type. Commands become tool buttons, menus become menu buttons,
        /// and other types are ignored.
        /// </summary>
        protected void AddCommandButton( WiewToolBar aToolBar, CommandInfo aCommand )
        {
            if ( aCommand.Type == CommandInfo.CommandType.Command )
            {
                aToolBar.AddToolButton( (Command)aCommand, ViewToolBarButtonStyle.Default, 8 );
            }
            else if ( aCommand.Type == CommandInfo.CommandType.Menu )
            {
                AddMenuButton( aToolBar, (CommandStrip)aCommand );
            }
        }

        protected void AddMenuButton( WiewToolBar aToolBar, CommandStrip aMenuStrip )
        {
            // A strip with no name gets an icon-only button, a named strip gets the default style.
            // For example, Name "" gives IconOnly and Name "Export" gives Default.
            ViewToolBarButtonStyle nToolBarButtonStyle = string.IsNullOrEmpty( aMenuStrip.Name ) ? ViewToolBarButtonStyle.IconOnly : ViewToolBarButtonStyle.Default;

            // The direct cast requires this instance to be a WiewGridBase. The delegate reads the
            // field when it is invoked, so the menu always sees the current model view.
            ShinyMenuButton aMenuButton = WiewToolBar.CreateToolMenuButton( (WiewGridBase)this, nToolBarButtonStyle, aMenuStrip, delegate() {
                return m_aModelObjectView;
            } );
            aToolBar.AddElement( aMenuButton, 8, VerticalAlignment.Stretch );
        }

        protected void SetChart( FrameworkElement aChartElement )
        {
            m_aChartBorder.Child = aChartElement;
        }

        protected void ShowChart( bool fShow = true )
        {
            m_aChartContainer.Visibility = fShow ? Visibility.Visible : Visibility.Collapsed;
        }

        protected bool IsChartShown
        {
            get
            {
                // True only when a chart has been installed with SetChart and its container is
                // visible. Toggling visibility without a chart still yields false.
                return m_aChartBorder.Child != null && m_aChartContainer.Visibility == Visibility.Visible;
            }
        }

        protected ChartElement AddChartElement()
        {
            ChartElement aChartElement = new ChartElement();
            aChartElement.HorizontalAlignment = HorizontalAlignment.Stretch;
            // A NaN width means automatic sizing, so with Stretch alignment the chart fills the
            // available width. The height stays fixed at CHART_HEIGHT, which is 128.
            aChartElement.Width = Double.NaN;
            aChartElement.Height = CHART_HEIGHT;
            aChartElement.Margin = new Thickness( 0, 0, 16, 0 ); 
            this.SetChart( aChartElement );
            return aChartElement;
        }

        protected void AddChartToggleButton( string sSettingName, bool fSettingDefault = true )
        {
            m_sChartToggleSettingName = sSettingName;
            m_fChartToggleSettingDefault = fSettingDefault;

            m_aChartToggleButton = new ToggleButton();
            m_aChartToggleButton.Style = (Style)FindResource( "ShinyToggleButtonStyle" );
            m_aChartToggleButton.MinWidth = 24;
            m_aChartToggleButton.Width = 24;
            m_aChartToggleButton.MinHeight = 24;
            m_aChartToggleButton.Padding = new Thickness();
            m_aChartToggleButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            m_aChartToggleButton.VerticalContentAlignment = VerticalAlignment.Center;
            m_aChartToggleButton.Content = CommandHelper.CreateIconImage( "ToolChart", 18 );
            m_aChartToggleButton.ToolTip = Txt.Get( "ViewBase_ChartToggleButtonToolTip" );
            // The initial state comes from the persisted setting, falling back to fSettingDefault
            // when nothing is stored.
            m_aChartToggleButton.IsChecked = ViewSettings.GetBoolValue( m_sChartToggleSettingName, m_fChartToggleSettingDefault );
            m_aChartToggleButton.Click += delegate( object d, RoutedEventArgs e ) {
                // GetValueOrDefault treats an indeterminate (null) state as hidden. The chosen
                // state is shown at once and stored under the same key and default.
                bool fIsChartShown = m_aChartToggleButton.IsChecked.GetValueOrDefault();
                ShowChart( fIsChartShown );
                ViewSettings.SetBoolValue( m_sChartToggleSettingName, m_fChartToggleSettingDefault, fIsChartShown );
            };

            RightToolBar.AddElement( m_aChartToggleButton, 8, VerticalAlignment.Stretch );

            // Applies the stored state right away. Later RefreshView calls re-read the setting and
            // apply it again.
            ShowChart( m_aChartToggleButton.IsChecked.Value );
        }

        protected void AddPopup( Popup aPopup )
        {
            m_aPopup = aPopup;
        }

        protected bool PopupIsOpen
        {
            get
            {
                // False when no popup was registered through AddPopup, as well as when the
                // registered popup is closed.
                return m_aPopup != null && m_aPopup.IsOpen;
            }
        }


        // ShowPopup is carefully worked-out code to open and position a popup. DO NOT DIDDLE WITH IT!
        //  - aPlacementTarget must be a child of the View.
        protected void ShowPopup( UIElement aPlacementTarget, bool fShow )
        {
            if ( m_aPopup == null )
            {
                return;
            }

            m_aPopup.PlacementTarget = aPlacementTarget;
            // With no target, the popup opens at the mouse position. Otherwise it opens below the
            // target.
            m_aPopup.Placement = ( aPlacementTarget != null ) ? PlacementMode.Bottom : PlacementMode.Mouse;

            // The open and close work is queued on the dispatcher at Input priority, with fShow
            // passed as the boxed callback argument, instead of running inline.
            this.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Input, (System.Windows.Threading.DispatcherOperationCallback)delegate( object fShowObject ) {

                // Make sure to close a visible Popup to prevent it from disappearing behind its parent
                m_aPopup.IsOpen = false;
                // When fShow is false the popup only ends up closed. When it is true the popup is
                // closed first and then reopened at its new placement.
                if ( (bool)fShowObject )
                {
                    m_aPopup.IsOpen = true;
                }
                return null;
            }, fShow );
        }

        /// <summary>
        /// Left toolbar order is New, Print, SendReceive, Check All, Expand All. Only the Print
        /// button is added unconditionally; the others depend on the model view returning a
        /// command.
        /// </summary>
        protected void AddStandardToolBarItems()
        {
            // "New" button
            CommandInfo aNewCommandInfo = m_aModelObjectView.GetNewButton( m_aMainForm );
            if ( aNewCommandInfo != null )
            {
                ButtonBase aNewButton = _CreateToolNew( aNewCommandInfo );
                m_aLeftViewToolBar.AddElement( aNewButton, 8, VerticalAlignment.Stretch );
            }

            // Print button
            PrintMenuButton aPrintButton = new PrintMenuButton( this );
            aPrintButton.MinHeight = 24;
            aPrintButton.Placement = PlacementMode.Top;
            m_aLeftViewToolBar.AddElement( aPrintButton, 8, VerticalAlignment.Stretch );

            // "SendReceive" button
            Command aSendReceiveCommand = m_aModelObjectView.GetSendReceiveCommand( m_aMainForm );
            if ( aSendReceiveCommand != null )
            {
                m_aLeftViewToolBar.AddToolButton( aSendReceiveCommand, ViewToolBarButtonStyle.Default, 8 );
            }

            // "Check All" button
            Command aCheckAllCommand = m_aModelObjectView.GetCheckAllCommand( m_aMainForm );
            if ( aCheckAllCommand != null )
            {
                m_aLeftViewToolBar.AddToolButton( aCheckAllCommand, ViewToolBarButtonStyle.Default, 8 );
            }

            // "Expand All" button
            CommandInfo aExpandAllCommand = m_aModelObjectView.GetExpandAllCommand( m_aMainForm );
            if ( aExpandAllCommand != null )
            {
                AddCommandButton( m_aLeftViewToolBar, aExpandAllCommand );
            }
        }

        /// <summary>
        /// Despite its name, this adds the first segment of a segmented button to the left toolbar
        /// and returns it as a ToggleButton.
        /// </summary>
        protected ToggleButton AddToggleButton( string sCaption )
        {
            return m_aLeftViewToolBar.AddSegmentedButton( sCaption, ShinySegmentedButtonSegment.FirstSegment );
        }

        protected ShinySegmentedButton AddSegmentedButton( string sCaption, ShinySegmentedButtonSegment nSegment )
        {
            return m_aLeftViewToolBar.AddSegmentedButton( sCaption, nSegment );
        }

        protected void AddContextMenuButton( Galvira.BankingForms.ContextMenu aContextMenu, Func<object> fnGetContext )
        {
            // Uses an "as" cast, so subclasses that are not WiewGridBase pass null here instead of
            // throwing.
            ButtonBase aContextMenuButton = WiewToolBar.CreateToolMenuButton( this as WiewGridBase, ViewToolBarButtonStyle.IconOnly, aContextMenu, fnGetContext );
            m_aRightViewToolBar.AddElement( aContextMenuButton, 8, VerticalAlignment.Stretch );
        }

        public bool AddSidePanel( FrameworkElement aSidePanelElement )
        {
            // Returns false and leaves the container untouched when a side panel is already
            // hosted.
            if ( m_aSidePanelElement == null )
            {
                m_aSidePanelElement = aSidePanelElement;
                m_aFormDockContainer.Children.Add( aSidePanelElement );
                m_aFormDockContainer.Visibility = Visibility.Visible;
                return true;
            }
            return false;
        }

        public bool RemoveSidePanel()
        {
            if ( m_aSidePanelElement != null )
            {
                // The container is collapsed when its panel is removed, so an empty side area
                // takes no space.
                m_aFormDockContainer.Visibility = Visibility.Collapsed;
                m_aFormDockContainer.Children.Remove( m_aSidePanelElement );
                m_aSidePanelElement = null;
                return true;
            }
            return false;
        }

        public void OpenFilterPanel( bool? fCollapsed = null )
        {
            FormPanel aFilterPanel = null;
            // The context object is read on every call, so reopening an existing dock still
            // refreshes the object it shows.
            object aFilterPanelContextObject = m_aModelObjectView.FilterPanelObject;

            if ( m_aFilterDock == null )
            {
                // Create new filter panel
                aFilterPanel = m_aModelObjectView.CreateFilterPanel();
            }

            OpenFilterPanel( aFilterPanel, aFilterPanelContextObject, fCollapsed );
        }

        public void OpenFilterPanel( FormPanel aFilterPanel, object aFilterPanelContextObject, bool? fCollapsed = null )
        {
            // An explicit value overrides the stored collapse state. FilterButton_Click passes
            // false, so a click always opens the panel expanded.
            if ( fCollapsed != null )
            {
                m_aModelObjectView.FilterCollapsed = fCollapsed.Value;
            }
            if ( m_aFilterDock == null )
            {
                // Create FormDock
                m_aFilterDock = new FormDockImpl( delegate( FormDockImpl d ) {
                    CloseFilterPanel();
                }, null );
                m_aFilterDock.CloseButtonToolTip = Txt.Get( "FilterPanel_CloseButton" );
                m_aFilterDock.InstallForm( this.MainForm, (FormPanelImpl)aFilterPanel );

                AddSidePanel( m_aFilterDock );
            }
            if ( aFilterPanelContextObject != null )
            {
                m_aFilterDock.SetFormObject( aFilterPanelContextObject );
            }
            // Applied on every call, so the dock always matches the model's FilterCollapsed,
            // including after an override above.
            m_aFilterDock.IsCollapsed = m_aModelObjectView.FilterCollapsed;
            if ( m_aFilterButton != null )
            {
                m_aFilterButton.IsChecked = true;
            }
            OnFilterPanelOpened();
        }

        public void CloseFilterPanel()
        {
            if ( m_aFilterDock != null )
            {
                // The dock element is removed from the side container before the dock is closed
                // and the field is cleared.
                RemoveSidePanel();
                m_aFilterDock.Close();
                m_aFilterDock = null;
            }
            if ( m_aModelObjectView != null )
            {
                // Closing the panel also clears the model's filter, so the rows it had hidden
                // appear again. This runs even when no dock was open.
                m_aModelObjectView.ClearFilter();
            }
            if ( m_aFilterButton != null )
            {
                m_aFilterButton.IsChecked = false;
            }
            OnFilterPanelClosed();
        }

        public bool IsFilterPanelOpen
        {
            get
            {
                return m_aFilterDock != null;
            }
        }

        public virtual void Reload()
        {
            if ( m_aModelObjectView != null )
            {
                // Reloading is delegated to the model view's SendReceive with the main form.
                // Without a model view nothing happens.
                m_aModelObjectView.SendReceive( this.MainForm );
            }
        }

        protected void SetPrimaryStatus( string sPrimaryStatusLabel, string sPrimaryStatusValue, decimal nPrimaryStatusValue = 0 )
        {
            // Any call makes the status panel visible and resets the content grid's margin to
            // zero.
            m_aStatusPanel.Visibility = Visibility.Visible;
            m_aContentGrid.Margin = new Thickness();

            // An empty label collapses the label text. Otherwise a colon is appended, so "Balance"
            // is shown as "Balance:".
            if ( String.IsNullOrEmpty( sPrimaryStatusLabel ) )
            {
                m_aPrimaryStatusLabel.Text = null;
                m_aPrimaryStatusLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_aPrimaryStatusLabel.Text = sPrimaryStatusLabel + ":";
                m_aPrimaryStatusLabel.Visibility = Visibility.Visible;
            }
            if ( String.IsNullOrEmpty( sPrimaryStatusValue ) )
            {
                m_aPrimaryStatusValue.Text = null;
                m_aPrimaryStatusValue.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_aPrimaryStatusValue.Text = sPrimaryStatusValue;
                m_aPrimaryStatusValue.Visibility = Visibility.Visible;
                // The colour follows the sign of the decimal, not the text. For example, passing
                // -12.5 gives the minus colour, and the default 0 gives the primary text colour.
                m_aPrimaryStatusValue.Foreground = _GetValueBrush( nPrimaryStatusValue );
            }
        }

        protected void SetSecondaryStatus( string sSecondaryStatusLabel, string sSecondaryStatusValue, decimal nSecondaryStatusValue = 0 )
        {
            // Same rules as SetPrimaryStatus, applied to the second label and value pair.
            m_aStatusPanel.Visibility = Visibility.Visible;
            m_aContentGrid.Margin = new Thickness();

            if ( String.IsNullOrEmpty( sSecondaryStatusLabel ) )
            {
                m_aSecondaryStatusLabel.Text = null;
                m_aSecondaryStatusLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_aSecondaryStatusLabel.Text = sSecondaryStatusLabel + ":";
                m_aSecondaryStatusLabel.Visibility = Visibility.Visible;
            }
            if ( String.IsNullOrEmpty( sSecondaryStatusValue ) )
            {
                m_aSecondaryStatusValue.Text = null;
                m_aSecondaryStatusValue.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_aSecondaryStatusValue.Text = sSecondaryStatusValue;
                m_aSecondaryStatusValue.Visibility = Visibility.Visible;
                m_aSecondaryStatusValue.Foreground = _GetValueBrush( nSecondaryStatusValue );
            }
        }
#endregion

#region Event handlers
        private void ModelObjectView_Changed( object sender, EventArgs e )
        {
            // Events arriving before Initialize, or after Dispose, are ignored.
            if ( State != ViewState.Ready && State != ViewState.Initialized && State != ViewState.Paused )
            {
                return;
            }
            // A selection change while Ready is skipped, as the existing note says, because
            // activation follows and refreshes the view.
            if ( State == ViewState.Ready && ( e is ModelSessionSelectionChangeEventArgs ) )
            {
                // Do not refresh, because ModelSession selection code will call our ActivateView().
            }
            else if ( State == ViewState.Ready )
            {
                // In certain cases we send commands from the current State= Ready.
                // We want the view to be refreshed (i.e. Amount and Balance fields).
                // But since we don't get out of the Ready State, the badge numbers are not updated. Fix this.
                this.RefreshView();
            }
            else
            {
                // In Initialized or Paused state only the badge is updated, so the tab of an
                // inactive view still shows current numbers without a full refresh.
                _RefreshBadge();
            }
        }

        private void ModelObjectView_ScrollToNewest( object sender, EventArgs e )
        {
            OnScrollToNewest();
        }

        private void SearchBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            if ( !m_fSettingSearchText )
            {
                // QuickSearch is called with false as its second argument every time the user
                // edits the box.
                this.ModelObjectView.QuickSearch( m_aSearchBox.Text, false );
            }
        }

        private void FilterButton_Click( object sender, RoutedEventArgs e )
        {
            // The button has already toggled when Click fires. A checked button opens the panel
            // expanded, and an unchecked one closes it and clears the filter.
            if ( m_aFilterButton.IsChecked.GetValueOrDefault() )
            {
                this.OpenFilterPanel( false );
            }
            else
            {
                this.CloseFilterPanel();
            }
        }
#endregion

#region Virutal callbacks
        /// <summary>
        /// Default no-op hooks. Subclasses override them to react to scroll requests and to the
        /// filter panel opening or closing.
        /// </summary>
        protected virtual void OnScrollToNewest()
        {
        }

        protected virtual void OnFilterPanelOpened()
        {
        }

        protected virtual void OnFilterPanelClosed()
        {
        }
#endregion

#region Private methods
        private ButtonBase _CreateToolNew( CommandInfo aNewCommandInfo )
        {
            ButtonBase aNewButton;
            // A Menu command becomes a menu button. Any other type is cast to Command and becomes
            // a plain tool button.
            if ( aNewCommandInfo.Type == CommandInfo.CommandType.Menu )
            {
                aNewButton = WiewToolBar.CreateToolMenuButton( this as WiewGridBase, ViewToolBarButtonStyle.CaptionOnly, (CommandStrip)aNewCommandInfo, delegate() {
                    return m_aModelObjectView;
                } );
            }
            else
            {
                aNewButton = m_aLeftViewToolBar.CreateToolButton( ViewToolBarButtonStyle.CaptionOnly, (Command)aNewCommandInfo );
            }
            // Both kinds of button get the same localized caption, replacing whatever content the
            // command supplied.
            aNewButton.Content = Txt.Get( "ViewBase_NewButton" );
            return aNewButton;
        }

        private SolidColorBrush _GetValueBrush( decimal nValue )
        {
            Color aColor;
            // Sign mapping: a negative value gives the minus colour, a positive value the plus
            // colour, and zero the primary text colour. For example, -5 gives the minus colour and
            // 0 the primary colour.
            if ( nValue < 0 )
            {
                aColor = AppThemeImplBase<Color>.Singleton.ShinyColorTextMinusAmount;
            }
            else if ( nValue > 0 )
            {
                aColor = AppThemeImplBase<Color>.Singleton.ShinyColorTextPlusAmount;
            }
            else
            {
                aColor = AppThemeImplBase<Color>.Singleton.ShinyColorTextPrimary;
            }
            return new SolidColorBrush( aColor );
        }

        private void _RefreshBadge()
        {
            // Copies the virtual BadgeText to the tab item. With no model view the base property
            // yields null.
            m_aTabItem.BadgeText = this.BadgeText;
        }

        private void _UpdateContentVisibility()
        {
            // A count of zero shows the placeholder, whose empty text is refreshed from the model
            // on each call.
            if ( m_aModelObjectView != null && m_aModelObjectView.Count == 0 )
            {
                if ( m_aWiewEmpty == null )
                {
                    m_aWiewEmpty = new WiewEmpty();
                    m_aContentGrid.Children.Add( m_aWiewEmpty );
                }
                m_aWiewEmpty.EmptyText = m_aModelObjectView.EmptyText;
                m_aWiewEmpty.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed, so the content keeps its layout size while the
                // placeholder takes its place in the same grid.
                m_aContentElement.Visibility = Visibility.Hidden;
            }
            else
            {
                if ( m_aWiewEmpty != null )
                {
                    m_aWiewEmpty.Visibility = Visibility.Collapsed;
                }
                // With items present, or with no model view at all, the content is shown and any
                // placeholder is collapsed.
                m_aContentElement.Visibility = Visibility.Visible;
            }
        }
#endregion

#region BadgeText MRU
        public virtual string BadgeText
        {
            get
            {
                // Defaults to the model view's badge text. Subclasses may override this property.
                return this.ModelObjectView?.BadgeText;
            }
        }
#endregion

#region Printing
        public bool CanPrint
        {
            get
            {
                // Always true for this base class.
                return true;
            }
        }

        protected virtual bool PrintableSelection
        {
            get
            {
                // By default the whole view is printed. Subclasses return true to print only the
                // selection.
                return false;
            }
        }

        public virtual void Print()
        {
            // All three print paths follow the same steps: build the report, take the model's
            // table page format, and hand both to PrintWin32. They differ only in the final call.
            bool fSelectionOnly = PrintableSelection;
            ReportDocument aReportDocument = OnCreateReport( fSelectionOnly );

            ReportPageFormat aPageFormat = Model.GetTablePageFormat();

            PrintWin32.Print( aReportDocument, aPageFormat );
        }

        public virtual void PrintPreview()
        {
            bool fSelectionOnly = PrintableSelection;
            ReportDocument aReportDocument = OnCreateReport( fSelectionOnly );

            ReportPageFormat aPageFormat = Model.GetTablePageFormat();

            PrintWin32.PrintPreview( aReportDocument, aPageFormat );
        }

        public virtual void PrintPDF()
        {
            bool fSelectionOnly = PrintableSelection;
            ReportDocument aReportDocument = OnCreateReport( fSelectionOnly );

            ReportPageFormat aPageFormat = Model.GetTablePageFormat();

            PrintWin32.PrintPDF( aReportDocument, aPageFormat );
        }

        protected virtual ReportDocument OnCreateReport( bool fSelectionOnly )
        {
            // The base returns null, so a subclass supplies the actual report content, honouring
            // fSelectionOnly where it can.
            return null;
        }
#endregion
    }
}
