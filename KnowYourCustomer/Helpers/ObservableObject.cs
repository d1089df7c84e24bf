/*
 * Base for bindable objects: SetProperty stores a new value and raises PropertyChanged, named
 * after the calling property through CallerMemberName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.Helpers
{
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the value
        /// unchanged; onChanged runs after the store but before PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
