/*
 * Declares three close outcomes, implicitly numbered zero, one and two.
 */
namespace Galvira.SubFileSystem
{
	public enum SubFileCloseResult
	{
		/// <summary>
		/// Being zero, this is also the default value.
		/// </summary>
		SubFileUnchanged,
		SubFileUpdated,
		SubFileUpdatedWithErrors
	}
}
