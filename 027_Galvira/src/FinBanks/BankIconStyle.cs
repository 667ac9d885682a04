/*
 * Holds one icon's name, localized display name and two card colors. All four are set once in the
 * constructor and exposed only through getters.
 */
namespace Galvira.FinBanks
{
    public class BankIconStyle
    {
        private string m_sIconFileName;
        private string m_sName;
        private string m_sPrimaryColor;
        private string m_sSecondaryColor;

        public BankIconStyle(string sIconFileName, string sName, string sPrimaryColor, string sSecondaryColor)
        {
            m_sIconFileName = sIconFileName;
            m_sName = sName;
            m_sPrimaryColor = sPrimaryColor;
            m_sSecondaryColor = sSecondaryColor;
        }

        /// <summary>
        /// The display name comes from BankIconNames.GetIconDisplayName and the colors from the
        /// given BankIconStyles. With a null service both colors stay null. With a service, a name
        /// missing from its loaded color table gets "" for both colors.
        /// </summary>
        public static BankIconStyle Create(string sIconFileName, BankIconStyles aService)
        {
            string sName = BankIconNames.GetIconDisplayName(sIconFileName);
            string sPrimaryColor = aService?.GetBankCardPrimaryColor(sIconFileName);
            string sSecondaryColor = aService?.GetBankCardSecondaryColor(sIconFileName);

            return new BankIconStyle(sIconFileName, sName, sPrimaryColor, sSecondaryColor);
        }

        public string IconFileName
        {
          get { return m_sIconFileName; }
        }
        public string Name
        {
          get { return m_sName; }
        }
        public string PrimaryColor
        {
          get { return m_sPrimaryColor; }
        }
        public string SecondaryColor
        {
          get { return m_sSecondaryColor; }
        }
    }
}
