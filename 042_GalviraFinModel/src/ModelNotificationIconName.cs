/*
 * Maps between ModelNotificationIcon values and the string names used for them, in both
 * directions. GetIcon and GetIconName are inverses for the six named icons. Any other name maps to
 * None, and any other enum value, None included, maps to null.
 */
namespace Galvira.FinModel
{
    /// <summary>
    /// Names for notification icons.
    /// </summary>
    public static class ModelNotificationIconName
    {
        public const string ICONNAME_SEND = "Send";
        public const string ICONNAME_PURCHASE = "Purchase";
        public const string ICONNAME_CALENDAR = "Calendar";
        public const string ICONNAME_WELCOME = "Welcome";
        public const string ICONNAME_IMPORT = "Import";
        public const string ICONNAME_REMITT = "Remitt";

        public static ModelNotificationIcon GetIcon(string sIconName)
        {
            // The string switch matches exactly and case-sensitively, e.g. "send" yields None; a
            // null name also falls to default.
            switch (sIconName)
            {
                case ICONNAME_SEND:
                    // The name and the enum member differ here, e.g. Send maps to SendOrders.
                    return ModelNotificationIcon.SendOrders;
                case ICONNAME_PURCHASE:
                    return ModelNotificationIcon.PurchaseLicense;
                case ICONNAME_CALENDAR:
                    return ModelNotificationIcon.Calendar;
                case ICONNAME_WELCOME:
                    return ModelNotificationIcon.Welcome;
                case ICONNAME_IMPORT:
                    return ModelNotificationIcon.Import;
                case ICONNAME_REMITT:
                    return ModelNotificationIcon.Remitt;
                // None signals an unknown name rather than an error.
                default:
                    return ModelNotificationIcon.None;
            }
        }

        public static string GetIconName(ModelNotificationIcon nIcon)
        {
            switch (nIcon)
            {
                case ModelNotificationIcon.SendOrders:
                    return ICONNAME_SEND;
                case ModelNotificationIcon.PurchaseLicense:
                    return ICONNAME_PURCHASE;
                case ModelNotificationIcon.Calendar:
                    return ICONNAME_CALENDAR;
                case ModelNotificationIcon.Welcome:
                    return ICONNAME_WELCOME;
                case ModelNotificationIcon.Import:
                    return ICONNAME_IMPORT;
                case ModelNotificationIcon.Remitt:
                    return ICONNAME_REMITT;
                // Null marks icons that have no stored name.
                default:
                    return null;
            }
        }
    }
}
