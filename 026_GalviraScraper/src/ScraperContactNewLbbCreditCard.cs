/*
 * Describes the NewLbb credit-card connection and also keeps a DeviceID. OnLoad and OnSave move
 * m_sDeviceID to and from the JSON store. The DeviceID setter marks the contact dirty only when
 * the value actually changes, so that a later save writes the new value.
 */
using Galvira.Json;

namespace Galvira.Scraper
{
  /// <summary>
  /// NewLbb ScraperContact
  /// </summary>
  public class ScraperContactNewLbbCreditCard : ScraperContact
  {
    private string m_sDeviceID;


    /// <summary>
    /// Constructor
    /// </summary>
    public ScraperContactNewLbbCreditCard()
      : base(ScraperNewLbbCreditCard.NAME,
             ScraperAccountServiceTypes.CreditCard,
             ScraperAuthentication.UserPassword,
             (ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments))
    {
      BankCode = ScraperNewLbbCreditCard.BANKCODE;
      ProductName = ScraperNewLbbCreditCard.CARDNAME_LBBVISA;
      LoginURL = ScraperNewLbbCreditCard.INTERNET_LBB;
    }

    /// <inheritdoc/>
    public override void OnLoad(JsonObject js)
    {
      m_sDeviceID = js.GetIfNotEmpty("m_sDeviceID");
    }

    /// <inheritdoc/>
    public override void OnSave(JsonObject js)
    {
      js.SetIfNotEmpty("m_sDeviceID", m_sDeviceID);
    }

    /// <inheritdoc/>
    public override JsonObject Profile
    {
      get
      {
        return new JsonObject {
          ["UserIDLabel"] = Txt.Get("ScraperContactNewLbbCreditCard_UserIDLabel"),
          ["PasswordLabel"] = Txt.Get("ScraperContactNewLbbCreditCard_PasswordLabel"),
        };
      }
    }

    /// <summary>
    /// Device ID
    /// </summary>
    public string DeviceID
    {
      get
      {
        return m_sDeviceID;
      }
      set
      {
        // Comparing first keeps SetDirty from firing when the same value is assigned again.
        if (value != m_sDeviceID) {
          m_sDeviceID = value;
          SetDirty();
        }
      }
    }

    /// <inheritdoc/>
    public override ScraperSession OnCreateSession()
    {
      // The session property is spelled LoginUrl here, unlike the FirstData session's LoginURL.
      // The session starts from the login page set in the constructor unless LoginURL was changed
      // in the meantime.
      return new ScraperSessionNewLbbCreditCard() { LoginUrl = LoginURL };
    }
  }
}
