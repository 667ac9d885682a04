/*
 * Base for giro order builders where the first bank parameter decides whether the ordering account
 * is written into the order segment.
 */
using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Base class for the Auth trustee banks management order builders.
    /// </summary>
    public abstract class FinLanravo2ManagementOrderBuilder : FinOrderBuilder
    {
        public FinLanravo2ManagementOrderBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
        }

        public bool OrderingAcctRequired {
            get {
                return this.GetBoolParameter(1);
            }
        }

        protected override FinSegment BuildOrderSegment(FinAcct aOrderAcct)
        {
            // This throws only when the parameter requires an account and none is given. When it
            // is not required, any account passed in is dropped and null is passed on.
            if (aOrderAcct == null && this.OrderingAcctRequired)
            {
                throw new ArgumentException("aOrderAcct");
            }
            return base.BuildOrderSegment(this.OrderingAcctRequired ? aOrderAcct : null);
        }
    }
}
