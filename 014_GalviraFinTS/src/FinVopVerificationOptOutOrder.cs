#region Using directives

using System;

using Galvira.Sepa.VerificationOfPayee;

#endregion

namespace Galvira.FinTS
{
	/// <summary>
	/// Represents the FinTS VOP Opt Out (HKVOO) order and contains information about its processing results.
	/// </summary>
	/// <remarks>
	/// <para>This order does support single-step execution outside of dialogs.</para>
	/// <para>This order must be executed within a two-step dialog if VOP must be initiated.</para>
	/// </remarks>
	public sealed class FinVopVerificationOptOutOrder : FinVopVerificationOrder
	{
		public FinVopVerificationOptOutOrder()
		{
		}

		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		public FinVopVerificationOptOutOrder(FinVopVerificationBuilder aBuilder, FinSegment aOrderSegment)
			: base(aBuilder, aOrderSegment)
		{
		}

		//========================================================================================================

		/// <inheritdoc/>
		public override VopOption VopOption
		{
			get
			{
				return VopOption.OptOut;
			}
		}

		//========================================================================================================

		/// <inheritdoc/>
		internal override VopResult GetVopResult()
		{
			VopResult result = null;

			if (this.Executed)
			{
				// Opting out yields no verification data, only the narrative.
				result = new VopResult
				{
					Narrative = Narrative,
				};
			}

			return result;
		}

		/// <inheritdoc/>
		internal override FinVopProcessStep GetNextProcessStep()
		{
			if (!Executed)
			{
				return FinVopProcessStep.OptOut;
			}

			// Anything other than a successful response with exactly one response segment counts
			// as failed.
			if (!Success || ResponseSegments.Count != 1)
			{
				return FinVopProcessStep.Failed;
			}

			// Same order of checks as for opt in, but without looking at a SEPA order status
			// segment.
			if (ContainsVopStatusSegmentCode(FinVopVerificationOrder.STATUS_VOP_INPROGRESS))
			{
				return FinVopProcessStep.Pending;
			}

			if (ContainsVopStatusSegmentCode(FinVopVerificationOrder.STATUS_VOP_NOCONFIRMATIONREQUIRED))
			{
				return FinVopProcessStep.Completed;
			}

			return FinVopProcessStep.CompletedConfirmationRequired;

		}

		/// <summary>
		/// Nothing to prepare, since opt out does no polling.
		/// </summary>
		internal override void PrepareNextProcessStep(FinVopProcessStep nStep)
		{
		}

		/// <inheritdoc/>
		internal override Int32 GetWaitSeconds()
		{
			// No waiting, because no polling step follows an opt out.
			return 0;
		}

		//--------------------------------------------------------------------------------------------------------

		/// <inheritdoc/>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			// Get results from response segments, if any

			foreach (FinSegment aResponseSegment in ResponseSegments)
			{
				if (aResponseSegment.Type == HIVOO)
				{
					this._ParseHIVOO(aResponseSegment);
				}
			}
		}

		//========================================================================================================

		private void _ParseHIVOO(FinSegment aHIVOO)
		{
			base.VopID = aHIVOO.GetBinaryElement(2, 1);
			this.Narrative = aHIVOO.GetStringElement(3, 1);
		}

	}
}
