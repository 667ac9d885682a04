/*
 * Lists the model's payers, refreshing on each Changed event from the payer collection and
 * unsubscribing in Dispose. The new-payer command is reused once it is in the owner collection.
 * The empty text tells an empty list apart from an empty quick-search result, and FindPayer jumps
 * to a payer by its first letter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class PayersView : ModelObjectView<Payer>
    {
        #region Public Methods
        public PayersView(Model aModel)
            : base(aModel, ViewID.Payers)
        {
            m_vPayers = aModel.Payers;
            m_vPayers.Changed += new EventHandler(Payers_Changed);
        }

        public override void Dispose()
        {
            if (m_vPayers != null)
            {
                m_vPayers.Changed -= new EventHandler(Payers_Changed);
                // Clearing the field makes a second Dispose skip the unsubscribe.
                m_vPayers = null;
            }
            base.Dispose();
        }

        protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
        {
            // Looks the command up by name and creates it only when it is missing.
            CommandInfo vCommand = vOwnerCollection.Get("CommandNewPayer");
            if (vCommand == null)
            {
                vCommand = new CommandNewPayer(aFormHost);
                vOwnerCollection.Add(vCommand);
            }
            return vCommand;
        }

        #endregion

        #region Public Overrideable Properties
        public override string EmptyText
        {
            get
            {
                // A non-empty quick search means the filter hid everything, so a different message
                // is shown.
                if (String.IsNullOrEmpty(QuickSearchText))
                {
                    return Txt.Get("PayersView_Empty");
                }
                else
                {
                    return Txt.Get("PayersView_EmptyNoFilterResult");
                }
            }
        }
        #endregion

        #region Domain-specific Methods

        /// <summary>
        /// Returns the first listed payer whose name starts with ch, ignoring case, e.g. 'm'
        /// matches "Market"; null or empty names are skipped, and null is returned when nothing
        /// matches.
        /// </summary>
        public Payer FindPayer(char ch)
        {
            foreach (Payer vPayer in GetObjects())
            {
                if (!String.IsNullOrEmpty(vPayer.Name))
                {
                    if (char.ToUpper(vPayer.Name[0]) == char.ToUpper(ch))
                    {
                        return vPayer;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Protected Overrideable Methods

        protected override IEnumerable OnProvideCollection()
        {
            return m_vPayers;
        }

        #endregion

        #region Delegates and Events
        void Payers_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }
        #endregion

        #region Private attributes
        private Payers m_vPayers;
        #endregion
    }
}
