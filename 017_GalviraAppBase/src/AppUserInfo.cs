using System;

namespace Galvira.AppBase {

    /** \brief Describes a user of the application. **/
    public class AppUserInfo {

        #region Construction

        /** \brief Default constructor identifies the user by the user name of user owning the process. **/
        public AppUserInfo() : this(Environment.UserName, null) {
        }

        /**
         * \brief Creates a user information object identifying a user of the application.
         * \param sUserName Name (ID) of the user. Must not be empty.
         * \param sUserDisplayName Display name of the user. If `null`, then `sUserName` is used.
         **/
        public AppUserInfo(string sUserName, string sUserDisplayName) {
            // No validation is done here. A null or empty name is stored as given.
            m_sUserName = sUserName;
            m_sUserDisplayName = sUserDisplayName;
        }
        #endregion

        #region Public Methods

        public override string ToString() {
            return m_sUserName;
        }
        #endregion

        #region Public Properties

        public string UserName => m_sUserName;
        /// <summary>
        /// Falls back to the user name when no display name was given.
        /// </summary>
        public string UserDisplayName => m_sUserDisplayName ?? m_sUserName;
        #endregion

        #region Private Members

        private string m_sUserName;
        private string m_sUserDisplayName;
        #endregion
    }
} // Galvira.AppBase
