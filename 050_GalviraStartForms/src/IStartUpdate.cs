using Galvira.Forms;
using Galvira.Swat;

namespace Galvira.StartForms
{
	//------------------------------------------------------------------------
	///
	/// <summary>
	/// Interface for optional update framework.
	/// </summary>
	//------------------------------------------------------------------------

	public interface IStartUpdate
	{
        //
        // Launch update
        //

        void UpdateNow(string sUpdateURL); 
    }
}
