using Galvira.AppBase;
using Galvira.Printing;

namespace Galvira.FinModel
{
	/// <summary>
	/// Base licence that always grants banking; the browser build swaps in ModelLicenseImpl, which
	/// checks the app licence.
	/// </summary>
	public class ModelLicense
	{
		//////////////////////////////////////// public static members //////////////////////////////////////

		private static ModelLicense g_aLicense;

		public static ModelLicense Singleton
		{
			get
			{
				// Created lazily on first access without locking; the setter lets another
				// implementation replace it.
				if (g_aLicense == null)
				{
					// The choice depends on App.Singleton.DeviceType, so App must be initialised
					// before this is first read.
					if (App.Singleton.DeviceType == AppDeviceType.Browser)
					{
						g_aLicense = new ModelLicenseImpl();
					}
					else
					{
						g_aLicense = new ModelLicense();
					}
				}

				return g_aLicense;
			}
			set { g_aLicense = value; }
		}



		//
		//	Virtual
		//

		public virtual bool HasBankingAccess		{ get { return this.HasBankingLicense; } }
		public virtual bool HasBankingLicense		{ get { return true; } }


		public virtual void AppendNoBankingDocketMessages(OnlineScript aScript)
		{
			aScript.DocketAppend(OnlineDocketIcon.Heading1, Txt.Get("ModelLicense_NoBankingHeading"));
			aScript.DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("ModelLicense_NoBankingMessage"));
		}


		public virtual void ProduceNotifications(Model aModel)
		{
		}

		/// <summary>
		/// No-op here; only subclasses give it meaning.
		/// </summary>
		public virtual void UnlockRSCT()
		{
		}
	}
}
