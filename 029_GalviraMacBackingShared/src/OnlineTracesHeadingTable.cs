/*
 * Lists the docket items of an OnlineTrace in one column, with no header, no selection highlight
 * and dashed horizontal grid lines. Each row is a fresh OnlineDocketCell whose height is measured
 * against the table width. SetTrace sizes the column to the table and then swaps the item array in
 * the nested source.
 */
using AppKit;
using CoreGraphics;
using Galvira.BankingForms;
using Galvira.FinModel;
using System.Linq;

namespace Galvira.MacBackingShared
   {
   public class OnlineTracesHeadingTable: NSTableView
      {
      TableHeadingViewSource m_aSource;

      public OnlineTracesHeadingTable()
      {
      this.AddColumn(new NSTableColumn());
      // The header is collapsed to zero height as well as hidden, so it takes up no space above
      // the rows.
      HeaderView.Frame = new CGRect(0, 0, HeaderView.Frame.Width, 0);
      HeaderView.Hidden = true;
      SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
      GridStyleMask = NSTableViewGridStyle.DashedHorizontalGridLine;
      m_aSource = new TableHeadingViewSource();
      Source = m_aSource;
      }

	  public void SetTrace(OnlineTrace aTrace)
	    {
	    SizeLastColumnToFit();
	    m_aSource.SetTrace(aTrace);			
	    }

      class TableHeadingViewSource : NSTableViewSource
      {

      OnlineTrace m_aTrace;
      OnlineDocketItem[] m_vDocketItems;

      public TableHeadingViewSource()
        {
          // Starts with an empty array, so the table shows zero rows before any trace is set.
          m_vDocketItems = new OnlineDocketItem[0];
        }

      public void SetTrace(OnlineTrace aTrace)
	    {
	    m_aTrace = aTrace;
	    // A null trace or null DocketItems gives an empty array. Otherwise the items are copied,
	    // so later changes to the trace's list do not change the row count.
	    m_vDocketItems = m_aTrace != null && m_aTrace.DocketItems != null ? m_aTrace.DocketItems.ToArray() : new OnlineDocketItem[0];
	    }

      public override nint GetRowCount(NSTableView tableView)
	    {
	    return m_vDocketItems.Length;
	    }

      /// <summary>
      /// Builds a throwaway cell only to measure how tall the item's text and icon need to be at
      /// the table's current width.
      /// </summary>
      public override nfloat GetRowHeight(NSTableView tableView, nint row)
	    {
	    OnlineDocketItem docketItem = m_vDocketItems[(int)row];
		var cell = new OnlineDocketCell();
	    cell.SetDocketItem(new OnlineDocketListItem(docketItem.Text, docketItem.Icon));
	    return cell.GetHeight(tableView.Frame.Width);
	    }

      public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
	    {
	    // Reuses GetRowHeight so the returned view is exactly as tall as the row the table
	    // reserved. Its width is the column width.
	    nfloat rowHeight = GetRowHeight(tableView, row);
	    OnlineDocketItem docketItem = m_vDocketItems[(int)row];
	    var cell = new OnlineDocketCell(new CGRect(0, 0, tableColumn.Width, rowHeight));
	    cell.SetDocketItem(new OnlineDocketListItem(docketItem.Text, docketItem.Icon));
	    return cell;
	    }
      }
      }
   }
