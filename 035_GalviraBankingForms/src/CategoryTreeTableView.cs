/*
 * Shows categories as a flat, single-column table whose rows are the categories returned by
 * AllCategories.GetExpanded(), and lets the user pick one category or, in multi-select mode, tick
 * several. The constructors fill AllCategories either from a given list or from the model's
 * categories, and expand the ancestors of the selected category so that it appears as a row. _Init
 * then wires a data source and a delegate that forward every callback to the Delegate* methods.
 * Every ReloadData rebuilds Items, reloads the table and reselects SelectedCategory, so a row
 * index into Items is valid only until the next reload. Chosen categories live in a hash set that
 * survives reloads, and a click, Return or Enter raises Selected and closes the hosting popover.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.FinModel;
using Galvira.Mac;
using Galvira.AppBase;

using Galvira.Forms;

namespace Galvira.BankingForms {

  public class CategoryTreeTableView : NSTableView {

    /// <summary>
    /// Highlighted category. It is set by the constructors, replaced from the selected row in
    /// DelegateSelectionDidChange, and moved up to a collapsed ancestor by _Collapse; ReloadData
    /// reselects its row whenever it is present in Items.
    /// </summary>
    public Category SelectedCategory;

    private const float nWIDTH = 450;
    private const float nHEIGHT = 450;
    private const string MAINCOLUMN = "MainColumn";

    internal static nfloat ROWHEIGHTLARGE= 28;
    internal static nfloat ROWHEIGHTSMALL= 24;
    public event EventHandler Selected;

    /// <summary>
    /// The setter reloads because each cell is created with this flag, so existing cells would keep
    /// the old mode.
    /// </summary>
    private bool m_fMultiSelect;
    public bool MultiSelect {
      get { return m_fMultiSelect; }
      set {
        m_fMultiSelect = value;
        ReloadData();
      }
    }

    /// <summary>
    /// Unlike MultiSelect, the setter does not reload, so a change shows only after the next
    /// ReloadData.
    /// </summary>
    private bool m_fSmallIcons;
    public bool SmallIcons {
      get { return m_fSmallIcons; }
      set {
        m_fSmallIcons = value;
      }
    }

    public event EventHandler ChoosenChanged;
    /// <summary>
    /// AllCategories is the source list; Items holds the visible rows, is replaced on every reload
    /// and is what row indices refer to.
    /// </summary>
    public CategoryList AllCategories = new CategoryList();
    public CategoryList Items = new CategoryList();
    /// <summary>
    /// Chosen categories in multi-select mode; the set keeps them across reloads and prevents
    /// duplicates.
    /// </summary>
    private HashSet<Category> m_vChoosenCategories = new HashSet<Category>();

    public CategoryTreeTableView(ICategorizableObject aSelectedObject, ViewID nView) {
      Items = new CategoryList();
      _PrepareCategories(aSelectedObject, nView);
      _Init();
    }


    /// <summary>
    /// Detaches data source and delegate, removes the view and drops Selected handlers; the
    /// popover's close handler calls it.
    /// </summary>
    internal void CloseDown() {
      DataSource = null;
      Delegate = null;
      RemoveFromSuperview();
      Selected = null;
    }


    protected override void Dispose(bool disposing) {
      DataSource = null;
      Delegate = null;
      RemoveFromSuperview();
      Selected = null;

      base.Dispose(disposing);
    }


    public CategoryTreeTableView(Category aSelectedObject, CategoryList vList) {
      _PrepareCategories(aSelectedObject, vList);
      _Init();
    }

    /// <summary>
    /// The column must exist before rows are built. The header is hidden and given zero height, and
    /// the built-in highlight is off because _RefreshSelectionColor paints selected rows itself.
    /// Items is filled last so that the first row count matches.
    /// </summary>
    private void _Init() {
      AddColumn(new NSTableColumn(MAINCOLUMN));
      DataSource = new CategoryTreeTableViewSource(this);
      Delegate = new CategoryTreeTableDelegate(this);
      HeaderView.Hidden = true;
      HeaderView.SetFrameSize(new CGSize(HeaderView.Frame.Width, 0));
      SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
      BackgroundColor = NSColor.Clear;
      AutoresizesSubviews = true;
      AutoresizingMask = NSViewResizingMask.WidthSizable;
      if (MacVersion.IsBigSurOrHigher()) Style = NSTableViewStyle.Inset;
      _ReFillTreeNodes();
    }

    /// <summary>
    /// The row is reselected and scrolled to once the view is in a window, since the constructors
    /// only prepared SelectedCategory and expanded its parents.
    /// </summary>
    public override void ViewDidMoveToWindow() {
      base.ViewDidMoveToWindow();

      _ReSelectCategory();
    }

    /// <summary>
    /// The getter returns a copy. The setter replaces the whole set, accepts null as empty, skips
    /// repeated entries and expands the parents of each category so it is visible. Unlike
    /// _SetChoosenCategories, it does not add descendants.
    /// </summary>
    public Category[] ChoosenCategories {
      get {
        Category[] vResult = new Category[m_vChoosenCategories.Count];
        m_vChoosenCategories.CopyTo(vResult);
        return vResult;
      }
      set {
        m_vChoosenCategories.Clear();
        if (value != null) {
          foreach (Category aCat in value) {
            if (!m_vChoosenCategories.Contains(aCat)) {
              m_vChoosenCategories.Add(aCat);
              _EnsureExpandedParents(aCat);
            }
          }
        }
        ReloadData();
      }
    }

    /// <summary>
    /// Only key-down events without Command are handled here. Right and Left return whether the
    /// selected category actually changed state, so an arrow that does nothing falls through to the
    /// base class, as does Space outside multi-select mode.
    /// </summary>
    public override bool PerformKeyEquivalent(NSEvent theEvent) {
      if (theEvent.Type == NSEventType.KeyDown
        && !theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) {
        switch (theEvent.KeyCode) {
          case 124: /*ARROW RIGHT*/
            return _Expand(SelectedCategory);
          case 123: /*ARROW LEFT*/
            return _Collapse(SelectedCategory);
          case 49: /*SPACE*/
            // Space toggles the selected category together with all of its descendants. For
            // example, on a chosen parent with two children, all three are removed from the set.
            if (m_fMultiSelect && SelectedCategory != null) {
              bool fAdd = !m_vChoosenCategories.Contains(SelectedCategory);
              _SetChoosenCategories(SelectedCategory, fAdd, true);
              OnChoosenChanged();
              return true;
            }
            break;
          case 36: /* RETURN */
            _CloseAndSelect();
            return true;
          case 76:/* ENTER */
            _CloseAndSelect();
            return true;
        }
      }
      return base.PerformKeyEquivalent(theEvent);
    }

    public override void MouseUp(NSEvent theEvent) {
      base.MouseUp(theEvent);
    }

    /// <summary>
    /// The base class updates the row selection first, through DelegateSelectionDidChange, so
    /// Selected is raised with the clicked category before the popover closes.
    /// </summary>
    public override void MouseDown(NSEvent theEvent) {
      base.MouseDown(theEvent);
      _CloseAndSelect();
    }

    #region  SELECTING


    /// <summary>
    /// Uses the given list as it is; only the selected category's ancestors are expanded.
    /// </summary>
    private void _PrepareCategories(Category aSelectedObject, CategoryList vList) {
      Categories vRootCategories = ModelSession.Singleton.Model.Categories;
      AllCategories = vList;
      SelectedCategory = aSelectedObject;
      _EnsureExpandedParents(SelectedCategory);
    }

    /// <summary>
    /// In the statement-entry view the list also gets the Suggestions pseudo-category and the name
    /// of the entry's suggested category; in any other view only Uncategorized is added. A null
    /// object looks up a null user category name.
    /// </summary>
    private void _PrepareCategories(ICategorizableObject aSelectedObject, ViewID nView) {
      Categories vRootCategories = ModelSession.Singleton.Model.Categories;

      PseudoCategories nPC = PseudoCategories.Uncategorized;

      Category aCategory = null;
      Category aOtherCategory = null;

      String sUserCat = aSelectedObject != null ? aSelectedObject.UserCategory : null;

      aCategory = vRootCategories.FindCategory(sUserCat);
      if (nView == ViewID.ACCTSTMTENTRY) {
        nPC |= PseudoCategories.Suggestions;
        if (aSelectedObject is AcctStmtEntry)
          aOtherCategory = ((AcctStmtEntry)aSelectedObject).SuggestCategory();
      }

      String sOtherCatName = aOtherCategory != null ? aOtherCategory.FullName : null;
      AllCategories = vRootCategories.GetCategories(nPC, sOtherCatName, false);
      SelectedCategory = aCategory;
      _EnsureExpandedParents(SelectedCategory);
    }

    /// <summary>
    /// Starts at the parent, so the category itself keeps its state. For A &gt; B &gt; C called
    /// with C, B is expanded and then A.
    /// </summary>
    private void _EnsureExpandedParents(Category aCategory) {
      if (aCategory == null) return;
      aCategory = aCategory.GetParentCategory();
      while (aCategory != null) {
        if (!aCategory.IsExpanded)
          aCategory.Expand();
        aCategory = aCategory.GetParentCategory();
      }
    }

    /// <summary>
    /// Does nothing when SelectedCategory is null or not among the visible rows, for example when
    /// it sits under a collapsed parent.
    /// </summary>
    private void _ReSelectCategory() {
      int nIdx = Items.IndexOf(SelectedCategory);
      if (nIdx > -1) {
        SelectRow(nIdx, false);
        ScrollRowToVisible(nIdx);
      }
    }

    private void _CloseAndSelect() {
      OnSelected();
      _Close();
    }

    private void OnSelected() {
      if (Selected != null) Selected(this, EventArgs.Empty);
    }

    /// <summary>
    /// Closing goes through the controller shown as the window's content, which owns the popover.
    /// </summary>
    private void _Close() {
      if (Window != null && Window.ContentViewController != null)
        (Window.ContentViewController as CategoryTreeViewController).ClosePopover();
    }

    /// <summary>
    /// Returns true only when the category was collapsed and Expand reported success; only then
    /// does it reload.
    /// </summary>
    private bool _Expand(Category aCategory) {
      if (aCategory != null && !aCategory.IsExpanded && aCategory.Expand()) {
        ReloadData();
        return true;
      }
      return false;
    }

    /// <summary>
    /// If the selected category lies under the one being collapsed, matched by full name, the
    /// selection moves up to it so a visible row stays selected. For example, collapsing A while A
    /// &gt; B is selected selects A.
    /// </summary>
    private bool _Collapse(Category aCategory) {
      if (aCategory != null && aCategory.IsExpanded && aCategory.Collapse()) {
        if (aCategory != SelectedCategory && SelectedCategory != null && SelectedCategory.BelongsTo(aCategory.FullName)) {
          SelectedCategory = aCategory;
        }
        ReloadData();
        return true;
      }
      return false;
    }

    /// <summary>
    /// The order matters: Items must be rebuilt before the base class asks for row counts and
    /// views, and reselecting needs the new indices.
    /// </summary>
    public override void ReloadData() {
      _ReFillTreeNodes();
      base.ReloadData();
      _ReSelectCategory();
    }

    /// <summary>
    /// Items is replaced with a new list; when AllCategories is null, it stays empty.
    /// </summary>
    private void _ReFillTreeNodes() {
      Items.Clear();
      if (AllCategories != null) {
        Items = AllCategories.GetExpanded();
      }
    }

    #endregion SELECTING


    #region TABLE VIEW


    /// <summary>
    /// Holds the table and forwards the row count to it.
    /// </summary>
    internal class CategoryTreeTableViewSource : NSTableViewDataSource {
      private CategoryTreeTableView m_aTableView;

      public CategoryTreeTableViewSource(CategoryTreeTableView aTableView) {
        m_aTableView = aTableView;
      }
      public override nint GetRowCount(NSTableView tableView) {
        return m_aTableView.DelegateGetRowCount(tableView);
      }
    }

    /// <summary>
    /// Forwards view, height, selection and row-added callbacks to the owning table.
    /// </summary>
    internal class CategoryTreeTableDelegate : NSTableViewDelegate {
      private CategoryTreeTableView m_aTableView;

      public CategoryTreeTableDelegate(CategoryTreeTableView aTableView) {
        m_aTableView = aTableView;
      }
      public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) {
        return m_aTableView.DelegateGetViewForItem(tableView, tableColumn, row);
      }
      public override nfloat GetRowHeight(NSTableView tableView, nint row) {
        return m_aTableView.DelegateGetRowHeight(tableView, row);
      }

      public override void SelectionDidChange(NSNotification notification) {
        m_aTableView.DelegateSelectionDidChange();
      }

      public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) {
        m_aTableView.DelegateDidAddRowView(rowView, row);
      }
    }


    public nint DelegateGetRowCount(NSTableView tableView) {
      return (System.nint)Items.Count;
    }

    /// <summary>
    /// Builds a new cell for every request and tags it with its category, so the click handlers can
    /// find the category again. Chosen state and the choose handler are applied only in
    /// multi-select mode.
    /// </summary>
    public NSView DelegateGetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) {
      Category aCatRow = Items[(int)row];
      CategoryExpandTableCell aElem = new CategoryExpandTableCell(aCatRow, m_fMultiSelect);

      aElem.ObjectTag = aCatRow;
      aElem.TextColor = (AppThemeImplBase<NSColor>.Singleton as AppThemeImplBase<NSColor>).ShinyColorTextPrimary;
      aElem.SubTextColor = (AppThemeImplBase<NSColor>.Singleton as AppThemeImplBase<NSColor>).ShinyColorTextSecondary;
      aElem.Small = m_fSmallIcons;

      aElem.Clicked += new EventHandler(CategoryCell_ChangedSize);
      if (m_fMultiSelect) {
        if (m_vChoosenCategories.Contains(aCatRow)) {
          aElem.Choosen = true;
        }
        aElem.DidChooseChanged += new EventHandler(CategoryCell_DidChoose);
      }
      return aElem;
    }

    /// <summary>
    /// A click on the cell's expand control toggles that category between collapsed and expanded.
    /// </summary>
    private void CategoryCell_ChangedSize(object aSender, EventArgs aArgs) {
      Category aCategory = (Category)((CategoryExpandTableCell)aSender).ObjectTag;
      if (aCategory.IsExpanded) {
        _Collapse(aCategory);
      } else {
        _Expand(aCategory);
      }
      ReloadData();
    }

    /// <summary>
    /// Copies the cell's new checkbox state onto the category and its whole subtree, then notifies
    /// listeners.
    /// </summary>
    private void CategoryCell_DidChoose(object aSender, EventArgs aArgs) {
      CategoryExpandTableCell aElem = (CategoryExpandTableCell)aSender;
      Category aCategory = (Category)aElem.ObjectTag;
      _SetChoosenCategories(aCategory, aElem.Choosen, true);
      OnChoosenChanged();
    }

    /// <summary>
    /// Adds or removes the category and then recurses into every child, so one call covers the
    /// whole subtree; each level reloads the table.
    /// </summary>
    private void _SetChoosenCategories(Category aCat, bool fAdd, bool fSubChilds) {
      if (fAdd) {
        if (!m_vChoosenCategories.Contains(aCat))
          m_vChoosenCategories.Add(aCat);
      } else {
        if (m_vChoosenCategories.Contains(aCat))
          m_vChoosenCategories.Remove(aCat);
      }
      if (aCat.HasChildCategories) {
        foreach (Category aChild in aCat.GetChildCategories()) {
          _SetChoosenCategories(aChild, fAdd, fSubChilds);
        }
      }
      ReloadData();
    }

    private void OnChoosenChanged() {
      if (ChoosenChanged != null) ChoosenChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Every row has the same height, chosen by SmallIcons.
    /// </summary>
    public nfloat DelegateGetRowHeight(NSTableView tableView, nint row) {
      if (!m_fSmallIcons) return ROWHEIGHTLARGE;
      return ROWHEIGHTSMALL;
    }

    /// <summary>
    /// Repaints the row backgrounds, then maps the selected row back to Items; with no selection,
    /// SelectedCategory becomes null.
    /// </summary>
    public void DelegateSelectionDidChange() {
      _RefreshSelectionColor();

      nint nIdx = SelectedRowCount > 0 ? SelectedRow : -1;
      SelectedCategory = nIdx > -1 ? Items[(int)nIdx] : null;
    }

    public void DelegateDidAddRowView(NSTableRowView rowView, nint row) {
      _RefreshSelectionColor();
    }

    /// <summary>
    /// Paints the themed selection color on the selected row view and a clear background on all the
    /// others, then redraws the visible area.
    /// </summary>
    private void _RefreshSelectionColor() {
      for (int n = 0; n < Subviews.Length; n++) {
        NSTableRowView aRowView = Subviews[n] as NSTableRowView;
        if (aRowView != null)
          aRowView.BackgroundColor = aRowView.Selected ? (AppThemeImplBase<NSColor>.Singleton as AppThemeImplBase<NSColor>).ShinyColorBackgroundSelected : NSColor.Clear;
      }
      SetNeedsDisplayInRect(this.VisibleRect());
    }

    #endregion TABLE VIEW  
  }

}
