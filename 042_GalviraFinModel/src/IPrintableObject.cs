namespace Galvira.FinModel
{
	/**
	 * A model object that can be printed should implement this interface.
	 */
	public interface IPrintableObject
	{
		bool CanCreateReport { get; }
		ModelDocument CreateReport(string sAspectName = null);
	}
}
