#pragma warning disable CA1822

namespace Galvira.BankingForms
{
    /// <summary>
    /// </summary>
    public class BankingComponentFactoryImpl : IBankingComponentFactory
    {
        /// <summary>
        /// </summary>
        public CreditCardNoComponent AddCreditCardNoComponent(BankingPanel aPanel, string sLabel)
        {
            // The cast throws InvalidCastException when the panel is any other BankingPanel
            // implementation, because the concrete components need BankingPanelImpl.
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            CreditCardNoComponent aComponent = new CreditCardNoComponentImpl(aPanelImpl);

            // The label is assigned before AddComponent, so the panel receives an already labelled
            // component.
            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public AcctSelectorComponent AddAcctSelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            // The constructor builds the popup and its custom cell; the menu stays unbuilt until
            // Accts is set on the returned component.
            AcctSelectorComponent aComponent = new AcctSelectorComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public CountrySelectorComponent AddCountrySelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            CountrySelectorComponent aComponent = new CountrySelectorComponentImpl(aPanelImpl);
            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public CurrencySelectorComponent AddCurrencySelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            CurrencySelectorComponent aComponent = new CurrencySelectorComponentImpl(aPanelImpl);
            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public PayeeComponent AddPayeeComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            PayeeComponent aComponent = new PayeeComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public CategoryComponent AddCategoryComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            // Unlike the other components, this one also takes the panel's Model.
            CategoryComponent aComponent = new CategoryComponentImpl(aPanelImpl.Model, aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public CategorySelectorComponent AddCategorySelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            // The concrete class is CategorySelectComponentImpl, not a CategorySelector-named
            // type.
            CategorySelectorComponent aComponent = new CategorySelectComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public IbanComponent AddIbanComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            IbanComponent aComponent = new IbanComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public CategoryIconSelectorComponent AddCategoryIconSelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            CategoryIconSelectorComponent aComponent = new CategoryIconSelectorComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public FlagSelectorComponent AddFlagSelectorComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            FlagSelectorComponent aComponent = new FlagSelectorComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public PaymtHeaderComponent AddPaymtHeaderComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            // The interface type is PaymtHeaderComponent, while the class is
            // PaymentHeaderComponentImpl.
            PaymtHeaderComponent aComponent = new PaymentHeaderComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public PortfItemHeaderComponent AddPortfItemHeaderComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            PortfItemHeaderComponent aComponent = new PortfItemHeaderComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
        /// <summary>
        /// </summary>
        public PayerComponent AddPayerComponent(BankingPanel aPanel, string sLabel)
        {
            BankingPanelImpl aPanelImpl = (BankingPanelImpl)aPanel;

            // The last entry follows the same cast, construct, label, register and return
            // sequence; a new component type can copy it.
            PayerComponent aComponent = new PayerComponentImpl(aPanelImpl);

            aComponent.Label = sLabel;

            aPanelImpl.AddComponent(aComponent);

            return aComponent;
        }
    }
}
