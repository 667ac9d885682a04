using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Windows;


namespace Galvira.Banking
{
	/// <summary>
	/// Interaction logic for OnlineTracesWindow.xaml
	/// </summary>
	public partial class OnlineTracesWindow : Window
	{
		// Constants
		private const int ICONSIZE                         = 16;


		// Instance Data
		private OnlineTracesView                        m_vTraces;
		/// <summary>
		/// Bound once as the list box ItemsSource and refilled in place, so Clear and Add show up
		/// in the list without rebinding.
		/// </summary>
		private ObservableCollection<TraceItem>         m_vTraceList;


		// Construction
		public OnlineTracesWindow(OnlineTracesView aTracesView)
		{
			// The manifest is read only to decide whether the Send button is offered at all.
			AppManifest aManifest = App.Singleton.Manifest;

			// Init instance data.
			m_vTraces                   = aTracesView;
			m_vTraceList                = new ObservableCollection<TraceItem>();

			// Create user interface.
			InitializeComponent();

			// Prepare controls for Banking UI.
			this.Title                  = Txt.Get("OnlineTracesWindow_Heading");
			m_aDeleteButton.Content     = Txt.Get("OnlineTracesWindow_DeleteMenuItem");
                        m_aDeleteButton.Click       += DeleteButton_Click;
			
			m_aSaveButton.Content       = Txt.Get("OnlineTracesWindow_SaveAsMenuItem");
			m_aSaveButton.Click        += SaveButton_Click;

			// If email address has not been set, offer no way to email the trace.
			if (String.IsNullOrEmpty(aManifest.AppSupportEMail))
				m_aSendButton.Visibility = Visibility.Collapsed;
			else
			{
				// Send is wired up only when a support address exists; otherwise the button stays
				// collapsed and never gets a click handler.
				m_aSendButton.Content   = Txt.Get("OnlineTracesWindow_SendMenuItem");
				m_aSendButton.Click    += SendButton_Click;
			}		

			m_aCloseButton.Content      = Txt.Get("OnlineTracesWindow_Close");
			m_aCloseButton.Click       += CloseButton_Click;

			// Prepare tab pages
			m_aDocketTabItem.Header     = Txt.Get("OnlineTracesWindow_DocketTab");
			m_aDetailTabItem.Header     = Txt.Get("OnlineTracesWindow_DetailTab");

			// Load list of all trace entries.
			_FillTraceListBox();
			// Assigned after the first fill; because the collection is observable, later refills
			// still reach the list box.
			m_aTraceListBox.ItemsSource = m_vTraceList;

			// No trace selected yet.
			_FillDocketStackPanel(null);

			// Update button states
			_UpdateButtonStates();
		}
		
		// Close
		protected override void OnClosed(EventArgs e)
		{
			// Pairs with RegisterWindow in Window_Loaded.
			FormWindows.UnregisterWindow(this);
			base.OnClosed(e);
		}

		// Fill list box with list of all online traces.
		private void _FillTraceListBox()
		{
			// Clear out previous contents.
			m_vTraceList.Clear();

			// Load entire list
			foreach (OnlineTrace aTrace in m_vTraces.GetObjects())
			{
				TraceItem aTraceItem        = new TraceItem();
				aTraceItem.Tag              = aTrace;
				aTraceItem.Title            = aTrace.Title;
				// Culture-dependent text such as a short date, a space, then the long time. It is
				// for display only and not meant to be sorted or parsed.
				aTraceItem.Date             = aTrace.TimeStamp.ToShortDateString() + " " + aTrace.TimeStamp.ToLongTimeString();

				// A trace shows the worst icon among its docket items, which may map to no image
				// at all.
				aTraceItem.Icon             = _GetDocketIconImageSource(aTrace.DocketItems.WorstIcon);

				m_vTraceList.Add(aTraceItem);
			}
		}

		// Convert a docket icon into an image source
		private ImageSource _GetDocketIconImageSource(OnlineDocketIcon Icon)
		{
			// Only the four status icons have images. Layout and progress markers return null, so
			// their Image element stays empty but still reserves its space in the row.
			switch (Icon)
			{
				case OnlineDocketIcon.None:
					break;
				case OnlineDocketIcon.Heading1:
					break;
				case OnlineDocketIcon.Heading2:
					break;
				case OnlineDocketIcon.Progress:
					break;
				case OnlineDocketIcon.SendRecv:
					break;
				case OnlineDocketIcon.Success:
					return ShinyResource.ShinyIconStatusSuccess;
				case OnlineDocketIcon.Info:
					return ShinyResource.ShinyIconStatusInfo;
				case OnlineDocketIcon.Error:
					return ShinyResource.ShinyIconStatusWarn;
				case OnlineDocketIcon.Fatal:
					return ShinyResource.ShinyIconStatusFail;
			}
			return null;
		}

		// Fill list box with docket items of selected trace.
		private void _FillDocketStackPanel(TraceItem aSelectedTrace)
		{
			// Clear out previous contents.
			m_aDocketStackPanel.Children.Clear();

			// No selected trace, don't fill list box.
			if (aSelectedTrace == null)
				return;

			// The Tag always holds the OnlineTrace set by _FillTraceListBox.
			OnlineTrace aTrace = (OnlineTrace)aSelectedTrace.Tag;

			foreach (OnlineDocketItem aDocketItem in aTrace.DocketItems)
			{
				// Border that contains docket item
				Border    aBorder   = new Border();

				// Docket item entry as DockPanel
				DockPanel aCell     = new DockPanel();
				aCell.LastChildFill = true;
				aCell.Margin        = new Thickness(0,4,0,4);
				aCell.Tag           = aTrace; // for SelectionChanged event handler
				
				// Icon for docket item entry
				Image aItemIcon             = new Image();
				DockPanel.SetDock(aItemIcon, Dock.Left);
				aItemIcon.Source            = _GetDocketIconImageSource(aDocketItem.Icon);
				aItemIcon.Stretch           = Stretch.None;
				aItemIcon.Width             = ICONSIZE;
				aItemIcon.VerticalAlignment = VerticalAlignment.Center;
				aItemIcon.Margin            = new Thickness(8,0,0,0);

				// Docket item entry as TextBlock
				TextBlock aItemTextBlock    = new TextBlock();
				DockPanel.SetDock(aItemTextBlock, Dock.Left);
				aItemTextBlock.Text         = aDocketItem.Text;
				aItemTextBlock.TextWrapping = TextWrapping.Wrap;
				aItemTextBlock.Margin       = new Thickness(8,0,0,0);
				aItemTextBlock.Focusable    = true;
				aItemTextBlock.Foreground   = new SolidColorBrush(AppTheme.Singleton.ShinyColorTextPrimary);

				// Bold and Medium items act as section headings: heavier text on an alternate-row
				// background. All other items keep the default weight and no background.
				switch (aDocketItem.Icon)
				{
					case OnlineDocketIcon.Heading1:
						aItemTextBlock.FontWeight    = FontWeights.Bold;
						aBorder.Background           = new SolidColorBrush(AppTheme.Singleton.ShinyColorAlternateRow);
						break;
					
					case OnlineDocketIcon.Heading2:
						aItemTextBlock.FontWeight    = FontWeights.Medium;
						aBorder.Background           = new SolidColorBrush(AppTheme.Singleton.ShinyColorAlternateRow);
						break;
				}

				// Add DockItem to Border
				aCell.Children.Add(aItemIcon);
				aCell.Children.Add(aItemTextBlock);
				aBorder.Child = aCell;

				// Add Border to StackPanel
				m_aDocketStackPanel.Children.Add(aBorder);
			}
		}

		// Show details of selected trace.
		private void _ShowSelectedTrace(TraceItem SelectedTrace)
		{
			m_aDetailParagraph.Inlines.Clear();

			if (SelectedTrace != null)
			{
				// Trace data is loaded again each time a single trace is selected. A null result
				// or null text leaves the log pane empty.
				OnlineTraceData aTraceData = ((OnlineTrace)SelectedTrace.Tag).LoadTraceData();

				if (aTraceData != null && aTraceData.TraceText != null)
					m_aDetailParagraph.Inlines.Add(aTraceData.TraceText);
			}
		}


		// Save the selected trace in a file.
		private void _SaveSelectedTrace()
		{
			OnlineTrace aTrace = _SelectedTrace();
			if (aTrace == null)
				return;

			Payments aPaymentForms = new Payments(new BankingFormHost(this));
			aPaymentForms.HelpSaveTrace(aTrace);
		}

		// Send the selected trace by email.
		private void _SendSelectedTrace()
		{
			if (m_aTraceListBox.SelectedItem != null)
			{
				OnlineTrace aTrace = _SelectedTrace();

				if (aTrace != null)
				{
					Payments aPaymentForms = new Payments(new BankingFormHost(this));
					aPaymentForms.HelpSendTraceByEMail(aTrace);
				}
			}
		}


		// Return the currently selected trace.
		private OnlineTrace _SelectedTrace()
		{
			TraceItem aTraceItem        = (TraceItem)m_aTraceListBox.SelectedItem;

			if (aTraceItem == null)
				return null;

			return (OnlineTrace)aTraceItem.Tag;
		}

		// Delete the selected traces.
		private void _DeleteSelectedTraces()
		{
			// The list is rebuilt from the view afterwards, so deleted traces disappear and
			// nothing stays selected. Both detail panes are cleared to match.
			m_vTraces.Delete(_GetSelection(), new FormHost(this));
			_FillTraceListBox();
			_ShowSelectedTrace(null);
			_FillDocketStackPanel(null);
		}


		// Return selected modelobjects from list box.
		private ModelObjectList _GetSelection()
		{
			ModelObjectList aSelection = new ModelObjectList();

			foreach (object aItem in m_aTraceListBox.SelectedItems)
			{
				TraceItem aTraceItem = (TraceItem)aItem;
				OnlineTrace aTrace = (OnlineTrace)aTraceItem.Tag;
				aSelection.Add(aTrace);
			}

			return aSelection;
		}

		// Update user interface.
		private void _UpdateButtonStates()
		{
			// Delete accepts any non-empty selection; Save and Send need exactly one trace.
			m_aDeleteButton.IsEnabled = m_aTraceListBox.SelectedItem != null;
			m_aSaveButton.IsEnabled   =
			m_aSendButton.IsEnabled   = m_aTraceListBox.SelectedItems.Count == 1;
		}


		// Window has been loaded.
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FormWindows.RegisterWindow(this);
                        // Selecting the first trace raises SelectionChanged, which fills both
                        // panes and sets the button states.
                        if (m_aTraceListBox.Items.Count > 0)
				m_aTraceListBox.SelectedIndex = 0;
		}



		// User has pressed Save button.
		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			_SaveSelectedTrace();
		}

		// User has pressed Send button.
		private void SendButton_Click(object sender, RoutedEventArgs e)
		{
			_SendSelectedTrace();
		}

		// User has pressed Delete button.
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			_DeleteSelectedTraces();
		}

		// User has pressed Close button.
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the window. It is only valid when the window was opened
			// with ShowDialog and throws otherwise.
			DialogResult = true;
		}



		// User has selected some traces.
		private void TraceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The panes show content only for a single selection. Zero or several selected traces
			// leave both empty.
			if (m_aTraceListBox.SelectedItems.Count == 1)
			{
				_ShowSelectedTrace((TraceItem)m_aTraceListBox.SelectedItem);
				_FillDocketStackPanel((TraceItem)m_aTraceListBox.SelectedItem);
			}
			else
			{
				_ShowSelectedTrace(null);
				_FillDocketStackPanel(null);
			}

			_UpdateButtonStates();
		}

	}


	// Item for list box of online traces.
	public class TraceItem : INotifyPropertyChanged
	{
		// Instance Data
		private object m_aTag;
		private String m_sTitle;
		private String m_sDate;
		private ImageSource m_sIcon;


		// INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;


		// Set property value and notify listeners.
		public virtual void SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
		{
			// The event is raised on every set, even when the value is unchanged.
			storage = value;
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		// Return object that contains information about selected trace.
		public object Tag
		{
			get { return m_aTag; }
			set {
                SetProperty<object>(ref m_aTag, value, "Tag");
            }
		}


		// Return display title.
		public String Title
		{
			get { return m_sTitle; }
			set
			{
                SetProperty<string>(ref m_sTitle, value, "Title");
            }
		}


		// Return date and time of trace as formatted text.
		public String Date
		{
			get { return m_sDate; }
			set
			{
                SetProperty<string>(ref m_sDate, value, "Date");
            }
		}


		// Return icon that shows the trace status.
		public ImageSource Icon
		{
			get { return m_sIcon; }
			set {
                SetProperty<ImageSource>(ref m_sIcon, value, "Icon");
            }
		}
	}
}
