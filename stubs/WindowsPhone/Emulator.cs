// Stand-in for the phone itself: it starts the app, passes on touches and keys, lets time pass
// on the UI thread, answers message boxes and keeps the phone's state over tombstoning.
// PhoneHost and the tests drive the app through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static class Emulator
    {
        // What the phone keeps when it ends a deactivated app.
        [DataContract]
        class KeptState
        {
            [DataMember] public Dictionary<string, object> AppState;
            [DataMember] public List<string> Uris = new List<string>();
            [DataMember] public List<Dictionary<string, object>> PageStates = new List<Dictionary<string, object>>();
        }

        static readonly Queue<MessageBoxResult> answers = new Queue<MessageBoxResult>();
        static string stateFile;

        // Where navigation, message boxes and the app's end are printed.
        public static TextWriter Out { get; set; } = Console.Out;
        public static bool IsRunning { get; private set; }
        public static PhoneApplicationPage Page => Frame.Top.Page;
        static PhoneApplicationFrame Frame => PhoneApplicationFrame.Current;
        static PhoneApplicationService Service => PhoneApplicationService.Current;

        // Starts the app: Launching and the main page, or, when the phone kept the app's state at
        // tombstoning, Activated and the last page again as a new instance with its State.
        public static void Start(Func<Application> createApp, string stateFilePath)
        {
            stateFile = stateFilePath;
            UiThread.Clear();
            answers.Clear();
            IsRunning = true;
            Run(() =>
            {
                var app = createApp();
                foreach (var service in app.ApplicationLifetimeObjects.OfType<IApplicationService>())
                    service.StartService(new ApplicationServiceContext());
                if (!File.Exists(stateFile))
                {
                    Service.OnLaunching();
                    Frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    return;
                }
                KeptState kept;
                using (var file = File.OpenRead(stateFile))
                    kept = (KeptState)Serializer().ReadObject(file);
                File.Delete(stateFile);
                Service.State = kept.AppState;
                Service.OnActivated(false);
                for (int i = 0; i < kept.Uris.Count; i++)
                    Frame.BackStack.Add(new PhoneApplicationFrame.Entry { Uri = new Uri(kept.Uris[i], UriKind.Relative), State = kept.PageStates[i] });
                var last = Frame.BackStack.Last();
                Frame.BackStack.Remove(last);
                PhoneApplicationFrame.Open(last);
                Frame.Arrive(last, NavigationMode.Back);
            });
        }

        public static void Tap(string name) => On<UIElement>(name, element =>
        {
            if (element is ButtonBase button)
                button.OnClick();
            else
                element.RaiseMouseLeftButtonDown();
        });

        public static void Type(string name, string text) => On<TextBox>(name, box => box.Text = text);

        public static void Pick(string name, string item) => On<ListBox>(name, list => list.SelectedItem = list.Items.FirstOrDefault(i => i.ToString() == item));

        public static void Slide(string name, double value) => On<RangeBase>(name, slider => slider.Value = value);

        // The answer to the next message box.
        public static void Answer(bool ok) => answers.Enqueue(ok ? MessageBoxResult.OK : MessageBoxResult.Cancel);

        internal static MessageBoxResult NextAnswer() => answers.Count > 0 ? answers.Dequeue() : MessageBoxResult.OK;

        public static void Wait(double seconds) => Run(() => UiThread.RunFor(TimeSpan.FromSeconds(seconds)));

        public static void Rotate(bool landscape) => Run(() =>
        {
            if (Page.SupportedOrientations != (landscape ? SupportedPageOrientation.Portrait : SupportedPageOrientation.Landscape))
                Page.ChangeOrientation(landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp);
        });

        // The Back key: the page below, or on the first page the app closes.
        public static void Back() => Run(() =>
        {
            if (Frame.GoBack())
                return;
            Leave();
            Service.OnClosing();
            End("closed");
        });

        // The Start key.
        public static void Deactivate() => Run(() =>
        {
            Leave();
            Service.OnDeactivated();
            Out.WriteLine("deactivated");
        });

        // Coming back with the instance kept.
        public static void Activate() => Run(() =>
        {
            Service.OnActivated(true);
            Out.WriteLine("page: " + Frame.Top.Uri);
            Page.OnNavigatedTo(new NavigationEventArgs(Frame.Top.Uri, Page, NavigationMode.Back));
        });

        // The Start key, then the phone ends the process and keeps the app's state in the state file.
        public static void Tombstone() => Run(() =>
        {
            Leave();
            Service.OnDeactivated();
            var kept = new KeptState { AppState = new Dictionary<string, object>(Service.State) };
            foreach (var entry in Frame.BackStack.Append(Frame.Top))
            {
                kept.Uris.Add(entry.Uri.OriginalString);
                kept.PageStates.Add(entry.State);
            }
            using (var file = File.Create(stateFile))
                Serializer().WriteObject(file, kept);
            End("tombstoned");
        });

        // The visible controls of the page, a line each.
        public static string Show()
        {
            if (!IsRunning)
                return "app not running\n";
            var text = new StringBuilder("page " + Frame.Top.Uri + "\n");
            foreach (var element in Visible(Page))
            {
                string line = Describe(element);
                if (line != null)
                    text.AppendLine("  " + line);
            }
            return text.ToString();
        }

        static string Describe(FrameworkElement e) => e switch
        {
            ToggleButton t => $"toggle {t.Name} {(t.IsChecked == true ? "[x]" : "[ ]")}",
            ButtonBase b => $"button {b.Name} \"{b.Content}\"",
            TextBox t => $"textbox {t.Name} [{t.Text}]",
            TextBlock t when t.Name != null => $"text {t.Name} \"{t.Text}\"",
            RangeBase r => FormattableString.Invariant($"{r.GetType().Name.ToLower()} {r.Name} {r.Value:0.##}"),
            ListBox l => $"list {l.Name} [{string.Join(", ", l.Items)}] selected: {l.SelectedItem}",
            Border b when b.Child is TextBlock t => FormattableString.Invariant($"block {b.Name} \"{t.Text}\" left {b.Margin.Left:0.###} width {b.Width:0.###}"),
            Rectangle or Image => $"{e.GetType().Name.ToLower()} {e.Name} margin {e.Margin} {e.HorizontalAlignment}",
            _ => null
        };

        static IEnumerable<FrameworkElement> Visible(UIElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
                yield break;
            if (element is FrameworkElement framework)
                yield return framework;
            var children = element switch
            {
                Panel panel => panel.Children,
                Border border => new[] { border.Child },
                UserControl control => new[] { control.Content },
                ContentControl control => new[] { control.Content as UIElement },
                _ => Enumerable.Empty<UIElement>()
            };
            foreach (var child in children.ToList())
                foreach (var visible in Visible(child))
                    yield return visible;
        }

        static void On<T>(string name, Action<T> action) where T : class => Run(() =>
        {
            if (Visible(Page).FirstOrDefault(e => e.Name == name) is T control)
                action(control);
            else
                Out.WriteLine("no visible " + typeof(T).Name + " " + name);
        });

        // The page is left for outside the app.
        static void Leave()
        {
            var external = new Uri("app://external/");
            Page.OnNavigatingFrom(new NavigatingCancelEventArgs(external, NavigationMode.New));
            Page.OnNavigatedFrom(new NavigationEventArgs(external, null, NavigationMode.New));
        }

        static DataContractSerializer Serializer() => new DataContractSerializer(typeof(KeptState),
            Application.Current.GetType().Assembly.GetTypes().Where(t => t.IsDefined(typeof(DataContractAttribute), false)));

        // An exception that reaches the app goes to its UnhandledException and ends it.
        static void Run(Action action)
        {
            if (!IsRunning)
                return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The app's handler cannot keep it alive: the app ends even when Handled is set to
                // true, whereas Silverlight lets a handled exception go on.
                Application.Current?.OnUnhandledException(new ApplicationUnhandledExceptionEventArgs(ex, false));
                Out.WriteLine("unhandled exception: " + ex);
                End("ended");
            }
        }

        static void End(string how)
        {
            foreach (var service in Application.Current.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StopService();
            UiThread.Clear();
            IsRunning = false;
            Out.WriteLine("app " + how);
        }
    }
}
