/*
 * Hosts a CategoryTreeTableView inside a transient popover. The static factories construct the
 * controller and use object initializers to set MultiSelect and, for multi-select, the chosen
 * categories on the table. The controller's view is a 450×450 NSView; the scroll view that holds
 * the table is built on the first ViewWillAppear. ShowPopover creates a popover with this
 * controller as both delegate and content. The table closes it through ClosePopover, and
 * popoverDidClose tears the table down and releases the popover.
 */
using AppKit;
using ObjCRuntime;
using Foundation;
using CoreGraphics;
using System;
using Galvira.FinModel;
using Galvira.Mac;

using host = Galvira.Forms;

namespace Galvira.BankingForms {


  public class CategoryTreeViewController : NSViewController, INSPopoverDelegate {

    public const float WIDTH = 450;
    public const float HEIGHT = 450;

    public static CategoryTreeViewController CreateSingleSelection(Category aSelectedObject, CategoryList vList)
     => new CategoryTreeViewController(aSelectedObject, vList) { CategoryTable = { MultiSelect = false } };

    public static CategoryTreeViewController CreateSingleSelection(ICategorizableObject aSelectedObject, ViewID nView)
      => new CategoryTreeViewController(aSelectedObject, nView) { CategoryTable = { MultiSelect = false } };


    /// <summary>
    /// When no selected category is given, the first chosen one becomes the selection, so its row
    /// is highlighted and scrolled to. ChoosenCategories is set before MultiSelect, and the
    /// MultiSelect setter then reloads with the checkboxes shown.
    /// </summary>
    public static CategoryTreeViewController CreateMultiSelection(Category aSelectedObject, Category[] vChoosenCats, CategoryList vList) {
      if (aSelectedObject == null && vChoosenCats != null && vChoosenCats.Length > 0) aSelectedObject = vChoosenCats[0];
      return new CategoryTreeViewController(aSelectedObject, vList) {
        CategoryTable = {
            ChoosenCategories = vChoosenCats,
            MultiSelect = true
          }
      };
    }

    /// <summary>
    /// Called by the popover when it closes. It detaches the table and clears the popover's
    /// delegate before dropping the reference.
    /// </summary>
    [Export("popoverDidClose:")]
    public void DidClose(NSNotification notification) {
      m_aCategoryTreeView.CloseDown();

      if (m_aPopover != null) {
        m_aPopover.Delegate = null;
        m_aPopover = null;
      }
    }

    private CategoryTreeTableView m_aCategoryTreeView;
    private NSPopover m_aPopover;
    private ScrollView m_aScrollView;

    /// <summary>
    /// The handle constructor creates a table with no selected object and the NULL view.
    /// </summary>
    private CategoryTreeViewController(IntPtr nHandle)
      : base(nHandle) {
      _Init(new CategoryTreeTableView(null, ViewID.NULL));
    }

    private CategoryTreeViewController(ICategorizableObject aSelectedObject, ViewID nView) {
      _Init(new CategoryTreeTableView(aSelectedObject, nView));
    }

    private CategoryTreeViewController(Category aSelectedObject, CategoryList vList) {
      _Init(new CategoryTreeTableView(aSelectedObject, vList));
    }
    private void _Init(CategoryTreeTableView aTree) {
      View = new NSView();
      View.Frame = new CGRect(0, 0, WIDTH, HEIGHT);
      m_aCategoryTreeView = aTree;
    }

    /// <summary>
    /// Guards against adding a second scroll view when the controller appears again.
    /// </summary>
    private bool fWillAppeared;
    public override void ViewWillAppear() {
      base.ViewWillAppear();

      if (!fWillAppeared) {
        fWillAppeared = true;
        m_aScrollView = new ScrollView();
        m_aScrollView.HasVerticalScroller = true;
        m_aScrollView.HasHorizontalScroller = false;
        m_aScrollView.DocumentView = m_aCategoryTreeView;
        m_aScrollView.AutohidesScrollers = false;
        m_aScrollView.BorderType = NSBorderType.BezelBorder;
        m_aScrollView.AutoresizesSubviews = true;
        m_aScrollView.AutoresizingMask = NSViewResizingMask.WidthSizable;
        m_aScrollView.DrawsBackground = false;
        m_aScrollView.Frame = new CGRect(0, 0, View.Frame.Size.Width, View.Frame.Size.Height);
        View.AddSubview(m_aScrollView);
      }
    }

    public CategoryTreeTableView CategoryTable { get { return m_aCategoryTreeView; } }

    public void ClosePopover() {
      m_aPopover?.PerformClose(this);
    }

    /// <summary>
    /// A new popover is created on each call. Transient behavior lets it close when the user
    /// interacts outside it, which then triggers DidClose.
    /// </summary>
    public void ShowPopover(NSView aPositionView) {
      m_aPopover = new NSPopover();
      m_aPopover.Delegate = this;
      m_aPopover.Behavior = NSPopoverBehavior.Transient;
      m_aPopover.ContentViewController = this;
      m_aPopover.Show(new CGRect(), aPositionView, NSRectEdge.MaxYEdge);
    }

  }

}
