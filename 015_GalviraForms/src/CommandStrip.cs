using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Forms
{
	/// <summary>
	/// An ordered list of commands, dividers and nested strips: a menu, a submenu or a toolbar.
	/// The commands belong to their CommandCollection; disposing a strip disposes only the strips
	/// nested in it.
	/// </summary>
	public class CommandStrip : Command, IEnumerable<CommandInfo>
	{
		private List<CommandInfo> m_vItems = new List<CommandInfo>();

		protected CommandStrip()
			: base(null, null, CommandType.Menu)
		{
		}

		public CommandStrip(string sID, IFormHost aOwnerFormHost)
			: base(sID, aOwnerFormHost, CommandType.Menu)
		{
		}

		public CommandStrip(string sID, CommandCollection vOwnerCollection, IFormHost aOwnerFormHost)
			: this(sID, aOwnerFormHost)
		{
		}

		public int Count
		{
			get { return m_vItems.Count; }
		}

		public void Add(CommandInfo aCommandInfo)
		{
			m_vItems.Add(aCommandInfo);
		}

		public void AddDivider()
		{
			m_vItems.Add(new Divider());
		}

		/// <summary>
		/// Returns the entry with the ID, or null.
		/// </summary>
		public CommandInfo Get(string sID)
		{
			foreach (CommandInfo aCommandInfo in m_vItems)
				if (aCommandInfo != null && aCommandInfo.ID == sID) return aCommandInfo;
			return null;
		}

		/// <summary>
		/// Returns the first entry with the shortcut key, or null.
		/// </summary>
		public CommandInfo FindShortcutKey(CommandShortcutKey nShortcutKey)
		{
			foreach (CommandInfo aCommandInfo in m_vItems)
				if (aCommandInfo != null && aCommandInfo.ShortcutKeys == nShortcutKey) return aCommandInfo;
			return null;
		}

		/// <summary>
		/// The entries whose IDs are not listed, in order; dividers are kept.
		/// </summary>
		public CommandInfo[] GetFilteredCommands(string[] vsHiddenIDs)
		{
			List<CommandInfo> vCommands = new List<CommandInfo>();
			foreach (CommandInfo aCommandInfo in m_vItems)
			{
				if (aCommandInfo == null) continue;
				if (aCommandInfo.Type != CommandType.Divider && vsHiddenIDs != null && Array.IndexOf(vsHiddenIDs, aCommandInfo.ID) >= 0) continue;
				vCommands.Add(aCommandInfo);
			}
			return vCommands.ToArray();
		}

		/// <summary>
		/// Lets every command of the strip and of its nested strips set its state for the context.
		/// </summary>
		public override void RefreshEnabledState(object aContext)
		{
			foreach (CommandInfo aCommandInfo in m_vItems)
			{
				if (aCommandInfo is Command aCommand)
					aCommand.RefreshEnabledState(aContext);
			}
		}

		/// <summary>
		/// Marks an access key (WPF: '_' before it) in each entry's caption: the first letter or
		/// digit of its name that no entry before it uses. With fReset keys set earlier are
		/// replaced, else they are kept and their letters count as used.
		/// </summary>
		public void AssignCaptionAccessKeys(bool fReset)
		{
			List<char> vUsed = new List<char>();
			if (!fReset)
			{
				foreach (CommandInfo aCommandInfo in m_vItems)
				{
					string sCaption = (aCommandInfo != null) ? aCommandInfo.CaptionAccessText : null;
					int nIndex = (sCaption != null) ? sCaption.IndexOf('_') : -1;
					if (nIndex >= 0 && nIndex + 1 < sCaption.Length) vUsed.Add(char.ToUpperInvariant(sCaption[nIndex + 1]));
				}
			}
			foreach (CommandInfo aCommandInfo in m_vItems)
			{
				if (aCommandInfo == null || aCommandInfo.Type == CommandType.Divider || string.IsNullOrEmpty(aCommandInfo.Name)) continue;
				if (!fReset && aCommandInfo.CaptionAccessText.IndexOf('_') >= 0) continue;
				string sName = aCommandInfo.Name;
				string sCaption = sName;
				for (int i = 0; i < sName.Length; i++)
				{
					char c = char.ToUpperInvariant(sName[i]);
					if (char.IsLetterOrDigit(c) && !vUsed.Contains(c))
					{
						vUsed.Add(c);
						sCaption = sName.Insert(i, "_");
						break;
					}
				}
				aCommandInfo.CaptionAccessText = sCaption;
			}
		}

		public IEnumerator<CommandInfo> GetEnumerator()
		{
			return m_vItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_vItems.GetEnumerator();
		}

		protected override void Dispose(bool fDisposing)
		{
			foreach (CommandInfo aCommandInfo in m_vItems)
				if (aCommandInfo is CommandStrip aCommandStrip) aCommandStrip.Dispose();
			m_vItems.Clear();
			base.Dispose(fDisposing);
		}

		/// <summary>
		/// A divider line between entries.
		/// </summary>
		private sealed class Divider : CommandInfo
		{
			public Divider()
				: base(null, CommandType.Divider)
			{
			}
		}
	}
}
