/*
 * Declares two interfaces only: IFinModelServer opens a Model, uploads an OnlineScript and closes,
 * while IOEMValnoRia answers IncludeDepotanalysePromo for a Model, offers HideDepotanalysePromo
 * and returns a ModelNotification from ScrapeAktuellerStatus.
 */
namespace Galvira.FinModel {
/////////////////////////////////////////////////////////////////////
// IFinModelServer
/////////////////////////////////////////////////////////////////////

public interface IFinModelServer
  {
   void Open(Model aModel);
   void Upload(OnlineScript aOnlineScript);
   void Close();
  }

/////////////////////////////////////////////////////////////////////
// IOEMValnoRia
/////////////////////////////////////////////////////////////////////

public interface IOEMValnoRia
  {
   bool IncludeDepotanalysePromo(Model aModel);
   void HideDepotanalysePromo();
   ModelNotification ScrapeAktuellerStatus();
  }

}//namespace Galvira.FinModel
