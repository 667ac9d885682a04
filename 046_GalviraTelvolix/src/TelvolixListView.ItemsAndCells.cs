/*
 * Describes the columns and rows of a TelvolixListView and sends every change back to it. Column
 * cells hold layout settings. Once SetListView attaches a cell, it calls Layout when a
 * width-related value changes and Invalidate when only the alignment changes. Items own one text
 * object per cell. A text change calls the item's Invalidate, which passes the item's index to the
 * list view's InvalidateItem, but only after SetIndex has given the item a non-negative index.
 * CellClickEventArgs carries the item and cell indexes of a click, plus a Handled flag that a
 * handler may set.
 */
using System;
using System.Drawing;

namespace Galvira.Telvolix
{
	/// <summary>
	/// Layout data for one column of a TelvolixListView. Width and Left are computed by the owning
	/// list view through the internal setters; callers set only PreferredWidth, Indent, Alignment
	/// and Flags.
	/// </summary>
	public class TelvolixListViewCell
	{
		/// <summary>
		/// Stays null until SetListView attaches the cell; while it is null, the setters only store
		/// the value and never trigger layout or repaint.
		/// </summary>
		private TelvolixListView         m_aListView = null;
		/// <summary>
		/// The default of 72 applies only when the parameterless constructor is used.
		/// </summary>
		private int                   m_nPreferredWidth = 72;
		/// <summary>
		/// Written only by the list view through SetWidth; stays 0 until the first layout.
		/// </summary>
		private int                   m_nWidth = 0;
		private int					  m_nIndent = 0;
		/// <summary>
		/// Written only by the list view through SetLeft; stays 0 until the first layout.
		/// </summary>
		private int                   m_nLeft = 0;
		private ContentAlignment      m_nAlignment = ContentAlignment.TopLeft;
		private TelvolixListViewCellFlags m_nFlags = 0;

		public TelvolixListViewCell()
		{
		}

		public TelvolixListViewCell( int          nPreferredWidth,
			ContentAlignment nAlignment,
			TelvolixListViewCellFlags nFlags
			)
		{
			m_nPreferredWidth = nPreferredWidth;
			m_nAlignment      = nAlignment;
			m_nFlags          = nFlags;
		}

		public TelvolixListViewCell( int          nPreferredWidth,
			int			nIndent,
			ContentAlignment nAlignment,
			TelvolixListViewCellFlags nFlags
			)
		{
			m_nPreferredWidth = nPreferredWidth;
			m_nIndent         = nIndent;
			m_nAlignment      = nAlignment;
			m_nFlags          = nFlags;
		}

		internal void SetListView( TelvolixListView aListView )
		{
			m_aListView = aListView;
		}

		public int PreferredWidth
		{
			get
			{
				return m_nPreferredWidth;
			}

			set
			{
				// An equal value returns early, so assigning the same width again causes no
				// relayout.
				if ( value != m_nPreferredWidth )
				{
					m_nPreferredWidth = value;

					if ( m_aListView != null )
					{
						// A new preferred width can move every later column's Left, so a full
						// Layout is needed rather than a repaint.
						m_aListView.Layout();
					}
				}
			}
		}

		public int Width
		{
			get
			{
				return m_nWidth;
			}
		}

		internal void SetWidth( int nWidth )
		{
			m_nWidth = nWidth;
		}

		public int Indent
		{
			get
			{
				return m_nIndent;
			}

			set
			{
				if ( value != m_nIndent )
				{
					m_nIndent = value;

					if ( m_aListView != null )
					{
						m_aListView.Layout();
					}
				}
			}
		}

		public int Left
		{
			get
			{
				return m_nLeft;
			}
		}

		internal void SetLeft( int nLeft )
		{
			m_nLeft = nLeft;
		}

		public ContentAlignment Alignment
		{
			get
			{
				return m_nAlignment;
			}

			set
			{
				if ( value != m_nAlignment )
				{
					m_nAlignment = value;

					if ( m_aListView != null )
					{
						// Alignment only moves content within the existing cell bounds, so a
						// repaint is enough and Layout is skipped.
						m_aListView.Invalidate();
					}
				}
			}
		}

		public TelvolixListViewCellFlags Flags
		{
			get
			{
				return m_nFlags;
			}

			set
			{
				if ( value != m_nFlags )
				{
					m_nFlags = value;

					if ( m_aListView != null )
					{
						// Unlike Alignment, a flag change triggers a full Layout, the same as
						// PreferredWidth and Indent.
						m_aListView.Layout();
					}
				}
			}
		}
	}

	public class CellClickEventArgs : EventArgs
	{
		int		m_nItemIndex;
		int     m_nCellIndex;
		/// <summary>
		/// Starts with the value passed to the constructor; an event handler may set it to report
		/// that it dealt with the click.
		/// </summary>
		bool    m_fHandled;

		internal CellClickEventArgs( int  nItemIndex, int nCellIndex, bool fHandled )
		{
			m_nItemIndex = nItemIndex;
			m_nCellIndex = nCellIndex;
			m_fHandled   = fHandled;
		}

		public int ItemIndex
		{
			get
			{
				return m_nItemIndex;
			}
		}

		public int CellIndex
		{
			get
			{
				return m_nCellIndex;
			}
		}

		public bool Handled
		{
			get
			{
				return m_fHandled;
			}

			set
			{
				m_fHandled = value;
			}
		}
	}

	/// <summary>
	/// One row of the list view, holding one TelvolixListViewText per cell. The cell count is fixed at
	/// construction, so the indexer throws for any index outside 0..nCells-1.
	/// </summary>
	public class TelvolixListViewItem
	{
		TelvolixListView		m_aParentListView;
		Color				m_tDividerColor;
		int					m_nIconIndex;
		Icon				m_aIcon;
		TelvolixListViewText[]	m_vTexts;
		/// <summary>
		/// Stays -1 until the list view assigns a row position with SetIndex; Invalidate ignores
		/// the item while it is -1.
		/// </summary>
		int					m_nIndex;
		object				m_aTag;

		internal TelvolixListViewItem( TelvolixListView aParentListView, int nCells )
		{
			m_aParentListView = aParentListView;
			m_tDividerColor   = Color.Empty;
			m_nIconIndex      = -1;
			// The array length fixes the cell count for the item's lifetime, and each slot gets
			// its own text object parented to this item, so no slot starts null.
			m_vTexts          = new TelvolixListViewText[nCells];
			m_nIndex          = -1;

			for ( int c = 0;  c < nCells;  c++ )
			{
				m_vTexts[c] = new TelvolixListViewText( this );
			}
		}

		public Color DividerColor
		{
			get
			{
				return m_tDividerColor;
			}

			set
			{
				if ( m_tDividerColor != value )
				{
					m_tDividerColor = value;
					Invalidate();
				}
			}
		}

		public int IconIndex
		{
			get
			{
				return m_nIconIndex;
			}

			set
			{
				if ( m_nIconIndex != value )
				{
					m_nIconIndex = value;
					Invalidate();
				}
			}
		}

		public Icon Icon
		{
			get
			{
				return m_aIcon;
			}

			set
			{
				if ( value != m_aIcon )
				{
					m_aIcon = value;
					Invalidate();
				}
			}
		}

		public TelvolixListViewText this[int nIndex]
		{
			get
			{
				return m_vTexts[nIndex];
			}
		}

		public int Index
		{
			get
			{
				return m_nIndex;
			}
		}

		public object Tag
		{
			get
			{
				return m_aTag;
			}

			set
			{
				// The tag is never drawn, so setting it does not invalidate the row.
				m_aTag = value;
			}
		}

		public void Invalidate()
		{
			// An item not yet placed in the list (index -1) has no row to repaint, so the call
			// does nothing.
			if ( m_nIndex >= 0 )
			{
				m_aParentListView.InvalidateItem( m_nIndex );
			}
		}
		
		internal void SetIndex( int nIndex )
		{
			m_nIndex = nIndex;
		}
	}

	/// <summary>
	/// Text and style for one cell of an item; until set, it holds null text, a regular font style
	/// and Color.Empty colors.
	/// </summary>
	public class TelvolixListViewText
	{
		/// <summary>
		/// Every setter reports changes through this item, which repaints the whole row rather than
		/// a single cell.
		/// </summary>
		TelvolixListViewItem  m_aParentItem;
		string             m_sText;
		FontStyle          m_nFontStyle;
		Color              m_tForeColor;
		Color              m_tBackColor;

		internal TelvolixListViewText( TelvolixListViewItem aParentItem )
		{
			m_aParentItem = aParentItem;
		}

		public string Text
		{
			get
			{
				return m_sText;
			}

			set
			{
				if ( value != m_sText )
				{
					m_sText = value;
					m_aParentItem.Invalidate();
				}
			}
		}

		public FontStyle FontStyle
		{
			get
			{
				return m_nFontStyle;
			}

			set
			{
				if ( value != m_nFontStyle )
				{
					m_nFontStyle = value;
					m_aParentItem.Invalidate();
				}
			}
		}

		public Color ForeColor
		{
			get
			{
				return m_tForeColor;
			}

			set
			{
				if ( value != m_tForeColor )
				{
					m_tForeColor = value;
					m_aParentItem.Invalidate();
				}
			}
		}

		public Color BackColor
		{
			get
			{
				return m_tBackColor;
			}

			set
			{
				if ( value != m_tBackColor )
				{
					m_tBackColor = value;
					m_aParentItem.Invalidate();
				}
			}
		}

		/// <summary>
		/// Assigns all four values without comparing them and invalidates the row once, so it costs
		/// one repaint where four property assignments could cost up to four.
		/// </summary>
		public void Set( string sText, FontStyle nFontStyle, Color tForeColor, Color tBackColor )
		{
			m_sText      = sText;
			m_nFontStyle = nFontStyle;
			m_tForeColor = tForeColor;
			m_tBackColor = tBackColor;

			m_aParentItem.Invalidate();
		}
	}
}
