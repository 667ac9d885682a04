using System;
using System.Text;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace Galvira
{ 
	/// <summary>
	/// Utility class for dealing with text resources.
	/// 
	/// It is assumed that your assemblies contain these embedded resources:
	///   *.Text.resources = Most common shared strings, such as "Cancel" or "Save".
	///   *.AppText.resources = Application specific text, in the entry assembly.
	/// 
	/// A resource item is looked up in "AppText" first, then in the platform text, and then in "Text".
	/// 
	/// There are some convenience methods related to working with strings.
	/// 
	/// In case a translation is not found, Get() returns the resource item name.<br></br>
	/// 
	/// </summary> 
	internal static class Txt
	{
		
		// *************************************************************************
		
		static ResourceManager g_aSharedTextResource;		// e.g. "Text"
		static ResourceManager g_aAppTextResource;   		// The application's "AppText" resourcen manager.
		static ResourceManager g_aPlatformTextResource;		// The current platform's resource manager.

		const string APPRESOURCENAME = "AppText";			// Resource item name.
		const string RESOURCENAME = "Text";					// Resource item name.
		const string RESOURCEEXTENSION = ".resources";		// Resource item name extension.
		const string PLATFORM = null;						// Name of current application's platform (Windows, iOS, Android)

			
		// *************************************** Methods ****************************
			
		static Txt()
		{
				// We have to find the entry assembly that reference the root resources.
			Assembly aEntryAssembly = Assembly.GetEntryAssembly();
			// Assume only informs static checkers; the null check below still runs because a host
			// without a managed entry point has no entry assembly.
			Contract.Assume( aEntryAssembly != null );

			if (aEntryAssembly != null)
			{
				string[] vNames = aEntryAssembly.GetManifestResourceNames();
				foreach (string sName in vNames)
				{
					// Only the first manifest name ending in ".AppText.resources" is used; later
					// matches are ignored because of the break.
					if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION ) )
					{
							// Remove manifest semantics
						g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aEntryAssembly);
						// A ResourceManager takes the base name without ".resources", so the
						// manifest suffix is stripped first.
						break;
					}
				}
			}


				// Now it gets compicated... :-(
				// Portable but uses Reflection core is different.
			TypeInfo ti = IntrospectionExtensions.GetTypeInfo(typeof(Txt));
			Assembly aAssembly = ti.Assembly;

			// Helps: http://stackoverflow.com/questions/9628166
			string[] vNames2 = aAssembly.GetManifestResourceNames();
			// There is no break here, so when several names end in ".Text.resources" the last one
			// listed wins.
			foreach (string sName in vNames2)
			{
				if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION ) )
				{
						// Remove manifest semantics
					g_aSharedTextResource = new ResourceManager( RemoveExtension(sName, RESOURCEEXTENSION), aAssembly);
				}
			}
		} // ()
		
		// ----------------------------------------
			
		public static string Get( string sResName )
		{
			return Get( sResName, null);
		} // Get()
		
		
		/// <summary>
		/// Unlike TryGet, a missing item returns the item name itself, so callers always get
		/// displayable text for a non-empty name.
		/// </summary>
		public static string Get(string sResName, CultureInfo aLanguageInfo )
		{
			if (string.IsNullOrEmpty(sResName))
			{
				return null;
			}
			
			string sText = TryGet( sResName, aLanguageInfo );
			
			if (sText == null)
			{
				return sResName;
			}
			
			return sText;
			
		} // Get()
		
		// ----------------------------------------
			
		public static string TryGet( string sResName )
		{
			return TryGet( sResName, null);
		} // TryGet()
		
		
        /// <summary>
        /// Returns the best match for the applications's "App text" and then for the "Shared text" resource
        /// </summary>
		public static string TryGet( string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
			{
				return null;
			}
			
			string sText = null;  // Null text, if resource wasn't found.
			
			// Lookup order is AppText, then platform text, then shared Text; the first non-null
			// result stops the search.
			if( g_aAppTextResource != null ) 
			{					
				sText = g_aAppTextResource.GetString(sResName, aLanguageInfo);
			}
			
            if (sText == null && g_aPlatformTextResource != null )
            {
                sText = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
            }


            if (sText == null)
			{
					// Can't be null since it is set within the contructor.
				sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
			}
			
				
				// German: Swiss language does not use 'ß', allways 'ss".
			if (sText != null)
			{
				// A null culture means the current UI culture, both for the lookup and for the
				// de-CH check below.
				if( aLanguageInfo == null )
				{
					aLanguageInfo = System.Globalization.CultureInfo.CurrentUICulture;
				}
				
				// Only the exact name "de-CH" is converted; a neutral "de" or another Swiss
				// culture keeps 'ß'.
				if (aLanguageInfo.Name == "de-CH")
				{
					sText = sText.Replace("ß", "ss");
				}
			}

			return sText;
			
		} // TryGet()
		
		// ----------------------------------------
			
		public static string Format( string sResName, params object[] vaParams )
		{
			string sFormat = Get( sResName ); 
			// A missing item makes the item name the format string, so braces in that name can
			// make String.Format throw.
			return String.Format(sFormat, vaParams);	
		} // Format()
		
		// ----------------------------------------
			
		public static string Trim( string s )
		{
			if (s != null)
			{
				s = s.Trim();
			}
			
			return s;
		} // Trim()
		
		// ----------------------------------------
		
		public static string Trim( string s, int nMaxLen )
		{
			if (s != null)
			{
				s = s.Trim();
				if (nMaxLen < s.Length )
				{
					// Trims again after cutting, so the result can be shorter than nMaxLen, e.g.
					// "ab  cd" with 4 gives "ab".
					s = s.Substring( 0, nMaxLen).Trim();
				}
			}
			
			return s;
		} // Trim()
		
		// ----------------------------------------
		
		public static string NullTrim( string s )
		{
			if (s != null)
			{
				s = s.Trim();
				if( s.Length == 0 )
				{
					s = null;
				}
			}
			
			return s;
		} // NullTrim()
		
		// ----------------------------------------
		
		public static string NullTrim( string s, int nMaxLen )
		{
			if (s != null)
			{
				s = s.Trim();
				// Cuts before the empty check, so text that is only blank within nMaxLen also
				// becomes null.
				if( nMaxLen < s.Length )
				{
					s = s.Substring( 0, nMaxLen).Trim();
				}
				if( s.Length == 0 )
				{
					s = null;
				}
			}
			
			return s;
		} // NullTrim()
	
		// ----------------------------------------
		
		public static string Squeeze( string s )
		{
			if (s == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder( s.Length );
			for ( int i = 0; i < s.Length; i++)
			{
				char c = s[i] ;
				// Removes every whitespace character, not only the ends, e.g. "DE12 3456" becomes
				// "DE123456".
				if (!Char.IsWhiteSpace(c))
				{
					sb.Append(c);
				}
			}
			
			return sb.ToString();
		} // Squeeze()
		
		// ----------------------------------------
		
		public static string RemoveExtension( string s, string sExtension )
		{
			if (s != null)
			{
				if( s.EndsWith(sExtension))
				{
					s = s.Substring( 0, s.Length - sExtension.Length);
				}
			}
			
			return s;
		} // RemoveExtension()
		
		// ----------------------------------------
		
		public static string GetExceptionText( Exception x, string sSeparator = null)
		{
			string sDisplayText = null;
			
			if( x != null )
			{
				// Returns null for a null exception or when nothing was collected.
				_ProcessException( x );
			}
			
			return sDisplayText;

			// ===

			void _ProcessException( Exception xx)
			{
				AggregateException ax = xx as AggregateException;
				if (ax != null) 
				{
					   // Work recursiv to get all the nested aggregate exception messages
					foreach (Exception e in ax.Flatten().InnerExceptions)
					{
						_ProcessException( e );
					}
				}
				else
				{
					_AddText( xx.Message );
					if (xx.InnerException != null)
					{
						_ProcessException( xx.InnerException );
					}
				}
			} // _ProcessException()
			
			// ---
			
			void _AddText( string s)
			{
				if( !string.IsNullOrEmpty(sDisplayText ) )
				{
					// The separator goes only between messages, never before the first; null means
					// Environment.NewLine.
					sDisplayText += sSeparator ?? Environment.NewLine;
				}
				
				sDisplayText += s;
			} // _AddText()
			
		} // GetExceptionText()
		
	} // class
	
} // ns
