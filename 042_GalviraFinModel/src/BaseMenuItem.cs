namespace Galvira.FinModel
{
    /// <summary>
    /// A menu menu wrapping a command.
    /// </summary>
    public class BaseMenuItem : IMenuItem
    {
        private string m_sName;
        private string m_sDescription;
        private string m_sIconName;
        private char m_chKeyChar;

        /// <summary>
        /// The '\0' default for chKeyChar means no ALT shortcut character.
        /// </summary>
        public BaseMenuItem(string sName, string sDescription = null, string sIconName = null, char chKeyChar = '\0')
        {
            m_sName = sName;
            m_sDescription = sDescription;
            m_sIconName = sIconName;
            m_chKeyChar = chKeyChar;
        }

        /// <summary>
        /// Description shown as submenu entry and tooltip for the menu
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
        }

        /// <summary>
        /// Description shown as full description, e.g. in a dialog.
        /// If null, NAME is used.
        /// </summary>
        public string Description
        {
            get
            {
                // Only null falls back to Name. An empty description is returned unchanged.
                if (m_sDescription != null)
                {
                    return m_sDescription;
                }
                else
                {
                    return m_sName;
                }
            }
        }

        /// <summary>
        /// Optional Icon name
        /// </summary>
        public string IconName
        {
            get
            {
                return m_sIconName;
            }
        }

        /// <summary>
        /// Optional KeyChar in NAME for ALT+Key shortcut
        /// </summary>
        public char KeyChar
        {
            get
            {
                return m_chKeyChar;
            }
        }
    }
}
