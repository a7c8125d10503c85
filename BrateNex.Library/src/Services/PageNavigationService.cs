/*
 * Shares the current page title and language as bindable properties, raising PropertyChanged only
 * when a value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrateNex.Library.Services
{
    public class PageNavigationService : INotifyPropertyChanged
    {
        private string _pageTitle;
        private string _currentLanguage;

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }
        public string CurrentLanguage
        {
            get => _currentLanguage;
            set => SetProperty(ref _currentLanguage, value);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Equals compares values through object.Equals, so assigning the same string again raises
        /// nothing. CallerMemberName supplies the property name, for example "PageTitle" from that
        /// setter.
        /// </summary>
        private bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
