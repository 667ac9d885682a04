/*
 * Lists the model's payees whose type is CdtAccnt or DebtAccnt, refreshing whenever the payee
 * collection raises Changed and unsubscribing in Dispose. Type filtering runs before the base
 * filter, and the empty-list text depends on whether quick search is active. FindPayee jumps to a
 * payee by its first letter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class PayeesView : ModelObjectView<Payee>
    {
        #region Public Methods
        public PayeesView(Model aModel)
            : base(aModel, ViewID.Payees)
        {
            m_vPayees = aModel.Payees;
            m_vPayees.Changed += new EventHandler(Payees_Changed);
        }

        public override void Dispose()
        {
            if (m_vPayees != null)
            {
                // Removing with a new delegate still works because delegates compare equal by
                // target and method.
                m_vPayees.Changed -= new EventHandler(Payees_Changed);
                m_vPayees = null;
            }
            base.Dispose();
        }

        protected override CommandInfo OnProduceNewCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
        {
            // The command is reused when the owner collection already holds one with this name.
            CommandInfo vCommand = vOwnerCollection.Get("CommandNewPayee");
            if (vCommand == null)
            {
                vCommand = new CommandNewPayee(aFormHost);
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
                // A non-empty quick search means the list is empty because of the filter, so a
                // different message is shown.
                if (String.IsNullOrEmpty(QuickSearchText))
                {
                    return Txt.Get("PayeesView_Empty");
                }
                else
                {
                    return Txt.Get("PayeesView_EmptyNoFilterResult");
                }
            }
        }
        #endregion

        #region Domain-specific Methods

        /// <summary>
        /// Returns the first listed payee whose name starts with ch, ignoring case through ToUpper,
        /// e.g. 'b' matches "Bakery"; null or empty names are skipped, and null is returned if
        /// nothing matches.
        /// </summary>
        public Payee FindPayee(char ch)
        {
            foreach (Payee vPayee in GetObjects())
            {
                if (!String.IsNullOrEmpty(vPayee.Name))
                {
                    if (char.ToUpper(vPayee.Name[0]) == char.ToUpper(ch))
                    {
                        return vPayee;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Protected Overrideable Methods

        protected override IEnumerable OnProvideCollection()
        {
            return m_vPayees;
        }

        protected override bool OnFilterObject(Payee aObject)
        {
            // Payees with neither type flag are dropped before the base filter is consulted.
            if ((aObject.PayeeType & PAYEETYPES) == 0)
            {
                return false;
            }
            return base.OnFilterObject(aObject);
        }

        #endregion

        #region Delegates and Events
        void Payees_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }
        #endregion

        #region Private attributes
        /// <summary>
        /// Flag mask of the payee types this view shows.
        /// </summary>
        private const PayeeTypes PAYEETYPES =
            PayeeTypes.CdtAccnt |
            PayeeTypes.DebtAccnt;
        private Payees m_vPayees;
        #endregion
    }
}
