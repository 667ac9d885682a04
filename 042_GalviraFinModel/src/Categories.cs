/*
 * Keeps the model's categories as a collection of colon-separated path names, such as
 * "Food:Bread", ordered for binary search, and keeps the model's categorized objects in step with
 * it. Inserts go through _InsertCategory, which drops empty and duplicate names and creates any
 * missing parent first. Removals go through _RemoveCategory, which also takes every subcategory
 * that follows the parent. A rename removes the subtree, rewrites its names, reinserts it and then
 * rewrites the UserCategory strings held by statements, payments, standing orders, payees,
 * mandates and invoices. Reclass, exclude and VAT stock categories are tracked in fields, and
 * AddStockCategories creates or adopts any that are missing.
 */
using System.Collections.Generic;
using System.Xml;

namespace Galvira.FinModel
{
    /// <summary>
    /// Model collection for categories
    /// </summary>
    public class Categories : ModelCollection
    {
        /// <summary>
        /// Default 'Root' category name
        /// </summary>
        public static string RootCategoryName = Txt.Get("Categories_RootCategory");

        /// <summary>
        /// Default 'Auto' category name
        /// </summary>
        public static string AutoCategoryName = Txt.Get("Categories_AutoCategory");

        /// <summary>Default 'Need' category name</summary>
        public static string NeedCategoryName = Txt.Get("Categories_NeedCategory");

        //
        // Lifetime
        //
        internal Categories(Model aModel) : base(aModel, aModel)
        {
            // The expand/collapse state is built from the model's local settings rather than from
            // category data, and DeleteAllCategories clears it.
            m_aExpansion = new CategoryExpansion(aModel.LocalModelSettings);
        }

        //
        // Implemented abstract
        //
        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            Category aCat = new Category(Model, aBinData);

            // A persisted record without a full name is not kept, and null is returned in its
            // place.
            if (string.IsNullOrEmpty(aCat.FullName))
            {
                return null;
            }

            // Only the first loaded category flagged with each stock kind becomes the tracked
            // stock category. For example, if two records are flagged Vat, the second is demoted
            // to an ordinary category. Categories with any other stock value pass through
            // unchanged.
            switch (aCat.StockCategory)
            {
                case StockCategory.Reclass:
                if (m_aReclassCategory == null)
                {
                    m_aReclassCategory = aCat;
                }
                else // Another Reclass found after the first one.  Remove 'StockCategory' property.
                {
                    aCat.SetStockCategory(StockCategory.None, false);
                }
                break;

                case StockCategory.Exclude:
                if (m_aExcludeCategory == null)
                {
                    m_aExcludeCategory = aCat;
                }
                else // Another Exclude found after the first one.  Remove 'StockCategory' property.
                {
                    aCat.SetStockCategory(StockCategory.None, false);
                }
                break;

                case StockCategory.Vat:
                if (m_aVatCategory == null)
                {
                    m_aVatCategory = aCat;
                }
                else // Another Vat found after the first one.  Remove 'StockCategory' property.
                {
                    aCat.SetStockCategory(StockCategory.None, false);
                }
                break;
            }

            return aCat;
        }

        //
        // Public interface
        //

        /// <summary>Expansion flags for GUI tree</summary>
        public CategoryExpansion Expansion => m_aExpansion;

        /// <summary>
        /// Returns Category at index
        /// </summary>
        public Category CategoryAt(int nIndex)
        {
            return (Category)ObjectAt(nIndex);
        }

        /// <summary>Add Category</summary>
        public void AddCategory(Category aCat)
        {
            // The emptiness test has to run before the insert changes Count. Adding to an empty
            // collection yields the new category plus the reclass and exclude categories, and also
            // the VAT category unless ModelOEM.NoVAT is set.
            bool bAddStockCategories = (Count == 0);

            // The insert, any parents it creates and the stock categories all fall inside one
            // update bracket.
            BeginUpdate();
            _InsertCategory(aCat);
            if (bAddStockCategories)
            {
                AddStockCategories();
            }
            EndUpdate();
        }

        /// <summary>Delete Category</summary>
        public void DeleteCategory(Category aCat)
        {
            // _InsertCategory refuses names that are null or empty, so a category without a name
            // cannot be in the collection and there is nothing to remove.
            if (string.IsNullOrEmpty(aCat.FullName))
            {
                return;
            }

            // The returned list holds the category first and then each subcategory removed with
            // it. Null means the category was not found, and then no references are touched.
            List<Category> vDeletedCategories = _RemoveCategory(aCat);
            if ((vDeletedCategories == null) || (vDeletedCategories.Count == 0))
            {
                return;
            }

            // Only the removed category's own stock field is cleared, and a later
            // AddStockCategories call creates or adopts a replacement.
            switch (aCat.StockCategory)
            {
                case StockCategory.Reclass: m_aReclassCategory = null; break;
                case StockCategory.Exclude: m_aExcludeCategory = null; break;
                case StockCategory.Vat:     m_aVatCategory     = null; break;
            }

            // Every removed full name is collected, so objects filed under a subcategory such as
            // "Food:Bread" lose their category along with those filed under "Food".
            var vsDeleteNames = new List<string>();
            foreach (Category aDeleteCat in vDeletedCategories)
            {
                vsDeleteNames.Add(aDeleteCat.FullName);
            }

            // Clear the 'UserCategory' member of any member of the user category
            _DeleteCategory(Model.Payees,   vsDeleteNames);
            _DeleteCategory(Model.Mandates, vsDeleteNames);
            foreach (Acct aAcct in Model.Accts)
            {
                _DeleteCategory(aAcct.Stmt,  vsDeleteNames);
                _DeleteCategory(aAcct.Paymts, vsDeleteNames);
                _DeleteCategory(aAcct.Stos,  vsDeleteNames);
            }
        }

        /// <summary>Move Category to a new parent category</summary>
        public void MoveCategory(Category aCategory, Category aNewParentCategory)
        {
            // Only the last path segment is kept, and a null parent or the Root pseudo category
            // makes the category top level. Example: moving "Food:Bread" under "Home" gives
            // "Home:Bread", and moving it under Root gives "Bread". Subcategories follow through
            // ChangeCategoryFullName.
            string sName = aCategory.Name;
            string sNewFullName;
            if ((aNewParentCategory == null) ||
                (aNewParentCategory.PseudoCategory == PseudoCategories.Root))
            {
                sNewFullName = sName;
            }
            else
            {
                sNewFullName = aNewParentCategory.FullName + ":" + sName;
            }
            ChangeCategoryFullName(aCategory, sNewFullName);
        }

        /// <summary>
        /// Reset the categories of this Model with the categories given.
        /// This is similar to ImportCategories except that all existing
        /// categories are deleted first, so the result is a replica of the
        /// categories given plus the stock categories.
        /// </summary>
        public void ResetCategories(CategoryList aCategoryList)
        {
            // A missing or empty list just empties the collection, and no stock categories are
            // added in that case.
            if ((aCategoryList == null) || (aCategoryList.Count == 0))
            {
                DeleteAllCategories();
                return;
            }

            // The model update wraps the collection update, so the delete and the import form one
            // change.
            Model.BeginUpdate();
            BeginUpdate();

            DeleteAllCategories();
            ImportCategories(aCategoryList);

            EndUpdate();
            Model.EndUpdate();
        }

        /// <summary>Import Categories (replacing duplicates) but do not remove deleted categories</summary>
        public void ImportCategories(CategoryList aCategoryList)
        {
            if ((aCategoryList == null) || (aCategoryList.Count == 0))
            {
                return;
            }

            Model.BeginUpdate();
            BeginUpdate();

            // Each entry goes through _InsertCategory. If a category with that full name already
            // exists, the existing object stays and the incoming one is skipped. Missing parents
            // are created.
            foreach (Category aCat in aCategoryList)
            {
                _InsertCategory(aCat);
            }

            // Count is rechecked because every entry may have been skipped for an empty name, and
            // stock categories are only added to a non-empty collection.
            if (Count > 0)
            {
                AddStockCategories();
            }

            // The collection update ends before CategorizeAll runs, so re-categorizing sees the
            // finished category set. The model update is closed last.
            EndUpdate();
            Model.CategorizeAll();
            Model.EndUpdate();
        }

        /// <summary>Change Category name (keep fullname path the same)</summary>
        public void ChangeCategoryName(Category aCategory, string sNewName)
        {
            if (aCategory.Name == sNewName)
            {
                return; // Nothing changed
            }

            string sNewFullName;

            // A null parent full name means a top-level category, which gets no prefix. Example:
            // renaming "Food:Bread" to "Rolls" gives "Food:Rolls".
            string sParentFullName = aCategory.ParentFullName;
            if (sParentFullName != null)
            {
                sNewFullName = sParentFullName + ":" + sNewName;
            }
            else
            {
                sNewFullName = sNewName;
            }
            ChangeCategoryFullName(aCategory, sNewFullName);
        }

        /// <summary>Change Category's full name (split path with ':')</summary>
        public void ChangeCategoryFullName(Category aCat, string sNewFullName)
        {
            // No path for stock categories
            if (aCat.StockCategory != StockCategory.None)
            {
                // Category.GetName reduces the requested path, so a stock category is not given a
                // parent path.
                sNewFullName = Category.GetName(sNewFullName);
            }

            string sOldFullName = aCat.FullName;
            if (sOldFullName == sNewFullName)
            {
                return; // Nothing changed
            }

            // A category that no collection holds is just renamed, and no references are rewritten
            // for it.
            if (aCat.Categories == null)
            {
                // Not inserted
                aCat.SetFullName(sNewFullName);
                return;
            }

            BeginUpdate();
            // Removing and reinserting lets the new names take their place in the binary-search
            // order. vDelCats holds aCat at index 0, followed by its subcategories.
            List<Category> vDelCats = _RemoveCategory(aCat);

            // Build a map of old and new full names so we can
            // quickly change the references in the categorized objects.
            var vRenameMap = new Dictionary<string, string>(vDelCats.Count);
            vRenameMap[sOldFullName] = sNewFullName;

            aCat.SetFullName(sNewFullName);

            // Each subcategory keeps its path below the old name and gets the new prefix. Example:
            // with old "Food", new "Home:Food" and child "Food:Bread", Substring(4 + 1) gives
            // "Bread", so the child becomes "Home:Food:Bread". The map key is read before
            // SetFullName changes it.
            for (int i = 1; i < vDelCats.Count; i++) // Skip 0th member (aCat)
            {
                Category aDelCat = vDelCats[i];

                string sOldDelCatName = aDelCat.FullName;
                string sNewDelCatName = sNewFullName + ":" + sOldDelCatName.Substring(sOldFullName.Length + 1);

                vRenameMap[aDelCat.FullName] = sNewDelCatName;
                aDelCat.SetFullName(sNewDelCatName);
            }

            // Reinsertion runs only after every name has changed. _InsertCategory creates any
            // missing new parent, such as "Home" in the example above.
            foreach (Category aInsertCat in vDelCats)
            {
                _InsertCategory(aInsertCat);
            }
            EndUpdate();

            // Update any categorized objects to reflect new category name.
            foreach (Acct aAcct in Model.Accts)
            {
                _RenameCategory(aAcct.Stmt,  vRenameMap);
                _RenameCategory(aAcct.Paymts, vRenameMap);
                _RenameCategory(aAcct.Stos,  vRenameMap);
            }
            _RenameCategory(Model.Payees, vRenameMap);
            _RenameCategory(Model.Mandates, vRenameMap);
            _RenameCategory(Model.Invoices, vRenameMap);
        }

        /// <summary>Get all categories, including the requested pseudo categories</summary>
        public CategoryList GetCategories(
            PseudoCategories nPseudoCats = PseudoCategories.None,
            string sSuggestedCategory = null,
            bool fNoStockCategories = false)
        {
            // The list comes in a fixed order: the requested pseudo categories (Root, Auto, Need),
            // then the stock categories, then the ordinary categories in collection order. Pseudo
            // categories are new objects on each call and are never inserted into the collection.
            var vCats = new CategoryList();

            if (nPseudoCats.HasFlag(PseudoCategories.Root))
            {
                var aCatRoot = new Category(Model, PseudoCategories.Root, null);
                vCats.Add(aCatRoot);
            }

            if (nPseudoCats.HasFlag(PseudoCategories.Auto))
            {
                // Only the Auto entry carries the suggested category name.
                var aAutoCat = new Category(Model, PseudoCategories.Auto, sSuggestedCategory);
                vCats.Add(aAutoCat);
            }

            if (nPseudoCats.HasFlag(PseudoCategories.Need))
            {
                var aNeedCat = new Category(Model, PseudoCategories.Need, null);
                vCats.Add(aNeedCat);
            }

            // FillCategories skips stock categories, so they appear once, ahead of the ordinary
            // ones, or not at all.
            if (!fNoStockCategories)
            {
                FillStockCategories(vCats);
            }

            FillCategories(vCats);

            return vCats;
        }

        /// <summary>Returns corresponding list of categories</summary>
        public CategoryList GetCategories(
            ICategorizableObject aSelectedObject,
            ViewID nView = ViewID.None)
        {
            // Need is always offered, while Auto is considered only in the account view or when no
            // view is given. For a statement entry, Auto needs a suggestion that differs from the
            // entry's UserCategory. Any other object gets Auto with no suggestion. Example: an
            // entry filed under "Food" whose suggestion is also "Food" gets no Auto entry.
            PseudoCategories nPseudos = PseudoCategories.Need;
            string sSuggestion = null;

            if ((nView == ViewID.Acct) || (nView == ViewID.None))
            {
                var aStatementEntry = aSelectedObject as AcctStmtEntry;
                if (aStatementEntry != null)
                {
                    Category aCat = aStatementEntry.SuggestCategory();
                    sSuggestion = aCat?.FullName;
                    if ((sSuggestion != null) && (sSuggestion != aStatementEntry.UserCategory))
                    {
                        nPseudos |= PseudoCategories.Auto;
                    }
                }
                else
                {
                    nPseudos |= PseudoCategories.Auto;
                }
            }

            return GetCategories(nPseudos, sSuggestion);
        }

        /// <summary>Get the stock categories</summary>
        public void FillStockCategories(IList<Category> vCats)
        {
            // The order is exclude, reclass, VAT, and a kind whose field is null is left out.
            if (m_aExcludeCategory != null)
            {
                vCats.Add(m_aExcludeCategory);
            }

            if (m_aReclassCategory != null)
            {
                vCats.Add(m_aReclassCategory);
            }

            if (m_aVatCategory != null)
            {
                vCats.Add(m_aVatCategory);
            }
        }

        /// <summary>Get all categories, excluding the stock categories</summary>
        public void FillCategories(IList<Category> vCats)
        {
            // Ordinary categories keep the collection's order.
            foreach (Category aCat in this)
            {
                if (aCat.StockCategory == StockCategory.None)
                {
                    vCats.Add(aCat);
                }
            }
        }

        /// <summary>Get accumulated budget for a number of months</summary>
        public decimal GetTotalBudgetAmount(int nMonths)
        {
            // Adds up each category's own amount for the given number of months, passing false to
            // the per-category call. Stock categories are not filtered out.
            decimal fBudget = 0;
            foreach (Category aCat in this)
            {
                fBudget += aCat.GetTotalBudgetAmount(nMonths, false);
            }
            return fBudget;
        }

        /// <summary>Delete all categories</summary>
        public void DeleteAllCategories()
        {
            // With an empty collection, the update bracket and the reference sweep are skipped,
            // but the expansion state is still cleared.
            if (Count > 0)
            {
                BeginUpdate();

                // The three stock fields are dropped together with the objects, and nothing
                // re-adds them here.
                RemoveObjectsAt(0, Count);

                m_aReclassCategory = null;
                m_aExcludeCategory = null;
                m_aVatCategory = null;

                // Set the 'UserCategory' member of each member to null
                foreach (Acct aAcct in Model.Accts)
                {
                    // A null name list makes _DeleteCategory clear every non-null UserCategory.
                    _DeleteCategory(aAcct.Stmt,  null);
                    _DeleteCategory(aAcct.Paymts, null);
                    _DeleteCategory(aAcct.Stos,  null);
                }
                _DeleteCategory(Model.Payees,   null);
                _DeleteCategory(Model.Mandates, null);

                EndUpdate();
            }

            m_aExpansion.Clear();
        }

        /// <summary>
        /// Find Category with matching full name
        /// </summary>
        public Category FindCategory(string sFullName)
        {
            // A null name is answered with null before the search's probe category is built.
            if (sFullName == null)
            {
                return null;
            }

            int nIdx = _FindCategory(sFullName);
            return CategoryAt(nIdx);
        }

        /// <summary>
        /// Find or create matching category by full name (split path with ':')
        /// </summary>
        public Category ResolveCategory(string sFullName)
        {
            // The name is normalized before both the empty test and the lookups, so a name that
            // normalizes to empty yields null.
            sFullName = Category.NormalizeFullName(sFullName);
            if (string.IsNullOrEmpty(sFullName))
            {
                return null;
            }

            // The Auto pseudo category name gives a fresh pseudo category, which is neither
            // searched for nor inserted.
            if (sFullName == AutoCategoryName)
            {
                return new Category(Model, PseudoCategories.Auto, null);
            }

            // A missing category is created and inserted, along with any missing parents. It gets
            // no stock setup and copies no parent settings.
            Category aCat = FindCategory(sFullName);
            if (aCat == null)
            {
                aCat = new Category(Model, sFullName);
                _InsertCategory(aCat);
            }

            return aCat;
        }

        /// <summary>Find matching category based on list of tokens (words from description)</summary>
        public Category FindMatch(List<string> vsTokens)
        {
            // The first category in collection order that has keywords and matches wins, so when
            // several match, their order decides. The result is null if none matches.
            foreach (Category aCat in this)
            {
                if (aCat.HaveKeywords)
                {
                    if (aCat.Match(vsTokens))
                    {
                        return aCat;
                    }
                }
            }

            return null;
        }

        /// <summary>Find matching category based on general strings</summary>
        public Category SuggestCategory(params string[] vsStrings)
        {
            // Words from all given strings are collected into one token list, so a match can draw
            // on words from different strings.
            var vsTokens = new List<string>();
            foreach (string sString in vsStrings)
            {
                CategoryRules.ExtractWords(sString, vsTokens);
            }
            return FindMatch(vsTokens);
        }

        /// <summary>Create a new category with the given parent category</summary>
        public Category CreateNewCategory(Category aParentCategory)
        {
            // A stock parent is ignored, so the new category is not placed under a stock category
            // and copies none of its settings.
            if ((aParentCategory != null) && (aParentCategory.StockCategory != StockCategory.None))
            {
                aParentCategory = null;
            }

            string sParentFullName = aParentCategory?.FullName;
            string sNewName = Txt.Get("Categories_NewCategoryName");
            string sNewFullName = Category.CombineFullName(sParentFullName, sNewName);

            string sNewUniqueFullName = sNewFullName;
            // The base full name is tried first, then the same name with a space and a counter
            // from 2 upward, until no category has it. Example: if "X" and "X 2" exist, "X 3" is
            // used. The counter is appended to the whole path, so only the last segment changes.
            for (int i = 2; ; i++)
            {
                if (FindCategory(sNewUniqueFullName) == null)
                {
                    break;
                }
                sNewUniqueFullName = sNewFullName + " " + i;
            }

            // The category is returned without being inserted, and adding it is left to the
            // caller.
            var aCat = new Category(Model, sNewUniqueFullName);

            if (aParentCategory != null)
            {
                // Only bucket, budget time, colour, icon and VAT percent come from the parent. All
                // other properties keep what the constructor gives them.
                aCat.Bucket        = aParentCategory.Bucket;
                aCat.BudgetTime    = aParentCategory.BudgetTime;
                aCat.ColorName     = aParentCategory.ColorName;
                aCat.IconName      = aParentCategory.IconName;
                aCat.VatPercent    = aParentCategory.VatPercent;
            }

            return aCat;
        }

        /// <summary>Reformats a category name (":" becomes " / ")</summary>
        public static string FormatCategoryForGrid(string sCategory)
        {
            // Null becomes an empty string, so the result is never null. Example: "Food:Bread"
            // becomes "Food / Bread".
            if (sCategory == null)
            {
                sCategory = string.Empty;
            }
            sCategory = sCategory.Replace(":", " / ");
            return sCategory;
        }

        //
        // Internals
        //
        internal Category ReclassCategory => m_aReclassCategory;

        internal Category ExcludeCategory => m_aExcludeCategory;

        internal Category VatCategory => m_aVatCategory;

        /// <summary>
        /// Add in stock categories
        /// </summary>
        internal void AddStockCategories()
        {
            // Each stock kind is handled only while its field is null. If a category already has
            // the stock name, that object is adopted and reconfigured, and the freshly built one
            // is discarded. Otherwise the new one is inserted directly.
            if (m_aReclassCategory == null)
            {
                Category aReclassCat = _CreateReclassCategory();
                Category aFoundReclassCat = FindCategory(aReclassCat.FullName);
                if (aFoundReclassCat == null)
                {
                    m_aReclassCategory = aReclassCat;
                    InsertObject(aReclassCat);
                }
                else
                {
                    m_aReclassCategory = aFoundReclassCat;
                    _SetupReclassCategory(aFoundReclassCat);
                }
            }

            if (m_aExcludeCategory == null)
            {
                Category aExcludeCat = _CreateExcludeCategory();
                Category aFoundExcludeCat = FindCategory(aExcludeCat.FullName);
                if (aFoundExcludeCat == null)
                {
                    m_aExcludeCategory = aExcludeCat;
                    InsertObject(aExcludeCat);
                }
                else
                {
                    m_aExcludeCategory = aFoundExcludeCat;
                    _SetupExcludeCategory(aFoundExcludeCat);
                }
            }

            // Don't create for ModelOEM.NoVAT
            if ((m_aVatCategory == null) && !ModelOEM.NoVAT)
            {
                Category aVatCat = _CreateVatCategory();
                Category aFoundVatCat = FindCategory(aVatCat.FullName);
                if (aFoundVatCat == null)
                {
                    m_aVatCategory = aVatCat;
                    InsertObject(aVatCat);
                }
                else
                {
                    m_aVatCategory = aFoundVatCat;
                    _SetupVatCategory(aFoundVatCat);
                }
            }
        }

        //
        // XML serialization
        //
        protected override void OnReadXml(XmlReader aXmlReader)
        {
            // Each element goes through _InsertCategory, so empty and repeated names are dropped
            // and missing parents are created, all inside one update bracket. Unlike OnLoadObject,
            // this path does not set the stock category fields.
            BeginUpdate();

            aXmlReader.ReadStartElement("Categories");
            if (!aXmlReader.EOF)
            {
                while (aXmlReader.IsStartElement("Category"))
                {
                    Category aCat = Category.ReadXml(Model, aXmlReader);
                    _InsertCategory(aCat);
                }
                aXmlReader.ReadEndElement();
            }

            EndUpdate();
        }

        protected override void OnWriteXml(XmlWriter aXmlWriter)
        {
            aXmlWriter.WriteStartElement("Categories");
            // Categories are written in collection order, one element each, inside a single
            // Categories element, which is the shape OnReadXml reads back.
            foreach (ModelObject aObj in this)
            {
                var aCat = (Category)aObj;
                aCat.WriteXml(aXmlWriter);
            }
            aXmlWriter.WriteEndElement();
        }

        //
        // Internals
        //
        private Category _CreateReclassCategory()
        {
            // The name comes from Txt.Get, and the same setup method configures both a new stock
            // category and an adopted existing one.
            var aReclassCat = new Category(Model, Txt.Get("Categories_ReclassCategoryFullName"));
            _SetupReclassCategory(aReclassCat);
            return aReclassCat;
        }

        private void _SetupReclassCategory(Category aReclassCat)
        {
            aReclassCat.BeginUpdate();
            // The properties are set while the stock flag is off, and the flag is restored last,
            // all inside the category's own update bracket. Reclass and exclude both go to the
            // Exclude totals bucket with zero budget and zero VAT.
            aReclassCat.SetStockCategory(StockCategory.None, false); // remove flag temporarily
            aReclassCat.IconName       = "reclass";
            aReclassCat.Description    = Txt.Get("Categories_ReclassCategoryDescription");
            aReclassCat.Bucket         = CategoryTotalsBucket.Exclude;
            aReclassCat.BudgetAmount   = 0;
            aReclassCat.BudgetTime     = CategoryTotalsRange.None;
            aReclassCat.VatPercent     = 0.0m;
            aReclassCat.ColorName      = null; // do not override color
            aReclassCat.SetStockCategory(StockCategory.Reclass, true);
            aReclassCat.EndUpdate();
        }

        private Category _CreateExcludeCategory()
        {
            var aExcludeCat = new Category(Model, Txt.Get("Categories_ExcludeCategoryFullName"));
            _SetupExcludeCategory(aExcludeCat);
            return aExcludeCat;
        }

        private void _SetupExcludeCategory(Category aExcludeCat)
        {
            aExcludeCat.BeginUpdate();
            aExcludeCat.SetStockCategory(StockCategory.None, false); // remove flag temporarily
            aExcludeCat.IconName       = "exclude";
            aExcludeCat.Description    = Txt.Get("Categories_ExcludeCategoryDescription");
            aExcludeCat.Bucket         = CategoryTotalsBucket.Exclude;
            aExcludeCat.BudgetAmount   = 0;
            aExcludeCat.BudgetTime     = CategoryTotalsRange.None;
            aExcludeCat.VatPercent     = 0.0m;
            aExcludeCat.ColorName      = null; // do not override color
            aExcludeCat.SetStockCategory(StockCategory.Exclude, true);
            aExcludeCat.EndUpdate();
        }

        private Category _CreateVatCategory()
        {
            var aVatCat = new Category(Model, Txt.Get("Categories_VatCategoryFullName"));
            _SetupVatCategory(aVatCat);
            return aVatCat;
        }

        private void _SetupVatCategory(Category aVatCat)
        {
            aVatCat.BeginUpdate();
            aVatCat.SetStockCategory(StockCategory.None, false); // remove flag temporarily
            aVatCat.IconName       = "vat";
            aVatCat.Description    = Txt.Get("Categories_VatCategoryDescription");
            // Unlike reclass and exclude, the VAT category uses the Auto totals bucket.
            aVatCat.Bucket         = CategoryTotalsBucket.Auto;
            aVatCat.BudgetAmount   = 0;
            aVatCat.BudgetTime     = CategoryTotalsRange.None;
            aVatCat.VatPercent     = 0.0m;
            aVatCat.ColorName      = null; // do not override color
            aVatCat.SetStockCategory(StockCategory.Vat, true);
            aVatCat.EndUpdate();
        }

        /// <summary>Find a category object with exact matching category name.</summary>
        private int _FindCategory(string sFullName)
        {
            // A temporary category carrying only the name serves as the search key. Callers treat
            // a negative result as not found.
            var aCat = new Category(Model, sFullName);
            return BinarySearchObject(aCat);
        }

        /// <summary>Insert new Category</summary>
        private void _InsertCategory(Category aNewCat)
        {
            if (string.IsNullOrEmpty(aNewCat.FullName))
            {
                return; // Name is required
            }

            if (BinarySearchObject(aNewCat) >= 0)
            {
                return; // Duplicate name
            }

            // Parents are ensured first through recursion. For example, inserting "A:B:C" into an
            // empty collection creates "A", then "A:B", and then inserts "A:B:C".
            string sFullParentName = aNewCat.ParentFullName;
            if (sFullParentName != null)
            {
                Category aParentCat;

                // Find or create exact match parent category.
                int nParentIdx = _FindCategory(sFullParentName);
                if (nParentIdx < 0)
                {
                    aParentCat = new Category(Model, sFullParentName);
                    _InsertCategory(aParentCat);
                }
                else
                {
                    aParentCat = CategoryAt(nParentIdx);
                }

                // Ensure proper full name path on category.
                if (sFullParentName != aParentCat.FullName)
                {
                    // The search can match a parent whose stored full name differs from the parent
                    // path in the new name. The child is then renamed onto the stored name, so its
                    // path agrees with its parent.
                    sFullParentName = aParentCat.FullName;
                    aNewCat.SetFullName(sFullParentName + ":" + aNewCat.Name);
                }
            }

            InsertObject(aNewCat);
        }

        /// <summary>
        /// Remove Category.  Also, delete any categories that begin with the
        /// category full name to be removed.  Any deleted categories are
        /// filled in the list returned, including the given category itself.
        /// </summary>
        private List<Category> _RemoveCategory(Category aCat)
        {
            int nIdx = IndexOf(aCat);
            if (nIdx < 0)
            {
                return null; // not found
            }

            var vDeletedCategories = new List<Category>();

            BeginUpdate();
            RemoveObjectAt(nIdx);
            vDeletedCategories.Add(aCat);

            // Subcategories are expected to follow their parent directly. The loop therefore keeps
            // removing at the same index while each next item belongs to the removed full name,
            // and it stops at the first that does not. Example: removing "Food" also takes
            // "Food:Bread" and "Food:Fruit" when they follow it.
            while (nIdx < Count)
            {
                var aSubCat = CategoryAt(nIdx);
                if (!aSubCat.BelongsTo(aCat.FullName))
                {
                    break;
                }

                RemoveObjectAt(nIdx);
                vDeletedCategories.Add(aSubCat);
            }
            EndUpdate();

            return vDeletedCategories;
        }

        /// <summary>Set to null the 'UserCategory' member in any matching object</summary>
        private static void _DeleteCategory(
            ModelCollection vCatObjects,
            List<string> vsDeleteNames)
        {
            // A null collection is skipped. A null name list clears every set UserCategory, and
            // otherwise only exact matches to a deleted full name are cleared. Objects with no
            // category are left unchanged.
            if (vCatObjects == null)
            {
                return;
            }

            vCatObjects.BeginUpdate();
            foreach (ICategorizableObject aObj in vCatObjects)
            {
                string sUserCategory = aObj.UserCategory;
                if (sUserCategory == null)
                {
                    continue;
                }
                if ((vsDeleteNames == null) || vsDeleteNames.Contains(sUserCategory))
                {
                    aObj.UserCategory = null;
                }
            }
            vCatObjects.EndUpdate();
        }

        /// <summary>Update 'UserCategory' member in any matching object with a new category name</summary>
        private static void _RenameCategory(
            ModelCollection vCatObjects,
            Dictionary<string, string> vRenameMap)
        {
            // Nothing happens without both a collection and a map. Matching is by exact full name,
            // and the objects change inside the collection's update bracket.
            if ((vCatObjects == null) || (vRenameMap == null))
            {
                return;
            }

            vCatObjects.BeginUpdate();
            foreach (ICategorizableObject aObj in vCatObjects)
            {
                string sOldCatName = aObj.UserCategory;
                if ((sOldCatName != null) && vRenameMap.TryGetValue(sOldCatName, out string sNewCatName))
                {
                    aObj.UserCategory = sNewCatName;
                }
            }
            vCatObjects.EndUpdate();
        }

        // Category expand/collapse flags
        private CategoryExpansion m_aExpansion;

        // Stock reclass category
        private Category m_aReclassCategory;

        // Stock exclude category
        private Category m_aExcludeCategory;

        // Stock VAT category
        private Category m_aVatCategory;
    }
}
