using System;

namespace Galvira.Sepa
	{
	/// <summary>
	/// Provides extension methods for the <see cref="SepaDebitCreditReportingIndicator"/> type.
	/// </summary>
	public static class SepaDebitCreditReportingIndicator_Extensions
		{
		/// <summary>
		/// Returns an XSD string value for the specified <see cref="SepaDebitCreditReportingIndicator"/>.
		/// <para>Returns null for SepaDebitCreditReportingIndicator.Undefined.</para>
		/// </summary>
		public static string AsString(this SepaDebitCreditReportingIndicator nIndicator)
			{
			// Undefined maps to null so the element can be left out of the written message.
			switch (nIndicator)
				{
				case SepaDebitCreditReportingIndicator.Undefined:
					return null;
				case SepaDebitCreditReportingIndicator.Creditor:
					return "CRED";
				case SepaDebitCreditReportingIndicator.Debtor:
					return "DEBT";
				case SepaDebitCreditReportingIndicator.Both:
					return "BOTH";
				default:
					// Any value outside the four named members throws rather than writing an
					// unknown code.
					throw new ArgumentOutOfRangeException(nameof(nIndicator));
				}
			}


		/// <summary>
		/// Returns the <see cref="SepaDebitCreditReportingIndicator"/> for the specified XSD string value.
		/// <para>Returns SepaDebitCreditReportingIndicator.Undefined when the string is empty or null.</para>
		/// </summary>
		public static SepaDebitCreditReportingIndicator FromString(string sIndicator)
			{
			// Matching is case-sensitive; "cred" or a padded value falls to default and throws.
			switch (sIndicator)
				{
				case null:
				case "":
					return SepaDebitCreditReportingIndicator.Undefined;
				case "CRED":
					return SepaDebitCreditReportingIndicator.Creditor;
				case "DEBT":
					return SepaDebitCreditReportingIndicator.Debtor;
				case "BOTH":
					return SepaDebitCreditReportingIndicator.Both;
				default:
					throw new ArgumentOutOfRangeException(nameof(sIndicator));
				}
			}
		}
	}
