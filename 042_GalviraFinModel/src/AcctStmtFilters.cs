/*
 * Keeps the saved statement filters in a model collection and exposes a fixed set of preset
 * filters that are built on demand and held apart from the collection's items. Saving, deleting
 * and their Can checks match names case-insensitively and refuse any name a preset filter already
 * uses, so a saved filter cannot take a preset's name.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
   public sealed class AcctStmtFilters : ModelCollection
   {
      #region Construction

      internal AcctStmtFilters(Model aModel) : base(aModel, aModel)
      {
      }

      #endregion
      #region Non-Public Members

      /// <summary>
      /// Cache filled on first access to PresetFilters; null until then.
      /// </summary>
      private AcctStmtFilter[] m_vPresetFilters;

      #endregion
      #region ModelCollection Members

      /// <summary>
      /// Builds one filter per period from GetAllPresetFilterValues on first access and returns
      /// that same array afterwards, so all callers share these instances.
      /// </summary>
      public AcctStmtFilter[] PresetFilters
      {
         get
         {
            if (m_vPresetFilters == null)
            {
               List<AcctStmtFilter> vPresetFilters = new List<AcctStmtFilter>();
               foreach (AcctStmtFilterPeriod nPeriod in AcctStmtFilterPeriodConverter.GetAllPresetFilterValues())
               {
                  vPresetFilters.Add(new AcctStmtFilter(Model, nPeriod));
               }
               m_vPresetFilters = vPresetFilters.ToArray();
            }
            return m_vPresetFilters;
         }
      }

      /// <summary>
      /// Rebuilds a saved filter from its persisted binary data when the collection loads.
      /// </summary>
      protected override ModelObject OnLoadObject(PersistBinData aBinData)
      {
         return new AcctStmtFilter(Model, aBinData);
      }

      #endregion
      #region Public Members

      public AcctStmtFilter FindFilter(string sFilterName)
      {
         return _FindFilter(this, sFilterName);
      }

      /// <summary>
      /// Returns false and changes nothing for a null or null-period filter, an empty name, a
      /// preset name, a filter that already has a parent, or a preset filter. Otherwise any saved
      /// filter with the same name, ignoring case, is replaced, with the removal and insertion
      /// placed between BeginUpdate and EndUpdate.
      /// </summary>
      public bool SaveFilter(AcctStmtFilter aFilter)
      {
         if ((aFilter == null)  ||  aFilter.IsNullFilter)
         {
            return false;
         }
         if ((string.IsNullOrEmpty(aFilter.FilterName))  ||  _IsPresetFilterName(aFilter.FilterName))
         {
            return false;
         }
         if (aFilter.Parent != null)
         {
            return false;
         }
         if (aFilter.IsPresetFilter)
         {
            return false;
         }

         BeginUpdate();

         // Remove existing matching filter
         AcctStmtFilter aExisting = FindFilter(aFilter.FilterName);
         if (aExisting != null)
         {
            RemoveObject(aExisting);
         }

         // Insert new filter
         InsertObject(aFilter);

         EndUpdate();

         return true; 
      }

      public bool CanSaveFilter(string sFilterName)
      {
         // A null result from Model.Trim is taken as no usable name; DeleteFilter and
         // CanDeleteFilter apply the same rule.
         sFilterName = Model.Trim(sFilterName);
         if (sFilterName == null)
         {
            return false;
         }
         return !_IsPresetFilterName(sFilterName);
      }

      public bool DeleteFilter(string sFilterName)
      {
         sFilterName = Model.Trim(sFilterName);
         if (sFilterName == null)
         {
            return false;
         }
         AcctStmtFilter aFilter = FindFilter(sFilterName);
         if (aFilter != null)
         {
            Remove(aFilter);
            return true;
         }
         return false;
      }

      public bool CanDeleteFilter(string sFilterName)
      {
         sFilterName = Model.Trim(sFilterName);
         if (sFilterName == null)
         {
            return false;
         }
         if (_IsPresetFilterName(sFilterName))
         {
            return false;
         }
         return FindFilter(sFilterName) != null;
      }

      #endregion
      #region Internal Members

      #endregion
      #region Non-Public Members

      /// <summary>
      /// Checks against the cached presets, which builds them on first use.
      /// </summary>
      private bool _IsPresetFilterName(string sFilterName)
      {
         return _FindFilter(this.PresetFilters, sFilterName) != null;
      }

      private AcctStmtFilter _FindFilter(System.Collections.IEnumerable vFilters, string sFilterName)
      {
         foreach (AcctStmtFilter aFilter in vFilters)
         {
            // Ordinal comparison that ignores case, so "Salary" and "SALARY" match; a null name
            // matches only a filter whose name is also null.
            if (string.Compare(sFilterName, aFilter.FilterName, StringComparison.OrdinalIgnoreCase) == 0)
            {
               return aFilter;
            }
         }
         return null;
      }

      #endregion
   }
}
