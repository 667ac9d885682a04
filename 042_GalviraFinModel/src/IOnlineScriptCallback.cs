using System;

namespace Galvira.FinModel
{
	/**
	 * Allows the current platform to participate in online script processing.
	 * It is safe, but not necessary, for the platform to do nothing about this.
	 * Use one of the existing implementations, or create a derivate that inherits
	 * from the standard one for base support.
	 */
	public interface IOnlineScriptCallback
	{
		string DisplayName { get; }
		void AfterSynchroniseContact(OnlineScript aRunningScript,
			OnlineContact aContact, Acct[] vSyncAccts);
		void AfterDownloadStatement(OnlineScript aRunningScript, Acct aAcct, DateTime tFromDate);
		void AfterSendReceiveAcct(OnlineScript aRunningScript, Acct aAcct,
			OnlineSendReceiveFlags nFlags);
		void AfterSendReceive(OnlineScript aRunningScript, Acct[] vAccts,
			OnlineSendReceiveFlags nFlags);
		void AfterSendOrder(OnlineScript aRunningScript, OnlineContact aContact,
			OutboxOrder aOrder);
		void AfterSendOrders(OnlineScript aRunningScript, OutboxOrder[] vOrders);
	}
}
