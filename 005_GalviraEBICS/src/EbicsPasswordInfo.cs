using System;

namespace Galvira.EBICS
{
    /// <summary>
    /// An object that holds UI display hints for the request of a password.
    /// </summary>
    public sealed class EbicsPasswordInfo
    {
        private string m_sHeading;
        private string m_sPrompt;
        private int m_nMinLength;
        private int m_nMaxLength;
        private bool m_fDigitsOnly;
        private string m_sPasswordLabel;

        /// <summary>
        /// A heading for the form or dialog.
        /// </summary>
        public string Heading
        {
            get
            {
                return m_sHeading;
            }
            set
            {
                m_sHeading = value;
            }
        }

        /// <summary>
        /// A prompt to show.
        /// </summary>
        public string Prompt
        {
            get
            {
                return m_sPrompt;
            }
            set
            {
                m_sPrompt = value;
            }
        }

        /// <summary>
        /// The minimum valid password length.
        /// </summary>
        public int MinLength
        {
            get
            {
                return m_nMinLength;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMinLength = value;

                // Fix max length if not consistent
                if (m_nMinLength > MaxLength)
                {
                    m_nMaxLength = m_nMinLength;
                }
            }
        }

        /// <summary>
        /// The maximum valid password length.
        /// </summary>
        public int MaxLength
        {
            get
            {
                // Zero means unset and reads as 256 characters.
                return m_nMaxLength != 0 ? m_nMaxLength : 0x100;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMaxLength = value;

                // Fix min length if not consistent
                if (MaxLength < m_nMinLength)
                {
                    m_nMinLength = MaxLength;
                }
            }
        }

        /// <summary>
        /// Must the password consist only of digits?
        /// </summary>
        public bool DigitsOnly
        {
            get
            {
                return m_fDigitsOnly;
            }
            set
            {
                m_fDigitsOnly = value;
            }
        }

        /// <summary>
        /// A label to display next to password text box.
        /// </summary>
        public string PasswordLabel
        {
            get
            {
                return m_sPasswordLabel;
            }
            set
            {
                m_sPasswordLabel = value;
            }
        }
    }
}
