using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Navigation;

namespace SMFramework.ViewModels
{
    /// <summary>
    /// Base of the view models, and of the models that are shown and stored. Read-only members
    /// are not columns when a model is stored.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        /// <summary>
        /// Resolved on each use, so view models and models the container did not create can
        /// navigate too.
        /// </summary>
        public INavigator Navigator => Bootstrapper.Container.Resolve<INavigator>();

        /// <summary>
        /// The dialogs shown over the page (loading overlay).
        /// </summary>
        protected IUserDialogs DialogService => UserDialogs.Instance;

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value changes, or always when
        /// forceNotify is true.
        /// </summary>
        protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", bool forceNotify = false)
        {
            if (!forceNotify && EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return;
            }
            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Life cycle

        /// <summary>
        /// Called once, when the view model's page is first shown.
        /// </summary>
        protected virtual void OnStart()
        {
        }

        internal void Start()
        {
            OnStart();
        }

        /// <summary>
        /// Receives the parameter the page was opened with, before it is shown.
        /// </summary>
        public virtual Task ReceiveParam(object parameter)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnAppearing()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDisappearing()
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
