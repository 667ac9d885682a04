using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Supa
{
   /// <summary>
   /// The Supa Record class for URI data.
   /// </summary>
   /// 
   public class SupaRecordUri : SupaRecord
   {
      public const string SCHEME = "supa";

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="nAction">The action.</param>
      /// <param name="nRecordType">The type of record.</param>
      /// 
      public SupaRecordUri(SupaRecordUriAction nAction, SupaRecordType nRecordType)
      {
         // Zero is treated as the null action or type, and is rejected here. The Uri constructor
         // does not reject it; it stores Null instead.
         if (nAction == 0) { throw new ArgumentException(); }
         if (nRecordType == 0) { throw new ArgumentException(); }

         m_nAction     = nAction;
         m_nRecordType = nRecordType;
         m_aQuery      = new Dictionary<string,string>();
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="aUri">The supa URI.</param>
      /// 
      public SupaRecordUri(Uri aUri)
      {
         if (aUri == null) { throw new ArgumentNullException(); }

         // System.Uri lower-cases the scheme, so a "SUPA:" URI is also accepted.
         if (aUri.Scheme != SCHEME) {
            throw new ArgumentException("Wrong URI scheme!");
         }

         // The host holds the action and the path holds the record type. Unknown values become the
         // Null members rather than throwing.
         m_nAction     = SupaRecordUriActionConverter.FromString(aUri.Host);
         m_nRecordType = SupaRecordTypeConverter.FromString(aUri.AbsolutePath.TrimStart('/'));
         m_aQuery      = new Dictionary<string,string>();

         string sQuery = aUri.Query;
         if (!string.IsNullOrEmpty(sQuery)) {
            if (sQuery.StartsWith("?")) {
               sQuery = sQuery.Substring(1);
            }

            string[] pairs = sQuery.Split('&');
            foreach (string p in pairs) {
               // Empty pairs, as in "a=1&&b=2", are skipped.
               if (!string.IsNullOrEmpty(p)) {
                  int nEq = p.IndexOf('=');
                  string sKey;
                  string sVal;
                  // A key with no '=' is kept, with an empty value.
                  if (nEq < 0) {
                     sKey = p;
                     sVal = string.Empty;
                  }
                  else {
                     sKey = p.Substring(0, nEq);
                     sVal = p.Substring(nEq+1);
                     // The '+' characters are replaced before unescaping, so a literal plus
                     // encoded as %2B survives as '+'. Keys do not get this replacement.
                     sVal = sVal.Replace("+", " ");   // Replace '+' with white space before decoding percent encoding
                  }

                  // Dictionary.Add throws ArgumentException on a repeated key, so a query such as
                  // "a=1&a=2" fails the whole constructor.
                  m_aQuery.Add(Uri.UnescapeDataString(sKey), Uri.UnescapeDataString(sVal));
               }
            }
         }
      }


      private SupaRecordUriAction      m_nAction;
      private SupaRecordType           m_nRecordType;
      private Dictionary<string,string>m_aQuery;

      /// <summary>
      /// The action part of an Supa URI.
      /// </summary>
      public SupaRecordUriAction Action
      {
         get { return m_nAction; }
         set { m_nAction = value; }
      }

      /// <summary>
      /// The record type part of an Supa URI.
      /// </summary>
      public SupaRecordType RecordType
      {
         get { return m_nRecordType; }
         set { m_nRecordType = value; }
      }


      /// <summary>
      /// Build the URI based from the available parts.
      /// </summary>
      /// <returns>A Supa URI.</returns>
      ///
      public Uri BuildUri()
      {
         // An action with no string form gives a null host. Enumeration order of the dictionary
         // decides the parameter order.
         UriBuilder aUri = new UriBuilder(SCHEME, SupaRecordUriActionConverter.ToString(m_nAction));
         aUri.Path  = "/" + SupaRecordTypeConverter.ToString(m_nRecordType);
         aUri.Query = _BuildQueryString();

         return aUri.Uri;
      }

      /// <summary>
      /// Does the specified URI parameter exist?
      /// </summary>
      /// <param name="sName">The name of the parameter.</param>
      /// <returns>true if it exists, false otherwise.</returns>
      ///
      public override bool HasValue(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }
         if (sName.Length == 0) { throw new ArgumentException(); }

         return m_aQuery.ContainsKey(sName);
      }

      /// <summary>
      /// Get a value from a Supa URI.
      /// </summary>
      /// <param name="sName">The name of the value (the URI parameter name).</param>
      /// <returns>The value of the parameter; if the parameter does not exist, returns null (or zero if numeric, or DateTime.MinValue if date).</returns>
      ///
      public override string GetValue(string sName)
      {
         if (sName == null) { throw new ArgumentNullException(); }
         if (sName.Length == 0) { throw new ArgumentException(); }

         string sValue = null;
         m_aQuery.TryGetValue(sName, out sValue);
         return sValue;
      }

      /// <summary>
      /// Set a value in a Supa URI.
      /// </summary>
      /// <param name="sName">The name of the value (the URI parameter name).</param>
      /// <param name="sValue">The replacement value.</param>
      ///
      public override void SetValue(string sName, string sValue)
      {
         if (sName == null) { throw new ArgumentNullException(); }
         if (sName.Length == 0) { throw new ArgumentException(); }

         if (!sName.StartsWith("_")) {
            // Assigning by index replaces an existing parameter instead of adding a duplicate.
            m_aQuery[sName] = sValue;
         }
      }


      private string _BuildQueryString()
      {
         string __PercentEncode(string t)
         {
            // A null value is written as an empty value, for example "k=". After parsing it comes
            // back as an empty string, not null.
            if (t == null)
               return string.Empty;

            // Spaces are escaped as %20, not '+'. The constructor decodes both forms, so the URI
            // round-trips.
            return Uri.EscapeDataString(t);
         }

         StringBuilder aBuilder = new StringBuilder();

         foreach (var aPair in m_aQuery)
         {
            // The string starts with "?" only when there is at least one parameter. With no
            // parameters it stays empty.
            if (aBuilder.Length == 0)
               aBuilder.Append( "?" );
            else
               aBuilder.Append( "&" );

            string sKey = __PercentEncode(aPair.Key);
            string sVal = __PercentEncode(aPair.Value);

            aBuilder.Append( sKey + "=" + sVal );
         }

         return aBuilder.ToString();
      }
   }
}
