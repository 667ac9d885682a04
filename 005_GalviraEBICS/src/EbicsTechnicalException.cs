using System;


namespace Galvira.EBICS
{

  /// <summary>
  /// Exception utility class for EBICS.
  /// </summary>
  public class EbicsTechnicalException : EbicsException
  {
    #region Constructors

    /// <summary>
    /// Construct EbicsException.
    /// </summary>
    /// <param name="aTechnicalReturnCode">EBICS technical return code.</param>
    public EbicsTechnicalException(EbicsReturnCode aTechnicalReturnCode)
      : base(aTechnicalReturnCode != null ? aTechnicalReturnCode.ToString() : null)
    {
      // The base message is built before this null check runs, so a null code passes null to the
      // base before throwing here.
      TechnicalReturnCode = aTechnicalReturnCode ?? throw new ArgumentNullException("aTechnicalReturnCode");
    }

    /// <summary>
    /// Construct EbicsException.
    /// </summary>
    /// <param name="sTechnicalReturnCode">EBICS technical return code.</param>
    /// <param name="sFullReportText">EBICSFullReportText element string</param>
    public EbicsTechnicalException(string sTechnicalReturnCode, string sFullReportText = null)
      : this(
      EbicsReturnCode.Technical(sTechnicalReturnCode, sFullReportText))
    {
      // Nix
    }

    #endregion
    #region Properties

    /// <summary>
    /// Technical return code describing the error.
    /// </summary>
    public new EbicsReturnCode TechnicalReturnCode { get; }

    #endregion
  }
}
