using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TortaRex;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Base.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a property really changes, and goes to a shell route.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Goes to the shell route, telling analytics where to.
        /// </summary>
        protected async void GoTo(string route)
        {
            var tag = this + ".GoTo";
            try
            {
                Analytics.Instance.OnNavigateTo(route);
                await Shell.Current.GoToAsync(route);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
    }
}
