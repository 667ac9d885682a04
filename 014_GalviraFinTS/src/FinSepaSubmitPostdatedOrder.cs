namespace Galvira.FinTS
{
	/// <summary>
	/// This class represents a FinTS SEPA postdated submission order.
	/// After execution the order ID is taken from the response segment.
	/// </summary>
	public class FinSepaSubmitPostdatedOrder : FinSepaOrder
	{
		#region Construction

		public FinSepaSubmitPostdatedOrder()
		{
		}

		public FinSepaSubmitPostdatedOrder(FinSegment aOrderSegment, FinAcct aOrderAcct)
			: base(aOrderSegment, aOrderAcct)
		{
		}

		#endregion
		#region Overrides

		/// <summary>
		/// The order ID is taken from element 2 of the response segment; with no response segment
		/// it stays unset.
		/// </summary>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			FinSegment
				aResponseSegment;

			aResponseSegment = this.ResponseSegment;

			if (aResponseSegment != null)
			{
				this.SetOrderID(aResponseSegment.GetStringElement(2, 1));
			}
		}

		#endregion
	}
}
