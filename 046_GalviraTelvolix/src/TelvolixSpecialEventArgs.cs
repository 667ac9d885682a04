/*
 * Declares two event-handler delegates, each passing the sender plus an argument object for a cell
 * click or an edit-menu action.
 */
using System.Windows.Forms;

namespace Galvira.Telvolix
{
  #region public delegate void CellClickEventHandler( object aSender, CellClickEventArgs aCellClickEventArgs );

  public delegate void CellClickEventHandler(
     object aSender,
     CellClickEventArgs aCellClickEventArgs
     );
  
  #endregion
  #region public delegate void EditMenuEventHandler( object aSender, EditMenuEventArgs aEditMenuEventArgs );

  public delegate void EditMenuEventHandler(
     object aSender,
     EditMenuEventArgs aEditMenuEventArgs
     );

  #endregion

}
