using Galvira.FinModel;

namespace Galvira.FinModel
{
    /// <summary>
    /// A menu item that acts on a list of model objects rather than on nothing.
    /// </summary>
    public interface IContextMenuItem : IMenuItem
    {
        // are we enabled for the object list?
        bool IsEnabled(ModelObjectList aObjectList);

        // execute the command, in this case on the given model object list
        bool Execute(ModelObjectList aObjectList);
    }
}
