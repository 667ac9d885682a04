/*
 * Holds the model's invoices and computes totals over them. The amount totals add each invoice's
 * AmountOpen after converting it into the default currency. FindMatch runs Invoice.Match on every
 * invoice in the given state and returns an invoice only when exactly one has the top score of at
 * least 2. Import adds an invoice only when no invoice in the collection has the same number.
 * Every change to the collection regenerates the invoice notifications, and loading builds each
 * element with Invoice's binary constructor.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.Swift;

namespace Galvira.FinModel
{
    public class Invoices : ModelCollection
    {
        internal Invoices(Model aModel)
        : base(aModel, aModel)
        { }

        /// <summary>
        /// Copies the current elements into a new array, so later changes to the collection don't
        /// affect the result.
        /// </summary>
        public Invoice[] GetInvoices()
        {
            List<Invoice> aInvoices = new List<Invoice>(Count);
            foreach (Invoice iInvoice in this) aInvoices.Add(iInvoice);
            return aInvoices.ToArray();
        }

        public int InDefaultCount
        {
            get 
            {
                int nCount = 0;
                foreach (ModelObject iModelObject in this)
                    { if (((Invoice)iModelObject).InDefault) nCount++; }
                return nCount;
            }
        }

        /// <summary>
        /// Sums the open amount of each invoice in default after converting it to the default
        /// currency, so dunning charges and interest are included.
        /// </summary>
        public decimal InDefaultAmount
        {
            get 
            {
                decimal nAmount = 0;
                string sTarget = World.WorldInfo.DefaultCurrencyCode;
                foreach (Invoice iInvoice in this)
                {
                    if (iInvoice.InDefault)
                    {
                        decimal nInvoiceAmount = Model.ExchangeRates.Convert(iInvoice.CurrencyCode, sTarget, iInvoice.AmountOpen);
                        nAmount += nInvoiceAmount;
                    }
                }
                return nAmount;
            }
        }

        public int OpenCount
        {
            get
            {
                int nCount = 0;
                foreach (ModelObject iModelObject in this) 
                    { if (((Invoice)iModelObject).InvoiceState == InvoiceState.Open) nCount++; }
                return nCount;
            }
        }

        /// <summary>
        /// Like InDefaultAmount, but over all Open invoices whether or not they are in default.
        /// </summary>
        public decimal OpenAmount
        {
            get
            {
                decimal nAmount = 0;
                string sTarget = World.WorldInfo.DefaultCurrencyCode;
                foreach (Invoice iInvoice in this)
                {
                    if (iInvoice.InvoiceState == InvoiceState.Open)
                    {
                        decimal nInvoiceAmount = Model.ExchangeRates.Convert(iInvoice.CurrencyCode, sTarget, iInvoice.AmountOpen);
                        nAmount += nInvoiceAmount;
                    }
                }
                return nAmount;
            }
        }

        #region Associate

        /// <summary>
        /// Keeps every invoice that ties the best score of 2 or more and returns null on a tie, so
        /// a statement entry is never assigned when the result is ambiguous. With scores 3, 3 and 2
        /// the result is null; with 3 and 2 it is the invoice that scored 3.
        /// </summary>
        public Invoice FindMatch(AcctStmtEntry aEntry, InvoiceState nState = InvoiceState.Open)
        {
            List<Invoice> aInvoices = new List<Invoice>();
            
            int nMatchHigh = 0;
            foreach (Invoice iInvoice in this)
            {
                // Filter invoices with desired invoice state
                if (nState != iInvoice.InvoiceState) continue;

                // Retrieve match between each invoice and acct-stmt entry
                int nMatch = iInvoice.Match(aEntry);

                // Skip invoices with match less than 2 points
                if (nMatch < 2) continue;

                // A higher score drops all earlier candidates; an equal score adds one more
                // candidate.
                if (nMatch > nMatchHigh)
                {
                    aInvoices.Clear();
                    aInvoices.Add(iInvoice);
                    nMatchHigh = nMatch;
                }
                else if ( nMatch == nMatchHigh)
                {
                    aInvoices.Add(iInvoice);
                }
            }

            // Return the invoice or null depending on the match result
            if (aInvoices.Count == 1) return aInvoices[0];
            else return null;
        }
        #endregion

        #region Import

        /// <summary>
        /// Rejects the invoice when its number equals that of an existing invoice, using exact,
        /// case-sensitive string equality; returns true only after adding it.
        /// </summary>
        public bool Import(Invoice aInvoice)
        {
            string sInvoiceNumber = aInvoice.InvoiceNumber;
            foreach(ModelObject iModelObject in this)
            {
                string sAggregatedInvoiceNumber = ((Invoice)iModelObject).InvoiceNumber;
                if (sAggregatedInvoiceNumber == sInvoiceNumber) return false;
            }

            Add(aInvoice);
            return true;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Prefix for the references that the new-invoice constructor draws through
        /// BuildNextReference.
        /// </summary>
        public override string ReferencePrefix
        { get { return @"RF"; } }

        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        { 
            return new Invoice(Model, aBinData);
        }

        /// <summary>
        /// Runs the base handling first and then rebuilds the notifications after every add,
        /// removal or change reported to this collection.
        /// </summary>
        protected override void OnChanged(ModelCollectionChangedEventArgs aArgs)
        {
            base.OnChanged(aArgs);

            InvoiceNotification.ProduceNotifications(Model);
        }
        #endregion
    }
}
