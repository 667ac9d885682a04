/*
 * Gathers the string names of the form icons in one place, plus fixed settings for the icon
 * resource file. Those settings are the file name, a monochrome flag and a 24 by 24 size. Two
 * overloads of GetIconName map wizard buttons and accessory kinds to these names. Callers get null
 * where no icon applies.
 */
using System;
using Galvira.AppBase;

namespace Galvira.Forms
{
	/// <summary>
	/// Shared names for form icon resources.
	/// </summary>
	public static class FormIconNames
	{
		/// <summary>
		/// These are const values, so C# copies them into each calling assembly at compile time;
		/// changing one needs those callers rebuilt.
		/// </summary>
		public const string FILENAME = "FormImages.bin";
		public const bool MONOCHROME = true;
		public const int ICONWIDTH = 24;
		public const int ICONHEIGHT = 24;

		/// <summary>
		/// The status names use lower case with underscores, unlike the rest. Each string is used
		/// as given, so keep the exact spelling.
		/// </summary>
		public const string STATUS_SUCCESS = "status_success";
		public const string STATUS_INFO = "status_info";
		public const string STATUS_WARN = "status_warn";
		public const string STATUS_FAIL = "status_fail";
		public const string ALERT_INVALID = "AlertInvalid";
		public const string ALERT_MANDATORY = "AlertMandatory";
		public const string WIZARD_BACK = "WizardBack";
		public const string WIZARD_CANCEL = "WizardCancel";
		public const string WIZARD_FINISH = "WizardFinish";
		public const string WIZARD_NEXT = "WizardNext";
		public const string ACCESSORY_ACTION = "AccessoryAction";
		public const string ACCESSORY_CALENDAR = "AccessoryCalendar";
		public const string ACCESSORY_COPY = "AccessoryCopy";
		public const string ACCESSORY_DROPDOWN = "AccessoryDropDown";
		public const string ACCESSORY_INFO = "AccessoryInfo";
		/// <summary>
		/// ACCESSORY_MENU and FORM_MENU below hold the same string, so both name one icon.
		/// </summary>
		public const string ACCESSORY_MENU = "AccessoryMenu";
		public const string ACCESSORY_RANDOM = "AccessoryRandom";

		public const string ACTION_BULLET = "ActionBullet";
		public const string ACTION_FAIL = "ActionFail";
		public const string ACTION_INFO = "ActionInfo";
		public const string ACTION_SUCCESS = "ActionSuccess";
		public const string ACTION_WARN = "ActionWarn";

		public const string CHEVRON_DOWN = "ChevronDown";
		public const string CHEVRON_LEFT = "ChevronLeft";
		public const string CHEVRON_RIGHT = "ChevronRight";
		public const string CHEVRON_UP = "ChevronUp";

		public const string FORM_ADD = "FormAdd";
		public const string FORM_BACK = "FormBack";
		public const string FORM_CAMERA = "FormCamera";
		public const string FORM_CANCEL = "FormCancel";
		public const string FORM_CLOUD = "FormCloud";
		public const string FORM_COPY = "FormCopy";
		public const string FORM_DELETE = "FormDelete";
		public const string FORM_DUPLICATE = "FormDuplicate";
		public const string FORM_EDIT = "FormEdit";
		public const string FORM_HELP = "FormHelp";
		public const string FORM_NEXT = "FormNext";
		/// <summary>
		/// The value starts with Accessory rather than Form and equals ACCESSORY_MENU.
		/// </summary>
		public const string FORM_MENU = "AccessoryMenu";
		public const string FORM_OK = "FormOK";
		public const string FORM_PASTE = "FormPaste";
		public const string FORM_PRINT = "FormPrint";


		// Methods
		public static string GetIconName( FormWizardButton nWizardButton )
		{
			// Any wizard button not listed here gets null, meaning no icon.
			switch ( nWizardButton )
			{
			case FormWizardButton.Back:
				return WIZARD_BACK;

			case FormWizardButton.Cancel:
				return WIZARD_CANCEL;

			case FormWizardButton.Finish:
				return WIZARD_FINISH;

			case FormWizardButton.Next:
				return WIZARD_NEXT;

			default:
				return null;
			}
		}

		/// <summary>
		/// Menu maps to FORM_MENU, which is the same string as ACCESSORY_MENU, and Edit borrows
		/// FORM_EDIT. None gives null. Any other value falls through to the drop-down icon rather
		/// than null, unlike the wizard overload above.
		/// </summary>
		public static string GetIconName( FormAccessory nAccessory )
		{
			switch ( nAccessory )
			{
			case FormAccessory.Action:
				return ACCESSORY_ACTION;

			case FormAccessory.Copy:
				return ACCESSORY_COPY;

			case FormAccessory.DropDown:
				return ACCESSORY_DROPDOWN;

			case FormAccessory.Info:
				return ACCESSORY_INFO;

			case FormAccessory.Menu:
				return FORM_MENU;

			case FormAccessory.Random:
				return ACCESSORY_RANDOM;

			case FormAccessory.Edit:
				return FORM_EDIT;

			case FormAccessory.None:
				return null;

			default:
				return ACCESSORY_DROPDOWN;
			}
		}
	}
}
