using Galvira.AppBase;
using Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// A Task that synchronises the TAN generator of a FinTS online Contact.
    /// </summary>
    public class OnlineTanGeneratorSyncScript : OnlineScript
    {
        public OnlineTanGeneratorSyncScript(Model aModel, OnlineContactFinTS aContact) : base(aModel)
        {
            m_aContact = aContact;
            Title = Txt.Get("OnlineTanGeneratorSyncScript_Title");
        }

        /// <summary>
        /// Runs modally because syncing the TAN generator needs the user.
        /// </summary>
        public override bool Modal { get { return true; } }

        // Implementation

        protected override void Run()
        {
            // The whole sync dialog runs inside the contact; the script only supplies the user
            // interaction.
            m_aContact.TanGeneratorSync(this);
        }

        // Data

        OnlineContactFinTS m_aContact;
    }
}
