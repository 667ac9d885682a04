/*
 * Lists the states the start activity can be in. Null is declared first, so it is the zero value
 * that a default or unset field of this enum type holds.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Fragment.App;

using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Forms;

namespace Galvira.SuperWallet
{
	enum StartActivityState
	{
		// The valid states for this activity
		Null,
		Starting,
		List,
		Error,
		WaitPermission,
		FailPermission,
		About
	}
}
