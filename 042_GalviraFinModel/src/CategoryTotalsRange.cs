namespace Galvira.FinModel;

// GB data structure STABLE (used in model)
// values are sorted by length, DON'T CHANGE THE ORDER OF VALUES!
public enum CategoryTotalsRange : byte
{
    /// <summary>
    /// The constructor's clamp in ViewSettings relies on this byte order, with Month below Year.
    /// </summary>
    None = 0,

    _Week,
    Month,
    Quarter,
    Year,

    All,

    MonthRange,

    // Backup _Week enum slot: if you need to add one, don't use _Week which was already used for the date math
    // before this feature was postponed, also, ensure 'CategoryTotalsRangeConverter.cs', and any other file
    // has been updated accordingly so that all the expected pieces are in their proper place
}
