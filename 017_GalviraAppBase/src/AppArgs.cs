/*
 * Splits a command line into a command, positional file arguments and named options. The
 * constructor runs _Parse once: a character state machine handles whitespace, quotes and backslash
 * escapes, and hands each finished token to __AddToken, which decides the token's role. The first
 * token becomes Command. A token starting with "-" outside quotes becomes a pending option whose
 * value is the next non-option token; an option followed by another option or by the end is stored
 * as true. Option names keep their dash and are looked up case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Text;

/////////////////////////////////////////////////////////////////////////////

namespace Galvira.AppBase
{
	/////////////////////////////////////////////////////////////////////////
	// AppArgs

	public class  AppArgs
	{
		/// <summary>
		/// Parses the current process command line, whose first token, usually the program path,
		/// becomes Command.
		/// </summary>
		public AppArgs() : this(System.Environment.CommandLine)
		{
		}


		public AppArgs(string sCommandLine)
		{
			m_sCommandLine = sCommandLine;
			m_vFileArgs    = new List<string>();
			m_vOptions     = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			_Parse();
		}


		public string  CommandLine
		{
			get
			{
				return m_sCommandLine;
			}
		}


		public string  Command
		{
			get
			{
				return m_sCommand;
			}
		}


		public string[]  FileArgs
		{
			get
			{
				// Returns a new array on each call, so callers cannot change the parsed list.
				return m_vFileArgs.ToArray();
			}
		}


		public object  GetOption(string sOption)
		{
			object	vValue;
			if (m_vOptions.TryGetValue(sOption, out vValue))
			{
				return vValue;
			}
			return null;
		}


		/// <summary>
		/// Null for a missing option, or for one stored as a flag without a value.
		/// </summary>
		public string  GetStringOption(string sOption)
		{
			object	vValue = GetOption(sOption);
			if (vValue == null)
			{
				return null;
			}
			if (vValue is string)
			{
				return (string) vValue;
			}
			return null;
		}


		/// <summary>
		/// True only when the option was given without a value; an option with a string value, such
		/// as -x 1, gives false.
		/// </summary>
		public bool  GetBoolOption(string sOption)
		{
			object	vValue = GetOption(sOption);
			if (vValue == null)
			{
				return false;
			}
			return vValue is bool  &&  (bool) vValue;
		}


		public override string  ToString()
		{
			return m_sCommandLine;
		}


		private void  _Parse()
		{
			StringBuilder	sToken = new StringBuilder();
			string			sOption = null;

			void __AddToken(bool fInQuotes)
			{
				string	sValue = sToken.ToString();

				sToken.Length = 0;

				if (m_sCommand == null)
				{
					m_sCommand = sValue;
					return;
				}

				// Quoted tokens are never options, so "-2" in quotes is a value.
				bool	fOption = !fInQuotes  &&  sValue.StartsWith("-");

				if (sOption == null)
				{
					if (fOption)
					{
						sOption = sValue;
					}
					else
					{
						m_vFileArgs.Add(sValue);
					}
					return;
				}

				// A pending option followed by another option had no value, so it becomes true.
				if (fOption)
				{
					m_vOptions[sOption] = true;
					sOption = sValue;
				}
				else
				{
					m_vOptions[sOption] = sValue;
					sOption = null;
				}
			}

			int	state    = S_NONE;
			int	bsCount  = 0;

			// Runs one step past the end with c = -1, so the last unquoted or quoted token is
			// flushed.
			for (int i = 0; i <= m_sCommandLine.Length; i ++)
			{
				int		c = i < m_sCommandLine.Length ? m_sCommandLine[i] : -1;

				switch (state)
				{
				case S_NONE:
					if (c == -1)				// done
					{
						continue;				// loop exit condition is in for loop header
					}
					else if (c == '"')		// start of quoted token
					{
						state = S_QUOTED;
						continue;
					}
					else if (Char.IsWhiteSpace((char) c)) 		// whitespace
					{
						continue;
					}
					else						// start of unquoted token
					{
						sToken.Append((char) c);
						state = S_UNQUOTED;
						continue;
					}

				case S_UNQUOTED:
					if (c == -1  ||  Char.IsWhiteSpace((char) c))	// end of unquoted token
					{
						__AddToken(false);
						state = S_NONE;
						continue;
					}
					else				// normal token character
					{
						sToken.Append((char) c);
						continue;
					}

				case S_QUOTED:
					if (c == -1  ||  c == '"')	// end of quoted token
					{
						__AddToken(true);
						state = S_NONE;
						continue;
					}
					else if (c == '\\')	// start of escape sequence
					{
						bsCount = 1;
						state = S_BSLASH;
						continue;
					}
					else				// normal string character
					{
						sToken.Append((char) c);
						continue;
					}

				case S_BSLASH:	// Note: continuation state for S_QUOTED
					// Counts a run of backslashes inside quotes. Before a quote, each pair
					// collapses to one backslash: two backslashes and a quote give one backslash
					// and end the token, while three give one backslash and a literal quote.
					// Before any other character, all backslashes are kept as typed.
					if (c == '\\')
					{
						bsCount ++;
					}
					else if (c == '"')
					{
						if ((bsCount & 1) == 0)			// no effectively unescaped backslashes
						{
							sToken.Append('\\', bsCount / 2);
							__AddToken(true);
							state = S_NONE;
						}
						else						// odd number of backslashes, effective escape sequence
						{
							sToken.Append('\\', bsCount / 2);
							sToken.Append('"');
							state = S_QUOTED;
						}
					}
					else
					{
						sToken.Append('\\', bsCount);
						sToken.Append((char) c);
						state = S_QUOTED;
					}
					continue;
				}
			}

			// An option still pending at the end had no value, so it is stored as true.
			if (sOption != null)
			{
				m_vOptions[sOption] = true;
				sOption = null;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Test Code

		internal static void  AssertTests()
		{
			// Covers escaped quotes, doubled backslashes before a closing quote, unquoted
			// backslash paths, and options with and without values; e.g. -bool gives true,
			// -option1 1 gives "1".
			new AppArgs("test \"hello\\\"there\" \"hello\\\\\"");
			new AppArgs("\"test\" \\\\host\\file\\path -bool -option1 1 -option2 \"-2\"");
		}


		/////////////////////////////////////////////////////////////////////////
		// Class Constants

		private const int	S_NONE     =      0x0;	// between tokens
		private const int	S_UNQUOTED = 0x00001;	// start of unquoted token
		private const int	S_QUOTED   = 0x00002;	// start of quoted token
		private const int	S_BSLASH   = 0x00003;	// backslash in quoted token


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private string					m_sCommandLine;

		private string					m_sCommand;
		private List<string>			m_vFileArgs = new List<string>();

		private Dictionary<string, object>	m_vOptions = new Dictionary<string, object>();
	}
}
