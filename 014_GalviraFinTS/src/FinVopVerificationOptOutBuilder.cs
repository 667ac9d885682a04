#region Using directives

using System;

using Galvira.Sepa.VerificationOfPayee;

#endregion

namespace Galvira.FinTS
{
	/// <summary>
	/// Implements a builder for the FinTS VOP Opt Out (HKVOO) order.
	/// </summary>
	public sealed class FinVopVerificationOptOutBuilder : FinVopVerificationBuilder
	{
		/// <summary>
		/// Initializes a new <see cref="FinVopVerificationOptOutBuilder"/> instance.
		/// </summary>
		/// <param name="aContact">The contact</param>
		public FinVopVerificationOptOutBuilder(FinContact aContact)
			: base(aContact, 2)
		{
			// Only one segment version, 1, is supported.
			FinOrderSegmentInfo[] segments = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(HKVOO, HIVOOS, 1, 300, true),
			};
			Init(segments);

		}

		//--------------------------------------------------------------------------------------------------------

		/// <inheritdoc/>
		public override Boolean NarrativeStructured
		{
			get
			{
				// Parameter 1 of the bank parameter data tells whether the narrative is
				// HTML-structured.
				return this.GetBoolParameter(1);
			}
		}

		//========================================================================================================

		/// <summary>
		/// Builds the VOP Opt Out order and returns it.
		/// </summary>
		public FinVopVerificationOptOutOrder Build()
		{
			// The opt-out order is not tied to any account.
			FinSegment aOrderSegment = BuildOrderSegment(null);

			return new FinVopVerificationOptOutOrder(this, aOrderSegment);
		}

	}
}
