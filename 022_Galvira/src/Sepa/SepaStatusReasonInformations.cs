namespace Galvira.Sepa
{
	#region Class SepaStatusReasonInformations

	/// <summary>
	/// <para>Represents a collection of <c>SepaStatusReasonInformation</c> objects.</para>
	/// </summary>

	public sealed class SepaStatusReasonInformations : SepaCollection<SepaStatusReasonInformation>
	{
		#region Construction

		/// <summary>
		/// Internal, so instances are created only inside the library.
		/// </summary>
		internal SepaStatusReasonInformations()
		{
		}

		#endregion
	}

	#endregion
}
