using System.Diagnostics.Contracts;

namespace Galvira.VisionML
{
    /// <summary>
    /// Static class to be used to connect a device-specific implementation to shared code
    /// </summary>
    public static class QRService
    {
        private static IQRRecog g_aQrSingleton;

        /// <summary>
        /// Singleton instance of the <see cref="IQRRecog"/> interface for the current device 
        /// </summary>
        public static IQRRecog Singleton { get { return g_aQrSingleton; } }

        /// <summary>
        /// Store a device-specific <see cref="IQRRecog"/> instance in the service
        /// </summary>
        /// <param name="aQRService"></param>
        public static void SetQRService(IQRRecog aQRService)
        {
            // Replaces any earlier instance; Singleton stays null until this is called.
            g_aQrSingleton = aQRService;
        }
    }
}
