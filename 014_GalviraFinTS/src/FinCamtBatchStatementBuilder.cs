using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// Build an HKCBZ message for a batch order with account statements (bookings) in CAMT format.
  /// </summary>
  public class FinCamtBatchStatementBuilder : FinCamtOrderBuilder
  {
    public FinCamtBatchStatementBuilder(FinContact aContact) : base(aContact)
    {
      FinOrderSegmentInfo[] vInfos = new FinOrderSegmentInfo[]
      {
        new FinOrderSegmentInfo("HKCBZ", "HICBZS", 1, 300, true)
      };
      Init(vInfos);
    }

    /// <summary>
    /// These are the parameter DEG numbers of HICBZS; the formats list sits at 5, against 4 for
    /// HKCAZ.
    /// </summary>
    internal override int GetParamGD(Param nParam)
    {
      switch (nParam)
      {
        case Param.AcctMvmtDataCutoff:
          return 1;
        case Param.SupportedCamtFormats:
          return 5;
        default:
          return 0;
      }
    }

  } // FinCamtBatchStatementBuilder

}
