using System;
using System.Windows;

using Microsoft.Win32;

using Galvira.AppBase;

namespace Galvira.Banking
{
	class TopBankingUpdate
	{
		public static string GetPlatformRecommendation()
		{
			App aApp = App.Singleton;
			string sRec = null;

			// Version 6.1 is the threshold checked below; anything older gets the Windows
			// recommendation.
			Version aVersion = Environment.OSVersion.Version;

			if( ( aVersion.Major < 6 ) || ( ( aVersion.Major == 6 ) && ( aVersion.Minor < 1 ) ) )
			{
				// windows versions earlier than 7 do not support TLS 1.1 or higher, so add recommendation
				sRec = Txt.Format("TopBankingUpdate_WindowsRecommendation", aApp.Manifest.AppFullName);
			}
			else
			{
				int nRelease = AppUpdate.GetDotNetRelease();

				// Below this release number the .NET recommendation is returned; null means no
				// recommendation.
				if( nRelease < 394254 )
				{
					// prompt for update to dot net 4.6.1 to ensure that newer protocols (TLS 1.2) are supported
					sRec = Txt.Format("TopBankingUpdate_DotNetVersionRecommendation", aApp.Manifest.AppFullName);
				}
			}

			return sRec;
		}
	}
}
