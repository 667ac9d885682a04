using System;
using System.Dynamic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Charting;
using Galvira.FinModel;
using Galvira.Forms;


namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Table delegate that builds every cell view, paints row backgrounds itself instead of relying
	/// on AppKit's selection highlight, and saves the column layout whenever columns move or
	/// resize.
	/// </summary>
	public class ModelTableViewDelegate : NSTableViewDelegate
	{
		public ModelTableViewDelegate()
		{
		}

		public ModelTableViewDelegate(IntPtr handle)
			: base(handle)
		{
		}

		/// <summary>
		/// Only a ModelTableView can save its column layout; notifications from any other table are
		/// ignored by the null check.
		/// </summary>
		public override void ColumnDidMove(Foundation.NSNotification notification)
		{
			(notification.Object as ModelTableView)?.SaveColumnConfig(((ModelTableView)notification.Object).TableColumns());
		}

		public override void ColumnDidResize(Foundation.NSNotification notification)
		{
			(notification.Object as ModelTableView)?.SaveColumnConfig(((ModelTableView)notification.Object).TableColumns());
		}

		/// <summary>
		/// Vertical inset used above and below each cell's content. Zero lets text fields fill the
		/// whole row height.
		/// </summary>
		private static nfloat PADDING = 0;

		public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
		{
			// Return a row view without selection highlight to prevent the default selection moving up and down 
			return new NSTableRowView() { SelectionHighlightStyle = AppKit.NSTableViewSelectionHighlightStyle.None };
		}

		/// <summary>
		/// This method is called immediately after the row view has been set to a table view. It could be
		/// a new row view or old one (when brining back from reuse queue). we can do various configuration here
		/// such as changing row coloue, whether to show selection etc.
		/// </summary>
		public override void DidAddRowView(NSTableView aTableView, NSTableRowView rowView, nint row)
		{
			// This colour (and the rectangle) control the colour of the entire row view
			if (rowView.Selected)
			{
				// This method also runs for row views coming back from the reuse queue, so both
				// branches must set a colour. Otherwise a reused row would keep the background of
				// the row it last showed.
				rowView.BackgroundColor = m_aSelectionColor;
			}
			else
			{
				ModelTableViewSource aSource = (ModelTableViewSource)aTableView.DataSource;
				rowView.BackgroundColor = aSource.GetRowColour(aTableView, row);
			}
			rowView.SelectionHighlightStyle = AppKit.NSTableViewSelectionHighlightStyle.None;
			((NSView)aTableView).SetNeedsDisplayInRect(rowView.VisibleRect());
		}

		/// <summary>
		/// From this method we must return a NSView that will be displayed in the cell
		/// The NSView returned can be any descendant.
		/// </summary>
		public override NSView GetViewForItem(NSTableView aTableView, NSTableColumn aNSTableColumn, nint nRow)
		{
			// convert generic AppKit column for this table to project-specific Column
			Column aColumn = aNSTableColumn as Column;
			Galvira.FinModel.TableColumn aTableColumnSpecification = aColumn.TableColumn;
			// for performance and compactness, the setter and getter in the table specification have been merged behind a single interface (ICellValueProvider).
			// This combining of Setter/Getter is needed because for example on OSX the setter is always called by OS rather than by app, and the editing of value
			// need to go through same code path as original code.
			ModelTableViewSource aSource = (ModelTableViewSource)aTableView.DataSource;
			// call the getter to get the value to be displayed for the cell
			object aObjectValue = aSource.GetValue(aTableView, aNSTableColumn, (int)nRow);
			// using specification and value object, create a view that displays value
			NSView aView = _CreateViewForItem(aObjectValue, aTableColumnSpecification, aNSTableColumn, aTableView, (int)nRow);
			// Only text cells get emphasis, sign colours and ghosting. Ghosting dims whatever
			// colour is current, so it must come after the colour switch. Any enum value not
			// listed leaves the colour from _CreateViewForItem in place.
			ModelTableViewTextView aTextView = aView as ModelTableViewTextView;
			if (aTextView != null)
			{
				ModelObject aModelObject = aSource.ModelTableSource.GetObject((int)nRow);
				if (aModelObject.IsEmphasized)
				{
					aTextView.SetBold();
				}
				switch (aModelObject.GetTableValueColor(aColumn.TableColumn.ColumnInfo, aObjectValue))
				{
					case TableTextColor.Primary:
						aTextView.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;
						break;
					case TableTextColor.Secondary:
						aTextView.TextColor = AppTheme.Singleton.ShinyColorTextSecondary;
						break;
					case TableTextColor.PlusAmount:
						aTextView.TextColor = AppTheme.Singleton.ShinyColorTextPlusAmount;
						break;
					case TableTextColor.MinusAmount:
						aTextView.TextColor = AppTheme.Singleton.ShinyColorTextMinusAmount;
						break;
				}
				if (aModelObject.IsGhost)
				{
					aTextView.SetGhost();
				}
			}
			// Runs last so a subclass can override any of the styling above or return a different
			// view.
			aView = aSource.CustomViewFormatting(aView, aNSTableColumn, aObjectValue, nRow);

			// this view is inserted into a NSCell hierarchy
			return aView;
		}

		/// <summary>
		/// Values that are already views are shown as they are, wrapped in a container. Any other
		/// value is rendered according to the column's data type. A data type with no case below
		/// returns null.
		/// </summary>
		private NSView _CreateViewForItem(object aObject, TableColumn aTableColumnSpecification, NSTableColumn aNSTableColumn, NSTableView aTableView, int fRow)
		{
			NSView aView = null;
			nfloat nRowHeight = aTableView.RowHeight;
			// special case for object
			if (aObject is DashedLineView)
			{
				aView = (DashedLineView)aObject;
			}
			else if (aObject is NSButton)
			{
				aView = (NSButton)aObject;
			}
			else if (aObject is NSControl)
			{
				aView = (NSControl)aObject;
			}
			// NSview are for things like ChartView that we assume is already set up with a suitable backing object
			else if (aObject is NSView)
			{
				aView = (NSView)aObject;
			}
			else
			{
				// this is the standard code to create the appropriate view for the given object class. The object
				// class is defined by the <TableColumn>?
				TableColumnDataType aDataType = aTableColumnSpecification.DataType;
				switch (aDataType)
				{
					case TableColumnDataType.Boolean:
						{
							// The width, height and padding only matter when a new view has to be
							// created; a reused view keeps its original geometry.
							ModelTableViewTextView aTextView = GetEmptyModelTableViewTextView(aNSTableColumn.Width, nRowHeight, PADDING, aTableView, aTableColumnSpecification.DisplayStyle);
							aTextView.Reset();
							if (aObject == null)
							{
								return aTextView;
							}
							// Boolean columns carry their state as a boxed int. Unboxing a value
							// of any other type throws InvalidCastException, and a negative state
							// is shown in the minus colour.
							int boolState = (int)aObject;
							string sBool = this._FormatValue(aObject, aTableView, aTableColumnSpecification.ColumnInfo, fRow);
							aTextView.Value = sBool;
							aTextView.ToolTip = sBool;

							if (boolState < 0)
							{
								aTextView.TextColor = m_aMinusColor;
							}
							return aTextView;
						}
					case TableColumnDataType.Currency:
						{
							ModelTableViewTextView aTextView = GetEmptyModelTableViewTextView(aNSTableColumn.Width, nRowHeight, PADDING, aTableView, aTableColumnSpecification.DisplayStyle);
							if (aObject != null)
							{
								ModelTableViewSource aTableSource = (ModelTableViewSource)aTableView.DataSource;
								// Unboxing needs a boxed decimal; a boxed double or int would
								// throw here.
								decimal decimalObj = (decimal)aObject;
								string sDecimal = this._FormatValue(aObject, aTableView, aTableColumnSpecification.ColumnInfo, fRow);
								aTextView.Value = sDecimal;
								aTextView.ToolTip = sDecimal;

								if (decimalObj < 0)
								{
									aTextView.TextColor = m_aMinusColor;
								}

								// Special treatment for amount reporting tags
								if (aTableColumnSpecification.Tag == "Value")
								{
									if (decimalObj < 0)
									{
										aTextView.TextColor = ViewSettings.StmtBlackMinusAmount ? m_aPrimaryColor : m_aMinusColor;
									}
									if (decimalObj > 0)
									{
										aTextView.TextColor = ViewSettings.StmtBlackPlusAmount ? m_aPrimaryColor : m_aPlusColor;
									}
								}
							}
							return aTextView;
						}
					case TableColumnDataType.String:
						{
							ModelTableViewTextView aTextView = GetEmptyModelTableViewTextView(aNSTableColumn.Width, nRowHeight, PADDING, aTableView, aTableColumnSpecification.DisplayStyle);
							if (aObject != null)
							{
								string sString = this._FormatValue(aObject, aTableView, aTableColumnSpecification.ColumnInfo, fRow);
								aTextView.Value = sString;
								aTextView.ToolTip = sString;
							}
							return aTextView;
						}
					case TableColumnDataType.Int:
						{
							ModelTableViewTextView aTextView = GetEmptyModelTableViewTextView(aNSTableColumn.Width, nRowHeight, PADDING, aTableView, aTableColumnSpecification.DisplayStyle);
							if (aObject != null)
							{
								string sInt = this._FormatValue(aObject, aTableView, aTableColumnSpecification.ColumnInfo, fRow);
								aTextView.Value = sInt;
								aTextView.ToolTip = sInt;
							}
							return aTextView;
						}
					case TableColumnDataType.Text:
						{
							ModelTableViewTextView aTextView = GetEmptyModelTableViewTextView(aNSTableColumn.Width, nRowHeight, PADDING, aTableView, aTableColumnSpecification.DisplayStyle);
							if (aObject != null)
							{
								string sText = this._FormatValue(aObject, aTableView, aTableColumnSpecification.ColumnInfo, fRow);
								aTextView.Value = sText;
								aTextView.ToolTip = sText;
							}
							return aTextView;
						}
					case TableColumnDataType.Image:
						{
							// This is used when the view for the cell has already been defined
							NSView aIView = aObject as NSView;
							// Precedence is a ready-made view, then an NSImage, then a
							// ModelTableViewImage. If none of these match, an empty NSImage is
							// used so the image view never holds null. A ModelTableViewImage's
							// VOffset is added to the padding.
							if (aIView != null)
							{
								aIView.NeedsLayout = true;
								return aIView;
							}
							string toolTip = string.Empty;
							NSImage nsImage = aObject as NSImage;
							nfloat padding = PADDING;
							if (nsImage == null)
							{
								ModelTableViewImage aModelTableViewImage = aObject as ModelTableViewImage;
								if (aModelTableViewImage != null)
								{
									nsImage = aModelTableViewImage.Image;
									toolTip = aModelTableViewImage.ToolTip ?? String.Empty;
									padding += aModelTableViewImage.VOffset;
								}
							}

							if (nsImage == null)
							{
								nsImage = new NSImage();
							}
							ModelTableViewImageView aImageView = GetEmptyModelTableViewImageView(aNSTableColumn.Width, nRowHeight, padding, aTableView);
							aImageView.Reset(); // Clear image view state

							aImageView.ImageValue = nsImage;
							aImageView.Tooltip = toolTip;
							return aImageView;
						}
				} // end switch
			}

			if (aView != null)
			{
				// The container starts at the view's own size and autoresizes with the cell.
				// Because AddSubview moves a view that is already in another hierarchy, one view
				// instance can appear in only one cell at a time.
				NSView nsView = new NSView(new CoreGraphics.CGRect()
				{
					X = 0,
					Y = 0,
					Width = aView.Frame.Width,
					Height = aView.Frame.Height
				})
				{
					AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
					AutoresizesSubviews = true,
				};
				nsView.AddSubview(aView);
				return nsView;
			}
			return null;
		}

		private string _FormatValue(object aObjectValue, NSTableView aTableView, TableColumnInfo aTableColumnInfo, nint nRow)
		{
			ModelTableViewSource aTableSource = (ModelTableViewSource)aTableView.DataSource;
			// Formatting is done by the row's model object, so the row index must be valid in
			// ModelTableSource.
			string sDecimal = aTableSource.ModelTableSource.GetObject((int)nRow).FormatTableValue(aTableColumnInfo, aObjectValue);
			return sDecimal;
		}

		private ModelTableViewTextView GetEmptyModelTableViewTextView(nfloat width, nfloat nHeight, nfloat nPadding, NSTableView aTable, TableColumnDisplayStyle aColumnDisplayStyle)
		{
			// MakeView returns a queued view with this identifier if one exists. The identifier
			// must be set on a newly created view so that it can be reused later. Reused views are
			// reset so they carry no state from their previous row.
			ModelTableViewTextView aTextView = aTable.MakeView(MODELTABLEVIEWTEXTVIEW, this) as ModelTableViewTextView;
			if (aTextView == null)
			{
				aTextView = new ModelTableViewTextView(width, nHeight, nPadding);
				aTextView.Identifier = MODELTABLEVIEWTEXTVIEW;
			}
			else
			{
				aTextView.Reset();
			}
			aTextView.SetStyle(aColumnDisplayStyle);
			return aTextView;
		}

		private ModelTableViewImageView GetEmptyModelTableViewImageView(nfloat width, nfloat nRowHeight, nfloat nPadding, NSTableView aTable)
		{
			ModelTableViewImageView aTextView = aTable.MakeView(MODELTABLEVIEWIMAGEVIEW, this) as ModelTableViewImageView;
			if (aTextView == null)
			{
				aTextView = new ModelTableViewImageView(width, nRowHeight, nPadding);
				aTextView.Identifier = MODELTABLEVIEWIMAGEVIEW;
			}
			else
			{
				aTextView.Reset();
			}
			return aTextView;
		}

		private const string MODELTABLEVIEWTEXTVIEW = "ModelTableViewTextView";
		private const string MODELTABLEVIEWIMAGEVIEW = "ModelTableViewImageView";

		#region Selection Colors

		/// <summary>
		/// Row colours are repainted before listeners are told about the new selection.
		/// </summary>
		public override void SelectionDidChange(Foundation.NSNotification notification)
		{
			var aTableView = (ModelTableView)notification.Object;
			_RefreshSelectionColor(aTableView);
			aTableView.RaiseSelectionChanged();
		}

		private void _RefreshSelectionColor(NSTableView aTableView)
		{
			// We cannot reliably reset table view's GetTableViewRowView since it gets done at weird times including just as view is being scrolled away.
			// The only method we can reliably customize is GetTableViewDidAddRow, so we fix the color of the appropriate row ourselves here
			for (int i = 0; i < aTableView.Subviews.Length; i++)
			{
				NSTableRowView aRowView = aTableView.Subviews[i] as NSTableRowView;
				if (aRowView == null)
				{
					continue;
				}
				// The row index is recovered from the row view's position, because row views are
				// not tracked by index here.
				nint nRow = aTableView.GetRow(aRowView.Frame.Location);
				if (aRowView.Selected)
				{
					aRowView.BackgroundColor = m_aSelectionColor;
				}
				else
				{
					ModelTableViewSource aSource = (ModelTableViewSource)aTableView.DataSource;
					aRowView.BackgroundColor = aSource.GetRowColour(aTableView, nRow);
				}
				aRowView.SelectionHighlightStyle = AppKit.NSTableViewSelectionHighlightStyle.None;
			}
			((NSView)aTableView).SetNeedsDisplayInRect(((NSView)aTableView).VisibleRect());
		}

		/// <summary>
		/// Theme colours are read once when the delegate is constructed; later theme changes do not
		/// reach this instance.
		/// </summary>
		AppKit.NSColor m_aSelectionColor = AppTheme.Singleton.ShinyColorBackgroundSelected;
		AppKit.NSColor m_aPrimaryColor = AppTheme.Singleton.ShinyColorTextPrimary;
		AppKit.NSColor m_aMinusColor = AppTheme.Singleton.ShinyColorTextMinusAmount;
		AppKit.NSColor m_aPlusColor = AppTheme.Singleton.ShinyColorTextPlusAmount;
		#endregion
	}
}
