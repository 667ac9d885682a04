/*
 * Shows the wallet list as a stack of SwatWalletCell views inside a scroll view, with at most one
 * selected row. ReloadData rebuilds the rows from Source.Wallets, reusing cells by file path and
 * asking the owner through CreateView and RemoveView to make and discard cells. _Layout then
 * stacks the cells with fixed spacing and pins a short list to the top. SwatRowView is a plain
 * view that raises Tapped on mouse up.
 */
using System;
using System.Collections.Generic;

using AppKit;

using CoreGraphics;

using Foundation;

using Galvira.Swat;

namespace Galvira.SuperWallet
{
    class SwatTableView : NSView
    {
        SwatWalletCollection m_aSource;
        public NSScrollView m_aScrollView;
        NSView m_aDocView;

        /// <summary>
        /// Owner-supplied cell factory; ReloadData calls it without a null check for each wallet
        /// that has no cell yet, so it must be set and return a view before the first reload.
        /// </summary>
        public delegate SwatWalletCell? GetViewDelegate(WalletInfo aWallet);
        public GetViewDelegate? CreateView;
        /// <summary>
        /// Called for each cell taken out of the list; it must also be set before any reload that
        /// removes cells.
        /// </summary>
        public delegate void RemoveViewDelegate(SwatWalletCell aWallet);
        public RemoveViewDelegate? RemoveView;

        /// <summary>
        /// Index into Rows, or -1 for no selection.
        /// </summary>
        int m_nSelectedRow = -1;
        /// <summary>
        /// nPADDING separates neighbouring cells; nMARGIN is left below the last cell and above the
        /// first.
        /// </summary>
        nfloat nPADDING = 8; //between views
        nfloat nMARGIN = 16; //at top

        /// <summary>
        /// Cells in display order, index 0 first; matched to wallets by FilePath.
        /// </summary>
        List<SwatWalletCell> Rows = new();

        public SwatTableView(CGRect aRect) : base(aRect)
        {
            m_aScrollView = new Mac.ScrollView(new CGRect(0, 0, aRect.Width, aRect.Height));

            m_aScrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            m_aScrollView.DrawsBackground = false;
            m_aScrollView.HasVerticalScroller = true;
            m_aScrollView.AutohidesScrollers = true;
            // Layer backing is only turned on from Mojave up.
            if (Mac.MacVersion.IsMojaveOrHigher()) m_aScrollView.WantsLayer = true;
            AddSubview(m_aScrollView);

            // The document view starts at this view's size; _Layout resizes it to the stacked
            // cells.
            m_aDocView = new NSView(new CGRect(0, 0, aRect.Width, aRect.Height));
            m_aScrollView.DocumentView = m_aDocView;
        }

        public override void ViewDidEndLiveResize()
        {
            base.ViewDidEndLiveResize();
            _Layout();
        }

        public override void Layout()
        {
            base.Layout();
            _Layout();
        }

        public SwatWalletCollection Source
        {
            get
            {
                return m_aSource;
            }
            set
            {
                m_aSource = value;
            }
        }

        public void ReloadData(bool fForceNewCells = false)
        {
            // The selected wallet is remembered by its WalletInfo object so the selection can
            // follow it to a new index.
            WalletInfo? aSelectedWallet = null;

            if (m_nSelectedRow > -1 && m_nSelectedRow < Rows.Count)
            {
                aSelectedWallet = Rows[m_nSelectedRow].WalletInfo;
            }

            // Forcing new cells discards every existing cell first, so each wallet gets a fresh
            // one from CreateView.
            if (fForceNewCells)
            {
                foreach (SwatWalletCell aCell in Rows)
                {
                    aCell.RemoveFromSuperview();
                    RemoveView!(aCell);
                }
                Rows.Clear();
            }

            var aNewRows = new List<SwatWalletCell>();

            // New rows follow Source order; an existing cell with the same file path is reused,
            // otherwise a cell is created at the document width and added. Each cell is updated
            // either way.
            foreach (WalletInfo aWallet in Source.Wallets)
            {
                SwatWalletCell? aView = _GetCachedView(aWallet.FilePath);
                if (_GetCachedView(aWallet.FilePath) == null)
                {
                    aView = CreateView!(aWallet);
                    aView!.SetFrameSize(new CGSize(m_aDocView.Frame.Width, aView.Frame.Height));
                    m_aDocView.AddSubview(aView);
                }

                aView!.Update();
                aNewRows.Add(aView);
            }

            // Cells whose file path is no longer in Source are removed from the view and handed to
            // RemoveView. For example, rows A, B, C and source B, D keep B, create D and remove A
            // and C.
            var arCellsToRemove = new List<SwatWalletCell>();
            foreach (SwatWalletCell aCell in Rows)
            {
                bool fFound = false;
                foreach (WalletInfo aWallet in Source.Wallets)
                {
                    if (aCell.WalletInfo.FilePath == aWallet.FilePath)
                    {
                        fFound = true;
                    }
                }
                if (!fFound)
                {
                    arCellsToRemove.Add(aCell);
                }
            }

            foreach (SwatWalletCell aCell in arCellsToRemove)
            {
                aCell.RemoveFromSuperview();
                RemoveView!(aCell);
            }

            Rows = aNewRows;

            // Selection is restored by reference equality on WalletInfo; if that wallet is gone
            // the list ends with no selection.
            m_nSelectedRow = -1;

            if (aSelectedWallet != null)
            {
                for (int ix = 0; ix < Rows.Count; ix++)
                {
                    if (Rows[ix].WalletInfo == aSelectedWallet)
                    {
                        m_nSelectedRow = ix;
                    }
                }
            }

            if (m_nSelectedRow > -1)
            {
                SelectRow(m_nSelectedRow, true);
            }

            _Layout();
        }

        void OnCellTapped(object? sender, EventArgs args)
        {
            SwatWalletCell? aCell = sender as SwatWalletCell;
            if (aCell != null) SelectView(aCell);
        }

        public int RowCount
        {
            get
            {
                return Rows.Count;
            }
        }

        public int SelectedRow
        {
            get
            {
                return m_nSelectedRow;
            }
        }

        public int SelectedRowCount
        {
            get
            {
                if (m_nSelectedRow != -1) return 1;
                return 0;
            }
        }

        /// <summary>
        /// An index at or past the end clears the selection. Each cell's Selected flag is set from
        /// the index, then the view is laid out and scrolled; with -1 the scroll does nothing.
        /// </summary>
        public void SelectRow(nint nRow, bool fAnimation)
        {
            if (Rows.Count <= nRow)
            {
                nRow = -1;
                m_nSelectedRow = -1;
            }

            for (int ix = 0; ix < Rows.Count; ix++)
            {
                Rows[ix].Selected = nRow == ix;
                m_nSelectedRow = (int)nRow;
            }
            _Layout();
            ScrollRowToVisible(m_nSelectedRow);
        }

        public void SelectView(SwatWalletCell aSwatWalletCell)
        {
            for (int ix = 0; ix < Rows.Count; ix++)
            {
                if (Rows[ix] == aSwatWalletCell)
                {
                    SelectRow(ix, false);
                }
            }
        }

        public void SelectView(WalletInfo aInfo)
        {
            for (int ix = 0; ix < Rows.Count; ix++)
            {
                if (Rows[ix].WalletInfo == aInfo)
                {
                    SelectRow(ix, false);
                }
            }
        }

        internal SwatWalletCell? GetView(WalletInfo aWalletInfo)
        {
            return _GetCachedView(aWalletInfo.FilePath);
        }

        internal WalletInfo? GetSelectedWallet()
        {
            // Returns null for no selection or an out-of-range index.
            if (Rows.Count < 1 || Rows.Count <= m_nSelectedRow || m_nSelectedRow < 0) return null;
            return Rows[m_nSelectedRow].WalletInfo;
        }

        public void ScrollRowToVisible(nint nRow)
        {
            if (nRow < 0 || nRow >= Rows.Count) return;
            SwatWalletCell aCell = Rows[(int)nRow];
            // Scrolls the document view so the cell's origin point is visible.
            m_aDocView.ScrollPoint(aCell.Frame.Location);
        }

        internal void MoveSelectionUp()
        {
            // With no selection the move starts at row 0, and row 0 stays at 0.
            nint nIndex = 0;
            if (SelectedRowCount > 0) nIndex = SelectedRow;
            if (nIndex > 0) nIndex--;
            SelectRow(nIndex, false);
            Layout();
        }

        internal void MoveSelectionDown()
        {
            // Moves down unless already on the last row; for example with 3 rows, row 1 goes to 2
            // and row 2 stays.
            nint nIndex = 0;
            if (SelectedRowCount > 0) nIndex = SelectedRow;
            if (nIndex <= (RowCount - 2)) nIndex++;
            SelectRow(nIndex, false);
        }

        /// <summary>
        /// Places cells from the last row to the first, starting at the bottom of the document
        /// view, whose default coordinates grow upwards, so row 0 ends highest. Two 50-point rows
        /// give row 1 at y=16 and a total of 74, then row 0 at y=74 and a total of 140, the last 16
        /// being the top margin.
        /// </summary>
        private void _Layout()
        {
            m_aDocView.SetFrameSize(new CGSize(m_aScrollView.ContentSize.Width, m_aDocView.Frame.Height));

            nfloat total = 0;

            for (int rowIndex = RowCount - 1; rowIndex >= 0; rowIndex--)
            {
                bool top = rowIndex == Rows.Count - 1;
                bool bottom = rowIndex == 0;

                total += top ? nMARGIN : 0;
                nfloat sep = bottom ? nMARGIN : nPADDING;

                SwatWalletCell aCell = Rows[rowIndex];
                aCell.SetFrameSize(new CGSize(m_aDocView.Frame.Width, aCell.Frame.Height));
                aCell.SizeToFit();
                nfloat nOffsetY = total;
                total = aCell.Frame.Height + total + sep;
                // MinYMargin lets the bottom margin stretch, so each cell keeps its distance to
                // the top of the document view when its height changes.
                aCell.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
                aCell.SetFrameOrigin(new CGPoint(0, nOffsetY));
            }

            // A list shorter than the visible area is shifted up by the difference, keeping it at
            // the top: with a 300-point view the two rows above move up by 160, to 176 and 234,
            // and the document becomes 300 high.
            if (total < m_aScrollView.Bounds.Height)
            {
                var aDiff = m_aScrollView.Bounds.Height - total;
                for (int rowIndex = RowCount - 1; rowIndex >= 0; rowIndex--)
                {
                    SwatWalletCell aCell = Rows[rowIndex];
                    aCell.SetFrameOrigin(new CGPoint(aCell.Frame.X, aCell.Frame.Y + aDiff));
                }
                total = m_aScrollView.Bounds.Height;
            }

            m_aDocView.SetFrameSize(new CGSize(m_aDocView.Frame.Width, total));
        }

        /// <summary>
        /// Linear search by file path; a null or empty path never matches.
        /// </summary>
        private SwatWalletCell? _GetCachedView(string? sPath)
        {
            if (string.IsNullOrEmpty(sPath)) return null;
            foreach (SwatWalletCell aCell in Rows)
            {
                if (sPath == aCell.WalletInfo.FilePath)
                {
                    return aCell;
                }
            }
            return null;
        }
    }

    public class SwatRowView : NSView
    {
        /// <summary>
        /// Raised on each mouse-up inside the view, with the view as sender.
        /// </summary>
        public EventHandler? Tapped;

        public SwatRowView()
        {
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            if (Tapped != null) Tapped(this, EventArgs.Empty);
        }
    }
}
