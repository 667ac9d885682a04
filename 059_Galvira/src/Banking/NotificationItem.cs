/*
 * Shows one model notification as a WPF control inside NotificationsControl. It exposes the
 * notification's text together with brushes and images that the template binds to. Colors depend
 * on the notification's severity, and every brush property builds a new brush each time it is
 * read. Only the leading icon is computed once, at construction. The collapsed state lives on the
 * model notification. Clicks, Return and Space activate the notification through the hosting
 * NotificationsControl, while the minus/left and plus/right keys collapse and expand it. The
 * chevron and close buttons of the template are wired up when the template is applied.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Windows;

namespace Galvira.Banking
{
    #region NotificationItem

    /// <summary>
    /// Powers <see cref="NotificationsControl"/>.
    /// </summary>
    public class NotificationItem : Control, IDisposable, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Default <see cref="NotificationItem"/> constructor.
        /// </summary>
        public NotificationItem(ModelNotification aModelNotification)
        {
            m_aModelNotification = aModelNotification;
            // The leading icon is resolved once here, using the severity at that time.
            m_aIconSource = _GetNotificationIconSource(aModelNotification);
        }

        /// <summary>
        /// <see cref="IDisposable"/> implementation.
        /// </summary>
        public void Dispose()
        {
            // none owned
            m_aModelNotification = null;
            // After this, the properties backed by the model must not be read, because each one
            // dereferences the cleared field.
            m_aIconSource = null;
        }
        #endregion Constructors

        #region Public methods
        public string NotificationID => m_aModelNotification.ID;

        public string SubjectText => m_aModelNotification.Subject;

        public string BodyText => m_aModelNotification.BodyText;

        public string AmountText => m_aModelNotification.AmountText;

        public bool IsCollapsed
        {
            get { return m_aModelNotification.IsCollapsed; }
            // The change is raised even when the value does not differ. ChevronIconSource is
            // raised as well because its direction depends on the collapsed state.
            set
            {
                m_aModelNotification.IsCollapsed = value;
                _PropertyChanged("IsCollapsed");
                _PropertyChanged("ChevronIconSource");
            }
        }

        public ImageSource IconSource => m_aIconSource;

        public ImageSource ChevronIconSource
        {
            get
            {
                // A collapsed notification points the chevron right and an expanded one points it
                // down. Notifications that cannot collapse get null.
                if (m_aModelNotification.IsCollapsible)
                {
                    return ShinyChevron.CreateChevron(m_aModelNotification.IsCollapsed ? ShinyChevronDirection.Right : ShinyChevronDirection.Down, this.IconColorBrush);
                }
                return null;
            }
        }

        public ImageSource CloseIconSource
        {
            get
            {
                // Excluding the X path from a circle of radius 7 centered at (7,7) leaves a filled
                // disc with the X cut out. The X runs from 3.5 to 10.5, so it lies inside the
                // disc. The result is then drawn on an 18-pixel tile. Notifications that cannot be
                // dismissed get null.
                if (m_aModelNotification.Dismissable)
                {
                    // Cut the geometry of "x" out of an ellipse
                    Brush aIconColor = IconColorBrush;
                    GeometryDrawing aGeometryDrawing = new();
                    aGeometryDrawing.Brush = aIconColor;
                    EllipseGeometry aTileEllipseGeometry = new(new Point(7, 7), 7, 7);
                    Geometry aNoteXGeometry = Geometry.Parse("M 4.5,3.5 L 7,6 L 9.5,3.5 L 10.5,4.5 L 8,7 L 10.5,9.5 L 9.5,10.5 L 7,8 L 4.5,10.5 L 3.5,9.5 L 6,7 L 3.5,4.5 z");
                    CombinedGeometry aTileXGeometry = new(GeometryCombineMode.Exclude, aTileEllipseGeometry, aNoteXGeometry);
                    aGeometryDrawing.Geometry = aTileXGeometry;
                    return new DrawingImage() { Drawing = ShinyHelper.CreateDrawingOnTile(aGeometryDrawing, 18) };
                }
                return null;
            }
        }

        public string AccessibilityName => m_aModelNotification.Subject;

        public Brush BackColorBrush => new SolidColorBrush(_GetBackColor(m_aModelNotification.Severity));

        public Brush IconColorBrush => new SolidColorBrush(_GetIconColor(m_aModelNotification.Severity));

        public Brush ForeColorBrush => new SolidColorBrush(_GetForeColor(m_aModelNotification.Severity));

        public Brush AmountColorBrush
        {
            get
            {
                // Plain notifications color the amount by sign: a negative DecValue uses the minus
                // color, and zero or a positive value uses the plus color. Any other severity uses
                // the foreground brush.
                if (m_aModelNotification.Severity == ModelNotificationSeverity.None)
                {
                    return new SolidColorBrush(m_aModelNotification.DecValue < 0 ? AppTheme.Singleton.ShinyColorTextMinusAmount : AppTheme.Singleton.ShinyColorTextPlusAmount);
                }
                return this.ForeColorBrush;
            }
        }

        /// <summary>
        /// This yields null unless the control is an item container of a NotificationsControl; in
        /// that case activation does nothing.
        /// </summary>
        internal NotificationsControl ParentNotificationsControl => ItemsControl.ItemsControlFromItemContainer(this) as NotificationsControl;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Either template part may be missing, and the matching handler is then simply not
            // attached.
            if (Template.FindName("PART_ChevronButton", this) is Button aChevronButton)
            {
                aChevronButton.Click += ChevronButton_Click;
            }

            if (Template.FindName("PART_CloseButton", this) is Button aCloseButton)
            {
                aCloseButton.Click += CloseButton_Click;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Presses already handled, for example by a child button, are skipped so that they do
            // not also activate the notification.
            if (!e.Handled)
            {
                // Taking focus lets the following key presses reach OnKeyDown.
                this.Focus(); // capture keyboard action
                e.Handled = true;
                _ActivateNotification();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.Space:
                        e.Handled  = true;
                        _ActivateNotification();
                        break;
                    case Key.Left:
                    case Key.Subtract:
                    case Key.OemMinus:
                        // The collapse and expand keys are only consumed when the notification can
                        // collapse; otherwise the event is left unhandled so it continues routing.
                        if (m_aModelNotification.IsCollapsible)
                        {
                            e.Handled = true;
                            this.IsCollapsed = true;
                        }
                        break;
                    case Key.Right:
                    case Key.Add:
                    case Key.OemPlus:
                        if (m_aModelNotification.IsCollapsible)
                        {
                            e.Handled = true;
                            this.IsCollapsed = false;
                        }
                        break;
                }
            }
        }

        private void ChevronButton_Click(object aSender, RoutedEventArgs e)
        {
            this.IsCollapsed = !this.IsCollapsed;
            e.Handled = true;
        }

        private void CloseButton_Click(object aSender, RoutedEventArgs e)
        {
            // The model notification is dismissed; this control changes nothing itself.
            m_aModelNotification.Dismiss();
            e.Handled = true;
        }
        #endregion Public methods

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private void _PropertyChanged(string sPropertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(sPropertyName));
        }
        #endregion INotifyPropertyChanged

        #region Private methods
        private void _ActivateNotification()
        {
            this.ParentNotificationsControl?.ActivateNotification(m_aModelNotification);
        }

        private static Color _GetBackColor(ModelNotificationSeverity nSeverity)
        {
            switch (nSeverity)
            {
                // The default Color has all channels zero, so it is fully transparent; unknown
                // severities also get it.
                case ModelNotificationSeverity.None: return new Color();
                case ModelNotificationSeverity.Success: return AppTheme.Singleton.ShinyMessageSuccessBackColor;
                case ModelNotificationSeverity.Info: return AppTheme.Singleton.ShinyMessageInfoBackColor;
                case ModelNotificationSeverity.Warn: return AppTheme.Singleton.ShinyMessageWarnBackColor;
                case ModelNotificationSeverity.Error: return AppTheme.Singleton.ShinyMessageErrorBackColor;
                case ModelNotificationSeverity.Branding: return AppTheme.Singleton.ShinyMessageBrandingBackColor;
                default: return new Color();
            }
        }

        private static Color _GetForeColor(ModelNotificationSeverity nSeverity)
        {
            switch (nSeverity)
            {
                case ModelNotificationSeverity.None: return AppTheme.Singleton.ShinyColorTextPrimary;
                case ModelNotificationSeverity.Success: return AppTheme.Singleton.ShinyMessageSuccessTextColor;
                case ModelNotificationSeverity.Info: return AppTheme.Singleton.ShinyMessageInfoTextColor;
                case ModelNotificationSeverity.Warn: return AppTheme.Singleton.ShinyMessageWarnTextColor;
                case ModelNotificationSeverity.Error: return AppTheme.Singleton.ShinyMessageErrorTextColor;
                case ModelNotificationSeverity.Branding: return AppTheme.Singleton.ShinyMessageBrandingTextColor;
                default: return AppTheme.Singleton.ShinyColorTextPrimary;
            }
        }

        private static Color _GetIconColor(ModelNotificationSeverity nSeverity)
        {
            // Plain notifications use the secondary text color for icons, and every other severity
            // reuses its foreground color.
            if (nSeverity == ModelNotificationSeverity.None)
            {
                return AppTheme.Singleton.ShinyColorTextSecondary;
            }
            return _GetForeColor(nSeverity);
        }

        private static ImageSource _GetNotificationIconSource(ModelNotification aModelNotification)
        {
            ImageSource aImageSource = null;
            string sIconName = aModelNotification.IconName;
            // Without an icon name, IconSource stays null.
            if (!string.IsNullOrEmpty(sIconName))
            {
                Color aIconColor = _GetIconColor(aModelNotification.Severity);
                aImageSource = FormImageSources.Singleton.GetIconSource(sIconName, IMAGESIZE, aIconColor);
            }
            return aImageSource;
        }
        #endregion Private methods

        #region Private fields and constants
        private const int IMAGESIZE = 24;

        private ModelNotification m_aModelNotification;
        private ImageSource m_aIconSource;
        #endregion Private fields and constants
    }
    #endregion NotificationItem
}
