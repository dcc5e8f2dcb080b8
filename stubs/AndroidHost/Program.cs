// The device's part of the Android stand-in. It starts the app as Android does: the launcher
// activity with the launcher intent, or, given a link as argument, the activity that opens it
// (ACTION_VIEW). After each command read from standard input it shows the screen as text. The
// commands are the user's touches and the outside world: a QR code in front of the camera, a push
// message, a web page calling the app, a link opened elsewhere, time going by. "help" lists them.
// Given "notification [id]" instead, the app starts from a notification kept in the status bar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Plugin.Connectivity;

namespace AndroidHost
{
    static class Program
    {
        const string Help = @"commands (a target is the number shown in [ ] or its text):
  show                      show the screen again
  tap <target>              a button, toolbar item, menu option, tab, list row or touchable text
  swipe <target> left|right [distance]  swipe a list row (120 unless given)
  type <target> <text>      type into an entry (the keyboard's done key follows)
  toggle <target>           a switch or check box
  pick <target> <value>     a picker option, a date (yyyy-mm-dd), a time (hh:mm), a number,
                            or a range (two dates or two numbers)
  refresh                   pull the list on the screen down to refresh it
  back                      the hardware back key
  answer <button> [text]    answer the open dialog (a prompt takes the text)
  page <target> <name> [data]  the web page calls the app: Native(name, data)
  page <target> load <url>  the web page goes to an address (a link followed in it)
  scan <text>               hold a QR code with this text in front of the camera
  push <topic> <key=value;...>  a push message sent to a topic
  open [link]               open a link (sellanor://elements?id=..&page=..), or the app's icon
  notification [id]         tap the notification in the status bar
  wifi on|off               switch the device's Wi-Fi (off: mobile data)
  wait <seconds>            let time go by
  quit                      end";

        static Screen screen;

        static int Main(string[] args)
        {
            // The device's storage: the app's personal folder (its files) lives there and stays
            // from one start to the next.
            var storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".belrofen-device");
            Directory.CreateDirectory(Path.Combine(storage, "Documents"));
            Environment.SetEnvironmentVariable("HOME", storage);
            ActivityThread.Ended += (sender, reason) =>
            {
                // The app's process is gone: the device shows no more of it, even between commands.
                Console.WriteLine("(" + reason + ")");
                // Here the whole device ends with the app's process and the host exits with code
                // 0, whereas a real Android device stays on and returns to its home screen when an
                // app's process ends.
                Environment.Exit(0);
            };
            Console.WriteLine(Help);
            if (args.Length > 0 && args[0] == "notification")
            {
                // The user taps a notification kept in the status bar from an earlier run; with
                // none there, the device shows its home screen.
                if (NotificationManager.Posted.Count > 0)
                {
                    Run(string.Join(" ", args));
                }
            }
            else
            {
                ActivityThread.StartActivity(args.Length > 0 ? Link(args[0]) : Launcher());
            }
            Show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line);
                try
                {
                    Run(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + (ex.InnerException ?? ex).Message);
                }
                Show();
            }
            return 0;
        }

        static Intent Launcher() => new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);

        static Intent Link(string uri) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable);

        static void Run(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "":
                case "show":
                    return;
                case "help":
                    Console.WriteLine(Help);
                    return;
                case "tap":
                    Touch(Find(rest, t => t.Tap != null, out _).Tap);
                    return;
                case "toggle":
                    Touch(Find(rest, t => t.Toggle != null, out _).Toggle);
                    return;
                case "type":
                    var entry = Find(rest, t => t.Type != null, out var text);
                    Touch(() => entry.Type(text));
                    return;
                case "pick":
                    var picker = Find(rest, t => t.Pick != null, out var value);
                    Touch(() => picker.Pick(value));
                    return;
                case "swipe":
                    var row = Find(rest, t => t.Swipe != null, out var how);
                    var swipe = how.Split(' ');
                    Touch(() => row.Swipe(swipe[0] == "left", swipe.Length > 1 ? double.Parse(swipe[1]) : 120));
                    return;
                case "refresh":
                    Touch(screen.Targets.FirstOrDefault(t => t.Text == "(pull to refresh)")?.Tap);
                    return;
                case "back":
                    Touch(() => ActivityThread.Current?.OnBackPressed());
                    return;
                case "answer":
                    var dialog = screen.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
                    var button = dialog.Buttons.FirstOrDefault(b => rest.StartsWith(b, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException("answer with one of: " + string.Join(" | ", dialog.Buttons));
                    var typed = rest.Substring(button.Length).Trim();
                    Touch(() => dialog.Answer(button, dialog.HasTextField ? typed : null));
                    return;
                case "page":
                    var web = Find(rest, t => t.Call != null, out var call);
                    var native = call.Split(new[] { ' ' }, 2);
                    Touch(() =>
                    {
                        if (native[0] == "load")
                        {
                            web.Load(native[1]);
                        }
                        else if (!web.Call(native[0], native.Length > 1 ? native[1] : null))
                        {
                            Console.WriteLine("(the app has no callback " + native[0] + " on this page)");
                        }
                    });
                    return;
                case "scan":
                    var camera = screen.Targets.FirstOrDefault(t => t.Text.StartsWith("(camera ")) ?? throw new InvalidOperationException("no camera is on");
                    Touch(() => camera.Type(rest));
                    return;
                case "push":
                    var parts = rest.Split(new[] { ' ' }, 2);
                    var data = (parts.Length > 1 ? parts[1] : "").Split(';').Where(p => p.Contains('='))
                        .ToDictionary(p => p.Substring(0, p.IndexOf('=')).Trim(), p => p.Substring(p.IndexOf('=') + 1).Trim());
                    if (!FirebaseMessaging.Send(parts[0], data))
                    {
                        Console.WriteLine("(not delivered: the device is not subscribed to topic " + parts[0] + ")");
                    }
                    return;
                case "open":
                    ActivityThread.StartActivity(rest.Length > 0 ? Link(rest) : Launcher());
                    return;
                case "notification":
                    var posted = NotificationManager.Posted;
                    var id = rest.Length > 0 ? int.Parse(rest) : posted.Count > 0 ? posted[0].Key : throw new InvalidOperationException("no notification");
                    NotificationManager.Tap(id);
                    return;
                case "wifi":
                    Touch(() => ((InterfaceConnectivity)CrossConnectivity.Current).WiFi = rest == "on");
                    return;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest)));
                    return;
                default:
                    throw new ArgumentException("unknown command; try help");
            }
        }

        /// <summary>
        /// The target named at the start of the words (its number, or its text, quoted when it
        /// has spaces) that takes the touch; the rest of the words are returned.
        /// </summary>
        static Target Find(string words, Func<Target, bool> takes, out string rest)
        {
            var candidates = screen.Targets.Where(takes).ToList();
            string name;
            if (words.StartsWith("\""))
            {
                int end = words.IndexOf('"', 1);
                name = words.Substring(1, end - 1);
                rest = words.Substring(end + 1).Trim();
            }
            else
            {
                var split = words.Split(new[] { ' ' }, 2);
                name = split[0];
                rest = split.Length > 1 ? split[1].Trim() : "";
            }
            if (int.TryParse(name, out int number) && number >= 1 && number <= screen.Targets.Count)
            {
                return takes(screen.Targets[number - 1]) ? screen.Targets[number - 1] : throw new ArgumentException("[" + number + "] doesn't take that");
            }
            return candidates.FirstOrDefault(t => Bare(t.Text).Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException("nothing on the screen like \"" + name + "\" takes that");
        }

        static string Bare(string text) => text.Trim('[', ']', ' ');

        /// <summary>The user's touch, on the main thread.</summary>
        static void Touch(Action action)
        {
            if (action == null)
            {
                throw new InvalidOperationException("nothing on the screen takes that");
            }
            OnMainThread(() => { action(); return true; });
        }

        static T OnMainThread<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            // A touch posted to the main thread that hasn't finished within ten seconds is
            // reported here as a TimeoutException, and the command fails. A real device instead
            // shows its "isn't responding" dialog, which for input comes after about five seconds,
            // and lets the user wait or close the app.
            if (!result.Task.Wait(TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("the app isn't responding");
            }
            return result.Task.Result;
        }

        /// <summary>
        /// Waits until the app has settled (its main thread idle and nothing loading for a
        /// moment, at most a few seconds), then shows the screen.
        /// </summary>
        static void Show()
        {
            var until = DateTime.UtcNow.AddSeconds(8);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
                if (!Looper.MainLooper.IsIdle || OnMainThread(() => Screen.Capture(false)).Loading)
                {
                    quietSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(500))
                {
                    break;
                }
            }
            screen = OnMainThread(() => Screen.Capture(true));
            Console.WriteLine(screen);
        }
    }
}
