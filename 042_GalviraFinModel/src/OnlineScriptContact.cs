using System.Collections.Generic;

using Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// Groups an OnlineContact instance with the Accts that we belief are using this OnlineContact.
    /// This is used by us between our deduction of Contact-Acct relationships and the actual execution of online operations.
    /// </summary>
    internal class OnlineScriptContact
    {
        /// <summary>
        /// The online contact that the accounts below are routed through.
        /// </summary>
        public OnlineContact Contact;
        /// <summary>
        /// Accounts believed to use Contact; the list starts empty and is never null.
        /// </summary>
        public List<Acct> Accts = new List<Acct>();
    }
}
