/*
 * Draws a statement entry's split status as a vertical bar in place of an image. Paint lets the
 * base cell draw background and borders, then reads the value as an AcctStmtEntrySplit and draws a
 * 2-pixel line the full cell height, dashed when Middle is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.FinModel;

namespace Galvira.Banking
{
    class ViewAcctSplitCell : DataGridViewImageCell
    {
        protected override void Paint(
            Graphics g, 
            Rectangle tClipBounds, 
            Rectangle tCellBounds, 
            int nRowIndex, 
            DataGridViewElementStates nCellState, 
            Object aValue, 
            Object aFormattedValue, 
            String sErrorText, 
            DataGridViewCellStyle aCellStyle, 
            DataGridViewAdvancedBorderStyle aAdvancedBorderStyle, 
            DataGridViewPaintParts nPaintParts)
        {
            const DataGridViewPaintParts tSuppressPaintParts = 
                DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground;

            // Null values and masked-out content parts stop the base image cell from drawing its
            // own image.
            base.Paint(g, tClipBounds, tCellBounds, nRowIndex, 
                nCellState, null, null, null, aCellStyle, aAdvancedBorderStyle, 
                nPaintParts & ~tSuppressPaintParts);

            // A null value counts as None, so the cell shows only background and borders.
            AcctStmtEntrySplit nSplitType = (aValue != null) ? (AcctStmtEntrySplit)aValue : AcctStmtEntrySplit.None;
            if (nSplitType == AcctStmtEntrySplit.None)
            {
                return;
            }

            int x = tCellBounds.X + 4;
            int y = tCellBounds.Y;
            int y2 = tCellBounds.Bottom;

            bool bIsSelected = (nCellState & DataGridViewElementStates.Selected) != 0;

            // Selected cells use the selection foreground colour so the bar stays visible on the
            // highlight.
            Pen tLeftBarPen = new Pen(bIsSelected ? aCellStyle.SelectionForeColor : Color.FromArgb(128, 128, 128));
            tLeftBarPen.Width = 2;

            if ((nSplitType & AcctStmtEntrySplit.Middle) != 0) // continues
            {
                tLeftBarPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                // Dash lengths scale with pen width: at width 2 this gives 4-pixel dashes and
                // 2-pixel gaps.
                tLeftBarPen.DashPattern = new float[] { 2, 1 };
            }

            g.DrawLine(tLeftBarPen, x, y, x, y2);
        }
    }
}
