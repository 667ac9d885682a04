using System;
using System.Xml;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	/// <summary>
	/// Verwaltet die Liste der Aufträge.
	/// </summary>
	///
	public class Outbox : ModelCollection
	{
		/// <summary>
		/// Wird abgewickelt, wenn ein Auftrag eingestellt wird.
		/// </summary>
		///
		public event OutboxOrderEventHandler OrderPosted;

		/// <summary>
		/// This maps each state to the orders currently in it, so counts and lists by state need no
		/// scan of the whole outbox. Every state change must pass through NotifyChangeState, and
		/// every add or remove through OnObjectAdded or OnObjectRemoved, or the index drifts from
		/// the collection.
		/// </summary>
		private IDictionary<OutboxOrderState, ModelObjectCache<OutboxOrder>> m_vOrderStateIndex = 
			new Dictionary<OutboxOrderState, ModelObjectCache<OutboxOrder>>();
		
		internal Outbox(Model aModel) :
			base(aModel, aModel)
		{
		}

		/// <summary>
		/// Gibt die Zahl der aktiven Aufträge zurück.
		/// </summary>
		/// 
		public int ActiveCount
		{
			get
			{
				return CountOrders(OutboxOrderState.Active);
			}
		}

		/// <summary>
		/// Gibt an, ob es aktive Aufträge gibt.
		/// </summary>
		///
		public bool HaveActiveOrders
		{
			get
			{
				return (ActiveCount > 0);
			}
		}

		/// <summary>
		/// Gibt alle aktiven Aufträge zurück.
		/// </summary>
		///
		public OutboxOrder[] GetActiveOrders()
		{
			return this.SelectOrders(OutboxOrderState.Active);
		}

		/// <summary>
		/// Gibt Aufträge nach Status zurück.
		/// </summary>
		///
		public OutboxOrder[] SelectOrders(OutboxOrderState nState)
		{
			ModelObjectCache<OutboxOrder> vOrders = _GetStateIndex(nState);
				
			return vOrders.ToArray();
		}

		/// <summary>
		/// Gibt die Zahl der Aufträge nach Status zurück.
		/// </summary>
		///
		public int CountOrders(OutboxOrderState nState)
		{
			ModelObjectCache<OutboxOrder> vOrders = _GetStateIndex(nState);
			
			return vOrders.Count;
		}

		/// <summary>
		/// Gibt alle Konten zurück, mit denen Aufträge verbunden sind.
		/// </summary>
		/// 
		public Acct[] SelectOrderAccts(OutboxOrderState nState)
		{
			OutboxOrder[] vOrders = this.SelectOrders(nState);
			HashSet<Acct> vAccts = new HashSet<Acct>();

			foreach (OutboxOrder aOrder in vOrders)
			{
				Acct aOrderAcct = aOrder.OrderAcct;

				if (aOrderAcct != null)
				{
					vAccts.Add(aOrderAcct);
				}
			}

			// The order of the accounts follows the HashSet and is not defined. An account linked
			// to several orders appears only once.
			Acct[] vOrderAccts = new Acct[vAccts.Count];

			vAccts.CopyTo(vOrderAccts);

			return vOrderAccts;
		}
		
		/// <summary>
		/// Gibt an, ob es neue Nachrichten zu Aufträgen gibt.
		/// </summary>
		/// 
		public bool NewProtocolEntries
		{
			get
			{
				foreach (OutboxOrder aOrder in this)
				{
					if (aOrder.NewProtocolEntries)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gibt den Auftrag mit dem angegebenen Index zurück.
		/// </summary>
		///
		public OutboxOrder OutboxOrderAt(int nIndex)
		{
			return (OutboxOrder)ObjectAt(nIndex);
		}

		/// <summary>
		/// Stellt einen neuen Auftrag in die Outbox ein.
		/// </summary>
		/// 
		public void PostOrder(OutboxOrder aOrder)
		{
			// The time and the Active state are set before Add, so the index puts the order under
			// Active and listeners see the final values.
			aOrder.SetSubmittedDateTime(DateTime.Now);
			aOrder.SetState(OutboxOrderState.Active);
			
			Add(aOrder);

			OnOrderPosted(new OutboxOrderEventArgs(aOrder));
		}

		/// <summary>
		/// Löscht den angegebenen Auftrag aus der Outbox.
		/// </summary>
		/// 
		public void DeleteOrder(OutboxOrder aOrder)
		{
			DeleteOrders(new ModelObjectList(aOrder));
		}

		/// <summary>
		/// Löscht die angegebenen Aufträge aus der Outbox.
		/// </summary>
		/// 
		public void DeleteOrders(ModelObjectList vOrders)
		{
			if (vOrders.Count == 0)
			{
				return;
			}

			List<ModelCollection> vUpdateCollections = new List<ModelCollection>();

			void __OutboxNotify(Acct aNotifyAcct, OutboxOrder aNotifyOrder)
			{
				switch (aNotifyOrder.OrderType)
				{
					case OutboxOrderType.SepaSetupStandingOrder:
					case OutboxOrderType.SepaModifyStandingOrder:
					case OutboxOrderType.SepaCancelStandingOrder:
					case OutboxOrderType.SepaSetupStandingDirDeb:
					case OutboxOrderType.SepaModifyStandingDirDeb:
					case OutboxOrderType.SepaCancelStandingDirDeb:
						{
							AcctStos aStos = aNotifyAcct.Stos;

							if (aStos != null)
							{
								vUpdateCollections.Add(aStos);
								aStos.BeginUpdate();
								aStos.OutboxNotify(aNotifyOrder);
							}
						}

						break;

					case OutboxOrderType.PayCheckSign:
					case OutboxOrderType.PayCheckCancel:
						{
							AcctPayChecks aPayChecks = aNotifyAcct.PayChecks;

							if (aPayChecks != null)
							{
								vUpdateCollections.Add(aPayChecks);
								aPayChecks.BeginUpdate();
								aPayChecks.OutboxNotify(aNotifyOrder);
							}
						}

						break;

					case OutboxOrderType.SepaCancelPostdatedSingRemitt:
					case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
					case OutboxOrderType.MultIntRemitt:
					case OutboxOrderType.SepaReclassification:
					// Cancellations of postdated payments, multiple transfers, reclassifications
					// and every type not listed go to the account's payment list.
					default:
						{
							AcctPaymts aPaymts = aNotifyAcct.Paymts;

							if (aPaymts != null)
							{
								vUpdateCollections.Add(aPaymts);
								aPaymts.BeginUpdate();
								aPaymts.OutboxNotify(aNotifyOrder);
							}
						}

						break;
				}
			}

			// Orders leave the collection before their state becomes Deleted, so OnObjectRemoved
			// takes them out of the index under their current state. If the state changed first,
			// the index would be looked up under Deleted and the old entry would stay behind.
			RemoveList(vOrders);

			foreach (OutboxOrder aOrderToDelete in vOrders)
			{
				aOrderToDelete.SetState(OutboxOrderState.Deleted);
				aOrderToDelete.DeleteOrderData();

				Acct aOrderAcct = aOrderToDelete.OrderAcct;

				if (aOrderAcct != null)
				{
					// An order can notify both its order account and its remitted account. When
					// both are the same account, that account is notified twice.
					__OutboxNotify(aOrderAcct, aOrderToDelete);
				}

				Acct aRemittedAcct = aOrderToDelete.RemittedAcct;

				if (aRemittedAcct != null)
				{
					__OutboxNotify(aRemittedAcct, aOrderToDelete);
				}
			}

			// EndUpdate runs only after every order has been processed, so each account collection
			// raises its change once for the whole batch. An account collection that is notified
			// more than once is added to the list and begun again each time, and each of those
			// entries gets its own EndUpdate here.
			foreach (ModelCollection vUpdateCollection in vUpdateCollections)
			{
				vUpdateCollection.EndUpdate();
			}
		}

		/// <summary>
		/// Sucht den Auftrag mit der angegebenen OID.
		/// </summary>
		/// 
		public OutboxOrder FindOrder(int nOutboxOID)
		{
			return (OutboxOrder)FindObject(nOutboxOID);
		}

		/// <summary>
		/// Orders that were still being sent when the program stopped cannot be known to have
		/// arrived, so they are marked Indeterminate rather than kept as Sending.
		/// </summary>
		internal void FailTransientOrders()
		{
			ModelObjectCache<OutboxOrder> vOrders = _GetStateIndex(OutboxOrderState.Sending);
			// This takes a copy first, because SetState moves each order out of the Sending cache
			// through NotifyChangeState while the loop is running.
			OutboxOrder[] vSendingOrders = vOrders.ToArray();

			foreach (OutboxOrder aOrder in vSendingOrders)
			{
				aOrder.SetState(OutboxOrderState.Indeterminate);
			}
		}

		/// <summary>
		/// Lädt die Auftragsdaten für den gegebenen Auftrag.
		/// </summary>
		///
		public static XmlDocument LoadOrderData(OutboxOrder aOrder)
		{
			XmlDocument xmlDoc = null;
			Stream pStream = null;

			try
			{
				// Datei öffnen

				string sPath = _GetFilePath(aOrder);

				pStream = aOrder.Model.OpenFile(sPath);

				// Dokument laden

				if (pStream != null)
				{
					xmlDoc = new XmlDocument();
					// With no resolver, the stored XML cannot pull in external entities or DTDs
					// while it is loaded.
					xmlDoc.XmlResolver = null;

					xmlDoc.Load(pStream);

					pStream.Dispose();
				}
			}

			catch (Exception aException)
			{
				// Any failure while opening or parsing is logged and reported as null, so a
				// missing or broken data file does not stop the caller. When OpenFile returns
				// null, the result is also null.
				App.Singleton.Logging.Exception(aException, "LoadOrderData");

				xmlDoc = null;
			}

			finally
			{
				if (pStream != null)
				{
					pStream.Dispose();
				}
			}

			return xmlDoc;
		}

		/// <summary>
		/// Speichert die Auftragsdaten für den gegebenen Auftrag.
		/// </summary>
		/// 
		public static void SaveOrderData(OutboxOrder aOrder, XmlDocument xmlDoc)
		{
			string sPath = _GetFilePath(aOrder);

			// The second argument of CreateFile is true, and the existing data file of the order
			// is written over.
			using (Stream pStream = aOrder.Model.CreateFile(sPath, true))
			{
				xmlDoc.Save(pStream);
			}
		}

		/// <summary>
		/// Löscht die Auftragdaten für den gegebenen Auftrag.
		/// </summary>
		/// 
		public static void DeleteOrderData(OutboxOrder aOrder)
		{
			string sPath = _GetFilePath(aOrder);

			aOrder.Model.DeleteFile(sPath);
		}

		/// <summary>
		/// Gibt an, ob diese Komponente geleert werden soll.
		/// </summary>
		/// 
		public bool NeedsPurge
		{
			get
			{
				// The purge is due once the oldest order, as sorted by date, is older than the
				// purge date of the storage period.
				return (MinSortByDate < this.Model.Settings.OutboxStoragePeriod.PurgeDate);
			}
		}

		public void Repair()
		{
			BeginUpdate();

			FailTransientOrders();

			HashSet<string> vSaveDataFileNames = new HashSet<string>();

			// Every file in the data folder starts out as a candidate for deletion. Only names
			// that belong to an order whose StateWithData is set are taken back off the list.
			foreach (string sFileName in this.Model.GetFiles("OutboxData"))
			{
				vSaveDataFileNames.Add(sFileName);
			}

			if (vSaveDataFileNames.Count > 0)
			{
				// Alle Aufträge, die Dateien mit Auftragsdaten haben,
				// aus der Liste der Dateinamen entfernen

				foreach (OutboxOrder aOrder in this)
				{
					// Orders in a state without data keep no claim on their file, so such a file
					// is deleted as an orphan.
					if (aOrder.StateWithData)
					{
						// Zugehörigen Dateinamen bestimmen

						string sFileName = _GetFileName(aOrder);

						// Und aus der Liste streichen

						vSaveDataFileNames.Remove(sFileName);

						// Wenn die Liste leer geworden ist, müssen keine weiteren Prüfungen mehr erfolgen

						if (vSaveDataFileNames.Count == 0)
						{
							break;
						}
					}
				}

				// Alle übrig gebliebenen, nicht-zugeordneten Auftragsdaten-Dateien löschen

				foreach (string sFileName in vSaveDataFileNames)
				{
					// The path must be built the same way as in _GetFilePath, or the delete misses
					// the file.
					string sFilePath = "OutboxData" + Path.DirectorySeparatorChar + sFileName;
					
					this.Model.DeleteFile(sFilePath);
				}
			}

			// Alle Aufträge auf gültige Kontenzuordnungen prüfen

			foreach (OutboxOrder aOrder in this)
			{
				aOrder.RepairOrderAcct();
				aOrder.RepairRemittedAcct();
			}

			EndUpdate();
		}

		/// <summary>
		/// Löscht alle Events, die eine Referenz auf dieses Objekt halten.
		/// </summary>
		/// 
		internal override void KillEvents()
		{
			base.KillEvents();

			OrderPosted = null;
		}

		/// <summary>
		/// Importiert Empfangsbestätigungen / Protokollnachrichten.
		/// </summary>
		/// 
		internal void ImportProtocol(OutboxOrderProtocolEntry[] vProtocol)
		{
			if (vProtocol == null)
			{
				return;
			}

			BeginUpdate();

			for (int i = 0; i < vProtocol.Length; i++)
			{
				OutboxOrderProtocolEntry aProtocolEntry = vProtocol[i];

				OutboxOrder aOrder = _FindOrderByReference(aProtocolEntry.OrderReference);

				if (aOrder != null)
				{
					aOrder.AddProtocolEntry(aProtocolEntry);
				}
			}

			EndUpdate();
		}

		/// <summary>
		/// Passt den Status-Index an den neuen Status des Auftrags an.
		/// </summary>
		/// 
		internal void NotifyChangeState(OutboxOrder aOutboxOrder, OutboxOrderState nOldState)
		{
			_RemoveFromStateIndex(nOldState, aOutboxOrder);
			_AddToStateIndex(aOutboxOrder);
		}

		/// <summary>
		/// Löst das Changed-Event aus.
		/// </summary>
		/// 
		protected override void OnChanged(ModelCollectionChangedEventArgs aArgs)
		{
			base.OnChanged(aArgs);

			OutboxOrdersNotification.ProduceNotifications(this.Model);
			OutboxReceivedNotification.ProduceNotifications(this.Model);
			OutboxProtocolEntriesNotification.ProduceNotifications(this.Model);
		}

		/// <summary>
		/// Löst das CollectionChanged-Event aus.
		/// </summary>
		/// 
		protected override void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
		{
			base.OnCollectionChanged(aArgs);

			PurgeNotification.ProduceNotification(this.Model);
		}

		/// <summary>
		/// Wird abgewickelt, wenn ein Objekt hinzugefügt wurde.
		/// </summary>
		/// 
		protected override void OnObjectAdded(ModelObject aObject)
		{
			_AddToStateIndex((OutboxOrder)aObject);
		}

		/// <summary>
		/// Wird abgewickelt, wenn ein Objekt entfernt wurde.
		/// </summary>
		/// 
		protected override void OnObjectRemoved(ModelObject aObject)
		{
			OutboxOrder aOutboxOrder = (OutboxOrder)aObject;

			_RemoveFromStateIndex(aOutboxOrder.State, aOutboxOrder);
		}

		/// <summary>
		/// Wickelt das OrderPosted-Event ab.
		/// </summary>
		/// 
		protected virtual void OnOrderPosted(OutboxOrderEventArgs aEventArgs)
		{
			if (OrderPosted != null)
			{
				OrderPosted(this, aEventArgs);
			}
		}

		/// <summary>
		/// Lädt ein Outbox-Order aus den Binärdaten.
		/// </summary>
		/// 
		protected override ModelObject OnLoadObject(PersistBinData aBinData)
		{
			OutboxOrder aOrder = new OutboxOrder(Model, aBinData);

			// Loading does not pass through Add, so the loaded order is indexed here directly.
			_AddToStateIndex(aOrder);

			return aOrder;
		}

		private static string _GetFilePath(OutboxOrder aOrder)
		{
			return "OutboxData" + Path.DirectorySeparatorChar + _GetFileName(aOrder);
		}

		private static string _GetFileName(OutboxOrder aOrder)
		{
			// The file name comes only from the OID, for example OID 42 gives "42.xml". Repair
			// depends on this rule to match files to orders.
			return aOrder.OID.ToString() + ".xml";
		}

		/// <summary>
		/// This is a linear search that returns the first match. An entry whose reference matches
		/// no order is skipped without notice.
		/// </summary>
		private OutboxOrder _FindOrderByReference(string sOrderReference)
		{
			foreach (OutboxOrder aOrder in this)
			{
				if (aOrder.OrderReference == sOrderReference)
				{
					return aOrder;
				}
			}

			return null;
		}

		private ModelObjectCache<OutboxOrder> _GetStateIndex(OutboxOrderState nState)
		{
			ModelObjectCache<OutboxOrder> vOrders;

			// A state that is asked for before any order has it gets an empty cache, so counting
			// and selecting never fail on an unknown state.
			if (!m_vOrderStateIndex.TryGetValue(nState, out vOrders))
			{
				vOrders = new ModelObjectCache<OutboxOrder>();
				m_vOrderStateIndex.Add(nState, vOrders);
			}

			return vOrders;
		}

		private void _AddToStateIndex(OutboxOrder aOutboxOrder)
		{
			_GetStateIndex(aOutboxOrder.State).Add(aOutboxOrder);
		}

		private void _RemoveFromStateIndex(OutboxOrderState nState, OutboxOrder aOutboxOrder)
		{
			_GetStateIndex(nState).Remove(aOutboxOrder);
		}
	}
}
