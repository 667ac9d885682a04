namespace Galvira.FinTS
{
	/// <summary>
	/// Builder class for FinOrder instances. Represents a task to issue an acknowledgement call to a bank.
	/// </summary>
	public class FinAcknowledgementBuilder : FinOrderBuilder
	{
		#region CTOR

		/// <summary>
		/// Initializes the FinAcknowledgementBuilder instance.
		/// </summary>
		/// <param name="aContact">User context.</param>
		public FinAcknowledgementBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			var vInfo = new FinOrderSegmentInfo[] 
				{ 
					new FinOrderSegmentInfo(HKQTG.SegType, HIQTGS.SegType, 1, 300),
				};
			this.Init(vInfo);
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Builds a ready-to-execute acknowledgement call.
		/// </summary>
		/// <param name="aAcknowledgementCode">Code given by a bank response segment flagged as
		/// <see cref="XBase.RequiresAcknowledgement"/>.</param>
		public FinOrder Build(FinByteBuffer aAcknowledgementCode)
		{
			// Built without an account, because the acknowledgement refers only to the code it
			// carries.
			FinSegment aSegment = this.BuildOrderSegment();
			// With a null code the element stays empty.
			if( aAcknowledgementCode != null )
				aSegment.SetBinaryElement(2, 1, aAcknowledgementCode);

			// A plain FinOrder without an account is enough, since no result data is evaluated.
			return new FinOrder(aSegment, null);
		}
		#endregion
	}
}
