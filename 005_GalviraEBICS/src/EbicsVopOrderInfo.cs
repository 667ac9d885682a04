using System;
using Galvira.Sepa.VerificationOfPayee;

namespace Galvira.EBICS
{
    /// <summary>
    /// Extension methods for EbicsOrderInfo to handle VOP order data.
    /// </summary>

    public static class EbicsVopOrderInfo
    {
        /// <summary>
        /// Returns the VOP status code from the given EbicsOrderInfo.
        /// </summary>
        /// <param name="aOrderInfo">
        /// The EbicsOrderInfo object.
        /// </param>
        /// <returns>The VOP status code.</returns>
        /// <exception cref="ArgumentNullException">If aOrderInfo is null.</exception>

        public static VopStatusCode GetVopStatusCode(this EbicsOrderInfo aOrderInfo)
        {
            if (aOrderInfo == null) throw new ArgumentNullException();

            // A status of zero means no status could be read. That happens when there is no
            // comment, or when FromString rejects the first comment, because the catch block
            // swallows that exception.
            VopStatusCode nStatusCode = 0;
            string[] jDescription = aOrderInfo.GetDescriptions("Comment");

            if (jDescription.Length >= 1)
            {
                try
                {
                    nStatusCode = VopStatusCodeExtensions.FromString(jDescription[0]);
                }
                catch 
                {
                }
            }

            return nStatusCode;
        }

        /// <summary>
        /// Returns the name of the close match from the given EbicsOrderInfo.
        /// </summary>
        /// <param name="aOrderInfo">
        /// The EbicsOrderInfo object.
        /// </param>
        /// <returns>The close match name, or null if not present or not applicable.</returns>
        /// <exception cref="ArgumentNullException">If aOrderInfo is null.</exception>

        public static string GetVopCloseMatchName(this EbicsOrderInfo aOrderInfo)
        {
            if (aOrderInfo == null) throw new ArgumentNullException();

            var jDescription = aOrderInfo.GetDescriptions("Comment");

            // The close-match name is read only when the first comment is the status text "RVMC"
            // and a second comment follows it.
            if (jDescription.Length >= 2 && jDescription[0] == "RVMC")
            {
                return jDescription[1];
            }

            return null;
        }

        /// <summary>
        /// Sets the VOP status in the given EbicsOrderInfo.
        /// </summary>
        /// <param name="aOrderInfo">
        /// The EbicsOrderInfo to set.
        /// </param>
        /// <param name="nStatusCode">
        /// The VOP status to set.
        /// </param>
        /// <param name="sCloseMatchName">
        /// The close match name, if the status is CloseMatch.
        /// </param>
        /// <exception cref="ArgumentNullException">If aOrderInfo is null.</exception>
        /// <exception cref="ArgumentException">If sCloseMatchName is not null
        /// and nStatusCode is not CloseMatch.</exception>

        public static void SetVopStatusCode(this EbicsOrderInfo aOrderInfo, VopStatusCode nStatusCode, string sCloseMatchName = null)
        {
            if (aOrderInfo == null) throw new ArgumentNullException();

            // A name with a status other than CloseMatch is rejected. A null or empty name is
            // accepted with any status.
            if (nStatusCode != VopStatusCode.CloseMatch && !String.IsNullOrEmpty(sCloseMatchName))
            {
                throw new ArgumentException("A " + sCloseMatchName + " may only be provided with status CloseMatch");
            }

            // All earlier descriptions are removed. The status always becomes the first comment
            // and the name the second, which matches the order the two getters read.
            aOrderInfo.ClearDescriptions();

            aOrderInfo.AddDescription("Comment", VopStatusCodeExtensions.ToString(nStatusCode));
            // This second comment is added even when the name is null.
            aOrderInfo.AddDescription("Comment", sCloseMatchName);
        }
    }
}
