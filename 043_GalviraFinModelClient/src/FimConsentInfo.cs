/*
 * Carries consent details between JSON and properties: owner name and IBAN, assignee id and name,
 * and a push notification token. ParseJson and BuildJson use the same five keys, so the output of
 * BuildJson can be read back by ParseJson. The token uses the plain key "token". This ParseJson
 * has no try/catch, so any exception from reading the JSON reaches the caller.
 */
using Galvira.AppBase;
using Galvira.Json;

namespace Galvira.FinModelClient
{
    public class FimConsentInfo
    {
        private    string         m_sOwnerName ;
        private    string         m_sOwnerAcctIban ;
        private    string         m_sAssigneeId ;
        private    string         m_sAssigneeName ;
        private    string         m_sPushNotificationToken ;

        public static  FimConsentInfo  ParseJson( JsonObject  jsConsentInfo )
        {
            // Null input gives null rather than an empty object.
            if  ( jsConsentInfo == null )  return null ;
        
            // The object initializer can set private fields directly because the code runs inside
            // the class itself.
            return  new FimConsentInfo()
                    {
                       m_sOwnerName     = jsConsentInfo.GetIfNotEmpty( "ownerName" ),
                       m_sOwnerAcctIban = jsConsentInfo.GetIfNotEmpty( "ownerAcctIban" ),
                       m_sAssigneeId    = jsConsentInfo.GetIfNotEmpty( "consentAssigneeId" ),
                       m_sAssigneeName  = jsConsentInfo.GetIfNotEmpty( "consentAssigneeName" ),

                       m_sPushNotificationToken = jsConsentInfo.GetIfNotEmpty( "token" ),
                    } ;
        }

        /// <summary>
        /// Each call builds a new JsonObject, so earlier results are not changed by later edits to
        /// this instance. The keys match those read in ParseJson.
        /// </summary>
        public  JsonObject  BuildJson()
        {
            JsonObject  jsConsentInfo = new JsonObject() ;

            jsConsentInfo.SetIfNotEmpty( "ownerName",          m_sOwnerName ) ;
            jsConsentInfo.SetIfNotEmpty( "ownerAcctIban",      m_sOwnerAcctIban ) ;
            jsConsentInfo.SetIfNotEmpty( "consentAssigneeId",  m_sAssigneeId ) ;
            jsConsentInfo.SetIfNotEmpty( "consentAssigneeName",m_sAssigneeName ) ;

            jsConsentInfo.SetIfNotEmpty( "token",              m_sPushNotificationToken ) ;

            return  jsConsentInfo ;
        }

        public  string  OwnerName
        {
            get { return m_sOwnerName ; }
            set { m_sOwnerName = value; }
        }

        public  string  OwnerAcctIban
        {
            get { return m_sOwnerAcctIban ; }
            set { m_sOwnerAcctIban = value ; }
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

        public  string  PushNotificationToken
        {
            get { return m_sPushNotificationToken ; }
            set { m_sPushNotificationToken = value ; }
        }
    }
}
