using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// The form component that displays the paymt header boxes at the top of the order panels.
  /// </summary>
  public abstract class PaymtHeaderComponent : FormComponentImpl
  {
    #region Public constructors

    /// <summary>
    /// Derived classes supply the rendering; this base only holds the header values and raises a
    /// change event for each.
    /// </summary>
    protected PaymtHeaderComponent(FormPanelImpl aPanel)
      :
      base(aPanel)
    {
    }

    #endregion

    #region Public methods and properties

    /// <summary>
    /// Overrides FormComponentImpl.Text.
    /// The Text property is used to obtain the text value of the paymt header component.
    /// </summary>
    public sealed override string Text
    {
      get
      {
        // Reads the formatted amount, so Text always follows Value and Currency.
        return (ValueText);
      }

      // Writes are discarded on purpose: the text is derived and cannot be set directly.
      set
      {
        // (ignored)
      }
    }

    /// <summary>
    /// Exposes the paymt header component's Value property.
    /// </summary>
    public Decimal Value
    {
      get
      {
        return (m_nValue);
      }

      set
      {
        // Raises ValueChanged only on an actual change, so assigning the same amount again does
        // not trigger a redraw.
        if (value != m_nValue)
        {
          m_nValue = value;
          OnValueChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Exposes the paymt header component's Currency property.
    /// </summary>
    public string Currency
    {
      get
      {
        return (m_sCurrency);
      }

      set
      {
        if (value != m_sCurrency)
        {
          m_sCurrency = value;
          OnCurrencyChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Exposes the paymt header component's ValueText property.
    /// </summary>
    public string ValueText
    {
      get
      {
        string sValueText = ModelAmount.FormatCurrency(m_nValue, m_sCurrency);
        // Only positive amounts get an explicit plus sign; zero and negative amounts keep the
        // formatter's output.
        if (m_nValue > 0)
        {
          sValueText = "+" + sValueText;
        }

        return (sValueText);
      }
    }

    /// <summary>
    /// Exposes the paymt header component's Date property.
    /// </summary>
    public DateTime Date
    {
      get
      {
        return (m_tDate);
      }

      set
      {
        if (value != m_tDate)
        {
          m_tDate = value;
          OnDateChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Exposes the paymt header component's DateText property.
    /// </summary>
    public string DateText
    {
      get
      {
        string sDateText = null;

        // DateTime.MinValue marks "no date", which shows the NoDate text instead of a formatted
        // date.
        if (m_tDate > DateTime.MinValue)
        {
          sDateText = Model.FormatDate(m_tDate);

          // A time is appended only when it is not exactly midnight, so plain dates show no time
          // part.
          if (m_tDate.TimeOfDay != TimeSpan.Zero)
          {
            sDateText += ", " + m_tDate.ToShortTimeString() + " " + Txt.Get("PaymtHeaderComponent_Time");
          }
        }
        else
        {
          sDateText = Txt.Get("PaymtHeaderComponent_NoDate");
        }

        return (sDateText);
      }
    }


    /// <summary>
    /// Exposes the paymt header component's PayeeName property.
    /// </summary>
    public string PayeeName
    {
      get
      {
        return (m_sPayeeName);
      }

      set
      {
        // Plain string equality, so a null to empty-string change still raises the event.
        if (value != m_sPayeeName)
        {
          m_sPayeeName = value;
          OnPayeeNameChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Exposes the paymt header component's TextLines property.
    /// </summary>
    public string[] TextLines
    {
      get
      {
        return (m_sTextLines);
      }

      set
      {
        // Compares array references, not contents: changing elements of the same array in place
        // raises no event.
        if (value != m_sTextLines)
        {
          m_sTextLines = value;
          OnTextLinesChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Raised whenever the Value property is changed.
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// Raised whenever the Currency property is changed.
    /// </summary>
    public event EventHandler CurrencyChanged;

    /// <summary>
    /// Raised whenever the Date property is changed.
    /// </summary>
    public event EventHandler DateChanged;

    /// <summary>
    /// Raised whenever the PayeeName property is changed.
    /// </summary>
    public event EventHandler PayeeNameChanged;

    /// <summary>
    /// Raised whenever the TextLines property is changed.
    /// </summary>
    public event EventHandler TextLinesChanged;

    /// <summary>
    /// Raises the ValueChanged event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnValueChanged(EventArgs e)
    {
      if (ValueChanged != null)
      {
        ValueChanged(this, e);
      }
    }

    /// <summary>
    /// Raises the CurrencyChanged event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnCurrencyChanged(EventArgs e)
    {
      if (CurrencyChanged != null)
      {
        CurrencyChanged(this, e);
      }
    }

    /// <summary>
    /// Raises the DateChanged event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDateChanged(EventArgs e)
    {
      if (DateChanged != null)
      {
        DateChanged(this, e);
      }
    }

    /// <summary>
    /// Raises the PayeeNameChanged event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnPayeeNameChanged(EventArgs e)
    {
      if (PayeeNameChanged != null)
      {
        PayeeNameChanged(this, e);
      }
    }


    /// <summary>
    /// Raises the TextLinesChanged event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnTextLinesChanged(EventArgs e)
    {
      if (TextLinesChanged != null)
      {
        TextLinesChanged(this, e);
      }
    }

    #endregion

    #region Private data

    private Decimal m_nValue = 0;
    private string  m_sCurrency = null;
    /// <summary>
    /// Starts at today rather than MinValue, so a new header shows today's date until one is
    /// assigned.
    /// </summary>
    private DateTime m_tDate = DateTime.Today;
    private string m_sPayeeName = null;
    private string[] m_sTextLines = null;

    #endregion
  }
}
