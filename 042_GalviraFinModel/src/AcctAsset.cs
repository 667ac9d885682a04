/*
 * Models one asset held in an account, such as a deposit, with amount, debit flag, currency,
 * deposit and expiry dates, interest rate and method, and a description. It is built either empty
 * for a model, from an owning account, or by reading the binary record that WriteBin produces.
 * WriteBin must write fields in exactly the order the persistence constructor reads them. Each
 * setter stores the value and calls SetDirty only when the value actually changes. GetTableValue
 * and CompareTo let lists and reports display and sort assets.
 */
using System;

using Galvira.Swift;

namespace Galvira.FinModel
{
  public class AcctAsset : MonetaryObject
  {
    #region Init

    public AcctAsset( Model aModel ) :
      base( aModel ) {
    }

    /// <summary>
    /// Takes the model and the currency from the account, so a new asset starts in its account's
    /// currency.
    /// </summary>
    public AcctAsset( Acct aAcct ) :
      this( aAcct.Model ) {
      m_aAcct = aAcct;
      m_sCurrencyCode = aAcct.CurrencyCode;
      }

    /// <summary>
    /// Reads the base fields first, then this class's fields in the fixed order WriteBin uses. Any
    /// change to one order must be matched in the other, or later fields are read from the wrong
    /// bytes.
    /// </summary>
    internal AcctAsset( Model aModel, Acct aAcct, PersistBinData aBinData ) :
      base( aModel, aBinData ) {
      m_aAcct = aAcct;
      m_sAssetID = aBinData.ReadString();
      decimal dAmount = aBinData.ReadDecimal();
      m_sCurrencyCode = aBinData.ReadCode(3);
      m_tDepositDate = aBinData.ReadSwiftDate();
      m_tExpiryDate = aBinData.ReadSwiftDate();
      m_dInterestRate = aBinData.ReadDecimal();
      m_sInterestMethod = aBinData.ReadCode(1);
      m_sDescription = aBinData.ReadString();

      // restore Debit flag from negative amount value
      if( dAmount < 0.0M ) {
        m_nAmount = -dAmount;
        m_fDebit = true;
        }  // if dAmount < 0
      else
        m_nAmount = dAmount;
      }
    #endregion
    #region Persistence

    /// <summary>
    /// Writes the base record, then the fields in the order the persistence constructor reads them.
    /// Currency is written with length 3 and interest method with length 1, matching ReadCode.
    /// </summary>
    internal override void WriteBin( PersistBinData aBinData ) {
      base.WriteBin( aBinData );

      // Folds Debit into the sign, so Amount itself is kept as a magnitude.
      decimal dAmount = m_fDebit ? -m_nAmount : m_nAmount;
      aBinData.WriteString( m_sAssetID );
      aBinData.WriteDecimal( dAmount );
      aBinData.WriteCode( m_sCurrencyCode, 3 );
      aBinData.WriteSwiftDate( m_tDepositDate );
      aBinData.WriteSwiftDate( m_tExpiryDate );
      aBinData.WriteDecimal( m_dInterestRate );
      aBinData.WriteCode( m_sInterestMethod, 1 );
      aBinData.WriteString( m_sDescription );
      }

    #endregion
    #region Properties

    public Acct Acct {
      get { return m_aAcct; }
      set { m_aAcct = value; }
      }

    public string AssetID {
      get { return m_sAssetID; }
      // The value passes through Model.Trim before it is compared, so input differing only in what
      // Trim removes does not mark the object dirty.
      set { string s = Model.Trim( value );
            if( s != m_sAssetID ) {
              m_sAssetID = s;
              SetDirty( false );
              }
          }
      }


    public override decimal Amount {
      get { return m_nAmount; }
      set { if( value != m_nAmount ) {
              m_nAmount = value;
              SetDirty( false );
              }
          }
      }


    public override bool Debit {
      get { return m_fDebit; }
      set { if( value != m_fDebit ) {
              m_fDebit = value;
              SetDirty( false );
              }
          }
      }


    public override string CurrencyCode {
      get { return m_sCurrencyCode; }
      set { string s = Model.Trim( value );
            if( s != m_sCurrencyCode ) {
              m_sCurrencyCode = s;
              SetDirty( false );
              }
          }
      }


    public SwiftDate DepositDate {
      get { return m_tDepositDate; }
      set { if( value != m_tDepositDate ) {
              m_tDepositDate = value;
              SetDirty( false );
              }
          }
      }


    public SwiftDate ExpiryDate {
      get { return m_tExpiryDate; }
      set { if( value != m_tExpiryDate ) {
              m_tExpiryDate = value;
              SetDirty( false );
              }
          }
      }


    public decimal InterestRate {
      get { return m_dInterestRate; }
      set { if( value != m_dInterestRate ) {
              m_dInterestRate = value;
              SetDirty( false );
              }
          }
      }

    /// <summary>
    /// Returns null when the rate is zero, so the table shows no value instead of a zero rate.
    /// Otherwise it is the rate formatted by FormatAmount with 2, followed by " %".
    /// </summary>
    public string InterestRateString {
      get { string s = null;
            if( m_dInterestRate != 0.0M ) {
              s = ModelAmount.FormatAmount( m_dInterestRate, 2 );
              s += " %";
              }
            return s;
          }
      }


    public string InterestMethod {
      get { return m_sInterestMethod; }
      set { string s = Model.Trim( value );
            if( s != m_sInterestMethod ) {
              m_sInterestMethod = s;
              SetDirty( false );
              }
          }
      }


    public string Description {
      get { return m_sDescription; }
      set { string s = Model.Trim( value );
            if( s != m_sDescription ) {
              m_sDescription = s;
              SetDirty( false );
              }
          }
      }


    public override string Caption {
      get {
        // An asset without an account gets the offline caption.
        if( m_aAcct == null || !m_aAcct.IsOnlineAccount )
          return Txt.Get( "AcctAsset_CaptionOffline" );
        else
          return Txt.Get( "AcctAsset_CaptionOnline" );
        }
      }


    public override string ListPrimaryText {
      // Falls back to Caption when Description is null.
      get { return Description ?? Caption;  }
      }
    #endregion
    #region Public methods

    /// <summary>
    /// Maps a column tag to a display value. Unknown tags go to the base class. The owner-account
    /// columns give null when no account is set.
    /// </summary>
    public override object GetTableValue( string sColumnTag ) {
      object aValue = null;

      switch( sColumnTag ) {
        case "OwnrAcct":
          aValue = m_aAcct;
          break;

        case "OwnrAcctIBAN":
          aValue = m_aAcct?.IBAN;
          break;

        case "OwnrAcctName":
          aValue = m_aAcct?.AcctName;
          break;

        case "Name":
          aValue = Description ?? Caption;
          break;

        case "InterestRate":
          aValue = InterestRateString;
          break;

        case "InterestMethod":
          aValue = InterestMethod;
          break;

        case "DepositDate":
          // Unset dates become null instead of a DateTime. The object cast is needed so both
          // branches of the conditional have the same type.
          aValue = DepositDate.IsNull ? null : (object)DepositDate.ToDateTime();
          break;

        case "ExpiryDate":
          aValue = ExpiryDate.IsNull ? null : (object)ExpiryDate.ToDateTime();
          break;

        default:
          aValue = base.GetTableValue( sColumnTag );
          break;
        }

      return aValue;
      }


    protected override PaymtSchema GetReportSchema( string sAspectName = null ) {
      return Model.PaymtSchemas.GetObjectSchema( "AcctAsset" );
      }


    /// <summary>
    /// Sorts by description, with null descriptions before any text as String.Compare orders them.
    /// Equal descriptions are ordered by OID so the order is stable. An argument that is not an
    /// AcctAsset makes the cast throw.
    /// </summary>
    public override int CompareTo( object aObject ) {
      AcctAsset aAsset = (AcctAsset)aObject;
      int cv = String.Compare( m_sDescription, aAsset.m_sDescription );

      if( cv == 0 )
        cv = OID.CompareTo( aAsset.OID );

      return cv;
      }
    #endregion
    #region Private

    private Acct m_aAcct;
    private string m_sAssetID;
    private decimal m_nAmount;
    private bool m_fDebit;
    private string m_sCurrencyCode;
    private SwiftDate m_tDepositDate;
    private SwiftDate m_tExpiryDate;
    private decimal m_dInterestRate;
    private string m_sInterestMethod;
    private string m_sDescription;
    #endregion
    }
}
