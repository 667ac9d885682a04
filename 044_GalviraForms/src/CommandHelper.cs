using System;
using Galvira.AppBase;
using System.Collections.Generic;
using WPFI = System.Windows.Input;
using WPFX = System.Windows.Controls;
using WPF = System.Windows;


namespace Galvira.Forms
{
	////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Helpers for converting to and between command input related types.
	/// Supports converting between the shortcut key definitions used with
	/// commands and WPF/XAML.
	/// </summary>
	////////////////////////////////////////////////////////////////////////
	public static class CommandHelper
	{
		////////////////////////////////////////////////////////////////////////
		/// <summary>Converts a command and the context to a WPF command binding.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFI.CommandBinding CreateCommandBinding(Command aCommand, Func<object> fnGetContext)
		{
			// We use the KeyGesture to bind a RoutedCommand.
			WPFI.RoutedCommand aRoutedCommand = new WPFI.RoutedCommand();
			// The gesture is built from the key code and the modifier bits. A command whose key
			// code is not in the map gets Key.None, and the KeyGesture constructor may reject that
			// combination.
			WPFI.KeyGesture aKeyGesture = new WPFI.KeyGesture(GetInputKey(aCommand.ShortcutKeys),
				GetModifierKeys(aCommand.ShortcutKeys));
			aRoutedCommand.InputGestures.Add(aKeyGesture);

			return new WPFI.CommandBinding(aRoutedCommand,
			delegate(object sender, WPFI.ExecutedRoutedEventArgs e)
			{
				// The context getter may be null, in which case the command runs with a null
				// context.
				object aContext = fnGetContext?.Invoke();
				aCommand.Execute(aContext);
			},
			delegate(object sender, WPFI.CanExecuteRoutedEventArgs e)
			{
				object aContext = fnGetContext?.Invoke();
				// The enabled state is refreshed on every CanExecute query, so the shortcut
				// follows the current context just as the opened menus do.
				aCommand.RefreshEnabledState(aContext);
				e.CanExecute = aCommand.IsEnabled;
			});
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Converts from CommandShortcutKey value to a WPF input key.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFI.Key GetInputKey(CommandShortcutKey nShortcutKey)
		{
			WPFI.Key aInputKey = WPFI.Key.None;

			// If no value is set, None is returned.
			if (nShortcutKey != CommandShortcutKey.None)
			{
				// Mask the bits that specify a modifier key and just get the key code.
				CommandShortcutKey nKeyCode = nShortcutKey & CommandShortcutKey.KeyCode;

				// If the map doesn't hold the mapping we return the None value instead of crashing.
				g_vKeyMap.TryGetValue(nKeyCode, out aInputKey);
			}

			return aInputKey;
		}

		/// <summary>Maps from CommandShortcutKey to the WPF Key value.</summary>
		private static readonly Dictionary<CommandShortcutKey, WPFI.Key> g_vKeyMap = new Dictionary<CommandShortcutKey, WPFI.Key>
		{
			{ CommandShortcutKey.Tab, WPFI.Key.Tab },
			{ CommandShortcutKey.Delete, WPFI.Key.Delete },
			{ CommandShortcutKey.OemComma, WPFI.Key.OemComma },
			{ CommandShortcutKey.OemMinus, WPFI.Key.OemMinus },
			{ CommandShortcutKey.OemPlus, WPFI.Key.OemPlus },

			{ CommandShortcutKey.D0 , WPFI.Key.D0 },
			{ CommandShortcutKey.D1 , WPFI.Key.D1 },
			{ CommandShortcutKey.D2 , WPFI.Key.D2 },
			{ CommandShortcutKey.D3 , WPFI.Key.D3 },
			{ CommandShortcutKey.D4 , WPFI.Key.D4 },
			{ CommandShortcutKey.D5 , WPFI.Key.D5 },
			{ CommandShortcutKey.D6 , WPFI.Key.D6 },
			{ CommandShortcutKey.D7 , WPFI.Key.D7 },
			{ CommandShortcutKey.D8 , WPFI.Key.D8 },
			{ CommandShortcutKey.D9 , WPFI.Key.D9 },

			{ CommandShortcutKey.A , WPFI.Key.A },
			{ CommandShortcutKey.B , WPFI.Key.B },
			{ CommandShortcutKey.C , WPFI.Key.C },
			{ CommandShortcutKey.D , WPFI.Key.D },
			{ CommandShortcutKey.E , WPFI.Key.E },
			{ CommandShortcutKey.F , WPFI.Key.F },
			{ CommandShortcutKey.G , WPFI.Key.G },
			{ CommandShortcutKey.H , WPFI.Key.H },
			{ CommandShortcutKey.I , WPFI.Key.I },
			{ CommandShortcutKey.J , WPFI.Key.J },
			{ CommandShortcutKey.K , WPFI.Key.K },
			{ CommandShortcutKey.L , WPFI.Key.L },
			{ CommandShortcutKey.M , WPFI.Key.M },
			{ CommandShortcutKey.N , WPFI.Key.N },
			{ CommandShortcutKey.O , WPFI.Key.O },
			{ CommandShortcutKey.P , WPFI.Key.P },
			{ CommandShortcutKey.Q , WPFI.Key.Q },
			{ CommandShortcutKey.R , WPFI.Key.R },
			{ CommandShortcutKey.S , WPFI.Key.S },
			{ CommandShortcutKey.T , WPFI.Key.T },
			{ CommandShortcutKey.U , WPFI.Key.U },
			{ CommandShortcutKey.V , WPFI.Key.V },
			{ CommandShortcutKey.W , WPFI.Key.W },
			{ CommandShortcutKey.X , WPFI.Key.X },
			{ CommandShortcutKey.Y , WPFI.Key.Y },
			{ CommandShortcutKey.Z , WPFI.Key.Z },

			{ CommandShortcutKey.F1, WPFI.Key.F1 },
			{ CommandShortcutKey.F2, WPFI.Key.F2 },
			{ CommandShortcutKey.F3, WPFI.Key.F3 },
			{ CommandShortcutKey.F4, WPFI.Key.F4 },
			{ CommandShortcutKey.F5, WPFI.Key.F5 },
			{ CommandShortcutKey.F6, WPFI.Key.F6 },
			{ CommandShortcutKey.F7, WPFI.Key.F7 },
			{ CommandShortcutKey.F8, WPFI.Key.F8 },
			{ CommandShortcutKey.F9, WPFI.Key.F9 },
			{ CommandShortcutKey.F10, WPFI.Key.F10 },
			{ CommandShortcutKey.F11, WPFI.Key.F11 },
			{ CommandShortcutKey.F12, WPFI.Key.F12 }
		};

		////////////////////////////////////////////////////////////////////////
		/// <summary>Converts from CommandShortcutKey value to a WPF modifier key.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFI.ModifierKeys GetModifierKeys(CommandShortcutKey nShortcutKey)
		{
			WPFI.ModifierKeys aModifierKeys = WPFI.ModifierKeys.None;

			// HasFlag tests all bits of the flag. The order of the modifiers does not matter here
			// because they are combined with OR.
			if (nShortcutKey.HasFlag(CommandShortcutKey.Alt))
				aModifierKeys |= WPFI.ModifierKeys.Alt;
			if (nShortcutKey.HasFlag(CommandShortcutKey.Control))
				aModifierKeys |= WPFI.ModifierKeys.Control;
			if (nShortcutKey.HasFlag(CommandShortcutKey.Shift))
				aModifierKeys |= WPFI.ModifierKeys.Shift;

			return aModifierKeys;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Gets the tool tip text for the command, including its shortcut keys.</summary>
		////////////////////////////////////////////////////////////////////////
		public static string GetToolTip(this CommandInfo aCommand)
		{
			string sToolTip = aCommand.Description;

			if (aCommand.ShortcutKeys != CommandShortcutKey.None)
			{
				string sShortcutKey = GetShortcutKeyDisplayString(aCommand.ShortcutKeys);
				// For example, a description "Save" with Control+S gives "Save (Ctrl+S)", given
				// that the localized Control name is "Ctrl". The description may be null, and the
				// result is then only the shortcut in brackets.
				sToolTip += $@" ({sShortcutKey})";
			}

			return sToolTip;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Converts a CommandShortcutKey value to a textual user-readable equivalent.
		/// Returns null if there are no keys, or the display is not supported.
		/// </summary>
		////////////////////////////////////////////////////////////////////////
		public static string GetShortcutKeyDisplayString(CommandShortcutKey nKeys)
		{
			if (nKeys == CommandShortcutKey.None)
				return null;

			List<string> aKeys = new List<string>();

			// Modifiers are listed in a fixed order, Control, Shift, then Alt, whatever order the
			// flags were set in.
			if (nKeys.HasFlag(CommandShortcutKey.Control))
				aKeys.Add(_GetKeyName(CommandShortcutKey.Control));
			if (nKeys.HasFlag(CommandShortcutKey.Shift))
				aKeys.Add(_GetKeyName(CommandShortcutKey.Shift));
			if (nKeys.HasFlag(CommandShortcutKey.Alt))
				aKeys.Add(_GetKeyName(CommandShortcutKey.Alt));

			CommandShortcutKey nKeyCode = CommandShortcutKey.KeyCode & nKeys;
			if (nKeyCode != CommandShortcutKey.None)
				aKeys.Add(_GetKeyName(nKeyCode));

			// With only modifier bits set, the result has no key part, e.g. "Ctrl+Shift".
			return string.Join("+", aKeys);
		}

		/// <summary>Maps from a CommandShortcutKey enum value to a display name (user readable).</summary>
		private static readonly Dictionary<CommandShortcutKey, string> g_vKeyNames = new Dictionary<CommandShortcutKey, string>
		{
			{ CommandShortcutKey.Alt, Txt.Get("CommandHelper_AltKey") },
			{ CommandShortcutKey.Control, Txt.Get("CommandHelper_ControlKey") },
			{ CommandShortcutKey.Delete, Txt.Get("CommandHelper_DeleteKey") },
			{ CommandShortcutKey.OemComma, @"," },
			{ CommandShortcutKey.OemMinus, @"-" },
			{ CommandShortcutKey.OemPlus, @"+" },
			{ CommandShortcutKey.Shift, Txt.Get("CommandHelper_ShiftKey") },
			{ CommandShortcutKey.Tab, Txt.Get("CommandHelper_TabKey") }
		};

		/// <summary>Gets the key name for a single CommandShortcutKey.</summary>
		private static string _GetKeyName(CommandShortcutKey nSingleKey)
		{
			string sKeyName = null;

			// If the key name is not found in the dictionary, we derive it from the enum value.
			if (!g_vKeyNames.TryGetValue(nSingleKey, out sKeyName))
			{
				// The alphabet letters can be derived from the enum value directly.
				if ((nSingleKey >= CommandShortcutKey.A) && (nSingleKey <= CommandShortcutKey.Z))
				{
					// This relies on A..Z being consecutive in the enum. For example, C is 2 after
					// A, which gives 'A' + 2 = 'C'.
					sKeyName = ((char)('A' + ((int)nSingleKey - (int)CommandShortcutKey.A))).ToString();
				}
				// The number keys can be derived from the enum value directly.
				else if ((nSingleKey >= CommandShortcutKey.D0) && (nSingleKey <= CommandShortcutKey.D9))
				{
					// This relies on D0..D9 being consecutive. For example, D7 is 7 after D0,
					// which gives "7".
					sKeyName = ((char)('0' + ((int)nSingleKey - (int)CommandShortcutKey.D0))).ToString();
				}
				// The F-keys can be derived from the enum value directly.
				else if ((nSingleKey >= CommandShortcutKey.F1) && (nSingleKey <= CommandShortcutKey.F12))
				{
					// This relies on F1..F12 being consecutive. For example, F10 is 9 after F1,
					// which gives "F10".
					sKeyName = $"F{1 + ((int)nSingleKey - (int)CommandShortcutKey.F1)}";
				}
			}

			return sKeyName;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Creates an icon image for the command, in the specified size.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFX::Image CreateIconImage(this CommandInfo aCommand, int nIconSize = 0)
		{
			// Get the icon indicated by the command.
			string sIconName = aCommand.IconName;

			// If the icon is not specified, we return null.
			if (string.IsNullOrEmpty(sIconName))
				return null;

			// Create and return the image the icon specifies.
			return CreateIconImage(sIconName, nIconSize);
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Creates an icon image for the icon name, in the specified size.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFX::Image CreateIconImage(string sIconName, int nIconSize = 0, IFormImageSource aImageSource = null)
		{
			// A size of 0 means "use the default", which is 24 pixels.
			if (nIconSize == 0)
				nIconSize = FormImageSources.ICONSIZE_NORMAL;

			if (aImageSource == null)
				aImageSource = FormImageSources.Singleton;

			WPFX::Image aImage = null;

			if (!string.IsNullOrEmpty(sIconName))
			{
				// Icons are always tinted with the theme's secondary text color.
				WPF::Media.ImageSource aImageSource2 = aImageSource.GetIconSource(sIconName, nIconSize, AppTheme.Singleton.ShinyColorTextSecondary);
				aImage = new WPFX::Image();
				aImage.Width = nIconSize;
				aImage.Height = nIconSize;
				aImage.Stretch = WPF::Media.Stretch.Uniform;
				aImage.Source = aImageSource2;
			}

			return aImage;
		}
	}
}
