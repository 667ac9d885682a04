using System;


using System.Resources;

using System.Reflection;


namespace Galvira.Util
{
	/// <summary>
	/// This class contains helper methods for loading text and messages from a resource
	/// or displaying messages using message boxes.
	/// </summary>
	internal sealed class Txt
	{
		#region Fields

		/// <summary>
		/// Shared by every lookup; it is created once in the static constructor, before any member
		/// is used.
		/// </summary>
		private static ResourceManager g_aTextResource;
		private static string g_sCaption;

		#endregion


		#region Static Constructor

		/// <summary>
		/// The static constructor runs before the first access to any Txt member, so Caption and
		/// lookups are always initialised.
		/// </summary>
		static Txt()
		{
			Assembly aAssembly = Assembly.GetExecutingAssembly();
			// The base name has to match the embedded resource named "Galvira.Text", or every
			// lookup misses.
			g_aTextResource = new ResourceManager("Galvira.Text", aAssembly);
			// The default caption is the assembly's simple name; setting Caption overrides it for
			// every later message box.
			g_sCaption = aAssembly.GetName().Name;
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets or sets a value containing the current message dialog box caption.
		/// The default is the simple name of the executing assembly.
		/// </summary>
		public static string Caption
		{
			get { return g_sCaption; }
			set { g_sCaption = value; }
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Removes all leading and trailing white-space characters from the current string object.
		/// Returns a null reference if the result is an empty string.
		/// </summary>
		/// <param name="s">The string to trim.</param>
		/// <returns>The string that remains after all white-space characters are removed from the start 
		/// and end of the current string.</returns>
		public static string Trim(string s)
		{
			if (s != null)
			{
				// Only whitespace is trimmed, so "  " becomes null rather than an empty string.
				s = s.Trim();
				if (s.Length == 0)
				{
					s = null;
				}
			}
			return s;
		}

		/// <summary>
		/// Converts the string representation of a number to its 32-bit signed integer equivalent.
		/// Returns the default value if the conversion fails.
		/// </summary>
		/// <param name="s">The string to convert.</param>
		/// <param name="nDefault">The default value of the integer.</param>
		public static int TryParseInt32(string s, int nDefault)
		{
			// Both null and empty text skip parsing and return the default value.
			if (s != null && s != "")
			{
				try
				{
					// Overflowing input, such as "3000000000", and non-numeric text both throw
					// here and fall back to the default.
					nDefault = Int32.Parse(s);
				}
				catch
				{
					// Default value will be used.
				}
			}
			return nDefault;
		}

		/// <summary>
		/// Gets the specified string from the specified resource.
		/// </summary>
		/// <param name="sResName">The text resource name.</param>
		/// <returns>If the resource is found, the specified string; otherwise, the name of the resource.</returns>
		public static string Get(string sResName)
		{
			// Don't call the exception handler, since resources are sometimes not available
			// during startup.
			if (sResName == null || sResName == string.Empty)
			{
				return null;
			}

			// A resource that isn't a string would throw InvalidCastException from this cast.
			string sText = (string)g_aTextResource.GetObject(sResName);
			if (sText == null) {
				// When a name is missing, the name itself is returned so the text on screen shows
				// which key is absent.
				return sResName;
			}
			return sText;
		}

		/// <summary>
		/// Gets the specified string from the specified resource, returning null
		/// if the string could not be found.
		/// </summary>
		/// <param name="sResName">The resource name.</param>
		/// <returns>If the specified resource is found, the specified string; otherwise, null.</returns>
		public static string TryGet(string sResName)
		{
			// Don't call the exception handler, since resources are sometimes not available
			// during startup.
			if (sResName == null || sResName == string.Empty)
			{
				return null;
			}

			// The "as" cast yields null both for a missing key and for a resource that isn't a
			// string.
			return g_aTextResource.GetObject(sResName) as string;
		}

		/// <summary>
		/// Replaces the format items within the specified string with the text equivalent
		/// of a list of objects.
		/// </summary>
		/// <param name="sResName">A string containing the resource name.</param>
		/// <param name="vaParams">An array of objects to format.</param>
		/// <returns>
		/// A copy of format with the format items in the resource replaced 
		/// by the string representation of the objects specified in vaParams.
		/// </returns>
		public static string Format(string sResName, params object[] vaParams)
		{
			string s = Get(sResName);

			// Get never returns null here unless sResName is null or empty, in which case
			// string.Format throws ArgumentNullException.
			return string.Format(s, vaParams);
		}

		/// <summary>
		/// Shows an error message box using the specified string resource as the message.
		/// </summary>
		/// <param name="sResName">The text resource name.</param>
		/// <param name="vaParams">An array of objects to format.</param>
		public static void ShowError(string sResName, params object[] vaParams)
		{
			// Without parameters the text is used as it is, so literal braces in the resource
			// don't trigger format errors.
			string sMessage = (vaParams.Length > 0) ? Format(sResName, vaParams) : Get(sResName);

			MsgBox.ShowError(sMessage);
		}

		/// <summary>
		/// Shows an information message box using the specified string resource as the message.
		/// </summary>
		/// <param name="sResName">The text resource name.</param>
		/// <param name="vaParams">An array of objects to format.</param>
		public static void ShowInfo(string sResName, params object[] vaParams)
		{
			string sMessage = (vaParams.Length > 0) ? Format(sResName, vaParams) : Get(sResName);

			MsgBox.ShowInfo(sMessage);
		}

		/// <summary>
		/// Shows a warning message box using the specified string resource as the message.
		/// </summary>
		/// <param name="sResName">The text resource name.</param>
		/// <param name="vaParams">An array of objects to format.</param>
		/// <returns>True if OK is clicked, false otherwise.</returns>
		public static bool ShowWarning(string sResName, params object[] vaParams)
		{
			string sMessage = (vaParams.Length > 0) ? Format(sResName, vaParams) : Get(sResName);

			return MsgBox.ShowWarning(sMessage);
		}

		#endregion
	}
}
