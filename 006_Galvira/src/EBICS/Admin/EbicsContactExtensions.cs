// EbicsContactExtensions, finding a contact again by its GUID after the folder reloaded.
namespace Galvira.EBICS.Admin
{
	using System;
	using System.Collections.Generic;

	//----------------------------------------------------------------------------------------
	internal static class EbicsContactExtensions
	{
		/// <summary>The contact with the GUID, or null.</summary>
		public static EbicsContact FindByGuid(this IEnumerable<EbicsContact> vContacts, Guid tContactGuid)
		{
			if (vContacts == null) return null;
			foreach (EbicsContact aContact in vContacts)
			{
				if (aContact.ContactGuid == tContactGuid) return aContact;
			}
			return null;
		}
	}
}
