using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.Sepa;
using Galvira.Swift;

#if ( SILVERLIGHT )
using System.Windows;
#else
#endif

namespace Galvira.FinTS
{
  /// <summary>
  /// Client-side instance for the FinOrder related to the 'HKCSB', 'HKDBS' and 'HKBBS' 
  /// order-types.
  /// </summary>
  public class FinSepaOutstandingPostdatedOrder : FinOrder
  {
    public FinSepaOutstandingPostdatedOrder() 
    { }

    public FinSepaOutstandingPostdatedOrder( FinSegment aOrderSegment, FinAcct aOrderAcct ) : 
                                    base( aOrderSegment, aOrderAcct )
    { }

    /// <summary>
    /// Gets the array of remittances returned by the bank. This property will only 
    /// get populated after 'Execute' has been successfully called.
    /// </summary>
    public FinSepaRemitt[] Remitts
    {
      get { return m_vRemitts; }
    }

    protected override bool InsertScrollRef( string sScrollRef )
    {
      OrderSegment.SetStringElement( 7, 1, sScrollRef );
      return true;
    }

    protected override void OnExecuteComplete( FinDialog aDialog )
    {
      var aRemittLst = new List<FinSepaRemitt>();

      foreach ( FinSegment aResponseSeg in ResponseSegments )
      {
        if ( aResponseSeg.Type == "HICSB" 
          || aResponseSeg.Type == "HIDBS" 
          || aResponseSeg.Type == "HIBBS" ) 
        {
          FinSepaRemitt aRemitt = new FinSepaRemitt();

          aRemitt.OrderingCustAcct = aResponseSeg.GetIntlAccount( 2, 1 );
          aRemitt.SepaFormat = aResponseSeg.GetStringElement( 3, 1 );
          aRemitt.SepaBuffer = aResponseSeg.GetBinaryElement( 4, 1 );
          aRemitt.OrderID = aResponseSeg.GetStringElement( 5, 1 );

          aRemittLst.Add( aRemitt );
        }
      }

      m_vRemitts = aRemittLst.ToArray();
    }


    //! Member
    FinSepaRemitt[] m_vRemitts = null;
  }
}
