using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvira.Printing;

namespace Galvira.Forms
{
	/// <summary>
	/// Windows layer of a form panel. It hands the host calls of FormPanel to the IFormHost that
	/// shows it (FormHost), creates toolbar buttons through the toolbar factory given to
	/// FormCreate, and lays the components' WPF rows out in the container given to FormCreate.
	/// The WPF objects are held as object and touched only in the WPF-typed members, so a panel
	/// shown without a container (as in the tests) never loads WPF.
	/// </summary>
	public abstract partial class FormPanelImpl : FormPanel
	{
		/// <summary>
		/// Height of one component row, in device-independent pixels.
		/// </summary>
		public const int ROWHEIGHT = 32;

		private object m_aContainer;	// the WPF element the panel is shown in, or null
		private object m_aRows;			// the StackPanel holding the component rows, or null
		private double m_nNextTopMargin;
		private IFormToolbarComponentFactory m_aToolbarFactory;

		protected FormPanelImpl()
		{
		}

		#region Host

		/// <summary>
		/// The host this panel shows its messages, forms and file choosers through. When none was
		/// set, a FormHost for the panel's window serves.
		/// </summary>
		public IFormHost FormHost { get; set; }

		/// <summary>
		/// How wide the window showing this panel should be.
		/// </summary>
		public FormWidthHint FormWidthHint { get; set; }

		/// <summary>
		/// Builds the panel: remembers the toolbar factory, prepares the rows in the container
		/// (either may be null), lets the subclass add its components and enables the form. The
		/// caller then sets the mode's enabled state, fills the form in and calls FormCreated.
		/// </summary>
		public void FormCreate(IFormController aController, object aContainer, IFormToolbarComponentFactory aToolbarFactory)
		{
			m_aToolbarFactory = aToolbarFactory;
			m_aContainer = aContainer;
			if (aContainer != null) _CreateRows(aContainer);
			OnFormCreate();
			FormEnabled = true;
		}

		private IFormHost _Host
		{
			get
			{
				IFormHost aHost = FormHost;
				if (aHost == null) _CreateWindowHost(ref aHost);
				return aHost;
			}
		}

		/// <summary>
		/// Gives a host for the panel's window when none was set (FormPanelImpl.Wpf.cs).
		/// </summary>
		partial void _CreateWindowHost(ref IFormHost aHost);

		public override void ShowAlert(string sTitle, string sMessage, Action aCallBackCompletion = null)
		{
			_Host.ShowAlert(sTitle, sMessage, aCallBackCompletion);
		}

		public override void ShowInfo(string sTitle, string sMessage, Action aCallBackCompletion = null)
		{
			_Host.ShowInfo(sTitle, sMessage, aCallBackCompletion);
		}

		public override void ShowConfirm(string sTitle, string sMessage, Action aConfirmedCallBack, Action aCancelledCallBack = null)
		{
			_Host.ShowConfirm(sTitle, sMessage, aConfirmedCallBack, aCancelledCallBack);
		}

		public override void ShowPrompt(string sCaption, string sDescription)
		{
			_Host.ShowPrompt(sCaption, sDescription);
		}

		public override void ShowPrompt(string sCaption, string sDescription, string sCancel, Action fnOnCancel)
		{
			_Host.ShowPrompt(sCaption, sDescription, sCancel, fnOnCancel);
		}

		public override void HidePrompt()
		{
			_Host.HidePrompt();
		}

		public override void ShowForm(FormPanel aPanel, object aObject, FormMode nMode)
		{
			_Host.ShowForm(aPanel, aObject, nMode);
		}

		public override void ShowForm(FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
		{
			_Host.ShowForm(aFormPanel, vFormObjects, nStartIndex, nFormMode);
		}

		public override void ShowWizard(FormWizard aWizard)
		{
			_Host.ShowWizard(aWizard);
		}

		public override void ShowSettings(FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
		{
			_Host.ShowSettings(vPanels, sCaption, aSettingsObject, nFormMode);
		}

		public override void InvokeUI(Action fnAction)
		{
			_Host.InvokeUI(fnAction);
		}

		public override void SelectFile(string sFilePath, string sCaption, string sFileTypeName,
			string[] vsAllowedFileTypes, string[] vsExcludeFileTypes,
			Action<string> fnFileSelected, Action fnCancel)
		{
			_Host.SelectFile(sFilePath, sCaption, sFileTypeName, vsAllowedFileTypes, vsExcludeFileTypes, fnFileSelected, fnCancel);
		}

		public override void SaveFileAs(object aObjectToSave, string sCaption, string sFileTypeName,
			string sDefaultFileName, string sDefaultFileExtension, string sDefaultDestinationDirectory,
			Action<Stream, object, string> fnSaveFileToStream, Action fnCancel)
		{
			_Host.SaveFileAs(aObjectToSave, sCaption, sFileTypeName, sDefaultFileName, sDefaultFileExtension,
				sDefaultDestinationDirectory, fnSaveFileToStream, fnCancel);
		}

		public override void PrintReport(ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			_Host.PrintReport(aReport, aPageFormat);
		}

		public override void ShowPDF(string sFileName)
		{
			_Host.ShowPDF(sFileName);
		}

		#endregion

		#region Components

		/// <summary>
		/// Toolbar buttons go to the toolbar of the window or dock; without a toolbar factory the
		/// button exists but is shown nowhere.
		/// </summary>
		protected override FormToolbarComponent AddToolbarComponent(FormButtonKind nKind = FormButtonKind.ToolOnly)
		{
			FormToolbarComponent aComponent = (m_aToolbarFactory != null)
				? m_aToolbarFactory.AddToolbarComponent(this, nKind)
				: new FormToolbarComponent(this, nKind);
			AddToolbarComponent(aComponent);
			return aComponent;
		}

		protected FormBannerComponent AddBannerComponent()
		{
			return FormComponentFactory.AddBannerComponent(this);
		}

		protected FormNotificationComponent AddNotificationComponent()
		{
			return FormComponentFactory.AddNotificationComponent(this);
		}

		protected FormImageSelectorComponent AddImageSelectorComponent(string sLabel)
		{
			return FormComponentFactory.AddImageSelectorComponent(this, sLabel);
		}

		#endregion

		#region WPF

		/// <summary>
		/// The window the panel is shown in, or null.
		/// </summary>
		public Window FormWindow
		{
			get { return (m_aContainer is DependencyObject aElement) ? Window.GetWindow(aElement) : null; }
		}

		/// <summary>
		/// A WPF resource by key, from the container upwards and then the application; null if none.
		/// </summary>
		public virtual object GetResource(string sKey)
		{
			return _FindResource(sKey);
		}

		public Style GetStyle(string sKey)
		{
			return GetResource(sKey) as Style;
		}

		public Style GetStyle(Type aTargetType)
		{
			return _FindResource(aTargetType) as Style;
		}

		public DataTemplate GetDataTemplate(string sKey)
		{
			return GetResource(sKey) as DataTemplate;
		}

		public ControlTemplate GetControlTemplate(string sKey)
		{
			return GetResource(sKey) as ControlTemplate;
		}

		/// <summary>
		/// Prints the report the panel makes of the object (FormCreateReport) on the default
		/// printer; nothing when the panel makes none.
		/// </summary>
		public void Print(object aObject)
		{
			ReportDocument aReport = FormCreateReport(aObject);
			if (aReport != null) PrintWin32.Print(aReport, FormPageFormat);
		}

		/// <summary>
		/// Shows the panel's report of the object in the print preview.
		/// </summary>
		public void PrintPreview(object aObject)
		{
			ReportDocument aReport = FormCreateReport(aObject);
			if (aReport != null) PrintWin32.PrintPreview(aReport, FormPageFormat);
		}

		/// <summary>
		/// Writes the panel's report of the object to a PDF file.
		/// </summary>
		public void PrintPDF(object aObject)
		{
			ReportDocument aReport = FormCreateReport(aObject);
			if (aReport != null) PrintWin32.PrintPDF(aReport, FormPageFormat);
		}

		/// <summary>
		/// Extra space above the next component row, e.g. before a heading.
		/// </summary>
		public void SetTopMargin(double nTopMargin)
		{
			m_nNextTopMargin = nTopMargin;
		}

		/// <summary>
		/// Adds a component's row below the others; called by FormComponentImpl.
		/// </summary>
		internal void AddRow(FrameworkElement aRow)
		{
			if (m_nNextTopMargin > 0)
			{
				Thickness tMargin = aRow.Margin;
				tMargin.Top += m_nNextTopMargin;
				aRow.Margin = tMargin;
				m_nNextTopMargin = 0;
			}
			if (m_aRows is StackPanel aRows) aRows.Children.Add(aRow);
		}

		internal void RemoveRow(FrameworkElement aRow)
		{
			if (m_aRows is StackPanel aRows) aRows.Children.Remove(aRow);
		}

		private void _CreateRows(object aContainer)
		{
			StackPanel aRows = new StackPanel();
			aRows.Orientation = Orientation.Vertical;
			aRows.Margin = new Thickness(16, 8, 16, 8);
			if (aContainer is ContentControl aContentControl)
				aContentControl.Content = aRows;
			else if (aContainer is Decorator aDecorator)
				aDecorator.Child = aRows;
			else if (aContainer is Panel aPanel)
				aPanel.Children.Add(aRows);
			m_aRows = aRows;
		}

		private object _FindResource(object aKey)
		{
			object aResource = null;
			if (m_aContainer is FrameworkElement aElement)
				aResource = aElement.TryFindResource(aKey);
			if (aResource == null && Application.Current != null)
				aResource = Application.Current.TryFindResource(aKey);
			return aResource;
		}

		#endregion
	}
}
