using System;
using Galvira.FinModel;
using Galvira.Forms;

using Galvira.BankingForms.Resources;
using Galvira.Sepa;

namespace Galvira.BankingForms
{

  /// <summary>
  /// Event arguments for <see cref="IbanComponent.IbanHelperSelection"/> events.
  /// </summary>
  public class IbanHelperEventArgs : EventArgs
  {
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANHELPEREVENTARGS CONSTRUCTION


    IbanHelperObject m_aIbanHelperObject;

    /// <summary>Constructs a new instance.</summary>
    public IbanHelperEventArgs(IbanHelperObject aIbanHelperObject)
    {
      m_aIbanHelperObject = aIbanHelperObject;
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANHELPEREVENTARGS PROPERTIES


    /// <summary>
    /// The <see cref="IbanHelperObject"/> that has been selected
    /// from the IBAN helper.
    /// </summary>
    public IbanHelperObject IbanHelperObject { get { return m_aIbanHelperObject; } }


    #endregion
  }




  /// <summary>
  /// A form component to edit IBANs.
  /// </summary>
  public abstract class IbanComponent : FormTextBaseComponent
  {
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANCOMPONENT CONSTRUCTION


    /// <summary>Constructs an empty instance.</summary>
    protected IbanComponent(FormPanelImpl aParentFormPanel)
      : base(aParentFormPanel)
    {
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANCOMPONENT PROPERTIES


    bool m_fOnlySEPA;

    /// <summary>
    /// Whether only SEPA IBANs are valid.
    /// The IBAN's country code must even correspond to a SEPA IBAN specification.
    /// SEPA enables streamlined cross-border payments within Europe.
    /// </summary>
    public bool OnlySEPA {
      get { return m_fOnlySEPA; }
      set {
        if (value != m_fOnlySEPA) {
          m_fOnlySEPA = value;
          OnOnlySEPAChanged(EventArgs.Empty);
          // Validity depends on this flag, so the form revalidates as soon as the flag changes.
          Form.FormRevalidateComponents();
        }
      }
    }


    /// <summary>
    /// The IBAN helper is on by default.
    /// </summary>
    bool m_fHasIbanHelper = true;

    /// <summary>
    /// Whether there is an IBAN completing by bank code.
    /// </summary>
    public bool HasIbanHelper {
      get { return m_fHasIbanHelper; }
      set {
        if (value != m_fHasIbanHelper) {
          m_fHasIbanHelper = value;
          OnHasIbanHelperChanged(EventArgs.Empty);
        }
      }
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANCOMPONENT METHODS


    /// <summary>
    /// Normalizes the given text.
    /// </summary>
    public override string TrimText(string sText)
    {
      return SepaIBAN.Capture(sText);
    }


    /// <summary>
    /// Formats the given text.
    /// </summary>
    public override string FormatText(string sText)
    {
      return FormatIBAN(SepaIBAN.Capture(sText));
    }


    /// <summary>
    /// Processes a given text and new cursor position
    /// after deletions/insertions into the full edit text.
    /// Sets the cursor position based on the shifting of characters
    /// caused by formatting.
    /// </summary>
    public override string TextInput(string sText, ref int nCursorPosition)
    {
      // calc text formatted with blanks
      int nCursorPosCapture = 0;
      // Counts the characters before the cursor that survive capture, with separators and invalid
      // characters skipped. This requires nCursorPosition <= sText.Length.
      for (int i = 0; i < nCursorPosition; i++) {
        if (ConvertChar(sText[i]) != '\0') {
          nCursorPosCapture++;
        }
      }
      // One blank is inserted after every fourth captured character. With 9 captured characters,
      // (9-1)/4 = 2 blanks, so the cursor lands at 11, after "XXXX XXXX X". With 4 characters,
      // (4-1)/4 = 0, so the cursor stays before the blank that follows the group. With 0
      // characters, integer division gives 0 and the cursor lands at 0.
      int nBlanks = (nCursorPosCapture - 1) / 4;
      nCursorPosCapture += nBlanks;

      // The base may move nCursorPosition, but the position computed above replaces it afterwards.
      string sFormatted = base.TextInput(sText, ref nCursorPosition);

      // correct formatted text position due to possibly different formatting
      if (nCursorPosCapture > sFormatted.Length) {
        nCursorPosCapture = sFormatted.Length;
      }
      nCursorPosition = nCursorPosCapture;
      return sFormatted;
    }


    /// <summary>
    /// Whether the current user input would be valid in the component.
    /// </summary>
    /// <returns>TRUE if the current input would be valid.</returns>
    public override bool Validate()
    {
      if (!base.Validate())
        return false;

      string sIBAN = Text;
      // An empty IBAN passes this check. Whether a value is required is left to base.Validate.
      if (!String.IsNullOrEmpty(sIBAN) && !SepaIBAN.IsValid(sIBAN)) {
        ErrorText = Txt.Get("IbanComponent_InvalidIBAN");
        return false;
      }

      // The SEPA checks run only after general IBAN validity; empty text skips them. The country
      // must have a spec, and Text's length must equal that spec's length.
      if (m_fOnlySEPA && !String.IsNullOrEmpty(sIBAN)) {
        string sCountryCode = SepaIBAN.GetCountryCode(sIBAN);
        SepaIBANSpec aIBANSpec = SepaIBANSpec.Find(sCountryCode);
        if (aIBANSpec == null) {
          ErrorText = Txt.Get("IbanComponent_InvalidCountryCode");
          return false;
        }
        if (sIBAN.Length != aIBANSpec.Length) {
          ErrorText = Txt.Get("IbanComponent_InvalidLength");
          return false;
        }
      }

      return true;
    }


    /// <summary>
    /// Formats an IBAN. If the passed IBAN cannot be formatted,
    /// it is returned unchanged.
    /// </summary>
    /// <remarks>You only need this if you want to call this subroutine directly e.g. at
    /// output generation.</remarks>
    protected string FormatIBAN(string sText)
    {
      // If SepaIBAN.Format returns null, the captured text is shown unformatted instead of null.
      return SepaIBAN.Format(sText) ?? sText;
    }


    /// <summary>
    /// Converts a given character to uppercase character and returns Zero in case
    /// an invalid character has been passed.
    /// </summary>
    protected static char ConvertChar(char ch)
    {
      // Only ASCII digits and letters are kept. Lowercase is shifted by 'z' - 'Z' (32), so 'a'
      // becomes 'A'. Everything else maps to '\0', which TextInput skips.
      if ((ch >= '0') && (ch <= '9') || (ch >= 'A') && (ch <= 'Z'))
        return ch;
      else if ((ch >= 'a') && (ch <= 'z'))
        return (char)(ch - ('z' - 'Z'));
      else
        return '\0';
    }


    bool m_fDenyTextChangeEvent;

    /// <summary>
    /// Sets the IBAN text
    /// and invokes an <see cref="IbanHelperSelection"/> event.
    /// </summary>
    protected void SelectionFromIbanHelper(IbanHelperObject aIbanHelperObject)
    {
      // When IbanHelperSelection has a subscriber, TextChanged is suppressed while the text is
      // set, so listeners get only the selection event. Otherwise a plain TextChanged is raised.
      if (IbanHelperSelection != null) {
        m_fDenyTextChangeEvent = true;
        Text = aIbanHelperObject.IBAN;
        m_fDenyTextChangeEvent = false;
        OnIbanHelperSelection(new IbanHelperEventArgs(aIbanHelperObject));
      } else {
        Text = aIbanHelperObject.IBAN;
      }
    }


    /// <summary>
    /// Handles Text changes and invokes an event.
    /// </summary>
    protected override void OnTextChanged(EventArgs e)
    {
      if (!m_fDenyTextChangeEvent)
        base.OnTextChanged(e);
    }


    /// <summary>
    /// Invokes the <see cref="OnlySEPAChanged"/> event.
    /// </summary>
    protected virtual void OnOnlySEPAChanged(EventArgs e)
    {
      if (OnlySEPAChanged != null)
        OnlySEPAChanged(this, e);
    }


    /// <summary>
    /// Invokes the <see cref="HasIbanHelperChanged"/> event.
    /// </summary>
    protected virtual void OnHasIbanHelperChanged(EventArgs e)
    {
      if (HasIbanHelperChanged != null)
        HasIbanHelperChanged(this, e);
    }


    /// <summary>
    /// Invokes an <see cref="IbanHelperEventArgs"/> event.
    /// </summary>
    protected virtual void OnIbanHelperSelection(IbanHelperEventArgs e)
    {
      if (IbanHelperSelection != null)
        IbanHelperSelection(this, e);
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region IBANCOMPONENT EVENTS


    /// <summary>Invoked if the <see cref="OnlySEPA"/> property has changed.</summary>
    public event EventHandler OnlySEPAChanged;


    /// <summary>Invoked if the <see cref="HasIbanHelper"/> property has changed.</summary>
    public event EventHandler HasIbanHelperChanged;


    /// <summary>
    /// Invoked when an Account has been selected/changed
    /// from the Bank Code Helper, and an IBAN has been inserted into
    /// <see cref="FormTextBaseComponent.Text"/>.
    /// </summary>
    public event EventHandler<IbanHelperEventArgs> IbanHelperSelection;


    #endregion
  }
}
