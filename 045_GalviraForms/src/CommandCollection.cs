/*
 * Keeps CommandInfo objects in one dictionary keyed by their ID, which Add, Get,
 * RefreshEnabledStates and GetCommands all read. Dispose disposes and clears the entries, then
 * drops the dictionary, so any later call fails with a NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace Galvira.Forms
{
	public sealed class CommandCollection : IDisposable
	{
		private Dictionary<string, CommandInfo> m_vCommands;

		
		public CommandCollection()
		{
			m_vCommands = new Dictionary<string, CommandInfo>();
		}


		public void Dispose()
		{
			// The foreach casts each value to IDisposable, so a stored value that is not
			// disposable throws InvalidCastException here.
			foreach (IDisposable oCommand in m_vCommands.Values)
			{
				if (oCommand != null)
				{
					oCommand.Dispose();
				}
			}

			m_vCommands.Clear();
			m_vCommands = null;
		}


		public void Add(CommandInfo aCommand)
		{
			// Dictionary.Add throws on a duplicate ID or a null ID.
			m_vCommands.Add(aCommand.ID, aCommand);
		}


		public CommandInfo Get(string sCommandID)
		{
			CommandInfo aCommand;
			// A missing ID leaves aCommand null, so callers get null instead of an exception.
			m_vCommands.TryGetValue(sCommandID, out aCommand);
			return aCommand;
		}


		public void RefreshEnabledStates(object aContext)
		{
			foreach (var oCommand in m_vCommands.Values)
			{
				// Only Command and Menu entries are refreshed; entries of any other type are
				// skipped.
				if (oCommand.Type == CommandInfo.CommandType.Command)
				{
					((Command)(object)oCommand).RefreshEnabledState(aContext);
				}
				else if (oCommand.Type == CommandInfo.CommandType.Menu)
				{
					((CommandStrip)(object)oCommand).RefreshEnabledState(aContext);
				}
			}
		}


		public CommandInfo[] GetCommands()
		{
			if (m_vCommands.Values.Count < 1)
			{
				return new CommandInfo[0];
			}

			CommandInfo[] vCommandInfos = new CommandInfo[m_vCommands.Values.Count];
			m_vCommands.Values.CopyTo(vCommandInfos, 0);
			return vCommandInfos;
		}
	}
}
