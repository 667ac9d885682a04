// Helper, the assertion the EBICS classes use on their static members.
namespace Galvira.EBICS
{
	using System;
	using System.Diagnostics;

	//----------------------------------------------------------------------------------------
	internal static class Helper
	{
		[Conditional("DEBUG")]
		public static void AssertNotNull(object aObject)
		{
			Debug.Assert(aObject != null);
		}
	}
}
