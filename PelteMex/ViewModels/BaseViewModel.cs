/*
 * Common base for the view models. SitesStore is resolved from DependencyService on every access,
 * and SetProperty raises PropertyChanged for IsBusy, Title and any subclass property that uses it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PelteMex.Models;
using PelteMex.Services;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public ISitesStore<Site> SitesStore => DependencyService.Get<ISitesStore<Site>>();

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// type's default comparer. CallerMemberName fills in the name of the calling property.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
