using System;
using System.Collections.Generic;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    /// <summary>
    /// Implements online operation for sending outbox orders.
    /// </summary>
    public class OnlineSendOrdersScript : OnlineScript
    {
        public OnlineSendOrdersScript(Model aModel, OutboxOrder aOrder) : base(aModel)
        {
            m_vOrders = new OutboxOrder[] { aOrder };

            Title = Txt.Get("OnlineSendOrdersScript_SendOrder");
        }

        public OnlineSendOrdersScript(Model aModel, OutboxOrder[] vOrders) : base(aModel)
        {
            m_vOrders = vOrders;

            Title = Txt.Get("OnlineSendOrdersScript_SendOrders");
        }

        /// <summary>
        /// Sending orders needs user interaction, for example a TAN, so the script runs modally.
        /// </summary>
        public override bool Modal { get { return true; } }

        // Implementation

        protected override void Run()
        {
            // A null or empty order array ends the run with an info message, and no license check,
            // connection or callback happens.
            if (m_vOrders == null || m_vOrders.Length == 0)
            {
                DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineSendOrdersScript_NothingToBeSent"));
                return;
            }

            // Sorting groups orders by contact so that each contact is connected to once instead
            // of once per switch between contacts.
            this._SortOrders();

            var aCurrentContact = null as OnlineContact;        // The one OnlineContact in which we are currently connected.
            var vSentOrders = new List<OutboxOrder>();          // Output list.
            bool fIsLicenseChecked = false;

            try
            {
                foreach (var aOrder in m_vOrders)
                {
                    if (IsAborted)
                    {
                        break;
                    }

                    // The license is only checked for non-priority orders:
                    if (!aOrder.PriorityOrder && !fIsLicenseChecked)
                    {
                        if (!this.EnforceLicense())
                        {
                            break;
                        }

                        fIsLicenseChecked = true;
                    }

                    // Find the Contact that this order needs:
                    var aOrderAcct = aOrder.OrderAcct;
                    // An order without an account is reported as fatal and skipped, and the other
                    // orders still run.
                    if (aOrderAcct == null)
                    {
                        DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("OnlineSendOrdersScript_NoOrderAcct"));
                        continue;
                    }

                    var aNeededContact = this._GetContact(aOrderAcct);
                    if (aNeededContact == null)
                    {
                        // Last chance to abort:
                        CancelScript();
                        break;
                    }

                    // Connections are reused while consecutive orders share a contact; on a change
                    // the old one is closed before the new one opens.
                    if (aCurrentContact != aNeededContact)
                    {
                        // Time to disconnect from the current online contact:
                        if (aCurrentContact != null)
                        {
                            Disconnect(aCurrentContact, false);
                            aCurrentContact = null;
                        }

                        if (!Connect(aNeededContact))
                        {
                            // Could not connect - bail out at this point:
                            break;
                        }

                        aCurrentContact = aNeededContact;
                    }

                    // When the send result demands a disconnect, the run is cancelled and the
                    // order is not counted as sent.
                    if (this.SendOrder(aCurrentContact, aOrder).ShallDisconnect())
                    {
                        // The result demands to stop sending any further orders
                        CancelScript();
                        break;
                    }

                    vSentOrders.Add(aOrder);

                    OnlineScript.Callbacks.AfterSendOrder(this, aCurrentContact, aOrder);
                }

                if (aCurrentContact != null)
                {
                    // Time to disconnect from the current online contact:
                    Disconnect(aCurrentContact, false);
                    aCurrentContact = null;
                }

                // Order data is deleted for every order, including ones never sent because of an
                // abort or a break.
                foreach (var aOrder in m_vOrders)
                {
                    aOrder.DeleteOrderData();
                }

                OnlineScript.Callbacks.AfterSendOrders(this, vSentOrders.ToArray());
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "OnlineSendOrdersScript");

                if (aCurrentContact != null)
                {
                    Disconnect(aCurrentContact, true);      // force disconnect
                }

                throw;
            }
        }

        /// <summary>
        /// The user is asked only once per account; later orders for that account reuse its stored
        /// OrderContact.
        /// </summary>
        private OnlineContact _GetContact(Acct aAcct)
        {
            // Our algorithm: We only want to ask for one online contact per Acct then:
            var aOrderContact = null as OnlineContact;

            if (!m_vAlreadyAskedAccts.Contains(aAcct))
            {
                // The account is remembered only when a contact was chosen, so a cancelled choice
                // gives null and the caller aborts the run.
                aOrderContact = this.NaggingContact(aAcct, true);
                if (aOrderContact != null)
                {
                    m_vAlreadyAskedAccts.Add(aAcct);
                }
            }
            else
            {
                aOrderContact = aAcct.OrderContact;
            }

            return aOrderContact;
        }

        private void _SortOrders()
        {
            // Orders whose account has no OrderContact sort first; after that priority orders go
            // before others, then orders are ordered by contact GUID.
            int __CompareOrder(OutboxOrder aLeft, OutboxOrder aRight)
            {
                // - first, orders without a contact come first.
                var aLeftContactGuid = aLeft?.OrderAcct?.OrderContact;
                var aRightContactGuid = aRight?.OrderAcct?.OrderContact;
                if (aLeftContactGuid == null)
                {
                    return aRightContactGuid == null ? 0 : -1;
                }

                if (aRightContactGuid == null)
                {
                    return 1;
                }

                // - priority orders first, then in order of the contact GUID:
                if (aLeft.PriorityOrder != aRight.PriorityOrder)
                {
                    return aLeft.PriorityOrder ? -1 : 1;
                }

                // Priority is compared before the contact GUID, so a contact's orders can still be
                // split around the priority boundary.
                return aLeftContactGuid.ContactGuid.CompareTo(aRightContactGuid.ContactGuid);
            };

            Array.Sort(m_vOrders, __CompareOrder);
        }

        // Data

        OutboxOrder[] m_vOrders;

        /// <summary>
        /// Helper to make sure that we only ask once for a given Acct.
        /// </summary>
        List<Acct> m_vAlreadyAskedAccts = new List<Acct>();
    }

}
