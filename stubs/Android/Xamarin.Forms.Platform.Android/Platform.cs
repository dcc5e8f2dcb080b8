// Stand-in for Xamarin.Forms.Platform.Android.Platform (the AppCompat platform that puts the app's
// pages on the screen). No views are drawn: it keeps which pages are on the screen (the top modal
// page, else the main page, and inside it the current page of navigation, tabbed and carousel pages
// and both parts of a flyout page) and, as Android's page renderers do when they attach and detach,
// sends them Appearing and Disappearing. The pages' alerts, action sheets and prompts open as
// AlertDialogs that wait for the user's answer. Hardware back closes an open flyout menu, else goes
// to the top modal page, which is closed if it doesn't handle it, else to the main page. A page on the screen and everything in it
// are platform-enabled, as their renderers would make them, and the page is laid out on the screen.
// Only the web views (their renderers load the pages and keep their history) and the entries with a
// renderer of the app's (SMEntry's, which listens to the keyboard's action key) get renderers. A QR
// scanner's renderer asks for the camera permission when it isn't granted yet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using XLabs.Forms.Controls;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Platform : IDisposable
    {
        static Platform current;
        static readonly ConditionalWeakTable<VisualElement, object> renderers = new ConditionalWeakTable<VisualElement, object>();
        static readonly ConditionalWeakTable<ZXing.Net.Mobile.Forms.ZXingScannerView, object> scanners = new ConditionalWeakTable<ZXing.Net.Mobile.Forms.ZXingScannerView, object>();
        readonly Application application;
        IReadOnlyList<Page> shown = new Page[0];

        internal Platform(Application application)
        {
            // One screen: a platform from an activity of an ended process gives way.
            current?.Dispose();
            current = this;
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                new AlertDialog(args.Title, args.Message, new[] { args.Cancel, args.Accept },
                    (button, text) => args.SetResult(args.Accept != null && button == args.Accept)).Show());
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                new AlertDialog(args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }),
                    (button, text) => args.SetResult(button)).Show());
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
                new AlertDialog(args.Title, args.Message, new[] { args.Cancel, args.Accept },
                    (button, text) => args.SetResult(button == args.Accept ? text : null), true, args.InitialValue).Show());
            Looper.MainLooper.Idle += Update;
        }

        /// <summary>The renderer made for an element (a web view or an entry, as above), else null.</summary>
        public static object GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The pages on the screen, from the top page down to the innermost current one.</summary>
        public static IReadOnlyList<Page> OnScreen(Application application)
        {
            var pages = new List<Page>();
            var modals = application.NavigationProxy.ModalStack;
            Add(modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage, pages);
            return pages;
        }

        static void Add(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                Add(flyout.Flyout, pages);
                Add(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
            {
                Add(container.CurrentPage, pages);
            }
        }

        void Update()
        {
            var now = OnScreen(application);
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            gone.ForEach(p => p.SendDisappearing());
            foreach (var page in come)
            {
                Enable(page);
                page.DescendantAdded -= OnDescendantAdded;
                page.DescendantAdded += OnDescendantAdded;
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.SendAppearing();
            }
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is HybridWebView web && !renderers.TryGetValue(web, out _))
            {
                var type = Registrar.Registered.GetHandlerType(web.GetType()) ?? typeof(HybridWebViewRenderer);
                var renderer = (HybridWebViewRenderer)Activator.CreateInstance(type);
                renderers.Add(web, renderer);
                renderer.SetElement(web);
            }
            if (element is Entry entry && Registrar.Registered.GetHandlerType(entry.GetType()) is Type entryType && !renderers.TryGetValue(entry, out _))
            {
                var renderer = (EntryRenderer)Activator.CreateInstance(entryType, Forms.Context);
                renderers.Add(entry, renderer);
                renderer.SetElement(entry);
            }
            if (element is ZXing.Net.Mobile.Forms.ZXingScannerView scanner && !scanners.TryGetValue(scanner, out _) && ActivityThread.Current != null
                && ActivityThread.CheckPermission(global::Android.Manifest.Permission.Camera) != global::Android.Content.PM.Permission.Granted)
            {
                scanners.Add(scanner, null);
                ActivityThread.RequestPermissions(ActivityThread.Current, new[] { global::Android.Manifest.Permission.Camera }, 0);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Enable(child);
            }
        }

        internal bool SendBackButtonPressed()
        {
            // An open flyout menu closes first, as the drawer does.
            var flyout = OnScreen(application).OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return true;
            }
            var modals = application.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                {
                    application.NavigationProxy.PopModalAsync();
                }
                return true;
            }
            return application.MainPage?.SendBackButtonPressed() ?? false;
        }

        public void Dispose()
        {
            Looper.MainLooper.Idle -= Update;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }
    }
}
