/*
 * Extends the XLabs hybrid web view so that callers can ask about back navigation, and trigger it,
 * through events. It also registers JavaScript callbacks, but only when the app is online and
 * neither version check returns true. Back and CanGoBackWV each raise an event whose handler
 * writes the answer into resultOfGoingBack; if no handler sets it, the answer stays false.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
    using BelroFen.Helpers;
    using BelroFen.Platform;
    using BelroFen.Managers;
using XLabs.Serialization;

namespace BelroFen.Controls
{
    public class CachedHybridWebView : XLabs.Forms.Controls.HybridWebView
    {
        public event EventHandler<BackButtonEventArgs> GoBack;
        public event EventHandler<BackButtonEventArgs> CanGoBack;

        public event EventHandler<EventArgs> DisposeEvent;

        public bool Back()
        {
            var evt = new BackButtonEventArgs();
            evt.resultOfGoingBack = false;
            // The same args object is read back after the call, so a subscriber must set
            // resultOfGoingBack synchronously inside its handler for the value to be returned.
            this.GoBack(this, evt);                
            return evt.resultOfGoingBack;
        }

        public bool CanGoBackWV()
        {
            var evt = new BackButtonEventArgs();
            evt.resultOfGoingBack = false;
            this.CanGoBack(this, evt);
            return evt.resultOfGoingBack;
        }

        public void DisposeEv()
        {
            this.DisposeEvent(this, null);
        }

        
        public CachedHybridWebView(IJsonSerializer jsonSerializer)
        : base(jsonSerializer)
        {
           
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so registration may finish after
        /// this method returns. The base RegisterCallback is marshalled onto the main thread.
        /// </summary>
        public async void RegisterCallbackAsync(string name, Action<string> action)
        {
            bool activateJS = await ConnectionManager.OffLineModeAsync() == false;

            // Each later check runs only while activateJS is still true. Going offline skips both
            // version queries, and IsVersion23 being true skips IsVersion21.
            if (activateJS)
                activateJS = !(await VersionManager.IsVersion23());

            if (activateJS)
                activateJS = !(await VersionManager.IsVersion21());

            if (activateJS)
            {
                
                DependencyService.Get<IPlatformFeatures>().WriteLog("REGISTER FUNCTIONCALLBACK",CustomLogPriority.Information);

                Device.BeginInvokeOnMainThread(() =>
                {
                    base.RegisterCallback(name, action);
                });
            }
        }
    }
    
}
