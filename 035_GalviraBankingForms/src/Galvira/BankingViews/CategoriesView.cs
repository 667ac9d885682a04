using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.BankingViews
{
    /// <summary>
    /// The category tree of the model as a list view (the Galvira.BankingViews counterpart of
    /// FinModel's CategoriesView, with the new-category command's NewCategory).
    /// </summary>
    public class CategoriesView : ModelObjectView<Category>
    {
        private Categories m_vCategories;

        public CategoriesView(Model aModel)
            : base(aModel, ViewID.Categories)
        {
            // Keep this reference so Dispose can unsubscribe from the same collection.
            m_vCategories = aModel.Categories;
            m_vCategories.Changed += Categories_Changed;

            // Filled once now because no Changed event has fired yet.
            Refresh();
        }

        public override void Dispose()
        {
            if (m_vCategories != null)
            {
                m_vCategories.Changed -= Categories_Changed;
                m_vCategories = null;
            }

            base.Dispose();
        }

        public override string EmptyText
        {
            get { return Txt.Get("CategoriesView_Empty"); }
        }

        /// <summary>
        /// A new category, not yet in the model (so the category form opens it for creation);
        /// with a parent, its full name starts below that parent.
        /// </summary>
        public Category NewCategory(Category aParent)
        {
            string sFullName = (aParent != null) ? aParent.FullName + Category.SEPARATORSTRING : string.Empty;
            return new Category(Model, sFullName);
        }

        /// <summary>
        /// The command that applies the category rules to the payments; made once, its enabled
        /// state is refreshed on every call.
        /// </summary>
        public Galvira.Forms.Command GetApplyCategoriesButton(Galvira.BankingForms.IBankingFormHost aFormHost)
        {
            Galvira.Forms.Command aCommand = (Galvira.Forms.Command)Commands.Get(Galvira.BankingForms.CommandCategoriesApply.COMMANDID);
            if (aCommand == null)
            {
                aCommand = new Galvira.BankingForms.CommandCategoriesApply(aFormHost);
                Commands.Add(aCommand);
            }

            aCommand.RefreshEnabledState(this);
            return aCommand;
        }

        /// <summary>
        /// The command that resets the categories to the standard catalog; made once.
        /// </summary>
        public Galvira.Forms.CommandInfo GetResetCategoriesButton(Galvira.BankingForms.IBankingFormHost aFormHost)
        {
            Galvira.Forms.CommandInfo aCommand = Commands.Get(Galvira.BankingForms.CommandCategoriesReset.COMMANDID);
            if (aCommand == null)
            {
                aCommand = new Galvira.BankingForms.CommandCategoriesReset(aFormHost);
                Commands.Add(aCommand);
            }

            return aCommand;
        }

        protected override IEnumerable OnProvideCollection()
        {
            return m_vCategories;
        }

        protected override void OnFillReport(ModelDocument aReport, Category[] vObjects, bool fAllObjects)
        {
            foreach (Category aCategory in vObjects)
            {
                ReportTextBlock aNote = new ReportTextBlock();
                // Each parent level indents the line by 25 more units, so the report shows the
                // category tree.
                aNote.Indent = aCategory.ParentCount * 25;

                string sLabel = aCategory.ToString(0);

                // Categories with an empty label are left out of the report.
                if (!string.IsNullOrEmpty(sLabel))
                {
                    aNote.Text = sLabel;
                    aReport.AddSnippet(aNote);
                }
            }
        }

        private void Categories_Changed(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
