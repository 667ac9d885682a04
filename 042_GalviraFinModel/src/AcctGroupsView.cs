using System.Collections.Generic;

namespace Galvira.FinModel
{
/// <summary>
/// This class represents the list of available banking Acct groups.
/// </summary>
public class AcctGroupsView : ModelObjectView<AcctGroup>
{
// Members:
private AcctGroups m_vGroups;

// Constructors:
public AcctGroupsView(Model aModel)
	: base(aModel, ViewID.Groups)
{
	m_vGroups = aModel.Groups;
	// This subscription must be undone in Dispose, or the model keeps this view alive and keeps
	// refreshing it.
	m_vGroups.Changed += new System.EventHandler(this.Groups_Changed);
	this.Refresh();
}

// Methods:
public override void Dispose()
{
	if (m_vGroups != null)
	{
		m_vGroups.Changed -= new System.EventHandler(this.Groups_Changed);
		// Setting this to null makes a second Dispose a no-op.
		m_vGroups = null;
	}
	base.Dispose();
}
public override string EmptyText
{
	get	{ return Txt.Get("AcctGroupsView_Empty"); }
}

// ModelView overrides:
protected override void OnProvideObjects(List<AcctGroup> vObjects)
{
	foreach (AcctGroup aGroup in m_vGroups)
		vObjects.Add(aGroup);
}

private void Groups_Changed(object sender, System.EventArgs e)
{
	this.Refresh();
}
}	// end of class AcctGroupsView
}	// end of namespace Galvira.FinModel
