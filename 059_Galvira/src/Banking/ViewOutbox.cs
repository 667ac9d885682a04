/*
 * Lists the orders waiting in the online-banking outbox in a grid whose rows come from an
 * OutboxView created in the constructor. Order states are shown as icons from a static image list
 * shared by all instances, with _GetImageIndex mapping each state to a position in that list. The
 * context menu can send or delete the selected orders. Sending is offered only when every selected
 * order is unsent and has an order account, and deleting asks for confirmation first.
 * Double-click, Enter and F2 all open the order in the payments form, and the tool bar's reload
 * button runs the view's send command.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Windows.Forms;

namespace Galvira.Banking
	{
	/// <summary>
	/// Zeigt die Liste der zu sendenden Outbox-Bankaufträge an.
	/// </summary>
	internal sealed class ViewOutbox : ViewGridBase
		{
		private ToolStripMenuItem m_aSendMenuItem;
		private ToolStripMenuItem m_aDeleteMenuItem;
		
		private static ImageList g_aImageList;
		private OutboxView m_aOutboxView;

		//---------------------------------------------------------------------

		static ViewOutbox()
			{
			// Runs once before the type is first used, so the icons are loaded a single time for
			// all views.
			g_aImageList = _CreateImageList();
			}

		//---------------------------------------------------------------------

		private static ImageList _CreateImageList()
			{
			ImageList aImageList = new ImageList();

			// 32-bit colour depth keeps the icons' alpha channel at 16x16.
			aImageList.ImageSize = new Size( 16, 16 );
			aImageList.ColorDepth = ColorDepth.Depth32Bit;

			// Bitte bei _GetImageIndex synchronisieren!
			aImageList.Images.Add( MainForm.LoadSmallImage("Sync.ico", Color.Empty, null) );		// 0 = sendend
			aImageList.Images.Add( MainForm.LoadSmallImage("Success.ico", Color.Empty, null) );	// 1 = gesendet
			aImageList.Images.Add( MainForm.LoadSmallImage("Info.ico", Color.Empty, null) );		// 2 = wartend
			aImageList.Images.Add( MainForm.LoadSmallImage("Warning.ico", Color.Empty, null) );	// 3 = abgelehnt
			aImageList.Images.Add( MainForm.LoadSmallImage("Critical.ico", Color.Empty, null) );	// 4 = Fehler
			aImageList.Images.Add( MainForm.LoadSmallImage("Remitt.ico", Color.Empty, null) );	// 5 = unbestätigt

			return aImageList;
			}

		//---------------------------------------------------------------------

		private static Image _GetImage( int nIndex )
			{
			// Negative indexes or indexes beyond the six added images return null instead of
			// throwing.
			if( nIndex >= 0 && nIndex < g_aImageList.Images.Count )
				return g_aImageList.Images[nIndex];
			else
				return null;
			}

		//---------------------------------------------------------------------

		private static int _GetImageIndex( OutboxOrderState nState )
			{
			// Several states share an icon: Rejected and Cancelled both give 3, Error and
			// Unverified both give 4, and any state not listed falls through to 5.
			switch( nState )
				{
				case OutboxOrderState.Unsent:
					{
					return 0; // 0 = sendend
					}
				case OutboxOrderState.Sent:
					{
					return 1; // 1 = gesendet
					}
				case OutboxOrderState.Waiting:
					{
					return 2; // 2 = wartend
					}
				case OutboxOrderState.Rejected:
				case OutboxOrderState.Cancelled:
					{
					return 3; // 3 = abgelehnt
					}
				case OutboxOrderState.Error:
				case OutboxOrderState.Unverified:
					{
					return 4; // 4 = Fehler
					}
				}

			return 5; // 5 = unbestätigt
			}

		//---------------------------------------------------------------------

		internal ViewOutbox( MainForm aMainForm ) : base( aMainForm, ViewID.Outbox, false )
			{
			m_aOutboxView = new OutboxView( aMainForm.Model );
			}
		
		protected override void Dispose( bool fDisposing )
			{
			if( fDisposing )
				{
				if( m_aOutboxView != null )
					{
					m_aOutboxView.Dispose();
					m_aOutboxView = null;
					}
				}

			base.Dispose( fDisposing );
			}

		//---------------------------------------------------------------------

		protected override void OnInitializeComponent( int nViewWidth, int nViewHeight )
			{
			GridInitialize( 2, true, "Value" );

			m_aSendMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewOutbox_Send") );
			ContextMenuAddSeparator();
			m_aDeleteMenuItem = ContextMenuAddMenuItem( Txt.Get("Delete") );
			ContextMenuAddStandardItems( false );

			AddToolBar();
			
			AddToolReload( m_aOutboxView.GetSendOrdersCommand(MainForm.OnlineBanking) );
			AddToolPrint();

			m_aSendMenuItem.Click += new EventHandler( SendMenuItem_Click );
			m_aDeleteMenuItem.Click += new EventHandler( DeleteMenuItem_Click );
			}

		//---------------------------------------------------------------------

		protected override IModelObjectView OnGridActivate()
			{
			m_aOutboxView.Changed += new EventHandler( OutboxView_Changed );
			return m_aOutboxView;
			}

		protected override void OnGridDeactivate()
			{
			m_aOutboxView.Changed -= new EventHandler( OutboxView_Changed );
			}
		
		//---------------------------------------------------------------------

		protected override ModelObject[] OnRefillGrid()
			{
			ModelObject[] avObjects = m_aOutboxView.GetObjects();
			return avObjects;
			}

		protected override Image OnCellGetIcon( object aIconValue, Color tTintColor )
			{
			// The grid passes the cell's icon value boxed, and it is cast to OutboxOrderState and
			// mapped. For example, Cancelled gives index 3 and the warning icon. The tint colour
			// is not used.
			int nIndex = _GetImageIndex( (OutboxOrderState) aIconValue );
			return _GetImage( nIndex );
			}
		
		//---------------------------------------------------------------------

		protected override void OnDoubleClick( ModelObject aObject, string sColumnTag )
			{
			_ShowSelectedOrder( (OutboxOrder) aObject );
			}

		protected override bool OnKeyDownEnter( ModelObject aObject )
			{
			_ShowSelectedOrder( (OutboxOrder) aObject );
			return true;
			}

		/// <summary>
		/// F2 opens the same form as Enter and double-click.
		/// </summary>
		protected override bool OnKeyDownF2( ModelObject aObject )
			{
			_ShowSelectedOrder( (OutboxOrder) aObject );
			return true;
			}

		protected override bool OnKeyDownDelete( ModelObjectList vSelection )
			{
			// The Delete key goes through the same confirmation as the menu item.
			_DeleteSelectedOrders( vSelection );
			return true;
			}

		protected override bool OnContextMenuOpening( ModelObjectList vSelection )
			{
			// Zeile mit rechte Maus-Taste geklickt: Kontextmenu konfigurieren.

			m_aDeleteMenuItem.Enabled = vSelection != null && vSelection.Count > 0;
			// Delete is enabled for any non-empty selection whatever its state, but Send is
			// enabled only when _CanSendOrders accepts every selected order.
			m_aSendMenuItem.Enabled = _CanSendOrders( vSelection );
			
			// Standard-Menü anzeigen.

			return false;
			}

		//---------------------------------------------------------------------

		private void OutboxView_Changed( object sender, EventArgs e )
			{
			this.RefreshView();
			}

		//---------------------------------------------------------------------

		private void SendMenuItem_Click( object sender, EventArgs e )
			{
			_SendOrders( GridGetSelection() );
			}

		//---------------------------------------------------------------------

		private void DeleteMenuItem_Click( object sender, EventArgs e )
			{
			_DeleteSelectedOrders( GridGetSelection() );
			}

		//---------------------------------------------------------------------

		private void _ShowSelectedOrder( OutboxOrder aOrder )
			{
			if( aOrder != null )
				MainForm.Payments.ShowOutboxOrder( aOrder, MainForm.OnlineBanking );
			}

		//---------------------------------------------------------------------

		private void _DeleteSelectedOrders( ModelObjectList vSelection )
			{
			if( vSelection == null || vSelection.Count == 0 )
				return;

			// Cancel is the default button, so pressing Enter in the dialog keeps the orders.
			DialogResult nResult = MessageBox.Show( Txt.Get("ViewOutbox_ConfirmDelete"),
				Txt.Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2 );

			if( nResult == DialogResult.OK )
				{
				// The whole selection is handed to the outbox in one call.
				Model.Outbox.DeleteOrders( vSelection );
				}
			}

		//---------------------------------------------------------------------

		private bool _CanSendOrders( ModelObjectList vSelection )
			{
			if( vSelection == null || vSelection.Count == 0 )
				return false;

			// A single order without an order account, or not in Unsent state, disables sending
			// for the whole selection. For example, one Unsent order plus one Sent order gives
			// false.
			foreach( OutboxOrder aOrder in vSelection )
				{
				if( aOrder.OrderAcct == null || aOrder.State != OutboxOrderState.Unsent )
					return false;
				}

			return true;
			}

		//---------------------------------------------------------------------

		private void _SendOrders( ModelObjectList vSelection )
			{
			if( vSelection == null || vSelection.Count == 0 )
				return;

			// A single order is sent only if it is still Unsent when the item is clicked. More
			// than one order is copied into a typed array and sent in one SendOrders call.
			if( vSelection.Count == 1 )
				{
				OutboxOrder aOrder = (OutboxOrder) vSelection[0];

				if( aOrder != null && aOrder.State == OutboxOrderState.Unsent )
					MainForm.OnlineBanking.SendOrder( aOrder );
				}
			else
				{
				OutboxOrder[] aOrders = new OutboxOrder[vSelection.Count];
				vSelection.CopyTo( aOrders, 0 );

				MainForm.OnlineBanking.SendOrders( aOrders );
				}
			}
		}
	} // namespace
