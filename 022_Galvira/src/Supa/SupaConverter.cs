using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;


using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;


namespace Galvira.Supa
{
    /// <summary>
    /// static class readily available to convert <see cref="SupaColumn"/>-constructs to and from other
    /// constructs like <see cref="SepaStatementEntry"/>s or <see cref="JsonValue"/>s in a proper fashion.
    /// </summary>
    public static class SupaConverter
    {
        #region Core Conversion
        /// <summary>
        /// Converts <see cref="SepaBalance"/> to the specified single <see cref="ISupaRecord"/>. This is the core method
        /// for all Balance-conversion, there are additional variants.<br/>
        /// <para>
        /// Not all properties of the balance instance might be tacken over, as it is not a 1:1
        /// correspondence of <see cref="SepaBalance"/> to a record. 
        /// </para>
        /// </summary>
        /// <param name="aBalance">Balance instance.</param>
        /// <param name="aSupaRecord">target record to fill with all meaningful data from balance.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="aBalance"/> or <paramref name="aSupaRecord"/> is null</exception>
        /// <exception cref="ArgumentException">if <paramref name="aBalance"/> is not <see cref="SepaBalance.IsValid">valid</see></exception>
        public static void ConvertToSupa( SepaBalance aBalance, ISupaRecord aSupaRecord )
        {
            if( aBalance == null )
            {
                throw new ArgumentNullException( "aBalance" );
            }

            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }

            if( !aBalance.IsValid )
            {
                throw new ArgumentException( "Balance not valid!", "aBalance" );
            }

            SepaAmount lAmt = aBalance.Amount;

            aSupaRecord.SetValue       ( sack.BalTpCd, aBalance.TypeCode                        );
            aSupaRecord.SetDecimal     ( sack.BalAmt , lAmt            .Amount                  );
            aSupaRecord.SetValue       ( sack.BalCdtDbtInd, lAmt       .CreditDebitIndicatorCode);
            aSupaRecord.SetDate        ( sack.BalDt  , aBalance.Date                            );
            aSupaRecord.SetValue       ( sack.AcctCcy, lAmt            .Currency                );

            SepaAmount lCLA = aBalance.CreditLineAmount;

            if( !lCLA.IsEmpty )
                aSupaRecord    .SetDecimal ( sack.CdtLineAmt, lCLA.Amount                       );

            return;
        }

        /// <summary>
        /// Converts <see cref="SepaBalance"/> to a <see cref="JsonObject"/>. 
        /// </summary>
        /// <param name="aBalance">Balance instance.</param>
        /// <returns>
        /// Json-Representation of this instance. 
        /// </returns>
        /// <exception cref="ArgumentNullException">if <paramref name="aBalance"/> is null</exception>
        /// <exception cref="ArgumentException">if <paramref name="aBalance"/> is not <see cref="SepaBalance.IsValid">valid</see></exception>
        public static JsonObject ProduceJson( SepaBalance aBalance )
        {
            var lJs = new SupaRecordJson();
            ConvertToSupa( aBalance, lJs );
            return lJs.Object;
        }

        /// <summary>
        /// Acquires single <see cref="SepaBalance"/> out of a <see cref="ISupaRecord"/>-instance. The balance type
        /// is taken from the record.
        /// </summary>
        /// <param name="aSupaRecord">source record to read.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="aSupaRecord"/> is null</exception>
        public static SepaBalance ProduceBalance( ISupaRecord aSupaRecord )
        {
            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }

            return _ProduceBalance( aSupaRecord, SepaBalanceType.Undefined );
        }

        /// <summary>
        /// Acquires single <see cref="SepaBalance"/> out of a <see cref="JsonObject"/>-instance.
        /// </summary>
        /// <param name="jsBal">source object to read from.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="jsBal"/> is null</exception>
        public static SepaBalance ProduceBalance( JsonObject jsBal )
        {
            // The cast to object makes this a plain reference check and bypasses any equality
            // operator the JSON type may define.
            if( (object)jsBal == null )
            {
                throw new ArgumentNullException( "jsBal" );
            }

            return ProduceBalance( new SupaRecordJson( jsBal ) );
        }
        
        #region private overrideable stuff
        
        private static SepaBalance _ProduceBalance( ISupaRecord aSupaRecord, SepaBalanceType nBalTp )
        {
            var lBal = new SepaBalance();

            var lAmt = lBal.Amount;

            // Undefined means "take the type from the record's BalTpCd". Any other value overrides
            // whatever the record holds.
            if( nBalTp == SepaBalanceType.Undefined )
            {
                lBal.TypeCode = aSupaRecord.GetValue( sack.BalTpCd );
            }
            else
            {
                lBal.Type = nBalTp;
            }

            lAmt.Amount                   = aSupaRecord.GetDecimal( sack.BalAmt );
            lAmt.CreditDebitIndicatorCode = aSupaRecord.GetValue ( sack.BalCdtDbtInd );
            lBal.Date                     = aSupaRecord.GetDate  ( sack.BalDt );
            lAmt.Currency                 = aSupaRecord.GetValue ( sack.AcctCcy );

            // A credit line is created only if the record holds one. It always gets the balance
            // currency, because no separate credit-line currency is stored.
            if( aSupaRecord.HasValue( sack.CdtLineAmt ) )
            {
                var lCLA = lBal.CreditLineAmount;

                lCLA.Amount   = aSupaRecord.GetDecimal(sack.CdtLineAmt);
                lCLA.Currency = lAmt.Currency;
            }

            return lBal;
        }


        /// <summary>
        /// Nullreturn if both are empty, a missing line is filled with a placeholder text
        /// </summary>
        private static string[] _CreateAddressLines(string sAdrLine1, string sAdrLine2)
        {
            // Null is returned only when both lines are null or empty. If only one is missing, it
            // is replaced with the placeholder, so the array always has exactly two elements.
            if( string.IsNullOrEmpty(sAdrLine1) && string.IsNullOrEmpty(sAdrLine2) )
                return null;

            // Values are trimmed through NullTrim; any null result takes the placeholder.
            return new string[] { SepaUtil.NullTrim(sAdrLine1) ?? "UNBEKANNT", SepaUtil.NullTrim(sAdrLine2) ?? "UNBEKANNT" };
        }
        #endregion

        #endregion core conversion

        #region Account

        /// <summary>
        /// Converts account data in Sepa-form and related balance data ready for deposit to db. This one is 
        /// for a closing-balance plus additional intermediate balance.
        /// 
        /// </summary>
        /// <param name="aAccount"></param>
        /// <param name="aBookedBalance">closing or inbetween balance - only accepts BOOK balances - not PRCD</param>
        /// <param name="aExpectedBalance">only PRCD or closing balances are accepted</param>
        /// <param name="aSupaRecord">Balance derivative of <see cref="ISupaRecord"/> to be filled by this method</param>
        /// <exception cref="System.ArgumentNullException">if aAccount or aBalance are null</exception>
        /// <exception cref="System.ArgumentException">if aAccount is not valid, or aBalance is not a closing balance</exception>
        public static void ConvertToSupa(SepaAccount aAccount, SepaBalance aBookedBalance, SepaBalance aExpectedBalance, ISupaRecord aSupaRecord)
        {
            if( aAccount == null )
            {
                throw new ArgumentNullException( "aAccount" );
            }

            if( !aAccount.IsValid )
            {
                throw new ArgumentException( "Acct not valid!", "aAccount" );
            }

            if( aBookedBalance == null )
            {
                throw new ArgumentNullException( "aBookedBalance" );
            }

            if( !aBookedBalance.IsValid )
            {
                throw new ArgumentException( "Balance not valid!", "aBookedBalance" );
            }

            if (aExpectedBalance != null && !aExpectedBalance.IsValid)
            {
                throw new ArgumentException("Balance not valid!", "aExpectedBalance");
            }

            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }

            // Undefined is accepted alongside the booked types, so a balance without a type
            // passes. The type itself is never written in this variant; only the amount, sign and
            // date are.
            if ( aBookedBalance.Type != SepaBalanceType.Undefined && 
                 aBookedBalance.Type != SepaBalanceType.ClosingBooked &&
                 aBookedBalance.Type != SepaBalanceType.InterimBooked )
            {
                throw new ArgumentException("aBookedBalance");
            }

            // The expected balance is optional. When given, it must be Undefined, Expected or
            // ClosingAvailable.
            if ( aExpectedBalance != null &&
                 aExpectedBalance.Type != SepaBalanceType.Undefined && 
                 aExpectedBalance.Type != SepaBalanceType.Expected && 
                 aExpectedBalance.Type != SepaBalanceType.ClosingAvailable )
            {
                throw new ArgumentException("aExpectedBalance");
            }

            // Both balances share the single CdtLineAmt field, so differing non-empty credit lines
            // would silently overwrite each other. They are rejected here instead. One empty and
            // one non-empty credit line is allowed.
            if (aExpectedBalance != null && !aBookedBalance.CreditLineAmount.IsEmpty && !aExpectedBalance.CreditLineAmount.IsEmpty && aBookedBalance.CreditLineAmount.Amount != aExpectedBalance.CreditLineAmount.Amount)
            {
                throw new ArgumentException("Conflicting CreditLineAmount in Balances!");
            }


            // ok now the action begins

            ConvertToSupa( aAccount, aSupaRecord );

            SepaAmount lAmt = aBookedBalance.Amount;

            // fill in values pertaining to balance. regular properties will be null or empty
            // if not applicable for a given type of balance

            aSupaRecord.SetDecimal     ( sack.BalAmt , lAmt            .Amount                  );
            aSupaRecord.SetValue       ( sack.BalCdtDbtInd, lAmt       .CreditDebitIndicatorCode);
            aSupaRecord.SetDate        ( sack.BalDt  , aBookedBalance.Date                    );

            SepaAmount lCLA = aBookedBalance.CreditLineAmount;

            if( !lCLA.IsEmpty )
            {
                aSupaRecord.SetDecimal( sack.CdtLineAmt, lCLA.Amount );
            }

            if (aExpectedBalance != null)
            {
                lAmt = aExpectedBalance.Amount;

                aSupaRecord.SetDecimal(sack.CurBalAmt, lAmt.Amount);
                aSupaRecord.SetValue(sack.CurBalCdtDbtInd, lAmt.CreditDebitIndicatorCode);
                aSupaRecord.SetDate(sack.CurBalDt, aExpectedBalance.Date);

                lCLA = aExpectedBalance.CreditLineAmount;

                if (!lCLA.IsEmpty)
                {
                    // This may overwrite the booked balance's credit line. The check above
                    // guarantees both values are equal when both are present.
                    aSupaRecord.SetDecimal(sack.CdtLineAmt, lCLA.Amount);
                }
            }
        }

        /// <summary>
        /// Converts account data in Sepa-form and balance data ready for deposit in <see cref="JsonObject"/>-form.
        /// </summary>
        /// <param name="aAccount"></param>
        /// <param name="aBookedBalance">closing or inbetween balance - only accepts BOOK balances - not PRCD</param>
        /// <param name="aExpectedBalance">only PRCD or closing balances are accepted</param>
        /// <returns>
        /// Json-presentation in SUPA format
        /// </returns>
        public static JsonObject ProduceJson(SepaAccount aAccount, SepaBalance aBookedBalance, SepaBalance aExpectedBalance)
        {
            var lJs = new SupaRecordJson();
            ConvertToSupa( aAccount, aBookedBalance, aExpectedBalance, lJs );
            return lJs.Object;
        }

        /// <summary>
        /// Acquires single <see cref="SepaAccount"/> and two <see cref="SepaBalance"/> out of a SUPA-conform data-record.
        /// </summary>
        /// <param name="aSupaRecord">record with data</param>
        /// <param name="aAccount">account data as derived from record</param>
        /// <param name="aBookedBalance">closing-balance data as derived from record</param>
        /// <param name="aExpectedBalance">inbetween-balance data as derived from record</param>
        /// <exception cref="ArgumentNullException">if <paramref name="aSupaRecord"/> is null</exception>
        /// 
        public static void ProduceAccountBalance( ISupaRecord aSupaRecord, out SepaAccount aAccount, out SepaBalance aBookedBalance, out SepaBalance aExpectedBalance )
        {
            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }
           
            aAccount       = ProduceAccount( aSupaRecord );
            // The booked balance is always typed ClosingBooked on the way back, whatever the
            // record may say about the balance type. This mirrors the writer, which stores no type
            // code in this variant.
            aBookedBalance   = _ProduceBalance( aSupaRecord, SepaBalanceType.ClosingBooked );

            // An expected balance exists only if CurBalAmt was written; otherwise the out value is
            // null.
            if( aSupaRecord.HasValue( sack.CurBalAmt ) )
            {
                aExpectedBalance = new SepaBalance();
 
                aExpectedBalance.Type = SepaBalanceType.Expected;

                SepaAmount lAmt = aExpectedBalance.Amount;

                lAmt.Amount                   = aSupaRecord.GetDecimal( sack.CurBalAmt );
                lAmt.CreditDebitIndicatorCode = aSupaRecord.GetValue( sack.CurBalCdtDbtInd );
                aExpectedBalance.Date         = aSupaRecord.GetDate( sack.CurBalDt );
                // The expected balance has no currency field of its own, so it shares AcctCcy with
                // the account and the booked balance.
                lAmt.Currency                 = aSupaRecord.GetValue( sack.AcctCcy );
            }
            else
            {
                aExpectedBalance = null;
            }
        }

        /// <summary>
        /// Acquires single <see cref="SepaAccount"/> and two <see cref="SepaBalance"/>-instances out of a <see cref="JsonObject"/>.
        /// </summary>
        /// <param name="jsAcctBal">Json-Object filled with record like data</param>
        /// <param name="aAccount">account data as derived from record</param>
        /// <param name="aBookedBalance">closing-balance data as derived from record</param>
        /// <param name="aExpectedBalance">inbetween-balance data as derived from record</param>
        /// <exception cref="ArgumentNullException">if <paramref name="jsAcctBal"/> is null</exception>
        public static void ProduceAccountBalance( JsonObject jsAcctBal, out SepaAccount aAccount, out SepaBalance aBookedBalance, out SepaBalance aExpectedBalance )
        {
            if( jsAcctBal == null )
            {
                throw new ArgumentNullException( "jsAcctBal" );
            }
           
            ProduceAccountBalance( new SupaRecordJson( jsAcctBal ), out aAccount, out aBookedBalance, out aExpectedBalance );
        }


        /// <summary>
        /// Converts <see cref="SepaAccount"/> to the single specified <see cref="ISupaRecord"/>. This is the core method
        /// for all Account-Balance-conversion, there are several additional variants.<br/>
        /// <para>
        /// This method expects the <see cref="SepaAccount"/> instance to contain sufficient own + servicers valid identification
        /// information so that is qualifies as a valid account instance - as checked by <see cref="SepaAccount"/>'s
        /// inherent behaviour.  
        /// </para>
        /// </summary>
        /// <param name="aAccount">account data</param>
        /// <param name="aSupaRecord">target record to fill with account data.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="aAccount"/> or <paramref name="aSupaRecord"/> is null</exception>
        /// <exception cref="ArgumentException">if <paramref name="aAccount"/> is not <see cref="SepaAccount.IsValid">valid</see></exception>
        public static void ConvertToSupa( SepaAccount aAccount, ISupaRecord aSupaRecord )
        {
            // IBAN-country-code has to be derived in case of BBAN-accts or other-id accts.
            if( aAccount == null || aSupaRecord == null )
            {
                // This variant throws without a parameter name, unlike the other converters.
                throw new ArgumentNullException();
            }

            SepaBIC lBIC = aAccount.Servicer.BIC;
            SepaIBAN lIBAN = aAccount.IBAN;

            // this is the method of trying to nail down a country-code for the account and set it - 
            // might not always work. we try to prefer the BIC over the IBAN. last resort is DE

            string sCtry = lBIC.CountryCode ?? lIBAN.CountryCode ?? "DE";

            aSupaRecord.SetValue(sack.AcctCtry, sCtry);
            aSupaRecord.SetValue( sack.AcctIBAN     , lIBAN.IBAN            );
            aSupaRecord.SetValue( sack.AcctBIC      , lBIC.BIC              );
            aSupaRecord.SetValue( sack.AcctCcy      , aAccount.Currency     );
            aSupaRecord.SetValue( sack.AcctNm       , aAccount.Name         );
            aSupaRecord.SetValue( sack.AcctTpCd     , aAccount.TypeCode     );
            aSupaRecord.SetValue( sack.OwnrNm       , aAccount.Owner.Name   );

            // The German account number and bank code take precedence. OtherId and the servicer's
            // clearing member id are used only when the German values are null.
            string sAcctNo   = aAccount.GermanAcctNo ?? aAccount.OtherId;
            string sBankCode = aAccount.GermanBankCode ?? aAccount.Servicer.ClearingSystemMemberIdentification;

            aSupaRecord.SetValue(sack.AcctNo, sAcctNo );
            aSupaRecord.SetValue(sack.AcctBankCode, sBankCode );
        }
        
        /// <summary>
        /// Converts <see cref="SepaAccount"/> to a <see cref="JsonObject"/>. 
        /// 
        /// <para>
        /// We can serve both German account flavours - those without IBAN as well as those with a valid IBAN.
        /// </para>
        /// </summary>
        /// <param name="aAccount">Account instance.</param>
        /// <returns>
        /// Json-Representation of this instance, or null if <paramref name="aAccount"/> is null. An instance of <see cref="SepaAccount"/>
        /// containing at least regular account no or IBAN in the mandatory properties
        /// is required.
        /// </returns>
        public static JsonObject ProduceJson( SepaAccount aAccount )
        {
            if( aAccount == null )
            {
                return null;
            }

            var lJs   = new SupaRecordJson( );

            ConvertToSupa(aAccount, lJs);
            return lJs.Object;
        }

        /// <summary>
        /// Acquires single <see cref="SepaAccount"/> out of a <see cref="ISupaRecord"/>-instance.
        /// </summary>
        /// <param name="aSupaRecord">source record multimedium to read.</param>
        public static SepaAccount ProduceAccount( ISupaRecord aSupaRecord )
        {
            if( aSupaRecord == null )
            {
                return null;
            }

            string    sAcctTpCd = aSupaRecord.GetValue( sack.AcctTpCd );

            string    sCountry = aSupaRecord.GetValue(sack.AcctCtry);
            string    sBankCode = aSupaRecord.GetValue(sack.AcctBankCode);
            string    sAcctNo = aSupaRecord.GetValue(sack.AcctNo);
            string    sIBAN    = aSupaRecord.GetValue( sack.AcctIBAN    );
            string    sBIC     = aSupaRecord.GetValue( sack.AcctBIC     );

            var lAcct = new SepaAccount();

            if( !string.IsNullOrEmpty( sIBAN ) )
            {
                lAcct.IBAN  = new SepaIBAN( sIBAN );
            }
            else if (sCountry == "DE" && !string.IsNullOrEmpty(sBankCode) && sBankCode.Length == 8 && !string.IsNullOrEmpty(sAcctNo) && sAcctNo.Length <= 10)
            {
                // German BBAN: bank code followed by the zero-padded account number
                lAcct.OtherSchemeNameCode = "BBAN";
                // A German BBAN is the 8-digit bank code followed by the account number
                // left-padded to 10 digits. For example, bank code "12345678" and account "4711"
                // give "123456780000004711", which is 18 characters. The length checks above
                // guarantee that form.
                lAcct.OtherId = sBankCode + sAcctNo.PadLeft(10, '0');
            }
            else
            {
                // regular way of doing it

                lAcct.OtherId             = sAcctNo;

                // if there is a LUHN-check-digit and its a CARD then chances are its a c-pan
                // this is of course just conjecture - there should normally be something within an external
                // system providing specific details.

                if (sAcctTpCd == "CRDC" && SwiftUtil.LuhnCheck(sAcctNo))
                {
                    // The CPAN scheme is set only for account type CRDC whose number passes the
                    // Luhn check. Otherwise OtherId stays without a scheme code.
                    lAcct.OtherSchemeNameCode = "CPAN";
                }
            }

            if( !string.IsNullOrEmpty( sBIC ) )
            {
                lAcct.Servicer.BIC        = new SepaBIC(sBIC);
            }
            
            // The clearing-system entry is set whenever the German bank-code condition holds,
            // regardless of which account-id branch was taken above. That includes accounts that
            // also carry an IBAN.
            if (sCountry == "DE" && !string.IsNullOrEmpty(sBankCode) && sBankCode.Length == 8)
            {
                lAcct.Servicer.ClearingSystemCode = "DEBLZ";
                lAcct.Servicer.ClearingSystemMemberIdentification = sBankCode;
            }

            lAcct.Currency      = aSupaRecord.GetValue( sack.AcctCcy );
            lAcct.TypeCode      = sAcctTpCd;
            lAcct.Name          = aSupaRecord.GetValue( sack.AcctNm  );
            lAcct.Owner.Name    = aSupaRecord.GetValue( sack.OwnrNm  );

            return lAcct;
        }

        /// <summary>
        /// Acquires single <see cref="SepaAccount"/> out of a <see cref="JsonObject"/>-instance.
        /// </summary>
        /// <param name="jsAcct">source object to read from.</param>
        public static SepaAccount ProduceAccount(JsonObject jsAcct)
        {
            if( jsAcct == null )
            {
                return null;
            }

            var lRec = new SupaRecordJson( jsAcct );

            return ProduceAccount( lRec );
        }

        #endregion Account

        #region Statement Entries
        /// <summary>
        /// Converts <see cref="SepaStatementEntry"/> (CAMT053 Statement/Entry) to the specified single <see cref="ISupaRecord"/>. This is the core method
        /// for all TransactionHistory-conversion, there are additional variants for simple oversimplified cases.<br/>
        /// <para>
        /// Most properties of the entry instance should be taken over, little is lost in the conversion but there are 
        /// some conditions in the entries worth pointing out:
        /// </para>
        /// <para>
        /// Information like the transaction code as defined in the corresponding CASH-guideline is carried across if present.
        /// This applies to general entry fields like <see cref="SepaStatementEntry.BankTransactionCode"/> or more specific ones
        /// like <see cref="SepaTransactionDetails.PurposeCode"/> and <see cref="SepaPaymentIdentification.TransactionIdentification"/>: Those
        /// are diverted to the target record this is way we can sensibly allow multiple <see cref="SepaTransactionDetails">details</see> to be turned
        /// into at least somewhat representational JSON-Representation
        /// </para>
        /// <para>
        /// Still acknowledging that not all aspects of converting an entry to a target single flat record derivative can be resolved, especially
        /// not with relaxed schemas: There is some information allways lost in conversion
        /// </para>
        /// </summary>
        /// <param name="aEntry">Entry instance.</param>
        /// <param name="aTxn">One transaction detail of entry to serialize</param>
        /// <param name="aSupaRecord">target record to fill with all meaningful data from entry.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="aEntry"/> or <paramref name="aSupaRecord"/> is null</exception>
        public static void ConvertToSupa( SepaStatementEntry aEntry, SepaTransactionDetails aTxn, ISupaRecord aSupaRecord )
        {
            if( aEntry == null )
            {
                throw new ArgumentNullException( "aEntry" );
            }

            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }

            if( aTxn != null )
            {
                // A given detail must be one of the entry's own details. A foreign detail is
                // rejected rather than mixed with this entry's data.
                if( !aEntry.TransactionDetails.Contains( aTxn ) )
                {
                    throw new ArgumentException();
                }
            }

            aSupaRecord.SetDate( sack.BookgDt, aEntry.BookingDate  );
            aSupaRecord.SetDate( sack.ValDt,   aEntry.ValueDate    );

            if( aTxn != null )
                aSupaRecord.SetDate( sack.TxDt, aTxn.TransactionDateTime );

            // The detail's booked amount is preferred. The entry amount is used when there is no
            // detail or the detail amount is empty.
            var lAmt = aTxn?.BookedAmount;

            if( lAmt == null || lAmt.IsEmpty )
                lAmt = aEntry.Amount;

            aSupaRecord.SetDecimal( sack.Amt   , lAmt.Amount    );
            aSupaRecord.SetValue  ( sack.AmtCcy, lAmt.Currency  );

            // note when pushing the creditdebit indicator from Entry (which is correct) you have to bear in
            // mind that the values for credit/debit may have been inverted in case of ReturnInformation and that it
            // was explicitly stated in the entry. Supa expects sign to be inverted or at least the 
            // value for CDIV to be reversed for further inspection

            aSupaRecord.SetValue(sack.CdtDbtInd, aEntry.Amount.CreditDebitIndicatorCode);

            if( aTxn != null )
            {
                // we do want to push instructed amount and ttl charges and tax in the case we have different 
                // currencies in charges / instructions ...

                if (aTxn.InstructedAmount.Amount > 0)
                {
                    aSupaRecord.SetDecimal(sack.InstdAmt, aTxn.InstructedAmount.Amount);
                    aSupaRecord.SetValue(sack.InstdAmtCcy, aTxn.InstructedAmount.Currency);
                }
                if (aTxn.Charges.TotalChargesAndTaxAmount.Amount > 0)
                {
                    aSupaRecord.SetDecimal(sack.TtlChrgsAndTaxAmt, aTxn.Charges.TotalChargesAndTaxAmount.Amount);
                    aSupaRecord.SetValue(sack.TtlChrgsAndTaxAmtCcy, aTxn.Charges.TotalChargesAndTaxAmount.Currency);
                }
            }

            string sPmtInfId = aTxn?.PaymentInformationIdentification; 

            // "NONREF" counts as no reference. The detail id falls back to the batch id of the
            // entry, and a "NONREF" from either source is never written.
            if( string.IsNullOrEmpty( sPmtInfId ) || sPmtInfId == "NONREF" )
                sPmtInfId = aEntry.BatchPaymentInformationIdentification;

            if (!string.IsNullOrEmpty(sPmtInfId) && sPmtInfId != "NONREF")
            { 
                aSupaRecord.SetValue(sack.PmtInfId, sPmtInfId);
            }

            string sEndToEnd = aTxn?.EndToEndId;

            // "NOTPROVIDED" is treated like an absent end-to-end id and is not written.
            if( !string.IsNullOrEmpty( sEndToEnd ) && sEndToEnd != "NOTPROVIDED")
                aSupaRecord.SetValue( sack.EndToEndId, sEndToEnd );

            aSupaRecord.SetValue( sack.MndtId , aTxn?.MandateIdentification );

            // Creditor Scheme identification for ALL-subtypes of debits. Again CAMT only has it per
            // batch, but it does not make sense for credit transfer debits, so its only transmitted
            // for DD and BANKOLO-DBIT (or CASH as its close pendant)

            aSupaRecord.SetValue(sack.CdtrId, aTxn?.Creditor?.CreditorSchemeIdentification);

            string sRmtInf = aTxn?.CreditorReferenceInformation; 
            
            // A structured creditor reference takes precedence over unstructured remittance text.
            // Only one of them lands in RmtInf.
            if( string.IsNullOrEmpty( sRmtInf ) )
                sRmtInf = aTxn?.RemittanceInformation;

            aSupaRecord.SetValue( sack.RmtInf , sRmtInf );

            aSupaRecord.SetValue(sack.PurpCd, aTxn?.PurposeCode);

            // Field used by banks to store original unstructured info that was not in the message it seems 

            aSupaRecord.SetValue(sack.BookgTxt, aEntry.AdditionalEntryInformation);

            if (aTxn != null)
            {
                // test propriety information encoding
                var lTxnCode = aTxn.TransactionCode;

                // Only proprietary codes issued as "DK" are decoded into the German code fields;
                // codes from other issuers are not carried over.
                if( lTxnCode.ProprietaryIssuer == "DK" )
                {
                    var lGbtc = SepaGermanBankTransactionCode.TryParse(lTxnCode.ProprietaryCode);
                    // decode german GVC as delivered by BTC

                    // push
                    aSupaRecord.SetValue( sack.BkTxCd, lGbtc.SwiftTransactionCode );
                    aSupaRecord.SetValue( sack.PrimaNotaNo, lGbtc.PrimaNotaNo );
                    aSupaRecord.SetValue( sack.GVC, lGbtc.GVCode );
                    aSupaRecord.SetValue( sack.GVCExtension, lGbtc.TextKeyExtension );
                }

            }

            // as credinst

            string sBankTxnRef = aTxn?.AccountServicerReference;
            // The bank reference is looked for in order: the detail's servicer reference, the
            // entry's servicer reference, then the transaction id. At each step "NONREF" counts as
            // empty.
            if (string.IsNullOrEmpty(sBankTxnRef) || sBankTxnRef == "NONREF")
                sBankTxnRef = aEntry.AccountServicerReference;

            if (string.IsNullOrEmpty(sBankTxnRef) || sBankTxnRef == "NONREF")
                sBankTxnRef = aTxn?.TransactionIdentification;

            if( !string.IsNullOrEmpty( sBankTxnRef ) && sBankTxnRef != "NONREF")
                aSupaRecord.SetValue(sack.BankRef, sBankTxnRef);

            if( aTxn != null )
            {

                string sNm     = null;
                string sUltmNm = null;

                SepaAccount              lAcct = null;
                SepaFinancialInstitutionIdentification lAgnt = null;

                // test if this is a reversal / chargeback and then its hinging on the reason for this

                bool fDebitCorrection = aEntry.ReversalIndicator || !string.IsNullOrEmpty(aTxn.ReturnInformationReasonCode);

                // negative values mean debitor is counterparty, hence 
                // expected reference will be creditor. if it is a debit-correction the outcome is inverted

                if (aEntry.Amount.IsDebit ^ fDebitCorrection )
                {
                    sNm = aTxn.Creditor.Name;
                    sUltmNm = aTxn.UltimateCreditor.Name;
                    lAcct = aTxn.CreditorAccount;
                    lAgnt = aTxn.CreditorAgent;
                }
                else
                {
                    sNm = aTxn.Debtor.Name;
                    sUltmNm = aTxn.UltimateDebtor.Name;
                    lAcct = aTxn.DebtorAccount;
                    lAgnt = aTxn.DebtorAgent;
                }

                // "NONREF" is kept out of the counterparty name fields as if it were empty.
                if (!string.IsNullOrEmpty(sNm) && sNm != "NONREF")
                    aSupaRecord.SetValue(sack.RmtdNm, sNm);
                if (!string.IsNullOrEmpty(sUltmNm) && sUltmNm != "NONREF")
                    aSupaRecord.SetValue(sack.RmtdUltmtNm, sUltmNm);

                if (!lAcct.IBAN.IsNull)
                    aSupaRecord.SetValue(sack.RmtdAcctIBAN, lAcct.IBAN.IBAN);
                if (!string.IsNullOrEmpty(lAcct.OtherId))
                    aSupaRecord.SetValue(sack.RmtdAcctNo, lAcct.OtherId);

                if (!lAgnt.BIC.IsNull)
                    aSupaRecord.SetValue(sack.RmtdAcctBIC, lAgnt.BIC.BIC);
                // The clearing member id takes precedence over the agent's OtherId for the
                // counterparty bank code.
                if (!string.IsNullOrEmpty(lAgnt.ClearingSystemMemberIdentification))
                    aSupaRecord.SetValue(sack.RmtdAcctBankCode, lAgnt.ClearingSystemMemberIdentification);
                else if (!string.IsNullOrEmpty(lAgnt.OtherId))
                    aSupaRecord.SetValue(sack.RmtdAcctBankCode, lAgnt.OtherId);
            }

            // metadata

            aSupaRecord.SetValue( sack.BookgSts, aEntry.Status          );

            return;
        }

        /// <summary>
        /// Converts <see cref="SepaStatementEntry"/> to a <see cref="JsonObject"/>, using only entry level data - 
        /// no <see cref="SepaTransactionDetails"/> of the entry are taken over.
        /// </summary>
        /// <param name="aEntry">Entry instance.</param>
        /// <returns>
        /// Json-Representation of this instance. 
        /// </returns>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static JsonObject ProduceJson(SepaStatementEntry aEntry)
        {
            return ProduceJson( aEntry, null );
        }

        /// <summary>
        /// Converts <see cref="SepaStatementEntry"/> to a <see cref="JsonObject"/>. This converter 
        /// can only exploit one <see cref="SepaTransactionDetails"/> property of an entry - if none
        /// is specified only entry level data is converted.
        /// 
        /// A specified <paramref name="aTxn">transaction detail instance</paramref> must be contained in the entry's
        /// <see cref="SepaTransactionDetails">details</see>.
        /// </summary>
        /// <param name="aEntry">Entry instance.</param>
        /// <param name="aTxn">One transaction detail of entry to serialize</param>
        /// <returns>
        /// Json-Representation of this instance. 
        /// </returns>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static JsonObject ProduceJson(SepaStatementEntry aEntry, SepaTransactionDetails aTxn)
        {
            if( aEntry == null )
            {
                return null;
            }

            var lJs = new SupaRecordJson( );

            ConvertToSupa( aEntry, aTxn, lJs );

            return lJs.Object;
        }

        #region Produce Entry

        /// <summary>
        /// Acquires single non-batch <see cref="SepaStatementEntry"/> out of a <see cref="ISupaRecord"/>-instance.
        /// You get an entry with a single <see cref="SepaTransactionDetails"/>. Transcation codes might be adjusted
        /// regarding proprietary GVC and SWIFT-codes from the bank. 
        /// </summary>
        /// <param name="aSupaRecord">Source Supa-Record.</param>
        public static SepaStatementEntry ProduceEntry(ISupaRecord aSupaRecord)
        {
            // The same record serves as both the entry record and its only detail record, so the
            // entry gets exactly one detail.
            return ProduceBatchEntry( aSupaRecord, new ISupaRecord[] { aSupaRecord } );
        }

        /// <summary>
        /// Acquires single <see cref="SepaStatementEntry"/>, possible food TransactionDetail-batches, out of a <paramref name="aSupaEntryRecord"/>/<paramref name="vSupaTransactionRecords"/>-instance.
        /// Transcation codes might be adjusted regarding proprietary GVC and SWIFT-codes from the bank.
        /// 
        /// allows for prime and detail data in two different records - or should be the prefered method of doing it as its more in
        /// line with the SEPA way of doing it. 
        /// 
        /// operations entry wise are on aSupaEntryRecord - operations specified for each (of multiple) transactions are on vSupaTransactionRecords.
        /// 
        /// </summary>
        /// <param name="aSupaEntryRecord">Source Supa-Record containing prime entry data.</param>
        /// <param name="vSupaTransactionRecords">Enumeration of one or more supa-record containing transaction details data (prime may be mixed in - if aSupaEntryRecord is also included in enumeration - but then you dont need to use this method at all and it will be cozy (just use ProduceBatchEntry(record)).</param>
        public static SepaStatementEntry ProduceBatchEntry(ISupaRecord aSupaEntryRecord, IList<ISupaRecord> vSupaTransactionRecords )
        {

            var lEntry = new SepaStatementEntry();

            // Entry-level fields come only from the entry record. Detail fields are taken from
            // each record in the list.
            lEntry.BookingDate = aSupaEntryRecord.GetDate( sack.BookgDt );
            lEntry.ValueDate   = aSupaEntryRecord.GetDate( sack.ValDt   );

            lEntry.BatchPaymentInformationIdentification = aSupaEntryRecord.GetValue(sack.PmtInfId);
            lEntry.AdditionalEntryInformation            = aSupaEntryRecord.GetValue(sack.BookgTxt);
            // A missing booking status defaults to "BOOK".
            lEntry.Status                                = aSupaEntryRecord.GetValue(sack.BookgSts) ?? "BOOK";

            SepaAmount lAmt = lEntry.Amount;

            lAmt.Amount                   = aSupaEntryRecord.GetDecimal(sack.Amt);
            lAmt.Currency                 = aSupaEntryRecord.GetValue(sack.AmtCcy);
            lAmt.CreditDebitIndicatorCode = aSupaEntryRecord.GetValue(sack.CdtDbtInd);

            decimal nEntryAmt = 0;

            string sRtrInfRsnCd = aSupaEntryRecord.GetValue(sack.RtrInfRsnCd);

            // A return reason on the entry record marks the whole entry as a reversal. Each detail
            // keeps its own return reason below.
            lEntry.ReversalIndicator = !string.IsNullOrEmpty(sRtrInfRsnCd);

            var fBatchBooking = vSupaTransactionRecords.Count > 1 || aSupaEntryRecord.GetBool(sack.BtchBookg);

            var lBTC = new SepaGermanBankTransactionCode()
            {
                SwiftTransactionCode = aSupaEntryRecord.GetValue(sack.BkTxCd) ?? "NMSC",
                PrimaNotaNo = aSupaEntryRecord.GetValue(sack.PrimaNotaNo),
                GVCode = aSupaEntryRecord.GetValue(sack.GVC),
                TextKeyExtension = aSupaEntryRecord.GetValue(sack.GVCExtension)
            };

            // The entry code is built from the entry's credit/debit indicator without a purpose
            // code. BkTxCd defaults to "NMSC" when absent.
            lBTC.SetupBankTransactionCode( lAmt.CreditDebitIndicator, null, lEntry.TransactionCode );

            // TransactionDetails

            foreach (var lTx in vSupaTransactionRecords)
            {
                var lTxDtls = new SepaTransactionDetails();

                lEntry.TransactionDetails.Add(lTxDtls);

                lTxDtls.TransactionDateTime = lTx.GetDate(sack.TxDt);

                SepaAmount lTxAmt = lTxDtls.Amount;

                lTxAmt.Amount = lTx.GetDecimal(sack.Amt);
                lTxAmt.Currency = lTx.GetValue(sack.AmtCcy);
                lTxAmt.CreditDebitIndicatorCode = lTx.GetValue(sack.CdtDbtInd);

                // The detail amounts are summed as unsigned values; their credit/debit indicators
                // do not affect the total.
                nEntryAmt += lTxAmt.Amount;

                SepaAmount lTxAmt2 = lTxDtls.InstructedAmount;

                lTxAmt2.Amount = lTx.GetDecimal(sack.InstdAmt);
                lTxAmt2.Currency = lTx.GetValue(sack.InstdAmtCcy);

                SepaAmount lTxAmt3 = lTxDtls.Charges.TotalChargesAndTaxAmount;

                lTxAmt3.Amount   = lTx.GetDecimal( sack.TtlChrgsAndTaxAmt );
                lTxAmt3.Currency = lTx.GetValue(sack.TtlChrgsAndTaxAmtCcy);

                lTxDtls.EndToEndId = lTx.GetValue( sack.EndToEndId);

                lTxDtls.MandateIdentification = lTx.GetValue(sack.MndtId);

                lTxDtls.Creditor.CreditorSchemeIdentification = lTx.GetValue(sack.CdtrId);

                lTxDtls.RemittanceInformation = lTx.GetValue(sack.RmtInf);
                lTxDtls.PurposeCode = lTx.GetValue(sack.PurpCd);

                var lLtx = new SepaGermanBankTransactionCode()
                {
                    SwiftTransactionCode = lTx.GetValue(sack.BkTxCd) ?? "NMSC",
                    PrimaNotaNo = lTx.GetValue(sack.PrimaNotaNo),
                    GVCode = lTx.GetValue(sack.GVC),
                    TextKeyExtension = lTx.GetValue(sack.GVCExtension)
                };

                // The detail code uses the entry's credit/debit indicator, not the detail's own
                // one, together with the detail's purpose code.
                lLtx.SetupBankTransactionCode( lAmt.CreditDebitIndicator, lTxDtls.PurposeCode, lTxDtls.TransactionCode );

                lTxDtls.AccountServicerReference = lTx.GetValue(sack.BankRef);

                string sRtrInfRsnCd2 = lTx.GetValue(sack.RtrInfRsnCd);

                bool fReturned = !string.IsNullOrEmpty(sRtrInfRsnCd2);

                lTxDtls.ReturnInformationReasonCode = sRtrInfRsnCd2;

                string sNm = lTx.GetValue(sack.RmtdNm);
                string sUNm = lTx.GetValue(sack.RmtdUltmtNm);

                string sIBAN = lTx.GetValue(sack.RmtdAcctIBAN);
                string sBIC = lTx.GetValue(sack.RmtdAcctBIC);

                // This is the inverse of the writer's rule: a debit that was not returned, or a
                // credit that was, makes the counterparty the creditor.
                if (lTxAmt.IsDebit ^ fReturned)
                {
                    lTxDtls.Creditor.Name = sNm;
                    lTxDtls.UltimateCreditor.Name = sUNm;

                    // The IBAN and BIC objects are created even when the record has no value for
                    // them.
                    lTxDtls.CreditorAccount.IBAN = new SepaIBAN(sIBAN);
                    lTxDtls.CreditorAgent.BIC = new SepaBIC(sBIC);
                }
                else
                {
                    lTxDtls.Debtor.Name = sNm;
                    lTxDtls.UltimateDebtor.Name = sUNm;

                    lTxDtls.DebtorAccount.IBAN = new SepaIBAN(sIBAN);
                    lTxDtls.DebtorAgent.BIC = new SepaBIC(sBIC);
                }
            }

            // The entry amount read above is replaced by the detail sum. For example, details of
            // 10.00 and 15.50 give 25.50. An empty list gives 0. The currency and indicator of the
            // entry are kept.
            lAmt.Amount = nEntryAmt;

            return lEntry;
        }

        #endregion

        #region enumeration of entries

        /// <summary>
        /// Acquires single <see cref="SepaStatementEntry"/> out of a <see cref="JsonObject"/>-instance.
        /// </summary>
        /// <param name="jsEntry">source object to read from.</param>
        public static SepaStatementEntry ProduceEntry(JsonObject jsEntry)
        {
            var lRec = new SupaRecordJson( jsEntry );

            return ProduceEntry( lRec );
        }


        /// <summary>
        /// Converts <see cref="SepaStatementEntry"/> Enumeration (CAMT053 Statement/Entry) to the specified single <see cref="JsonArray"/>. This is the core method
        /// for all TransactionHistory-conversion, it produces a sparse bulk non-batch-compressed history
        ///
        /// <para>
        /// Most properties of the entry instance should be taken over, little is lost in the conversion but there are 
        /// some conditions in the entries worth pointing out:
        /// </para>
        /// <para>
        /// Information like the transaction code as defined in the corresponding CASH-guideline is carried across if present.
        /// This applies to general entry fields like <see cref="SepaStatementEntry.BankTransactionCode"/> or more specific ones
        /// like <see cref="SepaTransactionDetails.PurposeCode"/> and <see cref="SepaPaymentIdentification.TransactionIdentification"/>: Those
        /// are diverted to the target record this is way we can sensibly allow multiple <see cref="SepaTransactionDetails">details</see> to be turned
        /// into at least somewhat representational JSON-Representation
        /// </para>
        /// <para>
        /// Still acknowledging that not all aspects of converting an entry to a target single flat record derivative can be resolved, especially
        /// not with relaxed schemas: There is some information allways lost in conversion
        /// </para>
        /// </summary>
        /// <param name="vEntries">Entries instances.</param>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static JsonArray ProduceJson(IEnumerable<SepaStatementEntry> vEntries)
        {
            if( vEntries == null )
            {
                throw new ArgumentNullException( "vEntries" );
            }

            var lJs = new JsonArray( );

            // non-batch variant - 

            foreach (SepaStatementEntry entry in vEntries)
            {
                SepaTransactionDetailsCollection lDetails = entry.TransactionDetails;

                // Each detail becomes its own JSON record and repeats the entry-level fields. An
                // entry without details still yields one record from entry data alone.
                if( lDetails.Count != 0 )
                {
                    foreach( SepaTransactionDetails detail in lDetails )
                    {
                        // The returned object is never null here, because entry is dereferenced
                        // just above.
                        lJs.Add( (JsonValue)ProduceJson(entry, detail) );
                    }
                }
                else 
                { 
                    lJs.Add( (JsonValue)ProduceJson(entry) );
                }
            }

            return lJs;
        }

        #endregion

        #endregion Statement Entries

        #region SepaStatement

        /// <summary>
        /// Converts <see cref="SepaStatement"/> to <see cref="JsonObject"/>. Strongly relies on <see cref="ISupaRecord"/> as
        /// our underlying core element for all things sepa-ish. 
        /// 
        /// <para>
        /// This one is to be used for a Single SepaStatement instance only ... if you want to ship a balance you well also
        /// be requiring <see cref="SepaBalance"/> data in <see cref="SepaStatement"/>'s <see cref="SepaStatement.Balances"/>.
        /// </para>
        /// <para>
        /// All balances of the statement are serialized as array within the Json-Object, in the order of the statement.
        /// </para>
        /// </summary>
        /// <param name="aStmt"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static JsonObject ProduceJson(SepaStatement aStmt)
        {
            if( aStmt == null )
            {
                throw new ArgumentNullException( "aStmt" );
            }

            SepaAccount lAcct = aStmt.Account;

            // The Account - uses ISupaRecord def for everything - see above method

            var lRoot = new JsonObject();

            // A null statement account yields a null "Acct" value instead of an exception, because
            // the account converter returns null for null.
            lRoot["Acct"] = (JsonValue)ProduceJson(lAcct);

            // "Bals" and "Ntrys" are omitted entirely when empty, not written as empty arrays.
            if( aStmt.Balances.Count > 0 )
            {
                var lBalanceArray = new JsonArray();

                foreach( SepaBalance balance in aStmt.Balances )
                {
                    // Each balance is converted on its own and keeps its type code. An invalid
                    // balance throws and aborts the whole statement.
                    JsonObject lBalanceJson = ProduceJson(balance);

                    lBalanceArray.Add(lBalanceJson);
                }

                lRoot["Bals"] = (JsonValue) lBalanceArray;
            }

            if( aStmt.Entries.Count > 0 )
            {
                var lEntryArray = ProduceJson(aStmt.Entries);

                lRoot["Ntrys"] = (JsonValue)lEntryArray;
            }

            return lRoot;
        }

        #endregion

        #region SEPA Document (File)

        /// <summary>
        /// Converts a <see cref="SepaDocument"/> - which can presently carry files with SepaBankToCustomerMessage only and can only
        /// provide one single Json - multiple statements in one <see cref="SepaDocument"/> must have THE SAME Balance for us to be able to
        /// summarize those. Hence we can still not really serialize multi-statement-files correctly with this. 
        /// </summary>
        /// <param name="aDoc"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static JsonObject ProduceJson( SepaDocument aDoc )
        {
            if( aDoc == null )
            {
                throw new ArgumentNullException( "aDoc" );
            }

            // This handles both a missing message and a message of any other type with the same
            // exception.
            if( !( aDoc.Message is SepaBankToCustomerMessage lMessageContent ) )
            {
                throw new ArgumentException("SepaDocument holds no SepaBankToCustomerMessage-message or no message at all.", "aDoc" );
            }

            SepaStatements lStatements = lMessageContent.Statements;
            int            iStatements = lStatements.Count;

            // A document without statements is rejected rather than producing an empty object.
            if( iStatements == 0 )
            {
                throw new NotSupportedException("not supported to convert SepaDocument without statements");
            }

            // A single statement goes straight to the statement converter. The account-consistency
            // check and the balance merging below apply only to multi-statement documents.
            if( iStatements == 1 )
            {
                return ProduceJson( lMessageContent.Statement );
            }


            // all statements must belong to the same account

            SepaAccount lAccount0 = lStatements[0].Account;

            // Every statement is compared with the first one: by IBAN if the first account has
            // one, otherwise by OtherId. The first statement is also compared with itself, which
            // always passes.
            foreach( SepaStatement statement in lStatements )
            { 
                SepaAccount lAcct2 = statement.Account;

                if( !lAccount0.IBAN.IsNull )
                {
                    if( !lAccount0.IBAN.Equals( lAcct2.IBAN ) )
                    {
                        throw new ArgumentException( "inconsistent accounts in SepaDocument" );
                    }
                }
                else
                {
                    if( lAccount0.OtherId != lAcct2.OtherId )
                    {
                        throw new ArgumentException( "inconsistent accounts in SepaDocument" );
                    }
                }
            }

            JsonObject lAccount = ProduceJson(lAccount0);

            // pick the earliest opening and the latest closing balance over all statements

            SepaBalance lOpeningBalance = null;
            SepaBalance lClosingBalance = null;

            foreach( SepaStatement statement in lStatements )
            {
                foreach( SepaBalance balance in statement.Balances )
                {
                    switch( balance.Type )
                    {
                        case SepaBalanceType.ClosingBooked:
                        {
                            // ">=" means that when closing balances share a date, the one from the
                            // later statement in document order is kept.
                            if( lClosingBalance == null || balance.Date >= lClosingBalance.Date )
                            {
                                lClosingBalance = balance;
                            }

                            break;
                        }

                        case SepaBalanceType.InterimBooked:
                        case SepaBalanceType.OpeningBooked:
                        {
                            // an interim balance is turned into an opening balance of the following day

                            SepaBalance lOpening = balance.Type == SepaBalanceType.OpeningBooked ? balance : new SepaBalance(balance.Amount.Value, balance.Amount.Currency, balance.Date.AddDays(1), SepaBalanceType.OpeningBooked);

                            // The strict "<" keeps the first opening balance found when several
                            // share the earliest date. The closing check above uses ">=", so there
                            // the last one found among equal dates wins.
                            if (lOpeningBalance == null || lOpening.Date < lOpeningBalance.Date )
                            {
                                lOpeningBalance = lOpening;
                            }

                            break;
                        }
                    }
                }
            }

            JsonObject lOpeningBalanceJson = lOpeningBalance != null ? ProduceJson(lOpeningBalance) : null;
            JsonObject lClosingBalanceJson = lClosingBalance != null ? ProduceJson(lClosingBalance) : null;

            // now the entries ... iterate statements grouped by booking date of their first entry

            JsonArray lAllEntriesJson = null;

            // Statements without entries are skipped, so Entries[0] is always present. GroupBy
            // keeps the order in which each booking date first appears, so entries are
            // concatenated by first-entry date group and otherwise in document order. Nothing is
            // sorted.
            foreach( IGrouping< DateTime, SepaStatement> grouping in lStatements.Where( stmt => !stmt.Entries.IsEmpty ).GroupBy( stmt => stmt.Entries[0].BookingDate ) )
            {
                foreach( SepaStatement stmt in grouping )
                {
                    JsonArray lStmtEntries = ProduceJson(stmt.Entries);

                    if( lAllEntriesJson == null )
                    {
                        // The first statement's array becomes the accumulator, and entries from
                        // later statements are appended to it.
                        lAllEntriesJson = lStmtEntries;
                    }
                    else
                    { 
                        foreach( JsonValue value in lStmtEntries )
                        {
                            lAllEntriesJson.Add( value );
                        }
                    }
                }
            }

            var lRoot = new JsonObject {["Acct"] = (JsonValue)lAccount };

            if( lAllEntriesJson != null &&  lAllEntriesJson.Count > 0 )
            {
                lRoot["Ntrys"] = (JsonValue)lAllEntriesJson;
            }

            // Balances are written only when both an opening and a closing balance were found. If
            // either is missing, "Bals" is left out entirely.
            if( lOpeningBalanceJson != null && lClosingBalanceJson != null )
            { 
                lRoot["Bals"] = (JsonValue)new JsonArray(new JsonValue[] { lOpeningBalanceJson, lClosingBalanceJson } );
            }

            return lRoot;
        }
        #endregion


        #region Immediate Payment Initiation

        #region Produce Remittance from Json 

        /// <summary>
        /// Produces a <see cref="SepaPaymentInitiation"/> out of a single <see cref="ISupaRecord">supa record instance</see> holding all
        /// parameters and transaction information neccessary to produce one <see cref="SepaPaymentInitiation"/> with one
        /// <see cref="SepaPaymentInformation"/> and one <see cref="SepaTransactionInformation"/>. 
        /// </summary>
        /// <param name="aSupaRecord">record item with all payment data</param>
        public static SepaPaymentInitiation ProducePaymentInitiation( ISupaRecord aSupaRecord )
        {
            if( aSupaRecord == null )
            {
                throw new ArgumentNullException( "aSupaRecord" );
            }

            SupaPaymentTypeInfo info = SupaPaymentTypeInfo.FromRecord(aSupaRecord);

            // For service levels "AZV" and "NURG", the payment type info is cleared on the payment
            // information and written on the transaction instead, through the flag passed further
            // down. Any other service level is set at payment-information level.
            bool fSEPA = info.SvcLvl == "AZV" || info.SvcLvl == "NURG";

            // The payment method decides which concrete payment information is created. Only one
            // of the two casts below yields a non-null value, matching that method.
            SepaPaymentInitiation lInitn = SepaPaymentInitiation.New( info.PmtMtd );

            SepaPaymentInformation pmtInf = lInitn.NewPaymentInformation();
            
            lInitn.PaymentInformations.Add( pmtInf );

            var pmtInfCT = pmtInf as SepaCreditTransferPaymentInformation;
            var pmtInfDD = pmtInf as SepaDirectDebitPaymentInformation;

            lInitn.InitiatingParty.Name = aSupaRecord.GetValue(sack.OwnrNm);

            if( !fSEPA )
            {
                pmtInf.ServiceLevelCode = info.SvcLvl;
                pmtInf.LocalInstrumentCode = info.LclInstrm;
                pmtInf.SequenceType = info.SeqTp;
                pmtInf.CategoryPurpose = info.CtgyPurpCd;
            }
            else
            {
                pmtInf.ClearPaymentTypeInformation();
            }

            // A record without PmtInfId keeps whatever id the new payment information already
            // carries.
            string sPmtInfId = aSupaRecord.GetValue(sack.PmtInfId);
            if( !string.IsNullOrEmpty( sPmtInfId ) )
            { 
                pmtInf.PaymentInformationIdentification = sPmtInfId;
            }
            pmtInf.OrderingParty.Name              = aSupaRecord.GetValue( sack.OwnrNm );
            pmtInf.OrderingPartyAccount.IBAN       = new SepaIBAN  ( aSupaRecord.GetValue(sack.OwnrAcctIBAN) );
            pmtInf.OrderingPartyAccount.Currency   = aSupaRecord.GetValue(sack.OwnrAcctCcy);
            pmtInf.OrderingPartyAgent.BIC          = new SepaBIC   ( aSupaRecord.GetValue(sack.OwnrAcctBIC ) );

            // Batch booking is set only when the record has the field; otherwise the tri-state
            // keeps its initial value.
            if (aSupaRecord.HasValue(sack.BtchBookg))
            { 
                var fBtchBook = aSupaRecord.GetBool(sack.BtchBookg);

                pmtInf.BatchBooking = fBtchBook ? SepaTriState.True : SepaTriState.False;
            }

            // The execution date is taken from a date-time first, then a plain date, then today.
            // DateTime.MinValue is the "not present" marker for both reads.
            DateTime dReqdExecDT = aSupaRecord.GetDateTime(sack.ReqdExctnDtTm);

            if (dReqdExecDT == DateTime.MinValue )
            {
                dReqdExecDT = aSupaRecord.GetDate(sack.ReqdExctnDt);
            }

            if (dReqdExecDT == DateTime.MinValue)
            {
                dReqdExecDT = DateTime.Today;
            }
           
            // "DD" selects the direct-debit fields. Every other method is handled as a credit
            // transfer.
            if (info.PmtMtd == "DD")
            { 
                pmtInfDD.RequestedCollectionDate    = dReqdExecDT;
                pmtInfDD.CreditorSchemeIdentification = aSupaRecord.GetValue("CdtrId");
            }
            else
            { 
                pmtInfCT.RequestedExecutionDateTime = dReqdExecDT;
            }

            // SEPA-Transactions no charge account data, not in standard ...

            if( info.PmtMtd == "TRF" && info.SvcLvl != "SEPA" )
            {
                string sChargesAcct = aSupaRecord.GetValue(sack.ChrgsAcctIBAN);
                string sChargesAcctCurr = aSupaRecord.GetValue(sack.ChrgsAcctCcy);

                if (!string.IsNullOrEmpty(sChargesAcct))
                {
                    pmtInfCT.ChargesAccount.IBAN     = new SepaIBAN(sChargesAcct);
                    pmtInfCT.ChargesAccount.Currency = sChargesAcctCurr;
                }
            }

            SepaTransactionInformation lTransInf = ProduceTransactionInformation( pmtInf, aSupaRecord, fSEPA );

            pmtInf.TransactionInformations.Add( lTransInf );

            return lInitn;
        }

        /// <summary>
        /// Produces a <see cref="SepaPaymentInitiation"/> out of a single <see cref="JsonObject"/> holding all
        /// parameters and transaction information neccessary to produce one <see cref="SepaPaymentInitiation"/> with one
        /// <see cref="SepaPaymentInformation"/> and one <see cref="SepaTransactionInformation"/>. 
        /// </summary>
        /// <param name="jsRemitt">JsonObject with all payment data</param>
        public static SepaPaymentInitiation ProducePaymentInitiation( JsonObject jsRemitt )
        {
            var lRec = new SupaRecordJson( jsRemitt );

            return ProducePaymentInitiation( lRec );
        }


        public static SepaTransactionInformation ProduceTransactionInformation(SepaPaymentInformation aPmtInf, ISupaRecord aSupaRecord, bool fSetPmtTpInf)
        {
            // note we allow for regular credit transfer and direct debit - depending on pmtmtd

            SepaTransactionInformation lTransInf = aPmtInf.NewTransactionInformation();

            // sometimes handy: cast transactioninformation as either ct or dd and set fields specifict for that variant

            var ctInf = lTransInf as SepaCreditTransferTransactionInformation;
            var ddInf = lTransInf as SepaDirectDebitTransactionInformation;

            // The payment type info is read again from the record, so this method also works when
            // called directly with any payment information.
            SupaPaymentTypeInfo info = SupaPaymentTypeInfo.FromRecord(aSupaRecord);

            if (fSetPmtTpInf)
            { 
                lTransInf.ServiceLevelCode = info.SvcLvl;
                lTransInf.LocalInstrumentCode = info.LclInstrm;
                lTransInf.SequenceType = info.SeqTp;
                lTransInf.CategoryPurpose = info.CtgyPurpCd;
            }
            else
            {
                lTransInf.ClearPaymentTypeInformation();
            }

            if (info.PmtMtd == "TRF" && info.SvcLvl != "SEPA")
            {
                string sRqdXferCostBearer = null;

                // convert OUR/SHA/BEN to DEBT/SHAR/CRED

                switch (aSupaRecord.GetValue(sack.CostBearer))
                {
                    case "OUR":
                        sRqdXferCostBearer = "DEBT";
                        break;
                    case "SHA":
                        sRqdXferCostBearer = "SHAR";
                        break;
                    case "BEN":
                        sRqdXferCostBearer = "CRED";
                        break;
                }
                ctInf.ChargeBearer = sRqdXferCostBearer ?? "SHAR";
            }

            // keep it simple: amount and currency as text - not strict regexp testing

            lTransInf.Amount         = aSupaRecord.GetDecimal(sack.Amt);
            // A missing currency defaults to "EUR".
            lTransInf.AmountCurrency = aSupaRecord.GetValue   (sack.AmtCcy) ?? "EUR"; // even if not present the backend will insist on euro as only currency so we set that ...

            lTransInf.CounterParty.Name = aSupaRecord.GetValue(sack.RmtdNm);

            string sRmtdAcctIBAN = aSupaRecord.GetValue(sack.RmtdAcctIBAN);

            // The IBAN takes precedence, and the plain account number is used only when no IBAN is
            // given.
            if (!string.IsNullOrEmpty(sRmtdAcctIBAN))
            {
                lTransInf.CounterPartyAccount.IBAN = new SepaIBAN(sRmtdAcctIBAN);
            }
            else
            {
                string sOtherId = aSupaRecord.GetValue(sack.RmtdAcctNo);

                if( !string.IsNullOrEmpty( sOtherId ) )
                { 
                    lTransInf.CounterPartyAccount.OtherId = sOtherId;
                }
            }

            // counterparty postaladdress

            lTransInf.CounterParty.PostalAddress.Country    = aSupaRecord.GetValue(sack.RmtdAcctCtry);
            lTransInf.CounterParty.PostalAddress.StreetName = aSupaRecord.GetValue(sack.RmtdAdrLine1);

            string sPostCode = aSupaRecord.GetValue(sack.RmtdPstCd);
            // The town falls back to address line 2 when no explicit town name is present. Address
            // line 1 always goes to the street.
            string sTownName = aSupaRecord.GetValue(sack.RmtdTwnNm) ?? aSupaRecord.GetValue(sack.RmtdAdrLine2);
            
            lTransInf.CounterParty.PostalAddress.PostCode = sPostCode;
            
            lTransInf.CounterParty.PostalAddress.TownName = sTownName;

            // Counterparty agent data

            lTransInf.CounterPartyAgent.FinancialInstitutionIdentification.Name = aSupaRecord.GetValue( sack.RmtdAcctBankName ); 
            string sRmtdAcctBIC = aSupaRecord.GetValue( sack.RmtdAcctBIC );

            // The BIC takes precedence, and the bank code is used only when no BIC is given.
            if (!string.IsNullOrEmpty(sRmtdAcctBIC))
            {
                lTransInf.CounterPartyAgent.BIC = new SepaBIC( sRmtdAcctBIC );
            }
            else
            {
                string sRmtdAcctBankCode = aSupaRecord.GetValue( sack.RmtdAcctBankCode );

                if( !string.IsNullOrEmpty( sRmtdAcctBankCode ) )
                { 
                    lTransInf.CounterPartyAgent.FinancialInstitutionIdentification.ClearingSystemMemberIdentification = sRmtdAcctBankCode;
                }
            }

            // agent postaladdress - only fill in if there are values for at least one line ...

            string sAgentCtry    = aSupaRecord.GetValue(sack.RmtdAcctBankCtry  );
            string sAgentAdrLine1= aSupaRecord.GetValue(sack.RmtdAcctBankAdrLine1);
            string sAgentAdrLine2= aSupaRecord.GetValue(sack.RmtdAcctBankAdrLine2);

            // The agent address is filled only if at least one of its three values is present. The
            // agent country falls back to the BIC country, then to the counterparty country.
            if( !string.IsNullOrEmpty( sAgentCtry ) || !string.IsNullOrEmpty( sAgentAdrLine1 ) ||  !string.IsNullOrEmpty(sAgentAdrLine2 ) ) 
            {
                SepaPostalAddress lPstlAdr = lTransInf.CounterPartyAgent.FinancialInstitutionIdentification.PostalAddress;

                lPstlAdr.Country    = sAgentCtry ?? (lTransInf.CounterPartyAgent.BIC.CountryCode ?? lTransInf.CounterParty.PostalAddress.Country);
                lPstlAdr.StreetName = sAgentAdrLine1;
                lPstlAdr.TownName   = sAgentAdrLine2;
            }

            lTransInf.EndToEndId = aSupaRecord.GetValue(sack.EndToEndId);

            lTransInf.RemittanceInformation = aSupaRecord.GetValue(sack.RmtInf);

            // Mandate fields apply only to "DD"; the purpose code applies to the credit-transfer
            // side.
            if (info.PmtMtd == "DD")
            {
                ddInf.MandateIdentification = aSupaRecord.GetValue("MndtId");
                ddInf.MandateDateOfSignature = aSupaRecord.GetDate("MndtDtOfSgntr");
            }
            else
            {
                ctInf.PurposeCode = aSupaRecord.GetValue("PurpCd");
            }

            // Regulatory reporting code - structured ...

            string sRgltryRptgPurpCd = aSupaRecord.GetValue("RgltryRptgPurpCd");

            // The regulatory reporting is added only when a code is present. It is always typed
            // "PURP" and reported on the creditor side.
            if( !string.IsNullOrEmpty( sRgltryRptgPurpCd ) ) 
            {
                var lRolr = new SepaStructuredRegulatoryReporting();

                lRolr.Type = "PURP";
                lRolr.Code = sRgltryRptgPurpCd;

                var lRegRepInf = new SepaRegulatoryReporting();

                lRegRepInf.DebitCreditReportingIndicator = SepaDebitCreditReportingIndicator.Creditor;
                lRegRepInf.AddDetail( lRolr );

                ctInf.AddRegulatoryReporting( lRegRepInf );
            }

            return lTransInf;
        }

        public static SepaTransactionInformation ProduceTransactionInformation(SepaPaymentInformation aPmtInf, JsonObject jsRemitt, bool fSetPmtTpInf )
        {
            var lRec = new SupaRecordJson( jsRemitt );

            return ProduceTransactionInformation( aPmtInf, lRec, fSetPmtTpInf );
        }

        #endregion

        #endregion

        /// <summary>
        /// These constants are the field names of the flat record and the JSON keys. Renaming one
        /// changes the stored format and breaks reading of existing data. Some readers above use
        /// literal strings like "CdtrId" and "MndtId", which must stay equal to these.
        /// </summary>
        private struct sack
        {
            public const string BalTpCd        = "BalTpCd"         ;
            public const string BalAmt         = "BalAmt"          ;
            public const string BalCdtDbtInd   = "BalCdtDbtInd"    ;
            public const string BalDt          = "BalDt"           ;
            public const string AcctCcy        = "AcctCcy"         ;
            public const string CurBalAmt      = "CurBalAmt"       ;
            public const string CurBalCdtDbtInd= "CurBalCdtDbtInd" ;
            public const string CurBalDt       = "CurBalDt"        ;
            public const string CdtLineAmt     = "CdtLineAmt"      ;
            public const string AcctCtry       = "AcctCtry"        ;
            public const string AcctIBAN       = "AcctIBAN"        ;
            public const string AcctBIC        = "AcctBIC"         ;
            public const string AcctNm         = "AcctNm"          ;
            public const string AcctBankCode   = "AcctBankCode"    ;
            public const string AcctNo         = "AcctNo"          ;
            public const string AcctTpCd       = "AcctTpCd"        ;
            public const string OwnrNm         = "OwnrNm"          ;
            public const string OwnrAcctIBAN   = "OwnrAcctIBAN"    ;
            public const string OwnrAcctCcy    = "OwnrAcctCcy"     ;
            public const string OwnrAcctBIC    = "OwnrAcctBIC"     ;
            public const string BookgDt        = "BookgDt"         ;
            public const string ValDt          = "ValDt"           ;
            public const string TxDt           = "TxDt"            ;
            public const string Amt            = "Amt"             ;
            public const string AmtCcy         = "AmtCcy"          ;
            public const string CdtDbtInd      = "CdtDbtInd"       ;
            public const string InstdAmt       = "InstdAmt"        ;
            public const string InstdAmtCcy    = "InstdAmtCcy"     ;
            public const string TtlChrgsAndTaxAmt      = "TtlChrgsAndTaxAmt"           ;
            public const string TtlChrgsAndTaxAmtCcy   = "TtlChrgsAndTaxAmtCcy"        ;
            public const string PmtInfId       = "PmtInfId"        ;
            public const string MndtId         = "MndtId"          ;
            public const string CdtrId         = "CdtrId"          ;
            public const string RmtInf         = "RmtInf"          ;
            public const string PurpCd         = "PurpCd"          ;
            public const string BookgTxt       = "BookgTxt"        ;
            public const string BkTxCd         = "BkTxCd"          ;
            public const string PrimaNotaNo    = "PrimaNotaNo"     ;
            public const string GVC            = "GVC"             ;
            public const string GVCExtension   = "GVCExtension"    ;
            public const string BankRef        = "BankRef"         ;
            public const string EndToEndId     = "EndToEndId"      ;
            public const string RtrInfRsnCd    = "RtrInfRsnCd"     ;
            public const string RmtdNm         = "RmtdNm"          ;
            public const string RmtdUltmtNm    = "RmtdUltmtNm"     ;
            public const string RmtdAcctIBAN   = "RmtdAcctIBAN"    ;
            public const string RmtdAcctNo     = "RmtdAcctNo"      ;
            public const string RmtdAcctBIC    = "RmtdAcctBIC"     ;
            public const string RmtdAcctBankCode = "RmtdAcctBankCode"   ;
            public const string BookgSts       = "BookgSts"        ;
            public const string ReqdExctnDt    = "ReqdExctnDt"     ;
            public const string ReqdExctnDtTm  = "ReqdExctnDtTm"   ;
            public const string ChrgsAcctIBAN  = "ChrgsAcctIBAN"   ;
            public const string ChrgsAcctCcy   = "ChrgsAcctCcy"    ;
            public const string CostBearer     = "CostBearer"      ;
            public const string RmtdPstCd      = "RmtdPstCd"       ;
            public const string RmtdTwnNm      = "RmtdTwnNm"       ;
            public const string RmtdAdrLine1   = "RmtdAdrLine1"    ;
            public const string RmtdAdrLine2   = "RmtdAdrLine2"    ;
            public const string RmtdAcctCtry   = "RmtdAcctCtry"    ;
            public const string RmtdAcctBankName = "RmtdAcctBankName"  ;
            public const string RmtdAcctBankCtry = "RmtdAcctBankCtry"  ;
            public const string RmtdAcctBankAdrLine1 = "RmtdAcctBankAdrLine1";
            public const string RmtdAcctBankAdrLine2 = "RmtdAcctBankAdrLine2";

            public const string BtchBookg           = "BtchBookg"       ;

        }

    }

}
