using System.Collections.Generic;
using System.Linq;

#if ( SILVERLIGHT )
using System.Windows;
#else
#endif

namespace Galvira.FinTS
{
  /// <summary>
  /// From Client-side instance for HKCUB Order
  /// </summary>
  public class FinSepaReclassAcctList : FinOrder
  {
    public FinSepaReclassAcctList()
    { }

    public FinSepaReclassAcctList(FinSegment aHKCUB, FinAcct aOrderAcct) :
                              base(aHKCUB, aOrderAcct)
    { }

    /// <summary>
    /// Gets the array of accounts. This property will only get populated 
    /// after 'Execute' has been successfully called.
    /// </summary>
    public FinAcct[] AcctList
    {
      get 
      {
        return m_vAcctList;
      }
    }


    protected override bool InsertScrollRef(string sScrollRef)
    {
      OrderSegment.SetStringElement(4, 1, sScrollRef);
      return true;
    }

    /// <summary>
    /// Called automatically at the end of Execute() in base class. Collects the 
    /// accounts contained in the response segments.
    /// </summary>
    protected override void OnExecuteComplete(FinDialog aDialog)
    {
      var aLstAcct = new List<FinAcct>();
      foreach ( FinSegment aResponseSeg in ResponseSegments )
      {
        for (int idx = 3; idx <= aResponseSeg.MaxDEG; idx++)
        {
          FinAcct aAcct = aResponseSeg.GetIntlAccount(idx, 1);
          if ( aAcct != null )
          {
            // The holder name is given in the components 7 and 8.
            aAcct.HolderName = aResponseSeg.GetStringElement(idx, 7) + aResponseSeg.GetStringElement(idx, 8);
            aLstAcct.Add(aAcct);
          }
        }
      }
      m_vAcctList = aLstAcct.ToArray();
    }

    //! Member
    FinAcct[] m_vAcctList = null;
  }
}
