/*
 * Feeds a payees table, two lines per row, from a PayeesView, caching the view's array as the
 * other sources do. Its cells go beyond text: a centred avatar picture, a category icon button and
 * a category text button. Each of the two buttons selects its row and opens the category picker
 * for that payee. Double-click and space open the first selected payee read-only through
 * ShowPayee, which is public and can also open a payee for editing.
 */
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppTheme;

namespace Galvira.MacBackingShared
{
    class ModelPayeesTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Data

        PayeesView m_aPayeesView;
        /// <summary>
        /// Cached payees; every row index refers to this array.
        /// </summary>
        Payee[] m_vPayees;

        #endregion

        public ModelPayeesTableSource(PayeesView aPayeesView) : base (aPayeesView)
        {
            m_aPayeesView = aPayeesView;
            // Fills the cache so row queries work from the moment the source exists.
            ReloadCache();
        }

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vPayees = m_aPayeesView.GetObjects();
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vPayees [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vPayees;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            // fRow must be within the cached array.
            var aPayee = m_vPayees [fRow];
            if (TableCellHelpers.IsIcon (sColumnIdentifier)) {
                return TableCellHelpers.GetIcon (sColumnIdentifier, aPayee);
            }

            if (sColumnIdentifier == "Picture") {

                // The avatar is 24 by 24 points and is rounded for every payee type except
                // Company. Initials serve as its placeholder, and it is hidden when
                // ModelOEM.NoAvatar is set. The CenterView wrapper resizes with the cell.
                return new CenterView(new AvatarView () {
                    Frame = new CGRect (0, 0, 24, 24),
                    Image = aPayee.LoadAvatarImage (),
                    PlaceHolder = aPayee.Initials,
                    AvatarRounded = aPayee.PayeeType != PayeeTypes.Company,
                    Hidden = ModelOEM.NoAvatar
                }) { Frame = new CGRect(0,0,24,24), 
                    AutoresizesSubviews=true, AutoresizingMask= NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
            }
            else if (sColumnIdentifier == "CategoryIcon") {

                // The icon button takes its name and tooltip from the payee's user category;
                // activating it selects the row and then opens the picker for this payee only.
                var sImageName = aPayee.GetUserCategoryIconName ();
                var aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton (sImageName, aPayee.GetUserCategoryToolTip ());
                aCatgoryIconButton.Activated += delegate {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList (){aPayee});
                };
                return aCatgoryIconButton;
            }
            else if (sColumnIdentifier == "Category") {

                // A null UserCategory is shown as empty button text.
                var sCategory = string.Empty;
                if (aPayee.UserCategory != null) {
                    sCategory = aPayee.UserCategory;
                }

                // A new button and handler are created on every GetValue call, and each captures
                // this row and this payee.
                var aCategoryButton = TableCellHelpers.GetTableCategoryButton (sCategory);
                aCategoryButton.Clicked += delegate {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aCategoryButton, new ModelObjectList (){aPayee});
                };
                return aCategoryButton;
            }

            return aPayee.GetTableValue (sColumnIdentifier);
        }

        public override int GetRowCount ()
        {
            return m_vPayees.Length;
        }

        public override string GetStatusValueColumnTag ()
        {
            return null;
        }

        #endregion

        #region TableCustomActions

        public void ShowPayee (Payee aPayee, bool fEdit = false)
        {
            // A null payee, such as an empty selection, opens no form.
            if (aPayee == null) {
                return;
            }

            // fEdit chooses Edit or ReadOnly, and the form opens in Payments.FormHost.
            PayeePanel.ShowForm (Payments.FormHost, aPayee, fEdit ? FormMode.Edit : FormMode.ReadOnly, null);
        }

        public override void DoubleClick(ModelTableView sortableTableView)
        {
            var aSelectedPayee = sortableTableView.GetFirstSelectedObject () as Payee;
            // Double-click and space never pass the edit flag, so they always open the payee
            // read-only.
            ShowPayee(aSelectedPayee);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            var aSelectedPayee = aTable.GetFirstSelectedObject() as Payee;
            ShowPayee(aSelectedPayee);
        }

        #endregion
    }

}
