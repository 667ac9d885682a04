using System.Windows;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Interaction logic for FlagIconResources.xaml
    /// </summary>
    public partial class FlagIconResources : ResourceDictionary
    {
        public FlagIconResources()
        {
        }
    }
}
