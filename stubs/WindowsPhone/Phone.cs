// Stand-in for the Windows Phone platform: Microsoft.Phone's page, frame, application service and
// licence, and Silverlight's navigation types. The frame keeps the back stack and each page's State.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode) { Uri = uri; Content = content; NavigationMode = mode; }

        public Uri Uri { get; }
        public object Content { get; }
        public NavigationMode NavigationMode { get; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }

        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        public bool Cancel { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }

        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        /// <summary>
        /// A successful navigation has finished, OnNavigatedTo included, before this returns; in
        /// Silverlight Navigate starts an asynchronous navigation that completes later.
        /// </summary>
        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }

        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : UserControl
    {
        /// <summary>
        /// Readable and writable at any time here, whereas on the phone accessing State outside the
        /// span from OnNavigatedTo to OnNavigatedFrom throws InvalidOperationException.
        /// </summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public NavigationService NavigationService => PhoneApplicationFrame.Current.NavigationService;
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void ChangeOrientation(PageOrientation orientation)
        {
            Orientation = orientation;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal class Entry
        {
            public Uri Uri;
            public PhoneApplicationPage Page; // null for a page of the back stack not yet made again after tombstoning
            public Dictionary<string, object> State = new Dictionary<string, object>();
        }

        internal static PhoneApplicationFrame Current;
        internal readonly List<Entry> BackStack = new List<Entry>();
        internal Entry Top;

        public PhoneApplicationFrame()
        {
            Current = this;
            NavigationService = new NavigationService(this);
        }

        public NavigationService NavigationService { get; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // A new page instance for each forward navigation; the page left goes on the back stack.
        internal bool Navigate(Uri uri)
        {
            if (Top != null && !MayLeave(uri, NavigationMode.New))
                return false;
            var entry = new Entry { Uri = uri };
            try
            {
                Open(entry);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(uri, ex);
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled)
                    throw;
                return false;
            }
            if (Top != null)
                BackStack.Add(Top);
            Arrive(entry, NavigationMode.New);
            return true;
        }

        // Back to the kept page below; false on the first page.
        internal bool GoBack()
        {
            if (BackStack.Count == 0)
                return false;
            var entry = BackStack[BackStack.Count - 1];
            if (!MayLeave(entry.Uri, NavigationMode.Back))
                return true;
            BackStack.Remove(entry);
            if (entry.Page == null)
                Open(entry);
            Arrive(entry, NavigationMode.Back);
            return true;
        }

        bool MayLeave(Uri uri, NavigationMode mode)
        {
            var leaving = new NavigatingCancelEventArgs(uri, mode);
            Top.Page.OnNavigatingFrom(leaving);
            return !leaving.Cancel;
        }

        // Makes the page of the XAML at the entry's URI: its x:Class, or a plain page when it names none.
        internal static void Open(Entry entry)
        {
            string cls = (string)Application.ReadXaml(entry.Uri).Attribute(XamlLoader.X + "Class");
            if (cls == null)
            {
                entry.Page = new PhoneApplicationPage();
                Application.LoadComponent(entry.Page, entry.Uri);
            }
            else
                entry.Page = (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(cls, true));
            entry.Page.State = entry.State;
        }

        internal void Arrive(Entry entry, NavigationMode mode)
        {
            var from = Top;
            Top = entry;
            Content = entry.Page;
            var args = new NavigationEventArgs(entry.Uri, entry.Page, mode);
            from?.Page.OnNavigatedFrom(args);
            Emulator.Out.WriteLine("page: " + entry.Uri);
            Navigated?.Invoke(this, args);
            entry.Page.OnNavigatedTo(args);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }

        public bool IsApplicationInstancePreserved { get; }
    }

    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        // Kept by the phone over tombstoning.
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        void IApplicationService.StartService(ApplicationServiceContext context) { }
        void IApplicationService.StopService() { }

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void OnActivated(bool preserved) => Activated?.Invoke(this, new ActivatedEventArgs(preserved));
        internal void OnDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }
}

namespace Microsoft.Phone.Marketplace
{
    // Answers trial, as for an app that was not bought; only a test's own call sets FullVersion.
    public sealed class LicenseInformation
    {
        internal static bool FullVersion;

        public bool IsTrial() => !FullVersion;
    }
}
