using Galvira;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using System.Linq;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu for the Account Standing Order grid panel (<see cref="AcctStosPanel"/>).
	/// </summary>
	public class ContextMenuAcctStos : ContextMenu
	{
		private const string	MENUID = "ContextMenuAcctStos";

		public ContextMenuAcctStos(IBankingFormHost aOwnerFormHost)
			: base(MENUID, aOwnerFormHost)
		{
			// Edit and Delete lead the menu on desktop; on mobile Delete is appended at the end
			// instead.
			if (App.Singleton.IsDesktop)
			{
				// Item 1: Bearbeiten...
				AddMenuItem(new ContextMenuItemAcctStoEdit(aOwnerFormHost));
				// Item 2: Löschen
				AddMenuItem(new ContextMenuItemAcctStoDelete(aOwnerFormHost));
				// Divider
				AddDivider();
			}

			// Item 3: Akzeptieren [Records]
			// Item 4: Ablehen [Records]
			if (!ModelSession.Singleton.Model.Settings.DoNotAutoAddStos)
			{
				AddMenuItem(new ContextMenuItemAcctStoAccept(aOwnerFormHost));
				AddMenuItem(new ContextMenuItemAcctStoReject(aOwnerFormHost));
				AddDivider();
			}

			// Item 5: Kreditplan
			AddMenuItem(new ContextMenuItemAcctStoSchedule(aOwnerFormHost));

			// Dauerauftragszahlung ausführen...
			// Dauerauftragszahlung bei der Bank ausführen...
			// Dauerauftragszahlung bei der Bank ausführen...
			AddMenuItem(new ContextMenuItemAcctStoMakePayment(aOwnerFormHost));
			AddMenuItem(new ContextMenuItemAcctStoRemitt(aOwnerFormHost));
			AddDivider();

			// Dauerauftrag ändern...
			// Dauerauftrag bei der Bank löschen...
			if (ModelOEM.SupportsOrder(OutboxOrderType.SepaModifyStandingOrder))
			{
				AddMenuItem(new ContextMenuItemAcctStoModify(aOwnerFormHost));
				// Dauerauftrag stornieren
				AddMenuItem(new ContextMenuItemAcctStoCancel(aOwnerFormHost));
				AddDivider();
			}

			// Zahlung schreiben...
			Add(new ContextMenuPayment(aOwnerFormHost));

			// Kategorie
			if (!ModelOEM.NoCategories)
				AddMenuItem(new ContextMenuItemCategory(aOwnerFormHost));

			// Mobile gets Delete at the bottom because the desktop header block above was skipped.
			if (App.Singleton.IsMobile)
			{
				AddDivider();
				AddMenuItem(new ContextMenuItemAcctStoDelete(aOwnerFormHost));
			}
		}
	}

	/// <summary>
	/// The Context Menu Item to accept a pending automatic Standing Order.
	/// 
	/// The <see cref="ContextMenuItemAcctStoAccept"/> is a cached context menu item!<br/>
	/// Can be the primary action of a list.
	/// </summary>
	public class ContextMenuItemAcctStoAccept : ContextMenuItemAcctStoBase
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoAccept";

		public ContextMenuItemAcctStoAccept(IFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemAcctStoAccept_Title");
			IconName = "ToolPaymtAck";
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(AreAllSameState(vSelectedItems, AcctStoState.AutoSto));
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			// Each selected object is cast to AcctSto, so the selection must hold only standing
			// orders.
			ModelObjectList.ForEach(vSelectedItems, aObject => ((AcctSto)aObject).AcceptAutoSto());
		}
	}

	/// <summary>
	/// The base class for all Account Standing Order context menu items to work on all selected
	/// Account Standing Orders that helps with the <see cref="AreAllSameState"/> helper function.
	/// </summary>
	public class ContextMenuItemAcctStoBase : ContextMenuItem
	{
		public ContextMenuItemAcctStoBase(string sMenuItem, IFormHost aOwnerFormHost)
			: base(sMenuItem, aOwnerFormHost)
		{
		}

		/// <summary>
		/// Returns false for a null or empty selection, so such items stay disabled with nothing
		/// selected.
		/// </summary>
		protected bool AreAllSameState(ModelObjectList vSelectedItems, AcctStoState nStoState)
		{
			if(vSelectedItems == null || vSelectedItems.Count == 0)
				return(false);

			// Only the low 16 bits of State are compared, so flags in the upper bits do not affect
			// the match.
			foreach(AcctSto aAcctSto in vSelectedItems)
				if (((int)aAcctSto.State & 0xFFFF) != (int)nStoState)
					return (false);

			return (true);
		}
	}

	/// <summary>
	/// The Context Menu Item to cancel an existing Lastschrift for the selected AcctStoEntry.
	/// 
	/// The <see cref="ContextMenuItemAcctStoCancel"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoCancel : ContextMenuItemGenericBase<AcctSto>
	{
		private const string	MENUITEMID = "ContextMenuItemAcctStoCancel";

		public ContextMenuItemAcctStoCancel(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName = "CancelOrder";
			Name = Txt.Get("ContextMenuItemAcctStoCancel_Title");

			OpensDialog = true;
		}

		/// <summary>
		/// Enabled only when a cancel order type exists for this standing order.
		/// </summary>
		protected override bool OnGetEnabledState(AcctSto aObject)
		{
			// A return of None means no cancel order type applies to this standing order.
			OutboxOrderType nOrderType = Payments.GetCancelStandingOrderType(aObject);
			return nOrderType != OutboxOrderType.None;
		}

		protected override void OnActivated(AcctSto aObject)
		{
			// Note that we never get here if Banking.InProgress returned 'true', since then the context
			// menu item is disabled - but just to be on the safe side...
			if (Banking.InProgress(OwnerFormHost))
				return;

			Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

			// Now do our duty...
			aPayments.CancelStandingOrder(aObject);
		}
	}

	/// <summary>
	/// The Context Menu Item to delete the user's selection of Standing Orders.
	/// 
	/// The <see cref="ContextMenuItemAcctStoDelete"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoDelete : ContextMenuItemDelete
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoDelete";

		public ContextMenuItemAcctStoDelete(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		/// <summary>
		/// Passes the whole selection through; null is given as the second argument.
		/// </summary>
		protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
		{
			aPayments.DeleteStandingOrders(vSelectedItems, null);
		}
	}

	/// <summary>
	/// The Context Menu Item to Edit the selected Account standing order.
	/// 
	/// The <see cref="ContextMenuItemAcctStoEdit"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoEdit : ContextMenuItemEdit
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoEdit";

		public ContextMenuItemAcctStoEdit(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		/// <summary>
		/// A selection that is not an AcctSto, or one that is not editable, disables the item.
		/// </summary>
		protected override bool OnEnableEdit(ModelObject aObject)
		{
			AcctSto aAcctSto = aObject as AcctSto;
			return (aAcctSto != null && aAcctSto.IsEditable);
		}

		protected override void OnEdit(Payments aPayments, ModelObject aObject)
		{
			aPayments.EditPaymt((AcctSto)aObject);
		}
	}

	/// <summary>
	/// The Context Menu Item to Make a Payment from a Standing Order Entry.
	/// 
	/// The <see cref="ContextMenuItemAcctStoMakePayment"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoMakePayment : ContextMenuItemAcctStoBase
	{
		private const string	MENUITEMID = "ContextMenuItemAcctStoMakePayment";

		public ContextMenuItemAcctStoMakePayment(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName = "ToolMagicOrder";
			Name = Txt.Get("ContextMenuItemAcctStoMakePayment_Title");
		}

		/// <summary>
		/// The same CanMakePaymts test gates both the enabled state and activation.
		/// </summary>
		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(AcctStos.CanMakePaymts(vSelectedItems));
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			// Make sure the selection contains only remittable standing orders:
			if (AcctStos.CanMakePaymts(vSelectedItems))
			{
				Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
				aPayments.BulkMakePaymts(vSelectedItems);
			}
		}
	}

	/// <summary>
	/// The Context Menu Item to perform the OP Order of type <see cref="OutboxOrderType.SepaModifyStandingOrder"/>.
	/// 
	/// The <see cref="ContextMenuItemAcctStoModify"/> is a cached context menu item!<br/>
	/// </summary>
	public class ContextMenuItemAcctStoModify : ContextMenuItemGenericBase<AcctSto>
	{
		private const string	MENUITEMID = "ContextMenuItemAcctStoModify";

		public ContextMenuItemAcctStoModify(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemAcctStoModify_Title");

			OpensDialog = true;
		}

		/// <summary>
		/// Enabled only when a modify order type exists for this standing order.
		/// </summary>
		protected override bool OnGetEnabledState(AcctSto aObject)
		{
			OutboxOrderType nOrderType = Payments.GetModifyStandingOrderType(aObject);
			return nOrderType != OutboxOrderType.None;
		}

		protected override void OnActivated(AcctSto aObject)
		{
			// Note that we never get here if Banking.InProgress returned 'true', since then the context
			// menu item is disabled - but just to be on the safe side...
			if (Banking.InProgress(OwnerFormHost))
				return;

			Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

			// Now do our duty...
			aPayments.ModifyStandingOrder(aObject);
		}
	}

	/// <summary>
	/// The Context Menu Item to reject a pending automatic Standing Order.
	/// 
	/// The <see cref="ContextMenuItemAcctStoReject"/> is a cached context menu item!`
	/// </summary>
	public class ContextMenuItemAcctStoReject : ContextMenuItemAcctStoBase
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoReject";

		public ContextMenuItemAcctStoReject(IFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemAcctStoReject_Title");
			IconName = "ToolPaymtNak";
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			// Like Accept, this needs every selected order to be Automatic.
			SetEnabled(AreAllSameState(vSelectedItems, AcctStoState.AutoSto));
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			ModelObjectList.ForEach(vSelectedItems, aObject => ((AcctSto)aObject).RejectAutoSto());
		}
	}

	/// <summary>
	/// The Context Menu Item to create an <see cref="AcctPaymt"/> from an existing Account Standing Order.
	/// 
	/// The <see cref="ContextMenuItemAcctStoRemitt"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoRemitt : ContextMenuItemGenericBase<AcctSto>
	{
		public const string	MENUITEMID = "ContextMenuItemAcctStoRemitt";

		public ContextMenuItemAcctStoRemitt(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName = "Remitt";
			Name = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);

			OpensDialog = true;
		}

		/// <summary>
		/// Sets the caption and icon to match the order type derived from the scheme, then falls
		/// back to plain Remitt when there is none.
		/// </summary>
		protected override bool OnGetEnabledState(AcctSto aObject)
		{
			OutboxOrderType nOrderType = aObject.SchemeType.DeriveSingleOrderType();
			if (nOrderType != OutboxOrderType.None)
			{
				// Note that when you use a merged payment scheme type, the actual ordered payment type
				// number may change in case the receiver doesn't support a multi-purpose format!
				IconName = OutboxOrderTypeConverter.GetIconName(nOrderType);
				Name = OutboxOrderTypeConverter.GetOrderTypeText(nOrderType);

				// Even with a valid order type, only local standing orders can be turned into a
				// payment.
				return aObject.IsLocal;
			}

			IconName = "Remitt";
			Name = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);

			return false;
		}

		protected override void OnActivated(AcctSto aObject)
		{
			// Note that we never get here if Banking.InProgress returned 'true', since then the context
			// menu item is disabled - but just to be save nevertheless...
			if (Banking.InProgress(OwnerFormHost))
				return;

			// The payment is created before the editor opens and is then shown in ConfirmOrder
			// mode.
			AcctPaymt aAcctPaymt = aObject.CreatePaymt(true);

			Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

			// Now do our duty - open editor with Confirm Order mode:
			aPayments.NewPaymtOrder(aAcctPaymt, OrderFormMode.ConfirmOrder);
		}
	}

	/// <summary>
	/// The Context Menu Item to bump the schedule of the selected Account Standing Orders.
	/// 
	/// The <see cref="ContextMenuItemAcctStoSchedule"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctStoSchedule : ContextMenuItemAcctStoBase
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoSchedule";

		public ContextMenuItemAcctStoSchedule(IFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemAcctStoSchedule_Title");
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			// Bumping the schedule applies only when every selected order is in the Regular state.
			SetEnabled(AreAllSameState(vSelectedItems, AcctStoState.Bank));
		}

		/// <summary>
		/// vList is not checked for null here and relies on the enabled state having needed a
		/// non-empty selection.
		/// </summary>
		public override void OnActivated(ModelObjectList vList)
		{
			foreach (ModelObject vObject in vList)
				((AcctSto)vObject).BumpSchedule();
		}
	}

	/// <summary>
	/// The Context Menu Item to create a Standing Order locally or Setup a new Standing Order at your bank.
	/// 
	/// The <see cref="ContextMenuItemAcctStoSetup"/> is a cached context menu item!<br/>
	/// Can be the primary action of a list (default double-click).
	/// </summary>
	public class ContextMenuItemAcctStoSetup : ContextMenuItemAcctStoBase
	{
		public const string MENUITEMID = "ContextMenuItemAcctStoSetup";

		public ContextMenuItemAcctStoSetup(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName	= "RemittSto";
			Name = Txt.Get("ContextMenuItemAcctStoSetup_Title");

			OpensDialog = true;
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(_CanCreateSto(vSelectedItems));
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (_CanCreateSto(vSelectedItems))
			{
				AcctSto aStoItem = (AcctSto)vSelectedItems[0];
				Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
				aPayments.OpenStandingOrder(aStoItem);
			}
		}

		/// <summary>
		/// Exactly one selected standing order that is both a debit and local; every other case
		/// returns false.
		/// </summary>
		private static bool _CanCreateSto(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems != null && vSelectedItems.Count == 1)
			{
				AcctSto aSto = vSelectedItems[0] as AcctSto;
				if (aSto != null)
					return (aSto.Debit && aSto.IsLocal);
			}

			return(false);
		}
	}
}
