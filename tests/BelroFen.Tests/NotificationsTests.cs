/*
 * Exercises the notification inbox and push delivery of a signed-in user. Each test signs in,
 * opens the inbox through the root view's menu, then swipes, filters, plays or pushes, and waits
 * for the view models and the device's list of posted notifications to change. The root field
 * holds the current test's RootView so that Detail and Inbox can reach its navigation stack. Inbox
 * is called again after each change to get a freshly built page whose rows are read anew. Push
 * waits for the app's topic subscription, sends a message as the device delivers it and returns
 * the posted Android notification, which later tests tap, count or expect to be gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Firebase.Messaging;
using SMFramework.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCalendar.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;
using Application = Xamarin.Forms.Application;
using Notification = BelroFen.Models.Notification;

namespace BelroFen.Tests
{
    // The notification inbox of demo against the server stand-in, where each alarm episode of
    // FT-101 (every 20 minutes, sent: status 0) and LT-104 (recognized: status 3) notifies; and
    // push messages delivered by the device to the topics the app subscribes to.
    public class NotificationsTests : TestApp
    {
        /// <summary>
        /// Set at the start of each test; the test that restarts the app assigns it again to the
        /// new root.
        /// </summary>
        RootView root;

        /// <summary>
        /// The cast throws if the detail is not a navigation page.
        /// </summary>
        NavigationPage Detail => (NavigationPage)root.Detail;

        // The Notifications page from the menu once its first page (30) has loaded; a page
        // already shown is waited out until the menu has made a new one.
        async Task<NotificationsView> Inbox(Page shown = null)
        {
            // Runs on the main thread because NavigateTo changes the detail's navigation stack.
            await Device.InvokeOnMainThreadAsync(() => root.NavigateTo(MenuOptions.OPTIONS[typeof(NotificationsVM)]));
            return await Until(() => Detail.CurrentPage is NotificationsView page && page != shown
                && Vm(page).Notifications.Count == 30 ? page : null);
        }

        /// <summary>
        /// Casts without checking, so it is only called with a page known to be the inbox.
        /// </summary>
        static NotificationsVM Vm(Page page) => (NotificationsVM)page.BindingContext;

        /// <summary>
        /// Single throws if the page holds no list or more than one.
        /// </summary>
        static SfListView List(Page page) => Tree(page).OfType<SfListView>().Single();

        // The newest notification that has only been sent (FT-101's).
        static Notification Sent(Page page) => Vm(page).Notifications.First(n => n.Status == 0);

        /// <summary>
        /// The row is found by its current index in the view model's list. The offset decides the
        /// action: the tests swipe 120 left for details, 100 right to mark read and 300 right to
        /// recognize.
        /// </summary>
        static Task Swipe(Page page, Notification row, SwipeDirection direction, double offset) =>
            Device.InvokeOnMainThreadAsync(() => List(page).Swipe(Vm(page).Notifications.IndexOf(row), direction, offset));

        // The list emptied and filled again with its first page after the user's action.
        static async Task<List<Notification>> Reload(NotificationsVM vm, Action action)
        {
            // Records a Reset, so a list that still holds the old thirty rows is not taken for the
            // reloaded one.
            bool cleared = false;
            // The handler is attached before the action runs, so a Reset raised straight away is
            // not missed.
            vm.Notifications.CollectionChanged += (s, e) => cleared |= e.Action == NotifyCollectionChangedAction.Reset;
            await Device.InvokeOnMainThreadAsync(action);
            // Returns a copy, so later changes to the collection do not alter what the test
            // checks.
            return await Until(() => cleared && vm.Notifications.Count == 30 ? vm.Notifications.ToList() : null);
        }

        [Fact]
        public async Task TheInboxListsTheLastDaysNewestFirstAndScrollingLoadsTheOlderOnes()
        {
            root = await SignedIn();
            var page = await Inbox();
            var vm = Vm(page);

            // Row 28 is near the end of the first thirty, and scrolling there makes the list load
            // the next page.
            await Device.InvokeOnMainThreadAsync(() => List(page).ScrollToRow(28));
            var all = await Until(() => vm.Notifications.Count > 30 ? vm.Notifications.ToList() : null);

            // Sixty is two pages of thirty.
            Assert.Equal(60, all.Count);
            // No notification appears on both pages.
            Assert.Equal(all.Count, all.Select(n => n.Identificador).Distinct().Count());
            // Newest first: the list equals itself sorted by date, descending.
            Assert.Equal(all.OrderByDescending(n => n.FechaDateTime), all);
            // The oldest row is still inside the default window that starts at StartDate.
            Assert.True(all.Last().FechaDateTime >= vm.StartDate.Date);
            Assert.All(all.Where(n => n.Descripcion.StartsWith("Inlet flow high")), n => Assert.Equal(FontAttributes.Bold, n.DescripcionFontAttributes));
            Assert.Contains(all, n => n.Descripcion.StartsWith("Tank level low") && n.StatusDescripcion == AppResources.NotifStatusRecognize);
        }

        [Fact]
        public async Task FilteringByPastDatesListsOnlyThatWindowUntilTheCrossRestoresTheLastDays()
        {
            root = await SignedIn();
            var page = await Inbox();
            var vm = Vm(page);
            // A past day, three days before the end date, to filter on.
            var day = vm.EndDate.Date.AddDays(-3);

            // The second toolbar item opens the date filter; the wait holds until a picker has a
            // selection, meaning the filter page has loaded its values.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)page.ToolbarItems[1]).Activate());
            var filter = await Until(() => Detail.CurrentPage is FilterDatesView f && Tree(f).OfType<Picker>().Any(p => p.SelectedIndex >= 0) ? f : null);
            // The range icon is found by its image file name.
            var range = Tree(filter).OfType<Image>().Single(i => (i.Source as FileImageSource)?.File == "ic_date_range_white");
            await Device.InvokeOnMainThreadAsync(() => range.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(range));
            var calendar = await Until(() => Detail.CurrentPage as CalendarView);
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // A range of a single day selects just that date; the first toolbar item accepts
                // it and returns to the filter page.
                Tree(calendar).OfType<SfCalendar>().Single().SelectedRange = new SelectionRange(day, day);
                ((IMenuItemController)calendar.ToolbarItems[0]).Activate();
            });
            await Until(() => Detail.CurrentPage == filter ? filter : null);
            // Applying the filter clears and refills the list, which Reload waits for.
            var shown = await Reload(vm, () => ((IMenuItemController)filter.ToolbarItems[0]).Activate());

            // Every row falls on the chosen day.
            Assert.All(shown, n => Assert.Equal(day, n.FechaDateTime.Date));
            // The cross is the only image on the inbox with a gesture recognizer, and it is shown
            // while a filter is on.
            var cross = Tree(page).OfType<Image>().Single(i => i.GestureRecognizers.Any());
            Assert.True(cross.IsVisible);

            shown = await Reload(vm, () => cross.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(cross));
            // After the cross, the newest row is within a day of the end date, so the default
            // window is back.
            Assert.True(shown[0].FechaDateTime >= vm.EndDate.AddDays(-1));
            Assert.False(cross.IsVisible);
        }

        [Fact]
        public async Task ALeftSwipeOpensTheDetailsWhichMarkTheNotificationRead()
        {
            root = await SignedIn();
            var page = await Inbox();
            var sent = Sent(page);

            // A left swipe of 120 opens the details page.
            await Swipe(page, sent, SwipeDirection.Left, 120);
            var details = await Until(() => (Detail.CurrentPage as NotificationDetailsView)?.BindingContext as NotificationDetailsVM);
            // Waiting for TipoEnvio to be set means the details have loaded.
            await Until(() => details.TipoEnvio != null ? details : null);

            Assert.Equal(sent.Descripcion, details.Descripcion);
            Assert.Equal("demo", details.Destinatario);
            Assert.Equal(AppResources.NotifTypePushMobile, details.TipoEnvio);
            Assert.True(details.IsVisibleRecognizeButton);
            // Opening the details changes the status to read.
            Assert.Equal(AppResources.NotifStatusRead, details.Status);
            // A new inbox page reads the row again and shows status 2, read.
            page = await Inbox(page);
            Assert.Equal(2, Vm(page).Notifications.Single(n => n.Identificador == sent.Identificador).Status);
        }

        [Fact]
        public async Task PlayingPollsInOneLoopAfterTheDetailsAndBack()
        {
            root = await SignedIn();
            var page = await Inbox();
            // The first toolbar item starts live polling.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());

            int polls = 0;
            // The listener turns on the server's request-duration instrument, whose route tag
            // names the path that was called.
            using var meter = new MeterListener { InstrumentPublished = (i, l) => { if (i.Name == "http.server.request.duration") l.EnableMeasurementEvents(i); } };
            // Interlocked because measurements arrive on the server's request threads.
            meter.SetMeasurementEventCallback<double>((i, v, tags, s) => { foreach (var t in tags) if ("/api/Notification/ListUpdated".Equals(t.Value)) Interlocked.Increment(ref polls); });
            await Swipe(page, Sent(page), SwipeDirection.Left, 120);
            await Until(() => Detail.CurrentPage as NotificationDetailsView);
            // Counting starts only once the details page is up, so polls made before the swipe are
            // not counted.
            meter.Start();
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await Until(() => Detail.CurrentPage as NotificationsView);
            // A second loop left running would add its own polls and push the count past four.
            await Task.Delay(6500);

            // One loop every 2.1 s polls at most four times in 6.5 s.
            Assert.InRange(polls, 1, 4);
        }

        [Fact]
        public async Task ARightSwipeMarksReadAndALongOneRecognizesAfterConfirming()
        {
            root = await SignedIn();
            var page = await Inbox();
            var sent = Sent(page);

            // A right swipe of 100 marks the row read, status 2.
            await Swipe(page, sent, SwipeDirection.Right, 100);
            // The status changes on the same row object before the inbox is reopened.
            await Until(() => sent.Status == 2 ? sent : null);
            // Reopened, the row read back still has status 2.
            page = await Inbox(page);
            var read = Vm(page).Notifications.Single(n => n.Identificador == sent.Identificador);
            Assert.Equal(2, read.Status);

            // A longer right swipe of 300 asks for confirmation before recognizing.
            await Swipe(page, read, SwipeDirection.Right, 300);
            var confirm = await Until(() => UserDialogs.Instance.Dialogs.LastOrDefault(d => d.Title == AppResources.MessageRecognizeNotificationTitle));
            // Answering yes recognizes the notification, so its status becomes 3.
            await Device.InvokeOnMainThreadAsync(() => confirm.Answer(true));
            await Until(() => read.Status == 3 ? read : null);
            page = await Inbox(page);
            Assert.Equal(3, Vm(page).Notifications.Single(n => n.Identificador == sent.Identificador).Status);
        }

        // A message of the server to a topic, as the device's Play services deliver it; it
        // waits for the app's subscription to that topic after its login.
        async Task<Android.App.Notification> Push(string topic, string id, string text)
        {
            // A message sent before the subscription would reach no one, so the helper waits for
            // it first.
            await Until(() => FirebaseMessaging.Instance.Topics.Contains(topic) ? topic : null);
            // Send returns true only when the topic has a subscriber; after logout the same call
            // returns false.
            Assert.True(FirebaseMessaging.Send(topic, new Dictionary<string, string> { ["id"] = id, ["titulo"] = "SellaNor", ["descripcion"] = text }));
            // The text identifies the posted notification among any others.
            return await Until(() => NotificationManager.Posted.Select(p => p.Value).FirstOrDefault(n => n.Text == text));
        }

        [Fact]
        public async Task APushPostsANotificationRaisesTheMenuBadgeAndTellsTheServerItArrived()
        {
            root = await LoggedIn("demo");
            var page = await Inbox();
            var sent = Sent(page);

            // Pushed to topic u1 with the id of an existing sent row, so the app's receipt call
            // updates that row.
            var posted = await Push("u1", sent.Identificador.ToString(), sent.Descripcion);

            Assert.Equal("SellaNor", posted.Title);
            // The Notificacion extra marks the posted notification as coming from a push; a tap
            // later starts the app with it.
            Assert.True(posted.Extras.GetBoolean("Notificacion"));
            // One push raises the menu badge count to one.
            Assert.Equal(1, BaseMenuViewModel.NotificationsMenuOption.NumberOfNotifications);
            // Reopens the inbox until the row shows status 1, the arrival the app reports, and
            // fails after ten tries since the call lands asynchronously.
            for (int i = 0; Vm(page = await Inbox(page)).Notifications.Single(n => n.Identificador == sent.Identificador).Status != 1; i++)
            {
                Assert.True(i < 10);
            }
        }

        [Fact]
        public async Task APushWhileTheServerIsDownIsStillPostedAndTheAppKeepsRunning()
        {
            root = await LoggedIn("demo");
            // The subscription is waited for before the server stops, so the app is fully logged
            // in.
            await Until(() => FirebaseMessaging.Instance.Topics.Contains("c1") ? root : null);
            // With the server stopped, the app's receipt call fails.
            await server.StopAsync();

            await Push("c1", Guid.NewGuid().ToString(), "Pump stopped");
            // Time for the failed receipt call to reach the app.
            await Task.Delay(2000);

            // The same root is still the main page, so the failed call neither crashed the app nor
            // moved it to another page.
            Assert.Same(root, Application.Current.MainPage);
        }

        [Fact]
        public async Task TappingThePostedNotificationOpensTheInboxWhichClearsTheBadge()
        {
            root = await LoggedIn("demo");
            await Push("c1", Guid.NewGuid().ToString(), "Pump stopped");
            // The push alone does not change the current page.
            Assert.IsNotType<NotificationsView>(Detail.CurrentPage);

            // Taps the one posted notification by its key.
            NotificationManager.Tap(NotificationManager.Posted.Single().Key);

            await Until(() => Detail.CurrentPage as NotificationsView);
            await Until(() => BaseMenuViewModel.NotificationsMenuOption.NumberOfNotifications == 0 ? root : null);
            // The stored count of pending notifications is also reset.
            Assert.Equal(0, new AppSettings().NumberOfPendingNotifs);
        }

        [Fact]
        public async Task ANotificationKeptAfterTheProcessEndedStartsTheAppOnTheHomePage()
        {
            root = await LoggedIn("demo");
            await Push("c1", Guid.NewGuid().ToString(), "Pump stopped");
            // The process is killed while the notification is still posted; Forms and the
            // initializer are then set up as on a cold start.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            Forms.Init(null, null);
            await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));

            // The tap starts the app anew from the kept notification.
            NotificationManager.Tap(NotificationManager.Posted.Single().Key);

            // A RootView other than the one from before the kill shows that the app started again.
            root = await Until(() => Application.Current.MainPage is RootView started && started != root ? started : null);
            // The starting intent carries the notification's extra.
            Assert.True(ActivityThread.Current.Intent.Extras.GetBoolean("Notificacion"));
            // This start lands on the home page, not the inbox.
            await Until(() => Detail.CurrentPage as DashboardView);
            // Starting from the notification removes it.
            Assert.Empty(NotificationManager.Posted);
        }

        [Fact]
        public async Task OpeningTheInboxFromTheMenuTakesThePostedNotificationAway()
        {
            root = await LoggedIn("demo");
            await Push("c1", Guid.NewGuid().ToString(), "Pump stopped");

            // The inbox is opened through the menu, not through the notification.
            await Inbox();

            await Until(() => NotificationManager.Posted.Count == 0 ? root : null);
        }

        // demo logged in, a push to demo posted, then logged out from Settings.
        async Task LoggedOutWithAPushPending()
        {
            root = await LoggedIn("demo");
            await Push("u1", Guid.NewGuid().ToString(), "Tank level low");
            var settings = await Open<ExternalSettingsView>(root, typeof(ExternalSettingsVM));
            // The logout item is found by its automation id and asks for confirmation.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)settings.ToolbarItems.Single(t => t.AutomationId == "logoutBTN")).Activate());
            var confirm = await Until(() => UserDialogs.Instance.Dialogs.LastOrDefault(d => d.Title == AppResources.CloseSessionQuestion));
            await Device.InvokeOnMainThreadAsync(() => confirm.Answer(true));
            await Until(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage as LoginView);
        }

        [Fact]
        public async Task LoggingOutUnsubscribesFromPushAndClearsThePostedNotification()
        {
            await LoggedOutWithAPushPending();

            // Logging out drops every topic subscription.
            await Until(() => FirebaseMessaging.Instance.Topics.Count == 0 ? root : null);
            Assert.Empty(NotificationManager.Posted);
            // A send to u1 now finds no subscriber.
            Assert.False(FirebaseMessaging.Send("u1", new Dictionary<string, string>()));
        }

        [Fact]
        public async Task LoggingInAgainAfterALogoutWithAPushPendingShowsNoBadge()
        {
            await LoggedOutWithAPushPending();

            // After the logout cleared the pending push, logging in again starts the badge at
            // zero.
            await LogIn("demo");

            Assert.Equal(0, BaseMenuViewModel.NotificationsMenuOption.NumberOfNotifications);
        }

        [Fact]
        public async Task TheDaysOfNotificationsSettingIsTheInboxDefaultWindow()
        {
            // Set before signing in, so the inbox reads it when it builds its default window.
            new AppSettings().NumDaysLastNotifications = 5;
            root = await SignedIn();

            var vm = Vm(await Inbox());

            // The default window spans exactly five days.
            Assert.Equal(TimeSpan.FromDays(5), vm.defaultEndDate - vm.defaultInitDate);
            // The filter starts at the window's default start.
            Assert.Equal(vm.defaultInitDate, vm.StartDate);
        }
    }
}
