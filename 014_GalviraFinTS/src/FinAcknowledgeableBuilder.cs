namespace Galvira.FinTS
{
	/// <summary>
	/// FinAcknowledgeableBuilder is the base class for all builder classes that (could potentally) require an
	/// acknowledgement call after prior execution.
	/// <para>See: <seealso cref="FinOrderBuilder"/></para>
	/// </summary>
	public abstract class FinAcknowledgeableBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Derived builders state through AcknowledgementRequired whether a received result must be
		/// confirmed with a separate acknowledgement order.
		/// </summary>
		protected FinAcknowledgeableBuilder(FinContact aContact, FinAcctTypeClass nAcctTypeClass)
			: base(aContact, nAcctTypeClass)
		{
		}

		/// <summary>
		/// Gets a value indicating whether receiving an order for this kind of job must also be
		/// acknowledged separately.
		/// </summary>
		public abstract bool AcknowledgementRequired { get; }
	}
}
