/*
 * Base class for context menu commands that act on the current selection, which arrives as the
 * command context. Refresh and execute both turn a null context into an empty list before calling
 * the virtual hooks, so overrides never see null. By default an item is enabled when anything is
 * selected, and activation raises the Activated event.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class ContextMenuItem : Command
    {
        public event EventHandler<ModelObjectList> Activated;
        public event EventHandler<ModelObjectList> SelectObjects;

        public ContextMenuItem(string sCommandID, IFormHost aOwnerFormHost)
            : base(sCommandID, aOwnerFormHost, CommandType.ImmediateAction)
        {
            // Starts disabled and stays so until RefreshEnabledState runs with a selection.
            SetEnabled(false);
        }

        public override void Dispose()
        {
            // Clearing the events drops subscriber references before the base disposes.
            Activated = null;
            SelectObjects = null;

            base.Dispose();
        }

        public sealed override void RefreshEnabledState(object aContext)
        {
            ModelObjectList vSelectedItems = (ModelObjectList)aContext;
            if (vSelectedItems == null) vSelectedItems = new ModelObjectList();

            OnRefreshEnabledState(vSelectedItems);
        }

        public sealed override void Execute(object aContext)
        {
            ModelObjectList vSelectedItems = (ModelObjectList)aContext;
            if (vSelectedItems == null) vSelectedItems = new ModelObjectList();

            OnActivated(vSelectedItems);
        }

        public virtual void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // Default rule: one or more selected objects enable the item, and zero disables it.
            SetEnabled(vSelectedItems.Count > 0);
        }

        public virtual void OnActivated(ModelObjectList vSelectedItems)
        {
            Activated?.Invoke(this, vSelectedItems);
        }

        public virtual void OnSelectObjects(ModelObjectList vSelectedItems)
        {
            SelectObjects?.Invoke(this, vSelectedItems);
        }
    }
}
