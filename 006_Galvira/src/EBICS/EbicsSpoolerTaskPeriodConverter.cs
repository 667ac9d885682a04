namespace Galvira.EBICS
{
    //==================================================================
    /// <summary>
    /// Provides a simple API for converting the EbicsSpoolerTaskPeriod
    /// enumeration into strings for for the UI.
    /// </summary>
    public static class EbicsSpoolerTaskPeriodConverter
    {
        //--------------------------------------------------------------
        /// <summary>
        /// Returns a list of defined periods for the UI.
        /// </summary>
        public static EbicsSpoolerTaskPeriod[] GetAllPeriods()
        {
            return new EbicsSpoolerTaskPeriod[] {
                EbicsSpoolerTaskPeriod.Daily,
                EbicsSpoolerTaskPeriod.EveryEightHours,
                EbicsSpoolerTaskPeriod.EveryFourHours,
                EbicsSpoolerTaskPeriod.EveryTwoHours,
                EbicsSpoolerTaskPeriod.EveryHour,
            };
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Returns a string description for the specified period.
        /// </summary>
        public static string GetDescription(
            EbicsSpoolerTaskPeriod      nAction)
        {
            // A period that has no text, such as Unknown, gives null, so callers must allow for a
            // null description.
            switch (nAction)
            {
            case EbicsSpoolerTaskPeriod.Daily:            return Txt.Get("EbicsSpoolerTaskPeriod_Daily");
            case EbicsSpoolerTaskPeriod.EveryHour:        return Txt.Get("EbicsSpoolerTaskPeriod_EveryHour");
            case EbicsSpoolerTaskPeriod.EveryTwoHours:    return Txt.Get("EbicsSpoolerTaskPeriod_EveryTwoHours");
            case EbicsSpoolerTaskPeriod.EveryFourHours:   return Txt.Get("EbicsSpoolerTaskPeriod_EveryFourHours");
            case EbicsSpoolerTaskPeriod.EveryEightHours:  return Txt.Get("EbicsSpoolerTaskPeriod_EveryEightHours");
            }

            return null;
        }
    }
}
