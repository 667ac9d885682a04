using System;

namespace Galvira.Sepa
{
    /// <summary>
    /// Provides extension methods for SEPA Status and Reason Information.
    /// </summary>
    public static class SepaStatusAndReasonInformationExtensions
    {
        /// <summary>
        /// Returns the status code.
        /// </summary>
        public static SepaStatusCode GetStatusCode(this ISepaStatusAndReasonInformation aStsRsnInf)
        {
            if (aStsRsnInf == null) throw new ArgumentNullException(nameof(aStsRsnInf));

            return SepaStatusCodeExtensions.FromString(aStsRsnInf.Status);
        }

        /// <summary>
        /// Returns the status reason information.
        /// </summary>
        public static SepaStatusReasonInformation GetReasonInformation(this ISepaStatusAndReasonInformation aStsRsnInf)
        {
            if (aStsRsnInf == null) throw new ArgumentNullException(nameof(aStsRsnInf));

            // Only the first reason entry is returned. Null is returned when there are none; a
            // null list would throw.
            if (aStsRsnInf.StatusReasonInformations.Count >= 1)
                return aStsRsnInf.StatusReasonInformations[0];

            return null;
        }
    }
}
