/*
 * Hosts a document-viewing window whose toolbar has print, export and information items. It styles
 * those items once the nib has loaded, and turns their clicks and the window's WillClose into
 * calls on the public handler fields Export, PrintHandler, InformationRequested and WindowClosing.
 * Owners attach handlers to those fields, and a field left null makes the matching action a no-op.
 * Every event the window receives goes first to the application delegate's keep-alive check and
 * then to normal dispatch. ReleaseDesignerOutlets disposes the nib-connected toolbar items.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;
using Galvira.Mac;
using Galvira.Forms;
using Galvira.BankingForms;
using CoreGraphics;

namespace Galvira.MacBackingShared
{
    [Register("DocumentViewWindow")]
    public class DocumentViewWindow : NSWindow
	{
		/// <summary>
		/// Fixed width in points given to every toolbar button view; the height from the nib is
		/// kept.
		/// </summary>
		private const float TOOLBARBUTTONWIDTH = 50;

		/// <summary>
		/// Public delegate fields rather than events, so callers may assign or combine handlers
		/// directly; each forwarder below checks for null before invoking.
		/// </summary>
		public EventHandler Export;
		public EventHandler InformationRequested;
		public EventHandler PrintHandler;
		public EventHandler WindowClosing;

		#region Constructors

		// Called when created from unmanaged code
		public DocumentViewWindow(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public DocumentViewWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
            // Both constructors run this once, so each window instance forwards its close
            // notification to WindowClosing exactly once.
            WillClose += OnWindowClose;
		}

		#endregion


		/// <summary>
		/// Runs after the outlets are connected, so PrintButton, ExportButton and InformationButton
		/// must be set and each item's View must be an NSButton, or the cast in
		/// _FormatToolbarButton fails.
		/// </summary>
		public override void AwakeFromNib()
		{
			// Base
			base.AwakeFromNib();

			// Initialize items
			_FormatToolbarButton(PrintButton, Txt.Get("PDFViewWindow_PrintButton"), string.Empty, FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "FormPrint"), OnPrintButton_Clicked);
			_FormatToolbarButton(ExportButton, Txt.Get("PDFViewWindow_ExportButton"), string.Empty, FinModelImages.GetToolTemplate(FormIconsSourceCollection.Singleton, "ToolSave"), OnExportItem_Clicked);
			_FormatToolbarButton(InformationButton, Txt.Get("PDFViewWindow_ShowInformationButton"), string.Empty, FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Information), OnInformationItem_Clicked);
		}

		/// <summary>
		/// Read-only public access to the nib's toolbar items, so owners can reach them without the
		/// private outlets.
		/// </summary>
		public NSToolbarItem ExportItem
		{ get { return ExportButton; } }

		public NSToolbarItem PrintItem
		{ get { return PrintButton; } }

		public NSToolbarItem InformationItem
		{ get { return InformationButton; } }


		/// <summary>
		/// The application delegate must implement ITryKeepAlive or the cast throws on the first
		/// event; every event, not only keyboard events, is passed to it before base dispatch.
		/// </summary>
		public override void SendEvent(NSEvent aEvent)
		{
			// Will the app delegate allow keyboard event go through?
			((ITryKeepAlive)NSApplication.SharedApplication.Delegate).TryKeepAlive(aEvent);

			// Base
			base.SendEvent(aEvent);
		}


		private void OnExportItem_Clicked(object obj, EventArgs args)
		{
			// Call
			if (Export != null) Export(obj, args);
		}

		private void OnInformationItem_Clicked(object obj, EventArgs args)
		{
			// Call
			if (InformationRequested != null) InformationRequested(obj, args);
		}

		private void OnWindowClose(object obj, EventArgs args)
		{
			// Call
			 if (WindowClosing != null) WindowClosing(obj, args);
		}

        /// <summary>
        /// Unlike the other forwarders, this passes the window itself and EventArgs.Empty rather
        /// than the button's sender and arguments.
        /// </summary>
        void OnPrintButton_Clicked(object sender, EventArgs e)
        {
            // Call
            if (PrintHandler != null) PrintHandler(this, EventArgs.Empty);
        }

		/// <summary>
		/// Copies the label into both Label and PaletteLabel, turns a null tooltip into an empty
		/// one, and styles the item's button as an image-only textured button; the handler is
		/// attached with +=, so each call adds another subscription.
		/// </summary>
		void _FormatToolbarButton(NSToolbarItem aToolbarItem, string sLabel, string sToolTip, NSImage aImage, EventHandler handler)
		{
			// Properties
			aToolbarItem.Label        = sLabel;
			aToolbarItem.PaletteLabel = sLabel;
			aToolbarItem.ToolTip      = sToolTip ?? string.Empty;

			// The button
			var aButton              = (NSButton)aToolbarItem.View;
			aButton.BezelStyle       = NSBezelStyle.TexturedRounded;
			aButton.SetButtonType(NSButtonType.MomentaryChange);
			aButton.ImagePosition    = NSCellImagePosition.ImageOnly;
			aButton.Image            = aImage;

			// Set values
			aButton.Activated += handler;

			// Adjust the width
			aToolbarItem.View.SetFrameSize(new CGSize(TOOLBARBUTTONWIDTH, aToolbarItem.View.Frame.Height));
			// MaxSize is taken from the resized view, so the item cannot grow past the 50-point
			// width; for example a 32-point-high button ends at 50 by 32.
			aToolbarItem.MaxSize = aToolbarItem.View.Frame.Size;
		}

		[Outlet]
		private NSToolbarItem ExportButton { get; set; }

		[Outlet]
		private NSToolbarItem InformationButton { get; set; }

		[Outlet]
		private NSToolbarItem m_aExportItem { get; set; }

		[Outlet]
		private NSToolbarItem m_aInformationItem { get; set; }

		[Outlet]
		private NSToolbarItem m_aPrintItem { get; set; }

		[Outlet]
		private NSToolbarItem PrintButton { get; set; }

		/// <summary>
		/// Disposes each connected outlet and nulls its property, so a second call finds nothing to
		/// release.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (InformationButton != null)
			{
				InformationButton.Dispose();
				InformationButton = null;
			}

			if (ExportButton != null)
			{
				ExportButton.Dispose();
				ExportButton = null;
			}

			if (PrintButton != null)
			{
				PrintButton.Dispose();
				PrintButton = null;
			}

			if (m_aExportItem != null)
			{
				m_aExportItem.Dispose();
				m_aExportItem = null;
			}

			if (m_aInformationItem != null)
			{
				m_aInformationItem.Dispose();
				m_aInformationItem = null;
			}

			if (m_aPrintItem != null)
			{
				m_aPrintItem.Dispose();
				m_aPrintItem = null;
			}
		}
	}
}
