/*
 * A Windows Forms control that draws a scrollable list of items, where each item is split into
 * rows of cells defined once through AddCell and closed by SetupComplete. Items live in an
 * ArrayList that callers fill between BeginUpdate and EndUpdate, and the vertical scroll bar's
 * Value is the index of the top visible item. Layout derives the row height from the font height,
 * the padding and the number of cell lines, then assigns each cell's width and left edge. Painting
 * walks the visible rows, drawing fills through Graphics and text through a TelvolixDC. Mouse,
 * keyboard and context-menu input change SelectedIndex and mostly raise Touched, and layout and
 * row repaints wait until the state is Operational.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix
{
	public class TelvolixListView : Control
	{
		/// <summary>
		/// Used only as the initial capacity of the cell list; AddCell still appends past it
		/// because ArrayList grows.
		/// </summary>
		public const int MAXCELLS = 32;

		/// <summary>
		/// Runs once for all instances; when the system metric reports 0 the width falls back to 13
		/// units scaled by TelvolixDC.ScaleX.
		/// </summary>
		static TelvolixListView()
		{
			g_nScrollBarWidth= TelvolixShell.GetSystemMetrics(TelvolixSystemMetric.CXVScroll);
			if(g_nScrollBarWidth==0)
			{
				g_nScrollBarWidth=TelvolixDC.ScaleX(13);
			}
		}

		/// <summary>
		/// AlternateBackColor starts equal to BackColor, so OnPaint draws no stripes until it is
		/// changed. The scroll bar starts hidden with range 0..0 until EndUpdate and _Layout set
		/// it.
		/// </summary>
		public TelvolixListView()
		{
			m_vCellList= new ArrayList(MAXCELLS);
			m_vItemList= new ArrayList();
			m_vIconList= new ArrayList();
			m_tAlternateBackColor=BackColor;
			m_tSelectedBackColor=SystemColors.Highlight;
			m_tSelectedForeColor=SystemColors.HighlightText;
			m_tDividerColor=ForeColor;
			m_nSelectedIndex=-1;
			m_aScrollBar= new VScrollBar();
			m_aScrollBar.Visible=false;
			m_aScrollBar.Minimum=0;
			m_aScrollBar.Value=0;
			m_aScrollBar.Maximum=0;
			m_aScrollBar.SmallChange=1;
			m_aScrollBar.LargeChange=1;
			m_aScrollBar.ValueChanged+= new EventHandler(ScrollBar_ValueChanged);
			Controls.Add(m_aScrollBar);
			// The delegate is kept in a field so the ContextMenu setter can detach the same
			// instance from the previous menu.
			m_aContextMenuPopupEventHandler = new EventHandler(ContextMenu_Popup);
			m_tWin32= TelvolixWin32.FromControl(this);
		}

		#region Desing pattern

		/// <summary>
		/// CellClick is raised from OnClick before ItemActivate; a handler that sets Handled
		/// suppresses the ItemActivate that would follow.
		/// </summary>
		public event CellClickEventHandler CellClick;
		public event EventHandler ItemActivate;
		public event EventHandler SelectedIndexChanged;
		public event EventHandler ContextMenuPopup;
		/// <summary>
		/// Raised by SelectPrevious and SelectNext when the list is empty or the selection is
		/// already at the first or last item.
		/// </summary>
		public event EventHandler SelectPreviousFail;
		public event EventHandler SelectNextFail;
		/// <summary>
		/// Raised after mouse presses and moves, key presses, scroll-bar changes and context-menu
		/// popups, whether or not the selection changed.
		/// </summary>
		public event EventHandler Touched;

		protected virtual void OnCellClick(CellClickEventArgs aCellClickEventArgs)
		{
			if(CellClick!=null)
			{
				CellClick(this, aCellClickEventArgs);
			}
		}
	
		protected virtual void OnSelectedIndexChanged(EventArgs aEventArgs)
		{
			if(SelectedIndexChanged!=null)
			{
				SelectedIndexChanged(this, aEventArgs);
			}
		}

		protected virtual void OnSelectPreviousFail(EventArgs aEventArgs)
		{
			if(SelectPreviousFail!=null)
			{
				SelectPreviousFail(this, aEventArgs);
			}
		}

		protected virtual void OnSelectNextFail(EventArgs aEventArgs)
		{
			if(SelectNextFail!=null)
			{
				SelectNextFail(this, aEventArgs);
			}
		}

		protected virtual void OnContextMenuPopup(EventArgs aEventArgs)
		{
			if(ContextMenuPopup!=null)
			{
				ContextMenuPopup(this, aEventArgs);
			}
		}
		
		protected virtual void OnItemActivate(EventArgs aEventArgs)
		{
			if(ItemActivate!=null)
			{
				ItemActivate(this, aEventArgs);
			}
		}

		protected virtual void OnTouched(EventArgs aEventArgs) 
		{
			if(Touched!=null)
			{
				Touched(this, aEventArgs);
			}
		}

		#endregion

		#region Construction

		/// <summary>
		/// The cached gradient is disposed and cleared so that _GetGradient would build a fresh one
		/// if it were needed again.
		/// </summary>
		protected override void Dispose(bool fDisposing) 
		{
			if(fDisposing)
			{
				if(m_aGradient!=null)
				{
					m_aGradient.Dispose();
					m_aGradient=null;
				}
				
				m_tRegularFont.Dispose();
				m_tBoldFont.Dispose();
			}
			base.Dispose (fDisposing);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Drawn on top of each item's icon in every icon cell; changing it repaints the whole
		/// control.
		/// </summary>
		public Icon OverlayIcon
		{
			get
			{
				return m_aOverlayIcon;
			}
			set
			{
				if(value!=m_aOverlayIcon)
				{
					m_aOverlayIcon=value;
					Invalidate();
				}
			}
		}

		#region ---- Inherited properties ----

		/// <summary>
		/// Returns the regular font field when it is set and otherwise base.Font; _GetFontHeight
		/// measures with this value and text cells truncate against it.
		/// </summary>
		public override Font	Font
		{
			get
			{
				if(m_aRegularFont!=null)
				{
					return m_aRegularFont;
				}
				return base.Font;
			}
		}

		/// <summary>
		/// When the bold font field is null, each get constructs a new bold Font from the base
		/// font's name and size.
		/// </summary>
		public Font	BoldFont
		{
			get
			{
				if(m_aBoldFont!=null)
				{
					return m_aBoldFont;
				}
				return new Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
			}
		}

		/// <summary>
		/// Hides the base property so the Popup subscription moves from the old menu to the new
		/// one; the value is still passed to base so the menu appears on right-click.
		/// </summary>
		public new ContextMenu	ContextMenu
		{
			get
			{
				return m_aContextMenu;
			}
			set
			{
				if(value!=m_aContextMenu)
				{
					if(m_aContextMenu!=null)
					{
						m_aContextMenu.Popup -= m_aContextMenuPopupEventHandler;
					}
					m_aContextMenu = value; 
					if(m_aContextMenu!=null)
					{
						m_aContextMenu.Popup += m_aContextMenuPopupEventHandler;
					}
					base.ContextMenu = m_aContextMenu;
				}
			}
		}

		#endregion

		public int	ItemCount
		{
			get
			{
				return m_vItemList.Count;
			}
		}
		/// <summary>
		/// Accepts any value without a range check, and -1 means no selection. While Operational
		/// only the old and new rows are repainted and the new row is scrolled into view. In the
		/// Update state only the field changes. SelectedIndexChanged fires in both states.
		/// </summary>
		public int	SelectedIndex
		{
			get
			{
				return m_nSelectedIndex;
			}
			set
			{
				if(m_nSelectedIndex != value)
				{
					if(m_nState == TelvolixListViewState.Operational)
					{
						// We just need to invalidate the old and new selection
						if(m_nSelectedIndex>=0)
						{
							InvalidateItem(m_nSelectedIndex);
						}
						m_nSelectedIndex = value;
						if(m_nSelectedIndex>=0)
						{
							InvalidateItem(m_nSelectedIndex);
						}
						if(m_nSelectedIndex>=0)
						{
							EnsureVisible(m_nSelectedIndex);
						}
					}
					else
					{
						m_nSelectedIndex = value;
					}
					OnSelectedIndexChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Returns null when nothing is selected, otherwise the item stored at the selected index.
		/// </summary>
		public TelvolixListViewItem SelectedItem
		{
			get
			{
				if(m_nSelectedIndex<0)
				{
					return null;
				}
				return (TelvolixListViewItem) m_vItemList[m_nSelectedIndex];
			}
		}
		/// <summary>
		/// The scroll bar's Value is the top visible item. Assigning it raises ValueChanged, which
		/// repaints at once.
		/// </summary>
		public int TopItem
		{
			get
			{
				return m_aScrollBar.Value;
			}
			set
			{
				// Values above Maximum are clamped, e.g. with 10 items Maximum is 9, so setting 15
				// stores 9.
				int nItem = value>m_aScrollBar.Maximum?m_aScrollBar.Maximum:value;
				// Only set if it is really different
				if(m_aScrollBar.Value!=nItem)
				{
					m_aScrollBar.Value = nItem;
				}
			}
		}

		/// <summary>
		/// Turning the gradient off here matters because OnPaintBackground checks the gradient
		/// before the image.
		/// </summary>
		public Image BackImage
		{
			get
			{
				return m_aBackImage;
			}
			set
			{
				if(value!=m_aBackImage)
				{
					m_aBackImage=value;
					m_fBackGradient = false;
					if(m_aGradient!=null)
					{
						m_aGradient.Dispose();
						m_aGradient=null;
					}
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Repaints only when an image is set, because the origin affects image tiling alone.
		/// </summary>
		public TelvolixOrigin BackImageOrigin
		{
			get
			{
				return m_nBackImageOrigin;
			}
			set
			{
				if(value!=m_nBackImageOrigin)
				{
					m_nBackImageOrigin = value;
					if(m_aBackImage!=null)
					{
						Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// Stretch draws the image once over the whole client area instead of tiling it; it
		/// repaints only when an image is set.
		/// </summary>
		public bool BackImageStretch
		{
			get
			{
				return m_fBackImageStretch;
			}
			set
			{
				if(value!=m_fBackImageStretch)
				{
					m_fBackImageStretch = value;
					if(m_aBackImage!=null)
					{
						Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// The gradient runs from AlternateBackColor to BackColor and takes priority over
		/// BackImage. Turning it off frees the cached gradient.
		/// </summary>
		public bool BackGradient
		{
			get
			{
				return m_fBackGradient;
			}
			set
			{
				if(value!=m_fBackGradient)
				{
					m_fBackGradient = value;
					if(m_fBackGradient==false && m_aGradient!=null)
					{
						m_aGradient.Dispose();
						m_aGradient=null;
					}
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Fills odd-indexed rows when there is neither an image nor a gradient, and also serves as
		/// the gradient's first colour.
		/// </summary>
		public Color AlternateBackColor
		{
			get
			{
				return m_tAlternateBackColor;
			}
			set
			{
				if(value!=m_tAlternateBackColor)
				{
					m_tAlternateBackColor = value; 
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Only the selected row uses this colour, so only that row is repainted.
		/// </summary>
		public Color SelectedBackColor
		{
			get
			{
				return m_tSelectedBackColor;
			}
			set
			{
				if(value!=m_tSelectedBackColor)
				{
					m_tSelectedBackColor = value; 
					if(m_nSelectedIndex>=0)
					{
						InvalidateItem(m_nSelectedIndex);
					}
				}
			}
		}
		public Color SelectedForeColor
		{
			get
			{
				return m_tSelectedForeColor;
			}
			set
			{
				if(value!=m_tSelectedForeColor)
				{
					m_tSelectedForeColor = value; 
					if(m_nSelectedIndex>=0)
					{
						InvalidateItem(m_nSelectedIndex);
					}
				}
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
				if(value!=m_tDividerColor)
				{
					m_tDividerColor = value; 
					Invalidate();
				}
			}
		}
		/// <summary>
		/// A lower bound on the row height computed in _Layout; Layout does nothing until
		/// SetupComplete has run.
		/// </summary>
		public int MinItemHeight
		{
			get
			{
				return m_nMinItemHeight;
			}
			set
			{
				if(value!=m_nMinItemHeight)
				{
					m_nMinItemHeight = value;
					Layout();
				}
			}
		}
		/// <summary>
		/// Space above the first cell line, used both in drawing and in _GetCellAt when hit testing
		/// a row.
		/// </summary>
		public int PaddingTop
		{
			get
			{
				return m_nPaddingTop;
			}
			set
			{
				if(value!=m_nPaddingTop)
				{
					m_nPaddingTop=value;
					Layout();
				}
			}
		}
		public int PaddingBottom
		{
			get
			{
				return m_nPaddingBottom;
			}
			set
			{
				if(value!=m_nPaddingBottom)
				{
					m_nPaddingBottom=value;
					Layout();
				}
			}
		}
		/// <summary>
		/// Drawn only while the list is empty, so the setter repaints only in that case.
		/// </summary>
		public string EmptyListText
		{
			get
			{
				return m_sEmptyListText;
			}
			set
			{
				if(value!=m_sEmptyListText)
				{
					m_sEmptyListText=value;
					if(m_vItemList.Count==0)
					{
						Invalidate();
					}
				}
			}
		}

		#endregion
		
		#region Cells layout

		/// <summary>
		/// The returned index is also the slot an item uses for this cell's text (aItem[nCell]).
		/// CreateItem sizes items by the cell count at the moment it is called.
		/// </summary>
		public int AddCell(TelvolixListViewCell aCell)
		{
			aCell.SetListView(this);
			return m_vCellList.Add(aCell);
		}
		/// <summary>
		/// The returned index is what an item's IconIndex refers to when the item has no Icon of
		/// its own.
		/// </summary>
		public int AddIcon(Icon aIcon)
		{
			return m_vIconList.Add(aIcon);
		}

		/// <summary>
		/// Forces the last cell to end a line so every row is closed, then counts LineBreak cells
		/// into m_nCellLines. E.g. cells A, B(LineBreak), C, D give D a break, so there are 2
		/// lines. It then enters Operational and lays out.
		/// </summary>
		public void SetupComplete()
		{
			if(m_vCellList.Count>0)
			{
				TelvolixListViewCell aCell = (TelvolixListViewCell) m_vCellList[m_vCellList.Count-1];
				aCell.Flags |= TelvolixListViewCellFlags.LineBreak;
			}
			
			foreach(TelvolixListViewCell c in m_vCellList)
			{
				if((c.Flags & TelvolixListViewCellFlags.LineBreak)!=0)
				{
					m_nCellLines++;
				}
			}
			m_nState = TelvolixListViewState.Operational;
			Layout();
		}

		#endregion
		
		#region Items

		/// <summary>
		/// Leaving Operational stops selection changes from repainting and stops layout. The live
		/// internal list is returned for the caller to edit directly, and every item's index stays
		/// -1 until EndUpdate.
		/// </summary>
		public IList BeginUpdate()
		{
			m_nState = TelvolixListViewState.Update;
			int nCount = m_vItemList.Count;
			for(int nIndex = 0; nIndex<nCount; nIndex++)
			{
				TelvolixListViewItem aItem = (TelvolixListViewItem) m_vItemList[nIndex];
				aItem.SetIndex(-1);
			}
			return m_vItemList;
		}
		/// <summary>
		/// Renumbers the items in list order and sets the scroll maximum to count-1, or 0 when
		/// empty.
		/// </summary>
		public void EndUpdate()
		{
			int nCount = m_vItemList.Count;
			for(int nIndex = 0; nIndex<nCount; nIndex++)
			{
				TelvolixListViewItem aItem = (TelvolixListViewItem) m_vItemList[nIndex];
				aItem.SetIndex(nIndex);
			}
			m_aScrollBar.Maximum = nCount>0?nCount-1:0;
			
			// Drops a selection that now points past the end, e.g. index 4 after the list shrinks
			// to 3 items. The state is still Update here, so nothing repaints.
			if(m_nSelectedIndex>nCount-1)
			{
				SelectedIndex = -1;
			}
			else if(m_nSelectedIndex>=0)
			{
				// Uses the LargeChange from the previous layout, since _Layout runs only
				// afterwards.
				EnsureVisible(m_nSelectedIndex);
			}
			
			
			m_nState = TelvolixListViewState.Operational;
			Layout();
			// Raised even when the selection did not change, so listeners re-read it after every
			// update.
			OnSelectedIndexChanged(EventArgs.Empty);
		}
		/// <summary>
		/// The selection is cleared first, while the control is still Operational, so the old row
		/// repaints. Layout then hides the scroll bar because no items remain.
		/// </summary>
		public void Clear()
		{
			SelectedIndex = -1;
			m_vItemList.Clear();
			m_aScrollBar.Maximum = 0;
			Layout();
		}

		/// <summary>
		/// Only creates an item with one text slot per cell; it is not added to the list.
		/// </summary>
		public TelvolixListViewItem CreateItem()
		{
			return new TelvolixListViewItem(this, m_vCellList.Count);
		}

		public TelvolixListViewItem GetItem(int nItemIndex)
		{
			return (TelvolixListViewItem) m_vItemList[nItemIndex];
		}

		#endregion

		#region Misc functions

		/// <summary>
		/// Only rows inside the visible window are invalidated. E.g. top 10, row height 20, item 12
		/// gives y = (12-10)*20 = 40.
		/// </summary>
		public void	InvalidateItem(int nItemIndex)
		{
			if(m_nState!=TelvolixListViewState.Operational)
			{
				return;
			}
			int nFirst = TopItem;
			if(nItemIndex>=nFirst && nItemIndex<nFirst+m_nVisibleItems)
			{
				int x = 0; 
				int y = (nItemIndex-nFirst)*m_nItemHeight;
				Invalidate(new Rectangle(x,y, m_nItemWidth, m_nItemHeight)); 
			}
		}

		/// <summary>
		/// LargeChange holds the count of fully visible rows. E.g. top 0, LargeChange 5, item 7
		/// gives TopItem = 7-5+1 = 3, so item 7 becomes the last full row.
		/// </summary>
		public void EnsureVisible(int nItemIndex)
		{
			int nFirst = TopItem;
			int nLast = nFirst+(m_aScrollBar.LargeChange-1);
			if(nItemIndex< nFirst)
			{
				TopItem = nItemIndex;
			}
			else if(nItemIndex> nLast)
			{
				TopItem = nItemIndex-m_aScrollBar.LargeChange+1;
			}
		}

		#endregion
		
		#region Selection

		/// <summary>
		/// Both this and SelectLast return false on an empty list without raising a fail event.
		/// </summary>
		public bool SelectFirst()
		{
			if(m_vItemList.Count==0)
			{
				return false;
			}
			SelectedIndex = 0;
			return true;
		}
		public bool SelectLast()
		{
			if(m_vItemList.Count==0)
			{
				return false;
			}
			SelectedIndex = m_vItemList.Count-1;
			return true;
		}
		/// <summary>
		/// With no selection, the top visible item is selected rather than item 0. SelectPrevious
		/// below follows the same rule.
		/// </summary>
		public bool SelectNext()
		{
			if(m_vItemList.Count>0)
			{
				if(m_nSelectedIndex==-1)
				{
					SelectedIndex = TopItem;
					return true;
				}
				else if(m_nSelectedIndex < m_vItemList.Count-1)
				{
					SelectedIndex = m_nSelectedIndex+1;
					return true;
				}
			}
			OnSelectNextFail(EventArgs.Empty);
			return false;
		}
		public bool SelectPrevious()
		{
			if(m_vItemList.Count>0)
			{
				if(m_nSelectedIndex==-1)
				{
					SelectedIndex = TopItem;
					return true;
				}
				else if(m_nSelectedIndex > 0)
				{
					SelectedIndex = m_nSelectedIndex-1;
					return true;
				}
			}
			OnSelectPreviousFail(EventArgs.Empty);
			return false;
		}

		#endregion

		#region Layout

		/// <summary>
		/// The flag makes _CheckLayout run even when the size has not changed.
		/// </summary>
		public void Layout()
		{
			m_fMustLayout = true;
			_CheckLayout();
		}

		/// <summary>
		/// Each call must be matched by ResumeLayout; any pending layout runs once the count drops
		/// back to zero.
		/// </summary>
		public void SuspendLayout()
		{
			m_nLayoutSuspendCount++;
		}

		public void ResumeLayout()
		{
			m_nLayoutSuspendCount--;
			_CheckLayout();
		}

		#endregion

		#region Background (gradient, image...)

		/// <summary>
		/// Gradient, then image, then the default background, in that order of priority.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int nWidth = Width;
			int nHeight = Height;

			if(m_fBackGradient)
			{
				TelvolixGradient aBackgroundGradient = _GetGradient(nWidth, nHeight);
				aBackgroundGradient.Paint(g,0,0);
		}
			else if(m_aBackImage!=null)
		{
				if(m_fBackImageStretch)
				{
					g.DrawImage(m_aBackImage, 
						new Rectangle(0,0,nWidth,nHeight), 
						new Rectangle(0, 0, m_aBackImage.Width, m_aBackImage.Height), 
						GraphicsUnit.Pixel);
		}
		else
		{
					int nDrawHorizontalOrigin;
					int nDrawHorizontalIncrement; 
					// Default and BottomLeft tile from the left edge rightwards, and any other
					// origin from the right edge leftwards.
					if(m_nBackImageOrigin == TelvolixOrigin.Default || m_nBackImageOrigin == TelvolixOrigin.BottomLeft)
			{
						nDrawHorizontalOrigin=0;
						nDrawHorizontalIncrement=m_aBackImage.Width;
					}
					else
					{
						nDrawHorizontalOrigin=nWidth-m_aBackImage.Width;
						nDrawHorizontalIncrement=-m_aBackImage.Width;
					}

					int nDrawVerticalOrigin;
					int nDrawVerticalIncrement; 
					// Default and TopRight tile from the top downwards, and any other origin from
					// the bottom upwards.
					if(m_nBackImageOrigin == TelvolixOrigin.Default || m_nBackImageOrigin == TelvolixOrigin.TopRight)
			{
						nDrawVerticalOrigin=0;
						nDrawVerticalIncrement=m_aBackImage.Height;
					}
					else
					{
						nDrawVerticalOrigin=nHeight-m_aBackImage.Height;
						nDrawVerticalIncrement=-m_aBackImage.Height;
					}
					
					// Tiles continue while any part is inside. E.g. width 100, image 30, right
					// origin: x = 70, 40, 10, -20, stopping at -50.
					for(int nDrawHorizontal=nDrawHorizontalOrigin; 
						nDrawHorizontal<nWidth && nDrawHorizontal>-m_aBackImage.Width;
						nDrawHorizontal+=nDrawHorizontalIncrement)
			{
						for(int nDrawVertical=nDrawVerticalOrigin; 
							nDrawVertical<nHeight && nDrawVertical>-m_aBackImage.Height;
							nDrawVertical+=nDrawVerticalIncrement)
			{
							g.DrawImage(m_aBackImage, nDrawHorizontal, nDrawVertical);
						}
					}
				}
			}
			else
			{
				base.OnPaintBackground(e);
			}
		}

		#endregion

		#region Paint
		
		/// <summary>
		/// Text is drawn through a GDI device context and fills through Graphics. The context is
		/// released on both exit paths.
		/// </summary>
		protected override void	OnPaint(PaintEventArgs e)
		{
            // Dirty fix. It calls 0 otherwise when deleting the item with delete
			if((m_tRegularFont.HFont==IntPtr.Zero) ||
			   (m_tBoldFont.HFont==IntPtr.Zero))
			{
				return;
			}
			
			TelvolixDC tDC;
			tDC=m_tWin32.GetDC();
			tDC.SetBkMode(TelvolixDC.TRANSPARENT);
			if(m_vItemList.Count == 0)
			{
				if(m_sEmptyListText!=null)
				{
					Rectangle aClientRectangleEmpty = new Rectangle(TelvolixDC.ScaleX(8), TelvolixDC.ScaleY(8), Width-TelvolixDC.ScaleX(16), Height-TelvolixDC.ScaleY(16));
					tDC.SelectFont(m_tRegularFont);
					tDC.SetTextColor(ForeColor);
					tDC.DrawText(m_sEmptyListText, aClientRectangleEmpty, 16);		
		}
				tDC.Release(m_tWin32.HWnd);
				return;
			}

			Graphics g = e.Graphics;
			// Only rows that intersect the clip rectangle are drawn, but nTop still advances for
			// every row so positions stay right.
			int nClipTop = e.ClipRectangle.Top;
			int nClipBottom = e.ClipRectangle.Bottom;
			int nLeft = 0;
			int nTop = 0;
			int nFirst = m_aScrollBar.Value;
			// m_nVisibleItems counts a partly visible last row, and the count is capped at the
			// number of items.
			int nLast = Math.Min(nFirst + m_nVisibleItems, m_vItemList.Count);
			bool fSelected = false;
			// NoBack -> assign BackColor  
			bool fAlternateBackColor = m_aBackImage==null&&
				m_fBackGradient == false && 
				m_tAlternateBackColor != BackColor;

			SolidBrush tAlternateBackgroundBrush=null;
			if(fAlternateBackColor)
			{
				tAlternateBackgroundBrush = new SolidBrush(m_tAlternateBackColor);
			}

			for(int nIndex = nFirst; nIndex < nLast; nIndex++)
			{
				// Paint Selected item
				if(nTop<nClipBottom && nTop + m_nItemHeight > nClipTop)
				{
					fSelected = (nIndex==m_nSelectedIndex);
				
					// The selected fill replaces the stripe, and _DrawCells then skips per-cell
					// text backgrounds for this row.
					if(fSelected)
					{
						SolidBrush tSelectedBackBrush = new SolidBrush(m_tSelectedBackColor);
						g.FillRectangle(tSelectedBackBrush, nLeft, nTop, m_nItemWidth, m_nItemHeight);  
						tSelectedBackBrush.Dispose();
					}
					else if(fAlternateBackColor && (nIndex%2)==1)
					{
						g.FillRectangle(tAlternateBackgroundBrush, nLeft, nTop, m_nItemWidth, m_nItemHeight);  
			}

					TelvolixListViewItem aItem = (TelvolixListViewItem) m_vItemList[nIndex];

					_DrawCells(g, tDC, aItem, nLeft, nTop, fSelected);

					// Draw the divider line.
					Pen aDividerPen=null;

					// An item's own divider colour overrides the control's; an Empty or
					// Transparent colour means no line. The line sits on the row's last pixel row.
					if(aItem.DividerColor!=Color.Empty && aItem.DividerColor!=Color.Transparent)
					{
						aDividerPen = new Pen(aItem.DividerColor);
					}
					else if(m_tDividerColor!=Color.Empty && m_tDividerColor!=Color.Transparent)
					{
						aDividerPen = new Pen(m_tDividerColor);
					}
					if(aDividerPen != null)
					{
						int y = nTop+m_nItemHeight-1;
						g.DrawLine(aDividerPen, nLeft, y, nLeft+m_nItemWidth-1, y);
						aDividerPen.Dispose();
				}
			}
				// Next Item
				nTop+= m_nItemHeight;
			}

			if(tAlternateBackgroundBrush != null)
			{
				tAlternateBackgroundBrush.Dispose();
				tAlternateBackgroundBrush = null;
			}
			tDC.Release(m_tWin32.HWnd);
		}

		#endregion

		#region Event handling

		/// <summary>
		/// Selects the item under the mouse at popup time, or clears the selection when the pointer
		/// is over no item.
		/// </summary>
		void ContextMenu_Popup (object sender, EventArgs e)
		{
			Point aClientMousePos = PointToClient(TelvolixWin32.MousePosition);
			int nItemIndex = _GetItemAt(aClientMousePos.X, aClientMousePos.Y);
			SelectedIndex = nItemIndex;
			OnTouched(EventArgs.Empty);
			OnContextMenuPopup(EventArgs.Empty);
			OnTouched(EventArgs.Empty);
		}

		/// <summary>
		/// Update forces the repaint to happen immediately rather than on a later paint message.
		/// </summary>
		private void ScrollBar_ValueChanged (object sender, EventArgs e)
		{
			Invalidate();
			Update();
			OnTouched(EventArgs.Empty);
		}

		/// <summary>
		/// _CheckLayout compares the new size with the size of the last layout and re-lays out only
		/// when they differ.
		/// </summary>
		protected override void	OnResize(EventArgs e)
		{
			_CheckLayout();
			base.OnResize (e);
		}

		/// <summary>
		/// Only the left button captures the mouse and selects, so a drag keeps tracking outside
		/// the control.
		/// </summary>
		protected override void	OnMouseDown(MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				m_fMouseDown = true;
				Capture = true;
				m_nMouseDownX = e.X;
				m_nMouseDownY = e.Y;

				int nItemIndex = _GetItemAt(m_nMouseDownX, m_nMouseDownY);
				this.SelectedIndex = nItemIndex;
			}
			base.OnMouseDown (e);
			OnTouched(EventArgs.Empty);
		}

		/// <summary>
		/// While the left button is held the selection follows the pointer, and positions outside
		/// the item area select -1.
		/// </summary>
		protected override void	OnMouseMove(MouseEventArgs e)
		{
			if(m_fMouseDown)
			{
				m_nMouseDownX = e.X;
				m_nMouseDownY = e.Y;

				int nItemIndex = _GetItemAt(m_nMouseDownX, m_nMouseDownY);
				this.SelectedIndex = nItemIndex;
			}
			base.OnMouseMove (e);
			OnTouched(EventArgs.Empty);
		}

		/// <summary>
		/// Ends the drag started in OnMouseDown and releases the mouse capture.
		/// </summary>
		protected override void	OnMouseUp(MouseEventArgs e)
		{
			if(m_fMouseDown)
			{
				m_fMouseDown = false;
				Capture = false;
			}
			base.OnMouseUp (e);
		}

        /// <summary>
        /// Focus lets the arrow keys work after a click. The cell is found from the last press or
        /// drag position, and it can be -1 when that point lies in no cell.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Focus();
            if (m_fMouseDown && SelectedIndex >= 0)
            {
                int nItemCell = _GetCellAt(m_nMouseDownX, m_nMouseDownY);
                CellClickEventArgs aCellClickEventArgs = new CellClickEventArgs(SelectedIndex, nItemCell, false);
                OnCellClick(aCellClickEventArgs);
                if (aCellClickEventArgs.Handled == false)
                {
                    OnItemActivate(EventArgs.Empty);
                }
            }
            base.OnClick(e);
        }


        /// <summary>
        /// Up and Down step one item, while Left and Right jump to the first and last item. Enter
        /// activates only when something is selected. Touched follows every key, handled or not.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Up	:
				{
					SelectPrevious();
					e.Handled = true;
					break;
				}
				case Keys.Down	:
				{
					SelectNext();
					e.Handled = true;
					break;
				}
				case Keys.Left	:
				{
					SelectFirst();
					e.Handled = true;
					break;
				}
				case Keys.Right	:
				{
					SelectLast();
					e.Handled = true;
					break;
				}
				case Keys.Enter :
				{
					if(m_nSelectedIndex>=0)
					{
						OnItemActivate(EventArgs.Empty);
						e.Handled = true;
					}
					break;
				}
			}
			base.OnKeyDown (e);
			OnTouched(EventArgs.Empty);
		}
		#endregion

		#region Internal functions

		/// <summary>
		/// Measured once from "X" in the current Font, then cached; 0 means not yet measured.
		/// </summary>
		int _GetFontHeight()
		{
			if(m_nFontHeight==0)
			{
				using(Graphics g = CreateGraphics())
				{
					SizeF aStringSize = g.MeasureString("X", Font);
					m_nFontHeight = (int) aStringSize.Height;
				}
			}
			return m_nFontHeight;
		}

		/// <summary>
		/// One gradient is cached and reused, and its size and colours are refreshed on each call
		/// so resizes and colour changes show up.
		/// </summary>
		TelvolixGradient _GetGradient(int nGradientWidth, int nGradientHeight)
		{
			if(m_aGradient == null)
			{
				m_aGradient = new TelvolixGradient();
				m_aGradient.Mode = TelvolixGradientMode.Horizontal;
			}
			m_aGradient.Width = nGradientWidth;
			m_aGradient.Height = nGradientHeight;
			m_aGradient.FirstColor = m_tAlternateBackColor;
			m_aGradient.SecondColor = BackColor;
			return m_aGradient;
		}

		/// <summary>
		/// nTextTop starts below the top padding and moves down one font height after each
		/// LineBreak cell, so the cells between breaks share a text line.
		/// </summary>
		void _DrawCells(Graphics g, TelvolixDC tDC, TelvolixListViewItem aItem, int nLeft, int nTop, bool fSelected)
		{
			int nTextTop = nTop + m_nPaddingTop;
			int nFontHeight = _GetFontHeight();

			for(int nCell = 0, nCount=m_vCellList.Count; nCell<nCount; nCell++)
			{
				TelvolixListViewCell aCell = (TelvolixListViewCell) m_vCellList[nCell];
				int nCellLeft = nLeft+aCell.Left;
				int nCellWidth = aCell.Width;
				
				if((aCell.Flags & TelvolixListViewCellFlags.Icon) !=0)
				{
					Icon aIcon = aItem.Icon;
					// An item's own Icon wins; otherwise a non-negative IconIndex selects from the
					// icons added with AddIcon.
					if(aIcon==null && aItem.IconIndex>=0)
					{
						aIcon = (Icon) m_vIconList[aItem.IconIndex];
					}
					if(aIcon!=null)
					{
						g.DrawIcon(aIcon, nCellLeft, nTextTop+TelvolixDC.ScaleY(1));
						if(m_aOverlayIcon!=null)
						{
							g.DrawIcon(m_aOverlayIcon, nCellLeft, nTextTop+TelvolixDC.ScaleY(1));
						}
					}
				}
				else
				{
					TelvolixListViewText aCellText = aItem[nCell];
					string sText = aCellText.Text;

					if(sText!=null && sText != "")
					{
						// Text is shortened to fit the cell width, using the font that matches the
						// cell's style.
						sText = TelvolixGraphics.TruncateText(g, sText, aCellText.FontStyle==FontStyle.Bold?BoldFont:Font, nCellWidth, true);

						int nTextLeft=0;
						int nTextAlign = 0;  
						// The x position is the reference point for the matching TA_ alignment:
						// left edge, centre or right edge of the cell.
						switch(aCell.Alignment)
						{
							case ContentAlignment.TopLeft	: 
							{
								nTextLeft = nCellLeft;
								nTextAlign = TelvolixDC.TA_LEFT;
								break;
							}
							case ContentAlignment.TopCenter	: 
							{
								nTextLeft = nCellLeft + nCellWidth/2;
								nTextAlign = TelvolixDC.TA_CENTER;
								break;
							}
							case ContentAlignment.TopRight	: 
							{
								nTextLeft = nCellLeft + nCellWidth;
								nTextAlign = TelvolixDC.TA_RIGHT;
								break;
							}
						}

						// Text background color
						int	nTextFlag = TelvolixDC.ETO_CLIPPED;
						// A cell background colour is drawn opaquely only on unselected rows, so
						// the selection fill shows through on selected ones.
						if(!fSelected && aCellText.BackColor!=Color.Empty)
						{
							nTextFlag |= TelvolixDC.ETO_OPAQUE;
							tDC.SetBkColor(aCellText.BackColor);
						}
						// Text color
						Color aTextColor;
						// Colour priority: selected colour, then the cell's own colour, then the
						// control's ForeColor.
						if(fSelected)
						{	
							aTextColor = m_tSelectedForeColor;
						}
						else if(aCellText.ForeColor!=Color.Empty)
						{
							aTextColor = aCellText.ForeColor;
						}
						else
						{
							aTextColor = ForeColor;
						}

						// The clip rectangle is one font height tall, so text cannot spill into
						// the next cell line.
						Rectangle tClipRectangle = new Rectangle(nCellLeft, nTextTop, nCellWidth, nFontHeight);
						tDC.SelectFont(aCellText.FontStyle==FontStyle.Bold?m_tBoldFont:m_tRegularFont);
						tDC.SetTextAlign(nTextAlign);
						tDC.SetTextColor(aTextColor);
						tDC.ExtTextOut(nTextLeft, nTextTop, nTextFlag, tClipRectangle, sText);
					}
				}
				
				if((aCell.Flags & TelvolixListViewCellFlags.LineBreak)!=0)
				{
					nTextTop+=nFontHeight;
				}
			}
		}

		/// <summary>
		/// Does nothing while suspended or before SetupComplete. Raising the suspend count during
		/// _Layout stops any layout request made from inside it from recursing.
		/// </summary>
		void _CheckLayout()
		{
			if(m_nLayoutSuspendCount>0 || m_nState!=TelvolixListViewState.Operational)
			{
				return;
			}

			int nWidth = Width;
			int nHeight = Height;
			if(m_nLayoutWidth!=nWidth || m_nLayoutHeight!=nHeight || m_fMustLayout)
			{
				m_nLayoutSuspendCount++;
				_Layout(nWidth, nHeight);
				m_nLayoutWidth=nWidth;
				m_nLayoutHeight=nHeight;
				m_fMustLayout=false;
				m_nLayoutSuspendCount--;
			}
		}
		/// <summary>
		/// Row height is the maximum of padTop + lines*font + padBottom + ScaleY(1) and
		/// MinItemHeight. E.g. pads 2 and 3, font 13, 2 lines, scale 1 gives 32.
		/// </summary>
		void _Layout(int nWidth, int nHeight)
		{
			// Compute Vertical Layout
			int nFontHeight = _GetFontHeight();
			// Compute item height
			int nItemHeight = Math.Max(m_nPaddingTop + m_nCellLines*nFontHeight + m_nPaddingBottom + TelvolixDC.ScaleY(1), m_nMinItemHeight);
			int nItemWidth;
			
			// Counts full rows only. E.g. height 100 and row 32 give 3, which EnsureVisible relies
			// on through LargeChange.
			int nVisibleItems = nHeight/nItemHeight;

			m_aScrollBar.LargeChange = nVisibleItems;
			if(nVisibleItems<m_vItemList.Count)
			{
				// The bar sits one pixel past the right edge and overhangs top and bottom by one,
				// so rows lose one pixel less than the bar's width.
				m_aScrollBar.Bounds = new Rectangle(nWidth-g_nScrollBarWidth+1, -1, g_nScrollBarWidth, nHeight+2);
				m_aScrollBar.Visible = true;
				nItemWidth = nWidth-g_nScrollBarWidth+1;
			}
			else
			{
				m_aScrollBar.Visible = false;
				nItemWidth = nWidth;
			}
			// Rounds up to include a partly visible row; with the same numbers, (100+31)/32 = 4.
			m_nVisibleItems=(nHeight+(nItemHeight-1)) / nItemHeight;

			_LayoutCellWidths(nItemWidth);
			
			m_nItemWidth = nItemWidth;
			m_nItemHeight = nItemHeight;

			Invalidate();
		}

		/// <summary>
		/// The first pass resets each cell to its preferred width and gives the positive leftover
		/// on each line to that line's last AutoStretch cell. E.g. width 200 with cells 50 and 80
		/// (indent 10, stretch) leaves 60, so the stretch cell becomes 140.
		/// </summary>
		private void _LayoutCellWidths(int nItemWidth)
		{
			int nRemain = nItemWidth;
			TelvolixListViewCell aLastStretch = null;

			for(int nCell = 0; nCell<m_vCellList.Count; nCell++)
			{
				TelvolixListViewCell aCell = (TelvolixListViewCell) m_vCellList[nCell];
				aCell.SetWidth(aCell.PreferredWidth);
				nRemain -= aCell.Width+aCell.Indent;
				if((aCell.Flags & TelvolixListViewCellFlags.AutoStretch) !=0)
				{
					aLastStretch = aCell;
				}

				// Reset the remain at the end of the line.
				if((aCell.Flags & TelvolixListViewCellFlags.LineBreak) !=0)
				{
					if(aLastStretch!=null && nRemain>0)
					{
						aLastStretch.SetWidth(aLastStretch.Width+nRemain);
					}
					nRemain = nItemWidth;
					aLastStretch = null;
				}
			}		
			// Then the second loop: Define the horitzontal of each cells
			int nLeft = 0;
			// The second pass sets each cell's left edge as the running total of indents and
			// widths, starting again at 0 after each line break.
			for(int nCell = 0; nCell<m_vCellList.Count; nCell++)
			{
				TelvolixListViewCell aCell = (TelvolixListViewCell) m_vCellList[nCell];
				nLeft += aCell.Indent;
				aCell.SetLeft(nLeft);
				nLeft += aCell.Width;

				if((aCell.Flags & TelvolixListViewCellFlags.LineBreak) !=0)
				{
					nLeft = 0;
				}
			}
		}

		/// <summary>
		/// Given a coordinate in the client area of TelvolixListView, return the item at specified location.
		/// </summary>
		/// <param name="x">Coordinate from the left of the client area.</param>
		/// <param name="y">Coordinate from top of the client area.</param>
		/// <returns>Index of line at point. Index will be -1 if coordinates are outside of the
		/// client area or in an empty region of the window at the bottom of the list.</returns>
		int _GetItemAt(int x, int y)
		{
			// check if X outside of client area
			if(x<0 || y<0 || x>=m_nItemWidth)
			{
				return -1;
			}

			// The row under y is offset from the top item. E.g. top 5, row height 20, y 45 gives
			// 5+2 = 7, and -1 is returned when that is past the last item.
			int nLine = TopItem + y/m_nItemHeight;
			if(nLine >= ItemCount)
			{
				return -1;
			}
			return nLine;
		}

		int _GetCellAt(int x, int y)
		{
			// The remainder gives the position within a row; a point in the top padding counts as
			// the first cell line.
			int nY = y % m_nItemHeight;

			// Find the cell line we're on. First line for Y less than padding.
			int nCellLine;
			if (nY < m_nPaddingTop)
			{
				nCellLine = 0;
			}
			else
			{
				nCellLine = (nY - m_nPaddingTop) / this._GetFontHeight();
			}


			for (int nCell = 0; nCell < m_vCellList.Count; nCell++)
			{
				TelvolixListViewCell aCell = (TelvolixListViewCell)m_vCellList[nCell];

				if (nCellLine == 0)
				{
					if (x >= aCell.Left && x < aCell.Left + aCell.Width)
					{
						return nCell;
					}
				}
				else if ((aCell.Flags & TelvolixListViewCellFlags.LineBreak) != 0)
				{
					nCellLine--;
				}
			}
			return -1;
		}

		#endregion

		#region Private Attributes
		
		/// <summary>
		/// Shared by every instance and set once by the static constructor.
		/// </summary>
		private static int		g_nScrollBarWidth;
		
		/// <summary>
		/// Only Operational allows layout, row repaints and scrolling the selection into view.
		/// </summary>
		private TelvolixListViewState	m_nState;
		private ArrayList			m_vCellList;
		/// <summary>
		/// The number of cell lines per row, counted in SetupComplete and used in _Layout.
		/// </summary>
		private int					m_nCellLines;
		private ArrayList			m_vIconList;


        private Image           m_aBackImage = null;
        private TelvolixOrigin     m_nBackImageOrigin = TelvolixOrigin.Default;
        private bool            m_fBackImageStretch = false;
		private bool			m_fBackGradient = false;
		private TelvolixGradient	m_aGradient = null;

		private Color			m_tAlternateBackColor;
		private Color			m_tSelectedBackColor;
		private Color			m_tSelectedForeColor;
		private Color			m_tDividerColor;
		private int				m_nMinItemHeight = 0;
		private int				m_nPaddingTop = 0;
		private int				m_nPaddingBottom = 0;
		private string          m_sEmptyListText = null;

		private ArrayList		m_vItemList;
		/// <summary>
		/// The selected index, or -1 when nothing is selected.
		/// </summary>
		private int				m_nSelectedIndex;
		private VScrollBar		m_aScrollBar;

		/// <summary>
		/// The last press or drag position, which OnClick uses to find the clicked cell.
		/// </summary>
		private int				m_nMouseDownX;
		private int				m_nMouseDownY;
		private bool			m_fMouseDown;

		private ContextMenu		m_aContextMenu=null;
		private EventHandler	m_aContextMenuPopupEventHandler=null;

		private TelvolixWin32		m_tWin32;

		private Font			m_aRegularFont=null;
		private Font			m_aBoldFont=null;
        /// <summary>
        /// Handles for GDI text drawing; OnPaint returns early when either handle is zero.
        /// </summary>
        private TelvolixFont       m_tRegularFont;
        private TelvolixFont       m_tBoldFont;
	
		private int				m_nFontHeight;
		
		/// <summary>
		/// The layout suspension depth; _CheckLayout returns while it is above zero.
		/// </summary>
		private int				m_nLayoutSuspendCount;
		/// <summary>
		/// The size at the last layout, compared in _CheckLayout to detect resizes.
		/// </summary>
		private int				m_nLayoutWidth;
		private int				m_nLayoutHeight;
		private bool			m_fMustLayout;
		
		/// <summary>
		/// The row count including a partial row, with row width and height set by _Layout and used
		/// for painting and hit testing.
		/// </summary>
		private int				m_nVisibleItems;
		private int				m_nItemWidth;
		private int				m_nItemHeight;
		private Icon			m_aOverlayIcon;

		
		#endregion
	}
}
