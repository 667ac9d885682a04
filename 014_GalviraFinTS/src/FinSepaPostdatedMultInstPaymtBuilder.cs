/*
 * Builds HKIPE order segments for SEPA payment messages, accepting job versions 2 and 1 of the
 * bank's HIIPES parameters. Version 2 adds a fallback flag at parameter 6, so later parameter
 * positions shift up by one. Build runs the base builder, then sets the fallback element on the
 * resulting order segment when allowed.
 */
using System;
using Galvira.Sepa;

namespace Galvira.FinTS
{
	public sealed class FinSepaPostdatedMultInstPaymtBuilder : FinSepaOrderBuilder
	{
		public FinSepaPostdatedMultInstPaymtBuilder( FinContact aContact ) : base( aContact, SepaMessageType.Payment, true )
		{
			// Supports job versions 1 and 2...
			FinOrderSegmentInfo[] finOrderSegmentInfoArray =
			{
			  new FinOrderSegmentInfo( "HKIPE", "HIIPES", 2, 300, true ),
			  new FinOrderSegmentInfo( "HKIPE", "HIIPES", 1, 300, true )
			};
			Init( finOrderSegmentInfoArray );
		}

		public override int MaxNumberOfTransactions => GetIntegerParameter( 4 );

		public override bool TotalAmountRequired => GetBoolParameter( 5 );

		public bool RequestFallbackAllowed => ((SegmentVersion >= 2) && GetBoolParameter( 6 ));

		public override string[] SupportedPurposeCodes =>
			(SegmentVersion >= 2) ? GetSupportedPurposeCodes( 7 ) : GetSupportedPurposeCodes( 6 );

		public override string[] SupportedSepaFormats
		{
			get
			{
				const int maxSepaFormats = 9;
				// Format names start at parameter 8 in version 2 and 7 in version 1, with up to
				// nine read, e.g. from 8 to end bound 17.
				int pain_offset = (SegmentVersion >= 2) ? 8 : 7;
				// An empty first format slot falls back to the base class's formats.
				if( GetStringParameter( pain_offset ) != null )
					return FinSepaAcctInfoBuilder.GetSepaFormats( this, pain_offset, pain_offset + maxSepaFormats );

				return base.SupportedSepaFormats;
			}
		}

		public FinOrder Build( FinAcct aAcct, SepaDocument aSepaDoc, bool fFallbackAllowed )
		{
			var sepaPayment = (FinSepaInstPaymt) Build( aAcct, aSepaDoc );

			// The fFallbackAllowed argument is ignored unless version 2 parameters allow the
			// fallback.
			if( RequestFallbackAllowed )
				sepaPayment.OrderSegment.SetBoolElement( 6, 1, fFallbackAllowed );

			return sepaPayment;
		}

		protected override FinSegment BuildSepaSegment( FinSepaRemitt aSepaRemitt )
		{
			// The payment is represented by a segment...
			FinSegment segment = BuildOrderSegment();

			// Elements fill in order from 2: account, amount, pain format, then the SEPA buffer.
			int parmno = 2;
			segment.SetIntlAccount( parmno++, 1, aSepaRemitt.OrderingCustAcct, SepaDomesticAcctAllowed );
			segment.SetAmount( parmno++, 1, aSepaRemitt.Amount );

			string format = aSepaRemitt.SepaFormat;
			string s = FindSepaFormat( format );
			// A format the bank did not list stops the build.
			if( s == null )
				throw new ArgumentException( "Pain Format " + format + " not supported by Bank" );
			segment.SetStringElement( parmno++, 1, s );
			segment.SetBinaryElement( parmno++, 1, aSepaRemitt.SepaBuffer );
			
			return segment;
		}
	}
}
