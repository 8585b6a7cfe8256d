// Stand-in for the Windows Phone platform: Silverlight's Application, its services and MessageBox.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Resources;
using System.Xml.Linq;
using Microsoft.Phone;

namespace System.Windows
{
    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        // The app's XAML is embedded in its assembly under the file's name, so "/MainPage.xaml" and
        // "/Beatbox;component/MainPage.xaml" both find MainPage.xaml.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString;
            int component = path.IndexOf(";component/");
            path = component >= 0 ? path.Substring(component + ";component/".Length) : path.TrimStart('/');
            var stream = Current.GetType().Assembly.GetManifestResourceStream(path);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        internal static XElement ReadXaml(Uri uri)
        {
            var info = GetResourceStream(uri) ?? throw new InvalidOperationException("No XAML at " + uri);
            using (info.Stream)
                return XElement.Load(info.Stream);
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, ReadXaml(resourceLocator));
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class ApplicationServiceContext { }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Setting this changes nothing here; on the phone it shows frame rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    // Prints its text and returns the host's next answer (OK when none was given).
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, string.Empty, MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Unlike the phone, which shows a dialog and waits for the user, this returns the
            // answer queued by Emulator.Answer, or OK when none is queued; an OK-only box still
            // uses up a queued answer.
            var answer = Emulator.NextAnswer();
            if (button == MessageBoxButton.OK)
                answer = MessageBoxResult.OK;
            Emulator.Out.WriteLine("message: " + messageBoxText + " -> " + answer);
            return answer;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }

        public Stream Stream { get; }
    }
}
