using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// Build an HKCAZ message for an order with account statements (bookings) in CAMT format.
  /// </summary>
  public class FinCamtStatementBuilder : FinCamtOrderBuilder
  {
    public FinCamtStatementBuilder(FinContact aContact) : base(aContact)
    {
      FinOrderSegmentInfo[] vInfos = new FinOrderSegmentInfo[]
      {
        new FinOrderSegmentInfo("HKCAZ", "HICAZS", 1, 300, true)
      };
      Init(vInfos);
    }

    internal override int GetParamGD(Param nParam)
    {
      switch (nParam)
      {
        case Param.AcctMvmtDataCutoff:
          return 1;
        case Param.SupportedCamtFormats:
          return 4;
        default:
          return 0;
      }
    }

  } // FinCamtStatementBuilder

}
