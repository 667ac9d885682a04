/*
 * Gives a WPF TreeView keyboard type-ahead search. SelectNextMatch walks the items in pre-order,
 * starting just after the current selection and wrapping to the first top-level item at the end.
 * It selects the first item whose header text starts with the typed input, ignoring case. The walk
 * casts each entry in Items to TreeViewItem and climbs to parent containers to find the next
 * sibling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Galvira.Windows
{
    public static class ShinyTreeViewExtensions
    {
        public static bool Match(this TreeViewItem aItem, String sKeyInput)
        {
            if (aItem == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(sKeyInput))
            {
                return false;
            }
            String sHeader = aItem.Header?.ToString();
            // The header can be any object, so its ToString text is compared as a prefix; for
            // example, a "Documents" header matches "doc".
            return sHeader != null && sHeader.StartsWith(sKeyInput, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool SelectNextMatch(this TreeView aTreeView, String sKeyInput, bool fVisibleOnly)
        {
            if (String.IsNullOrEmpty(sKeyInput))
            {
                return false;
            }
            // With nothing selected, the search starts at the first item, so that item is examined
            // last, after the wrap.
            TreeViewItem aStart = (TreeViewItem)aTreeView.SelectedItem ?? _FirstTreeViewItem(aTreeView);
            if (aStart != null)
            {
                for (TreeViewItem aItem = aStart; ;)
                {
                    // Running past the last item wraps back to the first top-level item.
                    aItem = _NextTreeViewItem(aItem, fVisibleOnly) ?? _FirstTreeViewItem(aTreeView);
                    // Ends after one full loop. When nothing was selected, the start item may
                    // still match on this second visit; otherwise the current selection is never
                    // reselected.
                    if (aItem == aStart && (aTreeView.SelectedItem != null || aItem.Match(sKeyInput) == false))
                    {
                        break;
                    }
                    if (aItem.Match(sKeyInput))
                    {
                        aItem.IsSelected = true;
                        aItem.BringIntoView();
                        return true;
                    }
                }
            }
            return false;
        }

        private static TreeViewItem _NextTreeViewItemSibling(this TreeViewItem aItem, out ItemsControl aParent)
        {
            // This yields either the parent TreeViewItem or the TreeView itself.
            aParent = ItemsControl.ItemsControlFromItemContainer(aItem);
            int nIndex = aParent.Items.IndexOf(aItem);
            int nCount = aParent.Items.Count;
            if (++nIndex < nCount)
            {
                return (TreeViewItem)aParent.Items[nIndex];
            }
            return null;
        }

        private static TreeViewItem _FirstTreeViewItem(TreeView aTreeView)
        {
            if (aTreeView.HasItems == false)
            {
                return null;
            }
            return (TreeViewItem)aTreeView.Items[0];
        }

        private static TreeViewItem _NextTreeViewItem(this TreeViewItem aItem, bool fVisibleOnly)
        {
            // Children come before siblings. With fVisibleOnly set, the children of collapsed
            // items are skipped.
            if (aItem.HasItems && (aItem.IsExpanded || fVisibleOnly == false))
            {
                return (TreeViewItem)aItem.Items[0];
            }
            for (; ; )
            {
                aItem = aItem._NextTreeViewItemSibling(out ItemsControl aParent);
                if (aItem != null)
                {
                    return aItem;
                }
                // When there is no next sibling, the walk climbs to the parent and tries the
                // parent's sibling. Reaching the TreeView ends the walk with null.
                aItem = aParent as TreeViewItem;
                if (aItem == null)
                {
                    return null;
                }
            }
        }
    }
}
