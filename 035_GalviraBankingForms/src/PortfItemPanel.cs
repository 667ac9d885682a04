/*
 * Runs the edit form for one portfolio item (AcctPortfItem) of a portfolio account. OnFormCreate
 * builds the components once, and the state given to the constructor decides which ones exist. In
 * the NewItem state there is no value header and no name or quantity inputs, and the ISIN appears
 * only as a disabled field under the additional info. OnFormFillIn loads the item into the
 * components, OnFormValidate checks them, OnFormReadOut writes them back inside
 * BeginUpdate/EndUpdate, and OnFormAddObject puts a new item into its account's portfolio. Change
 * handlers go through _UpdateQuantityType, _UpdatePriceComponents and _UpdateHeader, and the _Get
 * helpers fall back to FormObject where a component is absent.
 */
using System;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.BankingForms
{
  public sealed class PortfItemPanel : BankingPanelImpl
  {
    /// <summary>
    /// Only stores the state; OnFormCreate reads it to decide which components exist, and every
    /// null check on a component in this class follows from that choice.
    /// </summary>
    internal PortfItemPanel(Model aModel, PortItemPanelState nState)
      : base(aModel)
    {
      m_nState = nState;
    }

    /// <summary>
    /// Fixed at construction; OnFormCreate and OnFormReadOut both branch on it, so the two must
    /// agree on which components exist.
    /// </summary>
    PortItemPanelState m_nState;

    #region Overridden methods

    protected override void OnFormCreate()
    {
      // Account.

      m_aAcctSelectorComp = AddAcctSelectorComponent();
      m_aAcctSelectorComp.Mandatory = true;

      // Header.

      m_aCaption = AddHeader(Txt.Get("PortfItemPanel_StockHeader"));

      // The value header exists only outside the NewItem state; OnFormFillIn and _UpdateHeader
      // check it for null before filling it.
      if (m_nState != PortItemPanelState.NewItem)
      {
        m_aCurrentValueHeader = AddPortfItemHeaderComponent();
      }

      if (m_nState != PortItemPanelState.NewItem)
      {
        // ISIN.

        m_aIsinTextComp = AddTextComponent(Txt.Get("PortfItemPanel_IsinLabel"), FormTextInputMode.AlphaCaps);
        m_aIsinTextComp.Mandatory = true;
        // On leaving the field, valid ISIN text is rewritten in its parsed form (see
        // IsinTextComp_LostFocus).
        m_aIsinTextComp.LostFocus += IsinTextComp_LostFocus;

        // Name.

        m_aNameTextComp = AddTextComponent(Txt.Get("PortfItemPanel_NameLabel"), FormTextInputMode.AlphaNumeric);

        // Quantity type.

        m_aQuantityTypeSelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_QuantityTypeLabel"));
        // The order of these strings is the index mapping used elsewhere: index 0 is UNIT and
        // index 1 is FAMT, both in OnFormFillIn and in _GetQuantityType.
        m_aQuantityTypeSelectorComp.SetStrings(new string[] { Txt.Get("PortfItemPanel_QuantityTypes_UNIT"), Txt.Get("PortfItemPanel_QuantityTypes_FAMT") });
        m_aQuantityTypeSelectorComp.Mandatory = true;
        // Switching between unit and face amount changes visibility, decimals and symbols across
        // the quantity and price components.
        m_aQuantityTypeSelectorComp.ItemSelected += (a, e) => _UpdateQuantityType();

        // Quantity currency.

        m_aQuantityCurrencySelectorComp = AddCurrencySelectorComponent(Txt.Get("PortfItemPanel_QuantityCurrencyLabel"));
        // Quantity currency offers every currency type, while the two price selectors below offer
        // only active or historic ones.
        m_aQuantityCurrencySelectorComp.Currencies = WorldInfo.GetCurrencies(WorldCurrencyTypes.All);
        m_aQuantityCurrencySelectorComp.Mandatory = true;
        m_aQuantityCurrencySelectorComp.SelectedCurrencyChanged += (a, e) =>
        {
          // Updates the quantity's decimals and symbol before the header is rebuilt, so the header
          // sees the new currency.
          _UpdateQuantityCurrency();
          _UpdateHeader();
        };

        // Quantity.
        
        m_aQuantityDecimalComp = AddDebitCreditCalcPadComponent(Txt.Get("PortfItemPanel_QuantityLabel"));
        m_aQuantityDecimalComp.MinDecimals = 0;
        // Quantities may have 0 to 8 decimals and must be non-zero.
        m_aQuantityDecimalComp.MaxDecimals = MAXQUANTITYDECIMALS;
        m_aQuantityDecimalComp.NonZero = true;
        m_aQuantityDecimalComp.Mandatory = true;
        m_aQuantityDecimalComp.AmountChanged += (a, e) => _UpdateHeader();
      }

      // Current price.

      AddHeader(Txt.Get("PortfItemPanel_PriceCurrentHeading"));

      m_aPriceCurrentCurrencySelectorComp = AddCurrencySelectorComponent(Txt.Get("PortfItemPanel_PriceCurrentCurrencyLabel"));
      m_aPriceCurrentCurrencySelectorComp.Currencies = WorldInfo.GetCurrencies(WorldCurrencyTypes.ActiveOrHistoric);
      m_aPriceCurrentCurrencySelectorComp.Mandatory = true;
      m_aPriceCurrentCurrencySelectorComp.SelectedCurrencyChanged += (a, e) =>
      {
        // A price currency change reloads both price amount formats and the exchange rate line,
        // then the header.
        _UpdatePriceComponents();
        _UpdateHeader();
      };

      m_aPriceCurrentDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_PriceCurrentLabel"));
      m_aPriceCurrentDecimalComp.MinDecimals = 0;
      m_aPriceCurrentDecimalComp.MaxDecimals = MAXPRICEDECIMALS;
      m_aPriceCurrentDecimalComp.NonZero = true;
      m_aPriceCurrentDecimalComp.AmountChanged += (a, e) => _UpdateHeader();

      // Holds the exchange rate quote between the two price currencies; it stays hidden until
      // _UpdatePriceComponents finds a rate.
      m_aPriceCurrentExchangeRateTextComp = AddTextComponent(String.Empty);
      m_aPriceCurrentExchangeRateTextComp.Enabled = false;
      m_aPriceCurrentExchangeRateTextComp.Visible = false;

      // Invest.

      AddHeader(Txt.Get("PortfItemPanel_PriceInvestHeading"));

      m_aPriceInvestCurrencySelectorComp = AddCurrencySelectorComponent(Txt.Get("PortfItemPanel_PriceInvestCurrencyLabel"));
      m_aPriceInvestCurrencySelectorComp.Currencies = WorldInfo.GetCurrencies(WorldCurrencyTypes.ActiveOrHistoric);
      m_aPriceInvestCurrencySelectorComp.Mandatory = true;
      m_aPriceInvestCurrencySelectorComp.SelectedCurrencyChanged += (a, e) =>
      {
        _UpdatePriceComponents();
        _UpdateHeader();
      };

      m_aPriceInvestDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_PriceInvestLabel"));
      m_aPriceInvestDecimalComp.MinDecimals = 0;
      m_aPriceInvestDecimalComp.MaxDecimals = MAXPRICEDECIMALS;
      m_aPriceInvestDecimalComp.NonZero = true;
      m_aPriceInvestDecimalComp.AmountChanged += (a, e) => _UpdateHeader();

      m_aPriceInvestDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_PriceInvestDateLabel"));

      // Additional info.

      AddHeader(Txt.Get("PortfItemPanel_AddInfoSectionHeading"));

      // In the NewItem state the ISIN field is created here, disabled, so m_aIsinTextComp is
      // non-null in both states and OnFormFillIn can set its text unconditionally.
      if (m_nState == PortItemPanelState.NewItem)
      {
        // ISIN.

        m_aIsinTextComp = AddTextComponent(Txt.Get("PortfItemPanel_IsinLabel"));
        m_aIsinTextComp.Enabled = false;
      }

      m_aMaturityDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_MaturityDateLabel"));

      m_aInterestRateDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_InterestRateLabel"));
      // Interest is shown as a percentage with at least 2 and at most 4 decimals.
      m_aInterestRateDecimalComp.MinDecimals = PERCENTDECIMALS;
      m_aInterestRateDecimalComp.MaxDecimals = MAXINTERESTDECIMALS;
      m_aInterestRateDecimalComp.CurrencySymbol = "%";
      m_aInterestRateDecimalComp.NonZero = true;

      m_aBlockedUntilDate = AddDatePickerComponent(Txt.Get("PortfItemPanel_BlockedUntilDateLabel"));

      // Display only: it is filled in OnFormFillIn but never read back in OnFormReadOut.
      m_aAdditionalInfoText = AddMultilineTextComponent();
      m_aAdditionalInfoText.MinMultipleLines = 3;
      m_aAdditionalInfoText.Enabled = false;

      // Stock splits toolbar.

      m_aStockSplitsCommand = new ContextMenuItemEditStockSplits(this);
      // The toolbar button takes its icon and caption from the command object it runs.
      m_aStockSplitsToolbarComponent = AddToolbarComponent(FormButtonKind.Action);
      m_aStockSplitsToolbarComponent.ImageName = m_aStockSplitsCommand.IconName;
      m_aStockSplitsToolbarComponent.Caption = m_aStockSplitsCommand.Name;
      m_aStockSplitsToolbarComponent.Click += StockSplitsToolbarComponent_Click;

      // Linkout toolbar.

      string sBrokerageLinkTitle = App.Singleton.Manifest.GetAppParameter("OEM_BrokerageLinkTitle");
      // The link button is added only when both manifest parameters are non-empty; the URL is used
      // as a format string whose {0} placeholder receives the ISIN.
      m_sBrokerageLinkURL = App.Singleton.Manifest.GetAppParameter("OEM_BrokerageLinkURL");
      if (!String.IsNullOrEmpty(sBrokerageLinkTitle) && !String.IsNullOrEmpty(m_sBrokerageLinkURL))
      {
        m_aBrokerageLinkToolbarComponent = AddToolbarComponent(FormButtonKind.Link);
        m_aBrokerageLinkToolbarComponent.Caption = sBrokerageLinkTitle;
        m_aBrokerageLinkToolbarComponent.Click += (a, e) =>
        {
          // _GetISIN returns the current field text, so the link uses what the user typed even
          // before it is saved.
          string sURL = String.Format(m_sBrokerageLinkURL, _GetISIN());
          App.Singleton.LaunchWebPage(sURL);
        };
      }
    }

    protected override void OnFormFillIn(object aObject)
    {
      // The form object must be an AcctPortfItem; any other type makes this cast throw.
      AcctPortfItem aPortfolioItem = (AcctPortfItem)aObject;
      FormTitle = aPortfolioItem.Caption;

      // Items carrying the Local flag count as new; only for them may the account be changed.
      bool bIsNew = aPortfolioItem.State.HasFlag(AcctPortfItemState.Local);
      m_aAcctSelectorComp.Enabled = bIsNew;
      Acct[] aAccts = Model.Accts.GetAccts(AcctTypes.Portfolio, !bIsNew, bIsNew, AcctFlags.None);
      Acct aAcct = aPortfolioItem.Acct;
      // When the item's account is not in the fetched list, it is put in front so the selector can
      // still show it; e.g. list [A, B] with account C becomes [C, A, B].
      if (aAcct != null && Array.IndexOf(aAccts, aAcct) < 0)
      {
        Acct[] aNewAccts = new Acct[aAccts.Length + 1];
        aNewAccts[0] = aAcct;
        aAccts.CopyTo(aNewAccts, 1);
        aAccts = aNewAccts;
      }
      m_aAcctSelectorComp.Accts = aAccts;
      m_aAcctSelectorComp.SelectedAcct = aAcct;

      m_aCaption.Label = aPortfolioItem.Caption;
      if (m_aCurrentValueHeader != null)
      {
        // Fills the header straight from the stored item; later edits go through _UpdateHeader
        // instead.
        _FillHeader(aPortfolioItem);
      }
      if (m_aNameTextComp != null)
      {
        m_aNameTextComp.Text = aPortfolioItem.Name;
      }
      if (m_aQuantityTypeSelectorComp != null)
      {
        // A quantity type other than UNIT or FAMT leaves the selector's index as it was.
        switch (aPortfolioItem.QuantityType)
        {
        case SwiftQuantityType.UNIT:
          m_aQuantityTypeSelectorComp.SelectedIndex = 0;
          break;
        case SwiftQuantityType.FAMT:
          m_aQuantityTypeSelectorComp.SelectedIndex = 1;
          break;
        }
      }
      if (m_aQuantityCurrencySelectorComp != null)
      {
        m_aQuantityCurrencySelectorComp.SelectedCurrencyCode = aPortfolioItem.QuantityCurrency;
      }
      if (m_aQuantityDecimalComp != null)
      {
        m_aQuantityDecimalComp.Value = aPortfolioItem.Quantity;
      }
      if (!aPortfolioItem.PriceCurrentDate.IsNull)
      {
        // The price label carries the price date only when one is stored.
        m_aPriceCurrentDecimalComp.Label = Txt.Format("PortfItemPanel_PriceCurrentLabelWithDate", aPortfolioItem.PriceCurrentDateTime);
      }
      m_aPriceCurrentDecimalComp.Amount = aPortfolioItem.PriceCurrent;
      m_aPriceCurrentCurrencySelectorComp.SelectedCurrencyCode = aPortfolioItem.PriceCurrentCurrency;
      m_aPriceInvestDecimalComp.Amount = aPortfolioItem.PriceInvest;
      m_aPriceInvestCurrencySelectorComp.SelectedCurrencyCode = aPortfolioItem.PriceInvestCurrency;
      m_aPriceInvestDateComp.Date = aPortfolioItem.PriceInvestDate.ToDateTime();
      m_aIsinTextComp.Text = aPortfolioItem.ISIN;
      m_aMaturityDateComp.Date = aPortfolioItem.MaturityDate.ToDateTime();
      m_aInterestRateDecimalComp.Amount = aPortfolioItem.InterestRate;
      m_aBlockedUntilDate.Date = aPortfolioItem.BlockedUntilDate.ToDateTime();
      m_aAdditionalInfoText.Text = aPortfolioItem.AdditionalInfo.ToString();

      // Run last so that symbols, decimals and visibility match the loaded quantity type and
      // currencies; it also rebuilds the header.
      _UpdateQuantityType();
    }

    protected override void OnFormReadOut(object aObject)
    {
      AcctPortfItem aPortfolioItem = (AcctPortfItem)aObject;

      Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
      // An account change is applied before BeginUpdate. An item already in a portfolio (Parent
      // set) is removed and added to the new account's portfolio. A detached item only gets its
      // Acct set and is added later by OnFormAddObject.
      if (aPortfolioItem.Acct != aAcct)
      {
        if (aPortfolioItem.Parent != null)
        {
          aPortfolioItem.Remove();
          aPortfolioItem.Acct = aAcct;
          aAcct.Portf.Add(aPortfolioItem);
        }
        else
        {
          aPortfolioItem.Acct = aAcct;
        }
      }

      aPortfolioItem.BeginUpdate();

      if (m_nState != PortItemPanelState.NewItem)
      {
        // OnFormValidate has already rejected text that does not parse, so this stores the parsed
        // form.
        SwiftISIN sISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);      
        aPortfolioItem.ISIN = sISIN.ISIN;
        aPortfolioItem.Name = m_aNameTextComp.Text;
        // The chosen type decides how prices are stored: UNIT gives actual prices with no quantity
        // currency, FAMT gives percentage prices and keeps the quantity currency, anything else
        // clears both.
        switch (aPortfolioItem.QuantityType = _GetQuantityType())
        {
        case SwiftQuantityType.UNIT:
          aPortfolioItem.PriceType = SwiftPriceType.ACTU;
          aPortfolioItem.QuantityCurrency = null;
          break;
        case SwiftQuantityType.FAMT:
          aPortfolioItem.PriceType = SwiftPriceType.PRCT;
          aPortfolioItem.QuantityCurrency = _GetQuantityCurrency()?.Code;
          break;
        default:
          aPortfolioItem.PriceType = SwiftPriceType.Undefined;
          aPortfolioItem.QuantityCurrency = null;
          break;
        }
        aPortfolioItem.Quantity = m_aQuantityDecimalComp.Value;
      }
      // Compared before overwriting so that the price timestamp is renewed only when the amount
      // really changed, using local time.
      bool bPriceChanged = aPortfolioItem.PriceCurrent != m_aPriceCurrentDecimalComp.Amount;
      aPortfolioItem.PriceCurrent = m_aPriceCurrentDecimalComp.Amount;
      // In face amount mode the currency selector is hidden, so _GetCurrencyCode returns null and
      // no price currency is stored.
      aPortfolioItem.PriceCurrentCurrency = _GetCurrencyCode(m_aPriceCurrentCurrencySelectorComp);
      if (bPriceChanged)
      {
        System.DateTime dNow = System.DateTime.Now;
        aPortfolioItem.PriceCurrentDate = new SwiftDate(dNow);
        aPortfolioItem.PriceCurrentTime = new SwiftTime(dNow);
      }
      aPortfolioItem.PriceInvest = m_aPriceInvestDecimalComp.Amount;
      aPortfolioItem.PriceInvestCurrency = _GetCurrencyCode(m_aPriceInvestCurrencySelectorComp);
      aPortfolioItem.PriceInvestDate = new SwiftDate(m_aPriceInvestDateComp.Date);
      aPortfolioItem.MaturityDate = new SwiftDate(m_aMaturityDateComp.Date);
      aPortfolioItem.InterestRate = m_aInterestRateDecimalComp.Amount;
      aPortfolioItem.BlockedUntilDate = new SwiftDate(m_aBlockedUntilDate.Date);

      // Closes the update begun above; every write between the two calls belongs to it.
      aPortfolioItem.EndUpdate();
    }

    protected override string OnFormValidate(object aObject)
    {
      string sError = null;
      // The ISIN component exists in both states, so in each of them text that does not parse
      // stops validation here with its own message.
      if (m_aIsinTextComp != null)
      {
        SwiftISIN sISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);      
        if (sISIN.IsNull)
        {
          return Txt.Get("PortfItemPanel_IsinRequired");
        }
      }

      // Only the first failing check is reported, in the order invest price, current price,
      // interest rate; zero is not caught here but by the components' NonZero setting.
      if (m_aPriceInvestDecimalComp.Amount < 0)
      {
        sError = Txt.Get("PortfItemPanel_PriceInvestInvalid");
      }
      else if (m_aPriceCurrentDecimalComp.Amount < 0)
      {
        sError = Txt.Get("PortfItemPanel_PriceCurrentInvalid");
      }
      else if (m_aInterestRateDecimalComp.Amount < 0)
      {
        sError = Txt.Get("PortfItemPanel_InterestRateInvalid");
      }

      return sError;
    }

    protected override void OnFormAddObject(object aObject)
    {
      AcctPortfItem aPortfolioItem = (AcctPortfItem)aObject;
      // Uses the account chosen in OnFormReadOut, which must be set; the account selector is
      // mandatory.
      aPortfolioItem.Acct.Portf.Add(aPortfolioItem);
    }

    #endregion

    #region Private methods and event handlers
        
    void IsinTextComp_LostFocus(object sender, EventArgs e)
    {
      // Only text that parses is replaced; invalid text stays as typed so that OnFormValidate can
      // report it.
      SwiftISIN sISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);      
      if (!sISIN.IsNull)
      {
        m_aIsinTextComp.Text = sISIN.ISIN;
      }
    }

    void StockSplitsToolbarComponent_Click(object sender, EventArgs e)
    {
      // Runs the command on the stored item held by FormObject, not on unsaved form values.
      m_aStockSplitsCommand.Execute(new ModelObjectList((AcctPortfItem)FormObject));
    }

    void _UpdateQuantityType()
    {
      // For face amounts, prices are percentages: both price currency selectors are hidden and the
      // amounts get a "%" symbol with at least 2 decimals. Otherwise the quantity is a plain
      // number and the price selectors decide decimals and symbols.
      if (_GetQuantityType() == SwiftQuantityType.FAMT)
      {
        if (m_aQuantityCurrencySelectorComp != null)
        {
          m_aQuantityCurrencySelectorComp.Visible = true;
          // Applies the selected quantity currency's decimals and symbol to the quantity input.
          _UpdateQuantityCurrency();
        }
        m_aPriceCurrentCurrencySelectorComp.Visible = false;
        m_aPriceCurrentDecimalComp.MinDecimals = PERCENTDECIMALS;
        m_aPriceCurrentDecimalComp.CurrencySymbol = "%";
        m_aPriceInvestCurrencySelectorComp.Visible = false;
        m_aPriceInvestDecimalComp.MinDecimals = PERCENTDECIMALS;
        m_aPriceInvestDecimalComp.CurrencySymbol = "%";
      }
      else
      {
        if (m_aQuantityCurrencySelectorComp != null)
        {
          m_aQuantityCurrencySelectorComp.Visible = false;
        }
        if (m_aQuantityDecimalComp != null)
        {
          m_aQuantityDecimalComp.MinDecimals = 0;
          m_aQuantityDecimalComp.CurrencySymbol = null;
        }
        m_aPriceCurrentCurrencySelectorComp.Visible = true;
        m_aPriceInvestCurrencySelectorComp.Visible = true;
        // Price selectors have just become visible, so their currencies are reapplied to the
        // amounts and the exchange rate line is refreshed.
        _UpdatePriceComponents();
      }
      _UpdateHeader();
    }
    
    void _UpdateQuantityCurrency()
    {
      WorldCurrencyInfo aCurrencyInfo = _GetQuantityCurrency();
      // With no currency found, the quantity input keeps its previous decimals and symbol.
      if (aCurrencyInfo != null)
      {
        // E.g. a currency with 2 decimals makes the quantity show at least 2 decimals, with its
        // symbol or code.
        m_aQuantityDecimalComp.MinDecimals = aCurrencyInfo.Decimals;
        m_aQuantityDecimalComp.CurrencySymbol = aCurrencyInfo.SymbolOrCode;
      }
    }

    void _UpdateHeader()
    {
      if (m_aCurrentValueHeader == null)
        return;

      // Builds an item from FormObject and overwrites it with the current component values, so the
      // header strings reflect unsaved edits.
      AcctPortfItem aPortfolioItem = new AcctPortfItem((AcctPortfItem)FormObject);
      aPortfolioItem.QuantityType = _GetQuantityType();
      aPortfolioItem.Quantity = _GetQuantity();
      aPortfolioItem.QuantityCurrency = _GetQuantityCurrency()?.Code;
      aPortfolioItem.PriceInvest = m_aPriceInvestDecimalComp.Amount;
      aPortfolioItem.PriceInvestCurrency = _GetPriceInvestCurrency();
      aPortfolioItem.PriceCurrent = m_aPriceCurrentDecimalComp.Amount;
      aPortfolioItem.PriceCurrentCurrency = _GetPriceCurrentCurrency();

      _FillHeader(aPortfolioItem);
    }

    void _FillHeader(AcctPortfItem aPortfolioItem)
    {
      m_aCurrentValueHeader.StockName = aPortfolioItem.NameInTitleCaps;
      m_aCurrentValueHeader.StockQuantity = aPortfolioItem.QuantityString;
      m_aCurrentValueHeader.StockPerformance = aPortfolioItem.TotalSuccessString;
      m_aCurrentValueHeader.StockValue = aPortfolioItem.ValueCurrentString;
      // The header marks a loss whenever the item's price change is negative.
      m_aCurrentValueHeader.StockValueLoss = aPortfolioItem.PriceChange < 0m;
    }

    // Get form data.

    string _GetISIN()
    {
      if (m_aIsinTextComp != null)
      {
        // The ISIN field's text wins over the stored ISIN whenever the field exists.
        return m_aIsinTextComp.Text;
      }
      return ((AcctPortfItem)FormObject).ISIN;
    }

    SwiftQuantityType _GetQuantityType()
    {
      if (m_aQuantityTypeSelectorComp != null)
      {
        // Any index other than 0 or 1, including no selection, maps to Undefined.
        switch (m_aQuantityTypeSelectorComp.SelectedIndex)
        {
        case 0:
          return SwiftQuantityType.UNIT;
        case 1:
          return SwiftQuantityType.FAMT;
        default:
          return SwiftQuantityType.Undefined;
        }
      }
      return ((AcctPortfItem)FormObject).QuantityType;
    }

    WorldCurrencyInfo _GetQuantityCurrency()
    {
      // A hidden selector counts as absent, so outside face amount mode the stored quantity
      // currency is looked up instead.
      if (m_aQuantityCurrencySelectorComp != null && m_aQuantityCurrencySelectorComp.Visible)
      {
        return m_aQuantityCurrencySelectorComp.SelectedCurrency;
      }
      return WorldInfo.FindCurrency(((AcctPortfItem)FormObject).QuantityCurrency);
    }

    decimal _GetQuantity()
    {
      if (m_aQuantityDecimalComp != null)
      {
        // Without the quantity input, the stored quantity is used.
        return m_aQuantityDecimalComp.Value;
      } 
      return ((AcctPortfItem)FormObject).Quantity;
    }

    string _GetPriceInvestCurrency()
    {
      return _GetCurrencyCode(m_aPriceInvestCurrencySelectorComp);
    }

    string _GetPriceCurrentCurrency()
    {
      return _GetCurrencyCode(m_aPriceCurrentCurrencySelectorComp);
    }

    void _UpdatePriceComponents()
    {
      WorldCurrencyInfo aPriceCurrentCurrency = m_aPriceCurrentCurrencySelectorComp.SelectedCurrency;
      if (aPriceCurrentCurrency != null)
      {
        m_aPriceCurrentDecimalComp.MinDecimals = aPriceCurrentCurrency.Decimals;
        m_aPriceCurrentDecimalComp.CurrencySymbol = aPriceCurrentCurrency.SymbolOrCode;
      }
      WorldCurrencyInfo aPriceInvestCurrency = m_aPriceInvestCurrencySelectorComp.SelectedCurrency;
      if (aPriceInvestCurrency != null)
      {
        m_aPriceInvestDecimalComp.MinDecimals = aPriceInvestCurrency.Decimals;
        m_aPriceInvestDecimalComp.CurrencySymbol = aPriceInvestCurrency.SymbolOrCode;
      }
      ExchangeRate aExchangeRate = null;
      // A rate is fetched only when both price currencies are known and differ, from the
      // current-price currency to the invest currency; with equal currencies the line is cleared
      // and hidden.
      if (aPriceCurrentCurrency != null && aPriceInvestCurrency != null && aPriceInvestCurrency.Code != aPriceCurrentCurrency.Code)
      {
        aExchangeRate = Model.ExchangeRates.GetExchangeRate(aPriceCurrentCurrency.Code, aPriceInvestCurrency.Code);
      }
      if (aExchangeRate != null)
      {
        m_aPriceCurrentExchangeRateTextComp.Text = aExchangeRate.QuoteDisplayString;
        m_aPriceCurrentExchangeRateTextComp.Visible = true;
      }
      else
      {
        m_aPriceCurrentExchangeRateTextComp.Text = String.Empty;
        m_aPriceCurrentExchangeRateTextComp.Visible = false;
      }
    }

    string _GetCurrencyCode(CurrencySelectorComponent aCurrencySelectorComponent)
    {
      // Returns null when the selector is missing or hidden, which is how face amount mode drops
      // price currencies.
      string sCurrencyCode = null;
      if (aCurrencySelectorComponent != null && aCurrencySelectorComponent.Visible)
      {
        sCurrencyCode = aCurrencySelectorComponent.SelectedCurrencyCode;
      }
      return sCurrencyCode;
    }
    
    #endregion

    #region Attributes

    AcctSelectorComponent                   m_aAcctSelectorComp;
    
    FormComponent                           m_aCaption;
    /// <summary>
    /// Null in the NewItem state; checked before every use.
    /// </summary>
    PortfItemHeaderComponent                m_aCurrentValueHeader;
    
    FormTextComponent                       m_aNameTextComp;
    
    FormSelectorComponent                   m_aQuantityTypeSelectorComp;
    CurrencySelectorComponent               m_aQuantityCurrencySelectorComp;
    FormCalcPadComponent                    m_aQuantityDecimalComp;
    
    CurrencySelectorComponent               m_aPriceCurrentCurrencySelectorComp;
    FormCalcPadComponent                    m_aPriceCurrentDecimalComp;
    FormTextComponent                       m_aPriceCurrentExchangeRateTextComp;

    CurrencySelectorComponent               m_aPriceInvestCurrencySelectorComp;
    FormCalcPadComponent                    m_aPriceInvestDecimalComp;
    FormDateComponent                       m_aPriceInvestDateComp;
    
    FormTextComponent                       m_aIsinTextComp;
    FormDateComponent                       m_aMaturityDateComp;
    FormCalcPadComponent                    m_aInterestRateDecimalComp;
    FormDateComponent                       m_aBlockedUntilDate;
    FormTextComponent                       m_aAdditionalInfoText;

    FormToolbarComponent                    m_aStockSplitsToolbarComponent;
    FormToolbarComponent                    m_aBrokerageLinkToolbarComponent;
    
    /// <summary>
    /// The minimum number of decimals for values shown with a "%" symbol.
    /// </summary>
    const int                               PERCENTDECIMALS = 2;
    const int                               MAXQUANTITYDECIMALS = 8;
    /// <summary>
    /// Prices may carry up to 12 decimals; quantities are limited to 8 and interest rates to 4 by
    /// the constants around it.
    /// </summary>
    const int                               MAXPRICEDECIMALS = 12;
    const int                               MAXINTERESTDECIMALS = 4;
    
    ContextMenuItemEditStockSplits          m_aStockSplitsCommand;
    /// <summary>
    /// Format string from the manifest; set even when the link button is not created.
    /// </summary>
    string                                  m_sBrokerageLinkURL;

    #endregion
  }
}
