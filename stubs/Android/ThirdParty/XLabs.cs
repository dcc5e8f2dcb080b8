// Stand-in for the Android parts of XLabs: the device (AndroidDevice, its display as the headless
// device has it, portrait), the ServiceStack JSON serializer (Json.NET does the work) and the
// HybridWebViewRenderer with its web view client, which loads the element's pages into the web view
// (no page runs) and tells the element each page the web view has finished.
using System;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;

namespace XLabs.Platform.Device
{
    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public IDisplay Display { get; } = new AndroidDisplay();

        public XLabs.Enums.Orientation Orientation => XLabs.Enums.Orientation.Portrait;

        sealed class AndroidDisplay : IDisplay
        {
            public int Height => (int)Xamarin.Forms.Device.Info.PixelScreenSize.Height;

            public int Width => (int)Xamarin.Forms.Device.Info.PixelScreenSize.Width;

            public double Scale => Xamarin.Forms.Device.Info.ScalingFactor;
        }
    }
}

namespace XLabs.Serialization.ServiceStack
{
    public class JsonSerializer : XLabs.Serialization.JsonNET.JsonSerializer
    {
    }
}

namespace XLabs.Forms.Controls
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        public static Func<HybridWebViewRenderer, Client> GetWebViewClientDelegate { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(Context);
                Control.SetWebViewClient(GetWebViewClient());
            }
            base.OnElementChanged(e);
            Load(e.NewElement.Source?.AbsoluteUri ?? e.NewElement.Content);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HybridWebView.Source) || e.PropertyName == nameof(HybridWebView.Content))
            {
                Load(e.PropertyName == nameof(HybridWebView.Source) ? Element.Source?.AbsoluteUri : Element.Content);
            }
        }

        /// <summary>Loads an address or HTML into the web view, which keeps it in its history.</summary>
        private void Load(string page)
        {
            if (page != null)
            {
                Control.LoadUrl(page);
            }
        }

        protected virtual Client GetWebViewClient() => GetWebViewClientDelegate?.Invoke(this) ?? new Client(this);

        public class Client : WebViewClient
        {
            public Client(HybridWebViewRenderer renderer)
            {
                Renderer = renderer;
            }

            protected HybridWebViewRenderer Renderer { get; }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url) => Renderer.Element?.OnLoadFinished();
        }
    }
}
