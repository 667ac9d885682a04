namespace Galvira.Sepa
{
	#region Class SepaStatements

	/// <summary>
	/// <para>Represents a collection of <c>SepaStatement</c> objects.</para>
	/// </summary>

	public sealed class SepaStatements : SepaCollection<SepaStatement>
	{
		#region Construction

		/// <summary>
		/// Internal, so only library code creates instances.
		/// </summary>
		internal SepaStatements()
		{
		}

		#endregion
	}

	#endregion
}
