using System;
using System.Collections.Generic;
using System.Text;

using Galvira.AppBase;
using Galvira.SubFileSystem;

namespace Galvira.FinModel
{
	/// <summary>
	/// Marks a disclosure as read in the open model, or keeps the request in app settings for up to
	/// one day until the matching wallet file is opened.
	/// </summary>
	public static class ModelDisclosures
	{
		#region PUBLIC

		public static void MarkAsRead(int nWalletOID, int nObjectOID)
		{
			//
			// If there is no active session, store a pending request to be processed later
			//
			if (ModelSession.Singleton == null)
			{
				_PendingMarkAsRead(nWalletOID, nObjectOID);
				return;
			}

			var aModel = ModelSession.Singleton.Model;

			//
			// If the request is for a different Model, store a pending request to be processed later
			//
			int nCurrentWalletOID = GetWalletOID(aModel.WalletFile);
			if (nWalletOID != nCurrentWalletOID)
			{
				_PendingMarkAsRead(nWalletOID, nObjectOID);
				return;
			}

			aModel.MarkAsRead(nObjectOID);
		}

		/// <summary>
		/// Applies the stored marks that belong to the model just opened. Marks for other wallets
		/// stay stored. Expired marks are already dropped on load, and the save then rewrites the
		/// setting without them.
		/// </summary>
		public static void DissolvePendingMarkAsRead(Model aModel)
		{
			var vPendingMarks = _LoadPendingMarks();

			//
			// Mark all applicable wallet disclosures as read
			//
			int nWalletOID = GetWalletOID(aModel.WalletFile);
			int i = 0;
			// i advances only when nothing was removed, because RemoveAt shifts the next item into
			// slot i.
			while (i < vPendingMarks.Count)
			{
				var aPendingMark = vPendingMarks[i];
				if (nWalletOID == aPendingMark.WalletOID)
				{
					aModel.MarkAsRead(aPendingMark.ObjectOID);

					vPendingMarks.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			_SavePendingMarks(vPendingMarks);
		}

		/// <summary>
		/// Only 32 bits of the GUID are kept, so two different wallet files can share a wallet OID.
		/// </summary>
		public static int GetWalletOID(SubFile aSubFile)
		{
			// Returns the first four bytes of the Wallet file GUID converted to an int
			return BitConverter.ToInt32(aSubFile.FileGuid.ToByteArray(), 0);
		}

		#endregion

		#region PRIVATE

		private static void _PendingMarkAsRead(int nWalletOID, int nObjectOID)
		{
			const int PENDING_MARK_MAX_DAYS = 1;
			// 86400 seconds per day, so a stamp of 1000 expires at 87400.
			int nExpires = SubUtil.GetTimeStamp() + (86400 * PENDING_MARK_MAX_DAYS);

			var vPendingMarks = _LoadPendingMarks();
			var aPendingMark = _FindPendingMark(vPendingMarks, nWalletOID, nObjectOID);
			if (aPendingMark == null)
			{
				aPendingMark = new PendingMark();
				aPendingMark.WalletOID = nWalletOID;
				aPendingMark.ObjectOID = nObjectOID;
				aPendingMark.Expires = nExpires;
				vPendingMarks.Add(aPendingMark);
			}
			else
			{
				// A repeated request only extends the expiry and never adds a duplicate entry.
				aPendingMark.Expires = nExpires; // update
			}

			_SavePendingMarks(vPendingMarks);
		}

		private const string SETTING_PENDINGMARKS = "ModelDisclosures_PendingMarks";

		/// <summary>
		/// The stored format is "wallet:object:expires" entries joined by '+'. Entries with the
		/// wrong number of parts or non-integer parts are skipped silently.
		/// </summary>
		private static List<PendingMark> _LoadPendingMarks()
		{
			var vPendingMarks = new List<PendingMark>();

			string sSetting = App.Singleton.Settings.GetValue(SETTING_PENDINGMARKS);
			if (!string.IsNullOrEmpty(sSetting))
			{
				int nTimeStamp = SubUtil.GetTimeStamp();

				foreach (string sPendingMark in sSetting.Split('+'))
				{
					var as2 = sPendingMark.Split(':');
					if (as2.Length == 3)
					{
						var aPendingMark = new PendingMark();
						if (
							int.TryParse(as2[0], out aPendingMark.WalletOID) &&
							int.TryParse(as2[1], out aPendingMark.ObjectOID) &&
							int.TryParse(as2[2], out aPendingMark.Expires)
							)
						{
							// Only add pending marks that have not expired
							if (aPendingMark.Expires > nTimeStamp)
							{
								vPendingMarks.Add(aPendingMark);
							}
						}
					}
				}
			}

			return vPendingMarks;
		}

		private static void _SavePendingMarks(List<PendingMark> vPendingMarks)
		{
			// An empty list deletes the setting instead of storing an empty string.
			if (vPendingMarks.Count == 0)
			{
				App.Singleton.Settings.DeleteValue(SETTING_PENDINGMARKS);
			}
			else
			{
				var aBuilder = new StringBuilder();
				foreach (var aPendingMark in vPendingMarks)
				{
					if (aBuilder.Length > 0)
					{
						aBuilder.Append('+');
					}
					aBuilder.Append(aPendingMark.WalletOID);
					aBuilder.Append(':');
					aBuilder.Append(aPendingMark.ObjectOID);
					aBuilder.Append(':');
					aBuilder.Append(aPendingMark.Expires);
				}
				
				App.Singleton.Settings.SetValue(SETTING_PENDINGMARKS, aBuilder.ToString());
			}
		}

		private static PendingMark _FindPendingMark(List<PendingMark> vPendingMarks, int nWalletOID, int nObjectOID)
		{
			foreach (PendingMark aPendingMark in vPendingMarks)
			{
				if (aPendingMark.WalletOID == nWalletOID && aPendingMark.ObjectOID == nObjectOID)
				{
					return aPendingMark;
				}
			}

			return null;
		}

		private class PendingMark
		{
			//
			// The Wallet this applies to
			//
			public int WalletOID;

			//
			// The object / disclosure that should be marked as read
			//
			public int ObjectOID;

			//
			// Time stamp in seconds, after which this pending mark may be deleted
			//
			public int Expires;
		}

		#endregion
	}
}
