/*
 * Shows a live camera preview and captures a still frame every 500 ms, scanning each frame for a
 * QR code until one is found. ViewWillAppear builds the controls once, and ViewDidAppear calls
 * Start. Start checks camera permission, refreshes the device list and calls _StartCapture, which
 * runs the session and starts the timer. Each tick calls _TakePhoto, whose still-image callback
 * decodes the JPEG and scans it on a thread-pool task. A hit goes through OnQRFound, which calls
 * Stop before raising the event. ViewDidDisappear calls Stop and releases the timer.
 */
using System;
using AppKit;
using AVFoundation;
using CoreAnimation;
using CoreGraphics;
using Galvira;
using Galvira.Mac;

namespace MacBanking.Vision
{
	/// <summary>
	/// Camera view for scanning QR codes
	/// </summary>
	public partial class QRCameraController : QRBaseController
	{
		//----- Attributes -----

		private NSButton m_aCancelButton;
		private NSView m_aCameraView;
		private NSPopUpButton m_aDeviceSelection;
		private NSTextField m_aTextView;
		private System.Threading.Timer m_aTimer;
		/// <summary>
		/// HMARGIN is the left and right inset, and it is also the amount taken off the height at
		/// the far edge. VMARGIN is the gap next to the toolbar.
		/// </summary>
		private const int HMARGIN = 24;
		private const int VMARGIN = 12;
		private const int PADDING = 8;

		private ShinyToolbar m_aToolBar;
		private AVCaptureSession m_aCaptureSession;
		private AVCaptureVideoPreviewLayer m_aVideoPreviewLayer;
		private AVCaptureStillImageOutput m_aCapturePhotoOutput;
		private AVCaptureDevice[] m_vDevices;
		private AVCaptureDevice m_aDevice;
		/// <summary>
		/// Set once the controls exist, so they are built only once and _Layout does nothing before
		/// that.
		/// </summary>
		private bool m_fLoaded;


		//----- Construction/Destruction -----

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public QRCameraController(
			) : base()
		{
			this.View = new NSView();
		}

		#region "Form functions"
		//----- Form functions -----

		/// <summary>
		/// Called when about to show the dialog.
		/// </summary>
		public override void ViewWillAppear(
			)
		//
		// Prepares the dialog before it will be shown.
		//
		{
			base.ViewWillAppear();
			if (!m_fLoaded)
			{
				m_fLoaded = true;
				m_aTextView = new NSTextField();
				this.m_aTextView.Alignment = NSTextAlignment.Center;
				this.m_aTextView.Bordered = false;
				this.m_aTextView.BackgroundColor = NSColor.Clear;
				this.m_aTextView.TextColor = AppThemeImpl.Singleton.ShinyColorTextSecondary;
				this.View.AddSubview(m_aTextView);

				this.m_aCameraView = new NSView();
				// The layer must exist before _StartCapture adds the preview layer to it.
				this.m_aCameraView.WantsLayer = true;	// For VideoPreviewLayer
				this.View.AddSubview(m_aCameraView);

				// Create toolbar
				this.m_aToolBar = new ShinyToolbar();
				this.View.AddSubview(m_aToolBar);

				// Create the device drop-down
				this.m_aDeviceSelection = m_aToolBar.AddLeftToolBarPopUpButton(new NSMenu(), Txt.Get("QRCameraController_Device"));
				// Capture starts with the system default camera. The call below clears this choice
				// if the device is not in the list.
				this.m_aDevice = AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Video.GetConstant());
				// This must come after the popup is created, because it assigns the popup's Menu.
				_UpdateDeviceList();

				// Create the close button
				this.m_aCancelButton = m_aToolBar.AddRightTextToolBarButton(Txt.Get("Close"), Close_Activated);
			}
		}

		/// <summary>
		/// Called after the view appeared.
		/// </summary>
		public override void ViewDidAppear(
			)
		{
			base.ViewDidAppear();
			Start();
		}

		/// <summary>
		/// Called before the view disappears.
		/// </summary>
		public override void ViewDidDisappear(
			)
		{
			base.ViewDidDisappear();
			Stop();
			if (m_aTimer != null)
			{
				m_aTimer.Change(500, 500);
				m_aTimer.Dispose();
				// Setting the field to null makes the next _StartDeferredRefreshTimer create a new
				// timer.
				m_aTimer = null;
			}
		}

		/// <summary>
		/// Called when the size of the dialog changes.
		/// </summary>
		public override void ViewWillLayout(
			)
		//
		// Arranges the GUI elements.
		//
		{
			base.ViewWillLayout();
			_Layout();
		}
		#endregion

		protected override void OnQRFound(String[] vResults)
		{
			// Capture is stopped before the event handlers run. This override is reached on the
			// main queue.
			Stop();
			base.OnQRFound(vResults);
		}


		/// <summary>
		/// Starts the timer.
		/// </summary>
		private void _StartDeferredRefreshTimer()
		{
			// The timer is created lazily and reused afterwards. Change(500, 500) fires the first
			// tick after 500 ms and then every 500 ms, so a repeated call reschedules it without
			// adding a second timer.
			if (m_aTimer == null)
				m_aTimer = new System.Threading.Timer(Timer_Callback);
			m_aTimer.Change(500, 500);
		}

		/// <summary>
		/// Receives a callback from the timer.
		/// </summary>
		private void Timer_Callback(object state)
		{
			// This runs on a thread-pool thread, not on the main thread.
			_TakePhoto();
		}

		private void Close_Activated(object sender, EventArgs e)
		{
			this.View.Window.Close();
		}



		public void Start()
		{
			SetText(Txt.Get("QRCameraController_StartingUp"));
			// Without permission, the starting-up text stays visible and no capture begins.
			if (AVPermissions.CheckAndRequestPermissions(AVAuthorizationMediaType.Video))
			{
				_UpdateDeviceList();
				if (m_aDevice != null)
					_StartCapture(m_aDevice);
			}
		}


		public void SetText(String sText)
		{
			// A null or empty text hides the label, which shares the camera view's frame and
			// overlays it.
			if (String.IsNullOrEmpty(sText))
				this.m_aTextView.Hidden = true;
			else
			{
				this.m_aTextView.Hidden = false;
				this.m_aTextView.StringValue = sText;
			}
			_Layout();
		}

		private void _UpdateDeviceList()
		{
			m_vDevices = _GetAllDevices();

			var aMenu = new NSMenu();
			// The first entry is a title item with no action, so menu positions are one ahead of
			// the m_vDevices indices.
			aMenu.AddItem(new NSMenuItem(Txt.Get("QRCameraController_Device")));

			Int32 nIndexSelected = -1;
			for (var i = 0; i < m_vDevices.Length; i++)
			{
				var aDeviceCamera = m_vDevices[i];
				aMenu.AddItem(new NSMenuItem(aDeviceCamera.LocalizedName,
					(o, e) =>
					{
						// aDeviceCamera is a fresh local in each iteration, so each menu item
						// selects its own camera.
						_SelectCameraDevice(aDeviceCamera);
					}));

				if (m_aDevice == aDeviceCamera)
					nIndexSelected = i;
			}

			// If the current camera is no longer attached, capture stops and m_aDevice becomes
			// null, so Start skips capture. For example, with two cameras where the second is
			// current, nIndexSelected is 1 and the camera is kept.
			if (nIndexSelected == -1)
			{
				Stop();
				m_aDevice = null;
			}

			m_aDeviceSelection.Menu = aMenu;
			// The device choice is shown only when at least two cameras exist.
			this.m_aDeviceSelection.Hidden = (this.m_vDevices.Length < 2);
		}


		private void _SelectCameraDevice(AVCaptureDevice aDeviceCamera)
		{
			// Capture is stopped before the device changes. Start then reaches the
			// existing-session branch of _StartCapture, which swaps the input.
			Stop();
			m_aDevice = aDeviceCamera;
			Start();
		}


		private AVCaptureDevice _GetDefaultDevice()
		{
			return AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Video.GetConstant());
		}


		private AVCaptureDevice[] _GetAllDevices()
		{
			var vDevices = new System.Collections.Generic.List<AVCaptureDevice>();
			// A null device list is treated as empty.
			foreach (var aDevice in AVCaptureDevice.Devices ?? [])
			{
				if (aDevice.HasMediaType((string)AVMediaTypes.Video.GetConstant()))
					vDevices.Add(aDevice);
			}
			return vDevices.ToArray();
		}


		private void _StartCapture(AVCaptureDevice aDevice)
		{
			// The session is built only once. A later call replaces the device input and reuses
			// the outputs already added.
			if (m_aCaptureSession == null)
			{
				m_aCaptureSession = new AVCaptureSession();
				m_aCaptureSession.SessionPreset = AVCaptureSession.PresetPhoto;
				// With no device on the first call, the session is discarded, so nothing runs and
				// no timer starts.
				if (aDevice != null)
				{
					var aInput = AVCaptureDeviceInput.FromDevice(aDevice);
					m_aCaptureSession.AddInput(aInput);

					m_aVideoPreviewLayer = new AVCaptureVideoPreviewLayer(m_aCaptureSession);
					m_aVideoPreviewLayer.VideoGravity = AVLayerVideoGravity.ResizeAspectFill;
					// The preview layer is sized to the camera view at this moment. _Layout
					// resizes it when the view changes.
					m_aVideoPreviewLayer.Frame = new CGRect(0, 0,
						m_aCameraView.Frame.Width,
						m_aCameraView.Frame.Height);
					m_aCameraView.Layer.AddSublayer(m_aVideoPreviewLayer);
					m_aCameraView.Layer.CornerRadius = 8;

					m_aCapturePhotoOutput = new AVCaptureStillImageOutput()
					{
						HighResolutionStillImageOutputEnabled = true
					};
					m_aCaptureSession.AddOutput(m_aCapturePhotoOutput);
				}
				else
					m_aCaptureSession = null;
			}
			else if (aDevice != null)
			{
				// Only the input is replaced. The preview layer and still-image output from the
				// first call stay attached.
				foreach (var aOldInput in m_aCaptureSession.Inputs)
					m_aCaptureSession.RemoveInput(aOldInput);
				m_aCaptureSession.AddInput(AVCaptureDeviceInput.FromDevice(aDevice));
			}
			if (m_aCaptureSession != null)
			{
				m_aCaptureSession.StartRunning();
				_StartDeferredRefreshTimer();
			}
		}


		private void _TakePhoto()
		{
			AVCaptureConnection aConnection;

			// Get first video stream connection
			aConnection = m_aCapturePhotoOutput.ConnectionFromMediaType(AVMediaTypes.Video.GetConstant());

			// Process receiving image
			m_aCapturePhotoOutput.CaptureStillImageAsynchronously(aConnection, _EndProcessing);
		}

		private void _EndProcessing(CoreMedia.CMSampleBuffer imageDataSampleBuffer, Foundation.NSError error)
		{
			// A failed capture, an empty buffer or a failed JPEG conversion drops only this frame.
			// The next timer tick tries again.
			if (error != null)
				return;
			if (imageDataSampleBuffer == null)
				return;

			var imageData = AVCaptureStillImageOutput.JpegStillToNSData(imageDataSampleBuffer);
			if (imageData == null)
				return;

			// Scanning runs off the capture callback. The base completion handler moves any result
			// back to the main queue.
			System.Threading.Tasks.Task.Run(() =>
			{
				var aImage = new NSImage(imageData);
				this.ScanQRCode(aImage);
			});
		}


		/// <summary>
		/// Arranges the view.
		/// </summary>
		private void _Layout(
			)
		{
			if (m_fLoaded)
			{
				this.m_aToolBar.Frame = new CGRect(0, 0, this.View.Frame.Width, m_aToolBar.Frame.Height);
				// For example, with a 600×400 view and a 40-point toolbar, the frame is x 24, y
				// 52, width 552 and height 400−40−24 = 336.
				var aFrame = new CGRect(HMARGIN, this.m_aToolBar.Frame.Height + VMARGIN, View.Frame.Width - HMARGIN * 2, View.Frame.Height - this.m_aToolBar.Frame.Height - HMARGIN);
				this.m_aCameraView.Frame = aFrame;
				this.m_aTextView.Frame = aFrame;

				if (m_aVideoPreviewLayer != null)
				{
					// Layer coordinates are relative to the camera view, so the preview sits at
					// its origin with the same size.
					this.m_aVideoPreviewLayer.Frame = new(CGPoint.Empty, this.m_aCameraView.Frame.Size);
				}
			}
		}
	}
}
