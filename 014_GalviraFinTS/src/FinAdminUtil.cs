/*
 * Works out which RDH and RAH security profiles can be offered, and also holds key-file dialog
 * filters and a default contact folder. GetProfiles turns the medium's own profiles into a bit set
 * through _GetRdhBits and _GetRdhBit and intersects it with the requested set. It then narrows the
 * set by the user authentication key's length and certificate type, and by the medium's maximum
 * key length. _GetProfiles turns the remaining bits back into FinSecurityProfile objects.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Galvira.Json;

namespace Galvira.FinTS
{
	public static class FinAdminUtil
	{
		#region CONSTANTS

		public static readonly string KEYFILE_OPENDIALOGFILTER = Txt.Format("FinAdminUtil_OpenDialogFilter", @"(*.rdh2;*.rdh;*.key;*.siz;*.fst)|*.rdh2;*.rdh;*.key;*.siz;*.fst");
		public static readonly string KEYFILE_SAVEDIALOGFILTER = Txt.Format("FinAdminUtil_SaveDialogFilter", @"(*.rdh2)|*.rdh2");
		/// <summary>
		/// Refers to the same string instance as KEYFILE_SAVEDIALOGFILTER.
		/// </summary>
		public static readonly string KEYFILE_SAFEDIALOGFILTER = KEYFILE_SAVEDIALOGFILTER;
		public const string KEYFILE_DEFAULTEXT = "rdh2";

		#endregion

		#region CTOR

		private static FinContactFolder g_aDefaultFolder = null;
		public static FinContactFolder DefaultFolder
		{
			get
			{
				// On first read, combines the ApplicationData path with Galvira/FinTS, creates
				// that directory if needed, and caches the folder for every later call.
				if (g_aDefaultFolder == null)
				{
					string sPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					string sSubsPath = Path.Combine(sPath, "Galvira" + Path.DirectorySeparatorChar + "FinTS");
					Directory.CreateDirectory(sSubsPath);
					g_aDefaultFolder = new FinContactFolder(sSubsPath, null);
				}
				return g_aDefaultFolder;
			}
		}
		#endregion

		#region STATICS

		public static FinSecurityProfile[] GetProfiles(IFinSecurityMedia aSecMedia, FinContact aContact = null, FinBanksRdhVersionSet nRdhSet = FinBanksRdhVersionSet.All)
		{
			if (aSecMedia != null)
			{
				// Only versions listed among the medium's own profiles survive this intersection
				// with the requested set.
				var nBankSupp = _GetRdhBits(aSecMedia.SecurityProfiles);
				nRdhSet &= nBankSupp;
				// Narrowing by key is done only when a contact is given and the medium is already
				// authenticated; otherwise only the medium-wide limits below apply.
				if ((aContact != null) && aSecMedia.State == FinSecurityMediaState.Authenticated)
				{
					var aAuthKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
					if (aAuthKey != null)
					{
						int nKeyLength = aAuthKey.KeyLength;
						// For example, a key length of 160 leaves at most RDH2 to RDH5. Lengths
						// from 97 to 127 and above 512 match no branch, so the length does not
						// narrow the set.
						if (nKeyLength <= 96)
							nRdhSet &= FinBanksRdhVersionSet.RDH1;
						else if ((nKeyLength >= 128) && (nKeyLength < 192))
							nRdhSet &= (FinBanksRdhVersionSet.RDH2
										| FinBanksRdhVersionSet.RDH3
										| FinBanksRdhVersionSet.RDH4
										| FinBanksRdhVersionSet.RDH5);
						else if ((nKeyLength >= 192) && (nKeyLength <= 256))
							nRdhSet &= (FinBanksRdhVersionSet.RDH2
										| FinBanksRdhVersionSet.RDH3
										| FinBanksRdhVersionSet.RDH4
										| FinBanksRdhVersionSet.RDH5
										| FinBanksRdhVersionSet.RDH6
										| FinBanksRdhVersionSet.RDH7
										| FinBanksRdhVersionSet.RDH8
										| FinBanksRdhVersionSet.RDH9
										| FinBanksRdhVersionSet.RDH10
										| FinBanksRdhVersionSet.RAH7
										| FinBanksRdhVersionSet.RAH9
										| FinBanksRdhVersionSet.RAH10);

						else if ((nKeyLength > 256) && (nKeyLength <= 512))
							nRdhSet &= (FinBanksRdhVersionSet.RDH6
										| FinBanksRdhVersionSet.RDH7
										| FinBanksRdhVersionSet.RDH8
										| FinBanksRdhVersionSet.RDH9
										| FinBanksRdhVersionSet.RDH10
										| FinBanksRdhVersionSet.RAH7
										| FinBanksRdhVersionSet.RAH9
										| FinBanksRdhVersionSet.RAH10);

						// Certificate type 0 removes RDH3, RDH4, RDH6, RDH7 and RAH7 from whatever
						// is left.
						if (aAuthKey.CertificateType == 0)
							nRdhSet &= ~(FinBanksRdhVersionSet.RDH3
										| FinBanksRdhVersionSet.RDH4
										| FinBanksRdhVersionSet.RDH6
										| FinBanksRdhVersionSet.RDH7
										| FinBanksRdhVersionSet.RAH7);
						// With certificate type 3, the set shrinks to RDH6, RDH7 and RAH7 only if
						// at least one of them is still present; otherwise it stays as it is.
						if ((aAuthKey.CertificateType == 3) && (nRdhSet & (FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RAH7)) != 0)
							nRdhSet &= FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RAH7;
					}
				}

				int nMaxKeyLen = aSecMedia.MaxKeyLength;
				// Caps the set by the medium's maximum key length: below 128 only RDH1 remains,
				// 128 to 191 allows RDH1 to RDH5, and 192 or more adds no limit.
				if (nMaxKeyLen < 128)
					nRdhSet &= FinBanksRdhVersionSet.RDH1;
				else if (nMaxKeyLen < 192)
					nRdhSet &= (FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5);
			}

			// When aSecMedia is null, the requested set is converted without any filtering.
			return _GetProfiles(nRdhSet);
		}

		private static FinSecurityProfile[] _GetProfiles(FinBanksRdhVersionSet nRdhSet)
		{
			var vProfiles = new List<FinSecurityProfile>(16);
			// Tests single bits from 0x8000 down to 1, so profiles come out in descending bit
			// order; set bits without a matching case add nothing.
			for (int nBit = 0x8000; nBit != 0; nBit >>= 1)
			{
				if ((nRdhSet & (FinBanksRdhVersionSet)nBit) != 0)
				{
					switch ((FinBanksRdhVersionSet)nBit)
					{
						case FinBanksRdhVersionSet.RDH1:
							vProfiles.Add(new FinSecurityProfile("RDH", 1));
							break;
						case FinBanksRdhVersionSet.RDH2:
							vProfiles.Add(new FinSecurityProfile("RDH", 2));
							break;
						case FinBanksRdhVersionSet.RDH3:
							vProfiles.Add(new FinSecurityProfile("RDH", 3));
							break;
						case FinBanksRdhVersionSet.RDH4:
							vProfiles.Add(new FinSecurityProfile("RDH", 4));
							break;
						case FinBanksRdhVersionSet.RDH5:
							vProfiles.Add(new FinSecurityProfile("RDH", 5));
							break;
						case FinBanksRdhVersionSet.RDH6:
							vProfiles.Add(new FinSecurityProfile("RDH", 6));
							break;
						case FinBanksRdhVersionSet.RDH7:
							vProfiles.Add(new FinSecurityProfile("RDH", 7));
							break;
						case FinBanksRdhVersionSet.RDH8:
							vProfiles.Add(new FinSecurityProfile("RDH", 8));
							break;
						case FinBanksRdhVersionSet.RDH9:
							vProfiles.Add(new FinSecurityProfile("RDH", 9));
							break;
						case FinBanksRdhVersionSet.RDH10:
							vProfiles.Add(new FinSecurityProfile("RDH", 10));
							break;
						case FinBanksRdhVersionSet.RAH7:
							vProfiles.Add(new FinSecurityProfile("RAH", 7));
							break;
						case FinBanksRdhVersionSet.RAH9:
							vProfiles.Add(new FinSecurityProfile("RAH", 9));
							break;
						case FinBanksRdhVersionSet.RAH10:
							vProfiles.Add(new FinSecurityProfile("RAH", 10));
							break;
						default:
							break;
					}
				}
			}
			return vProfiles.ToArray();
		}
		private static FinBanksRdhVersionSet _GetRdhBits(FinSecurityProfile[] vProfiles)
		{
			FinBanksRdhVersionSet nRdhBits = FinBanksRdhVersionSet.None;
			// An empty profile array leaves the result at None.
			foreach (var aProfile in vProfiles)
				nRdhBits |= _GetRdhBit(aProfile);

			return nRdhBits;
		}
		private static FinBanksRdhVersionSet _GetRdhBit(FinSecurityProfile aProfile)
		{
			if (aProfile.SecurityProcCode == "RDH")
				return (FinBanksRdhVersionSet)(1 << (aProfile.SecurityProcVersion - 1));
			else if (aProfile.SecurityProcCode == "RAH")
			{
				switch (aProfile.SecurityProcVersion)
				{
					case 7:
						return FinBanksRdhVersionSet.RAH7;
					case 9:
						return FinBanksRdhVersionSet.RAH9;
					case 10:
						return FinBanksRdhVersionSet.RAH10;
				}
			}
			// Any other code, or an RAH version other than 7, 9 or 10, contributes no bit.
			return FinBanksRdhVersionSet.None;
		}
		#endregion
	}
}
