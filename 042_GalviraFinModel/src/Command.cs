/*
 * Provides an abstract command base that stores a name, description and optional icon name, and
 * keeps an enabled flag that raises EnabledChanged only when the flag actually changes. Execute
 * runs the derived OnExecute only while enabled, and Dispose clears the stored strings.
 */
using System;

namespace Galvira.FinModel
{
/// <summary>
/// Base implementation for a command.
/// </summary>

public abstract class Command : ICommand
{

/// <summary>
/// Passes a null icon name to the three-argument constructor.
/// </summary>
protected Command(string sName, string sDescription) : this(sName, sDescription, null)
{
}

protected Command(string sName, string sDescription, string sIconName)
{
	m_sName = sName;
	m_sDescription = sDescription;
	m_sIconName = sIconName;
}

//-----------------------------------------------------------------------------
#region "Implementation of IDisposable"

public void Dispose()
{
	Dispose(true);
	GC.SuppressFinalize(this);
}

protected virtual void Dispose(bool fDisposing)
{
	// The strings are cleared whatever fDisposing is, so Name, Description and IconName return
	// null afterwards.
	m_sName = null;
	m_sDescription = null;
	m_sIconName = null;
	m_fDisposed = true;
}

protected bool Disposed => m_fDisposed;

#endregion
//-----------------------------------------------------------------------------
#region "Member variables"

private string m_sName;
private string m_sDescription;
private string m_sIconName;
private bool m_fEnabled;
private bool m_fDisposed;

#endregion
//-----------------------------------------------------------------------------
#region "Implementation of ICommand interface"

public string Name => m_sName;

public string Description => m_sDescription;

public string IconName => m_sIconName;

public char KeyChar => '\0';

public event EventHandler EnabledChanged;

public bool Enabled
{
	get { return m_fEnabled; }
	protected set
	{
		// Assigning the current value again raises no EnabledChanged event.
		if (value != m_fEnabled)
		{
			m_fEnabled = value;
			OnEnabledChanged(EventArgs.Empty);
		}
	}
}

protected virtual void OnEnabledChanged(EventArgs aArgs)
{
	EnabledChanged?.Invoke(this, aArgs);
}

public bool Execute()
{
	// While disabled, OnExecute is not called and false is returned.
	return m_fEnabled && OnExecute();
}

protected abstract bool OnExecute();

#endregion
//-----------------------------------------------------------------------------

}
}
