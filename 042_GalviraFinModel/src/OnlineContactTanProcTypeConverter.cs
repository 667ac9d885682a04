/*
 * Maps each TAN procedure type to a fixed tag name that spells the enum member's name; any other
 * value yields null.
 */
using Galvira.FinTS;

namespace Galvira.FinModel
{
	public static class OnlineContactTanProcTypeConverter
	{
		public static string GetTagName(OnlineContactTanProcType nTanProcType)
		{
			// Remains null for values not listed in the switch, so callers must handle a missing
			// tag name.
			string sTanProcType = null;
			switch (nTanProcType)
			{
				case OnlineContactTanProcType.TanList:
					sTanProcType = "TanList";
					break;

				case OnlineContactTanProcType.TanGenerator:
					sTanProcType = "TanGenerator";
					break;

				case OnlineContactTanProcType.ChipTan:
					sTanProcType = "ChipTan";
					break;

				case OnlineContactTanProcType.MobileTan:
					sTanProcType = "MobileTan";
					break;

				case OnlineContactTanProcType.PushTan:
					sTanProcType = "PushTan";
					break;

				case OnlineContactTanProcType.PhotoTan:
					sTanProcType = "PhotoTan";
					break;

				case OnlineContactTanProcType.BestSign:
					sTanProcType = "BestSign";
					break;
			}
			return sTanProcType;
		}
	}
}
