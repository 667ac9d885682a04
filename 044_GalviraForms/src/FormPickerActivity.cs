/*
 * Declares a delegate type that receives an Activity and an arbitrary object.
 */
using Android.App;

namespace Galvira.Forms
    {
    public delegate void FormActivityPrintDelegate(Activity aActivity, object aObject);
    }
