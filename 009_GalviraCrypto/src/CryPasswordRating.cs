namespace Galvira.Crypto
{
	/// <summary>
	/// the subjective grading of the quality of a password
	/// </summary>
	public enum CryPasswordRating : int
	{
		/// <summary>
		/// no character has been entered
		/// </summary>
		None = 0,
		/// <summary>
		/// trivial
		/// </summary>
		Weak,
		/// <summary>
		/// satisfying
		/// </summary>
		Medium,
		/// <summary>
		/// considered secure
		/// </summary>
		Strong,
		/// <summary>
		/// considered very secure
		/// </summary>
		VeryStrong
	}
}
