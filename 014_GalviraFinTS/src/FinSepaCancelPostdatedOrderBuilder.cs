using System;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// This builds postdated SEPA order cancel segments, and returns an FinSepaOrder object.
    /// </summary>
    public class FinSepaCancelPostdatedOrderBuilder : FinSepaOrderBuilder
    {
        /// <summary>
        /// Internal so that only the concrete cancel builders, which supply segment info, can be
        /// created.
        /// </summary>
        internal FinSepaCancelPostdatedOrderBuilder(FinContact aContact, SepaMessageType nMsgType)
            : base(aContact, nMsgType, false)
        {            
        }
        /// <summary>
        /// If true, send FinSepaRemitt.OrderData along with FinSepaRemitt.SepaDoc.
        /// </summary>
        public bool OrderDataRequired
        {
            get { return ((FinOrderBuilder)this).GetBoolParameter(1); }
        }
        /// <summary>
        /// Build a SEPA order from the information in the builder.
        /// </summary>
        /// <remarks>
        /// The aSepaDoc parameter ist the document that should have been returned in the 
        /// FinSepaRemitt.SepaDoc property for the original order.
        /// </remarks>
        public FinSepaOrder Build(FinAcct aOrderAcct, Sepa.SepaDocument aSepaDoc, string sOrderID)
        {
            // All three inputs are needed to identify the order the bank should cancel.
            if ((aOrderAcct == null) || (aSepaDoc == null) || (sOrderID == null))
            {
                throw new ArgumentNullException();
            }

            FinSepaRemitt aSepaRemitt = new FinSepaRemitt(aOrderAcct, aSepaDoc);
            aSepaRemitt.OrderID = sOrderID;

            // build SEPA segment:
            FinSegment aSepaSegment = BuildSepaSegment(aSepaRemitt);

            return BuildSepaOrder(aSepaSegment, aSepaRemitt);
        }
        /// <summary>
        /// Like base.BuildSepaSegment(), but has parameters for document, OrderData and OrderID.
        /// </summary>
        protected override FinSegment BuildSepaSegment(FinSepaRemitt aSepaRemitt)
        {
            if (aSepaRemitt == null)
            {
                throw new ArgumentNullException();
            }
            // Cancelling requires the bank's order ID; an empty one is rejected before any segment
            // is built.
            if (String.IsNullOrEmpty(aSepaRemitt.OrderID))
            {
                throw new ArgumentException("Must provide OrderID in FinSepaRemitt.");
            }

            FinSegment aSepaSegment = base.BuildSepaSegment(aSepaRemitt);

            // The order ID is written after the base segment so the base cannot overwrite it.
            aSepaSegment.SetStringElement(5, 1, aSepaRemitt.OrderID);
            return aSepaSegment;
        }
        internal override int GetParamGD(FinSepaOrderBuilder.Param nParam)
        {
            // Returning 0 for every parameter means none of the shared SEPA parameters are read
            // from group positions for these builders.
            return 0;
        }
    }
}
