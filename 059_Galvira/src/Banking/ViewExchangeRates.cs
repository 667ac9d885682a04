/*
 * Shows exchange rates in a grid fed by an ExchangeRatesView built from the main form's model, and
 * sends each grid action to the payments forms. The view's Changed event is subscribed only
 * between grid activation and deactivation, and every change calls RefreshView. Enter and
 * double-click open a rate read-only, F2 and the Edit item open it for editing, and New asks the
 * view for a fresh rate. A fixed rate anywhere in the selection disables both context menu items
 * and blocks deletion.
 */
using System;
using System.Windows.Forms;

using Galvira.Telvolix;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	internal sealed class ViewExchangeRates : ViewGridBase
    {
        internal ViewExchangeRates(MainForm aMainForm) : base(aMainForm, ViewID.ExchangeRates, false)
        {
            // The model view is created once for this grid view and is kept until Dispose.
            m_aExchangeRatesView = new ExchangeRatesView(aMainForm.Model);
        }

        protected override void Dispose(bool fDisposing)
        {
            // The model view is disposed only on the explicit disposing path, and the field is set
            // to null so a second call skips it.
            if (fDisposing)
            {
                if (m_aExchangeRatesView != null)
                {
                    m_aExchangeRatesView.Dispose();
                    m_aExchangeRatesView = null;
                }
            }
            base.Dispose(fDisposing);
        }

        /// <summary>
        /// Edit and Delete go ahead of the standard context items, and their references are kept so
        /// OnContextMenuOpening can switch them on or off. The reload tool runs the view's download
        /// command for the main form's online banking.
        /// </summary>
        protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
        {
            GridInitialize(1, true, null);
            m_aEditMenuItem = ContextMenuAddMenuItem(Txt.Get("Edit"));
            m_aDeleteMenuItem = ContextMenuAddMenuItem(Txt.Get("Delete"));
            ContextMenuAddStandardItems(false);

            m_aEditMenuItem.Click += EditMenuItem_Click;
            m_aDeleteMenuItem.Click += DeleteMenuItem_Click;
            AddToolBar();
            AddToolNew();
            AddToolReload(m_aExchangeRatesView.GetDownloadExchangeRatesCommand(MainForm.OnlineBanking));
            AddToolPrint();
        }

        protected override IModelObjectView OnGridActivate()
        {
            // Subscribing here and unsubscribing in OnGridDeactivate limits refreshes to the time
            // the grid is active; a subscribe without the matching removal would run RefreshView
            // more than once for each change.
            m_aExchangeRatesView.Changed += ExchangeRatesView_Changed;
            return m_aExchangeRatesView;
        }

        protected override void OnGridDeactivate()
        {
            m_aExchangeRatesView.Changed -= ExchangeRatesView_Changed;
        }

        protected override ModelObject[] OnRefillGrid()
        {
            ModelObject[] aObjects = m_aExchangeRatesView.GetObjects();
            return aObjects;
        }

        protected override void OnDoubleClick(ModelObject aObject, string sColumnTag)
        {
            _ShowExchangeRate((ExchangeRate)aObject);
        }

        /// <summary>
        /// Reports the key as handled even when no row is selected, because _ShowExchangeRate
        /// ignores null.
        /// </summary>
        protected override bool OnKeyDownEnter(ModelObject aObject)
        {
            _ShowExchangeRate((ExchangeRate)aObject);
            return true;
        }

        protected override bool OnKeyDownF2(ModelObject aObject)
        {
            _EditExchangeRate((ExchangeRate)aObject);
            return true;
        }

        /// <summary>
        /// The result of the delete, which is false in every case where nothing was removed, is
        /// passed on as whether the key was handled.
        /// </summary>
        protected override bool OnKeyDownDelete(ModelObjectList vSelection)
        {
            return _DeleteExchangeRates(vSelection);
        }

        protected override bool OnContextMenuOpening(ModelObjectList vSelection)
        {
            // One fixed rate disables both items at once. Otherwise Edit needs exactly one row and
            // Delete needs at least one: three unfixed rates leave Edit off and Delete on, and two
            // rates with one fixed leave both off. Both paths return false.
            foreach (ExchangeRate aRate in vSelection)
            {
                if (aRate.Fixed)
                {
                    m_aEditMenuItem.Enabled = false;
                    m_aDeleteMenuItem.Enabled = false;
                    return false;
                }
            }

            m_aEditMenuItem.Enabled = (vSelection.Count == 1);
            m_aDeleteMenuItem.Enabled = (vSelection.Count > 0);
            return false;
        }

		protected override bool Newable
		{
			get
			{
				return true;
			}
		}

        protected override void OnNew()
        {
            _NewExchangeRate();
        }

        private void ExchangeRatesView_Changed(object sender, EventArgs e)
        {
            // Runs on every change of the model view while the grid is active.
            RefreshView();
        }

        private void EditMenuItem_Click(object sender, EventArgs e)
        {
            // The single-selection lookup may give null, which _EditExchangeRate ignores.
            _EditExchangeRate(_GetSelectedExchangeRate());
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            _DeleteExchangeRates(GridGetSelection());
        }

        private ExchangeRate _GetSelectedExchangeRate()
        {
            return (ExchangeRate)GridGetSingleSelection();
        }

        private void _ShowExchangeRate(ExchangeRate aExchangeRate)
        {
            // A null rate is ignored, so callers may pass a selection lookup result without
            // checking it.
            if (aExchangeRate != null)
            {
                MainForm.Payments.ShowExchangeRate(aExchangeRate, FormMode.Show);
            }
        }

        private void _EditExchangeRate(ExchangeRate aExchangeRate)
        {
            if (aExchangeRate != null)
            {
                MainForm.Payments.ShowExchangeRate(aExchangeRate, FormMode.Edit);
            }
        }

        /// <summary>
        /// The new rate has no parent yet, so ShowExchangeRate opens it in create mode whichever
        /// mode is passed; nothing is opened when the view returns null.
        /// </summary>
        private void _NewExchangeRate()
        {
            ExchangeRate aExchangeRate = m_aExchangeRatesView.NewExchangeRate();
            if (aExchangeRate != null)
            {
                MainForm.Payments.ShowExchangeRate(aExchangeRate, FormMode.Edit);
            }
        }

        /// <summary>
        /// Returns false for a null or empty selection, for a selection holding a fixed rate and
        /// when the user declines the warning, so the key is reported unhandled and nothing is
        /// removed.
        /// </summary>
        private bool _DeleteExchangeRates(ModelObjectList vSelection)
        {
            if ((vSelection == null) || (vSelection.Count == 0))
            {
                return false;
            }
            foreach (ExchangeRate aRate in vSelection)
            {
                if (aRate.Fixed)
                {
                    return false;
                }
            }
            if (!Txt.ShowWarning("ViewExchangeRates_ConfirmDelete"))
            {
                return false;
            }
            Model.ExchangeRates.RemoveList(vSelection);
            return true;
        }

        /// <summary>
        /// Source of the grid rows and of new rates; it is null once Dispose has run.
        /// </summary>
        private ExchangeRatesView m_aExchangeRatesView;
        private ToolStripMenuItem m_aEditMenuItem;
        private ToolStripMenuItem m_aDeleteMenuItem;
    }
}
