/*
 * Modal online script for one FinTS contact: when it runs, it clears the contact's PIN and then
 * has the contact change the PIN through this script.
 */
namespace Galvira.FinModel
{
	public class OnlineChangePinScript : OnlineScript
	{
		private OnlineContactFinTS m_aContact;

		public OnlineChangePinScript(Model aModel, OnlineContactFinTS aContact)
			: base(aModel)
		{
			m_aContact = aContact;
			Title = Txt.Get("OnlineChangePinScript_Title");
		}

		public override bool Modal
		{
			get	{ return true; }
		}

		protected override void Run()
		{
			m_aContact.ClearPin();
			m_aContact.ChangePin(this);
		}
	}
}
