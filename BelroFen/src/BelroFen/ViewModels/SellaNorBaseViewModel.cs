/*
 * Adds an offline-network flag to the base view model, set through SetProperty so bindings see
 * each change.
 */
using SMFramework.ViewModels;

namespace BelroFen.ViewModels
{
    public abstract class SellaNorBaseViewModel : BaseViewModel
    {
        public bool _networkStatusOffline;
        public bool NetworkStatusOffline
        {
            get { return _networkStatusOffline; }
            set { SetProperty(ref _networkStatusOffline, value); }
        }

    }
}
