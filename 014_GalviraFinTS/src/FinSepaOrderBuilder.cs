using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Collections.Generic;

#if (SILVERLIGHT)
using System.Windows;
#else
#endif

namespace Galvira.FinTS
{
  /// <summary>
  /// Baseclass for building FinTS concrete 'SEPA orders'.
  /// </summary>
  /// <remarks><para>
  /// The SEPA payload (pain.001 for credit transfers, pain.008 for direct debits) is supplied 
  /// as a SepaDocument and embedded into the order segment together with the pain format 
  /// supported by the bank.</para>
  /// <para>
  /// The concrete order builder for a segment type is obtained through Create(), e.g.:<br/>
  /// <list type="bullet">
  /// <item>HKCCS/HKCCM: FinSepaSingRemittBuilder/FinSepaMultRemittBuilder for SEPA 
  ///   money-transfers.</item>
  /// <item>HKCSE/HKCME/HKCSA/HKCSL: FinSepaSubmitPostdatedSingRemittBuilder, 
  ///   FinSepaSubmitPostdatedMultRemittBuilder, FinSepaModifyPostdatedSingRemittBuilder and 
  ///   FinSepaCancelPostdatedSingRemittBuilder for postdated money-transfers.
  ///   </item>
  /// <item>HKCDE/HKCDL/HKCDN: FinSepaSetupStoBuilder, FinSepaCancelStoBuilder and 
  ///   FinSepaModifyStoBuilder for standing-orders.
  /// </item>
  /// <item>HKCUM/HKCUI: FinSepaReclassBuilder and FinSepaInstPaymtReclassBuilder respectively 
  ///   for re-classification of money-transfers.
  /// </item>
  /// </list>
  /// </para>
  /// </remarks>
  public abstract class FinSepaOrderBuilder : FinOrderBuilder
  {
    protected FinSepaOrderBuilder( FinContact aContact, 
                                  SepaMessageType nMessageType, bool fIsMultOrderBuilder = false ) :
                    base( aContact, FinAcctTypeClass.Giro )
    {
      switch ( nMessageType )
      {
        case SepaMessageType.CreditTransferPaymentInitiation:
        case SepaMessageType.DirectDebitPaymentInitiation:
          m_nMessageType = nMessageType;
          m_fIsMultOrderBuilder = fIsMultOrderBuilder;
          break;

        default:
          throw new ArgumentException();
      }
    }

    /// <summary>
    /// Returns the data element group of the bank parameter data that holds the 
    /// given parameter, or 0 if this order type does not provide it.
    /// </summary>
    internal abstract int GetParamGD( Param nParam );

    public static FinSepaOrderBuilder Create( FinContact aContact, string sSegmentType )
    {
      FinSepaOrderBuilder aOrderBldr = null;

      switch ( sSegmentType )
      {
        case "HKCCM":
          aOrderBldr = new FinSepaMultRemittBuilder( aContact );
          break;

        case "HKCCS":
          aOrderBldr = new FinSepaSingRemittBuilder( aContact );
          break;

        case "HKIPZ":
          aOrderBldr = new FinSepaInstPaymtBuilder( aContact );
          break;

        case "HKIPM":
          aOrderBldr = new FinSepaMultInstPaymtBuilder( aContact );
          break;

        case "HKIPE":
          aOrderBldr = new FinSepaSubmitPostdatedMultInstPaymtBuilder( aContact );
          break;

        case "HKIPT":
          aOrderBldr = new FinSepaSubmitPostdatedInstPaymtBuilder( aContact );
          break;

        case "HKCUM":
          aOrderBldr = new FinSepaReclassBuilder( aContact );
          break;

        case "HKCUI":
          aOrderBldr = new FinSepaInstPaymtReclassBuilder( aContact );
          break;

        case "HKCDE":
          aOrderBldr = new FinSepaSetupStoBuilder( aContact );
          break;

        case "HKCDL":
          aOrderBldr = new FinSepaCancelStoBuilder( aContact );
          break;

        case "HKCDN":
          aOrderBldr = new FinSepaModifyStoBuilder( aContact );
          break;

        case "HKIPD":
          aOrderBldr = new FinSepaSetupInstPaymtStoBuilder( aContact );
          break;

        case "HKIDA":
          aOrderBldr = new FinSepaModifyInstPaymtStoBuilder( aContact );
          break;

        case "HKBME":
          aOrderBldr = new FinSepaSubmitPostdatedBusinessMultDirDebBuilder( aContact );
          break;

        case "HKBSE":
          aOrderBldr = new FinSepaSubmitPostdatedBusinessSingDirDebBuilder( aContact );
          break;

        case "HKDMC":
          aOrderBldr = new FinSepaSubmitPostdatedCor1MultDirDebBuilder( aContact );
          break;

        case "HKDSC":
          aOrderBldr = new FinSepaSubmitPostdatedCor1SingDirDebBuilder( aContact );
          break;

        case "HKDME":
          aOrderBldr = new FinSepaSubmitPostdatedMultDirDebBuilder( aContact );
          break;

        case "HKDSE":
          aOrderBldr = new FinSepaSubmitPostdatedSingDirDebBuilder( aContact );
          break;

        case "HKBSL":
          aOrderBldr = new FinSepaCancelPostdatedBusinessSingDirDebBuilder( aContact ); 
          break;

        case "HKDSL":
          aOrderBldr = new FinSepaCancelPostdatedSingDirDebBuilder( aContact ); 
          break;

        case "HKCME":
          aOrderBldr = new FinSepaSubmitPostdatedMultRemittBuilder( aContact );
          break;

        case "HKCSE":
          aOrderBldr = new FinSepaSubmitPostdatedSingRemittBuilder( aContact );
          break;

        case "HKCSA":
          aOrderBldr = new FinSepaModifyPostdatedSingRemittBuilder( aContact );
          break;

        case "HKCSL":
          aOrderBldr = new FinSepaCancelPostdatedSingRemittBuilder( aContact );
          break;

        case "HKAUP":
          aOrderBldr = new FinSepaIntRemittBuilder( aContact );
          break;

        case "HKCSU":
          aOrderBldr = new FinSepaUrgntPaymtBuilder( aContact );
          break;

        case "HKCMU":
          aOrderBldr = new FinSepaMultUrgntPaymtBuilder( aContact );
          break;
      }

      return aOrderBldr;
    }

    /// <summary>
    /// Returns the type of SEPA message handled by this order builder, 
    /// either pain.001 (credit transfers) or pain.008 (direct debits).
    /// </summary>
    public SepaMessageType MessageType
    {
      get { return m_nMessageType; }
    }

    /// <summary>
    /// Returns true if this is 'multiple' order builder,
    /// false if this is a 'single' order builder.
    /// </summary>
    protected bool IsMultipleOrderBuilder
    {
      get { return m_fIsMultOrderBuilder; }
    }

    /// <summary>
    /// Returns the maximum number of transactions allowed in a single SEPA message. 
    /// If the bank does not provide this parameter, 1 is returned.
    /// </summary>
    public int MaxNumberOfTransactions
    {
      get
      {
        int nParamGD = GetParamGD( Param.MaxNumberOfTransactions );
        
        if ( nParamGD == 0 )
          return 1;

        return GetIntegerParameter( nParamGD );
      }
    }

    /// <summary>
    /// Returns true if a 'TotalAmt' element needs to be provided.
    /// </summary>
    public bool TotalAmountRequired
    {
      get { return GetBoolParameter( Param.TotalAmountRequired, false ); }
    }

    /// <summary>
    /// Returns true if the bank allows the client to choose between single booking 
    /// and batch booking of the transactions.
    /// </summary>
    public bool SingleBookgAllowed
    {
      get { return GetBoolParameter( Param.SingleBookgAllowed, false ); }
    }

    /// <summary>
    /// Returns true if BPD requests fallback to SEPA SCT or SDD B2B/CORE. When 
    /// true client software needs to set FinCreditTransferRequest.FallbackAllowed.
    /// </summary>
    public bool RequestFallbackAllowed
    {
      get { return GetBoolParameter( Param.RequestFallbackAllowed, false ); }
    }

    /// <summary>
    /// Returns the minimum number of days between order date and the requested execution date.
    /// </summary>
    public virtual int MinLeadTime
    {
      get
      {
        int nParamGD = GetParamGD( Param.MinLeadDays );
        
        if ( nParamGD == 0 )
          return 0;

        int nDays = GetIntegerParameter( nParamGD );

        if ( nDays == 0 )
        {
          // 0 days means "order date". If 'MinLeadMinutes' are provided 
          // return that instead.

          nParamGD = GetParamGD( Param.MinLeadMinutes );

          if ( nParamGD != 0 )
            nDays = GetIntegerParameter( nParamGD );
        }

        return nDays;
      }
    }

    /// <summary>
    /// Returns the minimum UTC DateTime for a SEPA payment indicated by the min-lead-time value 
    /// specifed in the bank parameter data of the current connection.<br/>
    /// This DateTime, if greater than <c>DateTime.UtcNow</c>, must be supplied to the 
    /// 'Build()' call!
    /// </summary>
    public virtual DateTime MinLeadDateTimeUtc
    {
      get
      {
        int nParamGD = GetParamGD( Param.MinLeadDays );

        if ( nParamGD == 0 )
          return DateTime.UtcNow;

        DateTime aMinLeadDateTimeUtc;
        int      nDays = GetIntegerParameter( nParamGD );

        if ( nDays > 0 )
        {
          aMinLeadDateTimeUtc = FinUtil.Today.AddDays( nDays );
          aMinLeadDateTimeUtc = FinUtil.ConvertToUtc( aMinLeadDateTimeUtc );
        }
        else
        {
          // 0 days means "order date". If 'MinLeadMinutes' are provided 
          // return that instead.

          nParamGD = GetParamGD( Param.MinLeadMinutes );

          if ( nParamGD == 0 )
            return DateTime.UtcNow;

          int nMinutes = GetIntegerParameter( nParamGD );

          aMinLeadDateTimeUtc = DateTime.UtcNow.AddMinutes( nMinutes );
        }

        return aMinLeadDateTimeUtc;
      }
    }

    /// <summary>
    /// Returns the maximum number of days after the current date within 
    /// which the bank-side is able to process SEPA-orders.
    /// </summary>
    public virtual int MaxLeadTime
    {
      get
      {
        int nParamGD = GetParamGD( Param.MaxLeadDays );
        return nParamGD == 0 ? 0 : GetIntegerParameter( nParamGD );
      }
    }

    /// <summary>
    /// Returns the currently supported 'date-options' for scheduled 
    /// FinSepaOrders:<br/>
    /// <list type="bullet">
    /// <item>Date only</item>
    /// <item>Date and time</item>
    /// <item>Date and time + choice for bank-side capabilitiy</item>
    /// </list>
    /// </summary>
    public FinDateOptions RequestedExecutionDateOptions
    {
      get
      {
        int nParamGD = GetParamGD( Param.RequestedExecutionDateOptions );
        
        if ( nParamGD == 0 )
          return FinDateOptions.DateOnly;
        
        string sDateOption = GetStringParameter( nParamGD );
        return String.IsNullOrEmpty( sDateOption ) ? FinDateOptions.Both : (FinDateOptions)sDateOption[ 0 ];
      }
    }

    /// <summary>
    /// Returns the time constraints for the requested execution date, or null unless 
    /// the bank provides prohibited time slots, preferred time slots and the minute interval.
    /// </summary>
    public FinTimeConstraints GetRequestedExecutionTimeConstraints()
    {
      FinTimeConstraints aTimeConstraints = null;

      int nParamGD0 = GetParamGD( Param.ProhibitedTimeSlots );
      int nParamGD1 = GetParamGD( Param.PreferredTimeSlots );
      int nParamGD2 = GetParamGD( Param.MinuteInterval );      

      if ( nParamGD0 != 0 &&
           nParamGD1 != 0 &&
           nParamGD2 != 0 )
      {
        string sDElSperrzeiten = GetStringParameter( nParamGD0 );
        string sDElBuchungszeiten = GetStringParameter( nParamGD1 );
        int nMinuteInterval = GetIntegerParameter( nParamGD2 );

        aTimeConstraints = new FinTimeConstraints( nMinuteInterval,
                                                   sDElSperrzeiten,
                                                   sDElBuchungszeiten );
      }
      
      return aTimeConstraints;
    }

    /// <summary>
    /// Returns the SEPA 'messages' that are supported by the bank for 
    /// the current order-builder.<br/>
    /// This parameter data may also be found in the SEPA supported 
    /// account-information structure.
    /// </summary>
    public string[] SupportedSepaFormats
    {
      get
      {
        int nParamGD = GetParamGD( Param.SupportedSepaFormats );

        if ( nParamGD != 0 &&
             GetStringParameter(nParamGD) != null )
        {
          return FinSepaAcctInfoBuilder.GetSepaFormats( this, nParamGD, nParamGD + 9 );    
        }
        else 
          return FinSepaAcctInfoBuilder.FilterSepaFormats( Contact.SepaAcctInfoBuilder?.SupportedSepaFormats, m_nMessageType );
      }
    }

    /// <summary>
    /// Returns the PAIN formats supported by the bank in combination with the supported SEPA 
    /// 'message-types' for the current order-builder.
    /// </summary>
    public string[] SupportedPainFormats
    {
      get { return FinSepaAcctInfoBuilder.GetPainFormats( SupportedSepaFormats ); }
    }

    /// <summary>
    /// Returns the SEPA 'purpose codes' that are supported by the bank for 
    /// the current order-builder, or an empty array if the bank provides none.
    /// </summary>
    public string[] SupportedPurposeCodes
    {
      get
      {
        int nParamGD = GetParamGD( Param.SupportedPurposeCodes );

        if ( nParamGD == 0 )
          return new string[ 0 ];

        return _GetSupportedPurposeCodes( nParamGD );
      }
    }

    /// <summary>
    /// Looks up the actual 'PAIN' format among the SEPA formats supported by the bank.
    /// </summary>
    /// <param name="sSepaFormat">The generic abstract 'PAIN' format. </param>
    public string FindSepaFormat( string sSepaFormat )
    {
      return FinSepaAcctInfoBuilder.FindSepaFormat( SupportedSepaFormats, sSepaFormat );
    }

    /// <summary>
    /// Builds the requested order that is meant for handling of SEPA credit-transfers 
    /// (SCT = SEPA Credit Transfer) or direct-debit transfers (SDD = SEPA Direct Debit).
    /// <br/>
    /// </summary>
    /// <param name="aAcct">The account to use for handling this SEPA order.</param>
    /// <param name="aSepaDoc">The bank-relevant data to pass to this order.</param>
    public virtual FinSepaOrder Build( FinAcct aAcct, SepaDocument aSepaDoc )
    {
      if ( aAcct == null || aSepaDoc == null )
        throw new ArgumentNullException();

      if ( String.IsNullOrEmpty( aAcct.IBAN ) ||
           String.IsNullOrEmpty( aAcct.BIC ) )
        throw new ArgumentException( "IBAN or BIC missing in order account!" );

      SepaPaymentInitiation aPainMsg = (SepaPaymentInitiation)aSepaDoc.Message;

      if ( aPainMsg == null )
        throw new ArgumentException( "Empty SEPA document!" );

      var vPmtInfs = aPainMsg.PaymentInformations;

      if ( vPmtInfs.Count != 1 )
        throw new ArgumentException( "SEPA document must contain a single PmtInf only!" );

      SepaPaymentInformation aPmtInf = vPmtInfs[ 0 ];

      SepaTransactionInformations aTxInfs = aPmtInf.TransactionInformations;

      if ( aTxInfs.Count == 0 )
        throw new ArgumentException( "SEPA document doesn't contain any TxInf!" );

      if ( !m_fIsMultOrderBuilder && aTxInfs.Count != 1 )
        throw new ArgumentException( "SEPA document must contain a single TxInf only!" );

      int nNoTxInfs = aTxInfs.Count;
      int nMaxNoTxInfs = MaxNumberOfTransactions;

      // Single order builders always mark the payment information as batch booking.

      if ( !m_fIsMultOrderBuilder )
        aPmtInf.BatchBooking = SepaTriState.True;

      OnPreparePaymentInformation( aAcct, aPmtInf );

      FinSepaRemitt aSepaRemitt = new FinSepaRemitt( aAcct, aSepaDoc );
      FinSegment    aSegment = BuildSepaSegment( aSepaRemitt );
      return BuildSepaOrder( aSegment, aSepaRemitt );
    }

    public FinOrder Build( FinAcct aAcct, SepaPaymentInitiation aPainMsg )
    {
      if ( aAcct == null || aPainMsg == null )
        throw new ArgumentNullException();

      if ( String.IsNullOrEmpty( aAcct.IBAN ) ||
           String.IsNullOrEmpty( aAcct.BIC ) )
        throw new ArgumentException( "IBAN or BIC missing in order account!" );
      
      string[] vSupportedPainFormats = SupportedPainFormats;

      if ( vSupportedPainFormats == null ||
           vSupportedPainFormats.Length == 0 )
        throw new NotSupportedException( "No PAIN format supported!" );

      SepaWellKnownMessageInfos nMessageInfo = 
        SepaMessageInfo.GetZkaWellKnownMessageInfo( vSupportedPainFormats[ 0 ] );

      if ( nMessageInfo == 0 )
        throw new NotSupportedException( vSupportedPainFormats[ 0 ] + " not supported!" );

      SepaDocument aSepaDoc = new SepaDocument( SepaMessageInfo.Create( nMessageInfo ), aPainMsg );
      return Build( aAcct, aSepaDoc );
    }

    internal bool GetBoolParameter( Param nParam, bool fDefault = false )
    {
      int nParamGD = GetParamGD( nParam );
      return nParamGD <= 0 ? fDefault : base.GetBoolParameter( nParamGD );
    }

    /// <summary>
    /// Hook that gets called before the order segment is built. This allows 
    /// the derived (and therefore more specialized) class to adjust the 
    /// payment information if necessary.
    /// </summary>
    protected virtual void OnPreparePaymentInformation( FinAcct aAcct, SepaPaymentInformation aPmtInf )
    { }

    internal enum Param
    {
      MinLeadDays = 1,
      MinLeadMinutes = 2,
      MaxLeadDays = 3,
      SupportedSepaFormats = 4,
      SupportedPurposeCodes = 5,
      RequestFallbackAllowed = 6,
      RequestedExecutionDateOptions = 7,
      ProhibitedTimeSlots = 8,
      PreferredTimeSlots = 9,
      MinuteInterval = 10,
      MaxNumberOfTransactions = 11,
      TotalAmountRequired = 12,
      SingleBookgAllowed = 13,
      PeriodLenInMonths = 14,
      MonthDaysAvailable = 15,
      PeriodLenInWeeks = 16,
      WeekDaysAvailable = 17,
      PostdatedCancelPossible = 18,
      OrderDataRequired = 19,
      MaxScheduledModifications = 20,
      PayeeAcctModifiable = 21,
      PayeeNameModifiable = 22,
      AmtModifiable = 23,
      PaymtPurposeModifiable = 24,
      FirstScheduledDateModifiable = 25,
      TimeUnitModifiable = 26,
      PeriodLenModifiable = 27,
      ExecDayModifiable = 28,
      ExecTimeModifiable = 29,
      LastScheduledDateModifiable = 30
    }

    protected virtual int DataElementPosition
    {
      get
      {
        if ( !m_fIsMultOrderBuilder )
          return 4;

        return 6;
      }
    }

    protected virtual FinSegment BuildSepaSegment( FinSepaRemitt aSepaRemitt )
    {
      FinSegment aSegment = BuildOrderSegment( aSepaRemitt.OrderingCustAcct );
      int nDeg = 3;   

      if ( m_fIsMultOrderBuilder )
      {
        // IMPORTANT: The amount element is optional and MUST ONLY be 
        // present if the bank requires entry of the total amount in advance. 

        if ( TotalAmountRequired )
        {
          // Deps on Segment
          if(aSegment.Type == "HKAUP")
          {
            if(aSepaRemitt.Count > 1)
              aSegment.SetAmount( nDeg, 1, aSepaRemitt.Amount );
          } else
            aSegment.SetAmount( nDeg, 1, aSepaRemitt.Amount );
        }

        nDeg++;

        // IMPORTANT: The single booking/multiple booking indicator MUST ONLY
        // be provided if the bank allows the client to choose.

        if ( SingleBookgAllowed )
        {
          SepaTriState nBatchBooking = aSepaRemitt.BatchBooking;

          if ( nBatchBooking != SepaTriState.Default )
          {
            bool fSingleBooking = nBatchBooking != SepaTriState.True;
            aSegment.SetBoolElement( nDeg, 1, fSingleBooking );
          }
        }

        nDeg++;
      }

      string sPainFormat = aSepaRemitt.SepaFormat;

      string sActualPainFormat = FindSepaFormat( sPainFormat );

      if ( sActualPainFormat == null )
        throw new ArgumentException( "Pain Format " + sPainFormat + " not supported by Bank" );

      aSegment.SetStringElement( nDeg++, 1, sActualPainFormat );
      aSegment.SetBinaryElement( nDeg++, 1, aSepaRemitt.SepaBuffer );
   
      return aSegment;
    }

    protected FinSepaOrder BuildSepaOrder( FinSegment aSegment, FinSepaRemitt aSepaRemitt )
    {
      FinAcct aOrderAcct = aSepaRemitt.OrderingCustAcct;
      int nTransactions = aSepaRemitt.Count;
      SwiftAmt aTotalAmt = aSepaRemitt.Amount;
      decimal nAmt = aTotalAmt.Value;
      SwiftDate aSchedDate = aSepaRemitt.ScheduleDate;
      string sPayeePayerIBAN = aSepaRemitt.PayeePayerIBAN;
      string sPayeePayerBIC = aSepaRemitt.PayeePayerBIC;

      FinSepaOrder aOrder;

      switch ( aSegment.Type )
      {
        case "HKCCS":
        case "HKCCM":
        case "HKCUM":
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;

        case "HKIPZ":
        case "HKIPT":
        case "HKIPM":
        case "HKIPE":
        case "HKCUI":
          aOrder = new FinSepaInstPaymt( aSegment, aOrderAcct );
          break;

        case "HKCSE":
        case "HKCME":
        case "HKBSE":
        case "HKDSE":
        case "HKDSC":
        case "HKBME":
        case "HKDME":
        case "HKDMC":
          aOrder = new FinSepaSubmitPostdatedOrder( aSegment, aOrderAcct );
          break;

        case "HKCSA":
        case "HKTIA":
          aOrder = new FinSepaModifyOrder( aSegment, aOrderAcct );
          break;

        case "HKCSL":
        case "HKDSL":
        case "HKBSL":
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;

        case "HKAUP":
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;

        case "HKCSU":
        case "HKCMU":
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;

        case "HKCDE":
        case "HKIPD":
          aOrder = new FinSepaSetupSto( aSegment, aOrderAcct );
          break;

        case "HKCDN":
        case "HKIDA":
          aOrder = new FinSepaModifySto( aSegment, aOrderAcct );
          break;

        case "HKCDL":
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;

        default:
          aOrder = new FinSepaOrder( aSegment, aOrderAcct );
          break;
      }

      aOrder.MessageType = m_nMessageType;
      aOrder.TransactionCount = nTransactions;
      aOrder.DataElement = DataElementPosition;
      aOrder.OrderAmount = aTotalAmt;

      if ( m_fIsMultOrderBuilder )
      {
        aOrder.OrderChallengeClass = 61;
        aOrder.OrderChallengeParameter = nTransactions.ToString();
      }
      else
      {
        aOrder.OrderChallengeClass = FinUtil.DigitCount( sPayeePayerIBAN ) < 2 ? 23 : 22;
        aOrder.OrderChallengeParameter = sPayeePayerIBAN;
      }

      switch ( aSegment.Type )
      {
        case "HKCCS":
        case "HKIPZ":
        case "HKIPT":
        case "HKCSU":
          aOrder.OrderVisualizationClass = 9;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          aOrder.AddOrderVisualizationParameter( String.IsNullOrEmpty( sPayeePayerBIC ) ? 
                                                 null : new FinDataElement( sPayeePayerBIC ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          break;

        case "HKCCM":
        case "HKIPM":
        case "HKIPE":
        case "HKCMU":
        case "HKAUP":
          aOrder.OrderVisualizationClass = 13;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nTransactions ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          break;

        case "HKCSE":
          aOrder.OrderVisualizationClass = 23;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSchedDate ) );
          break;

        case "HKCSA":
        case "HKTIA":
          aOrder.OrderVisualizationClass = 43;
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        case "HKCSL":
        case "HKDSL":
        case "HKBSL":
          aOrder.OrderVisualizationClass = 40;
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSepaRemitt.OrderID ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSepaRemitt.Amount.Value ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        case "HKCME":
          aOrder.OrderVisualizationClass = 26;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nTransactions ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSchedDate ) );
          break;

        case "HKBSE":
        case "HKDSE":
        case "HKDSC":
          aOrder.OrderVisualizationClass = 29;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSchedDate ) );
          break;

        case "HKBME":
        case "HKDME":
        case "HKDMC":
          aOrder.OrderVisualizationClass = 32;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nTransactions ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSchedDate ) );
          break;

        case "HKCUM":
        case "HKCUI":
          aOrder.OrderVisualizationClass = 5;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        case "HKCDE":
        case "HKIPD":
          aOrder.OrderVisualizationClass = 35;
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        case "HKCDL":
          aOrder.OrderVisualizationClass = 40;
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aSepaRemitt.OrderID ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( aOrderAcct.IBAN ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        case "HKCDN":
        case "HKIDA":
          aOrder.OrderVisualizationClass = 43;
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( nAmt ) );
          aOrder.AddOrderVisualizationParameter( null );
          aOrder.AddOrderVisualizationParameter( new FinDataElement( sPayeePayerIBAN ) );
          break;

        default:
          throw new InvalidOperationException();
      }

      return aOrder;
    }


    // Reads the semicolon separated list of supported purpose codes,
    // e.g. "LEGI;OTHR;PENS;BBSC;INSU;SECU;SSBE;ALLW;BECH"
    private string[] _GetSupportedPurposeCodes( int nDE )
    {
      string sPurpCodes = GetStringParameter( nDE );
      List<string> lstCódigos = new List<string>();

      if ( !String.IsNullOrEmpty( sPurpCodes ) )
      {
        string[] arr = sPurpCodes.Split( ';' );
        foreach ( string stri in arr )
        {
          if ( !String.IsNullOrEmpty( stri ) )
            lstCódigos.Add( stri );
        }
      }

      return lstCódigos.ToArray();
    }


    private bool m_fIsMultOrderBuilder;
    private SepaMessageType m_nMessageType;
  }
}
