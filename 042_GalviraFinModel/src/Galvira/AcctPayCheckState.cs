namespace Galvira
{
	/// <summary>
	/// Paycheck state flags for incoming and outgoing paychecks.
	/// </summary>
	public enum AcctPayCheckState
	{
		/// <summary>
		/// Invalid value for a paycheck state flag (used as default initializer value).
		/// </summary>
		Null,

		/// <summary>
		/// The Outbox message being signed for this PayCheck.
		/// </summary>
		OutboxSignature,
		/// <summary>
		/// The Outbox message being signed for this PayCheck has already been sent.
		/// </summary>
		OutboxSignatureSent,
		/// <summary>
		/// The Outbox message being signed for this PayCheck has errors (signed or cancelled).
		/// </summary>
		OutboxSignatureError,

		/// <summary>
		/// The Outbox message being cancelled for this PayCheck.
		/// </summary>
		OutboxCancellation,
		/// <summary>
		/// The Outbox message being cancelled for this PayCheck has already been sent.
		/// </summary>
		OutboxCancellationSent,
		/// <summary>
		/// The Outbox message being cancelled for this PayCheck has errors (signed or cancelled).
		/// </summary>
		OutboxCancellationError,
	} // enum AcctPayCheckState
} // namespace Galvira
