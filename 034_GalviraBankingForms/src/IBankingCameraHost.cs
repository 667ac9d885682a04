using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Forms check CanGrabQR or CanGrabPhoto before calling the matching start method.
    /// </summary>
    public interface IBankingCameraHost
    {
        // Callback methods for GrabQRControl and GrabPhotoControl to allow opening it multiple times.
        bool CanGrabQR { get; }
        void StartGrabQR();
        void StartGrabPayeeQR();

        bool CanGrabPhoto { get; }
        void StartGrabPhoto();
        void StartGrabPayeePhoto();
    }
}
