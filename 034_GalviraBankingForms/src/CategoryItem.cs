/*
 * Wraps a Category for WPF data binding, exposing its name, description, a tinted icon and
 * visibility flags that depend on whether the icon name and name are present. The expansion state
 * is read from and written to the wrapped Category, while the checked state is kept only in this
 * wrapper; both raise PropertyChanged only when the stored value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinModelClient;

namespace Galvira.BankingForms
{
    public class CategoryItem : INotifyPropertyChanged
    {
        public CategoryItem(Category aCat)
        {
            m_aCat = aCat;
        }

        public Category Category { get { return m_aCat; } }

        public ImageSource Icon
        {
            get
            {
                // The tinted icon is built on the first read and cached, so later reads return the
                // same image even if the theme colour changes.
                if (m_aCatIconImageSource == null)
                {
                    m_aCatIconImageSource =
                        ((AppImageLibraryImpl)BankingUI.CategoryImageLibrary).GetTintedImage(
                            m_aCat.EffectiveIconName,
                            AppTheme.Singleton.ShinyColorTextSecondary
                        );
                }

                return m_aCatIconImageSource;
            }
        }

        public System.Windows.Visibility IconVisibility
        {
            get
            {
                // The icon is hidden only when the icon name is null; an empty name still counts
                // as visible.
                if (m_aCat.EffectiveIconName == null)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public String Name { get { return m_aCat.Name; } }

        public System.Windows.Visibility NameVisibility
        {
            get
            {
                // The name shows only when it is neither null nor empty.
                if (!String.IsNullOrEmpty(Name))
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public String Description { get { return m_aCat.Description; } }

        /// <summary>
        /// Math.Round uses round-half-to-even by default, so a font size of 12.5 gives 12 and 13.5
        /// gives 14.
        /// </summary>
        public int TextSize { get { return (int)Math.Round(((AppTheme)AppTheme.Singleton).ShinyFontNormal.FontSize); } }

        public bool IsExpanded
        {
            get { return m_aCat.IsExpanded; }
            set
            {
                if (value != m_aCat.IsExpanded)
                {
                    m_aCat.IsExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        public bool? IsChecked
        {
            get { return m_fIsChecked; }
            set
            {
                // A null value is stored as false, so setting null while the item is unchecked
                // raises no event.
                bool fv = value.GetValueOrDefault();
                if (fv != m_fIsChecked)
                {
                    m_fIsChecked = fv;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs aEventArgs)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, aEventArgs);
        }

        public override string ToString()
        {
            // An empty name is still returned; the description is used only when the name is null.
            return Name ?? Description;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Category m_aCat;
        private ImageSource m_aCatIconImageSource;
        private bool m_fIsChecked = false;
    }
}
