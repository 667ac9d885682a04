using System;
using Microsoft.Win32.TaskScheduler;

namespace Galvira.EBICS {
  #region Enum EbicsSpoolerTaskPeriod

  /// <summary>
  /// Defines schedule frequency in hours for Spooler.Run program.
  /// </summary>
  //----------------------------------------------------------------------------
  public enum EbicsSpoolerTaskPeriod {

    /// <summary>
    /// Unknown task frequency
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// Every day
    /// </summary>
    Daily = 0,

    /// <summary>
    /// Every hour
    /// </summary>
    EveryHour = 1,

    /// <summary>
    /// Every two hours
    /// </summary>
    EveryTwoHours = 2,

    /// <summary>
    /// Every four hours
    /// </summary>
    EveryFourHours = 4,

    /// <summary>
    /// Every eight hours
    /// </summary>
    EveryEightHours = 8,
  }
  #endregion
}
