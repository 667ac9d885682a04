using System;
using WPFI = System.Windows.Input;


namespace Galvira.Forms
{
	////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Relays calls to standard WPF ICommand to the Galvira.Forms.Command.
	/// This allows buttons, menus and other UI elements to call into a
	/// Galvira.Forms Command object.
	/// </summary>
	////////////////////////////////////////////////////////////////////////
	public class CommandRelay : WPFI::ICommand
	{
		private Command m_aCommand = null;

		/// <summary>Constructs the relay and binds it to the .NET Command.</summary>
		public CommandRelay(Command aCommand)
		{
			m_aCommand = aCommand;
		}

		////////////////////////////////////////////////////////////////////////
		public event EventHandler CanExecuteChanged
		{
			// CanExecuteChanged is forwarded straight to EnabledChanged, so the relay holds no
			// handler list of its own.
			add { m_aCommand.EnabledChanged += value; }
			remove { m_aCommand.EnabledChanged -= value; }
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Relays to the Command.RefreshEnabledState() method to ask if the command can be executed.</summary>
		////////////////////////////////////////////////////////////////////////
		public bool CanExecute(object aContext)
		{
			// Refreshes with the WPF command parameter as the context before reading IsEnabled.
			m_aCommand.RefreshEnabledState(aContext);
			return m_aCommand.IsEnabled;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Relays to the Command.Execute() method.</summary>
		////////////////////////////////////////////////////////////////////////
		public void Execute(object aContext)
		{
			m_aCommand.Execute(aContext);
		}
	}
}
