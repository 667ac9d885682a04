using Galvira.AppBase;
using Galvira.Json;
using System;
using System.ComponentModel;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Storage period for data such as search results, push notifications.
  /// Immutable (read-only) and unmodifiable once constructed.
  /// </summary>
  [Serializable]
  public struct ModelStoragePeriod
    {
    /// <summary>
    /// Structure containing no length of time to store item, which
    /// means don't store at all.
    /// </summary>
    static public ModelStoragePeriod Null
      { get { return new ModelStoragePeriod(ModelStoragePeriodUnit.Days, 0); } }

    /// <summary>
    /// Structure containing the expiration date for items that never expire.
    /// </summary>
    static public ModelStoragePeriod Unlimited
      { get { return new ModelStoragePeriod(ModelStoragePeriodUnit.Days, Int32.MaxValue); } }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ModelStoragePeriod(ModelStoragePeriodUnit nUnit, int nCount)
      {
      m_nUnit = nUnit;
      m_nCount = nCount;
      }

    /// <summary>
    /// Constructor using string from ToString().
    /// </summary>
    public ModelStoragePeriod(string s)
      {
      // A null or empty string yields Unlimited, mirroring ToString() which returns null for
      // Unlimited.
      if (String.IsNullOrEmpty(s))
        { m_nUnit = ModelStoragePeriodUnit.Days; m_nCount = Int32.MaxValue; return; }

      // The first character selects the unit; an unrecognised letter falls back to Days rather
      // than failing.
      switch (s[0])
        {
        case 'D': m_nUnit = ModelStoragePeriodUnit.Days; break;
        case 'M': m_nUnit = ModelStoragePeriodUnit.CalendarMonths; break;
        case 'Y': m_nUnit = ModelStoragePeriodUnit.CalendarYears; break;
        default: m_nUnit = ModelStoragePeriodUnit.Days; break;
        }

      // Int32.Parse throws on a missing or non-numeric count, e.g. "M" or "Mx"; "M3" gives three
      // calendar months.
      m_nCount = Int32.Parse(s.Substring(1));
      }

    /// <summary>
    /// Constructor that clamps to nearest period in case where the
    /// previous storage period was in number of days.
    /// </summary>
    internal ModelStoragePeriod(int nTotalDays)
      {
      if (nTotalDays == 0)
        { m_nUnit = ModelStoragePeriodUnit.Days; m_nCount = 0; return; }

      // Used when no standard choice is long enough, so a long day count becomes Unlimited instead
      // of being shortened.
      m_nUnit = ModelStoragePeriodUnit.Days;
      m_nCount = Int32.MaxValue;

      // Choices are ordered by ascending MinTotalDays, so the first one reaching nTotalDays is the
      // shortest period that keeps at least as long. Example: 45 days gives 3 months (90 days),
      // 400 days gives 2 years (730 days).
      foreach (ModelStoragePeriod aPeriod in GetChoices())
        {
        if (aPeriod.MinTotalDays >= nTotalDays)
          {
          m_nUnit = aPeriod.Unit;
          m_nCount = aPeriod.Count;
          break;
          }
        }
      }

    /// <summary>
    /// Which units is the count in, days, months, etc.
    /// </summary>
    public ModelStoragePeriodUnit Unit
      { get { return m_nUnit; } }
    private ModelStoragePeriodUnit m_nUnit;

    /// <summary>
    /// The count of how many periods of time to hold data.
    /// </summary>
    public int Count
      { get { return m_nCount; } }
    private int m_nCount;

    /// <summary>
    /// Return the shortest timespan for which this storage period will
    /// keep local data.  Approximate but conservative.
    /// </summary>
    public int MinTotalDays
      {
      get
        {
        int nDays = Int32.MaxValue;

        // Counts of 36500 or more, including Unlimited, stay at Int32.MaxValue; this also keeps
        // 365 * count from overflowing.
        if (m_nCount < 36500) switch (m_nUnit)
          {
          case ModelStoragePeriodUnit.Days:          nDays = m_nCount; break;
          // Months count as 30 days and years as 365, so the estimate never exceeds the real
          // calendar length; 6 months gives 180 days.
          case ModelStoragePeriodUnit.CalendarMonths: nDays = 30 * m_nCount; break;
          case ModelStoragePeriodUnit.CalendarYears:   nDays = 365 * m_nCount; break;
          }

        return nDays;
        }
      }

    /// <summary>
    /// True if this storage period is Null.
    /// </summary>
    public bool IsNull
      { get { return m_nCount == 0; } }

    /// <summary>
    /// True if this storage period is Unlimited.
    /// </summary>
    public bool IsUnlimited
      { get { return m_nCount == Int32.MaxValue; } }

    /// <summary>
    /// Get array of standard common choices for storage period.
    /// </summary>
    public static ModelStoragePeriod[] GetChoices()
      {
      return new ModelStoragePeriod[]
        {
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarMonths,  1),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarMonths,  3),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarMonths,  6),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarYears,  1),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarYears,  2),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarYears,  6),
        new ModelStoragePeriod(ModelStoragePeriodUnit.CalendarYears, 10),
        new ModelStoragePeriod(ModelStoragePeriodUnit.Days,     Int32.MaxValue)
        };
        }

    /// <summary>
    /// The date whereafter objects stored for this period will expire.
    /// </summary>
    public DateTime PurgeDate
      {
      get
        {
        DateTime dt = DateTime.MinValue;

        // Null and Unlimited both return DateTime.MinValue, meaning nothing is purged by date.
        if (m_nCount > 0 && m_nCount < 36500)
          {
          DateTime dtToday = DateTime.Today;

          switch (m_nUnit)
            {
            case ModelStoragePeriodUnit.Days:
              dt = dtToday.AddDays(-m_nCount); break;
              

            case ModelStoragePeriodUnit.CalendarMonths:
              // Months are measured from the first of the current month, so whole calendar months
              // are kept. On 15 March with 3 months this gives 1 December.
              dt = new DateTime(dtToday.Year, dtToday.Month, 1).AddMonths(-m_nCount); break;
              

            case ModelStoragePeriodUnit.CalendarYears:
              // Years are measured from 1 January of the current year; with 2 years in mid 2024
              // the result is 1 January 2022.
              dt = new DateTime(dtToday.Year, 1, 1).AddYears(-m_nCount); break;
              
            }
          }

        return dt;
        }
      }

    /// <summary>
    /// Return description of this storage period formatted for user display.
    /// </summary>
    public string Description
      {
      get
        {
        string sDescription;

        if (m_nCount == 0)
          { sDescription = Txt.Get("ModelStoragePeriod_Unknown"); }
        else if (m_nCount == Int32.MaxValue)
          { sDescription = Txt.Get("ModelStoragePeriod_Unlimited"); }
        else switch (m_nUnit)
          {
          case ModelStoragePeriodUnit.Days:

            sDescription = Txt.Format("ModelStoragePeriod_Days", m_nCount); break;

          case ModelStoragePeriodUnit.CalendarMonths:

            if (m_nCount == 1)
              { sDescription = Txt.Get("ModelStoragePeriod_CalendarMonth"); }
            else
              { sDescription = Txt.Format("ModelStoragePeriod_CalendarMonths", m_nCount); }

            break;

          case ModelStoragePeriodUnit.CalendarYears:

            if (m_nCount == 1)
              { sDescription = Txt.Get("ModelStoragePeriod_CalendarYear"); }
            else
              { sDescription = Txt.Format("ModelStoragePeriod_CalendarYears", m_nCount); }

            break;

          default:

            sDescription = m_nCount.ToString(); break;
          }

        return sDescription;
        }
      }

    /// <summary>
    /// Return True if this object equals another object of this type.
    /// Uniquely implemented so that base class Equals() is not used.
    /// </summary>
    public override bool Equals(object obj)
      {
      // Null or an object of another type is never equal to this one.
      if (!(obj is ModelStoragePeriod)) return false;
      ModelStoragePeriod anotherObj = (ModelStoragePeriod) obj;
      return (this.m_nUnit == anotherObj.m_nUnit) && (this.m_nCount == anotherObj.m_nCount);
      }

    /// <summary>
    /// Return hash code for this object.
    /// </summary>
    public override int GetHashCode()
      {
      // Equal values always hash alike; different unit and count pairs may collide, which is
      // allowed.
      return (int) m_nUnit * 1000 + m_nCount;
      }

    /// <summary>
    /// Return convertible string representaion of this storage period.
    /// </summary>
    public override string ToString()
      {
      // Unlimited serialises as null, which the string constructor reads back as Unlimited.
      if (m_nCount == Int32.MaxValue) return null;

      string sUnit = "?";

      switch (m_nUnit)
        {
        case ModelStoragePeriodUnit.Days:           sUnit = "D"; break;
        case ModelStoragePeriodUnit.CalendarMonths: sUnit = "M"; break;
        case ModelStoragePeriodUnit.CalendarYears:   sUnit = "Y"; break;
        }

      return sUnit + m_nCount.ToString();
      }
    }
  }
