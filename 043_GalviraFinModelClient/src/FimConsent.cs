/*
 * Models a consent record and its lifecycle state, and maps that state to and from uppercase wire
 * names. FimConsent.ParseJson reads the "state" text through FimConsentStateName.GetValue and then
 * reads the date and id strings. If any of these reads throws, the error is logged and the caller
 * gets null instead of a partly filled consent. Only four states have wire names, so Unknown and
 * NoConsent cannot be written out by GetName.
 */
using System;
using Galvira.AppBase;
using Galvira.Json;

namespace Galvira.FinModelClient
{
    public enum  FimConsentState
    {
        /// <summary>
        /// Unknown is what GetValue returns for any text it does not recognise, including null.
        /// </summary>
        Unknown,
        NoConsent,
        Initiated,
        Confirmed,
        Revoked,
        Deleted
    } ;
        
    public static class FimConsentStateName
    {
        public  const string  INITIATED = "INITIATED" ;
        public  const string  CONFIRMED = "CONFIRMED" ;
        public  const string  REVOKED   = "REVOKED" ;
        public  const string  DELETED   = "DELETED" ;

        public static  string  GetName( FimConsentState  nState )
        {
            switch ( nState )
            {
                case FimConsentState.Initiated:  return INITIATED ;
                case FimConsentState.Confirmed:  return CONFIRMED ;
                case FimConsentState.Revoked:    return REVOKED ;
                case FimConsentState.Deleted:    return DELETED ;
                // Unknown and NoConsent both land here. GetName(NoConsent) gives null, and
                // GetValue(null) then gives Unknown, so NoConsent does not survive a round trip
                // through its name.
                default:
                    return null ;
            }
        }
        
        public static  FimConsentState  GetValue( string  sConsentStateName )
        {
            // A C# string switch matches exactly and is case-sensitive, so "confirmed" or a null
            // string falls to the default case and yields Unknown.
            switch ( sConsentStateName )
            {
                case INITIATED:  return FimConsentState.Initiated ;
                case CONFIRMED:  return FimConsentState.Confirmed ;
                case REVOKED:    return FimConsentState.Revoked ;
                case DELETED:    return FimConsentState.Deleted ;
                default:
                    return FimConsentState.Unknown ;
            }
        }
    }

    public class FimConsent
    {
        private    FimConsentState  m_nState ;
        private    DateTime         m_tLastModificationDate ;
        private    string           m_sOwnerId ;
        private    string           m_sAssigneeId ;
        private    string           m_sAssigneeName ;
        private    string           m_sConsentId ;

        /// <summary>
        /// Returns null in two cases, null input and a failed read, so callers must check for null
        /// before using the result.
        /// </summary>
        public static  FimConsent  ParseJson( JsonObject  jsConsent )
        {
            if  ( jsConsent == null )  return null ;

            FimConsent  fimConsent = new FimConsent() ;
            try
            {
                // Unrecognised state text does not throw here; it is stored as Unknown.
                fimConsent.m_nState    = FimConsentStateName.GetValue( jsConsent.GetIfNotEmpty( "state" ) ) ;
                // If this read or any later one throws, the catch below discards the whole object,
                // including fields that were already set.
                fimConsent.m_tLastModificationDate = JsonDate.Parse( jsConsent.GetIfNotEmpty( "lastModificationDate" ) ) ;
                fimConsent.m_sOwnerId  = jsConsent.GetIfNotEmpty( "ownerId" ) ;
                fimConsent.m_sAssigneeId = jsConsent.GetIfNotEmpty( "consentAssigneeId" ) ;
                fimConsent.m_sAssigneeName = jsConsent.GetIfNotEmpty( "consentAssigneeName" ) ;
                fimConsent.m_sConsentId = jsConsent.GetIfNotEmpty( "consentId" ) ;
            }
            catch  ( Exception  e )
            {
                // The exception is logged through the application singleton and not rethrown, so
                // the only sign of failure the caller sees is a null return.
                App.Singleton.Logging.Exception( e, "FimConsent.ParseJson" ) ;
                return null ;
            }

            return  fimConsent ;
        }

        public  FimConsentState  State
        {
            get { return m_nState ; }
            set { m_nState = value ; }
        }

        public  DateTime  LastModificationDate
        {
            get { return m_tLastModificationDate ; }
            set { m_tLastModificationDate = value; }
        }

        public  string  OwnerId
        {
            get { return m_sOwnerId ; }
            set { m_sOwnerId = value ; }
        }

        public  string  AssigneeId
        {
            get { return m_sAssigneeId ; }
            set { m_sAssigneeId = value ; }
        }

        public  string  AssigneeName
        {
            get { return m_sAssigneeName ; }
            set { m_sAssigneeName = value ; }
        }

        public  string  ConsentId
        {
            get { return m_sConsentId ; }
            set { m_sConsentId = value ; }
        }
    }
}
