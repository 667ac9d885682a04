/*
 * Holds one account link read from JSON: a client-side numeric account id, a server-side account
 * id string and a start date. ParseJson fills these fields in place on an existing instance, and
 * the properties read or overwrite them afterwards.
 */
using System;
using System.Security.Cryptography;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Swift;

namespace Galvira.FinModelClient
{
    public class FimAcctNexus
    {
        private    int            m_nAcctOID ;
        private    string         m_sServerAcctId ;
        private    DateTime       m_tDateFrom ;

        public  int  AcctOID
        {
            get { return m_nAcctOID ; }
            set { m_nAcctOID = value ; }
        }

        public  string  ServerAcctId
        {
            get { return m_sServerAcctId ; }
            set { m_sServerAcctId = value ; }
        }

        public  DateTime  DateFrom
        {
            get { return m_tDateFrom ; }
            set { m_tDateFrom = value ; }
        }

        public  bool  ParseJson( JsonObject  jsAcctNexus )
        {
            // Only null input gives false, and the fields then keep their previous values; any
            // non-null object returns true, whatever keys it has.
            if  ( jsAcctNexus == null )  return false ;

            m_nAcctOID      = jsAcctNexus.GetIfNotNaN( "clientAcctId", 0 ) ;
            m_sServerAcctId = jsAcctNexus.GetIfNotEmpty( "serverAcctId" ) ;
            m_tDateFrom     = JsonDate.Parse( jsAcctNexus.GetIfNotEmpty( "dateFrom" ) ) ;

            return true ;
        }
    }
}
