/*
 * Translates a CommandShortcutKey value into the two parts of an AppKit key shortcut: a
 * key-equivalent string and a modifier mask. GetKeyCode gives a letter for keys A to Z, lowercase
 * or uppercase by the Shift bit, a comma for OemComma, and null otherwise. GetOptionCode always
 * includes Command and adds Option when Alt is set.
 */
using System;

using AppKit;

using Galvira.Forms;

namespace Galvira.Forms
{
    public static class CommandShortcutKeyExt
    {
        /// <summary>
        /// Get key code
        /// </summary>
        public static string GetKeyCode(this CommandShortcutKey nShortCutKeys)
		{
			if (nShortCutKeys == CommandShortcutKey.None)
				return null;

			if (nShortCutKeys== CommandShortcutKey.Delete || nShortCutKeys== CommandShortcutKey.F2)
				return null;

			if (nShortCutKeys== CommandShortcutKey.OemComma)
				return ",";

			// Masking with KeyCode strips the modifier bits so the range test sees only the key
			// itself; for example, Shift with B passes the test and returns "B".
			bool fShift = (nShortCutKeys & CommandShortcutKey.Shift) != 0;
			CommandShortcutKey nCode = nShortCutKeys & CommandShortcutKey.KeyCode;
			if (nCode != CommandShortcutKey.None && nCode >= CommandShortcutKey.A && nCode <= CommandShortcutKey.Z)
			{
				if (fShift == false)
					return nCode.ToString().ToLower();
				else
					return nCode.ToString().ToUpper();
			}
			return null;
		}

		/// <summary>
		/// Get option code
		/// </summary>
		public static NSEventModifierMask GetOptionCode(this CommandShortcutKey nShortCutKeys)
		{
			NSEventModifierMask nOption = NSEventModifierMask.CommandKeyMask;			// OSX-Command always enabled

			if (nShortCutKeys == CommandShortcutKey.None)
				return nOption;

			if (nShortCutKeys == CommandShortcutKey.Delete || nShortCutKeys == CommandShortcutKey.F2)
				return nOption;

			bool fAlt = (nShortCutKeys & CommandShortcutKey.Alt) != 0;
			if (fAlt)
				nOption |= NSEventModifierMask.AlternateKeyMask;

			return nOption;
		}

	}
}
