/*
 * Shows a live camera preview with a toolbar holding a camera picker and a Close button, and polls
 * still frames from the camera for QR codes. The views are built once in ViewWillAppear.
 * ViewDidAppear calls Start, which asks for video permission, refreshes the device list and starts
 * a shared capture session. A threading timer then grabs a JPEG still every 500 ms, and each frame
 * is decoded and passed to the base ScanQRCode on a thread-pool task. A found code calls Stop
 * before the event is raised, and disappearing calls Stop and disposes the timer.
 */
using AppKit;
using AVFoundation;
using CoreGraphics;
using Foundation;
using Galvira;
using Galvira.AppBase;
using Galvira.Mac;
using System;
using System.Threading;
using System.Threading.Tasks;
using CoreMedia;
using Galvira.ML;
using Vision;

#pragma warning disable CA2252
#pragma warning disable CA1422
namespace MacBanking.Vision
{
	public partial class QRCameraController : QRBaseController
	{
		/// <summary>
		/// HMARGIN insets the preview left and right and is also subtracted from its height;
		/// VMARGIN is the gap above the toolbar.
		/// </summary>
		const int HMARGIN = 24;
		const int VMARGIN = 12;
		const int PADDING = 8;

		ShinyToolbar m_aToolBar;
		NSButton m_aCancelButton;
		NSView m_aCameraView;
		NSPopUpButton m_aDeviceSelection;
		NSTextField m_aTextView;

		/// <summary>
		/// Created on first capture start and reused across restarts; its callbacks run on
		/// thread-pool threads.
		/// </summary>
		Timer m_aTimer;

		AVCaptureSession m_aCaptureSession;
		AVCaptureVideoPreviewLayer m_aVideoPreviewLayer;
		AVCaptureStillImageOutput m_aCapturePhotoOutput;
		AVCaptureDevice[] m_vDevices;
		AVCaptureDevice m_aDevice;
		/// <summary>
		/// Set on the first ViewWillAppear so later appearances do not rebuild the views; _Layout
		/// does nothing until it is set.
		/// </summary>
		bool m_fLoaded;

		public QRCameraController()
		{
			View = new NSView();
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			if (!m_fLoaded)
			{
				m_fLoaded = true;

				m_aTextView = new NSTextField();
				m_aTextView.Alignment = NSTextAlignment.Center;
				m_aTextView.Bordered = false;
				m_aTextView.BackgroundColor = NSColor.Clear;
				m_aTextView.TextColor = AppMacThemeBase.Singleton.ShinyColorTextSecondary;
				View.AddSubview(m_aTextView);

				m_aCameraView = new NSView();
				m_aCameraView.WantsLayer = true;
				View.AddSubview(m_aCameraView);

				m_aToolBar = new ShinyToolbar();
				View.AddSubview(m_aToolBar);

				// The popup starts with an empty menu that _UpdateDeviceList replaces, and
				// m_aDevice is seeded with the system default camera so that camera is the current
				// device.
				m_aDeviceSelection = m_aToolBar.AddLeftToolBarPopUpButton(new NSMenu(), Txt.Get("QRCameraController_Device"));
				m_aDevice = AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Video.GetConstant());
				_UpdateDeviceList();

				m_aCancelButton = m_aToolBar.AddRightTextToolBarButton(Txt.Get("Close"), Close_Activated);
			}
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			Start();
		}

		public override void ViewDidDisappear()
		{
			base.ViewDidDisappear();

			Stop();
			if (m_aTimer != null)
			{
				m_aTimer.Change(500, 500);
				m_aTimer.Dispose();
				m_aTimer = null;
			}
		}

		public override void ViewWillLayout()
		{
			base.ViewWillLayout();

			_Layout();
		}

		protected override void OnQRFound(string[] vResults)
		{
			// Stop is called before base raises QRFound, so subscribers see the controller already
			// stopped.
			Stop();
			base.OnQRFound(vResults);
		}

		void Close_Activated(object sender, EventArgs e)
		{
			View.Window.Close();
		}

		public void Start()
		{
			SetText(Txt.Get("QRCameraController_StartingUp"));

			// If the permission check returns false, capture never starts and the starting-up text
			// stays shown.
			if (AVPermissions.CheckAndRequestPermissions(AVAuthorizationMediaType.Video))
			{
				// The list is refreshed first: if the chosen camera has gone, m_aDevice becomes
				// null and capture is skipped.
				_UpdateDeviceList();

				if (m_aDevice != null)
				{
					_StartCapture(m_aDevice);
				}
			}
		}

		public void SetText(string sText)
		{
			if (string.IsNullOrEmpty(sText))
			{
				m_aTextView.Hidden = true;
			}
			else
			{
				m_aTextView.Hidden = false;
				m_aTextView.StringValue = sText;
			}
			
			_Layout();
		}

		void _StartDeferredRefreshTimer()
		{
			if (m_aTimer == null)
			{
				m_aTimer = new System.Threading.Timer(Timer_Callback);
			}
			// The first tick comes 500 ms after the call and then every 500 ms; calling again
			// reschedules the same timer rather than adding another.
			m_aTimer.Change(500, 500);
		}

		void Timer_Callback(object state)
		{
			_TakePhoto();
		}

		void _UpdateDeviceList()
		{
			m_vDevices = _GetAllDevices();

			NSMenu aMenu = new NSMenu();
			aMenu.AddItem(new NSMenuItem(Txt.Get("QRCameraController_Device")));
			
			int nIndexToSelect = -1;
			for (int nDevice = 0; nDevice < m_vDevices.Length; nDevice++)
			{
				AVCaptureDevice aDeviceCamera = m_vDevices[nDevice];
				// Each closure captures its own loop-local device, so every menu item selects its
				// own camera.
				aMenu.AddItem(new NSMenuItem(aDeviceCamera.LocalizedName, delegate
				{
					_SelectCameraDevice(aDeviceCamera);
				}));
				if (m_aDevice == aDeviceCamera)
				{
					nIndexToSelect = nDevice;
				}
			}

			// If the current device is no longer attached, capture is stopped and the device
			// cleared.
			if (nIndexToSelect == -1)
			{
				Stop();
				m_aDevice = null;
			}

			m_aDeviceSelection.Menu = aMenu;
			// The picker is shown only when there are at least two cameras to choose from.
			m_aDeviceSelection.Hidden = m_vDevices.Length < 2;
		}

		void _SelectCameraDevice(AVCaptureDevice aDeviceCamera)
		{
			Stop();

			m_aDevice = aDeviceCamera;
			Start();
		}

		AVCaptureDevice _GetDefaultDevice()
		{
			return AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Video.GetConstant());
		}


		AVCaptureDevice[] _GetAllDevices()
		{
			var aDevices = new System.Collections.Generic.List<AVCaptureDevice>();
			// A null device list is treated as empty.
			foreach (var aDevice in AVCaptureDevice.Devices ?? new AVCaptureDevice[0])
			{
				if (aDevice.HasMediaType(AVMediaTypes.Video))
				{
					aDevices.Add(aDevice);
				}
			}
			return aDevices.ToArray();
		}

		void _StartCapture(AVCaptureDevice aDevice)
		{
			// A session is built once and reused; later calls replace its device input and restart it.
			if (m_aCaptureSession == null)
			{
				m_aCaptureSession = new AVCaptureSession();
				m_aCaptureSession.SessionPreset = AVCaptureSession.PresetPhoto;

				if (aDevice != null)
				{
					AVCaptureDeviceInput aCaptureDeviceInput = AVCaptureDeviceInput.FromDevice(aDevice);
					m_aCaptureSession.AddInput(aCaptureDeviceInput);

					m_aVideoPreviewLayer = new AVCaptureVideoPreviewLayer(m_aCaptureSession);
					m_aVideoPreviewLayer.VideoGravity = AVLayerVideoGravity.ResizeAspectFill;
					m_aVideoPreviewLayer.Frame = new CGRect(0, 0, m_aCameraView.Frame.Width, m_aCameraView.Frame.Height);
					m_aCameraView.Layer.AddSublayer(m_aVideoPreviewLayer);
					m_aCameraView.Layer.CornerRadius = 8;

					// configure the still image output and add it as an output of the session
					m_aCapturePhotoOutput = new AVCaptureStillImageOutput()
					{
						HighResolutionStillImageOutputEnabled = true
					};
					m_aCaptureSession.AddOutput(m_aCapturePhotoOutput);
				}
				else
				{
					// With no device, the new session is dropped, so a later call builds it again
					// from scratch.
					m_aCaptureSession = null;
				}
			}
			else if (aDevice != null)
			{
				// The old inputs are removed before the new camera is added; the preview layer and
				// still output stay attached to the session.
				foreach (var aOldInput in m_aCaptureSession.Inputs)
					m_aCaptureSession.RemoveInput(aOldInput);
				m_aCaptureSession.AddInput(AVCaptureDeviceInput.FromDevice(aDevice));
			}

			if (m_aCaptureSession != null)
			{
				m_aCaptureSession.StartRunning();

				// Polling starts only once the session is running.
				_StartDeferredRefreshTimer();
			}
		}

		void _TakePhoto()
		{
			AVCaptureConnection aVideoConnection = m_aCapturePhotoOutput.ConnectionFromMediaType(AVMediaTypes.Video.GetConstant());
			m_aCapturePhotoOutput.CaptureStillImageAsynchronously(aVideoConnection, _EndProcessing);
		}
		
		/// <summary>
		/// Errors, missing buffers and frames that fail JPEG conversion are dropped silently; the
		/// next timer tick simply tries again.
		/// </summary>
		void _EndProcessing(CMSampleBuffer imageDataSampleBuffer, NSError error)
		{
			if (error != null)
			{
				return;
			}

			if (imageDataSampleBuffer == null)
				return;

			var imageData = AVCaptureStillImageOutput.JpegStillToNSData(imageDataSampleBuffer);
			if (imageData == null)
				return;

			// Image decoding and Vision detection run off the capture callback thread; matches
			// come back through the base completion handler.
			Task.Run(() =>
			{
				var image = new NSImage(imageData);

				ScanQRCode(image);
			});
		}

		void _Layout()
		{
			if (m_fLoaded)
			{
				m_aToolBar.Frame = new CGRect(0, 0, View.Frame.Width, m_aToolBar.Frame.Height);
				// Example: a 600×400 view with a 40-high toolbar gives x=24, y=52, width
				// 600−48=552, height 400−40−24=336; the text field shares this rect with the
				// preview.
				CGRect aRect = new CGRect(HMARGIN, m_aToolBar.Frame.Height + VMARGIN, View.Frame.Width - 2 * HMARGIN, View.Frame.Height - m_aToolBar.Frame.Height - HMARGIN);
				m_aCameraView.Frame = aRect;
				m_aTextView.Frame = aRect;
				if (m_aVideoPreviewLayer != null)
				{
					// The layer frame is set in the camera view's own coordinates, so its origin
					// is zero and it fills the view.
					m_aVideoPreviewLayer.Frame = new CGRect(CGPoint.Empty, m_aCameraView.Frame.Size);
				}
			}
		}
	}
}
