/*
 * Turns a URL request held by the app into a notification. ProduceNotifications fetches the
 * request and, when it is supported, builds a remittance or import notification; otherwise it
 * removes any earlier one. The request itself is the action context, and dismissing the
 * notification sets App.Singleton.UrlRequest to null. Every variant shares one fixed ID, so a new
 * request updates the existing entry.
 */
using System;
using Galvira.AppBase;
using Galvira.Supa;

namespace Galvira.FinModel
{
	public class UrlRequestNotification : ModelNotification
	{
		public const string NOTIFICATIONID = "UrlRequestNotification";

		private UrlRequestNotification(SupaUrlRequest aSupaUrlRequest, string sIconName, string sSubject, string sBodyText)
					: base(NOTIFICATIONID, ModelNotificationAction.UrlRequestAction, aSupaUrlRequest,
							sIconName, ModelNotificationSeverity.Info, sSubject, sBodyText, true, true)
		{
		}

		public static void ProduceNotifications(Model aModel)
		{
			SupaUrlRequest aSupaUrlRequest = SupaUrlRequest.TryGetAppSupaUrlRequest();
			if (aSupaUrlRequest != null && aSupaUrlRequest.IsSupported)
			{
				UrlRequestNotification aNotification = _Create(aModel, aSupaUrlRequest);
				aModel.Notifications.PresentNotification(aNotification);
			}
			else
			{
				// remove stale URL request
				aModel.Notifications.RemoveNotification(NOTIFICATIONID);
			}
		}

		protected override void OnDismissed()
		{
			base.OnDismissed();
			_ClearAppUrlRequest();
		}

		private static UrlRequestNotification _Create(Model aModel, SupaUrlRequest aSupaUrlRequest)
		{
			SupaRecordUriAction nAction = aSupaUrlRequest.Action;
			// Only the Remitt and Import actions produce a notification; other actions return
			// null.
			switch (nAction)
			{
				case SupaRecordUriAction.Remitt:
					return _CreateRemittNotif(aModel, aSupaUrlRequest);

				case SupaRecordUriAction.Import:
					return _CreateImportNotif(aModel, aSupaUrlRequest);

				default:
					break;
			}
			return null;
		}

		private static UrlRequestNotification _CreateRemittNotif(Model aModel, SupaUrlRequest aSupaUrlRequest)
		{
			string sSubject = Txt.Get("UrlRequestNotification_SubjectRemitt");
			// The body starts with the payment's list text as its description, followed by an
			// empty line and the remittance prompt.
			string sBodyText = _GetDescription(aSupaUrlRequest.GetPaymt(aModel));
			sBodyText += Environment.NewLine + Environment.NewLine;
			sBodyText += Txt.Get("UrlRequestNotification_BodyTextRemitt");
			return new UrlRequestNotification(aSupaUrlRequest, "Remitt", sSubject, sBodyText);
		}

		private static UrlRequestNotification _CreateImportNotif(Model aModel, SupaUrlRequest aSupaUrlRequest)
		{
			string sRecordType;
			ModelObject aModelObject;
			SupaRecordType nRecordType = aSupaUrlRequest.RecordType;

			// Each record type selects a localized type name for the subject and the model object
			// to describe. An unknown type returns null.
			switch (nRecordType)
			{
				case SupaRecordType.Paymt:
					sRecordType = Txt.Get("UrlRequestNotification_RecordTypePaymt");
					aModelObject = aSupaUrlRequest.GetPaymt(aModel);
					break;
				case SupaRecordType.Payee:
					sRecordType = Txt.Get("UrlRequestNotification_RecordTypePayee");
					aModelObject = aSupaUrlRequest.GetPayee(aModel);
					break;
				case SupaRecordType.Payer:
					sRecordType = Txt.Get("UrlRequestNotification_RecordTypePayer");
					aModelObject = aSupaUrlRequest.GetPayer(aModel);
					break;
				case SupaRecordType.Ntry:
					sRecordType = Txt.Get("UrlRequestNotification_RecordTypeNtry");
					aModelObject = aSupaUrlRequest.GetStmtEntry(aModel);
					break;
				case SupaRecordType.Invc:
					sRecordType = Txt.Get("UrlRequestNotification_RecordTypeInvc");
					aModelObject = aSupaUrlRequest.GetInvoice(aModel);
					break;

				default:
					return null;
			}
			// Example: for a payee, the subject is the import heading, a space, and then the payee
			// type name.
			string sSubject = Txt.Get("UrlRequestNotification_SubjectImport") + " " + sRecordType;
			string sBodyText = _GetDescription(aModelObject);
			sBodyText += Environment.NewLine + Environment.NewLine;
			sBodyText += Txt.Get("UrlRequestNotification_BodyTextImport");
			return new UrlRequestNotification(aSupaUrlRequest, "ToolImport", sSubject, sBodyText);
		}

		private static string _GetDescription(ModelObject aModelObject)
		{
			// Reads the object's ListText table value and casts it to string, so the object must
			// not be null.
			return (string)aModelObject.GetTableValue("ListText");
		}

		private static void _ClearAppUrlRequest()
		{
			App.Singleton.UrlRequest = null;
		}
	}
}
