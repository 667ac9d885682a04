using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Telvolix;
using Galvira.Util;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
	internal class FilterPanel : Panel
	{
		private Categories m_vCategories;
		private AcctStmtFilter m_aFilter;
		private Control m_aTopBorder;

		private TelvolixIconBox m_aPeriodIconBox;
		private ComboBox m_aPeriodComboBox;
		private Label m_aMinDateLabel;
		private DateTimePicker m_aMinDatePicker;
		private Label m_aMaxDateLabel;
		private DateTimePicker m_aMaxDatePicker;

		private TelvolixIconBox m_aAmountIconBox;
		private ComboBox m_aAmountComboBox;
		private Label m_aMinAmountLabel;
		private AmountTextBox m_aMinAmountTextBox;
		private Label m_aMaxAmountLabel;
		private AmountTextBox m_aMaxAmountTextBox;

		private TelvolixIconBox m_aCategoryIconBox;
		private CategoryTreeView m_aCategoryTreeView;
		private ContextMenuStrip m_aCategoryContextMenu;
		private ToolStripMenuItem m_aSelectAllCategoriesMenuItem;
		private ToolStripMenuItem m_aDeselectAllCategoriesMenuItem;

		private TelvolixIconBox m_aTransactionTypeIconBox;
		private ComboBox m_aTransactionTypeComboBox;

		private TelvolixIconBox m_aFlagIconBox;
		private FlagComboBox m_aFlagComboBox;

		private TelvolixIconBox m_aSearchIconBox;
		private TextBox m_aSearchTextBox;

		private Color m_tActiveTileColor;
		private Color m_tInactiveTileColor;
		private AcctStmtFilterPeriod[] m_vAllPeriods;
		private bool m_fUpdateAmounts = false;

		public FilterPanel( Model aModel )
		{
			m_aTopBorder = new Control();
			m_aPeriodIconBox = new TelvolixIconBox();
			m_aPeriodComboBox = new ComboBox();
			m_aMinDateLabel = new Label();
			m_aMinDatePicker = new DateTimePicker();
			m_aMaxDateLabel = new Label();
			m_aMaxDatePicker = new DateTimePicker();
			m_aAmountIconBox = new TelvolixIconBox();
			m_aAmountComboBox = new ComboBox();
			m_aMinAmountLabel = new Label();
			m_aMinAmountTextBox = new AmountTextBox();
			m_aMaxAmountLabel = new Label();
			m_aMaxAmountTextBox = new AmountTextBox();
			m_aCategoryIconBox = new TelvolixIconBox();
			m_aCategoryTreeView = new CategoryTreeView( aModel, PseudoCategories.AllCategories, true );
			m_aCategoryContextMenu = new ContextMenuStrip();
			m_aSelectAllCategoriesMenuItem = new ToolStripMenuItem( Txt.Get("FilterPanel_SelectAllCategories") );
			m_aDeselectAllCategoriesMenuItem = new ToolStripMenuItem( Txt.Get("FilterPanel_DeselectAllCategories") );
			m_aCategoryContextMenu.Items.Add( m_aSelectAllCategoriesMenuItem );
			m_aCategoryContextMenu.Items.Add( m_aDeselectAllCategoriesMenuItem );
			m_aTransactionTypeIconBox = new TelvolixIconBox();
			m_aTransactionTypeComboBox = new ComboBox();
			m_aFlagIconBox = new TelvolixIconBox();
			m_aFlagComboBox = new FlagComboBox( Txt.Get("FilterPanel_IgnoreFlag") );
			m_aSearchIconBox = new TelvolixIconBox();
			m_aSearchTextBox = new TextBox();
			m_tActiveTileColor = Theme.ButtonCheckedBackColor;
			m_tInactiveTileColor = Theme.ButtonBackColor;

			this.SuspendLayout();

			//
			// FilterPanel
			//
			this.Size = new System.Drawing.Size( 716, 200 );

			//
			// m_aTopBorder
			//
			m_aTopBorder.Enabled = false;
			m_aTopBorder.BackColor = MainForm.ShinyTheme.ShinyColorDivider;
			m_aTopBorder.Bounds = new System.Drawing.Rectangle( 0, 0, 716, 1 );
			m_aTopBorder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aTopBorder.Parent = this;

			this.BackColor = Theme.FormFillColor;
			int x = 16;
			int y = 16;

			//
			// m_aPeriodIconBox
			//
			m_aPeriodIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterPeriod.ico" );
			m_aPeriodIconBox.BackColor = m_tInactiveTileColor;
			m_aPeriodIconBox.ImageColor = Theme.ButtonForeColor;
			m_aPeriodIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aPeriodIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aPeriodComboBox
			//
			m_aPeriodComboBox.Font = Theme.ControlFont;
			m_aPeriodComboBox.ForeColor = Theme.ControlForeColor;
			m_aPeriodComboBox.FlatStyle = FlatStyle.System;
			m_aPeriodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aPeriodComboBox.Bounds = new System.Drawing.Rectangle( x, y, 176, 20 );
			m_aPeriodComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			m_vAllPeriods = AcctStmtFilterPeriodConverter.GetAllValues();
			for ( int i = 0; i < m_vAllPeriods.Length; i++ )
				m_aPeriodComboBox.Items.Add( AcctStmtFilterPeriodConverter.GetDescription(m_vAllPeriods[i]) );

			y += 28;

			//
			// m_aMinDateLabel
			//
			m_aMinDateLabel.Font = Theme.LabelFont;
			m_aMinDateLabel.ForeColor = Theme.LabelColor;
			m_aMinDateLabel.BackColor = System.Drawing.Color.Transparent;
			m_aMinDateLabel.Bounds = new System.Drawing.Rectangle( x, y, 32, 20 );
			m_aMinDateLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMinDateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			m_aMinDateLabel.Text = Txt.Get( "FilterPanel_MinDateLabel" );

			//
			// m_aMinDatePicker
			//
			m_aMinDatePicker.Font = Theme.ControlFont;
			m_aMinDatePicker.ForeColor = Theme.ControlForeColor;
			m_aMinDatePicker.Format = DateTimePickerFormat.Short;
			m_aMinDatePicker.Bounds = new System.Drawing.Rectangle( x + 32, y, 144, 20 );
			m_aMinDatePicker.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMinDatePicker.ShowCheckBox = true;

			y += 28;

			//
			// m_aMaxDateLabel
			//
			m_aMaxDateLabel.Font = Theme.LabelFont;
			m_aMaxDateLabel.ForeColor = Theme.LabelColor;
			m_aMaxDateLabel.BackColor = System.Drawing.Color.Transparent;
			m_aMaxDateLabel.Bounds = new System.Drawing.Rectangle( x, y, 32, 20 );
			m_aMaxDateLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMaxDateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			m_aMaxDateLabel.Text = Txt.Get( "FilterPanel_MaxDateLabel" );

			//
			// m_aMaxDatePicker
			//
			m_aMaxDatePicker.Font = Theme.ControlFont;
			m_aMaxDatePicker.ForeColor = Theme.ControlForeColor;
			m_aMaxDatePicker.Format = DateTimePickerFormat.Short;
			m_aMaxDatePicker.Bounds = new System.Drawing.Rectangle( x + 32, y, 144, 20 );
			m_aMaxDatePicker.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMaxDatePicker.ShowCheckBox = true;

			y += 40;
			x = 16;

			//
			// m_aTransactionTypeIconBox
			//
			m_aTransactionTypeIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterTranType.ico" );
			m_aTransactionTypeIconBox.BackColor = m_tInactiveTileColor;
			m_aTransactionTypeIconBox.ImageColor = Theme.ButtonForeColor;
			m_aTransactionTypeIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aTransactionTypeIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aTransactionTypeComboBox
			//
			m_aTransactionTypeComboBox.Font = Theme.ControlFont;
			m_aTransactionTypeComboBox.ForeColor = Theme.ControlForeColor;
			m_aTransactionTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aTransactionTypeComboBox.Bounds = new System.Drawing.Rectangle( x, y, 176, 26 );
			m_aTransactionTypeComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			m_aTransactionTypeComboBox.Items.Add( Txt.Get("FilterPanel_AllTransactionTypes") );
			for ( int i = 1; i < 10; i++ )
				m_aTransactionTypeComboBox.Items.Add( AcctStmtEntryHelper.GetTransactionText((AcctStmtEntryTranCode)i) );

			y += 40;
			x = 16;

			//
			// m_aSearchIconBox
			//
			m_aSearchIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterSearch.ico" );
			m_aSearchIconBox.BackColor = m_tInactiveTileColor;
			m_aSearchIconBox.ImageColor = Theme.ButtonForeColor;
			m_aSearchIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aSearchIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aSearchTextBox
			//
			m_aSearchTextBox.Font = Theme.ControlFont;
			m_aSearchTextBox.ForeColor = Theme.ControlForeColor;
			m_aSearchTextBox.Bounds = new System.Drawing.Rectangle( x, y, 412, 26 );
			m_aSearchTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			x = 252;
			y = 16;

			//
			// m_aAmountIconBox
			//
			m_aAmountIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterAmount.ico" );
			m_aAmountIconBox.BackColor = m_tInactiveTileColor;
			m_aAmountIconBox.ImageColor = Theme.ButtonForeColor;
			m_aAmountIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aAmountIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aAmountComboBox
			//
			m_aAmountComboBox.Font = Theme.ControlFont;
			m_aAmountComboBox.ForeColor = Theme.ControlForeColor;
			m_aAmountComboBox.FlatStyle = FlatStyle.System;
			m_aAmountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aAmountComboBox.Bounds = new System.Drawing.Rectangle( x, y, 176, 20 );
			m_aAmountComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aAmountComboBox.Items.AddRange( AcctStmtFilterAmountConverter.GetAllDescriptions() );

			y += 28;

			//
			// m_aMinAmountLabel
			//
			m_aMinAmountLabel.Font = Theme.LabelFont;
			m_aMinAmountLabel.ForeColor = Theme.LabelColor;
			m_aMinAmountLabel.BackColor = System.Drawing.Color.Transparent;
			m_aMinAmountLabel.Bounds = new System.Drawing.Rectangle( x, y, 32, 20 );
			m_aMinAmountLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMinAmountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			m_aMinAmountLabel.Text = Txt.Get( "FilterPanel_MinAmountLabel" );

			//
			// m_aMinAmountTextBox
			//
			m_aMinAmountTextBox.Font = Theme.ControlFont;
			m_aMinAmountTextBox.ForeColor = Theme.ControlForeColor;
			m_aMinAmountTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			m_aMinAmountTextBox.Bounds = new System.Drawing.Rectangle( x + 32, y, 144, 20 );
			m_aMinAmountTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			y += 28;

			//
			// m_aMaxAmountLabel
			//
			m_aMaxAmountLabel.Font = Theme.LabelFont;
			m_aMaxAmountLabel.ForeColor = Theme.LabelColor;
			m_aMaxAmountLabel.BackColor = System.Drawing.Color.Transparent;
			m_aMaxAmountLabel.Bounds = new System.Drawing.Rectangle( x, y, 32, 20 );
			m_aMaxAmountLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aMaxAmountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			m_aMaxAmountLabel.Text = Txt.Get( "FilterPanel_MaxAmountLabel" );

			//
			// m_aMaxAmountTextBox
			//
			m_aMaxAmountTextBox.Font = Theme.ControlFont;
			m_aMaxAmountTextBox.ForeColor = Theme.ControlForeColor;
			m_aMaxAmountTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			m_aMaxAmountTextBox.Bounds = new System.Drawing.Rectangle( x + 32, y, 144, 20 );
			m_aMaxAmountTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			y += 40;
			x = 252;

			//
			// m_aFlagIconBox
			//
			m_aFlagIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterFlag.ico" );
			m_aFlagIconBox.BackColor = m_tInactiveTileColor;
			m_aFlagIconBox.ImageColor = Theme.ButtonForeColor;
			m_aFlagIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aFlagIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aFlagComboBox
			//
			m_aFlagComboBox.Font = Theme.ControlFont;
			m_aFlagComboBox.ForeColor = Theme.ControlForeColor;
			m_aFlagComboBox.Bounds = new System.Drawing.Rectangle( x, y, 176, 26 );
			m_aFlagComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			x = 488;
			y = 16;

			//
			// m_aCategoryIconBox
			//
			m_aCategoryIconBox.Icon = Util.Resources.LoadSmallIcon( "Galvira.Icons.FilterCategory.ico" );
			m_aCategoryIconBox.BackColor = m_tInactiveTileColor;
			m_aCategoryIconBox.ImageColor = Theme.ButtonForeColor;
			m_aCategoryIconBox.Bounds = new System.Drawing.Rectangle( x, y, 24, 24 );
			m_aCategoryIconBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			x += 36;

			//
			// m_aCategoryTreeView
			//
			m_aCategoryTreeView.Font = Theme.ControlFont;
			m_aCategoryTreeView.ForeColor = Theme.ControlForeColor;
			m_aCategoryTreeView.Bounds = new System.Drawing.Rectangle( x, y, 176, 168 );
			m_aCategoryTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aCategoryTreeView.ContextMenuStrip = m_aCategoryContextMenu;

			m_aCategoryTreeView.ReFill( null, null );

			m_aPeriodIconBox.Parent = this;
			m_aPeriodComboBox.Parent = this;
			m_aMinDateLabel.Parent = this;
			m_aMinDatePicker.Parent = this;
			m_aMaxDateLabel.Parent = this;
			m_aMaxDatePicker.Parent = this;
			m_aTransactionTypeIconBox.Parent = this;
			m_aTransactionTypeComboBox.Parent = this;
			m_aAmountIconBox.Parent = this;
			m_aAmountComboBox.Parent = this;
			m_aMinAmountLabel.Parent = this;
			m_aMinAmountTextBox.Parent = this;
			m_aMaxAmountLabel.Parent = this;
			m_aMaxAmountTextBox.Parent = this;
			m_aFlagIconBox.Parent = this;
			m_aFlagComboBox.Parent = this;
			m_aSearchIconBox.Parent = this;
			m_aSearchTextBox.Parent = this;
			m_aCategoryIconBox.Parent = this;
			m_aCategoryTreeView.Parent = this;

			this.ResumeLayout();

			m_vCategories = aModel.Categories;
			m_vCategories.Changed += this.Categories_Changed;

			m_aPeriodComboBox.SelectedIndexChanged += this.FilterPeriodComboBox_SelectedIndexChanged;
			m_aMinDatePicker.ValueChanged += this.MinDatePicker_ValueChanged;
			m_aMaxDatePicker.ValueChanged += this.MaxDatePicker_ValueChanged;
			m_aAmountComboBox.SelectedIndexChanged += this.AmountComboBox_SelectedIndexChanged;
			m_aMinAmountTextBox.TextChanged += this.MinAmountTextBox_TextChanged;
			m_aMinAmountTextBox.LostFocus += this.AmountTextBox_LostFocus;
			m_aMaxAmountTextBox.TextChanged += this.MaxAmountTextBox_TextChanged;
			m_aMaxAmountTextBox.LostFocus += this.AmountTextBox_LostFocus;
			m_aTransactionTypeComboBox.SelectedIndexChanged += this.TransactionTypeComboBox_SelectedIndexChanged;
			m_aFlagComboBox.SelectedIndexChanged += this.FlagComboBox_SelectedIndexChanged;
			m_aSearchTextBox.TextChanged += this.TextFilter_TextChanged;
			m_aSelectAllCategoriesMenuItem.Click += this.SelectAllCategoriesMenuItem_Click;
			m_aDeselectAllCategoriesMenuItem.Click += this.DeselectAllCategoriesMenuItem_Click;
			m_aCategoryTreeView.AfterCheck += this.CategoryTreeView_AfterCheck;

			DragDropHelper.Install( m_aMinAmountTextBox );
			DragDropHelper.Install( m_aMaxAmountTextBox );
			DragDropHelper.Install( m_aSearchTextBox );
		}

		protected override void Dispose( bool fDisposing )
		{
			if ( fDisposing )
			{
				if ( m_vCategories != null )
				{
					m_vCategories.Changed -= this.Categories_Changed;
					m_vCategories = null;
				}
			}
			base.Dispose( fDisposing );
		}

		//---------------------------------------------------------------------
		// Public methods
		//---------------------------------------------------------------------

		public void SetFilter( AcctStmtFilter aFilter )
		{
			m_aFilter = aFilter;
			RefreshFilter();
		}

		public void RefreshFilter()
		{
			m_aPeriodComboBox.SelectedIndex = Array.IndexOf( m_vAllPeriods, m_aFilter.Period );
			_UpdateDatePickers();

			m_aAmountComboBox.SelectedIndex = (int)m_aFilter.AmountFilter;
			_UpdateAmounts();

			m_aTransactionTypeComboBox.SelectedIndex = (int)m_aFilter.TransactionType;
			m_aFlagComboBox.SelectedFlag = m_aFilter.Flag;

			m_aSearchTextBox.Text = m_aFilter.Search;

			m_aCategoryTreeView.ReFill( null, null );
			if ( m_aFilter.Categories != null )
				m_aCategoryTreeView.CheckCategories( m_aFilter.Categories );
			else
				m_aCategoryTreeView.CheckAllCategories( false );

			_UpdateTiles();
		}

		//---------------------------------------------------------------------
		// Event handling
		//---------------------------------------------------------------------
		#region Event handling

		private void Categories_Changed( object sender, EventArgs e )
		{
			m_aCategoryTreeView.ReFill( null, null );
			if ( m_aFilter.Categories != null )
				m_aCategoryTreeView.CheckCategories( m_aFilter.Categories );
			_UpdateCategoryFilter();
		}

		private void FilterPeriodComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			int nIndex = m_aPeriodComboBox.SelectedIndex;
			if ( nIndex >= 0 && nIndex < m_vAllPeriods.Length )
			{
				m_aFilter.Period = m_vAllPeriods[nIndex];
				_UpdateDatePickers();
				_UpdateTiles();
			}
		}

		private void MinDatePicker_ValueChanged( object sender, EventArgs e )
		{
			if ( m_aMinDatePicker.Enabled )
			{
				m_aFilter.MinDate = _GetDatePicker( m_aMinDatePicker, DateTime.MinValue );
				_UpdateDatePickers( fMin: false );
				_UpdateTiles();
			}
		}

		private void MaxDatePicker_ValueChanged( object sender, EventArgs e )
		{
			if ( m_aMaxDatePicker.Enabled )
			{
				m_aFilter.MaxDate = _GetDatePicker( m_aMaxDatePicker, DateTime.MaxValue );
				_UpdateDatePickers( fMax: false );
				_UpdateTiles();
			}
		}

		private void AmountComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			AcctStmtFilterAmount eAmountFilter = (AcctStmtFilterAmount)m_aAmountComboBox.SelectedIndex;
			m_aFilter.AmountFilter = eAmountFilter;
			_UpdateAmounts();
			_UpdateTiles();
		}

		private void AmountTextBox_LostFocus( object sender, EventArgs e )
		{
			_UpdateAmounts();
			_UpdateTiles();
		}

		private void MinAmountTextBox_TextChanged( object sender, EventArgs e )
		{
			if ( !m_fUpdateAmounts )
			{
				m_aFilter.MinAmount = _GetAmount( m_aMinAmountTextBox );
				_UpdateAmounts( fMin: false );
				_UpdateTiles();
			}
		}

		private void MaxAmountTextBox_TextChanged( object sender, EventArgs e )
		{
			if ( !m_fUpdateAmounts )
			{
				m_aFilter.MaxAmount = _GetAmount( m_aMaxAmountTextBox );
				_UpdateAmounts( fMax: false );
				_UpdateTiles();
			}
		}

		private void TextFilter_TextChanged( object sender, EventArgs e )
		{
			m_aFilter.Search = m_aSearchTextBox.Text;
			_UpdateTiles();
		}

		private void TransactionTypeComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			m_aFilter.TransactionType = (AcctStmtEntryTranCode)m_aTransactionTypeComboBox.SelectedIndex;
			_UpdateTiles();
		}

		private void FlagComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			m_aFilter.Flag = m_aFlagComboBox.SelectedFlag;
			_UpdateTiles();
		}

		private void SelectAllCategoriesMenuItem_Click( object sender, EventArgs e )
		{
			m_aCategoryTreeView.CheckAllCategories( true );
			_UpdateCategoryFilter();
		}

		private void DeselectAllCategoriesMenuItem_Click( object sender, EventArgs e )
		{
			m_aCategoryTreeView.CheckAllCategories( false );
			_UpdateCategoryFilter();
		}

		private void CategoryTreeView_AfterCheck( object sender, TreeViewEventArgs e )
		{
			_UpdateCategoryFilter();
		}

		#endregion
		//---------------------------------------------------------------------
		// Utility functions
		//---------------------------------------------------------------------
		#region Utility functions

		private void _UpdateDatePickers( bool fMin = true, bool fMax = true )
		{
			bool fDateSpan = m_aFilter.Period == AcctStmtFilterPeriod.DateSpan;
			if ( fMin )
			{
				m_aMinDatePicker.Enabled = fDateSpan;
				_SetDatePicker( m_aMinDatePicker, m_aFilter.MinDate );
			}
			if ( fMax )
			{
				m_aMaxDatePicker.Enabled = fDateSpan;
				_SetDatePicker( m_aMaxDatePicker, m_aFilter.MaxDate );
			}
		}

		private void _UpdateAmounts( bool fMin = true, bool fMax = true )
		{
			m_fUpdateAmounts = true;
			if ( m_aFilter.AmountFilter == AcctStmtFilterAmount.All )
			{
				if ( fMin )
				{
					m_aMinAmountTextBox.Enabled = false;
					m_aMinAmountTextBox.Text = null;
				}
				if ( fMax )
				{
					m_aMaxAmountTextBox.Enabled = false;
					m_aMaxAmountTextBox.Text = null;
				}
			}
			else
			{
				if ( fMin )
				{
					m_aMinAmountTextBox.Enabled = true;
					m_aMinAmountTextBox.Amount = m_aFilter.MinAmount;
				}
				if ( fMax )
				{
					m_aMaxAmountTextBox.Enabled = true;
					m_aMaxAmountTextBox.Amount = m_aFilter.MaxAmount;
				}
			}
			m_fUpdateAmounts = false;
		}

		private DateTime _GetDatePicker( DateTimePicker aDatePicker, DateTime tDefaultDate )
		{
			if ( !aDatePicker.Checked )
				return tDefaultDate;
			else
				return aDatePicker.Value.Date;
		}

		private void _SetDatePicker( DateTimePicker aDatePicker, DateTime tDate )
		{
			tDate = tDate.Date;
			if ( tDate < aDatePicker.MinDate || tDate > aDatePicker.MaxDate )
			{
				aDatePicker.Checked = false;
			}
			else
			{
				aDatePicker.Checked = true;
				aDatePicker.Value = tDate;
			}
		}

		private decimal _GetAmount( AmountTextBox aAmountTextBox )
		{
			decimal tAmount = aAmountTextBox.Amount;
			if ( tAmount < 0 )
				return 0;
			else
				return tAmount;
		}

		private void _UpdateCategoryFilter()
		{
			string[] vCategories = m_aCategoryTreeView.GetCheckedCategories();
			if ( vCategories != null && vCategories.Length == 0 )
				vCategories = null;
			m_aFilter.Categories = vCategories;
			m_aCategoryIconBox.BackColor = vCategories != null ? m_tActiveTileColor : m_tInactiveTileColor;
		}

		private void _UpdateTiles()
		{
			m_aPeriodIconBox.BackColor = m_aFilter.Period != AcctStmtFilterPeriod.None ? m_tActiveTileColor : m_tInactiveTileColor;
			m_aAmountIconBox.BackColor = m_aFilter.AmountFilter != AcctStmtFilterAmount.All ? m_tActiveTileColor : m_tInactiveTileColor;
			m_aCategoryIconBox.BackColor = m_aFilter.Categories != null ? m_tActiveTileColor : m_tInactiveTileColor;
			m_aSearchIconBox.BackColor = m_aFilter.Search != null ? m_tActiveTileColor : m_tInactiveTileColor;
			m_aFlagIconBox.BackColor = m_aFilter.FlagBits != 0 ? m_tActiveTileColor : m_tInactiveTileColor;
			m_aTransactionTypeIconBox.BackColor = m_aFilter.TransactionType != 0 ? m_tActiveTileColor : m_tInactiveTileColor;
		}

		#endregion
	}
}
